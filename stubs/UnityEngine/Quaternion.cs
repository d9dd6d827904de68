// Stand-in for Unity's Quaternion: rotations with Unity's Euler order (Z, then X, then Y) and helpers.
using System;

namespace UnityEngine;

public struct Quaternion
{
	private const float kEpsilon = 0.000001f;

	public float x;
	public float y;
	public float z;
	public float w;

	public Quaternion(float x, float y, float z, float w)
	{
		this.x = x;
		this.y = y;
		this.z = z;
		this.w = w;
	}

	public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

	public static Quaternion Normalize(Quaternion q)
	{
		double mag = Math.Sqrt(Dot(q, q));
		if (mag < Mathf.Epsilon) return identity;
		return new Quaternion((float)(q.x / mag), (float)(q.y / mag), (float)(q.z / mag), (float)(q.w / mag));
	}

	// Degrees, each in 0..360; the inverse of Euler.
	public Vector3 eulerAngles
	{
		get { return ToEuler(this); }
		set { this = Euler(value); }
	}

	public static Quaternion Euler(float x, float y, float z)
	{
		double d = Math.PI / 360.0;
		double sx = Math.Sin(x * d), cx = Math.Cos(x * d);
		double sy = Math.Sin(y * d), cy = Math.Cos(y * d);
		double sz = Math.Sin(z * d), cz = Math.Cos(z * d);
		// Rotation about Y, times rotation about X, times rotation about Z: Z is applied first.
		double ax = cy * sx, ay = sy * cx, az = -sy * sx, aw = cy * cx;
		return new Quaternion(
			(float)(ax * cz + ay * sz),
			(float)(ay * cz - ax * sz),
			(float)(aw * sz + az * cz),
			(float)(aw * cz - az * sz));
	}

	public static Quaternion Euler(Vector3 euler)
	{
		return Euler(euler.x, euler.y, euler.z);
	}

	private static Vector3 ToEuler(Quaternion q)
	{
		double n = Math.Sqrt((double)q.x * q.x + (double)q.y * q.y + (double)q.z * q.z + (double)q.w * q.w);
		if (n < 1e-12) return Vector3.zero;
		double x = q.x / n, y = q.y / n, z = q.z / n, w = q.w / n;

		double m00 = 1 - 2 * (y * y + z * z);
		double m01 = 2 * (x * y - w * z);
		double m02 = 2 * (x * z + w * y);
		double m10 = 2 * (x * y + w * z);
		double m11 = 1 - 2 * (x * x + z * z);
		double m12 = 2 * (y * z - w * x);
		double m22 = 1 - 2 * (x * x + y * y);

		double sinX = -m12;
		double ex, ey, ez;
		if (sinX >= 0.999999)
		{
			ex = Math.PI / 2;
			ey = Math.Atan2(m01, m00);
			ez = 0;
		}
		else if (sinX <= -0.999999)
		{
			ex = -Math.PI / 2;
			ey = Math.Atan2(-m01, m00);
			ez = 0;
		}
		else
		{
			ex = Math.Asin(sinX);
			ey = Math.Atan2(m02, m22);
			ez = Math.Atan2(m10, m11);
		}
		double r = 180.0 / Math.PI;
		return new Vector3(WrapDegrees(ex * r), WrapDegrees(ey * r), WrapDegrees(ez * r));
	}

	private static float WrapDegrees(double degrees)
	{
		degrees %= 360.0;
		if (degrees < 0) degrees += 360.0;
		float f = (float)degrees;
		return f >= 360f ? 0f : f;
	}

	public static Quaternion AngleAxis(float angle, Vector3 axis)
	{
		double mag = Math.Sqrt((double)axis.x * axis.x + (double)axis.y * axis.y + (double)axis.z * axis.z);
		if (mag < 1e-12) return identity;
		double half = angle * Math.PI / 360.0;
		double s = Math.Sin(half) / mag;
		return new Quaternion((float)(axis.x * s), (float)(axis.y * s), (float)(axis.z * s), (float)Math.Cos(half));
	}

