// Stand-in for UnityEngine.Application, RuntimePlatform and SystemInfo: a Linux player with the project's Assets folder.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public static class Application
    {
        static string s_DataPath;

        /// <summary>The project's Assets folder: env UNITY_DATA_PATH, else the nearest ancestor of the current
        /// directory, else of the program's directory, that holds an Assets folder.</summary>
        public static string dataPath
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                if (!string.IsNullOrEmpty(env))
                    return Normalize(Path.GetFullPath(env));
                if (s_DataPath == null)
                    s_DataPath = FindDataPath();
                return s_DataPath;
            }
        }

        static string FindDataPath()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    string candidate = Path.Combine(d.FullName, "Assets");
                    if (Directory.Exists(candidate))
                        return Normalize(candidate);
                }
            }
            return Normalize(Path.Combine(Directory.GetCurrentDirectory(), "Assets"));
        }

        static string Normalize(string path)
        {
            return path.Replace('\\', '/').TrimEnd('/');
        }

        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }

        public static string companyName { get; set; } = "DefaultCompany";

        public static string productName { get; set; } = "VoxelTerrainCore";

        /// <summary>As a Linux player: ~/.config/unity3d/company/product.</summary>
        public static string persistentDataPath
        {
            get
            {
                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                if (string.IsNullOrEmpty(home))
                    home = Path.GetTempPath();
                return Normalize(Path.Combine(home, ".config", "unity3d", companyName, productName));
            }
        }

        /// <summary>As a Linux player: /tmp/company/product.</summary>
        public static string temporaryCachePath
        {
            get { return Normalize(Path.Combine(Path.GetTempPath(), companyName, productName)); }
        }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static bool isEditor { get { return false; } }

        public static bool isPlaying { get { return true; } }

        public static bool isMobilePlatform { get { return false; } }

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; } = true;
    }

    public static class SystemInfo
    {
        /// <summary>False: nothing is dispatched on a GPU, so the code takes its CPU paths.</summary>
        public static bool supportsComputeShaders { get { return false; } }

        /// <summary>True: instanced draws are accepted (and, like every draw in the stand-in, not drawn).</summary>
        public static bool supportsInstancing { get { return true; } }

        /// <summary>True: a render texture of any format is kept as data.</summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }
}
