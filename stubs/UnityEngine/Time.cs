// Stands in for UnityEngine.Time: the host's clock, advanced by a fixed delta each frame so that every run repeats.
namespace UnityEngine
{
	public static class Time
	{
		public static float time
		{
			get { return (float)Host.s_time; }
		}

		public static float deltaTime
		{
			get { return Host.FixedDeltaTime * Host.s_timeScale; }
		}

		public static float timeScale
		{
			get { return Host.s_timeScale; }
			set { Host.s_timeScale = value < 0f ? 0f : value; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)Host.s_realtime; }
		}

		public static int frameCount
		{
			get { return Host.s_frameCount; }
		}

		// One fixed step per frame.
		public static float fixedDeltaTime
		{
			get { return Host.FixedDeltaTime; }
		}

		public static float fixedTime
		{
			get { return (float)Host.s_time; }
		}
	}
}
