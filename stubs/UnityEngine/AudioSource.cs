// Stand-in for Unity: AudioSource, playing state of a clip (no sound; isPlaying holds from Play to Stop or Pause, clip length is not simulated).
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        [System.NonSerialized] private bool m_Playing;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = System.Math.Clamp(value, 0f, 1f); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool isPlaying { get { return m_Playing; } }

        public void Play()
        {
            m_Playing = true;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        public void Pause()
        {
            m_Playing = false;
        }
    }
}
