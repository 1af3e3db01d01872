// Stand-in of the Unity engine API (UnityEngine.GUI, immediate-mode text): not the real engine; nothing is rendered.
namespace UnityEngine
{
    public class GUI
    {
        public static void Label(Rect position, string text)
        {
            EngineLoop.labels.Add(text);
        }
    }
}
