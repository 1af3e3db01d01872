// Stand-in of the Unity engine API (UnityEngine.Debug): not the real engine.
using System;

namespace UnityEngine
{
    public class Debug
    {
        public static void Log(object message)
        {
            Write("", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition) Write("Assertion failed: ", message);
        }

        /// <summary>
        /// Internal here, while Unity's LogException is public.
        /// </summary>
        internal static void LogException(Exception exception, Object context)
        {
            string where = (object)context != null ? " (in " + context.GetType().Name + ")" : "";
            Write("Exception: ", exception.GetType().FullName + ": " + exception.Message + where + "\n" + exception.StackTrace);
        }

        static void Write(string prefix, object message)
        {
            // Lines go to EngineLoop.log and the process console instead of Unity's console.
            string line = prefix + (message == null ? "Null" : message.ToString());
            EngineLoop.log.Add(line);
            Console.WriteLine(line);
        }
    }
}
