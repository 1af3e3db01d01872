// Stand-in of the Unity engine API (UnityEngine.Object): not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceID = 1;

        internal int m_InstanceID;
        internal bool m_Destroyed;
        internal string m_Name = "";

        public Object()
        {
            m_InstanceID = s_NextInstanceID++;
        }

        public string name
        {
            get
            {
                Component c = this as Component;
                if (c != null && (object)c.m_GameObject != null) return c.m_GameObject.m_Name;
                return m_Name;
            }
            set
            {
                Component c = this as Component;
                if (c != null && (object)c.m_GameObject != null) c.m_GameObject.m_Name = value;
                else m_Name = value;
            }
        }

        static bool IsNull(Object o)
        {
            return (object)o == null || o.m_Destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull && yNull) return true;
            if (xNull || yNull) return false;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return this == o;
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // ---- destruction ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, Time.time + Mathf.Max(0f, t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject;
            if ((object)go == null)
            {
                Component c = target as Component;
                if ((object)c == null) return;
                go = c.m_GameObject;
            }
            Transform root = go.transform.root;
            if ((object)root != (object)go.transform)
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            root.m_GameObject.m_Scene = SceneManagement.SceneManager.DontDestroyOnLoadSceneName;
        }

        // ---- finding ----

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object o in EngineLoop.FindObjects(typeof(T)))
                result.Add((T)o);
            return result.ToArray();
        }

        // ---- instantiation ----

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)InstantiateInternal(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)InstantiateInternal(original, parent);
        }

        static Object InstantiateInternal(Object original, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject go = original as GameObject;
            Component comp = original as Component;
            if ((object)go == null && (object)comp != null) go = comp.m_GameObject;

            if ((object)go == null)
            {
                Dictionary<object, object> plainMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                // Plain objects are cloned field for field, private and non-serialized fields
                // included, and their Object references are then remapped. Unity's Instantiate
                // copies only serialized fields, so in a Unity clone the other fields keep their
                // initial values.
                Object copy = (Object)original.MemberwiseClone();
                copy.InitCopy();
                copy.m_Name = original.m_Name + "(Clone)";
                plainMap[original] = copy;
                RemapFields(copy, plainMap, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<GameObject> copies = new List<GameObject>();
            GameObject rootCopy = CloneHierarchy(go, null, map, copies);
            rootCopy.m_Name = go.m_Name + "(Clone)";

            Dictionary<object, object> visited = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (GameObject c in copies)
                foreach (Component cc in c.m_Components)
                    if (!(cc is Transform)) RemapFields(cc, map, visited);

            rootCopy.m_Scene = SceneManagement.SceneManager.ActiveSceneName;
            if ((object)parent != null) rootCopy.transform.SetParentInternal(parent, false, false);
            else if ((object)go.m_Transform.m_Parent != null)
            {
                rootCopy.m_Transform.m_LocalPosition = go.m_Transform.position;
                rootCopy.m_Transform.m_LocalRotation = go.m_Transform.rotation;
                rootCopy.m_Transform.m_LocalScale = go.m_Transform.lossyScale;
            }

            foreach (GameObject c in copies) EngineLoop.RegisterGameObject(c);
            EngineLoop.RefreshTree(rootCopy);

            if ((object)comp != null) return (Object)map[comp];
            return rootCopy;
        }

        internal void InitCopy()
        {
            m_InstanceID = s_NextInstanceID++;
            m_Destroyed = false;
        }

        static GameObject CloneHierarchy(GameObject src, Transform parentCopy, Dictionary<object, object> map, List<GameObject> copies)
        {
            GameObject dst = (GameObject)src.MemberwiseClone();
            dst.InitCopy();
            dst.m_Components = new List<Component>();
            map[src] = dst;
            copies.Add(dst);

            foreach (Component c in src.m_Components)
            {
                // Components are cloned the same way, with every instance field copied. Fields
                // that Unity would not serialize, such as private fields without SerializeField,
                // keep the original's values here rather than their initializers' values.
                Component cc = (Component)c.MemberwiseClone();
                cc.InitCopy();
                cc.m_GameObject = dst;
                cc.m_Awoken = false;
                cc.m_Started = false;
                cc.m_EnabledCalled = false;
                Transform t = cc as Transform;
                if ((object)t != null)
                {
                    t.m_Parent = parentCopy;
                    t.m_Children = new List<Transform>();
                    if ((object)parentCopy != null) parentCopy.m_Children.Add(t);
                    dst.m_Transform = t;
                }
                dst.m_Components.Add(cc);
                map[c] = cc;
            }

            foreach (Transform child in src.transform.m_Children)
                CloneHierarchy(child.m_GameObject, dst.m_Transform, map, copies);
            return dst;
        }

        // ---- field remapping for copies ----

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] InstanceFields(Type type)
        {
            FieldInfo[] result;
            if (s_Fields.TryGetValue(type, out result)) return result;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(GameObject)) continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Readonly fields are skipped, so after MemberwiseClone they still share the
                    // original's objects. Unity does not serialize them, so in a Unity clone they
                    // hold what the new instance's initializer gives.
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    list.Add(f);
                }
            }
            result = list.ToArray();
            s_Fields[type] = result;
            return result;
        }

        static void RemapFields(object target, Dictionary<object, object> map, Dictionary<object, object> visited)
        {
            foreach (FieldInfo f in InstanceFields(target.GetType()))
            {
                object v = f.GetValue(target);
                object nv = CopyValue(v, map, visited);
                if (!ReferenceEquals(v, nv)) f.SetValue(target, nv);
            }
        }

        static readonly Dictionary<Type, bool> s_StructHasRefs = new Dictionary<Type, bool>();

        static bool StructHasRefs(Type t)
        {
            bool r;
            if (s_StructHasRefs.TryGetValue(t, out r)) return r;
            s_StructHasRefs[t] = false;
            r = false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type ft = f.FieldType;
                if (ft.IsPrimitive || ft.IsEnum || ft.IsPointer) continue;
                if (ft.IsValueType) { if (StructHasRefs(ft)) { r = true; break; } continue; }
                if (ft == typeof(string)) continue;
                r = true;
                break;
            }
            s_StructHasRefs[t] = r;
            return r;
        }

        static object CopyValue(object v, Dictionary<object, object> map, Dictionary<object, object> visited)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is Type || v is MemberInfo) return v;

            Object uo = v as Object;
            if ((object)uo != null)
            {
                object mapped;
                return map.TryGetValue(uo, out mapped) ? mapped : v;
            }

            if (t.IsValueType)
            {
                if (!StructHasRefs(t)) return v;
                object boxed = s_MemberwiseClone.Invoke(v, null);
                RemapFields(boxed, map, visited);
                return boxed;
            }

            object done;
            if (visited.TryGetValue(v, out done)) return done;

            Array arr = v as Array;
            if (arr != null)
            {
                Array copy = (Array)arr.Clone();
                visited[v] = copy;
                Type et = t.GetElementType();
                if (!(et.IsPrimitive || et.IsEnum || et == typeof(string)) && arr.Rank == 1)
                    for (int i = 0; i < copy.Length; i++)
                        copy.SetValue(CopyValue(copy.GetValue(i), map, visited), i);
                return copy;
            }

            if (t.IsGenericType)
            {
                Type gd = t.GetGenericTypeDefinition();
                if (gd == typeof(List<>))
                {
                    IList src = (IList)v;
                    IList copy = (IList)Activator.CreateInstance(t, src.Count);
                    visited[v] = copy;
                    foreach (object e in src) copy.Add(CopyValue(e, map, visited));
                    return copy;
                }
                // Dictionary and HashSet fields get a shallow copy of the original's entries, and
                // their keys and values are not remapped to the clones. Unity does not serialize
                // these types, so in a Unity clone such a field holds what its initializer gives.
                if (gd == typeof(Dictionary<,>) || gd == typeof(HashSet<>))
                {
                    object copy = Activator.CreateInstance(t, v);
                    visited[v] = copy;
                    return copy;
                }
            }

            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && t.Assembly != typeof(Uri).Assembly)
            {
                object copy = s_MemberwiseClone.Invoke(v, null);
                visited[v] = copy;
                RemapFields(copy, map, visited);
                return copy;
            }
            return v;
        }

        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
