// Stand-in for Unity's Color: an RGBA colour of floats with the named colours.
using System.Globalization;

namespace UnityEngine;

/// <summary>
/// Holds an RGBA colour. Unlike Unity's Color, it lacks the three-argument constructor, arithmetic
/// operators, Lerp, the indexer, and colours such as blue, cyan and grey.
/// </summary>
public struct Color
{
	public float r;
	public float g;
	public float b;
	public float a;

	public Color(float r, float g, float b, float a)
	{
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}

	public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
	public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
	public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
	public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
	public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f, 1f); } }
	public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

	// Equal when the four channels are within 1e-5 of each other (as a 4D distance).
	public static bool operator ==(Color lhs, Color rhs)
	{
		float dr = lhs.r - rhs.r, dg = lhs.g - rhs.g, db = lhs.b - rhs.b, da = lhs.a - rhs.a;
		return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
	}

	public static bool operator !=(Color lhs, Color rhs)
	{
		return !(lhs == rhs);
	}

	public override bool Equals(object other)
	{
		return other is Color c && r == c.r && g == c.g && b == c.b && a == c.a;
	}

	public override int GetHashCode()
	{
		return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
	}
}
