// Stand-in of the Unity engine API (UnityEngine.AudioClip, AudioListener, AudioSource): not the real engine. Nothing is heard: a source plays for its clip's length, measured with Time.time.
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity audio, play time is measured on Time.time, which Time.timeScale scales; volume,
    /// spatialBlend, the mixer group and the clip's channels affect nothing.
    /// </summary>
    public class AudioClip : Object
    {
        int m_Samples;
        int m_Channels = 1;
        int m_Frequency = 44100;

        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            return clip;
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool m_Playing;
        float m_PlayStartTime;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }

        public bool loop { get; set; }

        public float volume { get; set; } = 1f;

        public float spatialBlend { get; set; }

        public bool playOnAwake { get; set; } = true;

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Clip == null) return false;
                if (loop) return true;
                return Time.time - m_PlayStartTime < m_Clip.length;
            }
        }

        public void Play()
        {
            if (m_Clip == null || !enabled || !gameObject.activeInHierarchy) return;
            m_Playing = true;
            m_PlayStartTime = Time.time;
        }

        void OnEnable()
        {
            if (playOnAwake) Play();
        }

        void OnDisable()
        {
            m_Playing = false;
        }
    }
}
