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
            Quaternion q = matrix.rotation;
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


        internal static Matrix4x4 TRS(Vector3 p, Quaternion q)
        {
            q = Quaternion.Normalize(q);
            float x = q.x, y = q.y, z = q.z, w = q.w;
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
