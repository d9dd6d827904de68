// Stand-in for Unity: Texture, an image's size.
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }
}
