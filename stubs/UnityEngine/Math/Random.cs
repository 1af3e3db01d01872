// Stand-in of the Unity engine API (UnityEngine.Random): not the real engine.
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Unlike Unity, which can be reseeded through Random.InitState or Random.state, this stub
        /// has no way to seed its generator.
        /// </summary>
        private static System.Random s_Random = new System.Random();

        public static float value { get { return (float)s_Random.NextDouble(); } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static int Range(int min, int max)
        {
            if (min < max) return (int)(min + (long)(s_Random.NextDouble() * ((long)max - min)));
            if (min > max) return (int)(min - (long)(s_Random.NextDouble() * ((long)min - max)));
            return min;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_Random.NextDouble() * 2.0 * Math.PI;
                double radius = Math.Sqrt(s_Random.NextDouble());
                return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
            }
        }

        public static Quaternion rotation
        {
            get
            {
                double u1 = s_Random.NextDouble(), u2 = s_Random.NextDouble() * 2.0 * Math.PI, u3 = s_Random.NextDouble() * 2.0 * Math.PI;
                double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
    }
}
