// Stand-in for UnityEngine.Networking.UnityWebRequest and its handlers: HTTP through System.Net.Http, file:// URLs and plain paths from disk.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        protected internal override void Poll()
        {
            if (webRequest != null && webRequest.isDone)
                Complete();
        }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;

        public bool isDone { get; internal set; }

        public byte[] data { get { return m_Data; } }

        public string text { get { return m_Data == null ? null : new UTF8Encoding(false).GetString(m_Data).TrimStart('\uFEFF'); } }

        /// <summary>Called with the whole response once it has arrived.</summary>
        internal virtual void Receive(byte[] bytes)
        {
            m_Data = bytes;
            isDone = true;
        }

        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;

        public DownloadHandlerTexture() { }

        /// <summary>
        /// The readable flag is ignored in this stub, so the texture stays readable, unlike Unity,
        /// where false makes it non-readable.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && m_Data != null)
                {
                    m_Texture = new Texture2D(2, 2);
                    m_Texture.LoadImage(m_Data);
                }
                return m_Texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) { return ((DownloadHandlerTexture)www.downloadHandler).texture; }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        AssetBundle m_Bundle;

        /// <summary>
        /// The url and crc are ignored in this stub, so no CRC check is made on the bundle, unlike
        /// Unity.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { }

        public DownloadHandlerAssetBundle(string url, uint version, uint crc) { }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_Bundle == null && m_Data != null)
                    m_Bundle = AssetBundle.LoadFromMemory(m_Data);
                return m_Bundle;
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www) { return ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle; }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data { get { return m_Data; } }

        public string contentType { get; set; }

        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null); }

        /// <summary>
        /// nonReadable is ignored in this stub, unlike Unity, where true makes the texture
        /// non-readable.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) { return GetTexture(uri); }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) { return GetAssetBundle(uri, 0); }

        public static UnityWebRequest GetAssetBundle(string uri, uint crc) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null); }

        /// <summary>
        /// The version is ignored in this stub, so no bundle caching takes place, unlike Unity,
        /// which caches by version.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) { return GetAssetBundle(uri, crc); }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        WebFetch m_Fetch;
        WebFetch.Result m_Result;

        public UnityWebRequest() : this(null, kHttpVerbGET, null, null) { }

        public UnityWebRequest(string url) : this(url, kHttpVerbGET, null, null) { }

        public UnityWebRequest(string url, string method) : this(url, method, null, null) { }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }

        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }

        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData)); }

        /// <summary>A form post of the string (sent url-encoded, as Unity does).</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            var upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData ?? "")));
            upload.contentType = "application/x-www-form-urlencoded";
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var upload = new UploadHandlerRaw(formData.data);
            upload.contentType = "application/x-www-form-urlencoded";
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? ""));
            upload.contentType = contentType;
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public string url { get; set; }
        public Uri uri { get { return new Uri(url); } set { url = value.ToString(); } }
        public string method { get; set; }
        public int timeout { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// In this stub these three settings are stored but never reach the request that is sent,
        /// unlike Unity, where they shape the transfer.
        /// </summary>
        public bool useHttpContinue { get; set; } = true;
        public int redirectLimit { get; set; } = 32;
        public bool chunkedTransfer { get; set; }

        public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }

        public string GetRequestHeader(string name)
        {
            string v;
            return m_Headers.TryGetValue(name, out v) ? v : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Fetch != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent; its method can't be changed.");
            string contentType = uploadHandler != null ? uploadHandler.contentType : null;
            m_Fetch = WebFetch.Start(url, method, uploadHandler != null ? uploadHandler.data : null, contentType, m_Headers, timeout);
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            op.Poll();
            return op;
        }

        /// <summary>Obsolete name of SendWebRequest.</summary>
        public AsyncOperation Send() { return SendWebRequest(); }

        // Hands the response to the download handler the first time the request is seen finished.
        bool Finished()
        {
            if (m_Result != null)
                return true;
            if (m_Fetch == null || !m_Fetch.IsDone)
                return false;
            m_Result = m_Fetch.Get();
            if (downloadHandler != null && !m_Result.connectionError)
                downloadHandler.Receive(m_Result.data);
            return true;
        }

        public bool isDone { get { return Finished(); } }

        /// <summary>
        /// Progress in this stub jumps from 0 to 1 with no values in between, unlike Unity, which
        /// reports fractions while the transfer runs.
        /// </summary>
        public float downloadProgress { get { return Finished() ? 1f : (m_Fetch == null ? -1f : 0f); } }

        public float uploadProgress { get { return Finished() ? 1f : (m_Fetch == null ? -1f : 0f); } }

        public ulong downloadedBytes { get { return Finished() ? (ulong)m_Result.data.Length : 0UL; } }

        public long responseCode { get { return Finished() ? m_Result.status : -1; } }

        public string error { get { return Finished() ? m_Result.error : null; } }

        public Result result
        {
            get
            {
                if (!Finished())
                    return Result.InProgress;
                if (m_Result.connectionError)
                    return Result.ConnectionError;
                return m_Result.status >= 400 ? Result.ProtocolError : Result.Success;
            }
        }

        public bool isNetworkError { get { return result == Result.ConnectionError; } }

        public bool isHttpError { get { return result == Result.ProtocolError; } }

        public string GetResponseHeader(string name)
        {
            string v;
            return Finished() && m_Result.headers.TryGetValue(name, out v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return Finished() ? new Dictionary<string, string>(m_Result.headers) : null;
        }

        /// <summary>
        /// Abort does nothing in this stub, unlike Unity, which stops the request; a request that
        /// has started still runs to its end.
        /// </summary>
        public void Abort() { }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
                downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null)
                uploadHandler.Dispose();
        }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }

        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }
    }
}
