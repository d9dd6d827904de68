// Stand-in for Unity: Camera, its field of view and background colour (nothing is drawn).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        // Vertical, in degrees.
        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
    }
}
