// A 3D vector of FixedPoint: the ranged towers' view of the tilted board.
public struct Fixed3
{
	public FixedPoint x;
	public FixedPoint y;
	public FixedPoint z;

	public static readonly Fixed3 Zero = new Fixed3(0, 0, 0);
	public static readonly Fixed3 Forward = new Fixed3(0, 0, 1);

	public Fixed3(FixedPoint _x, FixedPoint _y, FixedPoint _z)
	{
		x = _x;
		y = _y;
		z = _z;
	}

	/// <summary>
	/// A Fixed2 becomes (x, y, 0); the implicit conversion below goes through this, so board points
	/// can be passed where a Fixed3 is wanted.
	/// </summary>
	public Fixed3(Fixed2 v) : this(v.x, v.y, 0) {}

	/// <summary>
	/// Length as the Sqrt of the vector's dot product with itself; FixedPoint.Sqrt returns Zero for
	/// a zero sum, so Zero has magnitude 0.
	/// </summary>
	public FixedPoint Magnitude() { return FixedPoint.Sqrt(Dot(this, this)); }

	public static FixedPoint Dot(Fixed3 a, Fixed3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

	public static implicit operator Fixed3(Fixed2 v) { return new Fixed3(v); }
	public static Fixed3 operator +(Fixed3 a, Fixed3 b) { return new Fixed3(a.x + b.x, a.y + b.y, a.z + b.z); }
	public static Fixed3 operator -(Fixed3 a, Fixed3 b) { return new Fixed3(a.x - b.x, a.y - b.y, a.z - b.z); }
	public static Fixed3 operator *(Fixed3 a, FixedPoint f) { return new Fixed3(a.x * f, a.y * f, a.z * f); }
}
