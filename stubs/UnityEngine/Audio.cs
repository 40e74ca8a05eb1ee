// Stand-in for Unity's audio as state holders: a playing source's time runs in unscaled time until its clip ends, unless it loops.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		float m_Length;

		AudioClip() { }

		public float length { get { return m_Length; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}

	public sealed class AudioSource : Behaviour
	{
		[NonSerialized] bool playing, oneShot;
		[NonSerialized] float m_Time;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float volume { get; set; } = 1f;
		public float dopplerLevel { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float minDistance { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public bool isPlaying { get { return playing; } }
		public float time { get { return m_Time; } set { m_Time = value; } }

		/// <summary>
		/// This only marks the source as playing and rewinds it; no sound is produced, whereas
		/// Unity plays the clip.
		/// </summary>
		public void Play()
		{
			if (clip == null) return;
			playing = true;
			m_Time = 0f;
		}

		public void Stop()
		{
			playing = false;
			m_Time = 0f;
		}

		// A source on its own object that goes away when the clip ends.
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
		{
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource s = go.AddComponent<AudioSource>();
			s.clip = clip;
			s.volume = volume;
			s.oneShot = true;
			s.Play();
		}

		internal override void Awoken()
		{
			if (playOnAwake && enabled) Play();
		}

		internal void Tick(float dt)
		{
			if (!playing || !enabled || AudioListener.pause) return;
			m_Time += dt;
			if (m_Time < clip.length) return;
			if (loop && clip.length > 0f) {
				m_Time %= clip.length;
				return;
			}
			Stop();
			if (oneShot) Destroy(gameObject);
		}
	}
}
