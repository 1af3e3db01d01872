// Stand-in of the Unity ARKit plug-in (UnityEngine.XR.iOS.UnityARMatrixOps): not the real plug-in.
using UnityEngine;

namespace UnityEngine.XR.iOS
{
    // ARKit is right-handed, Unity left-handed; the change is the mirror z -> -z. A position flips
    // its z; a rotation R becomes S R S (S = diag(1, 1, -1)), whose quaternion is (-x, -y, z, w)
    // (the same rotation as the plug-in's (x, y, -z, -w), with w kept, so identity stays identity).
    // The change is its own inverse.
    public class UnityARMatrixOps
    {
        public static Vector3 GetPosition(Matrix4x4 matrix)
        {
            return new Vector3(matrix.m03, matrix.m13, -matrix.m23);
        }

        public static Quaternion GetRotation(Matrix4x4 matrix)
        {
            Quaternion q = QuaternionFromMatrix(matrix);
            q.x = -q.x;
            q.y = -q.y;
            return q;
        }

        public static Matrix4x4 UnityToARKitCoordChange(Vector3 position, Quaternion rotation)
        {
            Quaternion q = rotation;
            q.x = -q.x;
            q.y = -q.y;
            return TRS(new Vector3(position.x, position.y, -position.z), q);
        }

        internal static Matrix4x4 Identity()
        {
            return new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };
        }

        // Rotation of the upper 3x3 (columns normalized to drop scale), as a unit quaternion.
        static Quaternion QuaternionFromMatrix(Matrix4x4 m)
        {
            float sx = Mathf.Sqrt(m.m00 * m.m00 + m.m10 * m.m10 + m.m20 * m.m20);
            float sy = Mathf.Sqrt(m.m01 * m.m01 + m.m11 * m.m11 + m.m21 * m.m21);
            float sz = Mathf.Sqrt(m.m02 * m.m02 + m.m12 * m.m12 + m.m22 * m.m22);
            if (sx <= 0f || sy <= 0f || sz <= 0f)
                return new Quaternion { x = 0f, y = 0f, z = 0f, w = 1f };
            float m00 = m.m00 / sx, m10 = m.m10 / sx, m20 = m.m20 / sx;
            float m01 = m.m01 / sy, m11 = m.m11 / sy, m21 = m.m21 / sy;
            float m02 = m.m02 / sz, m12 = m.m12 / sz, m22 = m.m22 / sz;

            float x, y, z, w;
            float trace = m00 + m11 + m22;
            if (trace > 0f)
            {
                float s = Mathf.Sqrt(trace + 1f) * 2f;
                w = 0.25f * s;
                x = (m21 - m12) / s;
                y = (m02 - m20) / s;
                z = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = Mathf.Sqrt(1f + m00 - m11 - m22) * 2f;
                w = (m21 - m12) / s;
                x = 0.25f * s;
                y = (m01 + m10) / s;
                z = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                float s = Mathf.Sqrt(1f + m11 - m00 - m22) * 2f;
                w = (m02 - m20) / s;
                x = (m01 + m10) / s;
                y = 0.25f * s;
                z = (m12 + m21) / s;
            }
            else
            {
                float s = Mathf.Sqrt(1f + m22 - m00 - m11) * 2f;
                w = (m10 - m01) / s;
                x = (m02 + m20) / s;
                y = (m12 + m21) / s;
                z = 0.25f * s;
            }
            float n = Mathf.Sqrt(x * x + y * y + z * z + w * w);
            return new Quaternion { x = x / n, y = y / n, z = z / n, w = w / n };
        }

        static Matrix4x4 TRS(Vector3 p, Quaternion q)
        {
            float n = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            float x = 0f, y = 0f, z = 0f, w = 1f;
            if (n > 0f)
            {
                x = q.x / n; y = q.y / n; z = q.z / n; w = q.w / n;
            }
            Matrix4x4 m = new Matrix4x4();
            m.m00 = 1f - 2f * (y * y + z * z);
            m.m01 = 2f * (x * y - z * w);
            m.m02 = 2f * (x * z + y * w);
            m.m10 = 2f * (x * y + z * w);
            m.m11 = 1f - 2f * (x * x + z * z);
            m.m12 = 2f * (y * z - x * w);
            m.m20 = 2f * (x * z - y * w);
            m.m21 = 2f * (y * z + x * w);
            m.m22 = 1f - 2f * (x * x + y * y);
            m.m03 = p.x;
            m.m13 = p.y;
            m.m23 = p.z;
            m.m33 = 1f;
            return m;
        }
    }
}
