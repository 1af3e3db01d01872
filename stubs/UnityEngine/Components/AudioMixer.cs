// Stand-in of the Unity engine API (UnityEngine.Audio.AudioMixer, AudioMixerGroup): not the real engine. The mixer keeps its exposed floats and mixes nothing.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>
    /// Unlike Unity, any subPath yields a new group and SetFloat accepts any name, even one the
    /// mixer does not expose.
    /// </summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, AudioMixerGroup> m_Groups = new Dictionary<string, AudioMixerGroup>();

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            AudioMixerGroup group;
            if (!m_Groups.TryGetValue(subPath, out group))
            {
                group = new AudioMixerGroup();
                group.name = subPath;
                group.m_AudioMixer = this;
                m_Groups[subPath] = group;
            }
            return new[] { group };
        }

        public bool SetFloat(string name, float value)
        {
            m_Floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_Floats.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixer m_AudioMixer;
    }
}
