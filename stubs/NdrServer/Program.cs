// Runs the replacement resource server: NdrServer <folder> [port]. Ctrl+C stops it.
using System;
using System.IO;
using System.Threading;

namespace NdrServer
{
    /// <summary>
    /// Serves the folder argument, on the optional port or else a free one, until Ctrl+C sets the
    /// event, then disposes the server.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: NdrServer <folder> [port]");
                Console.Error.WriteLine("  <folder>/resources/<resourceId>/<file>  config text, map file, decoration or texture bundle");
                Console.Error.WriteLine("  <folder>/json/<jsonGuid>.json           JSON records");
                return 1;
            }
            int port = args.Length > 1 ? int.Parse(args[1]) : 0;
            using (var server = new ResourceServer(args[0], port))
            {
                Console.WriteLine("Serving " + server.Folder + " at " + server.Url);
                Console.WriteLine("Point Assets/StreamingAssets/Config/NDRConfig.json at it: {\"NDRServerUrl\":\"" + server.Url + "\"}");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            return 0;
        }
    }
}
