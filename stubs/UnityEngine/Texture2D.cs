// Stand-in for Unity: Texture2D, a readable grid of colours (GetPixel clamps its coordinates).
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private readonly Color[] m_Pixels;

        public Texture2D(int width, int height)
        {
            m_Width = System.Math.Max(width, 1);
            m_Height = System.Math.Max(height, 1);
            m_Pixels = new Color[m_Width * m_Height];
            name = "";
        }

        public Color GetPixel(int x, int y)
        {
            x = System.Math.Clamp(x, 0, m_Width - 1);
            y = System.Math.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }

        // Pixels outside the texture are ignored.
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }

        // Uploads to the GPU in Unity; nothing to do here.
        public void Apply()
        {
        }
    }
}
