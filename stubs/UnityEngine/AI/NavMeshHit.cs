// Stand-in for Unity: UnityEngine.AI.NavMeshHit, the result of NavMesh.SamplePosition.
namespace UnityEngine.AI;

public struct NavMeshHit
{
	public Vector3 position { get; set; }
	public float distance { get; set; }
	public bool hit { get; set; }
}
