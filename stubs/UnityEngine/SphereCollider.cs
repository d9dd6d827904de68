// Stand-in for Unity: SphereCollider, a sphere shape in the collider's local space.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override bool IntersectRay(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            return RaySphere(origin, direction, transform.TransformPoint(m_Center), Mathf.Abs(m_Radius) * UniformScale(), out distance, out normal);
        }
    }
}
