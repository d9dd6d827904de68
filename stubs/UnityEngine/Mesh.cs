// Stand-in for Unity: Mesh, vertex and triangle arrays (get returns a copy, set stores a copy, as Unity).
namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private int[] m_Triangles = new int[0];

        public Mesh()
        {
            name = "";
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; }
        }
    }
}
