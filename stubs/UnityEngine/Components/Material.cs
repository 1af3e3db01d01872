// Stand-in of the Unity engine API (UnityEngine.Material): not the real engine. It keeps its named colours and floats; there is no shader.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        internal WeakReference m_InstanceOwner;

        /// <summary>
        /// The engine has no parameterless Material constructor; a material there needs a shader or
        /// another material to copy.
        /// </summary>
        public Material()
        {
            name = "Default-Material";
        }

        public Material(Material source)
        {
            if ((object)source == null) throw new ArgumentNullException("source");
            name = source.name;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public bool HasProperty(string name)
        {
            // _Color always counts as present, even when it was never set; the engine answers
            // HasProperty from the material's shader.
            return name == "_Color" || m_Colors.ContainsKey(name) || m_Floats.ContainsKey(name);
        }

        public Color GetColor(string name)
        {
            Color value;
            if (m_Colors.TryGetValue(name, out value)) return value;
            return name == "_Color" ? new Color(1f, 1f, 1f, 1f) : new Color(0f, 0f, 0f, 0f);
        }

        public void SetColor(string name, Color value)
        {
            m_Colors[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return m_Floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetFloat(string name, float value)
        {
            m_Floats[name] = value;
        }
    }
}
