// Stand-in for UnityEngine.AudioSource and AudioClip: nothing is heard; a source keeps its settings and play state.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}

	public sealed class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] bool m_Loop;

		// A copy made by Instantiate does not play.
		[System.NonSerialized] bool m_Playing;
		[System.NonSerialized] float m_StartTime;

		public AudioClip clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		public float volume
		{
			get { return m_Volume; }
			set { m_Volume = Mathf.Clamp01(value); }
		}

		public bool loop
		{
			get { return m_Loop; }
			set { m_Loop = value; }
		}

		public bool isPlaying
		{
			get
			{
				if (!m_Playing)
					return false;
				if (m_Loop)
					return true;
				float length = m_Clip != null ? m_Clip.length : 0f;
				return Time.time < m_StartTime + length;
			}
		}

		public void Play()
		{
			PlayDelayed(0f);
		}

		public void PlayDelayed(float delay)
		{
			m_Playing = true;
			m_StartTime = Time.time + delay;
		}

		public void Stop()
		{
			m_Playing = false;
		}
	}
}
