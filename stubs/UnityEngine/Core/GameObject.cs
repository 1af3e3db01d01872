// Stand-in of the Unity engine API (UnityEngine.GameObject): not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal string m_Scene;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            m_Name = name;
            m_Scene = SceneManagement.SceneManager.ActiveSceneName;
            Transform t = new Transform();
            t.m_GameObject = this;
            m_Transform = t;
            m_Components.Add(t);
            EngineLoop.RegisterGameObject(this);
        }

        public Transform transform { get { return m_Transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = m_Transform.m_Parent;
                return (object)p == null || p.m_GameObject.activeInHierarchy;
            }
        }

        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            // Silently ignored on a destroyed object, where Unity throws
            // MissingReferenceException.
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            EngineLoop.RefreshTree(this);
        }

        internal string sceneName
        {
            get { return transform.root.m_GameObject.m_Scene; }
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: invalid component type " + componentType);
                return null;
            }
            // A destroyed GameObject gives null here, while Unity throws MissingReferenceException
            // when a destroyed object is used.
            if (m_Destroyed) return null;

            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                {
                    RectTransform rt = new RectTransform();
                    rt.m_GameObject = this;
                    m_Transform.MoveStateTo(rt);
                    m_Components[m_Components.IndexOf(m_Transform)] = rt;
                    m_Transform.m_Destroyed = true;
                    m_Transform = rt;
                    return rt;
                }
                return componentType.IsInstanceOfType(m_Transform) ? m_Transform : null;
            }

            // Each RequireComponent carries a single type in this stub, so at most one required
            // component per attribute is added.
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.m_Type0 != null && GetComponentByType(req.m_Type0) == null) AddComponent(req.m_Type0);
            }

            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            EngineLoop.RefreshComponent(c);
            return c;
        }

        internal Component GetComponentByType(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T) return (T)(object)c;
            return default(T);
        }

        internal void CollectComponents<T>(List<T> into)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T) into.Add((T)(object)c);
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        /// <summary>
        /// Internal here, while Unity's GameObject exposes this includeInactive overload publicly.
        /// </summary>
        internal T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in m_Transform.m_Children)
            {
                found = child.m_GameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            CollectComponents(list);
            foreach (Transform child in m_Transform.m_Children)
                child.m_GameObject.CollectInChildren(list, includeInactive);
        }

        /// <summary>
        /// Internal in this stub, while Unity's GameObject.GetComponentInParent is public.
        /// </summary>
        internal T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
            {
                GameObject go = t.m_GameObject;
                if (!go.activeInHierarchy) continue;
                T found = go.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        // ---- finding ----

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (go.m_Name != first || !go.activeInHierarchy) continue;
                if (rooted && (object)go.m_Transform.m_Parent != null) continue;
                Transform t = rest == null ? go.m_Transform : go.m_Transform.Find(rest);
                if ((object)t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
            }
            return null;
        }
    }
}
