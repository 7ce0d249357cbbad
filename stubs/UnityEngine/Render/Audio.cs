// Stand-in for the Unity engine, written for this game (AlneLin lunar base): AudioSource, AudioClip, AudioListener; no sound is made, playback is timed in unscaled time.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] private int m_Samples;
        [SerializeField] private int m_Frequency;

        private AudioClip() { }

        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, m_Samples = lengthSamples, m_Frequency = frequency };
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private float m_DopplerLevel = 1f;
        [SerializeField] private float m_MinDistance = 1f;
        [SerializeField] private float m_MaxDistance = 500f;
        [System.NonSerialized] private bool m_Playing;
        [System.NonSerialized] private float m_StartedAt;

        // Stand-in only: the clip of the last PlayOneShot call.
        [System.NonSerialized] public AudioClip lastOneShot;
        [System.NonSerialized] public float lastOneShotVolume;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = Mathf.Clamp(value, -3f, 3f); }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Mathf.Clamp01(value); }
        public float dopplerLevel { get => m_DopplerLevel; set => m_DopplerLevel = Mathf.Clamp(value, 0f, 5f); }
        public float minDistance { get => m_MinDistance; set => m_MinDistance = Mathf.Max(0f, value); }
        public float maxDistance { get => m_MaxDistance; set => m_MaxDistance = Mathf.Max(0f, value); }

        /// <summary>
        /// Playback is timed against the clip length in unscaled seconds, ignoring pitch, so a clip
        /// at pitch 2 still counts as playing for its full length, where Unity plays it through in
        /// half the time.
        /// </summary>
        public bool isPlaying
            => m_Playing && m_Clip != null && (m_Loop || Time.unscaledTime - m_StartedAt < m_Clip.length);

        public void Play()
        {
            m_Playing = m_Clip != null;
            m_StartedAt = Time.unscaledTime;
        }

        public void Stop() => m_Playing = false;

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            lastOneShot = clip;
            lastOneShotVolume = volumeScale;
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake && m_Clip != null && !m_Playing) Play();
        }

        private void OnDisable() => Stop();
    }
}
