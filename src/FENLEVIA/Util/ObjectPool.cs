using System.Collections.Generic;
using UnityEngine;

namespace FENLEVIA.Util
{
	/// <summary>
	/// Pooled objects are made as children of parent. Pop activates (growing by growCount when
	/// empty); Push deactivates and keeps the object where it is, so its localPosition stays.
	/// </summary>
	public class ObjectPool<T> where T : Component
	{
		private T prefab;
		private string name;
		private Transform parent;
		private int growCount;
		private bool isSortSibling;
		private Stack<T> pool = new Stack<T>();

		// isSortSibling: Pop() makes the object the last sibling under parent, so it is drawn above
		// what is already there (a dimming above the open popups, below the popup shown next).
		public ObjectPool( T prefab, string name, Transform parent, int initCount, int growCount, bool isSortSibling = false )
		{
			this.prefab = prefab;
			this.name = name;
			this.parent = parent;
			this.growCount = growCount;
			this.isSortSibling = isSortSibling;
			Grow( initCount );
		}

		private void Grow( int count )
		{
			for( int i = 0; i < count; ++i )
			{
				T obj = Object.Instantiate( prefab, parent, false );
				obj.name = name;
				obj.gameObject.SetActive( false );
				pool.Push( obj );
			}
		}

		public T Pop()
		{
			return Pop( isSortSibling );
		}

		public T Pop( bool toLastSibling )
		{
			if( pool.Count == 0 )
				Grow( growCount );

			T obj = pool.Pop();
			if( toLastSibling )
				obj.transform.SetAsLastSibling();
			obj.gameObject.SetActive( true );
			return obj;
		}

		public void Push( T obj )
		{
			Push( obj, false );
		}

		// toParent puts the object back under parent first, keeping its local position.
		public void Push( T obj, bool toParent )
		{
			if( toParent )
				obj.transform.SetParent( parent, false );
			obj.gameObject.SetActive( false );
			pool.Push( obj );
		}

		// Objects waiting in the pool.
		public int GetCurPoolCount()
		{
			return pool.Count;
		}
	}
}
