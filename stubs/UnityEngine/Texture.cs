// Stand-in for Unity: Texture, an image's size.
namespace UnityEngine;

public class Texture : Object
{
	public int width { get; protected set; }
	public int height { get; protected set; }
}
