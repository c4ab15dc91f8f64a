using UnityEngine;

namespace FENLEVIA.Util
{
	/// <summary>
	/// Instance is the scene's T, or a new GameObject holding one; it is looked up again once the
	/// cached one was destroyed.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				if( instance == null )
				{
					instance = FindObjectOfType<T>();
					if( instance == null )
						instance = new GameObject( typeof( T ).Name ).AddComponent<T>();
				}
				return instance;
			}
		}
	}
}
