// Stand-in for Unity's Vector2: a 2D vector of floats.
using System.Globalization;

namespace UnityEngine;

public struct Vector2
{
	public float x;
	public float y;

	public Vector2(float x, float y)
	{
		this.x = x;
		this.y = y;
	}

	public static Vector2 zero { get { return new Vector2(0f, 0f); } }

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
	}
}
