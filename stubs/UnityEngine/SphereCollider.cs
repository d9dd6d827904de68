// Stand-in for Unity: SphereCollider, a sphere shape in the collider's local space.
namespace UnityEngine;

public class SphereCollider : Collider
{
	[field: SerializeField] public Vector3 center { get; set; }
	[field: SerializeField] public float radius { get; set; } = 0.5f;

	internal override bool IntersectRay(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
	{
		return RaySphere(origin, direction, transform.TransformPoint(center), Mathf.Abs(radius) * UniformScale(), out distance, out normal);
	}
}
