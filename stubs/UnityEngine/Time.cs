// Stand-in for UnityEngine.Time: a deterministic frame clock, 1/60 s a frame (scaled by timeScale), fixed step 0.02 s.
namespace UnityEngine
{
	public static class Time
	{
		const float frameDelta = 1f / 60f;
		static float m_Time;
		static float m_TimeScale = 1f;
		static bool firstFrameDone;
		internal static float fixedTime;
		internal static bool inFixedStep;
		internal static int frameCount;

		public static float deltaTime
		{
			// Frame delta is fixed at 1/60 s times timeScale, while Unity measures real frame
			// time.
			get { return inFixedStep ? fixedDeltaTime : frameDelta * m_TimeScale; }
		}

		public static float time
		{
			get { return inFixedStep ? fixedTime : m_Time; }
		}

		public static float timeScale
		{
			get { return m_TimeScale; }
			set { m_TimeScale = value < 0f ? 0f : value; }
		}

		public static float fixedDeltaTime { get; set; } = 0.02f;

		internal static void BeginFrame()
		{
			if (firstFrameDone)
				m_Time += frameDelta * m_TimeScale;
			firstFrameDone = true;
		}

		internal static void EndFrame()
		{
			frameCount++;
		}

		internal static void Clear()
		{
			m_Time = 0f;
			m_TimeScale = 1f;
			firstFrameDone = false;
			fixedTime = 0f;
			inFixedStep = false;
			frameCount = 0;
			fixedDeltaTime = 0.02f;
		}
	}
}
