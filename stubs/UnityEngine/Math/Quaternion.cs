// Stand-in for UnityEngine.Quaternion: a rotation in Unity's convention (left-handed axes, Euler angles in degrees applied Z, then X, then Y).
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Quaternion
	{
		// Above this dot product Slerp falls back to a normalized linear blend.
		const float kSlerpLinearThreshold = 0.9995f;
		// Below this cos(x) (x within about 0.01 degrees of +-90) eulerAngles treats the rotation as gimbal-locked.
		const double kGimbalCos = 2e-4;

		public float x;
		public float y;
		public float z;
		public float w;

		// Note: new Quaternion() is (0, 0, 0, 0), not identity, as in Unity.
		internal Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		// Rotates z degrees around z, then x degrees around x, then y degrees around y.
		// Euler(0, 90, 0) turns Vector3.forward (0, 0, 1) into (1, 0, 0).
		public static Quaternion Euler(Vector3 euler)
		{
			double hx = euler.x * Math.PI / 360.0;
			double hy = euler.y * Math.PI / 360.0;
			double hz = euler.z * Math.PI / 360.0;
			double sx = Math.Sin(hx), cx = Math.Cos(hx);
			double sy = Math.Sin(hy), cy = Math.Cos(hy);
			double sz = Math.Sin(hz), cz = Math.Cos(hz);
			// qY * qX * qZ expanded.
			return new Quaternion(
				(float)(cy * sx * cz + sy * cx * sz),
				(float)(sy * cx * cz - cy * sx * sz),
				(float)(cy * cx * sz - sy * sx * cz),
				(float)(cy * cx * cz + sy * sx * sz));
		}

		// The Euler angles (degrees, each in [0, 360)) that Euler turns back into this rotation.
		// x is kept within [0, 90] or [270, 360); at x = 90 or 270 (gimbal lock) z is reported as 0.
		public Vector3 eulerAngles
		{
			get
			{
				double qx = x, qy = y, qz = z, qw = w;
				double n = qx * qx + qy * qy + qz * qz + qw * qw;
				if (n <= 0.0)
					return Vector3.zero;
				double s = 2.0 / n;
				// Rotation matrix entries (row, column) used below.
				double m00 = 1.0 - s * (qy * qy + qz * qz);
				double m02 = s * (qx * qz + qw * qy);
				double m10 = s * (qx * qy + qw * qz);
				double m11 = 1.0 - s * (qx * qx + qz * qz);
				double m12 = s * (qy * qz - qw * qx);
				double m20 = s * (qx * qz - qw * qy);
				double m22 = 1.0 - s * (qx * qx + qy * qy);

				// cos(x) is never negative here, so x stays within [-90, 90] before wrapping.
				double cosX = Math.Sqrt(m10 * m10 + m11 * m11);
				double ex = Math.Atan2(-m12, cosX);
				double ey, ez;
				if (cosX < kGimbalCos)
				{
					// x is +-90: only y - z (x = 90) or y + z (x = -90) is defined, so z is set to 0.
					ey = Math.Atan2(-m20, m00);
					ez = 0.0;
				}
				else
				{
					ey = Math.Atan2(m02, m22);
					ez = Math.Atan2(m10, m11);
				}
				return new Vector3(WrapDegrees(ex), WrapDegrees(ey), WrapDegrees(ez));
			}
		}

		static float WrapDegrees(double radians)
		{
			double deg = radians * 180.0 / Math.PI;
			deg %= 360.0;
			if (deg < 0.0)
				deg += 360.0;
			if (deg == 0.0)
				deg = 0.0; // drops the sign of -0
			float f = (float)deg;
			// A tiny negative angle can round up to exactly 360 in float.
			if (f >= 360f)
				f = 0f;
			return f;
		}

		// Spherical interpolation along the shorter arc; t is clamped to [0, 1]. The result is normalized.
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			double ax = a.x, ay = a.y, az = a.z, aw = a.w;
			double bx = b.x, by = b.y, bz = b.z, bw = b.w;
			double na = Math.Sqrt(ax * ax + ay * ay + az * az + aw * aw);
			double nb = Math.Sqrt(bx * bx + by * by + bz * bz + bw * bw);
			if (na > 0.0) { ax /= na; ay /= na; az /= na; aw /= na; }
			if (nb > 0.0) { bx /= nb; by /= nb; bz /= nb; bw /= nb; }

			double dot = ax * bx + ay * by + az * bz + aw * bw;
			if (dot < 0.0)
			{
				bx = -bx; by = -by; bz = -bz; bw = -bw;
				dot = -dot;
			}

			double wa, wb;
			if (dot > kSlerpLinearThreshold)
			{
				wa = 1.0 - t;
				wb = t;
			}
			else
			{
				double theta = Math.Acos(dot);
				double sinTheta = Math.Sin(theta);
				wa = Math.Sin((1.0 - t) * theta) / sinTheta;
				wb = Math.Sin(t * theta) / sinTheta;
			}

			double rx = wa * ax + wb * bx;
			double ry = wa * ay + wb * by;
			double rz = wa * az + wb * bz;
			double rw = wa * aw + wb * bw;
			double nr = Math.Sqrt(rx * rx + ry * ry + rz * rz + rw * rw);
			if (nr <= 0.0)
				return identity;
			return new Quaternion((float)(rx / nr), (float)(ry / nr), (float)(rz / nr), (float)(rw / nr));
		}

		// lhs * rhs applies rhs first, then lhs (Hamilton product, as in Unity).
		public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
		{
			return new Quaternion(
				lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}

		// Rotates the point. Same formula as Unity, which assumes a unit quaternion; the zero
		// quaternion from new Quaternion() leaves the point unchanged.
		public static Vector3 operator *(Quaternion rotation, Vector3 point)
		{
			float x2 = rotation.x * 2f;
			float y2 = rotation.y * 2f;
			float z2 = rotation.z * 2f;
			float xx = rotation.x * x2;
			float yy = rotation.y * y2;
			float zz = rotation.z * z2;
			float xy = rotation.x * y2;
			float xz = rotation.x * z2;
			float yz = rotation.y * z2;
			float wx = rotation.w * x2;
			float wy = rotation.w * y2;
			float wz = rotation.w * z2;
			return new Vector3(
				(1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
				(xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
				(xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
		}

		// Engine-side helpers (not used by the scripts) for Transform.Rotate, LookAt and SetParent.

		// Rotation of angle degrees around axis (clockwise when looking along the axis, left-handed).
		internal static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			if (n.x == 0f && n.y == 0f && n.z == 0f)
				return identity;
			double half = angle * Math.PI / 360.0;
			float s = (float)Math.Sin(half);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
		}

		// Inverse rotation: the conjugate divided by the squared length.
		internal static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n <= 0f)
				return q;
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		// Rotation whose local z axis points along forward and whose y axis is as close to up as possible.
		// A zero forward gives identity; an up parallel to forward uses the shortest turn from Vector3.forward.
		internal static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 f = forward.normalized;
			if (f.x == 0f && f.y == 0f && f.z == 0f)
				return identity;
			Vector3 r = Vector3.Cross(upwards, f);
			if (r.magnitude < 1e-6f)
				return FromToForward(f);
			r = r.normalized;
			Vector3 u = Vector3.Cross(f, r);
			return FromBasis(r, u, f);
		}

		// Shortest rotation taking (0, 0, 1) to the unit vector f.
		static Quaternion FromToForward(Vector3 f)
		{
			float d = f.z;
			if (d < -0.999999f)
				return new Quaternion(0f, 1f, 0f, 0f);
			// Cross((0,0,1), f) = (-f.y, f.x, 0).
			float qw = 1f + d;
			float qx = -f.y, qy = f.x, qz = 0f;
			float n = (float)Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
			return new Quaternion(qx / n, qy / n, qz / n, qw / n);
		}

		// Quaternion of the rotation matrix whose columns are the unit vectors r, u, f.
		static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
		{
			double m00 = r.x, m01 = u.x, m02 = f.x;
			double m10 = r.y, m11 = u.y, m12 = f.y;
			double m20 = r.z, m21 = u.z, m22 = f.z;
			double trace = m00 + m11 + m22;
			double qx, qy, qz, qw;
			if (trace > 0.0)
			{
				double s = Math.Sqrt(trace + 1.0) * 2.0;
				qw = 0.25 * s;
				qx = (m21 - m12) / s;
				qy = (m02 - m20) / s;
				qz = (m10 - m01) / s;
			}
			else if (m00 > m11 && m00 > m22)
			{
				double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0;
				qw = (m21 - m12) / s;
				qx = 0.25 * s;
				qy = (m01 + m10) / s;
				qz = (m02 + m20) / s;
			}
			else if (m11 > m22)
			{
				double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0;
				qw = (m02 - m20) / s;
				qx = (m01 + m10) / s;
				qy = 0.25 * s;
				qz = (m12 + m21) / s;
			}
			else
			{
				double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0;
				qw = (m10 - m01) / s;
				qx = (m02 + m20) / s;
				qy = (m12 + m21) / s;
				qz = 0.25 * s;
			}
			double n = Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
			return new Quaternion((float)(qx / n), (float)(qy / n), (float)(qz / n), (float)(qw / n));
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
}
