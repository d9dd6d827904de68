// Stand-in for Unity: Sprite, a rectangle of a texture with a pivot.
namespace UnityEngine
{
    public class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;

        private Sprite()
        {
        }

        // pivot is normalized to the rectangle (0,0 bottom-left, 1,1 top-right).
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.m_Texture = texture;
            sprite.m_Rect = rect;
            sprite.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.name = "";
            return sprite;
        }

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
        // In pixels from the rectangle's bottom-left corner, as Unity reports it.
        public Vector2 pivot { get { return m_Pivot; } }
    }
}
