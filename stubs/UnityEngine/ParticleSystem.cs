// Stand-in for Unity: ParticleSystem, its playing state (no particles; child systems are not played along).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [System.NonSerialized] private bool m_Playing;

        public bool isPlaying { get { return m_Playing; } }

        public void Play()
        {
            m_Playing = true;
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }
}
