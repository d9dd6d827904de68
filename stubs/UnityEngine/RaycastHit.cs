// Stand-in for Unity: RaycastHit, what Physics.Raycast reports about the nearest hit.
namespace UnityEngine;

public struct RaycastHit
{
	internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
	{
		this.collider = collider;
		this.point = point;
		this.normal = normal;
		this.distance = distance;
	}

	public Collider collider { get; }
	/// <summary>
	/// Read-only here, whereas Unity's point, normal and distance also have setters.
	/// </summary>
	public Vector3 point { get; }
	public Vector3 normal { get; }
	public float distance { get; }
	public Transform transform { get { return collider != null ? collider.transform : null; } }
	public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
}
