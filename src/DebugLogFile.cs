/*
 * Keeps at most one FileStream open: Create opens it, Write adds newline-ended lines, and
 * SaveToFile or Dispose flushes and releases it, after which Write does nothing until Create is
 * called again.
 */
using System;
using System.Text;
using System.IO;

namespace VoxelTerrainCore
{
    class DebugLogFile : IDisposable
    {
        private bool disposed = false;

        FileStream fs;

        string path;

        public DebugLogFile(string filePath)
        {
            path = filePath;
        }

        public void Create()
        {
            // Flushes and closes any earlier stream before a repeat Create replaces it.
            if (fs != null)                
            {
                fs.Flush();
                fs.Close();
            }
            fs = new FileStream(path, FileMode.Create);
            // Clears the flag so a later Dispose releases this new stream.
            disposed = false;
        }

        public void Write(string content)
        {
            // Write is a no-op before Create or after disposal.
            if (fs == null)
                return;
            content = content + "\n";
            byte[] bytes = Encoding.Default.GetBytes(content);
            fs.Write(bytes, 0, bytes.Length);
        }

        public void SaveToFile()
        {
            if (fs == null)
                return;
            fs.Flush();
            this.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The stream is only touched on the explicit path; the finalizer leaves fs alone.
                if (disposing)
                {
                    if (fs != null)
                    {
                        fs.Dispose();
                        fs = null;
                    }
                }
            }
            disposed = true;
        }

        ~DebugLogFile()
        {
            Dispose(false);
        }
    }
}
