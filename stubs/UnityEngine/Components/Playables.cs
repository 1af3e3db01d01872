// Stand-in of the Unity engine API (UnityEngine.Playables.PlayableDirector): not the real engine. There is no timeline asset: once played, time runs with Time.time up to `duration` (infinite unless set).
namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }

    public class PlayableDirector : Behaviour
    {
        bool m_Playing;
        double m_Time;
        float m_StartedAt;

        public double duration { get; set; } = double.PositiveInfinity;

        public PlayState state { get { return m_Playing && time < duration ? PlayState.Playing : PlayState.Paused; } }

        public double time
        {
            get
            {
                double t = m_Playing ? m_Time + (Time.time - m_StartedAt) : m_Time;
                return t < duration ? t : duration;
            }
            set
            {
                m_Time = value;
                m_StartedAt = Time.time;
            }
        }

        public void Play()
        {
            double t = time;
            if (m_Playing && t < duration) return;
            m_Time = t < duration ? t : 0.0;
            m_Playing = true;
            m_StartedAt = Time.time;
        }
    }
}
