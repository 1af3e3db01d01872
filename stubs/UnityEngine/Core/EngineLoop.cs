// Stand-in of the Unity engine's player loop and its outside world (screen, input, folders): not the real engine.
// This class is the stand-in's own control surface, not Unity API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // ---- control surface ----

        public static List<Touch> touches = new List<Touch>();
        public static Vector3 mousePosition = Vector3.zero;
        public static Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Rect safeArea = new Rect(0f, 0f, DefaultWidth, DefaultHeight);
        public static List<string> buildScenes = new List<string>();
        public static List<string> openedUrls = new List<string>();
        public static bool quitRequested;
        public static List<string> log = new List<string>();
        // What GUI.Label drew in the current frame's OnGUI pass.
        public static List<string> labels = new List<string>();

        /// <summary>
        /// Defaults to a folder under the system temp path, where Unity uses a fixed per-platform,
        /// per-application location.
        /// </summary>
        static string s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "EngineStandIn", "PersistentData");
        static string s_StreamingAssetsPath = Path.Combine(Path.GetTempPath(), "EngineStandIn", "StreamingAssets");
        static string s_ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static string persistentDataPath
        {
            get { return s_PersistentDataPath; }
            set { s_PersistentDataPath = value; }
        }

        public static string streamingAssetsPath
        {
            get { return s_StreamingAssetsPath; }
            set { s_StreamingAssetsPath = value; }
        }

        public static string resourcesPath
        {
            get { return s_ResourcesPath; }
            set { s_ResourcesPath = value; }
        }

        public static void SetScreen(int width, int height)
        {
            s_ScreenWidth = width;
            s_ScreenHeight = height;
            safeArea = new Rect(0f, 0f, width, height);
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (down) s_MouseButtons.Add(button);
            else s_MouseButtons.Remove(button);
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                if (s_KeysHeld.Add(key)) s_KeysPressedPending.Add(key);
            }
            else s_KeysHeld.Remove(key);
        }

        /// <summary>
        /// Runs no FixedUpdate pass and calls OnGUI once per frame. Unity runs FixedUpdate on its
        /// own fixed timestep and calls OnGUI once per GUI event, so several times a frame.
        /// </summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            s_KeysDownThisFrame = s_KeysPressedPending;
            s_KeysPressedPending = new HashSet<KeyCode>();

            SceneManagement.SceneManager.ProcessPendingLoads();

            for (int pass = 0; pass < 8; pass++)
            {
                bool any = false;
                foreach (GameObject go in AllGameObjects())
                {
                    foreach (Component c in go.m_Components.ToArray())
                    {
                        if (!ShouldRun(c) || c.m_Started) continue;
                        c.m_Started = true;
                        any = true;
                        Call(c, "Start");
                    }
                }
                if (!any) break;
            }

            RunPass("Update");
            RunPass("LateUpdate");
            labels.Clear();
            RunPass("OnGUI");

            ProcessDestroys();
        }

        public static void Reset()
        {
            DestroyRoots(go => true);
            s_GameObjects.Clear();
            s_PendingDestroys.Clear();

            Time.ResetTime();
            touches.Clear();
            mousePosition = Vector3.zero;
            axes.Clear();
            s_MouseButtons.Clear();
            s_KeysHeld.Clear();
            s_KeysPressedPending.Clear();
            s_KeysDownThisFrame.Clear();

            SetScreen(DefaultWidth, DefaultHeight);
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Application.targetFrameRate = -1;
            Cursor.lockState = CursorLockMode.None;

            openedUrls.Clear();
            quitRequested = false;
            log.Clear();
            labels.Clear();

            SceneManagement.SceneManager.ResetScenes();
            AssetBundle.ResetBundles();
        }

        // ---- state read by Screen and Input ----

        internal const int DefaultWidth = 1080;
        internal const int DefaultHeight = 1920;
        /// <summary>
        /// The screen stays at 1080x1920 until SetScreen is called, while Unity reports the real
        /// display.
        /// </summary>
        internal static int s_ScreenWidth = DefaultWidth;
        internal static int s_ScreenHeight = DefaultHeight;

        internal static HashSet<int> s_MouseButtons = new HashSet<int>();
        internal static HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_KeysPressedPending = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> s_KeysDownThisFrame = new HashSet<KeyCode>();

        // ---- objects ----

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();

        internal static void RegisterGameObject(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        internal static GameObject[] AllGameObjects()
        {
            return s_GameObjects.ToArray();
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in AllGameObjects())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        static bool ShouldRun(Component c)
        {
            return !c.m_Destroyed && c.m_EnabledCalled && c.m_GameObject.activeInHierarchy;
        }

        static void RunPass(string method)
        {
            foreach (GameObject go in AllGameObjects())
            {
                if (go.m_Destroyed) continue;
                foreach (Component c in go.m_Components.ToArray())
                    if (c.m_Started && ShouldRun(c)) Call(c, method);
            }
        }

        // ---- activation ----

        internal static void RefreshComponent(Component c)
        {
            if (c.m_Destroyed || (object)c.m_GameObject == null) return;
            GameObject go = c.m_GameObject;
            bool active = go.activeInHierarchy;
            if (active && !c.m_Awoken)
            {
                c.m_Awoken = true;
                Call(c, "Awake");
                if (c.m_Destroyed) return;
                active = go.activeInHierarchy;
            }
            Behaviour b = c as Behaviour;
            bool want = active && ((object)b == null || b.m_Enabled);
            if (want && !c.m_EnabledCalled)
            {
                c.m_EnabledCalled = true;
                Call(c, "OnEnable");
            }
            else if (!want && c.m_EnabledCalled)
            {
                c.m_EnabledCalled = false;
                Call(c, "OnDisable");
            }
        }

        internal static void RefreshTree(GameObject root)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(root, tree);
            foreach (GameObject go in tree)
            {
                if (go.m_Destroyed) continue;
                foreach (Component c in go.m_Components.ToArray()) RefreshComponent(c);
            }
        }

        static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform t in go.m_Transform.m_Children.ToArray()) CollectTree(t.m_GameObject, into);
        }

        // ---- destruction ----

        internal static void DestroyRoots(Predicate<GameObject> which)
        {
            foreach (GameObject go in AllGameObjects())
                if (!go.m_Destroyed && (object)go.m_Transform.m_Parent == null && which(go)) DestroyNow(go);
        }

        struct PendingDestroy
        {
            public Object obj;
            public float time;
        }

        static readonly List<PendingDestroy> s_PendingDestroys = new List<PendingDestroy>();

        internal static void ScheduleDestroy(Object obj, float time)
        {
            s_PendingDestroys.Add(new PendingDestroy { obj = obj, time = time });
        }

        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                List<Object> due = new List<Object>();
                for (int i = s_PendingDestroys.Count - 1; i >= 0; i--)
                {
                    if (s_PendingDestroys[i].time <= Time.time)
                    {
                        due.Insert(0, s_PendingDestroys[i].obj);
                        s_PendingDestroys.RemoveAt(i);
                    }
                }
                if (due.Count == 0) return;
                foreach (Object o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            if ((object)go != null)
            {
                List<GameObject> tree = new List<GameObject>();
                CollectTree(go, tree);
                foreach (GameObject g in tree)
                    foreach (Component c in g.m_Components.ToArray())
                        if (!c.m_Destroyed && c.m_EnabledCalled)
                        {
                            c.m_EnabledCalled = false;
                            Call(c, "OnDisable");
                        }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.m_Components.ToArray())
                    {
                        if (c.m_Destroyed) continue;
                        if (c.m_Awoken) Call(c, "OnDestroy");
                        c.m_Destroyed = true;
                    }
                    g.m_Destroyed = true;
                    s_GameObjects.Remove(g);
                }
                Transform p = go.m_Transform.m_Parent;
                if ((object)p != null) p.m_Children.Remove(go.m_Transform);
                return;
            }

            Component comp = obj as Component;
            if ((object)comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                if (comp.m_EnabledCalled)
                {
                    comp.m_EnabledCalled = false;
                    Call(comp, "OnDisable");
                }
                if (comp.m_Awoken) Call(comp, "OnDestroy");
                comp.m_Destroyed = true;
                if ((object)comp.m_GameObject != null) comp.m_GameObject.m_Components.Remove(comp);
                return;
            }

            obj.m_Destroyed = true;
        }

        // ---- message calls by reflection ----

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!s_Methods.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo>();
                s_Methods[type] = byName;
            }
            MethodInfo m;
            if (byName.TryGetValue(name, out m)) return m;
            m = null;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            byName[name] = m;
            return m;
        }

        internal static void Call(Component c, string method)
        {
            MethodInfo m = FindMethod(c.GetType(), method);
            if (m == null) return;
            try
            {
                m.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException ?? e;
                Debug.LogException(inner, c);
            }
        }
    }
}
