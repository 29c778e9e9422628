// Stand-in for UnityEngine.Time (Unity 4): game time advanced by Player's frames; the fixed step inside FixedUpdate.
namespace UnityEngine
{
	public static class Time
	{
		internal const float FixedStep = 0.02f;
		internal const float FrameStep = 1f / 30f;
		internal static double Now, FixedNow;
		internal static float Delta = FrameStep;
		internal static bool InFixed;

		public static float deltaTime
		{
			get { return InFixed ? FixedStep : Delta; }
		}

		public static float time
		{
			get { return (float)(InFixed ? FixedNow : Now); }
		}

		public static float timeScale
		{
			get { return 1f; }
		}

		internal static void Reset()
		{
			Now = FixedNow = 0;
			Delta = FrameStep;
			InFixed = false;
		}
	}
}
