/*
 * Synchronous reads of the settings files under StreamingAssets.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace TerrainCommon
{
    public static class WWWUtils
    {
        /// <summary>
        /// The whole text of Application.streamingAssetsPath + relPath (relPath starts with '/').
        /// A null encoding reads UTF-8, skipping a byte order mark. A missing file throws.
        /// </summary>
        public static string LoadStreamingTextSync(string relPath, Encoding encoding = null)
        {
            return File.ReadAllText(Application.streamingAssetsPath + relPath, encoding ?? Encoding.UTF8);
        }
    }
}
