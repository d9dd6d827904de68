// Stand-in for Unity: SkinnedMeshRenderer, a Renderer with a bone root and a mesh.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Transform m_RootBone;
        [SerializeField] private Mesh m_Mesh;

        public Transform rootBone { get { return m_RootBone; } set { m_RootBone = value; } }
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }
}
