/*
 * Saves and loads voxel map files. Saving builds five zip entries from one VoxelMapFileData
 * (normal data, edit-mode data and three play-mode mesh sets), each starting with its own header
 * strings. It can also write a config file that points at the archive and carries its dependency
 * GUIDs. Loading accepts either the legacy ".VoxelTerra" format, converted through
 * VoxelMapFileDataConveter, or the zip format, where the version string in the main entry picks
 * both the normal-data class and the reading routine. Each new format needs a constant here, a
 * match in GetMapFileVersionType and a case in the UnSerialize switch.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using VoxelTerrainCore.Utils;

namespace VoxelTerrainCore
{
	public class VoxelMapSerializer
	{
        private enum MapFileVersionType
        {
            None, //未知版本，对应的是最初实现的版本，在此开发世界管理器之前使用的版本
            OldMapFileVersion,   //底数据结构改变之前的数据结构，能成功解析
            NewMapFileVersion,   //当前的数据结构   
            WorldMapFileVersion,  //世界编辑器的数据结构
            EditPlayModeMapFileVersion,  //多模式的编辑数据结构
            MapDataWithDefaultIsoValueFileVersion, //增加了默认的IsoValue字段
            MapDataAreaWaterEffectFileVersion, //增加了水面数量，修改了材质信息
            GPUInstanceVersion  
        }
        #region Private Field
        /// <summary>
        /// Written as the third header string of the main entry and checked on load; any other
        /// keyword rejects the file.
        /// </summary>
        private static readonly string m_strMapFileKeyword = "VoxelMap";
        /// <summary>
        /// Compared as floats. Numbers such as 1.0 or 3.0 have no constant of their own but still
        /// resolve through the range test in GetMapFileVersionType.
        /// </summary>
        private static readonly string m_strOldMapFileVersion = "2.0";
        private static readonly string m_strNewMapFileVersion = "4.0";
        private static readonly string m_strWorldMapFileVersion = "5.0";
        private static readonly string m_strEditPlayModeMapFileVersion = "6.0";
        private static readonly string m_strMapDataWithDefaultIsoValueVersion = "7.0";
        private static readonly string m_strMapDataAreaWaterEffectVersion = "8.0";
        private static readonly string m_strVoxelGPUInstacing = "9.0";

        /// <summary>
        /// Every saved file is stamped with this, so saving always produces the GPU instancing
        /// format, while loading still accepts the older numbers listed above.
        /// </summary>
        private static readonly string m_strCurMapFileVersion = m_strVoxelGPUInstacing;

		/// <summary>
		/// Zip entry names. The four public ones are also used by
		/// VoxelMapEditModeDataWithDefaultIsoValue to look up entries.
		/// </summary>
		private static readonly string m_strMapFileEntryName = "VoxelMap";
        public static readonly string m_strMapFileEditModeEntryName = "VoxelMapEditMode";
        public static readonly string m_strMapFileInitMeshEntryName = "VoxelMapInitMesh";
        public static readonly string m_strMapFileLowMeshEntryName = "VoxelMapLowMesh";
        public static readonly string m_strMapFileHighMeshEntryName = "VoxelMapHighMesh";


        /// <summary>
        /// Used only by the binary config reader UnSerializeConfig(MemoryStream), which requires
        /// the stored version to be within 0.01 of this value.
        /// </summary>
        private static readonly string m_strConfigFileKeyword = "VoxelMapConfig";
        private static readonly string m_strCurConfigFileVersion = "1.0";

        /// <summary>
        /// First string of the edit-mode entry; both GetVoxelMapEditModeData and
        /// ValidateAndReadEditModeData depend on it.
        /// </summary>
        public static readonly string EDIT_VERSION ="EditVersion";
        #endregion
        #region Public Field
        #endregion
        #region Constructor
        public VoxelMapSerializer()
		{
            
		}
        #endregion
        #region Public Method
        /// <summary>
        /// 将底数据与配置文件一起保存：生成一个文件夹，并将文件添加进文件夹，配置文件名与底数据文件名一样
        /// </summary>
        /// <param name="strMapFileName">底数据文件名</param>
        public void Serialize(string strMapFileName, string strConfigFileName, string strRootPath)
        {
            // The map archive is written first because the config file needs its path and the
            // dependency GUIDs gathered while writing it.
            List<string> lstDependGuids = null;
            string strMapFile = SerializeMapFile(strMapFileName, ref lstDependGuids);
            SerializeConfigFile(strConfigFileName, strMapFile, strRootPath, lstDependGuids);
        }

        /// <summary>
        /// 配置文件已更新，不易使用UnSerializeConfig后保存文件，使用本接口保存
        /// </summary>
        public string SerializeConfigFile(string strConfigFileName, string strMapFile, string strRootPath, List<string> lstDependGuids)
        {
            // The config extension is appended here, so callers pass the name without it;
            // strMapFile is handed to Save as given.
            string strConfigFile = strConfigFileName + ConfigSerializer.m_strConfigFileExtension;
            ConfigFileData configFileData = new ConfigFileData();
            configFileData.SetDependGuids(lstDependGuids);
            configFileData.Save(strConfigFile, strMapFile, strRootPath);
            return strConfigFile;
        }
        /// <summary>
        /// 无需确切的文件名，目前不支持带路径的，在Save中将目录全部替换为文件夹名
        /// </summary>
        public void SerializeConfigFile(string strConfigFile,ConfigFileData dataConfigFile,string strMapFileGuid,string strRootPath)
        {
            // Only the map GUID is changed here; every other config field keeps what
            // dataConfigFile already holds.
            dataConfigFile.SetMapFileGuid(strMapFileGuid);
            dataConfigFile.Save(strConfigFile, strRootPath);
        }
        /// <summary>
        /// 单独生成VoxelMap文件
        /// </summary>
        public string SerializeMapFile(string fileName, ref List<string> lstDependGuids)
        {
            // All five entries are built from this one object, so state gathered by earlier
            // collectors stays on it for later ones. GetDependGuids runs only after every
            // collector has filled it.
            VoxelMapFileData voxelMapFile = new VoxelMapFileData();
            List<ZipUtils.ZipEntryData> lstZipEntryData = new List<ZipUtils.ZipEntryData>();

            ZipUtils.ZipEntryData voxMapNormalData = GetVoxelMapNormalData(voxelMapFile);
            lstZipEntryData.Add(voxMapNormalData);

            // Entry order in the archive is normal, edit, init mesh, high mesh, low mesh. Readers
            // look entries up by name, so this order only shapes the archive layout.
            ZipUtils.ZipEntryData voxMapEditModeData = GetVoxelMapEditModeData(voxelMapFile);
            lstZipEntryData.Add(voxMapEditModeData);

            ZipUtils.ZipEntryData voxMapInitMeshData = GetVoxelMapPlayModeInitMeshData(voxelMapFile);
            lstZipEntryData.Add(voxMapInitMeshData);

            ZipUtils.ZipEntryData voxMapHighMesh = GetVoxelMapPlayModeHighMeshData(voxelMapFile);
            lstZipEntryData.Add(voxMapHighMesh);

            ZipUtils.ZipEntryData voxMapLowMesh = GetVoxelMapPlayModeLowMeshData(voxelMapFile);
            lstZipEntryData.Add(voxMapLowMesh);

            // The returned name includes the map extension and is what Serialize passes on to the
            // config file.
            string fileNameWithExtension = fileName + ConfigSerializer.m_strMapFileExtension;
            SetMemoryStream(fileNameWithExtension, lstZipEntryData);

            lstDependGuids = voxelMapFile.GetDependGuids();

            return fileNameWithExtension;
        }

        /// <summary>
        /// Each play-mode entry starts with the literal "PlayVersion" and the play-mode version
        /// from fileData, followed by the mesh data its collector appends. The high and low
        /// builders below differ only in the collector and the entry name.
        /// </summary>
        private ZipUtils.ZipEntryData GetVoxelMapPlayModeInitMeshData(VoxelMapFileData fileData)
        {
            ByteArrayWriter byteArrayWriter= new ByteArrayWriter();
            byteArrayWriter.Append("PlayVersion");
            byteArrayWriter.Append(fileData.GetPlayModeVersion());
            fileData.CollectInitMeshData(byteArrayWriter);
            ZipUtils.ZipEntryData entryData = new ZipUtils.ZipEntryData();
            entryData.entryName = m_strMapFileInitMeshEntryName;
            entryData.ms = byteArrayWriter.GetMemoryStream();
            return entryData;
        }

        private ZipUtils.ZipEntryData GetVoxelMapPlayModeHighMeshData(VoxelMapFileData fileData)
        {
            ByteArrayWriter byteArrayWriter = new ByteArrayWriter();
            byteArrayWriter.Append("PlayVersion");
            byteArrayWriter.Append(fileData.GetPlayModeVersion());
            fileData.CollectHighMeshData(byteArrayWriter);
            ZipUtils.ZipEntryData entryData = new ZipUtils.ZipEntryData();
            entryData.entryName = m_strMapFileHighMeshEntryName;
            entryData.ms =  byteArrayWriter.GetMemoryStream();
            return entryData;
        }

        private ZipUtils.ZipEntryData GetVoxelMapPlayModeLowMeshData(VoxelMapFileData fileData)
        {
            ByteArrayWriter byteArrayWriter = new ByteArrayWriter();
            byteArrayWriter.Append("PlayVersion");
            byteArrayWriter.Append(fileData.GetPlayModeVersion());
            fileData.CollectLowMeshData(byteArrayWriter);
            ZipUtils.ZipEntryData entryData = new ZipUtils.ZipEntryData();
            entryData.entryName = m_strMapFileLowMeshEntryName;
            entryData.ms = byteArrayWriter.GetMemoryStream();
            return entryData;
        }

        /// <summary>
        /// The header is EDIT_VERSION followed by the edit-mode version, and
        /// ValidateAndReadEditModeData consumes these two strings plus an Int32 before the chunk
        /// data. The false argument goes to CollectEditModeData as is, whereas
        /// SerializeBeforePadding passes true.
        /// </summary>
        private ZipUtils.ZipEntryData GetVoxelMapEditModeData(VoxelMapFileData fileData)
        {
            ByteArrayWriter byteArrayWriter = new ByteArrayWriter();
            byteArrayWriter.Append(EDIT_VERSION);
            byteArrayWriter.Append(fileData.GetEditModeVersion());
            fileData.CollectEditModeData(byteArrayWriter, false);
            ZipUtils.ZipEntryData entryData = new ZipUtils.ZipEntryData();
            entryData.entryName = m_strMapFileEditModeEntryName;
            entryData.ms = byteArrayWriter.GetMemoryStream();
            return entryData;
        }

        /// <summary>
        /// Writes the three-string header that UnSerialize checks in order ("FileVersion", the
        /// current version, then the keyword), followed by fileData's collected data.
        /// </summary>
        private ZipUtils.ZipEntryData GetVoxelMapNormalData(VoxelMapFileData fileData)
        {
            ByteArrayWriter byteArrayWriter = new ByteArrayWriter();

            byteArrayWriter.Append("FileVersion");
            byteArrayWriter.Append(m_strCurMapFileVersion);
            byteArrayWriter.Append(m_strMapFileKeyword);
            fileData.CollectFileData(byteArrayWriter);
            
            ZipUtils.ZipEntryData entryData = new ZipUtils.ZipEntryData();
            entryData.entryName = m_strMapFileEntryName;
            entryData.ms = byteArrayWriter.GetMemoryStream();

            return entryData;
        }

        /// <summary>
        /// The exact test for 2.0 runs first. The second test is a range, so any other number up to
        /// 4.0 counts as NewMapFileVersion. Every remaining version needs a match within
        /// Mathf.Epsilon, which in practice means equality. So "2.0" gives OldMapFileVersion, "1.0"
        /// or "3.0" give NewMapFileVersion, "6.0" gives EditPlayModeMapFileVersion, and "4.5" or
        /// "10.0" stay None.
        /// </summary>
        private MapFileVersionType GetMapFileVersionType(string strFileVersion)
        {
            float fOldVersion = System.Convert.ToSingle(m_strOldMapFileVersion);
            float fNewVersion = System.Convert.ToSingle(m_strNewMapFileVersion);
            float fWorldVersion = System.Convert.ToSingle(m_strWorldMapFileVersion);
            float fEditPlayModeVersion = System.Convert.ToSingle(m_strEditPlayModeMapFileVersion);
            float fDefaultIsoValueVersion = System.Convert.ToSingle(m_strMapDataWithDefaultIsoValueVersion);
            float fMapDataAreaWaterEffectVersion = System.Convert.ToSingle(m_strMapDataAreaWaterEffectVersion);
            float fVoxelGPUInstacing = System.Convert.ToSingle(m_strVoxelGPUInstacing);
            float fFileVersion = System.Convert.ToSingle(strFileVersion);
            MapFileVersionType nVersionType = MapFileVersionType.None;
            if ((Mathf.Abs(fOldVersion - fFileVersion) <= Mathf.Epsilon))
            {
                nVersionType = MapFileVersionType.OldMapFileVersion;
            }
            else if (fFileVersion <= fNewVersion)
            {
                nVersionType = MapFileVersionType.NewMapFileVersion;
            }
            else if (Mathf.Abs(fWorldVersion - fFileVersion) <= Mathf.Epsilon)
            {
                nVersionType = MapFileVersionType.WorldMapFileVersion;
            }
            else if (Mathf.Abs(fEditPlayModeVersion - fFileVersion) <= Mathf.Epsilon)
            {
                nVersionType = MapFileVersionType.EditPlayModeMapFileVersion;
            }
            else if (Mathf.Abs(fDefaultIsoValueVersion - fFileVersion) <= Mathf.Epsilon)
            {
                nVersionType = MapFileVersionType.MapDataWithDefaultIsoValueFileVersion;
            }
            else if (Mathf.Abs(fMapDataAreaWaterEffectVersion - fFileVersion) <= Mathf.Epsilon)
            {
                nVersionType = MapFileVersionType.MapDataAreaWaterEffectFileVersion;
            }
            else if (Mathf.Abs(fVoxelGPUInstacing - fFileVersion) <= Mathf.Epsilon)
            {
                nVersionType = MapFileVersionType.GPUInstanceVersion;
            }
            return nVersionType;
        }

        /// <summary>
        /// type defaults to PlayMode and decides which zip entries are requested and which optional
        /// parts are parsed. Returns null for a null stream, an unknown extension or any header
        /// failure, and logs the cause for zip-format failures.
        /// </summary>
        public VoxelMapFileData UnSerialize(System.IO.Stream stream, string Extension, SerializType type = SerializType.PlayMode)
        {
            if (stream == null)
                return null;

            // Legacy single-file format: parsed by MapSerializer, and a failed parse returns null
            // before any conversion.
            if (Extension == ".VoxelTerra")
            {
                MapSerializer mapSet = new MapSerializer();
                SerialiableMap seriMap = mapSet.Parse(stream);
                if (seriMap == null)
                    return null;

                return OldFileData2NewFileData(seriMap);
            }
            else if (Extension == ConfigSerializer.m_strMapFileExtension)
            {
                MapFileVersionType eFileVersionType = MapFileVersionType.None;
                VoxelMapFileData voxelMapFile = new VoxelMapFileData();
                HashSet<string> lstEntryName;
                // PlayMode requests the main entry and all three mesh entries but not the
                // edit-mode entry. Any other type, including All, requests the main, edit-mode and
                // init-mesh entries.
                if (type == SerializType.PlayMode)
                {
                    lstEntryName = new HashSet<string>(){m_strMapFileEntryName ,m_strMapFileInitMeshEntryName, m_strMapFileHighMeshEntryName, m_strMapFileLowMeshEntryName};
                }
                else
                {
                    lstEntryName = new HashSet<string>() { m_strMapFileEntryName, m_strMapFileEditModeEntryName ,m_strMapFileInitMeshEntryName };
                }
                Dictionary<string, byte[]> dictMs = ZipUtils.ExtractZipOutBytes(stream, lstEntryName);
                if (dictMs == null || dictMs.Count == 0)
                {
                    Debug.LogError("UnSerialize Stream GetMemoryStream Error!");
                    return null;
                }
                // The main entry is required, because it holds the header checked below.
                if (!dictMs.ContainsKey(m_strMapFileEntryName))
                {
                    Debug.LogError("UnSerialize Stream MapFileEntry Error!");
                    return null;
                }
                ByteArrayReader byteArrayReader = new ByteArrayReader(dictMs[m_strMapFileEntryName]);
                if (byteArrayReader.GetString() != "FileVersion")
                {
                    Debug.LogError("Parse FileVersion Error!");
                    return null;
                }
                string strFileVersion = byteArrayReader.GetString();
                // The version is mapped before the keyword check, but a None result is acted on
                // only after the keyword passes, so a bad keyword is reported first.
                eFileVersionType = GetMapFileVersionType(strFileVersion);

                if (byteArrayReader.GetString() != m_strMapFileKeyword)
                {
                    Debug.LogError("FileKeyword Error!");
                    return null;
                }
                // None covers any number that is neither up to 4.0 nor one of 5.0 to 9.0, for
                // example 4.5 as well as 10.0.
                if (eFileVersionType == MapFileVersionType.None)
                {
                    Debug.LogError("当前地形版本高于编辑器版本");
                    return null;
                }
                // Versions up to 7.0 use VoxelMapNormalDataOld, 8.0 uses VoxelMapNormalDataNew and
                // 9.0 uses VoxelMapNormalDataGPUInstancing. The object is created before its
                // reading routine runs. From 7.0 on, reading is shared in
                // VoxelMapEditModeDataWithDefaultIsoValue.Unserialize.
                switch (eFileVersionType)
                {
                    case MapFileVersionType.OldMapFileVersion:
                    {
                        voxelMapFile.normalData = new VoxelMapNormalDataOld();
                        UnSerializeOldMapFileVersion(ref voxelMapFile, byteArrayReader,  dictMs, type);
                        break;
                    }   
                    case MapFileVersionType.NewMapFileVersion:
                    {
                        voxelMapFile.normalData = new VoxelMapNormalDataOld();
                        UnSerializeNewMapFileVersion(ref voxelMapFile, byteArrayReader,  dictMs, type);
                        break;
                    }  
                    case MapFileVersionType.WorldMapFileVersion:
                    {
                        voxelMapFile.normalData = new VoxelMapNormalDataOld();
                        UnSerializeWorldMapFileVersion(ref voxelMapFile, byteArrayReader,  dictMs, type);
                        break;
                    }  
                    case MapFileVersionType.EditPlayModeMapFileVersion:
                    {
                        voxelMapFile.normalData = new VoxelMapNormalDataOld();
                        UnSerializeEditPlayMapFileVersion(ref voxelMapFile, byteArrayReader,  dictMs, type);
                        break;
                    }
                    case MapFileVersionType.MapDataWithDefaultIsoValueFileVersion:
                    {
                        voxelMapFile.normalData = new VoxelMapNormalDataOld();
                        VoxelMapEditModeDataWithDefaultIsoValue.Unserialize(voxelMapFile, byteArrayReader, dictMs, type);
                        break;
                    }
                    case MapFileVersionType.MapDataAreaWaterEffectFileVersion:
                    {
                        voxelMapFile.normalData = new VoxelMapNormalDataNew();
                        VoxelMapEditModeDataWithDefaultIsoValue.Unserialize(voxelMapFile, byteArrayReader, dictMs, type);
                        break;
                    }
                    case MapFileVersionType.GPUInstanceVersion:
                    {
                        voxelMapFile.normalData = new VoxelMapNormalDataGPUInstancing();
                        VoxelMapEditModeDataWithDefaultIsoValue.Unserialize(voxelMapFile, byteArrayReader, dictMs, type);
                        break;
                    }
                    // Not reached, since a None version has already returned null above.
                    default:
                        break;

                }
               
                return voxelMapFile;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// VoxelMapFileDataOld parses the main entry and its result is copied into fileData.
        /// Setting the texture ID type to JsonGuid is the only difference from
        /// UnSerializeNewMapFileVersion, which sets TextureID.
        /// </summary>
        private void UnSerializeOldMapFileVersion(ref VoxelMapFileData fileData, ByteArrayReader builder, Dictionary<string, byte[]> dictMs, SerializType type)
        {
            //老版本的地形文件只存储了Edit和Play的一套数据，为了兼容设计，置Edit的数据为空
            VoxelMapFileDataOld mapFileDataOld = VoxelMapFileDataOld.ParseVoxelFileData(builder);
            fileData.CopyFromOldMapFileData(mapFileDataOld);
            
            fileData.normalData.materialInfo.nTextureIDType = MaterialInfo.TextureIDType.JsonGuid;
        }
        private void UnSerializeNewMapFileVersion(ref VoxelMapFileData fileData, ByteArrayReader builder, Dictionary<string, byte[]> dictMs, SerializType type)
        {
            VoxelMapFileDataOld mapFileDataOld = VoxelMapFileDataOld.ParseVoxelFileData(builder);
            fileData.CopyFromOldMapFileData(mapFileDataOld);
            fileData.normalData.materialInfo.nTextureIDType = MaterialInfo.TextureIDType.TextureID;
        }
        /// <summary>
        /// Format 5.0 reads normal data through ParseVoxelFileNormalData, with null checks before
        /// setting TextureID. Meshes are optional and read only when present and non-null. The
        /// edit-mode entry is read with the indexer, so it must exist when type is EditMode or the
        /// enum's zero value.
        /// </summary>
        private void UnSerializeWorldMapFileVersion(ref VoxelMapFileData fileData, ByteArrayReader builder, Dictionary<string , byte[]> dictMs, SerializType type)
        {
            fileData.ParseVoxelFileNormalData(builder);
            if (fileData.normalData != null && fileData.normalData.materialInfo != null)
            {
                fileData.normalData.materialInfo.nTextureIDType = MaterialInfo.TextureIDType.TextureID;
            }
            if (dictMs.ContainsKey(m_strMapFileInitMeshEntryName))
            {
                byte[] arrInitMesh = dictMs[m_strMapFileInitMeshEntryName];
                if (arrInitMesh != null)
                {
                    ByteArrayReader mesh = new ByteArrayReader(arrInitMesh);
                    fileData.ParseAndGetInitMeshData(mesh);
                }
            }
            // default(SerializType) is the enum's zero value, and it takes both this branch and
            // the play-mode branch below.
            if (type == default(SerializType) || type == SerializType.EditMode)
            {
                ByteArrayReader edit = new ByteArrayReader(dictMs[m_strMapFileEditModeEntryName]);
                fileData.ParseVoxelFileEditModeData(edit);
            }
            if (type == default(SerializType) || type == SerializType.PlayMode)
            {
                if (dictMs.ContainsKey(m_strMapFileHighMeshEntryName))
                {
                    byte[] arrHighMesh = dictMs[m_strMapFileHighMeshEntryName];
                    if (arrHighMesh != null)
                    {
                        ByteArrayReader mesh = new ByteArrayReader(arrHighMesh);
                        fileData.ParseAndGetHighMeshData(mesh);
                    }
                }
                if (dictMs.ContainsKey(m_strMapFileLowMeshEntryName))
                {
                    byte[] arrLowMesh = dictMs[m_strMapFileLowMeshEntryName];
                    if (arrLowMesh != null)
                    {
                        ByteArrayReader mesh = new ByteArrayReader(arrLowMesh);
                        fileData.ParseAndGetLowMeshData(mesh);
                    }
                }
            }
        }
        /// <summary>
        /// Format 6.0 follows the same pattern as 5.0, but reads normal data through
        /// AnalyzeNormalData and edit data through AnalyzeVoxelFileEditModeData, and reads the low
        /// mesh before the high one.
        /// </summary>
        private void UnSerializeEditPlayMapFileVersion(ref VoxelMapFileData fileData, ByteArrayReader builder, Dictionary<string, byte[]> dictMs, SerializType type)
        {
            fileData.normalData.AnalyzeNormalData(builder);
            fileData.normalData.materialInfo.nTextureIDType = MaterialInfo.TextureIDType.TextureID;
                
            if (dictMs.ContainsKey(m_strMapFileInitMeshEntryName))
            {
                byte[] arrInitMesh = dictMs[m_strMapFileInitMeshEntryName];
                if (arrInitMesh != null)
                {
                    ByteArrayReader mesh = new ByteArrayReader(arrInitMesh);
                    fileData.ParseAndGetInitMeshData(mesh);
                }
            }
            if (type == default(SerializType) || type == SerializType.PlayMode)
            {
                if (dictMs.ContainsKey(m_strMapFileLowMeshEntryName))
                {
                    byte[] arrLowMesh = dictMs[m_strMapFileLowMeshEntryName];
                    if (arrLowMesh != null)
                    {
                        ByteArrayReader mesh = new ByteArrayReader(arrLowMesh);
                        fileData.ParseAndGetLowMeshData(mesh);
                    }
                }
                if (dictMs.ContainsKey(m_strMapFileHighMeshEntryName))
                {
                    byte[] arrHighMesh = dictMs[m_strMapFileHighMeshEntryName];
                    if (arrHighMesh != null)
                    {
                        ByteArrayReader mesh = new ByteArrayReader(arrHighMesh);
                        fileData.ParseAndGetHighMeshData(mesh);
                    }
                }
            }
            if (type == default(SerializType) || SerializType.EditMode == type)
            {
                ByteArrayReader editBuilder = new ByteArrayReader(dictMs[m_strMapFileEditModeEntryName]);
                fileData.AnalyzeVoxelFileEditModeData(editBuilder);
            }
        }
        /// <summary>
        /// Runs the same collectors as a save into one writer: the header, the file data, then edit
        /// data with true. It returns only the populated VoxelMapFileData; nothing is zipped or
        /// written to disk.
        /// </summary>
        internal VoxelMapFileData SerializeBeforePadding()
        {
            ByteArrayWriter byteArrayWriter = new ByteArrayWriter();
            byteArrayWriter.Append("FileVersion");
            byteArrayWriter.Append(m_strCurMapFileVersion);
            byteArrayWriter.Append(m_strMapFileKeyword);
            VoxelMapFileData fileData = new VoxelMapFileData();
            fileData.CollectFileData(byteArrayWriter);
            fileData.CollectEditModeData(byteArrayWriter, true);
            return fileData;
        }

        #endregion
        #region PrivateMethod
        //configFile的UnSerialize，返回json结构
        private ConfigFileData UnSerializeConfig(MemoryStream ms)
        {
            // Binary config layout: "ConfigFileVersion", a version, m_strConfigFileKeyword, then
            // the data parsed by ConfigFileData.ParseConfigFileData. The public overload below
            // reads JSON instead.
            ms.Position = 0;
            ByteArrayReader builder = new ByteArrayReader(ms.ToArray());

            if (builder.GetString() != "ConfigFileVersion")
            {
                Debug.LogError("Parse ConfigFileVersion Error!");
                return null;
            }
            string strFileVersion = builder.GetString();
            if (builder.GetString() != m_strConfigFileKeyword)
            {
                Debug.LogError("ConfigFileKeyword Error!");
                return null;
            }
            float fFileVersion = System.Convert.ToSingle(strFileVersion);
            float fCurFileVersion = System.Convert.ToSingle(m_strCurConfigFileVersion);
            // Rejects both newer and older versions. With the current 1.0, "1.0" passes while
            // "0.9" or "1.1" fail.
            if (Mathf.Abs(fFileVersion - fCurFileVersion) > 0.01f)
            {
                Debug.LogError("ConfigFileVersion Error!");
                return null;
            }

            return ConfigFileData.ParseConfigFileData(builder);
        }

        public ConfigFileData UnSerializeConfig(string strFilePath, string strRootPath)
        {
            // Reads the file as JSON and hands it, with strRootPath, to ConfigSerializer.
            return ConfigSerializer.UnSerializeConfig(JsonUtils.ReadFromFile(strFilePath), strRootPath);
        }

        //修改文件结构之前的文件结构转成修改之后的数据结构，在构建中用于判断底数据是否需要修改，并修改
        private VoxelMapFileData OldFileData2NewFileData(SerialiableMap seriMap)
        {
            // Delegates conversion of the legacy format to VoxelMapFileDataConveter.
            return VoxelMapFileDataConveter.OldFileData2NewFileData(seriMap);
        }

        /// <summary>
        /// Writes the entries as a zip archive at filePath through ZipUtils.Zip.
        /// </summary>
        private void SetMemoryStream(string filePath, List<ZipUtils.ZipEntryData> lstZipEntryData)
        {
            ZipUtils.Zip(filePath, lstZipEntryData);   
        }

        /// <summary>
        /// Both overloads extract from a zip: one entry from a file path, or the named entries from
        /// an open stream.
        /// </summary>
        private MemoryStream GetMemoryStream(string filePath, string strEntryName)
        {
            return ZipUtils.ExtractZip(filePath, strEntryName);
        }
        private Dictionary<string, System.IO.MemoryStream> GetMemoryStream(System.IO.Stream stream, HashSet<string> entryName)
        {
            return ZipUtils.ExtractZip(stream, entryName);
        }
        /// <summary>
        /// Appends an Int32 length prefix, then the stream's bytes copied from the start in chunks
        /// of 32768 bytes; a null writer or stream appends nothing. For a 70000-byte stream the
        /// chunks are 32768, 32768 and 4464 bytes.
        /// </summary>
        protected void AddMemStreamIntoByteArray(ByteArrayWriter byteArrayWriter, MemoryStream ms)
        {
            if (ms == null || byteArrayWriter == null)
            {
                return;
            }
            ms.Position = 0;
            byteArrayWriter.Append((int)ms.Length);

            long nLength = ms.Length;
            int nCryptLen = 32768;
            byte[] arrTmp = new byte[nCryptLen];
            int nRet = 0;
            while (nLength > 0)
            {
                if (nLength > nCryptLen)
                {
                    nRet = ms.Read(arrTmp, 0, nCryptLen);
                }
                else
                {
                    nRet = ms.Read(arrTmp, 0, (int)nLength);
                }
                // Only nRet bytes are appended, so a short Read does not copy leftover bytes from
                // arrTmp.
                byteArrayWriter.Append(arrTmp, nRet);
                nLength -= nRet;
            }  
         }
    #endregion
    
    }
}
