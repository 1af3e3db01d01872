// Stand-in of the Unity engine API (UnityEngine.Canvas, CanvasGroup): not the real engine. They keep their fields and draw nothing.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
    }
}