	/// <summary>
	/// Private here; Unity's FromToRotation is public.
	/// </summary>
	private static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
	{
		Vector3 from = fromDirection.normalized;
		Vector3 to = toDirection.normalized;
		if (from.sqrMagnitude == 0f || to.sqrMagnitude == 0f) return identity;
		float dot = Vector3.Dot(from, to);
		if (dot >= 1f - kEpsilon) return identity;
		if (dot <= -1f + kEpsilon)
		{
			Vector3 axis = Vector3.Cross(Vector3.right, from);
			if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, from);
			return AngleAxis(180f, axis);
		}
		Vector3 c = Vector3.Cross(from, to);
		return Normalize(new Quaternion(c.x, c.y, c.z, 1f + dot));
	}

	public static Quaternion LookRotation(Vector3 forward)
	{
		return LookRotation(forward, Vector3.up);
	}

	// The rotation whose forward is the given direction and whose up is as close to upwards as possible.
	public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
	{
		if (forward.sqrMagnitude < 1e-12f)
		{
			Debug.Log("Look rotation viewing vector is zero");
			return identity;
		}
		Vector3 f = forward.normalized;
		Vector3 r = Vector3.Cross(upwards, f);
		if (r.sqrMagnitude < 1e-12f) return FromToRotation(Vector3.forward, f);
		r = r.normalized;
		Vector3 u = Vector3.Cross(f, r);
		return FromBasis(r, u, f);
	}

	// Rotation from the matrix whose columns are the rotated right, up and forward axes.
	private static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
	{
		double m00 = r.x, m01 = u.x, m02 = f.x;
		double m10 = r.y, m11 = u.y, m12 = f.y;
		double m20 = r.z, m21 = u.z, m22 = f.z;
		double trace = m00 + m11 + m22;
		double qx, qy, qz, qw, s;
		if (trace > 0)
		{
			s = Math.Sqrt(trace + 1.0) * 2;
			qw = 0.25 * s;
			qx = (m21 - m12) / s;
			qy = (m02 - m20) / s;
			qz = (m10 - m01) / s;
		}
		else if (m00 > m11 && m00 > m22)
		{
			s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2;
			qw = (m21 - m12) / s;
			qx = 0.25 * s;
			qy = (m01 + m10) / s;
			qz = (m02 + m20) / s;
		}
		else if (m11 > m22)
		{
			s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2;
			qw = (m02 - m20) / s;
			qx = (m01 + m10) / s;
			qy = 0.25 * s;
			qz = (m12 + m21) / s;
		}
		else
		{
			s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2;
			qw = (m10 - m01) / s;
			qx = (m02 + m20) / s;
			qy = (m12 + m21) / s;
			qz = 0.25 * s;
		}
		return Normalize(new Quaternion((float)qx, (float)qy, (float)qz, (float)qw));
	}

	public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
	{
		return SlerpUnclamped(a, b, Mathf.Clamp01(t));
	}

	/// <summary>
	/// Private here; Unity's SlerpUnclamped is public. Only Slerp and RotateTowards reach it.
	/// </summary>
	private static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
	{
		double dot = Dot(a, b);
		if (dot < 0)
		{
			b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			dot = -dot;
		}
		double wa, wb;
		if (dot > 0.9995)
		{
			wa = 1.0 - t;
			wb = t;
		}
		else
		{
			double theta = Math.Acos(Math.Min(dot, 1.0));
			double sin = Math.Sin(theta);
			wa = Math.Sin((1.0 - t) * theta) / sin;
			wb = Math.Sin(t * theta) / sin;
		}
		return Normalize(new Quaternion(
			(float)(a.x * wa + b.x * wb),
			(float)(a.y * wa + b.y * wb),
			(float)(a.z * wa + b.z * wb),
			(float)(a.w * wa + b.w * wb)));
	}

	public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
	{
		float angle = Angle(from, to);
		if (angle == 0f) return to;
		return SlerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / angle));
	}

	// Angle in degrees between two rotations.
	public static float Angle(Quaternion a, Quaternion b)
	{
		float dot = Math.Min(Math.Abs(Dot(a, b)), 1f);
		return dot > 1f - kEpsilon ? 0f : (float)(Math.Acos(dot) * 2.0 * (180.0 / Math.PI));
	}

	public static Quaternion Inverse(Quaternion rotation)
	{
		float sqr = Dot(rotation, rotation);
		if (sqr < Mathf.Epsilon) return identity;
		return new Quaternion(-rotation.x / sqr, -rotation.y / sqr, -rotation.z / sqr, rotation.w / sqr);
	}

	public static float Dot(Quaternion a, Quaternion b)
	{
		return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
	}

	// lhs * rhs applies rhs first, then lhs.
	public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
	{
		return new Quaternion(
			lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
			lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
			lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
			lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
	}

	public static Vector3 operator *(Quaternion rotation, Vector3 point)
	{
		// v + 2w(q x v) + 2 q x (q x v), for a unit quaternion q = (x, y, z, w).
		float tx = 2f * (rotation.y * point.z - rotation.z * point.y);
		float ty = 2f * (rotation.z * point.x - rotation.x * point.z);
		float tz = 2f * (rotation.x * point.y - rotation.y * point.x);
		return new Vector3(
			point.x + rotation.w * tx + (rotation.y * tz - rotation.z * ty),
			point.y + rotation.w * ty + (rotation.z * tx - rotation.x * tz),
			point.z + rotation.w * tz + (rotation.x * ty - rotation.y * tx));
	}

	public override string ToString()
	{
		return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
	}
}
