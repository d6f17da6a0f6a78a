// Stand-in for the Unity engine (UnityEngine.Time): a deterministic clock advanced by EngineLoop.Frame.
namespace UnityEngine
{
	public sealed class Time
	{
		internal static double s_time;
		internal static double s_unscaledTime;
		internal static int s_frameCount;
		private static float s_timeScale = 1f;
		private static float s_fixedDeltaTime = 0.02f;

		internal static void ResetTime()
		{
			s_time = 0.0;
			s_unscaledTime = 0.0;
			s_frameCount = 0;
			s_timeScale = 1f;
			s_fixedDeltaTime = 0.02f;
		}

		public static float time { get { return (float)s_time; } }
		public static float deltaTime { get { return EngineLoop.frameDuration * s_timeScale; } }
		public static float realtimeSinceStartup { get { return (float)s_unscaledTime; } }

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value; }
		}

		public static float fixedDeltaTime
		{
			get { return s_fixedDeltaTime; }
			set { s_fixedDeltaTime = value; }
		}
	}
}
