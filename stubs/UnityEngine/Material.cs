// Stand-in for Unity: Material, a shader with a colour and a main texture.
namespace UnityEngine
{
    public class Material : Object
    {
        private Shader m_Shader;
        private Color m_Color = new Color(1f, 1f, 1f, 1f);
        private Texture m_MainTexture;

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            m_Color = source.m_Color;
            m_MainTexture = source.m_MainTexture;
            name = source.name;
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public Texture mainTexture { get { return m_MainTexture; } set { m_MainTexture = value; } }
    }
}
