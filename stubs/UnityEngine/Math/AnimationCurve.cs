// Stand-in of the Unity engine API (UnityEngine.AnimationCurve): not the real engine.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public AnimationCurve() { m_Keys = new Keyframe[0]; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                Keyframe[] copy = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(copy, (p, q) => p.time.CompareTo(q.time));
                m_Keys = copy;
            }
        }

        public int length { get { return m_Keys.Length; } }

        /// <summary>
        /// Outside the keys this always holds the first or last value; Unity's curve also has
        /// preWrapMode, postWrapMode, AddKey and key weights, none of which exist here.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = m_Keys.Length;
            if (n == 0) return 0f;
            if (n == 1 || time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 0;
            while (i < n - 2 && time >= m_Keys[i + 1].time) i++;
            Keyframe k0 = m_Keys[i];
            Keyframe k1 = m_Keys[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float m0 = k0.outTangent * dt;
            float m1 = k1.inTangent * dt;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * m0 + h01 * k1.value + h11 * m1;
        }
    }
}
