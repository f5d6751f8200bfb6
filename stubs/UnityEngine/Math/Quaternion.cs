// Stand-in for Unity's UnityEngine math (not Unity): Quaternion, Unity's conventions (Euler in ZXY order, degrees in [0,360)).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public const float kEpsilon = 0.000001f;

        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs) => new Quaternion(
            lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
            lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
            lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
            lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);

        public static Vector3 operator *(Quaternion q, Vector3 p)
        {
            float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
            float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2, xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
            float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
            return new Vector3(
                (1f - (yy + zz)) * p.x + (xy - wz) * p.y + (xz + wy) * p.z,
                (xy + wz) * p.x + (1f - (xx + zz)) * p.y + (yz - wx) * p.z,
                (xz - wy) * p.x + (yz + wx) * p.y + (1f - (xx + yy)) * p.z);
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Math.Min(Math.Abs(Dot(a, b)), 1f);
            return dot > 1f - kEpsilon ? 0f : (float)Math.Acos(dot) * 2f * Mathf.Rad2Deg;
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float mag = axis.magnitude;
            if (mag < Vector3.kEpsilon) return identity;
            double half = angle * Mathf.Deg2Rad * 0.5;
            float s = (float)(Math.Sin(half) / mag);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        // Unity applies z, then x, then y: q = qy * qx * qz.
        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * Mathf.Deg2Rad * 0.5, hy = y * Mathf.Deg2Rad * 0.5, hz = z * Mathf.Deg2Rad * 0.5;
            return new Quaternion(0f, (float)Math.Sin(hy), 0f, (float)Math.Cos(hy))
                * new Quaternion((float)Math.Sin(hx), 0f, 0f, (float)Math.Cos(hx))
                * new Quaternion(0f, 0f, (float)Math.Sin(hz), (float)Math.Cos(hz));
        }

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        public Vector3 eulerAngles
        {
            get
            {
                Quaternion q = normalized;
                double qx = q.x, qy = q.y, qz = q.z, qw = q.w;
                double m00 = 1 - 2 * (qy * qy + qz * qz), m01 = 2 * (qx * qy - qw * qz), m02 = 2 * (qx * qz + qw * qy);
                double m10 = 2 * (qx * qy + qw * qz), m11 = 1 - 2 * (qx * qx + qz * qz), m12 = 2 * (qy * qz - qw * qx);
                double m22 = 1 - 2 * (qx * qx + qy * qy);
                double ex, ey, ez = 0;
                if (m12 < 0.999999 && m12 > -0.999999)
                {
                    ex = Math.Asin(-m12);
                    ey = Math.Atan2(m02, m22);
                    ez = Math.Atan2(m10, m11);
                }
                else
                {
                    double s = m12 <= -0.999999 ? 1 : -1;
                    ex = s * Math.PI * 0.5;
                    ey = Math.Atan2(s * m01, m00);
                }
                return new Vector3(WrapDegrees(ex), WrapDegrees(ey), WrapDegrees(ez));
            }
        }

        private static float WrapDegrees(double radians)
        {
            float deg = (float)(radians * (180.0 / Math.PI) % 360.0);
            if (deg < 0f) deg += 360f;
            return deg > 359.9999f ? 0f : deg + 0f;
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float mag = forward.magnitude;
            // A zero forward vector gives identity silently here, while Unity also returns
            // identity but logs that the viewing vector is zero.
            if (mag < Vector3.kEpsilon) return identity;
            Vector3 z = forward / mag;
            Vector3 x = Vector3.Cross(upwards, z);
            float xMag = x.magnitude;
            if (xMag < Vector3.kEpsilon) return FromToRotation(Vector3.forward, z);
            x /= xMag;
            Vector3 y = Vector3.Cross(z, x);
            // Rotation matrix with columns x, y, z to quaternion.
            float trace = x.x + y.y + z.z;
            int i = trace > 0f ? 3 : x.x >= y.y && x.x >= z.z ? 0 : y.y >= z.z ? 1 : 2;
            float root = (float)Math.Sqrt(i == 3 ? trace + 1f : i == 0 ? x.x - y.y - z.z + 1f : i == 1 ? y.y - z.z - x.x + 1f : z.z - x.x - y.y + 1f);
            float k = 0.5f / root, h = 0.5f * root;
            Quaternion q = i == 3 ? new Quaternion((y.z - z.y) * k, (z.x - x.z) * k, (x.y - y.x) * k, h)
                : i == 0 ? new Quaternion(h, (x.y + y.x) * k, (x.z + z.x) * k, (y.z - z.y) * k)
                : i == 1 ? new Quaternion((x.y + y.x) * k, h, (y.z + z.y) * k, (z.x - x.z) * k)
                : new Quaternion((x.z + z.x) * k, (y.z + z.y) * k, h, (x.y - y.x) * k);
            return q.normalized;
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 from = fromDirection.normalized, to = toDirection.normalized;
            if (from == Vector3.zero || to == Vector3.zero) return identity;
            float dot = Vector3.Dot(from, to);
            if (dot < -1f + Vector3.kEpsilon)
            {
                Vector3 axis = Vector3.Cross(Math.Abs(from.x) < 0.9f ? Vector3.right : Vector3.up, from).normalized;
                return new Quaternion(axis.x, axis.y, axis.z, 0f);
            }
            Vector3 c = Vector3.Cross(from, to);
            return new Quaternion(c.x, c.y, c.z, 1f + dot).normalized;
        }

        public static Quaternion Inverse(Quaternion rotation) => new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);

        public static Quaternion Normalize(Quaternion q)
        {
            float mag = (float)Math.Sqrt(Dot(q, q));
            return mag < Mathf.Epsilon ? identity : new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
        }

        public Quaternion normalized => Normalize(this);

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => Nlerp(a, b, Mathf.Clamp01(t));

        private static Quaternion Nlerp(Quaternion a, Quaternion b, float t)
        {
            float s = Dot(a, b) < 0f ? -t : t;
            return Normalize(new Quaternion(a.x + (s * b.x - t * a.x), a.y + (s * b.y - t * a.y), a.z + (s * b.z - t * a.z), a.w + (s * b.w - t * a.w)));
        }

        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float dot = Dot(a, b);
            if (Math.Abs(dot) > 0.95f) return Nlerp(a, b, t);
            double angle = Math.Acos(Math.Abs(dot));
            float inv = (float)(1.0 / Math.Sin(angle));
            float sa = (float)Math.Sin(angle * (1f - t)) * inv;
            float sb = (float)Math.Sin(angle * t) * inv * (dot < 0f ? -1f : 1f);
            return new Quaternion(a.x * sa + b.x * sb, a.y * sa + b.y * sb, a.z * sa + b.z * sb, a.w * sa + b.w * sb);
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            return angle == 0f ? to : SlerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / angle));
        }

        public bool Equals(Quaternion other) => x == other.x && y == other.y && z == other.z && w == other.w;
        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
    }
}
