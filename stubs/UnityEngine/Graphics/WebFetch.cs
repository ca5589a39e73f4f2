// Stand-in for Unity's transport under WWW and UnityWebRequest: HTTP through System.Net.Http, file:// URLs and plain paths from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal sealed class WebFetch
    {
        internal sealed class Result
        {
            internal byte[] data = new byte[0];
            internal long status;
            internal string error;
            internal bool connectionError;
            internal Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        static readonly HttpClient s_Client = new HttpClient();

        readonly Task<Result> m_Task;

        WebFetch(Task<Result> task) { m_Task = task; }

        internal bool IsDone { get { return m_Task.IsCompleted; } }

        /// <summary>The result; waits for it if the request is still running.</summary>
        internal Result Get() { return m_Task.GetAwaiter().GetResult(); }

        internal static bool IsHttp(string url)
        {
            return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The local path of a file:// URL or a plain path.</summary>
        internal static string LocalPath(string url)
        {
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                Uri uri;
                if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile)
                    return uri.LocalPath;
                return "/" + url.Substring("file:".Length).TrimStart('/');
            }
            return url;
        }

        internal static WebFetch Start(string url, string method, byte[] body, string contentType, Dictionary<string, string> headers, int timeoutSeconds)
        {
            if (string.IsNullOrEmpty(url))
                return new WebFetch(Task.FromResult(new Result { error = "Cannot resolve destination host", connectionError = true }));
            if (IsHttp(url))
                return new WebFetch(SendHttp(url, method, body, contentType, headers, timeoutSeconds));
            return new WebFetch(Task.FromResult(ReadFile(LocalPath(url), method, body)));
        }

        static Result ReadFile(string path, string method, byte[] body)
        {
            var r = new Result();
            try
            {
                if (method == "PUT" || method == "POST")
                {
                    File.WriteAllBytes(path, body ?? new byte[0]);
                    return r;
                }
                r.data = File.ReadAllBytes(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                r.error = "Cannot connect to destination host";
                r.connectionError = true;
            }
            return r;
        }

        static async Task<Result> SendHttp(string url, string method, byte[] body, string contentType, Dictionary<string, string> headers, int timeoutSeconds)
        {
            var r = new Result();
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(method ?? "GET"), url))
                using (var cts = new System.Threading.CancellationTokenSource())
                {
                    // With 0 the HttpClient default timeout of 100 seconds still applies, unlike
                    // UnityWebRequest, where a timeout of 0 means no timeout.
                    if (timeoutSeconds > 0)
                        cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                        if (!string.IsNullOrEmpty(contentType))
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    if (headers != null)
                        foreach (var kv in headers)
                            if (!request.Headers.TryAddWithoutValidation(kv.Key, kv.Value) && request.Content != null)
                                request.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                    using (HttpResponseMessage response = await s_Client.SendAsync(request, cts.Token).ConfigureAwait(false))
                    {
                        r.status = (long)response.StatusCode;
                        r.data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        foreach (var h in response.Headers)
                            r.headers[h.Key] = string.Join(", ", h.Value);
                        foreach (var h in response.Content.Headers)
                            r.headers[h.Key] = string.Join(", ", h.Value);
                        if (r.status >= 400)
                            r.error = "HTTP/1.1 " + r.status + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (TaskCanceledException)
            {
                r.error = "Request timeout";
                r.connectionError = true;
            }
            catch (HttpRequestException e)
            {
                r.error = "Cannot connect to destination host (" + e.Message + ")";
                r.connectionError = true;
            }
            return r;
        }
    }
}
