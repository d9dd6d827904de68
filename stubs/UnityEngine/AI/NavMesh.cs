// Stand-in for Unity: UnityEngine.AI.NavMesh, with no baked mesh: every position is on it and every path is straight.
namespace UnityEngine.AI;

public static class NavMesh
{
	public const int AllAreas = -1;

	// Answers the source position itself.
	public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
	{
		hit = new NavMeshHit();
		hit.position = sourcePosition;
		hit.hit = true;
		return true;
	}

	// Fills a straight path from start to end.
	public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
	{
		path.corners = new Vector3[] { sourcePosition, targetPosition };
		return true;
	}
}
