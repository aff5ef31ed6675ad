// Stands in for UnityEngine.Time: frame times from a real clock, scaled by timeScale.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static double lastFrameStart;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedUnscaledDeltaTime => 0.02f;
		/// <summary>Unity caps one frame's delta at a third of a second.</summary>
		private const float maximumDeltaTime = 1f / 3f;
		public static int frameCount { get; private set; }

		internal static void BeginFrame()
		{
			double now = clock.Elapsed.TotalSeconds;
			float delta = frameCount == 0 ? 0f : System.Math.Min((float)(now - lastFrameStart), maximumDeltaTime);
			lastFrameStart = now;
			frameCount++;
			unscaledDeltaTime = delta;
			unscaledTime += delta;
			deltaTime = delta * timeScale;
			time += deltaTime;
		}

		/// <summary>Seconds since the current frame began.</summary>
		internal static double SinceFrameStart => clock.Elapsed.TotalSeconds - lastFrameStart;

		internal static void Restart()
		{
			time = deltaTime = unscaledDeltaTime = unscaledTime = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}
}
