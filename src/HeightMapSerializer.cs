/*
 * Writes and reads height-map files. SerializeMapFile packs a header and the collected terrain
 * data into one zip entry, then adds one entry per control-map texture; Serialize then writes a
 * config file that points at that archive and carries its dependency GUIDs. UnSerialize reverses
 * this: it checks a three-string header, maps the stored version number to a normal-data class,
 * and reads each control-map texture entry. The header writer in GetHeightMapData and the checks
 * in UnSerialize must stay in the same order.
 */
using UnityEngine;
using System.IO;
using System;
using LitJson;
using System.Collections.Generic;
using VoxelTerrainCore.Utils;

namespace VoxelTerrainCore
{
    public class HeightMapSerializer
    {
        private static readonly string m_strMapFileKeyword = "HeightMap";
        private static readonly string m_strHeightMapVersion = "1.0";
        private static readonly string m_strHeightMapPrecisionVersion = "2.0";
        private static readonly string m_strHeightMapGPUInstancing = "3.0";

        /// <summary>
        /// Every file written gets this value in its header, and CheckIsCanSerializer rejects any
        /// file whose number is greater.
        /// </summary>
        private static readonly string m_strCurMapFileVersion = m_strHeightMapGPUInstancing;

        /// <summary>
        /// Name of the zip entry that holds the header and normal data; UnSerialize looks up this
        /// exact key.
        /// </summary>
        private static readonly string m_strMapFileEntryName = "HeightMap";

        enum HeightMapMapFileVersionType
        {
            None,
            HeightMapVersion,
            PrecisionVersion,
            GPUInstancingVersion
        }

        /// <summary>
        /// Maps a version string to a format by ranges, not exact matches. Up to 1.0 is
        /// HeightMapVersion, above 1.0 up to 2.0 is PrecisionVersion, above 2.0 up to 3.0 is
        /// GPUInstancingVersion, and anything above 3.0 stays None. For example "1.5" parses to 1.5
        /// and gives PrecisionVersion. The string must parse as a number, because Convert.ToSingle
        /// throws otherwise.
        /// </summary>
        private HeightMapMapFileVersionType GetMapFileVersionType(string strFileVersion)
        {
            float fFileVersionNo = Convert.ToSingle(strFileVersion);
            float fHeightMapVersionNo = Convert.ToSingle(HeightMapSerializer.m_strHeightMapVersion);
            float fPrecisionVersion = Convert.ToSingle(HeightMapSerializer.m_strHeightMapPrecisionVersion);
            float fGPUInstancingVersion = Convert.ToSingle(HeightMapSerializer.m_strHeightMapGPUInstancing);
            HeightMapMapFileVersionType eType = HeightMapMapFileVersionType.None;
            if (fFileVersionNo <= fHeightMapVersionNo)
            {
                eType = HeightMapMapFileVersionType.HeightMapVersion;
            }
            else if (fFileVersionNo <= fPrecisionVersion)
            {
                eType = HeightMapMapFileVersionType.PrecisionVersion;
            }
            else if (fFileVersionNo <= fGPUInstancingVersion)
            {
                eType = HeightMapMapFileVersionType.GPUInstancingVersion;
            }

            return eType;
        }

        /// <summary>
        /// Collection runs inside GetHeightMapData, before the texture count is read from
        /// fileData.normalData, so the header entry must be built first. Texture entries follow it,
        /// and lstDependGuids is replaced, not appended to.
        /// </summary>
        public string SerializeMapFile(string fileName, ref List<string> lstDependGuids)
        {
            HeightMapFileData fileData = new HeightMapFileData();
            List<ZipUtils.ZipEntryData> lstZipEntryData = new List<ZipUtils.ZipEntryData>();
            lstZipEntryData.Add(GetHeightMapData(fileData));
            int nTextureCount = fileData.normalData.heightMapInfo.controlMapTextureCount;
            for (int i = 0; i < nTextureCount; ++i)
            {
                lstZipEntryData.Add(fileData.GetControlMapTextureData(i));
            }
            lstDependGuids = fileData.GetDependGuids();

            string strMapPath = fileName + ConfigSerializer.m_strMapFileExtension;
            SetMemoryStream(strMapPath, lstZipEntryData);
            return strMapPath;
        }
        /// <summary>
        /// The map archive is written first because the config file needs both its path, which
        /// includes the map extension, and the dependency GUIDs gathered while writing it.
        /// </summary>
        public void Serialize(string strMapFileName, string strConfigFileName, string strRootPath)
        {
            List<string> lstDependGuids = null;
            string strMapPath = SerializeMapFile(strMapFileName, ref lstDependGuids);
            SerializeConfigFile(strConfigFileName, strMapPath, strRootPath, lstDependGuids);
        }

        public ConfigFileData UnSerializeConfig(string strFilePath, string strRootPath)
        {
            return ConfigSerializer.UnSerializeConfig(JsonUtils.ReadFromFile(strFilePath), strRootPath);
        }

        /// <summary>
        /// Updates an existing config object: it stores the map file GUID and saves under the given
        /// name and root, without touching any map archive.
        /// </summary>
        public void SerializeConfigFile(string strConfigFile, ConfigFileData dataConfigFile, string strMapFileGuid, string strRootPath)
        {
            dataConfigFile.SetMapFileGuid(strMapFileGuid);
            dataConfigFile.Save(strConfigFile, strRootPath);
        }

