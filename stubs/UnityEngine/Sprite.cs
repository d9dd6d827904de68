// Stand-in for Unity: Sprite, a rectangle of a texture with a pivot.
namespace UnityEngine;

public class Sprite : Object
{
	private Sprite()
	{
	}

	// pivot is normalized to the rectangle (0,0 bottom-left, 1,1 top-right).
	public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
	{
		Sprite sprite = new Sprite();
		sprite.texture = texture;
		sprite.rect = rect;
		sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
		sprite.name = "";
		return sprite;
	}

	public Texture2D texture { get; private set; }
	public Rect rect { get; private set; }
	// In pixels from the rectangle's bottom-left corner, as Unity reports it.
	public Vector2 pivot { get; private set; }
}
