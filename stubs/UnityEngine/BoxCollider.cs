// Stand-in for Unity: BoxCollider, a box shape in the collider's local space.
namespace UnityEngine;

public class BoxCollider : Collider
{
	[field: SerializeField] public Vector3 center { get; set; }
	[field: SerializeField] public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

	internal override bool IntersectRay(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
	{
		distance = 0f;
		normal = Vector3.zero;
		Transform t = transform;
		Quaternion rotation = t.rotation;
		Quaternion inverse = Quaternion.Inverse(rotation);
		Vector3 scale = t.lossyScale;
		Vector3 half = new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), Mathf.Abs(size.z * scale.z)) * 0.5f;
		// The box's axes in world space, with the ray brought into them.
		Vector3 lo = inverse * (origin - t.TransformPoint(center));
		Vector3 ld = inverse * direction;
		float[] o = { lo.x, lo.y, lo.z };
		float[] d = { ld.x, ld.y, ld.z };
		float[] h = { half.x, half.y, half.z };

		float tNear = float.NegativeInfinity;
		float tFar = float.PositiveInfinity;
		int nearAxis = -1;
		float nearSign = 0f;
		for (int axis = 0; axis < 3; axis++)
		{
			float oa = o[axis], da = d[axis], ha = h[axis];
			if (Mathf.Abs(da) < 1e-9f)
			{
				if (oa < -ha || oa > ha) return false;
				continue;
			}
			float t1 = (-ha - oa) / da;
			float t2 = (ha - oa) / da;
			float sign = -1f;
			if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
			if (t1 > tNear) { tNear = t1; nearAxis = axis; nearSign = sign; }
			if (t2 < tFar) tFar = t2;
			if (tNear > tFar) return false;
		}
		// Starting inside (or a box with no extent along the ray) is not a hit, as in Unity.
		if (nearAxis < 0 || tNear < 0f || tFar < 0f) return false;
		Vector3 localNormal = nearAxis == 0 ? new Vector3(nearSign, 0f, 0f)
			: nearAxis == 1 ? new Vector3(0f, nearSign, 0f) : new Vector3(0f, 0f, nearSign);
		distance = tNear;
		normal = rotation * localNormal;
		return true;
	}
}
