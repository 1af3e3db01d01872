// Stand-in of the Unity engine API (UnityEngine.Behaviour): not the real engine.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!m_Destroyed && (object)m_GameObject != null) EngineLoop.RefreshComponent(this);
            }
        }
    }
}
