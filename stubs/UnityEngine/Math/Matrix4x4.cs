// Stand-in for Unity's UnityEngine math (not Unity): Matrix4x4, column vectors, m<row><column> fields like Unity.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        private float[] Elements() => new[] { m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33 };

        private static Matrix4x4 FromElements(float[] e) => new Matrix4x4
        {
            m00 = e[0], m10 = e[1], m20 = e[2], m30 = e[3], m01 = e[4], m11 = e[5], m21 = e[6], m31 = e[7],
            m02 = e[8], m12 = e[9], m22 = e[10], m32 = e[11], m03 = e[12], m13 = e[13], m23 = e[14], m33 = e[15]
        };

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 x = q * Vector3.right * s.x;
            Vector3 y = q * Vector3.up * s.y;
            Vector3 z = q * Vector3.forward * s.z;
            return new Matrix4x4
            {
                m00 = x.x, m10 = x.y, m20 = x.z,
                m01 = y.x, m11 = y.y, m21 = y.z,
                m02 = z.x, m12 = z.y, m22 = z.z,
                m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1f
            };
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            float[] a = lhs.Elements(), b = rhs.Elements(), r = new float[16];
            for (int i = 0; i < 16; i++)
            {
                int row = i % 4, col = i / 4;
                r[i] = a[row] * b[col * 4] + a[row + 4] * b[col * 4 + 1] + a[row + 8] * b[col * 4 + 2] + a[row + 12] * b[col * 4 + 3];
            }
            return FromElements(r);
        }

        public Vector3 MultiplyPoint(Vector3 p)
        {
            float w = 1f / (m30 * p.x + m31 * p.y + m32 * p.z + m33);
            return MultiplyPoint3x4(p) * w;
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);

        // Gauss-Jordan with partial pivoting on [M | I]; a singular matrix gives zero, like Unity.
        public Matrix4x4 inverse
        {
            get
            {
                float[] e = Elements();
                var a = new double[4, 8];
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 4; c++) a[r, c] = e[r + c * 4];
                    a[r, r + 4] = 1.0;
                }
                for (int c = 0; c < 4; c++)
                {
                    int p = c;
                    for (int r = c + 1; r < 4; r++)
                    {
                        if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                    }
                    if (Math.Abs(a[p, c]) < 1e-12) return new Matrix4x4();
                    double inv = 1.0 / a[p, c];
                    for (int k = 0; k < 8; k++)
                    {
                        double t = a[p, k];
                        a[p, k] = a[c, k];
                        a[c, k] = t * inv;
                    }
                    for (int r = 0; r < 4; r++)
                    {
                        double f = r == c ? 0.0 : a[r, c];
                        for (int k = 0; k < 8; k++) a[r, k] -= f * a[c, k];
                    }
                }
                for (int i = 0; i < 16; i++) e[i] = (float)a[i % 4, i / 4 + 4];
                return FromElements(e);
            }
        }
    }
}
