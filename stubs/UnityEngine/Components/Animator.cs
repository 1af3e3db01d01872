// Stand-in of the Unity engine API (UnityEngine.Animator): not the real engine. It keeps the parameters it is given and animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        Dictionary<string, int> m_Integers = new Dictionary<string, int>();

        public void SetInteger(string name, int value)
        {
            m_Integers[name] = value;
        }

        public int GetInteger(string name)
        {
            int value;
            return m_Integers.TryGetValue(name, out value) ? value : 0;
        }
    }
}
