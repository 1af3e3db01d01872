// Stand-in of the Unity engine API (UnityEngine.Bounds): not the real engine.
namespace UnityEngine
{
    public struct Bounds
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
    }
}
