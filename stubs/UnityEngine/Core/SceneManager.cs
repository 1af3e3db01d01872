// Stand-in of the Unity engine API (UnityEngine.SceneManagement: Scene, SceneManager, LoadSceneMode): not the real engine.
// Scenes have no content. A LoadScene call takes effect at the start of the next EngineLoop.RunFrame, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal string m_Path;

        internal Scene(string path)
        {
            m_Path = path ?? "";
        }

        public string name { get { return SceneManager.ShortName(m_Path); } }
    }

    public class SceneManager
    {
        internal const string DontDestroyOnLoadSceneName = "DontDestroyOnLoad";

        static string s_ActiveScene = "";
        static readonly List<string> s_LoadedScenes = new List<string> { "" };
        static List<KeyValuePair<string, LoadSceneMode>> s_Pending = new List<KeyValuePair<string, LoadSceneMode>>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static string ActiveSceneName { get { return ShortName(s_ActiveScene); } }

        public static Scene GetActiveScene()
        {
            return new Scene(s_ActiveScene);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!IsInBuild(sceneName))
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings (EngineLoop.buildScenes); the stand-in loads it anyway.");
            s_Pending.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            string shortName = ShortName(sceneName);
            int index = s_LoadedScenes.FindIndex(s => s == sceneName || ShortName(s) == shortName);
            if (index < 0)
            {
                Debug.LogError("Scene to unload is invalid: " + sceneName);
                return null;
            }
            // Removal and destruction happen at once, before the returned AsyncOperation is used.
            // Unity unloads over later frames and refuses to unload the last loaded scene, which
            // this stub allows.
            s_LoadedScenes.RemoveAt(index);
            EngineLoop.DestroyRoots(go => go.m_Scene == shortName);
            if (ShortName(s_ActiveScene) == shortName)
                s_ActiveScene = s_LoadedScenes.Count > 0 ? s_LoadedScenes[0] : "";
            return new AsyncOperation();
        }

        internal static void ProcessPendingLoads()
        {
            if (s_Pending.Count == 0) return;
            List<KeyValuePair<string, LoadSceneMode>> pending = s_Pending;
            s_Pending = new List<KeyValuePair<string, LoadSceneMode>>();
            foreach (KeyValuePair<string, LoadSceneMode> load in pending)
            {
                string path = load.Key ?? "";
                if (load.Value == LoadSceneMode.Single)
                {
                    EngineLoop.DestroyRoots(go => go.m_Scene != DontDestroyOnLoadSceneName);
                    s_LoadedScenes.Clear();
                    s_LoadedScenes.Add(path);
                    s_ActiveScene = path;
                }
                else
                {
                    s_LoadedScenes.Add(path);
                }
                UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
                if (handler != null)
                {
                    foreach (Delegate d in handler.GetInvocationList())
                    {
                        try
                        {
                            ((UnityAction<Scene, LoadSceneMode>)d)(new Scene(path), load.Value);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e, d.Target as Object);
                        }
                    }
                }
            }
        }

        internal static bool IsInBuild(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName)) return false;
            string shortName = ShortName(sceneName);
            foreach (string s in EngineLoop.buildScenes)
            {
                if (s == null) continue;
                if (string.Equals(s, sceneName, StringComparison.OrdinalIgnoreCase)) return true;
                if (sceneName.IndexOf('/') < 0 && string.Equals(ShortName(s), shortName, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        internal static string ShortName(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            return Path.GetFileNameWithoutExtension(path.Replace('\\', '/'));
        }

        internal static void ResetScenes()
        {
            s_ActiveScene = "";
            s_LoadedScenes.Clear();
            s_LoadedScenes.Add("");
            s_Pending.Clear();
            sceneLoaded = null;
        }
    }
}
