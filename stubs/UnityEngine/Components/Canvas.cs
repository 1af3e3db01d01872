// Stand-in of the Unity engine API (UnityEngine.Canvas, CanvasGroup): not the real engine. They keep their fields and draw nothing.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
