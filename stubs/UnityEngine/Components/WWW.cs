// Stand-in of the Unity engine API (UnityEngine.WWW): not the real engine. It fetches with HttpClient in the background (file:// URLs are read from disk); where there is no network it ends with an error.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly string m_Url;
        volatile bool m_Done;
        byte[] m_Bytes;
        string m_Error;
        Texture2D m_Texture;

        public WWW(string url)
        {
            m_Url = url;
            Task.Run(() => Fetch());
        }

        async Task Fetch()
        {
            try
            {
                Uri uri;
                if (m_Url == null || !Uri.TryCreate(m_Url, UriKind.Absolute, out uri))
                {
                    m_Error = "<url> malformed";
                }
                else if (uri.IsFile)
                {
                    m_Bytes = File.ReadAllBytes(uri.LocalPath);
                }
                else
                {
                    using (HttpResponseMessage response = await s_Client.GetAsync(uri).ConfigureAwait(false))
                    {
                        byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (response.IsSuccessStatusCode) m_Bytes = body;
                        else m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                Exception inner = e;
                while (inner.InnerException != null) inner = inner.InnerException;
                m_Error = inner.Message;
                m_Bytes = null;
            }
            m_Done = true;
        }

        public bool isDone { get { return m_Done; } }

        public string error { get { return m_Done ? m_Error : null; } }

        public string text { get { return m_Done && m_Bytes != null ? Encoding.UTF8.GetString(m_Bytes) : ""; } }

        // Like the engine: data that is not a PNG or JPEG gives an 8x8 placeholder texture.
        public Texture2D texture
        {
            get
            {
                if (!m_Done) return null;
                if (m_Texture == null)
                {
                    Texture2D tex = new Texture2D(8, 8);
                    tex.LoadImageData(m_Bytes);
                    m_Texture = tex;
                }
                return m_Texture;
            }
        }

        public void Dispose()
        {
        }
    }
}
