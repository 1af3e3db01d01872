// Stand-in of the Unity engine API (UnityEngine.Input, Touch, TouchPhase, KeyCode): not the real engine.
namespace UnityEngine
{
    public class Input
    {
        public static Vector3 mousePosition { get { return touchIsMouse ? (Vector3)EngineLoop.touches[0].position : EngineLoop.mousePosition; } }

        public static int touchCount { get { return EngineLoop.touches.Count; } }

        public static Touch GetTouch(int index)
        {
            return EngineLoop.touches[index];
        }

        public static bool GetMouseButton(int button)
        {
            if (touchIsMouse)
            {
                TouchPhase phase = EngineLoop.touches[0].phase;
                return button == 0 && phase != TouchPhase.Ended && phase != TouchPhase.Canceled;
            }
            return EngineLoop.s_MouseButtons.Contains(button);
        }

        // As on a phone, the first touch is the mouse while the host holds no mouse button.
        static bool touchIsMouse { get { return EngineLoop.touches.Count > 0 && EngineLoop.s_MouseButtons.Count == 0; } }

        public static bool GetKey(KeyCode key)
        {
            return EngineLoop.s_KeysHeld.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return EngineLoop.s_KeysDownThisFrame.Contains(key);
        }

        public static float GetAxis(string axisName)
        {
            float v;
            // An axis name that is not in EngineLoop.axes gives 0 in this stub, unlike Unity,
            // which throws an ArgumentException for an axis that is not set up.
            return EngineLoop.axes.TryGetValue(axisName, out v) ? v : 0f;
        }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        A = 97,
        D = 100,
        E = 101,
        Q = 113,
        S = 115,
        W = 119,
        KeypadMinus = 269,
        KeypadPlus = 270,
        LeftShift = 304,
        LeftControl = 306,
        LeftAlt = 308
    }
}
