// Stand-in for Unity: MeshRenderer, a Renderer for a MeshFilter's mesh.
namespace UnityEngine;

public class MeshRenderer : Renderer
{
}
