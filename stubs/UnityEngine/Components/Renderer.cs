// Stand-in of the Unity engine API (UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer, Rendering.ShadowCastingMode): not the real engine. Renderers draw nothing; they keep their materials and flags. A new renderer has one blank Material.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = { new Material() };

        public bool enabled { get; set; } = true;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                Material[] copy = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                copy[0] = value;
                m_Materials = copy;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // Like the engine: the first read of material/materials gives this renderer its own copies.
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) return null;
                return Instance(0);
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) Instance(i);
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        Material Instance(int index)
        {
            Material m = m_Materials[index];
            if (m == null) return null;
            if (m.m_InstanceOwner != null && ReferenceEquals(m.m_InstanceOwner.Target, this)) return m;
            Material copy = new Material(m);
            copy.name = m.name.EndsWith(" (Instance)") ? m.name : m.name + " (Instance)";
            copy.m_InstanceOwner = new System.WeakReference(this);
            Material[] arr = (Material[])m_Materials.Clone();
            arr[index] = copy;
            m_Materials = arr;
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }
}
