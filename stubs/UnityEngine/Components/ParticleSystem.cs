// Stand-in of the Unity engine API (UnityEngine.ParticleSystem): not the real engine. It draws nothing and moves no particle; it keeps its play state and its particles, which age with Time.time and die when their lifetime ends.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool m_Playing = true;
        Particle[] m_Particles = new Particle[0];
        float m_AgedAt = float.NaN;
        float m_GravityModifier;
        float m_StartLifetime = 5f;
        bool m_TrailsEnabled;

        public struct Particle
        {
            Vector3 m_Velocity;
            float m_AngularVelocity;
            float m_RemainingLifetime;
            float m_StartLifetime;

            public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

            public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }

            public float remainingLifetime { get { return m_RemainingLifetime; } set { m_RemainingLifetime = value; } }

            public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
        }

        public struct MinMaxCurve
        {
            float m_Constant;

            /// <summary>
            /// Only a constant is held; the curve and random-range modes of the engine's
            /// MinMaxCurve are absent here.
            /// </summary>
            public MinMaxCurve(float constant)
            {
                m_Constant = constant;
            }

            public float constant { get { return m_Constant; } set { m_Constant = value; } }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem m_ParticleSystem;

            internal MainModule(ParticleSystem particleSystem)
            {
                m_ParticleSystem = particleSystem;
            }

            public MinMaxCurve gravityModifier
            {
                get { return new MinMaxCurve(m_ParticleSystem.m_GravityModifier); }
                set { m_ParticleSystem.m_GravityModifier = value.constant; }
            }
        }

        public struct TrailModule
        {
            readonly ParticleSystem m_ParticleSystem;

            internal TrailModule(ParticleSystem particleSystem)
            {
                m_ParticleSystem = particleSystem;
            }

            public bool enabled
            {
                get { return m_ParticleSystem.m_TrailsEnabled; }
                set { m_ParticleSystem.m_TrailsEnabled = value; }
            }
        }

        public MainModule main { get { return new MainModule(this); } }

        public TrailModule trails { get { return new TrailModule(this); } }

        public bool isPlaying { get { return m_Playing; } }

        public int particleCount
        {
            get
            {
                Age();
                return m_Particles.Length;
            }
        }

        public void Play()
        {
            m_Playing = true;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        public void Clear()
        {
            m_Particles = new Particle[0];
        }

        /// <summary>
        /// New particles get the fixed 5-second lifetime and zero velocity; the engine takes their
        /// lifetime, speed and other start values from the main module.
        /// </summary>
        public void Emit(int count)
        {
            Age();
            if (count <= 0) return;
            Particle[] arr = new Particle[m_Particles.Length + count];
            Array.Copy(m_Particles, arr, m_Particles.Length);
            for (int i = m_Particles.Length; i < arr.Length; i++)
            {
                arr[i].startLifetime = m_StartLifetime;
                arr[i].remainingLifetime = m_StartLifetime;
            }
            m_Particles = arr;
        }

        public int GetParticles(Particle[] particles)
        {
            Age();
            if (particles == null) return 0;
            int n = Math.Min(particles.Length, m_Particles.Length);
            Array.Copy(m_Particles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            Age();
            size = particles == null ? 0 : Math.Max(0, Math.Min(size, particles.Length));
            Particle[] arr = new Particle[size];
            Array.Copy(particles ?? arr, arr, size);
            m_Particles = arr;
            Prune();
        }

        /// <summary>
        /// Particles age only when a member reads or changes them, by the Time.time elapsed since
        /// the last such call, and they never move; the engine ages and moves them every frame
        /// while the system simulates.
        /// </summary>
        void Age()
        {
            float now = Time.time;
            if (float.IsNaN(m_AgedAt)) m_AgedAt = now;
            float dt = now - m_AgedAt;
            m_AgedAt = now;
            if (dt <= 0f || m_Particles.Length == 0) return;
            for (int i = 0; i < m_Particles.Length; i++) m_Particles[i].remainingLifetime -= dt;
            Prune();
        }

        void Prune()
        {
            m_Particles = Array.FindAll(m_Particles, p => p.remainingLifetime > 0f);
        }
    }
}
