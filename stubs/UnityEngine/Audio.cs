// Stand-in for UnityEngine.AudioClip, AudioSource and AudioListener: held only, nothing is heard. A source plays for
// its clip's length.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip() { }

        public float length { get; private set; }

        /// <summary>A blank clip of the given length in samples.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = lengthSamples / (float)frequency };
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private int m_Priority = 128;
        private float playedAt = float.NegativeInfinity;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = value; }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public int priority { get => m_Priority; set => m_Priority = value; }

        public bool isPlaying
            => isActiveAndEnabled && m_Clip != null && (m_Loop ? playedAt > float.NegativeInfinity : Time.unscaledTime < playedAt + m_Clip.length);

        private void OnEnable()
        {
            if (m_PlayOnAwake) Play();
        }

        /// <summary>
        /// Pitch is ignored here, so isPlaying lasts the clip's length at any pitch; in Unity a
        /// higher pitch ends it sooner.
        /// </summary>
        public void Play() => playedAt = Time.unscaledTime;

        /// <summary>Nothing is heard, so nothing is left behind.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
