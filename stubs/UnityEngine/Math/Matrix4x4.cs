// Stand-in of the Unity engine API (UnityEngine.Matrix4x4): not the real engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Matrix4x4, there is no identity, indexer, TRS, MultiplyPoint or matrix
    /// product here; only the fields, rotation, Perspective and GetColumn exist.
    /// </summary>
    public struct Matrix4x4
    {
        public float m00;
        public float m10;
        public float m20;
        public float m30;
        public float m01;
        public float m11;
        public float m21;
        public float m31;
        public float m02;
        public float m12;
        public float m22;
        public float m32;
        public float m03;
        public float m13;
        public float m23;
        public float m33;

        // The rotation of the upper 3x3, its columns normalized to drop scale.
        public Quaternion rotation
        {
            get
            {
                double sx = Math.Sqrt(m00 * m00 + m10 * m10 + m20 * m20);
                double sy = Math.Sqrt(m01 * m01 + m11 * m11 + m21 * m21);
                double sz = Math.Sqrt(m02 * m02 + m12 * m12 + m22 * m22);
                if (sx <= 0.0 || sy <= 0.0 || sz <= 0.0) return Quaternion.identity;
                double a00 = m00 / sx, a10 = m10 / sx, a20 = m20 / sx;
                double a01 = m01 / sy, a11 = m11 / sy, a21 = m21 / sy;
                double a02 = m02 / sz, a12 = m12 / sz, a22 = m22 / sz;
                double trace = a00 + a11 + a22;
                double qx, qy, qz, qw;
                if (trace > 0.0)
                {
                    double s = Math.Sqrt(trace + 1.0) * 2.0;
                    qw = 0.25 * s;
                    qx = (a21 - a12) / s;
                    qy = (a02 - a20) / s;
                    qz = (a10 - a01) / s;
                }
                else if (a00 > a11 && a00 > a22)
                {
                    double s = Math.Sqrt(1.0 + a00 - a11 - a22) * 2.0;
                    qw = (a21 - a12) / s;
                    qx = 0.25 * s;
                    qy = (a01 + a10) / s;
                    qz = (a02 + a20) / s;
                }
                else if (a11 > a22)
                {
                    double s = Math.Sqrt(1.0 + a11 - a00 - a22) * 2.0;
                    qw = (a02 - a20) / s;
                    qx = (a01 + a10) / s;
                    qy = 0.25 * s;
                    qz = (a12 + a21) / s;
                }
                else
                {
                    double s = Math.Sqrt(1.0 + a22 - a00 - a11) * 2.0;
                    qw = (a10 - a01) / s;
                    qx = (a02 + a20) / s;
                    qy = (a12 + a21) / s;
                    qz = 0.25 * s;
                }
                return Quaternion.Normalize(new Quaternion((float)qx, (float)qy, (float)qz, (float)qw));
            }
        }

        // OpenGL-style perspective projection; fov is vertical, in degrees.
        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            float f = 1f / (float)Math.Tan(fov * Math.PI / 360.0);
            Matrix4x4 m = new Matrix4x4();
            m.m00 = f / aspect;
            m.m11 = f;
            m.m22 = -(zFar + zNear) / (zFar - zNear);
            m.m23 = -2f * zFar * zNear / (zFar - zNear);
            m.m32 = -1f;
            return m;
        }

        public Vector4 GetColumn(int index)
        {
            switch (index)
            {
                case 0: return new Vector4(m00, m10, m20, m30);
                case 1: return new Vector4(m01, m11, m21, m31);
                case 2: return new Vector4(m02, m12, m22, m32);
                case 3: return new Vector4(m03, m13, m23, m33);
                default: throw new IndexOutOfRangeException("Invalid column index!");
            }
        }
    }
}
