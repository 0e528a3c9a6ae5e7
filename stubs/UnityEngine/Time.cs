// Stand-in for UnityEngine.Time: a fixed step per frame (EngineRuntime.FrameStep), scaled by
// timeScale. Nothing reads the wall clock, so runs and tests repeat exactly.
namespace UnityEngine
{
	public static class Time
	{
		static float scale = 1f;

		public static float time { get; private set; }

		public static float fixedTime { get { return time; } }

		public static float deltaTime { get { return EngineRuntime.FrameStep * scale; } }

		public static float realtimeSinceStartup { get; private set; }

		public static float timeScale
		{
			get { return scale; }
			set { scale = value < 0 ? 0 : value; }
		}

		internal static void Advance()
		{
			time += deltaTime;
			realtimeSinceStartup += EngineRuntime.FrameStep;
		}

		internal static void Reset()
		{
			time = 0;
			realtimeSinceStartup = 0;
			scale = 1f;
		}
	}
}
