/*
 * Holds stateless helpers for a block-puzzle style game: screen-ratio math for layout, grid
 * conversions between 2D arrays, ArrayLayout rows and flat arrays, hex color parsing, tween
 * stopping, and a cleared-line rule for special blocks. Each method stands alone, except
 * BoolArrayToArrLayout and ArrLayoutToBoolArray, which convert between each other. Only
 * IsSpawnSpecialBlock changes its input, by advancing randCycle.nextClearedLine.
 */
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using UnityEngine;
using FENLEVIA.Sdb;

namespace FENLEVIA.Util
{
	public static class GameUtil
	{
		public static float GetDivideStartPos( float targetSize, float targetMargin, float totalCnt, bool isFirstMinus = true )
		{
			// Gives the offset of the first of totalCnt evenly spaced items centered on zero. For
			// example, size 100, margin 20 and 3 items give -(50+10)*2 = -120.
			return (isFirstMinus ? -1 : 1) * (targetSize / 2f + targetMargin / 2f) * (totalCnt - 1f);
		}

		public static float GetVector2Distance( Vector2 a, Vector2 b )
		{
			// The value returned is the squared distance, with no square root. For (0,0) and (3,4)
			// it is 25.
			Vector2 vec = new Vector2( Mathf.Abs( a.x - b.x ), Mathf.Abs( a.y - b.y ) );
			return vec.sqrMagnitude;
		}

		// iPhone's 19.5 : 9 normalize with iPad's 16 : 9 screen
		public static int GetNormalizedWidth()
		{
			// Rescales the aspect ratio against a 1920 base. For example, 1080x1920 gives
			// 0.5625*1920 = 1080.
			return (int)(Screen.width / (float)Screen.height * 1920f);
		}

		// iPhone's 19.5 : 9 normalize with iPad's 16 : 9 screen
		public static int GetNormalizedHeight()
		{
			return (int)(Screen.height / (float)Screen.width * 1080f);
		}

		public static bool IsSpawnSpecialBlock( RandomLineCycle randCycle, int clearedLine )
		{
			int reqIdx = -1;
			// Finds the last requireLine tier whose threshold clearedLine has reached. For
			// example, {10,30} and 25 stop at index 1 and pick tier 0. Below the first threshold,
			// no block spawns.
			for( int reqLineIdx = 0; reqLineIdx < randCycle.requireLine.Length; ++reqLineIdx )
			{
				if( clearedLine < randCycle.requireLine[reqLineIdx] )
				{
					if( reqLineIdx == 0 )
						return false;
					reqIdx = reqLineIdx - 1;
					break;
				}
				reqIdx = reqLineIdx;
			}

			if( clearedLine < randCycle.nextClearedLine )
				return false;

			// Random.Range with ints excludes its upper bound, so the +1 makes the maximum
			// reachable. The next spawn comes min to max lines after this one.
			randCycle.nextClearedLine = clearedLine + UnityEngine.Random.Range( randCycle.cycleRandMinLine[reqIdx], randCycle.cycleRandMaxLine[reqIdx] + 1 );
			return true;
		}

		public static T[,] RotateToRightArray<T>( T[,] array )
		{
			IntVec2 originSize = new IntVec2( array.GetLength( 0 ), array.GetLength( 1 ) );
			IntVec2 changedSize = new IntVec2( originSize.y, originSize.x );
			T[,] resultArray = new T[changedSize.x, changedSize.y];

			for( int changedY = 0; changedY < changedSize.y; ++changedY )
			{
				for( int changedX = 0; changedX < changedSize.x; ++changedX )
				{
					// Turns the grid a quarter to the right, so a 2x3 array becomes 3x2.
					// result[0,0] takes array[0,2].
					resultArray[changedX, changedY] = array[changedY, originSize.y - 1 - changedX];
				}
			}

			return resultArray;
		}

		public static Color HexToColor( string hex )
		{
			hex = hex.Replace( "0x", string.Empty );
			hex = hex.Replace( "#", string.Empty );
			byte a = 255;
			byte r = byte.Parse( hex.Substring( 0, 2 ), NumberStyles.HexNumber );
			byte g = byte.Parse( hex.Substring( 2, 2 ), NumberStyles.HexNumber );
			byte b = byte.Parse( hex.Substring( 4, 2 ), NumberStyles.HexNumber );
			// Alpha stays 255 unless an eighth pair is given. Fewer than six digits throw from
			// Substring.
			if( hex.Length == 8 )
			{
				a = byte.Parse( hex.Substring( 6, 2 ), NumberStyles.HexNumber );
			}

			return new Color32( r, g, b, a );
		}

		public static void DoTweenStop( Component dotween )
		{
			// Finishing the tweens first puts their end values in place before they are killed.
			dotween.DOComplete();
			dotween.DOKill( true );
		}

		public static ArrayLayout BoolArrayToArrLayout( bool[,] boolArr )
		{
			IntVec2 size = new IntVec2( boolArr.GetLength( 0 ), boolArr.GetLength( 1 ) );
			ArrayLayout arr = new ArrayLayout();
			arr.rows = new ArrayLayout.rowData[size.y];
			for( int y = 0; y < size.y; ++y )
			{
				// boolArr is indexed [x,y], and each layout row holds one y.
				arr.rows[y].row = new bool[size.x];
				for( int x = 0; x < size.x; ++x )
				{
					arr.rows[y].row[x] = boolArr[x, y];
				}
			}

			arr.width = size.x;
			arr.height = size.y;
			return arr;
		}

		public static bool[,] ArrLayoutToBoolArray( ArrayLayout arrLayout )
		{
			bool[,] boolArr = new bool[arrLayout.width, arrLayout.height];

			for( int y = 0; y < arrLayout.height; ++y )
			{
				for( int x = 0; x < arrLayout.width; ++x )
				{
					// Assumes width and height match the rows stored in the layout.
					boolArr[x, y] = arrLayout.rows[y].row[x];
				}
			}

			return boolArr;
		}

		/// <summary>
		/// リスト内に重複がない値を取得
		/// </summary>
		public static List<T> GetDistinctValues<T>( List<T> list )
		{
			List<T> distinctValues = new List<T>();
			for( int i = 0; i < list.Count; i++ )
			{
				// Keeps the first occurrence of each value in its original order. Contains makes
				// this quadratic.
				if( distinctValues.Contains( list[i] ) ) continue;
				distinctValues.Add( list[i] );
			}

			return distinctValues;
		}

		public static T[] Arr2DTo1D<T>( T[,] array2D )
		{
			T[] result = new T[array2D.GetLength( 0 ) * array2D.GetLength( 1 )];
			for( int i = 0; i < result.Length; ++i )
			{
				// Walks the second index fastest. In a 2x3 array, i=4 maps to [1,1].
				result[i] = array2D[i / array2D.GetLength( 1 ), i % array2D.GetLength( 1 )];
			}

			return result;
		}

		public static float GetScaleMatch()
		{
			// Returns 1 at or wider than 9:16 and 0 for narrower screens.
			return Screen.width / (float)Screen.height >= 9f / 16f ? 1f : 0f;
		}
	    
		public static bool IsIphoneX()
		{
			// Matches only those exact pixel sizes in portrait orientation.
			return Screen.width == 1125 && Screen.height == 2436;
		}
	}
}
