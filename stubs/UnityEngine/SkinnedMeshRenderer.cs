// Stand-in for Unity: SkinnedMeshRenderer, a Renderer with a bone root and a mesh.
namespace UnityEngine;

public class SkinnedMeshRenderer : Renderer
{
	[field: SerializeField] public Transform rootBone { get; set; }
	[field: SerializeField] public Mesh sharedMesh { get; set; }
}
