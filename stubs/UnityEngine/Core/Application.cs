// Stand-in of the Unity engine API (UnityEngine.Application, SystemLanguage): not the real engine.
using System.IO;

namespace UnityEngine
{
    public class Application
    {
        static int s_TargetFrameRate = -1;

        public static string persistentDataPath
        {
            get
            {
                string p = EngineLoop.persistentDataPath;
                if (!string.IsNullOrEmpty(p)) Directory.CreateDirectory(p);
                return p;
            }
        }

        public static string streamingAssetsPath { get { return EngineLoop.streamingAssetsPath; } }

        public static int targetFrameRate
        {
            get { return s_TargetFrameRate; }
            set { s_TargetFrameRate = value; }
        }

        /// <summary>
        /// Always English here, while Unity reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return SceneManagement.SceneManager.IsInBuild(levelName);
        }

        public static void OpenURL(string url)
        {
            // Only records the URL in EngineLoop.openedUrls, where Unity hands it to the system to
            // open.
            EngineLoop.openedUrls.Add(url);
        }

        public static void Quit()
        {
            EngineLoop.quitRequested = true;
        }
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        Dutch = 9,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34,
        Unknown = 42
    }
}
