// Stand-in for Unity: Collider, the base of the collider shapes that Physics.Raycast tests.
namespace UnityEngine;

public class Collider : Component
{
	[field: SerializeField] public bool enabled { get; set; } = true;
	[field: SerializeField] public bool isTrigger { get; set; }

	// The rigidbody on this object or the nearest parent, as Unity attaches it.
	public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

	// Distance along the ray (normalized direction) to the surface, and its normal; false if it misses or starts inside.
	internal virtual bool IntersectRay(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
	{
		distance = 0f;
		normal = Vector3.zero;
		return false;
	}

	// Largest absolute component of the transform's world scale (the stand-in assumes it uniform).
	internal float UniformScale()
	{
		Vector3 s = transform.lossyScale;
		return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
	}

	// Ray against a sphere; misses when the origin is inside.
	internal static bool RaySphere(Vector3 origin, Vector3 direction, Vector3 center, float radius, out float distance, out Vector3 normal)
	{
		distance = 0f;
		normal = Vector3.zero;
		Vector3 m = origin - center;
		float c = Vector3.Dot(m, m) - radius * radius;
		if (c < 0f) return false;
		float b = Vector3.Dot(m, direction);
		if (b > 0f) return false;
		float disc = b * b - c;
		if (disc < 0f) return false;
		distance = -b - Mathf.Sqrt(disc);
		if (distance < 0f) distance = 0f;
		normal = (origin + direction * distance - center).normalized;
		return true;
	}
}
