// Stand-in for Unity: UnityEngine.UI.Image, a UI sprite with a fill amount.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        // Clamped to 0..1.
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = System.Math.Clamp(value, 0f, 1f); } }
    }
}
