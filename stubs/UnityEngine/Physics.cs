// Stand-in for Unity: Physics, ray queries against collider shapes and the rigidbody step (no collisions but a ground contact).
using System.Collections.Generic;

namespace UnityEngine;

public static class Physics
{
	public const int IgnoreRaycastLayer = 1 << 2;
	public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
	public const int AllLayers = ~0;

	public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

	// Extra length of the ground-contact ray above and below a falling body.
	internal const float groundSkin = 0.05f;

	public static bool Raycast(Vector3 origin, Vector3 direction)
	{
		RaycastHit hit;
		return Raycast(origin, direction, out hit, float.PositiveInfinity, DefaultRaycastLayers);
	}

	public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
	{
		RaycastHit hit;
		return Raycast(origin, direction, out hit, maxDistance, DefaultRaycastLayers);
	}

	public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
	{
		RaycastHit hit;
		return Raycast(origin, direction, out hit, maxDistance, layerMask);
	}

	public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
	{
		return Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
	}

	public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
	{
		return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
	}

	public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
	{
		return Cast(Object.FindObjectsOfType<Collider>(), origin, direction, out hitInfo, maxDistance, layerMask, null);
	}

	// Nearest hit among enabled colliders on active objects whose layer is in layerMask, except those skip answers true for.
	internal static bool Cast(Collider[] colliders, Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, System.Func<Collider, bool> skip)
	{
		hitInfo = default(RaycastHit);
		float length = direction.magnitude;
		if (length < 1e-9f || maxDistance < 0f) return false;
		Vector3 dir = direction / length;

		bool found = false;
		float best = maxDistance;
		foreach (Collider collider in colliders)
		{
			if (!collider || !collider.enabled) continue;
			GameObject go = collider.gameObject;
			if (!go.activeInHierarchy) continue;
			if ((layerMask & (1 << go.layer)) == 0) continue;
			if (skip != null && skip(collider)) continue;
			float distance;
			Vector3 normal;
			if (collider.IntersectRay(origin, dir, out distance, out normal) && distance <= best)
			{
				found = true;
				best = distance;
				hitInfo = new RaycastHit(collider, origin + dir * distance, normal, distance);
			}
		}
		return found;
	}

	// One fixed step for every non-kinematic rigidbody on an active scene object; the Engine calls it.
	internal static void Simulate(float dt)
	{
		if (dt <= 0f) return;
		List<Rigidbody> bodies = new List<Rigidbody>();
		foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
		{
			if (body && body.gameObject.activeInHierarchy) bodies.Add(body);
		}
		if (bodies.Count == 0) return;
		Collider[] colliders = Object.FindObjectsOfType<Collider>();
		foreach (Rigidbody body in bodies)
		{
			if (body) body.Step(dt, colliders);
		}
	}
}
