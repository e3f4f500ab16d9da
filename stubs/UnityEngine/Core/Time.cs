// Stand-in for the game engine's Time: simulated time advanced by the frame loop (1/30 s a frame).
namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameDelta = 1f / 30f;
		static float s_Time, s_UnscaledTime;
		static int s_FrameCount;

		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get { return FrameDelta * timeScale; } }
		public static float unscaledDeltaTime { get { return FrameDelta; } }
		public static float time { get { return s_Time; } }
		public static float unscaledTime { get { return s_UnscaledTime; } }
		public static float realtimeSinceStartup { get { return s_UnscaledTime; } }
		public static int frameCount { get { return s_FrameCount; } }

		internal static void Advance()
		{
			s_FrameCount++;
			s_Time += FrameDelta * timeScale;
			s_UnscaledTime += FrameDelta;
		}
	}
}
