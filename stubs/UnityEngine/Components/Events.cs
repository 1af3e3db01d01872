// Stand-in of the Unity engine API (UnityEngine.Events: UnityAction, UnityEvent): not the real engine. An event calls its listeners in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added through AddListener are kept; the engine's UnityEvent also has
        /// persistent listeners set in the Inspector, which this stub has no way to hold.
        /// </summary>
        internal List<Delegate> m_Calls = new List<Delegate>();

        public void RemoveAllListeners()
        {
            m_Calls = new List<Delegate>();
        }

        internal void AddCall(Delegate call)
        {
            if (call == null) return;
            List<Delegate> calls = new List<Delegate>(m_Calls);
            calls.Add(call);
            m_Calls = calls;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void Invoke()
        {
            foreach (Delegate d in m_Calls) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in m_Calls) ((UnityAction<T0>)d)(arg0);
        }
    }
}
