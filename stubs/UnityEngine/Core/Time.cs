// Stand-in of the Unity engine API (UnityEngine.Time): not the real engine.
using System.Diagnostics;

namespace UnityEngine
{
    public class Time
    {
        static float s_Time;
        static float s_DeltaTime;
        static int s_FrameCount;
        static readonly Stopwatch s_Realtime = Stopwatch.StartNew();

        public static float time { get { return s_Time; } }

        public static float deltaTime { get { return s_DeltaTime; } }

        public static int frameCount { get { return s_FrameCount; } }

        /// <summary>
        /// Counts from Time's first use or last ResetTime; Unity's counts from application start.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)s_Realtime.Elapsed.TotalSeconds; } }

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
            s_Realtime.Restart();
        }
    }
}
