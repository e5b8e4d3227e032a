// Fixed32 is the same number as FixedPoint: the battle code writes both names.
global using Fixed32 = FixedPoint;
using System;
using System.Globalization;

// A 32.32 fixed-point number: every client computes the lock-step battle to the same bit.
public struct FixedPoint
{
	const int kShift = 32;
	/// <summary>
	/// kOne is 2^32, the raw value of 1: a number v is stored as v * 2^32, so 1.5 has raw
	/// 0x1_8000_0000.
	/// </summary>
	const long kOne = 1L << kShift;

	/// <summary>
	/// The raw long is the whole state; equality, ordering and hashing all compare it directly.
	/// </summary>
	public long rawValue;

	public static readonly FixedPoint Zero = FromRaw(0);
	public static readonly FixedPoint zero = Zero;
	public static readonly FixedPoint One = FromRaw(kOne);
	public static readonly FixedPoint one = One;
	public static readonly FixedPoint NegativeOne = FromRaw(-kOne);
	public static readonly FixedPoint Two = FromInt(2);
	public static readonly FixedPoint Three = FromInt(3);
	public static readonly FixedPoint Point1 = FromTenths(1);
	public static readonly FixedPoint Point2 = FromTenths(2);
	public static readonly FixedPoint Point3 = FromTenths(3);
	public static readonly FixedPoint Point5 = FromTenths(5);
	public static readonly FixedPoint Point6 = FromTenths(6);
	public static readonly FixedPoint Point8 = FromTenths(8);
	public static readonly FixedPoint OnePoint5 = FromTenths(15);
	public static readonly FixedPoint PI = (FixedPoint)Math.PI;
	public static readonly FixedPoint TWOPI = (FixedPoint)(2.0 * Math.PI);
	public static readonly FixedPoint Rad2Deg = (FixedPoint)(180.0 / Math.PI);
	/// <summary>
	/// The largest raw long, just under 2^31 as a number.
	/// </summary>
	public static readonly FixedPoint MaxValue = FromRaw(long.MaxValue);

	public static FixedPoint FromRaw(long raw)
	{
		FixedPoint f;
		f.rawValue = raw;
		return f;
	}

	public static FixedPoint FromInt(int i) { return FromRaw((long)i << kShift); }
	/// <summary>
	/// The shift comes before the division, which truncates toward zero: FromTenths(1) has raw
	/// 4294967296 / 10 = 429496729, a little under 0.1.
	/// </summary>
	public static FixedPoint FromTenths(int i) { return FromRaw(((long)i << kShift) / 10); }
	public static FixedPoint FromHundreths(int i) { return FromRaw(((long)i << kShift) / 100); }
	public static FixedPoint FromThousandths(int i) { return FromRaw(((long)i << kShift) / 1000); }
	/// <summary>
	/// The parts are added, so FromParts(-1, 500) is -0.5, not -1.5.
	/// </summary>
	public static FixedPoint FromParts(int whole, int thousandths) { return FromInt(whole) + FromThousandths(thousandths); }

