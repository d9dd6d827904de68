// Stand-in for Unity: UnityEngine.AI.NavMeshPath, the corners of a computed path (corners returns a copy, as Unity).
namespace UnityEngine.AI;

public class NavMeshPath
{
	private Vector3[] m_Corners = new Vector3[0];

	public Vector3[] corners
	{
		get { return (Vector3[])m_Corners.Clone(); }
		internal set { m_Corners = value; }
	}
}
