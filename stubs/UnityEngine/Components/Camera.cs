// Stand-in of the Unity engine API (UnityEngine.Camera, CameraClearFlags): not the real engine. It renders nothing; it projects with a perspective matrix from its transform, field of view and target size.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Camera, there is no orthographic mode or viewport rect: projection is
    /// perspective unless projectionMatrix is set, and pixel sizes are the whole screen or target
    /// texture.
    /// </summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        float m_FieldOfView = 60f;
        float m_Near = 0.3f;
        float m_Far = 1000f;
        float m_Aspect = -1f;
        bool m_CustomProjection;
        Matrix4x4 m_ProjectionMatrix;

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }

        public float nearClipPlane { get { return m_Near; } set { m_Near = value; } }

        public float farClipPlane { get { return m_Far; } set { m_Far = value; } }

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public RenderTexture targetTexture { get; set; }

        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                int h = pixelHeight;
                return h > 0 ? (float)pixelWidth / h : 1f;
            }
            set { m_Aspect = value; }
        }

        public int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        public Matrix4x4 projectionMatrix
        {
            get { return m_CustomProjection ? m_ProjectionMatrix : Matrix4x4.Perspective(m_FieldOfView, aspect, m_Near, m_Far); }
            set { m_ProjectionMatrix = value; m_CustomProjection = true; }
        }

        /// <summary>
        /// Unity returns the first enabled camera tagged MainCamera; this returns the first enabled
        /// camera found, whatever its tag.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled) return c;
                return null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            double[] p = ToArray(projectionMatrix);
            double vx = local.x, vy = local.y, vz = -local.z;
            double cx = p[0] * vx + p[1] * vy + p[2] * vz + p[3];
            double cy = p[4] * vx + p[5] * vy + p[6] * vz + p[7];
            double cw = p[12] * vx + p[13] * vy + p[14] * vz + p[15];
            if (cw == 0.0) cw = 1e-6;
            double nx = cx / cw, ny = cy / cw;
            return new Vector3((float)((nx + 1.0) * 0.5 * pixelWidth), (float)((ny + 1.0) * 0.5 * pixelHeight), local.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            double nx = 2.0 * pos.x / pixelWidth - 1.0;
            double ny = 2.0 * pos.y / pixelHeight - 1.0;
            double[] inv = Invert(ToArray(projectionMatrix));
            Vector3 nearLocal = Unproject(inv, nx, ny, -1.0);
            Vector3 farLocal = Unproject(inv, nx, ny, 1.0);
            Transform t = transform;
            Vector3 nearWorld = t.position + t.rotation * nearLocal;
            Vector3 farWorld = t.position + t.rotation * farLocal;
            return new Ray(nearWorld, farWorld - nearWorld);
        }

        static Vector3 Unproject(double[] inv, double x, double y, double z)
        {
            double vx = inv[0] * x + inv[1] * y + inv[2] * z + inv[3];
            double vy = inv[4] * x + inv[5] * y + inv[6] * z + inv[7];
            double vz = inv[8] * x + inv[9] * y + inv[10] * z + inv[11];
            double vw = inv[12] * x + inv[13] * y + inv[14] * z + inv[15];
            if (vw == 0.0) vw = 1e-12;
            return new Vector3((float)(vx / vw), (float)(vy / vw), (float)(-vz / vw));
        }

        static double[] ToArray(Matrix4x4 m)
        {
            return new double[]
            {
                m.m00, m.m01, m.m02, m.m03,
                m.m10, m.m11, m.m12, m.m13,
                m.m20, m.m21, m.m22, m.m23,
                m.m30, m.m31, m.m32, m.m33
            };
        }

        static double[] Invert(double[] m)
        {
            double[] a = (double[])m.Clone();
            double[] inv = new double[16];
            for (int i = 0; i < 4; i++) inv[i * 5] = 1.0;
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                    if (Math.Abs(a[r * 4 + col]) > Math.Abs(a[pivot * 4 + col])) pivot = r;
                if (Math.Abs(a[pivot * 4 + col]) < 1e-12) return new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
                if (pivot != col)
                    for (int k = 0; k < 4; k++)
                    {
                        double tmp = a[col * 4 + k]; a[col * 4 + k] = a[pivot * 4 + k]; a[pivot * 4 + k] = tmp;
                        tmp = inv[col * 4 + k]; inv[col * 4 + k] = inv[pivot * 4 + k]; inv[pivot * 4 + k] = tmp;
                    }
                double d = a[col * 4 + col];
                for (int k = 0; k < 4; k++) { a[col * 4 + k] /= d; inv[col * 4 + k] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) continue;
                    double f = a[r * 4 + col];
                    if (f == 0.0) continue;
                    for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[col * 4 + k]; inv[r * 4 + k] -= f * inv[col * 4 + k]; }
                }
            }
            return inv;
        }
    }
}
