// Stand-in for Unity: Light, a light's flag, colour, intensity and range (nothing is lit).
namespace UnityEngine
{
    public class Light : Behaviour
    {
        [SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private float m_Range = 10f;

        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public float range { get { return m_Range; } set { m_Range = value; } }
    }
}