        /// <summary>
        /// Builds a fresh config with the config extension appended to strConfigFileName, records
        /// the map path and dependency GUIDs, saves it and returns the full config path.
        /// </summary>
        private string SerializeConfigFile(string strConfigFileName, string strMapFile, string strRootPath, List<string> lstDependGuids)
        {
            string strConfigPath = strConfigFileName + ConfigSerializer.m_strConfigFileExtension;
            ConfigFileData configData = new ConfigFileData();
            configData.SetDependGuids(lstDependGuids);
            configData.Save(strConfigPath, strMapFile, strRootPath);
            return strConfigPath;
        }

        public HeightMapFileData UnSerialize(Stream stream, string Extension)
        {
            if (null == stream)
                return null;

            if (Extension == ConfigSerializer.m_strMapFileExtension)
            {
                HeightMapFileData fileData = new HeightMapFileData();
                // All entries are extracted by name. The main entry must be present, since the
                // Dictionary indexer below throws KeyNotFoundException for a missing key.
                Dictionary<string, byte[]> dictMs = ZipUtils.ExtractZipAllOutBytes(stream);
                ByteArrayReader byteArrayBuilder = new ByteArrayReader(dictMs[m_strMapFileEntryName]);
                // Header order mirrors GetHeightMapData: the literal "FileVersion", the version
                // number, then the keyword. Any mismatch logs and returns null.
                string strFileVersion = byteArrayBuilder.GetString();
                if (strFileVersion != "FileVersion")
                {
                    UnityEngine.Debug.LogError("Parse FileVersion Error!");
                    return null;
                }
                string strFileVersionNo = byteArrayBuilder.GetString();
                if (!CheckIsCanSerializer(strFileVersionNo))
                {
                    UnityEngine.Debug.LogError("当前地形版本高于编辑器版本");
                    return null;
                }
                if (byteArrayBuilder.GetString() != HeightMapSerializer.m_strMapFileKeyword)
                {
                    UnityEngine.Debug.LogError("FileKeyword Error!");
                    return null;
                }
                // CheckIsCanSerializer has already rejected numbers above 3.0, and every lower
                // number falls into one of the three ranges, so normalData is assigned before the
                // texture loop reads it.
                HeightMapMapFileVersionType eType = GetMapFileVersionType(strFileVersionNo);
                if (eType == HeightMapMapFileVersionType.HeightMapVersion ||
                    eType == HeightMapMapFileVersionType.PrecisionVersion
                    )
                {
                    fileData.normalData = new HeightMapNormalData();
                    fileData.normalData.AnalyzeNormalData(byteArrayBuilder);
                }
                else if (eType == HeightMapMapFileVersionType.GPUInstancingVersion)
                {
                    fileData.normalData = new HeightMapNormalDataGPUInstance();
                    fileData.normalData.AnalyzeNormalData(byteArrayBuilder);
                }
                {
                    int nTextureCount = fileData.normalData.heightMapInfo.controlMapTextureCount;
                    for (int i = 0; i < nTextureCount; ++i)
                    {
                        // Each texture's entry name is the index followed by
                        // HeightMapFileData.m_controlMapEnd; for example, index 0 gives "0" plus
                        // that suffix. The count comes from the just-parsed heightMapInfo, so
                        // every such entry must exist.
                        ByteArrayReader byteArrayStream = new ByteArrayReader(dictMs[i + HeightMapFileData.m_controlMapEnd]);
                        fileData.ReadControlMapTexture(i, byteArrayStream);
                    }
                }

                return fileData;
            }

            // Any extension other than the map file extension yields null without reading the
            // stream.
            return null;
        }
        /// <summary>
        /// Returns false only when the file's number is strictly greater than the current version;
        /// for example, "3.0" passes and "3.5" fails.
        /// </summary>
        private bool CheckIsCanSerializer(string versionNo)
        {
            float fVersionNo = Convert.ToSingle(versionNo);
            float fCurVersionNo = Convert.ToSingle(m_strCurMapFileVersion);
            if (fVersionNo > fCurVersionNo)
                return false;

            return true;
        }
        /// <summary>
        /// Writes the entries as a zip archive at filePath through ZipUtils.Zip.
        /// </summary>
        private void SetMemoryStream(string filePath, List<ZipUtils.ZipEntryData> lstZipEntryData)
        {
            ZipUtils.Zip(filePath, lstZipEntryData);
        }

        /// <summary>
        /// Builds the main entry: three header strings that UnSerialize checks in the same order,
        /// followed by whatever CollectFileData appends for fileData.
        /// </summary>
        private ZipUtils.ZipEntryData GetHeightMapData(HeightMapFileData fileData)
        {
            ByteArrayWriter byteArrayBuilder = new ByteArrayWriter();
            byteArrayBuilder.Append("FileVersion", true);
            byteArrayBuilder.Append(m_strCurMapFileVersion, true);
            byteArrayBuilder.Append(m_strMapFileKeyword, true);

            fileData.CollectFileData(byteArrayBuilder);
            ZipUtils.ZipEntryData data = new ZipUtils.ZipEntryData();
            data.entryName = m_strMapFileEntryName;
            data.ms = byteArrayBuilder.GetMemoryStream();
            return data;
        }
    }

}
