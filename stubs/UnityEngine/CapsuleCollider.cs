// Stand-in for Unity: CapsuleCollider, a capsule along the local X, Y or Z axis (direction 0, 1, 2).
namespace UnityEngine;

public class CapsuleCollider : Collider
{
	[field: SerializeField] public Vector3 center { get; set; }
	[field: SerializeField] public float radius { get; set; } = 0.5f;
	// Full height, caps included.
	[field: SerializeField] public float height { get; set; } = 2f;
	[field: SerializeField] public int direction { get; set; } = 1;

	internal override bool IntersectRay(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
	{
		distance = 0f;
		normal = Vector3.zero;
		Transform t = transform;
		// In this stub, radius and height both take the one UniformScale factor; Unity scales the
		// height by the scale along the capsule's axis and the radius by the larger of the other
		// two, so results differ under non-uniform scale.
		float scale = UniformScale();
		float r = Mathf.Abs(radius) * scale;
		float halfSegment = Mathf.Max(0f, Mathf.Abs(height) * scale * 0.5f - r);
		Vector3 localAxis = direction == 0 ? new Vector3(1f, 0f, 0f) : direction == 2 ? new Vector3(0f, 0f, 1f) : new Vector3(0f, 1f, 0f);
		Vector3 axis = (t.rotation * localAxis).normalized;
		Vector3 mid = t.TransformPoint(center);
		Vector3 a = mid - axis * halfSegment;
		Vector3 b = mid + axis * halfSegment;

		// Starting inside is not a hit, as in Unity.
		float along = Mathf.Clamp(Vector3.Dot(origin - a, axis), 0f, 2f * halfSegment);
		if ((origin - (a + axis * along)).sqrMagnitude < r * r) return false;

		bool found = false;
		float best = float.PositiveInfinity;
		Vector3 bestNormal = Vector3.zero;

		// The side: the ray against the infinite cylinder, kept where it lies between the caps.
		Vector3 m = origin - a;
		Vector3 dPerp = dir - axis * Vector3.Dot(dir, axis);
		Vector3 mPerp = m - axis * Vector3.Dot(m, axis);
		float qa = Vector3.Dot(dPerp, dPerp);
		if (qa > 1e-12f)
		{
			float qb = Vector3.Dot(mPerp, dPerp);
			float qc = Vector3.Dot(mPerp, mPerp) - r * r;
			float disc = qb * qb - qa * qc;
			if (disc >= 0f)
			{
				float tHit = (-qb - Mathf.Sqrt(disc)) / qa;
				if (tHit >= 0f)
				{
					Vector3 p = origin + dir * tHit;
					float s = Vector3.Dot(p - a, axis);
					if (s >= 0f && s <= 2f * halfSegment)
					{
						found = true;
						best = tHit;
						bestNormal = (p - (a + axis * s)).normalized;
					}
				}
			}
		}
		// The caps.
		float capDistance;
		Vector3 capNormal;
		if (RaySphere(origin, dir, a, r, out capDistance, out capNormal) && capDistance < best)
		{
			found = true; best = capDistance; bestNormal = capNormal;
		}
		if (RaySphere(origin, dir, b, r, out capDistance, out capNormal) && capDistance < best)
		{
			found = true; best = capDistance; bestNormal = capNormal;
		}
		if (!found) return false;
		distance = best;
		normal = bestNormal;
		return true;
	}
}
