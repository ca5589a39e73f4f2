// Replacement for the resource server ("NDR"): serves a folder over HTTP on 127.0.0.1.
//   GET /resources/{resourceId}  the one file in <folder>/resources/{resourceId}/ (config text, map file,
//                                decoration or texture bundle), its file name in Content-Disposition
//   GET /json/{jsonGuid}         <folder>/json/{jsonGuid}.json
// Anything else, and an id with no file, answers 404.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace NdrServer
{
    /// <summary>
    /// Starts an HttpListener on loopback and, when no port was given, probes a fresh free port
    /// again if starting fails, with up to six tries in all. A background loop hands each request
    /// to its own task until the listener closes. Answer maps the path through Find and writes the
    /// file's bytes, or sets 404 or 500, and always closes the response. Dispose closes the
    /// listener, which ends the loop.
    /// </summary>
    public sealed class ResourceServer : IDisposable
    {
        readonly HttpListener m_Listener;

        public string Folder { get; private set; }

        public int Port { get; private set; }

        /// <summary>The address the client's settings name, e.g. http://127.0.0.1:8090.</summary>
        public string Url { get { return "http://127.0.0.1:" + Port; } }

        /// <summary>Starts serving folder; port 0 takes a free port.</summary>
        public ResourceServer(string folder, int port = 0)
        {
            Folder = Path.GetFullPath(folder);
            for (int attempt = 0; ; attempt++)
            {
                Port = port != 0 ? port : FreePort();
                m_Listener = new HttpListener();
                m_Listener.Prefixes.Add(Url + "/");
                try
                {
                    m_Listener.Start();
                    break;
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    // Another program took the port between the probe and the start.
                    m_Listener.Close();
                }
            }
            Task.Run(Serve);
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_Listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string file = Find(context.Request.Url.AbsolutePath);
                if (context.Request.HttpMethod != "GET" || file == null)
                {
                    response.StatusCode = 404;
                    return;
                }
                byte[] data = File.ReadAllBytes(file);
                response.ContentType = file.EndsWith(".json") ? "application/json; charset=utf-8" : "application/octet-stream";
                response.AddHeader("Content-Disposition", "attachment; filename*=UTF-8''" + Uri.EscapeDataString(Path.GetFileName(file)));
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
            }
            catch (IOException)
            {
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>The file a request path names, or null.</summary>
        string Find(string requestPath)
        {
            string[] parts = requestPath.Trim('/').Split('/');
            if (parts.Length != 2)
                return null;
            string id = Uri.UnescapeDataString(parts[1]);
            if (id.Length == 0 || id != Path.GetFileName(id) || id == "." || id == "..")
                return null;
            if (parts[0] == "json")
            {
                string path = Path.Combine(Folder, "json", id + ".json");
                return File.Exists(path) ? path : null;
            }
            if (parts[0] == "resources")
            {
                string dir = Path.Combine(Folder, "resources", id);
                string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
                return files.Length == 1 ? files[0] : null;
            }
            return null;
        }

        public void Dispose()
        {
            m_Listener.Close();
        }
    }
}
