// The battle's random numbers: a multiply-with-carry generator every client seeds alike each tick.
public static class SyncedRandom
{
	static uint s_z = 362436069;
	static uint s_w = 521288629;

	public static void SetSeeds(uint z, uint w)
	{
		s_z = z != 0 ? z : 362436069;
		s_w = w != 0 ? w : 521288629;
	}

	public static uint Next()
	{
		s_z = 36969 * (s_z & 65535) + (s_z >> 16);
		s_w = 18000 * (s_w & 65535) + (s_w >> 16);
		return (s_z << 16) + s_w;
	}

	// min inclusive, max exclusive (as Unity's int Random.Range).
	public static int Range(int min, int max)
	{
		if (max <= min)
			return min;
		return min + (int)(Next() % (uint)(max - min));
	}

	// min and max inclusive.
	public static FixedPoint Range(FixedPoint min, FixedPoint max)
	{
		if (max <= min)
			return min;
		ulong span = (ulong)(max.rawValue - min.rawValue) + 1;
		ulong r = ((ulong)Next() << 32 | Next()) % span;
		return FixedPoint.FromRaw(min.rawValue + (long)r);
	}
}
