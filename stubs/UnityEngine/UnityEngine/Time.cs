// Stand-in for Unity's Time: one clock advanced by a fixed step per frame of the player loop.
namespace UnityEngine
{
	public static class Time
	{
		internal const double Step = 1.0 / 60.0;
		internal static double s_Time, s_Unscaled, s_Realtime, s_LevelLoad;
		internal static int s_Frame;
		internal static float s_Delta, s_UnscaledDelta;
		public static float time => (float)s_Time;
		public static float deltaTime => s_Delta;
		public static float unscaledTime => (float)s_Unscaled;
		public static float unscaledDeltaTime => s_UnscaledDelta;
		public static float realtimeSinceStartup => (float)s_Realtime;
		public static double realtimeSinceStartupAsDouble => s_Realtime;
		public static float timeSinceLevelLoad => (float)(s_Time - s_LevelLoad);
		public static float fixedTime => (float)s_Time;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount => s_Frame;

		/// <summary>
		/// Unlike Unity, whose deltas and realtimeSinceStartup follow the wall clock, each call
		/// here adds exactly Step, and only the scaled clock is multiplied by timeScale.
		/// </summary>
		internal static void Advance()
		{
			double step = Step;
			s_Frame++;
			s_UnscaledDelta = (float)step;
			s_Delta = (float)(step * timeScale);
			s_Time += s_Delta;
			s_Unscaled += step;
			s_Realtime += step;
		}
		internal static void Reset()
		{
			s_Time = s_Unscaled = s_Realtime = s_LevelLoad = 0; s_Frame = 0; s_Delta = s_UnscaledDelta = 0f;
			timeScale = 1f; fixedDeltaTime = 0.02f;
		}
	}
}
