// Stand-in for Unity's Vector3: a 3D vector of floats with Unity's helpers and approximate equality.
using System;
using System.Globalization;

namespace UnityEngine;

/// <summary>
/// Computes magnitude, and with it normalized and Distance, by summing the squares in double,
/// unlike Unity, which sums them in float: a component of 1e20 gives a length of 1e20 here but
/// infinity in Unity, while sqrMagnitude and the == test stay in float as Unity's do.
/// </summary>
public struct Vector3
{
	private const float kEpsilon = 0.00001f;

	public float x;
	public float y;
	public float z;

	public Vector3(float x, float y, float z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
	public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
	public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
	public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
	public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
	public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }
	public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
	public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }

	public float magnitude { get { return (float)Math.Sqrt((double)x * x + (double)y * y + (double)z * z); } }
	public float sqrMagnitude { get { return x * x + y * y + z * z; } }

	public Vector3 normalized
	{
		get
		{
			float mag = magnitude;
			return mag > kEpsilon ? this / mag : zero;
		}
	}

	public static float Distance(Vector3 a, Vector3 b)
	{
		return (a - b).magnitude;
	}

	public static float Dot(Vector3 lhs, Vector3 rhs)
	{
		return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;
	}

	public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
	{
		return new Vector3(
			lhs.y * rhs.z - lhs.z * rhs.y,
			lhs.z * rhs.x - lhs.x * rhs.z,
			lhs.x * rhs.y - lhs.y * rhs.x);
	}

	public static Vector3 Scale(Vector3 a, Vector3 b)
	{
		return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
	{
		t = Mathf.Clamp01(t);
		return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
	}

	public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal)
	{
		float sqrMag = Dot(planeNormal, planeNormal);
		if (sqrMag < Mathf.Epsilon) return vector;
		return vector - planeNormal * (Dot(vector, planeNormal) / sqrMag);
	}

	public static Vector3 operator +(Vector3 a, Vector3 b)
	{
		return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	public static Vector3 operator -(Vector3 a, Vector3 b)
	{
		return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	public static Vector3 operator -(Vector3 a)
	{
		return new Vector3(-a.x, -a.y, -a.z);
	}

	public static Vector3 operator *(Vector3 a, float d)
	{
		return new Vector3(a.x * d, a.y * d, a.z * d);
	}

	public static Vector3 operator *(float d, Vector3 a)
	{
		return new Vector3(a.x * d, a.y * d, a.z * d);
	}

	public static Vector3 operator /(Vector3 a, float d)
	{
		return new Vector3(a.x / d, a.y / d, a.z / d);
	}

	// Equal when closer than 1e-5, as in Unity.
	public static bool operator ==(Vector3 lhs, Vector3 rhs)
	{
		return (lhs - rhs).sqrMagnitude < kEpsilon * kEpsilon;
	}

	public static bool operator !=(Vector3 lhs, Vector3 rhs)
	{
		return !(lhs == rhs);
	}

	public override bool Equals(object other)
	{
		return other is Vector3 v && x == v.x && y == v.y && z == v.z;
	}

	public override int GetHashCode()
	{
		return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
	}
}
