/*
 * Builds ConfigFileData from JSON text, a JSON file or a binary stream, and returns null when the
 * input cannot be used. Both JSON paths end in ConfigFileData.Load with a root path. The stream
 * path checks a three-string header and a version before handing the rest of the reader to
 * ConfigFileData.ParseConfigFileData.
 */
using System;
using System.IO;
using LitJson;
using UnityEngine;
using VoxelTerrainCore.Utils;

namespace VoxelTerrainCore
{
    public class ConfigSerializer
    {
        private static readonly string m_strCurConfigFileVersion = "1.0";
        private static readonly string m_strConfigFileKeyword = "VoxelMapConfig";
        internal static ConfigFileData UnSerializeConfig(JsonData json, string strRootPath)
        {
            ConfigFileData ret = new ConfigFileData();
            if (ret.Load(json, strRootPath))
            {
                return ret;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The stream must start with the literal marker string, then the version string, then the
        /// keyword, read in that order; any mismatch is logged and gives null.
        /// </summary>
        private ConfigFileData UnSerializeConfig(MemoryStream ms)
        {
            ms.Position = 0;
            ByteArrayReader builder = new ByteArrayReader(ms.ToArray());

            if (builder.GetString() != "ConfigFileVersion")
            {
                Debug.LogError("Parse ConfigFileVersion Error!");
                return null;
            }
            string strConfigFileVersion = builder.GetString();

            if (builder.GetString() != m_strConfigFileKeyword)
            {
                Debug.LogError("ConfigFileKeyword Error!");
                return null;
            }

            // Versions are compared as floats within 0.01, so "1.0" and "1.005" match while "1.1"
            // does not; a version that is not a number makes Convert.ToSingle throw, and this
            // method does not catch it.
            float fConfigfile = Convert.ToSingle(strConfigFileVersion);
            float fCur = Convert.ToSingle(m_strCurConfigFileVersion);
            if (Mathf.Abs(fConfigfile - fCur) > 0.01f)
            {
                Debug.LogError("ConfigFileVersion Error!");
                return null;
            }

            return ConfigFileData.ParseConfigFileData(builder);
        }

        /// <summary>
        /// Parse and load errors are logged and turned into null; JSON given as text is loaded with
        /// an empty root path.
        /// </summary>
        public ConfigFileData UnSerializeConfig(string jsonString)
        {
            try
            {
                JsonData json = JsonMapper.ToObject(jsonString);
                return UnSerializeConfig(json, "");
            }
            catch (Exception e)
            {
                Debug.LogError("Parse config json Error! " + e);
                return null;
            }
        }

        /// <summary>
        /// Unlike the text overload, this one has no try/catch, so exceptions raised while reading
        /// or loading reach the caller.
        /// </summary>
        public ConfigFileData UnSerializeConfig(string strFilePath, string strRootPath)
        {
            JsonData json = JsonUtils.ReadFromFile(strFilePath);
            return UnSerializeConfig(json, strRootPath);
        }

        public static readonly string m_strConfigFileExtension = ".assetbundle.config";

        public static readonly string m_strConfigFileEntryName = "VoxelMapConfig";

        //.assetbundle.config 配置文件  、   .NewVoxelTerra 体素文件
        public static readonly string m_strMapFileExtension = ".NewVoxelTerra";
    }
}
