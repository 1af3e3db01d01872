// Stand-in of the Unity engine API (UnityEngine.Screen, Cursor, CursorLockMode, SleepTimeout): not the real engine.
namespace UnityEngine
{
    public sealed class Screen
    {
        static int s_SleepTimeout = SleepTimeout.SystemSetting;

        public static int width { get { return EngineLoop.s_ScreenWidth; } }

        public static int height { get { return EngineLoop.s_ScreenHeight; } }

        public static Rect safeArea { get { return EngineLoop.safeArea; } }

        public static int sleepTimeout
        {
            get { return s_SleepTimeout; }
            // The value is only stored here, while Unity also applies it to the device's screen
            // dimming.
            set { s_SleepTimeout = value; }
        }
    }

    public class Cursor
    {
        static CursorLockMode s_LockState = CursorLockMode.None;

        public static CursorLockMode lockState
        {
            get { return s_LockState; }
            set { s_LockState = value; }
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
