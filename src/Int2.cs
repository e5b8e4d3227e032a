/*
 * Holds an integer row and column pair that converts to and from a Unity Vector2, with x as the
 * column and y as the row. Conversions from a Vector2 truncate the floats, while ConvertTo returns
 * the cell's center. Equality, hashing and arithmetic work on both fields.
 */
using UnityEngine;

public struct Int2
{
	static public Int2 Zero = new Int2(0, 0);
	public int		r;
	public int		c;

	public Int2(int _r, int _c) {
		r = _r;
		c = _c;
	}

	static public Int2 SetFrom( Vector2 v ) {
		// Casts truncate toward zero, so Vector2(2.7, -0.5) gives r 0 and c 2, not r -1.
		Int2 ret = new Int2((int)v.y, (int)v.x);
		return ret;
	}
	
	public void ConvertFrom( Vector2 v ) 
	{
		r = (int)v.y;
		c = (int)v.x;
	}

	public void ConvertTo( out Vector2 v ) {
	
		// Cell (r 1, c 3) becomes (3.5, 1.5), which is its center.
		v.x = (float)c + 0.5f;
		v.y = (float)r + 0.5f;
	}

	static public Vector2 Subtract( Int2 c1, Vector2 c2)
	{
		return new Vector2(c1.c-c2.x, c1.r-c2.y);
	}

	override public string ToString() {
		return "(" + r + "," + c + ")";
	}

    public override bool Equals(object obj)
	{
		if ( obj == null || GetType() != obj.GetType()) return false;
		
		Int2 i = (Int2)obj;
		return 
			(r == i.r) && (c == i.c);		
	}

	public override int GetHashCode()
	{
		int hash = r.GetHashCode();
		hash = (hash << 2) ^ c.GetHashCode();
		return hash;
	}

	public static Int2 operator+ (Int2 c1, Int2 c2) {
		return new Int2(c1.r+c2.r, c1.c+c2.c);
	}

	public static bool operator== ( Int2 a, Int2 b ) {
		return ((a.r==b.r) && (a.c==b.c));
	}
	
	public static bool operator!= ( Int2 a, Int2 b ) {
		if (a.r!=b.r)
			return true;
		return !(a.c==b.c);
	}

	public static Int2 operator* (Int2 c1, float f) {
		return new Int2((int)((float)c1.r*f),(int)((float)c1.c*f));
	}

	public static Int2 operator* (Int2 c1, FixedPoint f){
		return new Int2((int)((float)c1.r * f.ToFloat()), (int)((float)c1.c * f.ToFloat()));
	}
}
