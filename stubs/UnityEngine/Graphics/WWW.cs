// Stand-in for UnityEngine.WWW (and WWWForm): a download that a coroutine can wait for; HTTP, file:// URLs and plain paths.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, byte[]>> m_Fields = new List<KeyValuePair<string, byte[]>>();

        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, byte[]>(fieldName, Encoding.UTF8.GetBytes(value ?? ""))); }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        /// <summary>The fields url-encoded, as Unity sends a form without files.</summary>
        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var kv in m_Fields)
                {
                    if (sb.Length > 0)
                        sb.Append('&');
                    sb.Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(Encoding.UTF8.GetString(kv.Value)));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly WebFetch m_Fetch;
        AssetBundle m_Bundle;

        public WWW(string url) : this(url, "GET", null, null, null) { }

        public WWW(string url, byte[] postData) : this(url, "POST", postData, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, "POST", postData, null, headers) { }

        public WWW(string url, WWWForm form) : this(url, "POST", form.data, "application/x-www-form-urlencoded", form.headers) { }

        WWW(string url, string method, byte[] body, string contentType, Dictionary<string, string> headers)
        {
            this.url = url;
            m_Fetch = WebFetch.Start(url, method, body, contentType, headers, 0);
        }

        /// <summary>There is no download cache in the stand-in: the bundle is read from the URL every time.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url); }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }

        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }

        public string url { get; private set; }

        public bool isDone { get { return m_Fetch.IsDone; } }

        /// <summary>
        /// Jumps from 0 to 1 when the fetch completes, whereas Unity reports fractional progress
        /// while data arrives.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }

        public override bool keepWaiting { get { return !isDone; } }

        /// <summary>Null on success, else the error text; null while the download runs.</summary>
        public string error { get { return isDone ? m_Fetch.Get().error : null; } }

        public byte[] bytes { get { return isDone ? m_Fetch.Get().data : new byte[0]; } }

        /// <summary>
        /// Stays 0 until the download completes, because bytes is empty until then; Unity counts
        /// bytes as they arrive.
        /// </summary>
        public int bytesDownloaded { get { return bytes.Length; } }

        public string text
        {
            get
            {
                if (!isDone)
                    return "";
                byte[] b = m_Fetch.Get().data;
                return new UTF8Encoding(false).GetString(b).TrimStart('\uFEFF');
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return isDone ? new Dictionary<string, string>(m_Fetch.Get().headers) : new Dictionary<string, string>(); }
        }

        /// <summary>The downloaded bundle (loaded once, on first access).</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (m_Bundle == null && isDone && error == null)
                    m_Bundle = AssetBundle.LoadFromMemory(bytes);
                return m_Bundle;
            }
        }

        /// <summary>A new texture from the downloaded PNG/JPG on each access, as Unity does.</summary>
        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                if (isDone && error == null)
                    tex.LoadImage(bytes);
                return tex;
            }
        }

        /// <summary>
        /// Gives the same readable texture as the texture property, whereas Unity returns a texture
        /// that cannot be read back on the CPU.
        /// </summary>
        public Texture2D textureNonReadable { get { return texture; } }

        public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }

        /// <summary>
        /// Empty in this stub, so a running request keeps going; Unity's Dispose aborts a download
        /// in progress and frees its memory.
        /// </summary>
        public void Dispose() { }
    }
}
