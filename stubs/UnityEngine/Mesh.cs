// Stand-in for Unity: Mesh, its vertex array (get returns a copy, set stores a copy, as Unity).
namespace UnityEngine;

public class Mesh : Object
{
	private Vector3[] m_Vertices = new Vector3[0];

	public Mesh()
	{
		name = "";
	}

	public Vector3[] vertices
	{
		get { return (Vector3[])m_Vertices.Clone(); }
		set { m_Vertices = (Vector3[])value.Clone(); }
	}
}
