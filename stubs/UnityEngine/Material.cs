// Stand-in for Unity: Material, a shader with a colour and a main texture.
namespace UnityEngine;

public class Material : Object
{
	public Material(Shader shader)
	{
		this.shader = shader;
		name = "";
	}

	public Material(Material source)
	{
		shader = source.shader;
		color = source.color;
		mainTexture = source.mainTexture;
		name = source.name;
	}

	public Shader shader { get; set; }
	public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	public Texture mainTexture { get; set; }
}
