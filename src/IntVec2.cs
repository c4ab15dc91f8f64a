/*
 * Integer 2D coordinate value type, used for grid sizes and positions, with component-wise
 * arithmetic and equality.
 */
using System;

[Serializable]
public struct IntVec2
{
	public int x;
	public int y;

	public IntVec2( int x, int y )
	{
		this.x = x;
		this.y = y;
	}

	public static bool operator ==( IntVec2 pos1, IntVec2 pos2 )
	{
		return pos1.x == pos2.x && pos1.y == pos2.y;
	}

	public static bool operator !=( IntVec2 pos1, IntVec2 pos2 )
	{
		// Always the negation of ==, written per field.
		return pos1.x != pos2.x || !( pos1.y == pos2.y );
	}

	public override string ToString()
	{
		return string.Format( "[IntVec2] X: {0:D}, Y:{1:D} ", x, y );
	}

	public override bool Equals( object obj )
	{
		// Defers to ValueType, which compares field values rather than references.
		return base.Equals( obj );
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public static IntVec2 operator -( IntVec2 pos1, IntVec2 pos2 )
	{
		return new IntVec2( pos1.x - pos2.x, pos1.y - pos2.y );
	}

	public static IntVec2 operator +( IntVec2 pos1, IntVec2 pos2 )
	{
		return new IntVec2( pos1.x + pos2.x, pos1.y + pos2.y );
	}
}
