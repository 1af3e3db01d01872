// Stand-in of the Unity engine API (UnityEngine.Transform): not the real engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        internal void MoveStateTo(Transform other)
        {
            other.m_Parent = m_Parent;
            other.m_Children = m_Children;
            other.m_LocalPosition = m_LocalPosition;
            other.m_LocalRotation = m_LocalRotation;
            other.m_LocalScale = m_LocalScale;
            foreach (Transform c in m_Children) c.m_Parent = other;
            if ((object)m_Parent != null)
            {
                int i = m_Parent.m_Children.IndexOf(this);
                if (i >= 0) m_Parent.m_Children[i] = other;
            }
            m_Parent = null;
            m_Children = new List<Transform>();
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        /// <summary>
        /// This is internal here, while Unity's Transform.root is public, so game code cannot read
        /// root from this stub.
        /// </summary>
        internal Transform root
        {
            get
            {
                Transform t = this;
                while ((object)t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            SetParentInternal(parent, worldPositionStays, true);
        }

        internal void SetParentInternal(Transform newParent, bool worldPositionStays, bool refresh)
        {
            if ((object)newParent != null && newParent.m_Destroyed) newParent = null;
            if ((object)newParent == (object)m_Parent) return;
            for (Transform t = newParent; (object)t != null; t = t.m_Parent)
            {
                if ((object)t == (object)this)
                {
                    Debug.LogError("SetParent: cannot make a Transform a child of itself or of its own children.");
                    return;
                }
            }

            bool wasActive = m_GameObject.activeInHierarchy;
            string scene = m_GameObject.sceneName;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;

            if ((object)m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = newParent;
            if ((object)newParent != null) newParent.m_Children.Add(this);
            else m_GameObject.m_Scene = scene;

            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                if ((object)newParent != null)
                {
                    Vector3 ps = newParent.lossyScale;
                    m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                }
                else m_LocalScale = scale;
            }

            if (refresh && wasActive != m_GameObject.activeInHierarchy) EngineLoop.RefreshTree(m_GameObject);
        }

        static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public int childCount { get { return m_Children.Count; } }

        public Transform GetChild(int index)
        {
            // Throws IndexOutOfRangeException here, while Unity throws UnityException with this
            // message, so code that catches one type misses the other.
            if (index < 0 || index >= m_Children.Count) throw new System.IndexOutOfRangeException("Transform child out of bounds");
            return m_Children[index];
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in current.m_Children)
                {
                    if (c.m_GameObject.m_Name == part) { next = c; break; }
                }
                if ((object)next == null) return null;
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        class Enumerator : IEnumerator
        {
            readonly Transform outer;
            int currentIndex = -1;

            internal Enumerator(Transform outer) { this.outer = outer; }

            public object Current { get { return outer.GetChild(currentIndex); } }

            public bool MoveNext()
            {
                int childCount = outer.childCount;
                return ++currentIndex < childCount;
            }

            public void Reset() { currentIndex = -1; }
        }

        // ---- local ----

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = Quaternion.Normalize(value); }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
        }

        // ---- world ----

        public Vector3 position
        {
            get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = Quaternion.Normalize((object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value); }
        }

        public Vector3 lossyScale
        {
            get { return (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_LocalRotation * Vector3.Scale(m_LocalScale, position) + m_LocalPosition;
            return (object)m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = (object)m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
            Vector3 q = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Div(q.x, m_LocalScale.x), Div(q.y, m_LocalScale.y), Div(q.z, m_LocalScale.z));
        }

        public void Rotate(Vector3 axis, float angle)
        {
            localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
        }
    }
}
