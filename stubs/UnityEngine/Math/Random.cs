// Stands in for UnityEngine.Random: a seedable System.Random (int Range excludes max, float Range includes it).
namespace UnityEngine
{
	public static class Random
	{
		/// <summary>
		/// Each run starts from this fixed seed, whereas Unity seeds its generator from an
		/// arbitrary value at startup.
		/// </summary>
		internal const int k_startSeed = 12345;
		static int s_seed = k_startSeed;
		static System.Random s_rand = new System.Random(s_seed);

		public static int seed
		{
			get { return s_seed; }
			set { s_seed = value; s_rand = new System.Random(value); }
		}

		public static float value { get { return (float)(s_rand.Next(0, 16777217) / 16777216.0); } }

		public static int Range(int min, int max)
		{
			return max > min ? s_rand.Next(min, max) : (max < min ? max + 1 + s_rand.Next(min - max) : min);
		}

		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
				return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
			}
		}
	}
}
