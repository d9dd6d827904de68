// Stand-in for Unity: UnityEngine.UI.Graphic, the colour of a UI element (nothing is drawn).
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        [SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
    }
}