	public static FixedPoint Parse(string s)
	{
		return FromDecimal(decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
	}

	public static FixedPoint Create(object o)
	{
		return FromDecimal(Convert.ToDecimal(o, CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Math.Round on a decimal rounds a midpoint to even; a value too large for a long throws
	/// OverflowException at the cast.
	/// </summary>
	static FixedPoint FromDecimal(decimal d) { return FromRaw((long)Math.Round(d * kOne)); }

	public float ToFloat() { return (float)rawValue / kOne; }
	public double ToDouble() { return (double)rawValue / kOne; }
	/// <summary>
	/// The arithmetic shift floors, so -1.5 gives -2.
	/// </summary>
	public int ToInt() { return (int)(rawValue >> kShift); }
	/// <summary>
	/// Adds one half and floors: 2.5 gives 3 and -2.5 gives -2.
	/// </summary>
	public int RoundToInt() { return (int)((rawValue + (kOne >> 1)) >> kShift); }
	public FixedPoint Inverse() { return One / this; }

	public static int RoundToInt(FixedPoint f) { return f.RoundToInt(); }
	public static FixedPoint Round(FixedPoint f) { return FromInt(f.RoundToInt()); }
	public static FixedPoint Abs(FixedPoint f) { return FromRaw(Math.Abs(f.rawValue)); }
	public static FixedPoint Sign(FixedPoint f) { return FromInt(Math.Sign(f.rawValue)); }
	public static FixedPoint Max(FixedPoint a, FixedPoint b) { return a.rawValue > b.rawValue ? a : b; }
	public static FixedPoint Min(FixedPoint a, FixedPoint b) { return a.rawValue < b.rawValue ? a : b; }
	public static FixedPoint Clamp01(FixedPoint f) { return f < Zero ? Zero : (f > One ? One : f); }

	public static FixedPoint Lerp(FixedPoint a, FixedPoint b, FixedPoint t)
	{
		return a + (b - a) * Clamp01(t);
	}

	public static FixedPoint InverseLerp(FixedPoint a, FixedPoint b, FixedPoint v)
	{
		// Equal ends return Zero instead of dividing by zero.
		if (a == b)
			return Zero;
		return Clamp01((v - a) / (b - a));
	}

	// Unity's Repeat: t wrapped into [0, length).
	public static FixedPoint Repeat(FixedPoint t, FixedPoint length)
	{
		// The % keeps the sign of t, so one added length moves a negative remainder into range:
		// Repeat(-1, 3) takes -1 to 2. A zero length throws DivideByZeroException.
		long r = t.rawValue % length.rawValue;
		return FromRaw(r < 0 ? r + length.rawValue : r);
	}

	public static FixedPoint Sqrt(FixedPoint f)
	{
		if (f.rawValue <= 0)
			return Zero;
		// The result's raw value is sqrt(raw * 2^32), built in 128 bits so the shift can't
		// overflow. The double estimate is then stepped down and up to the exact floor, so every
		// client gets the same bits. Example: Sqrt(4) has n = 4 * 2^64 and x = 2 * 2^32, which is
		// 2.
		UInt128 n = (UInt128)(ulong)f.rawValue << kShift;
		ulong x = (ulong)Math.Sqrt((double)n);
		while ((UInt128)x * x > n)
			x--;
		while ((UInt128)(x + 1) * (x + 1) <= n)
			x++;
		return FromRaw((long)x);
	}

	static readonly FixedPoint s_atanA = (FixedPoint)0.2447;
	static readonly FixedPoint s_atanB = (FixedPoint)0.0663;

	// Angle of (x, y) in radians, -PI..PI; atan on 0..1 by a polynomial (error under 0.0015 rad).
	public static FixedPoint Atan2(FixedPoint y, FixedPoint x)
	{
		if (x.rawValue == 0 && y.rawValue == 0)
			return Zero;
		FixedPoint ax = Abs(x), ay = Abs(y);
		bool swap = ay > ax;
		// Dividing the smaller side by the larger keeps z in 0..1, where the polynomial holds.
		FixedPoint z = swap ? ax / ay : ay / ax;
		// At z = 0 this is 0 and at z = 1 it is PI/4.
		FixedPoint a = PI / 4 * z - z * (z - One) * (s_atanA + s_atanB * z);
		if (swap)
			a = PI / 2 - a;
		if (x.rawValue < 0)
			a = PI - a;
		return y.rawValue < 0 ? -a : a;
	}

	public static implicit operator FixedPoint(int i) { return FromInt(i); }
	/// <summary>
	/// Rounds to the nearest raw value, so (FixedPoint)0.5f is exactly half.
	/// </summary>
	public static explicit operator FixedPoint(float f) { return FromRaw((long)Math.Round((double)f * kOne)); }
	public static explicit operator FixedPoint(double d) { return FromRaw((long)Math.Round(d * kOne)); }
	public static explicit operator float(FixedPoint f) { return f.ToFloat(); }
	public static explicit operator int(FixedPoint f) { return f.ToInt(); }

	public static FixedPoint operator +(FixedPoint a, FixedPoint b) { return FromRaw(a.rawValue + b.rawValue); }
	public static FixedPoint operator -(FixedPoint a, FixedPoint b) { return FromRaw(a.rawValue - b.rawValue); }
	public static FixedPoint operator -(FixedPoint a) { return FromRaw(-a.rawValue); }
	/// <summary>
	/// The product is formed in 128 bits and shifted back 32; the shift floors, and the cast to
	/// long drops any high bits. 1.5 * 2 gives raw 3 * 2^64 &gt;&gt; 32, which is 3.
	/// </summary>
	public static FixedPoint operator *(FixedPoint a, FixedPoint b) { return FromRaw((long)(((Int128)a.rawValue * b.rawValue) >> kShift)); }
	/// <summary>
	/// The dividend is shifted up 32 bits first so the quotient keeps 32 fraction bits; Int128
	/// division truncates toward zero. A zero divisor throws DivideByZeroException, and so does
	/// Inverse of Zero.
	/// </summary>
	public static FixedPoint operator /(FixedPoint a, FixedPoint b) { return FromRaw((long)(((Int128)a.rawValue << kShift) / b.rawValue)); }
	/// <summary>
	/// The remainder of the raw values is the remainder of the numbers, with the sign of a.
	/// </summary>
	public static FixedPoint operator %(FixedPoint a, FixedPoint b) { return FromRaw(a.rawValue % b.rawValue); }

	public static bool operator ==(FixedPoint a, FixedPoint b) { return a.rawValue == b.rawValue; }
	public static bool operator !=(FixedPoint a, FixedPoint b) { return a.rawValue != b.rawValue; }
	public static bool operator <(FixedPoint a, FixedPoint b) { return a.rawValue < b.rawValue; }
	public static bool operator >(FixedPoint a, FixedPoint b) { return a.rawValue > b.rawValue; }
	public static bool operator <=(FixedPoint a, FixedPoint b) { return a.rawValue <= b.rawValue; }
	public static bool operator >=(FixedPoint a, FixedPoint b) { return a.rawValue >= b.rawValue; }

	public int CompareTo(FixedPoint other) { return rawValue.CompareTo(other.rawValue); }
	public override bool Equals(object obj) { return obj is FixedPoint && ((FixedPoint)obj).rawValue == rawValue; }
	public override int GetHashCode() { return rawValue.GetHashCode(); }
	/// <summary>
	/// Goes through float, so only about seven significant digits show; rawValue holds the exact
	/// value.
	/// </summary>
	public override string ToString() { return ToFloat().ToString(CultureInfo.InvariantCulture); }
	public string ToString(string format) { return ToFloat().ToString(format, CultureInfo.InvariantCulture); }
}
