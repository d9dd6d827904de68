// Stand-in for Unity: Texture2D, a readable grid of colours (GetPixel clamps its coordinates).
namespace UnityEngine;

public class Texture2D : Texture
{
	private readonly Color[] m_Pixels;

	public Texture2D(int width, int height)
	{
		this.width = width;
		this.height = height;
		m_Pixels = new Color[width * height];
		name = "";
	}

	public Color GetPixel(int x, int y)
	{
		return m_Pixels[System.Math.Clamp(y, 0, height - 1) * width + System.Math.Clamp(x, 0, width - 1)];
	}

	// Pixels outside the texture are ignored.
	public void SetPixel(int x, int y, Color color)
	{
		if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = color;
	}
}
