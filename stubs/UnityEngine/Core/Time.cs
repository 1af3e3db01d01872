// Stand-in of the Unity engine API (UnityEngine.Time): not the real engine.
namespace UnityEngine
{
    public class Time
    {
        static float s_Time;
        static float s_DeltaTime;
        static int s_FrameCount;

        public static float time { get { return s_Time; } }

        public static float deltaTime { get { return s_DeltaTime; } }

        public static int frameCount { get { return s_FrameCount; } }

        public static float realtimeSinceStartup { get { return s_Time; } }

        internal static void Advance(float step)
        {
            s_DeltaTime = step;
            s_Time += step;
            s_FrameCount++;
        }

        internal static void ResetTime()
        {
            s_Time = 0f;
            s_DeltaTime = 0f;
            s_FrameCount = 0;
        }
    }
}
