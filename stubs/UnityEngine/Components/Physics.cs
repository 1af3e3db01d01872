// Stand-in of the Unity engine API (UnityEngine.Collider, Rigidbody, Physics, RaycastHit): not the real engine. No simulation: a raycast hits each active collider's box (a unit cube in the collider's transform).
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        Vector3 m_Point;
        float m_Distance;

        public Collider collider { get { return m_Collider; } }

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }

        public float distance { get { return m_Distance; } set { m_Distance = value; } }
    }

    public class Physics
    {
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results)
        {
            if (results == null) return 0;
            int count = 0;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (count >= results.Length) break;
                if (!c.enabled) continue;
                float distance;
                Vector3 point;
                if (!HitBox(c.transform, ray, out distance, out point)) continue;
                RaycastHit hit = new RaycastHit();
                hit.m_Collider = c;
                hit.point = point;
                hit.distance = distance;
                results[count++] = hit;
            }
            return count;
        }

        /// <summary>
        /// Every enabled collider counts as the cube from -0.5 to 0.5 on each local axis, whatever
        /// its real shape, size or centre; the engine tests each collider's own geometry.
        /// </summary>
        static bool HitBox(Transform t, Ray ray, out float distance, out Vector3 point)
        {
            distance = 0f;
            point = Vector3.zero;
            Vector3 o = t.InverseTransformPoint(ray.origin);
            Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
            double tMin = double.NegativeInfinity, tMax = double.PositiveInfinity;
            double[] os = { o.x, o.y, o.z };
            double[] ds = { d.x, d.y, d.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-12)
                {
                    if (os[i] < -0.5 || os[i] > 0.5) return false;
                    continue;
                }
                double t1 = (-0.5 - os[i]) / ds[i];
                double t2 = (0.5 - os[i]) / ds[i];
                if (t1 > t2) { double tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tMin) tMin = t1;
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (tMin < 0.0) return false;
            point = t.TransformPoint(new Vector3((float)(os[0] + ds[0] * tMin), (float)(os[1] + ds[1] * tMin), (float)(os[2] + ds[2] * tMin)));
            distance = (point - ray.origin).magnitude;
            return true;
        }
    }
}
