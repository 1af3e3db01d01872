// Stand-in of the Unity engine API (UnityEngine.TextAsset): not the real engine.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        public TextAsset(System.ReadOnlySpan<byte> bytes) : this("", bytes.ToArray()) { }

        internal TextAsset(string name, byte[] bytes)
        {
            m_Name = name;
            m_Bytes = bytes ?? new byte[0];
        }

        public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }

        public string text
        {
            get
            {
                using (StreamReader reader = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true))
                    return reader.ReadToEnd();
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
