// Stand-in for Unity: UnityEngine.AI.NavMeshHit, the result of NavMesh.SamplePosition.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        private Vector3 m_Position;
        private float m_Distance;
        private bool m_Hit;

        public Vector3 position { get { return m_Position; } set { m_Position = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public bool hit { get { return m_Hit; } set { m_Hit = value; } }
    }
}
