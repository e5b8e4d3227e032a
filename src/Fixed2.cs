/*
 * Holds a 2D vector of FixedPoint parts with arithmetic, length, normalization and conversion to
 * and from Unity's float vectors. Every operator returns a new value; only Normalize changes a
 * vector in place.
 */
using UnityEngine;

// A 2D vector of FixedPoint: positions and directions on the battle board.
public struct Fixed2
{
	public FixedPoint x;
	public FixedPoint y;

	public static readonly Fixed2 Zero = new Fixed2(0, 0);
	/// <summary>
	/// Lowercase aliases hold the same values as Zero and Up.
	/// </summary>
	public static readonly Fixed2 zero = Zero;
	public static readonly Fixed2 One = new Fixed2(1, 1);
	public static readonly Fixed2 Up = new Fixed2(0, 1);
	public static readonly Fixed2 up = Up;
	public static readonly Fixed2 Down = new Fixed2(0, -1);
	public static readonly Fixed2 Left = new Fixed2(-1, 0);
	public static readonly Fixed2 Right = new Fixed2(1, 0);

	public Fixed2(FixedPoint _x, FixedPoint _y)
	{
		x = _x;
		y = _y;
	}

	public static Fixed2 FromVector2(Vector2 v) { return new Fixed2((FixedPoint)v.x, (FixedPoint)v.y); }
	public Vector2 ToVector2() { return new Vector2(x.ToFloat(), y.ToFloat()); }
	/// <summary>
	/// z is always 0, so the vector lies in the XY plane.
	/// </summary>
	public Vector3 ToVector3() { return new Vector3(x.ToFloat(), y.ToFloat(), 0f); }

	/// <summary>
	/// No square root is taken, so DistanceSq compares distances more cheaply; for (3, 4) this
	/// gives 25, and Magnitude gives 5.
	/// </summary>
	public FixedPoint SqrMagnitude() { return x * x + y * y; }
	public FixedPoint Magnitude() { return FixedPoint.Sqrt(SqrMagnitude()); }

	public Fixed2 Normalized()
	{
		FixedPoint m = Magnitude();
		// A zero-length vector returns Zero rather than dividing by zero.
		return m == FixedPoint.Zero ? Zero : new Fixed2(x / m, y / m);
	}

	/// <summary>
	/// Assigning to this changes only the variable it is called on; a struct copy returned by a
	/// property is left as it was.
	/// </summary>
	public void Normalize() { this = Normalized(); }

	public static FixedPoint DistanceSq(Fixed2 a, Fixed2 b) { return (a - b).SqrMagnitude(); }
	public static FixedPoint Distance(Fixed2 a, Fixed2 b) { return (a - b).Magnitude(); }

	public static Fixed2 operator +(Fixed2 a, Fixed2 b) { return new Fixed2(a.x + b.x, a.y + b.y); }
	public static Fixed2 operator -(Fixed2 a, Fixed2 b) { return new Fixed2(a.x - b.x, a.y - b.y); }
	public static Fixed2 operator -(Fixed2 a) { return new Fixed2(-a.x, -a.y); }
	public static Fixed2 operator *(Fixed2 a, FixedPoint f) { return new Fixed2(a.x * f, a.y * f); }
	public static Fixed2 operator *(FixedPoint f, Fixed2 a) { return new Fixed2(a.x * f, a.y * f); }
	public static Fixed2 operator /(Fixed2 a, FixedPoint f) { return new Fixed2(a.x / f, a.y / f); }
	public static bool operator ==(Fixed2 a, Fixed2 b) { return a.x == b.x && a.y == b.y; }
	public static bool operator !=(Fixed2 a, Fixed2 b) { return !(a == b); }

	public override bool Equals(object obj) { return obj is Fixed2 && this == (Fixed2)obj; }
	/// <summary>
	/// Shifting y keeps (a, b) and (b, a) from always hashing alike, as a plain XOR would.
	/// </summary>
	public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
	public override string ToString() { return "(" + x + ", " + y + ")"; }
}
