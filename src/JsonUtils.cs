/*
 * Reads and writes JSON files through LitJson: the whole file is parsed into, or written from, one
 * JsonData tree.
 */
using System.IO;
using LitJson;

namespace VoxelTerrainCore
{
    public static class JsonUtils
    {
        public static JsonData ReadFromFile(string filePath)
        {
            return JsonMapper.ToObject(File.ReadAllText(filePath));
        }

        /// <summary>
        /// Creates the file's folder if it is missing and replaces any existing file.
        /// </summary>
        public static void WriteToFile(JsonData json, string filePath)
        {
            string folder = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(filePath, json.ToJson());
        }
    }
}
