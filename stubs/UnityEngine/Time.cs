// Stand-in for Unity's Time: each frame is 1/60 s of unscaled time; scaled time grows by that times timeScale.
namespace UnityEngine
{
	public static class Time
	{
		static float m_Time, m_Delta, m_Unscaled, m_UnscaledDelta;
		internal static float fixedTimeRaw;
		internal static bool inFixed;

		// Inside FixedUpdate and the physics step, time and deltaTime are the fixed ones, as in Unity.
		public static float time { get { return inFixed ? fixedTimeRaw : m_Time; } }
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : m_Delta; } }
		public static float fixedTime { get { return fixedTimeRaw; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static float unscaledTime { get { return m_Unscaled; } }
		public static float unscaledDeltaTime { get { return m_UnscaledDelta; } }

		internal static void Advance(float dt)
		{
			m_UnscaledDelta = dt;
			m_Unscaled += dt;
			m_Delta = dt * timeScale;
			m_Time += m_Delta;
		}

		internal static void Reset()
		{
			m_Time = m_Delta = m_Unscaled = m_UnscaledDelta = fixedTimeRaw = 0f;
			inFixed = false;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
		}
	}
}
