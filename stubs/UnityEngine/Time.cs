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
			get { return Host.FixedDeltaTime; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)Host.s_time; }
		}

		public static int frameCount
		{
			get { return Host.s_frameCount; }
		}

		// The game's physics step: 60 a second, as its TickManager's ticks imply.
		public static float fixedDeltaTime = 1f / 60f;

		public static float fixedTime
		{
			get { return (float)Host.s_fixedTime; }
		}
	}
}
