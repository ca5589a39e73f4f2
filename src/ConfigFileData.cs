/*
 * Builds, saves, loads and binary-encodes a terrain map's configuration: material entries, map
 * file path and GUID, terrain type, dependency GUIDs, ocean and area-water flags, and an
 * entry-point transform. CollectConfigFileData reads these from the live scene singletons
 * (TerrainMap, MaterialMgr, TextureManager, AreaWaterManager, CetoWaterMannager) into the fields.
 * Save writes the fields as JSON under body.VoxelTerrainConfig, and Load reads that same layout
 * back into the fields. The Save overload that takes a map file name collects first; the other
 * overload writes whatever the fields hold, collecting area water and the entry point only when
 * those fields are null. Which optional sections Save writes depends on the current scene, not on
 * the fields. Only the ProtoMember fields go through the protobuf path in ConfigFillByteArray and
 * ParseConfigFileData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;
using VoxelTerrainCore.Ceto;
using VoxelTerrainCore.Utils;
using ProtoBuf;
// The config file's ocean and water settings are the map's OceanConfig and AreaWaterConfig under these names.
using OceanConfigData = VoxelTerrainCore.OceanConfig;
using AreaWaterConfigData = VoxelTerrainCore.AreaWaterConfig;

namespace VoxelTerrainCore
{
    /// <summary>
    /// Only members 1 to 4 belong to the protobuf contract; area water, entry point, depend GUIDs,
    /// version and terrain type travel only through JSON.
    /// </summary>
    [ProtoContract]
    public class ConfigFileData
    {
        [ProtoMember(1)]
        public MaterialConfigInfo m_MaterialConfigInfo;
        /// <summary>
        /// After Load or a collecting Save this holds the full path; Save cuts strRootPath.Length
        /// characters off its front to store it relative.
        /// </summary>
        [ProtoMember(2)]
        public string m_strMapFile;
        [ProtoMember(3)]
        public string m_strMapFileGuid;
        [ProtoMember(4)]
        internal OceanConfigData m_oceanConfigData;
        /// <summary>
        /// Filled from the scene or from JSON, and rebuilt on demand by SavaAreaWaterConfigData
        /// when null.
        /// </summary>
        internal AreaWaterConfigInfo m_AreaWaterConfigInfo;
        /// <summary>
        /// Stays as it was when the map has no entry point, so it can keep an earlier loaded value.
        /// </summary>
        internal EntryPointConfigData m_entryPointConfigInfo;

        //地形地图依赖Guid
        private List<string> m_lstDependGuids;      //Json
        /// <summary>
        /// Stamped as Version on every Save; Load reads Version but leaves this field as it is.
        /// </summary>
        private float m_fVersion = 1.0f;

        /// <summary>
        /// These are the two strings Save writes as strTerrainType, but Load keeps any string it
        /// reads without comparing it to them.
        /// </summary>
        public static readonly string type_voxel = "voxel";
        public static readonly string type_heightmap = "heightmap";
        public string m_terrainType = type_voxel;

        public ConfigFileData()
        {

        }

        public void SetDependGuids(List<string> lstDependGuids)
        {
            // Keeps the caller's list object itself, so the caller's later changes to it show up
            // in the next Save.
            this.m_lstDependGuids = lstDependGuids;
        }

        /// <summary>
        ///     获取所依赖的Guids
        /// </summary>
        public List<string> GetDependGuids()
        {
            // Null unless it was set here or a loaded file had a DependGuids key, so callers must
            // handle null.
            return this.m_lstDependGuids;
        }

		/// <summary>
		///     设置MapFile的Guid
		/// </summary>
		/// <param name="strMapFileGuid"></param>
        public void SetMapFileGuid(string strMapFileGuid)
		{
			// CollectConfigFileData resets this to null, so a GUID set before the collecting Save
			// overload is written as an empty string.
			this.m_strMapFileGuid = strMapFileGuid;
		}

		/// <summary>
		///     收集Config数据
		/// </summary>
		/// <param name="strMapFile"></param>
		public void CollectConfigFileData(string strMapFile)
        {
            // Material and area-water data are rebuilt from scratch on each call; the entry point
            // is rebuilt only when the map has one.
            CollectMaterialConfigInfo();
            CollectAreaWaterConfigInfo();
            CollectEntryPointConfigInfo();

            // Ocean data is collected only when both a shore mask and an ocean exist, since
            // CollectOceanConfigInfo reads AutoShoreMask; otherwise m_oceanConfigData keeps its
            // prior value.
            if(TerrainMap.GetInstance().AutoShoreMask != null && CetoWaterMannager.Instance.oceanInstance != null)
            {
				CollectOceanConfigInfo();
			}

            m_strMapFile = strMapFile;
            // Clears any GUID set earlier, so a Save after collecting writes an empty
            // strMapFileGuid.
            m_strMapFileGuid = null;

            // Only Voxel_Terrain maps get "voxel"; every other TerrainType is stored as
            // "heightmap".
            if(TerrainMap.GetInstance().terrainType == TerrainType.Voxel_Terrain)
            {
                m_terrainType = type_voxel;
            }
            else
            {
                m_terrainType = type_heightmap;
            }
        }

        private void CollectAreaWaterConfigInfo()
        {
            // A fresh list on each call, empty when no area waters are registered, so stale
            // entries never carry over.
            m_AreaWaterConfigInfo = new AreaWaterConfigInfo();
            m_AreaWaterConfigInfo.listAreaWaterConfigData = new List<AreaWaterConfigData>();
            Dictionary<UnityEngine.GameObject, AreaWater> _WaterDict = AreaWaterManager._Instance._AreaWaters;
            if (_WaterDict.Count > 0)
            {
                foreach (KeyValuePair<GameObject, AreaWater> _KeyPair in _WaterDict)
                {
                    AreaWaterConfigData configData = new AreaWaterConfigData();

                    // Every registered water object must carry WaveSpectrum, PlanarReflection and
                    // UnderWater components; isWave is true when displacements are not disabled.
                    WaveSpectrum _WaveSpectrum = _KeyPair.Key.GetComponent<WaveSpectrum>();
                    configData.isWave = !_WaveSpectrum.disableDisplacements;

                    PlanarReflection _Reflection = _KeyPair.Key.GetComponent<PlanarReflection>();
                    configData.isReflection = _Reflection.enabled;

                    UnderWater _UnderWater = _KeyPair.Key.GetComponent<UnderWater>();
                    configData.isUnderWater = _UnderWater.enabled;

                    // The last two flags come from the AreaWater value rather than from components
                    // on the object.
                    configData.isBelowInscatter = _KeyPair.Value.isWaterPostEffect;
                    configData.isRefraction = _KeyPair.Value.isWaterRefraction;
                    m_AreaWaterConfigInfo.listAreaWaterConfigData.Add(configData);
                }
            }
        }

        private void CollectEntryPointConfigInfo()
        {
            if(TerrainMap.GetInstance().EntryPoint == null)
            {
                return;
            }
            m_entryPointConfigInfo = new EntryPointConfigData();
            EntryPointInfo entryPointInfo = TerrainMap.GetInstance().EntryPoint;
            m_entryPointConfigInfo.posX = entryPointInfo.position.x;
            m_entryPointConfigInfo.posY = entryPointInfo.position.y;
            m_entryPointConfigInfo.posZ = entryPointInfo.position.z;

            // All four rotation components, x, y, z and w, are copied.
            m_entryPointConfigInfo.rotationX = entryPointInfo.rotation.x;
            m_entryPointConfigInfo.rotationY = entryPointInfo.rotation.y;
            m_entryPointConfigInfo.rotationZ = entryPointInfo.rotation.z;
            m_entryPointConfigInfo.rotationW = entryPointInfo.rotation.w;

            m_entryPointConfigInfo.scaleX = entryPointInfo.scale.x;
            m_entryPointConfigInfo.scaleY = entryPointInfo.scale.y;
            m_entryPointConfigInfo.scaleZ = entryPointInfo.scale.z;
        }

        /// <summary>
        ///     加载ConfigFileData
        /// </summary>
        /// <param name="json"></param>
        /// <param name="strRootPath"></param>
        public bool Load(JsonData json, string strRootPath)
        {
            // Fails on an empty document, on a missing body.VoxelTerrainConfig or Version, or when
            // the material or map-file section fails.
            if(json.IsEmpty())
			{
                return false;
            }

            if (!json.ContainsKey("body") || !json["body"].ContainsKey("VoxelTerrainConfig"))
            {
                return false;
            }
            JsonData jsonConfig = json["body"]["VoxelTerrainConfig"];
            if (!jsonConfig.ContainsKey("Version"))
            {
                return false;
            }
            
            float version = jsonConfig["Version"].AsFloat;

            // Materials load first; if an entry lacks a required key the load stops before the map
            // file is read, though m_MaterialConfigInfo has already been replaced.
            if (!LoadMaterialConfigInfo(jsonConfig))
            {
                return false;
            }
            if(!LoadMapFilegInfo(jsonConfig, strRootPath))
            {
                return false;
            }

            // These four sections are optional: each returns quietly when its key is absent and
            // leaves its field unchanged.
            LoadMapFileDependGuids(jsonConfig);
            LoadOceanConfigInfo(jsonConfig);
            LoadAreaWaterConfigInfo(jsonConfig);
            LoadEntryPointInfo(jsonConfig);
            return true;
        }

        private void LoadMapFileDependGuids(JsonData jsonConfig)
        {
            if (jsonConfig.IsEmpty())
            {
                return;
            }
            if (!jsonConfig.ContainsKey("DependGuids"))
            {
                return;
            }
            // A present key replaces the list with a new one, so an empty array gives an empty
            // list rather than null.
            m_lstDependGuids = new List<string>();
            JsonData DependGuids = jsonConfig["DependGuids"];
            for (int i = 0; i < DependGuids.Count; ++i)
            {
                // The ToString text of each element is taken as the GUID.
                string guid = DependGuids[i].ToString();
                m_lstDependGuids.Add(guid);
            }
        }

        private bool LoadMapFilegInfo(JsonData jsonConfig, string strRootPath)
        {
            if (jsonConfig.IsEmpty())
            {
                return false;
            }

            // Each key is optional; an absent key leaves its field as it was.
            if(jsonConfig.ContainsKey("strMapFile"))
            {
                string strMapFile = jsonConfig["strMapFile"].AsString;
                // Plain concatenation, so strRootPath must carry its own trailing separator:
                // "Maps/" plus "a.map" gives "Maps/a.map".
                m_strMapFile = strRootPath + strMapFile;
            }
            if(jsonConfig.ContainsKey("strMapFileGuid"))
            {
                m_strMapFileGuid = jsonConfig["strMapFileGuid"].AsString;
            }

            if(jsonConfig.ContainsKey("strTerrainType"))
            {
                m_terrainType = jsonConfig["strTerrainType"].AsString;
            }
            return true;
        }
        
        private void LoadOceanConfigInfo(JsonData jsonConfig)
        {
            if (jsonConfig.IsEmpty())
			{
				return;
			}
            if (!jsonConfig.ContainsKey("OceanConfigData"))
            {
                return;
            }

            // The section's presence alone creates a new object; each flag missing from it keeps
            // the value a new OceanConfigData starts with.
            m_oceanConfigData = new OceanConfigData();
            JsonData jsonoceanData = jsonConfig["OceanConfigData"];
            if (jsonoceanData.ContainsKey("isLoadFoam"))
            {
                m_oceanConfigData.isLoadFoam = jsonoceanData["isLoadFoam"].AsBool;
            }

            if (jsonoceanData.ContainsKey("isUnderOcean"))
            {
                m_oceanConfigData.isUnderOcean = jsonoceanData["isUnderOcean"].AsBool;
            }
            if(jsonoceanData.ContainsKey("isBelowInscatter"))
            {
                m_oceanConfigData.isBelowInscatter = jsonoceanData["isBelowInscatter"].AsBool;
            }
            if(jsonoceanData.ContainsKey("isRefraction"))
            {
                m_oceanConfigData.isRefraction = jsonoceanData["isRefraction"].AsBool;
            }
            if(jsonoceanData.ContainsKey("isCausticsRay"))
            {
                m_oceanConfigData.isCausticsRay = jsonoceanData["isCausticsRay"].AsBool;
            }
            if(jsonoceanData.ContainsKey("isWave"))
            {
                m_oceanConfigData.isWave = jsonoceanData["isWave"].AsBool;
            }
            if(jsonoceanData.ContainsKey("isReflection"))
            {
                m_oceanConfigData.isReflection = jsonoceanData["isReflection"].AsBool;
            }
        }

        private void LoadEntryPointInfo(JsonData jsonConfig)
        {
            if(jsonConfig.IsEmpty())
            {
                return;
            }
            if (!jsonConfig.ContainsKey("EntryPointConfig"))
            {
                return;
            }
            // Same pattern as the ocean section: each missing component key keeps whatever a new
            // EntryPointConfigData holds.
            m_entryPointConfigInfo = new EntryPointConfigData();
            JsonData jsonEntryPointData = jsonConfig["EntryPointConfig"];
            if (jsonEntryPointData.ContainsKey("posX"))
            {
                m_entryPointConfigInfo.posX = jsonEntryPointData["posX"].AsFloat;
            }
            if (jsonEntryPointData.ContainsKey("posY"))
            {
                m_entryPointConfigInfo.posY = jsonEntryPointData["posY"].AsFloat;
            }
            if (jsonEntryPointData.ContainsKey("posZ"))
            {
                m_entryPointConfigInfo.posZ = jsonEntryPointData["posZ"].AsFloat;
            }

            if (jsonEntryPointData.ContainsKey("rotationX"))
            {
                m_entryPointConfigInfo.rotationX = jsonEntryPointData["rotationX"].AsFloat;
            }
            if (jsonEntryPointData.ContainsKey("rotationY"))
            {
                m_entryPointConfigInfo.rotationY = jsonEntryPointData["rotationY"].AsFloat;
            }
            if (jsonEntryPointData.ContainsKey("rotationZ"))
            {
                m_entryPointConfigInfo.rotationZ = jsonEntryPointData["rotationZ"].AsFloat;
            }
            if (jsonEntryPointData.ContainsKey("rotationW"))
            {
                m_entryPointConfigInfo.rotationW = jsonEntryPointData["rotationW"].AsFloat;
            }

            if (jsonEntryPointData.ContainsKey("scaleX"))
            {
                m_entryPointConfigInfo.scaleX = jsonEntryPointData["scaleX"].AsFloat;
            }
            if (jsonEntryPointData.ContainsKey("scaleY"))
            {
                m_entryPointConfigInfo.scaleY = jsonEntryPointData["scaleY"].AsFloat;
            }
            if (jsonEntryPointData.ContainsKey("scaleZ"))
            {
                m_entryPointConfigInfo.scaleZ = jsonEntryPointData["scaleZ"].AsFloat;
            }
        }
        
        private bool LoadMaterialConfigInfo(JsonData jsonConfig)
        {
            if (jsonConfig.IsEmpty())
            {
                return false;
            }

            // Both Material and its MaterialConfigData key must exist, or the whole load fails.
            if(!jsonConfig.ContainsKey("Material") || !jsonConfig["Material"].ContainsKey("MaterialConfigData"))
            {
                return false;
            }
            bool isSuccess = true;

            m_MaterialConfigInfo = new MaterialConfigInfo();
            m_MaterialConfigInfo.listMaterialConfigData = new List<MaterialConfigData>();
            JsonData jsonMaterialConfigData = jsonConfig["Material"]["MaterialConfigData"];
            for(int i = 0; i < jsonMaterialConfigData.Count; ++ i)
            {
                MaterialConfigData materialConfigData = new MaterialConfigData();
                JsonData jsonMatData = jsonMaterialConfigData[i];
                // uTextureID and strJsonGuid are required. A missing one logs an error and marks
                // failure, but the entry is still added and the loop continues, so every entry is
                // read before false is returned.
                if(jsonMatData.ContainsKey("uTextureID"))
                {
                    materialConfigData.uTextureID = jsonMatData["uTextureID"].AsUint;
                }
                else
                {
                    Debug.LogError("LoadMaterialConfigInfo is error");
                    isSuccess = false;
                }

                if (jsonMatData.ContainsKey("uBaseTextureID"))
                {
                    materialConfigData.uBaseTextureID = jsonMatData["uBaseTextureID"].AsUint;
                }
                if(jsonMatData.ContainsKey("strName"))
                {
                    materialConfigData.strName = jsonMatData["strName"].AsString;
                }

                if (jsonMatData.ContainsKey("strJsonGuid"))
                {
                    materialConfigData.strJsonGuid = jsonMatData["strJsonGuid"].AsString;
                }
                else
                {
                    Debug.LogError("LoadMaterialConfigInfo is error");
                    isSuccess = false;
                }

                if(jsonMatData.ContainsKey("tillingX"))
                {
                    materialConfigData.tillingX = jsonMatData["tillingX"].AsFloat;
                }
                if (jsonMatData.ContainsKey("tillingY"))
                {
                    materialConfigData.tillingY = jsonMatData["tillingY"].AsFloat;
                }
                if (jsonMatData.ContainsKey("offsetX"))
                {
                    materialConfigData.offsetX = jsonMatData["offsetX"].AsFloat;
                }
                if (jsonMatData.ContainsKey("offsetY"))
                {
                    materialConfigData.offsetY = jsonMatData["offsetY"].AsFloat;
                }
                if(jsonMatData.ContainsKey("rotation"))
                {
                    materialConfigData.rotation = jsonMatData["rotation"].AsFloat;
                }
                // Color is read only when all three channels exist. If any channel is missing all
                // three fall back to white: colorR 0.5 and colorG 0.2 with no colorB gives (1, 1,
                // 1).
                if(jsonMatData.ContainsKey("colorR") && jsonMatData.ContainsKey("colorG") && jsonMatData.ContainsKey("colorB"))
                {
                    materialConfigData.colorR = jsonMatData["colorR"].AsFloat;
                    materialConfigData.colorG = jsonMatData["colorG"].AsFloat;
                    materialConfigData.colorB = jsonMatData["colorB"].AsFloat;
                }
                else
                {
                    Color defaultColor = Color.white;
                    materialConfigData.colorR = defaultColor.r;
                    materialConfigData.colorG = defaultColor.g;
                    materialConfigData.colorB = defaultColor.b;
                }
                
                m_MaterialConfigInfo.listMaterialConfigData.Add(materialConfigData);
            }

            return isSuccess;
        }

        private void LoadAreaWaterConfigInfo(JsonData jsonConfig)
        {
            if (jsonConfig.IsEmpty())
            {
                return;
            }

            // Both keys must exist; otherwise m_AreaWaterConfigInfo keeps its prior value.
            if (!jsonConfig.ContainsKey("AreaWaterConfig") || !jsonConfig["AreaWaterConfig"].ContainsKey("AreaWaterConfigData"))
            {
                return;
            }

            m_AreaWaterConfigInfo = new AreaWaterConfigInfo();
            m_AreaWaterConfigInfo.listAreaWaterConfigData = new List<AreaWaterConfigData>();
            JsonData jsonAreaWaterConfigData = jsonConfig["AreaWaterConfig"]["AreaWaterConfigData"];
            for (int i = 0; i < jsonAreaWaterConfigData.Count; ++i)
            {
                AreaWaterConfigData areaWaterConfigData = new AreaWaterConfigData();
                JsonData jsonAreaWaterData = jsonAreaWaterConfigData[i];

                // Unlike the other loaders, these five keys are read without ContainsKey checks,
                // so every entry is expected to carry all of them.
                areaWaterConfigData.isWave = jsonAreaWaterData["isWave"].AsBool;
                areaWaterConfigData.isReflection = jsonAreaWaterData["isReflection"].AsBool;
                areaWaterConfigData.isUnderWater = jsonAreaWaterData["isUnderWater"].AsBool;
                areaWaterConfigData.isBelowInscatter = jsonAreaWaterData["isBelowInscatter"].AsBool;
                areaWaterConfigData.isRefraction = jsonAreaWaterData["isRefraction"].AsBool;
                m_AreaWaterConfigInfo.listAreaWaterConfigData.Add(areaWaterConfigData);
            }
        }

        /// <summary>
        ///     保存ConfigFileData
        /// </summary>
        /// <param name="strFilePath"></param>
        public void Save(string strFilePath, string strMapFile, string strRootPath)
        {
            // Collecting first overwrites the fields from the scene, including resetting the map
            // GUID, before anything is written.
            CollectConfigFileData(strMapFile);
            Save(strFilePath, strRootPath);
        }

        /// <summary>
        ///     保存ConfigFileData
        /// </summary>
        /// <param name="strFilePath"></param>
        public void Save(string strFilePath, string strRootPath)
        {
            JsonData josnConfig = new JsonData();
            

            // Stores the path relative to strRootPath by removing that many leading characters, so
            // m_strMapFile must begin with strRootPath: root "Maps/" and "Maps/a.map" give
            // "a.map". A null or empty path is written as "".
            if (!string.IsNullOrEmpty(m_strMapFile))
            {
                int len = strRootPath.Length;
                string strMapFile = m_strMapFile.Substring(len);
                josnConfig["strMapFile"] = strMapFile;
            }
            else
            {
                josnConfig["strMapFile"] = "";
            }

            if (!string.IsNullOrEmpty(m_strMapFileGuid))
            {
                josnConfig["strMapFileGuid"] = m_strMapFileGuid;
            }else
            {
                josnConfig["strMapFileGuid"] = "";
            }

            // An empty terrain type falls back to "voxel", so the key is always present.
            if(!string.IsNullOrEmpty(m_terrainType))
            {
                josnConfig["strTerrainType"] = m_terrainType;
            }else
            {
                josnConfig["strTerrainType"] = type_voxel;
            }


            // m_MaterialConfigInfo must already be set by a Collect or a Load, because
            // SaveMaterialConfigInfo reads its list directly.
            JsonData jsonMaterianConfigInfo = SaveMaterialConfigInfo();
            josnConfig.Add("Material", jsonMaterianConfigInfo);


            // DependGuids is always written, as an empty array when there are no GUIDs.
            JsonData jsonDependGuids = SaveDependGuids();
            josnConfig.Add("DependGuids", jsonDependGuids);

            // Whether the ocean, area-water and entry-point sections appear depends on the current
            // scene, not on whether the fields hold data. A shore mask without any ocean data
            // therefore writes an empty ocean object.
            if(TerrainMap.GetInstance().AutoShoreMask != null)
            {
                JsonData jsonOceanConfigData = SaveOceanConfigData();
                josnConfig.Add("OceanConfigData", jsonOceanConfigData);
            }

            if(AreaWaterManager._Instance._AreaWaters.Count > 0)
            {
                JsonData jsonAreaWaterConfigData = SavaAreaWaterConfigData();
                josnConfig.Add("AreaWaterConfig", jsonAreaWaterConfigData);
            }

            if(TerrainMap.GetInstance().EntryPoint != null)
            {
                JsonData jsonEntryPointConfigData = SaveEntryPointConfigData();
                josnConfig.Add("EntryPointConfig", jsonEntryPointConfigData);
            }

            Save(strFilePath, josnConfig);
        }

        private void Save(string strFilePath, JsonData josnConfig)
        {

            JsonData jsonConfigFull = null;
            // An existing file is parsed and then cleared before the new body is added, so its
            // earlier content is not kept.
            if (File.Exists(strFilePath))
            {
                jsonConfigFull = JsonUtils.ReadFromFile(strFilePath);
                jsonConfigFull.Clear();
            }
            else
            {
                jsonConfigFull = JsonData.CreateEmptyObj();
            }


            // Version goes inside VoxelTerrainConfig, giving the
            // {"body":{"VoxelTerrainConfig":{...}}} layout that Load expects.
            josnConfig["Version"] = m_fVersion;

            JsonData bodyObj = new JsonData();
            bodyObj.Add("VoxelTerrainConfig", josnConfig);
            jsonConfigFull.Add("body", bodyObj);

            JsonUtils.WriteToFile(jsonConfigFull, strFilePath);

        }

        private JsonData SaveDependGuids()
        {
            JsonData jsonDependGuids = new JsonData();
            // Typing the value as an array up front keeps DependGuids an array even when there are
            // no GUIDs.
            jsonDependGuids.SetJsonType(JsonType.Array);
            if (m_lstDependGuids != null && m_lstDependGuids.Count > 0)
            {
                foreach (string guid in m_lstDependGuids)
                {
                    jsonDependGuids.Add(guid);
                }
            }
            return jsonDependGuids;
        }


        private JsonData SavaAreaWaterConfigData()
        {
            JsonData areaWaterJsonData = new JsonData();

            // Collects on demand when nothing was loaded or collected; Save calls this only when
            // area waters exist.
            if (m_AreaWaterConfigInfo == null)
            {
                CollectAreaWaterConfigInfo();
            }
            List<AreaWaterConfigData> listWaterData = m_AreaWaterConfigInfo.listAreaWaterConfigData;
            // With an empty list the object has no AreaWaterConfigData key, so
            // LoadAreaWaterConfigInfo skips the section on reload.
            if (listWaterData != null && listWaterData.Count > 0)
            {
                JsonData listWaterJsonData = new JsonData();
                foreach (AreaWaterConfigData confData in listWaterData)
                {
                    JsonData jsonData = new JsonData();
                    jsonData["isWave"] = confData.isWave;
                    jsonData["isReflection"] = confData.isReflection;
                    jsonData["isUnderWater"] = confData.isUnderWater;
                    jsonData["isBelowInscatter"] = confData.isBelowInscatter;
                    jsonData["isRefraction"] = confData.isRefraction;
                    listWaterJsonData.Add(jsonData);
                }
                areaWaterJsonData.Add("AreaWaterConfigData", listWaterJsonData);
            }

            return areaWaterJsonData;
        }

        private JsonData SaveOceanConfigData()
        {
            JsonData oceanConfigJsonData = new JsonData();
            // Without ocean data the section is written as an empty object, and loading it back
            // creates an OceanConfigData with every flag at its default.
            if (m_oceanConfigData != null)
            {
                oceanConfigJsonData["isLoadFoam"] = m_oceanConfigData.isLoadFoam;
                oceanConfigJsonData["isUnderOcean"] = m_oceanConfigData.isUnderOcean;
                oceanConfigJsonData["isBelowInscatter"] = m_oceanConfigData.isBelowInscatter;
                oceanConfigJsonData["isRefraction"] = m_oceanConfigData.isRefraction;
                oceanConfigJsonData["isCausticsRay"] = m_oceanConfigData.isCausticsRay;
                oceanConfigJsonData["isWave"] = m_oceanConfigData.isWave;
                oceanConfigJsonData["isReflection"] = m_oceanConfigData.isReflection;
            }
            return oceanConfigJsonData;
        }

        private JsonData SaveEntryPointConfigData()
        {
            JsonData entryPointJsonData = new JsonData();
            // Collects on demand; Save calls this only when the map has an entry point, so the
            // collection fills the field.
            if (m_entryPointConfigInfo == null)
            {
                CollectEntryPointConfigInfo();
            }
            entryPointJsonData["posX"] = m_entryPointConfigInfo.posX;
            entryPointJsonData["posY"] = m_entryPointConfigInfo.posY;
            entryPointJsonData["posZ"] = m_entryPointConfigInfo.posZ;

            entryPointJsonData["rotationX"] = m_entryPointConfigInfo.rotationX;
            entryPointJsonData["rotationY"] = m_entryPointConfigInfo.rotationY;
            entryPointJsonData["rotationZ"] = m_entryPointConfigInfo.rotationZ;
            entryPointJsonData["rotationW"] = m_entryPointConfigInfo.rotationW;

            entryPointJsonData["scaleX"] = m_entryPointConfigInfo.scaleX;
            entryPointJsonData["scaleY"] = m_entryPointConfigInfo.scaleY;
            entryPointJsonData["scaleZ"] = m_entryPointConfigInfo.scaleZ;
            return entryPointJsonData;
        }

        private JsonData SaveMaterialConfigInfo()
        {
            JsonData materialJsonData = new JsonData();

            // A null list writes Material without a MaterialConfigData key, and
            // LoadMaterialConfigInfo rejects such a file.
            List<MaterialConfigData> listMaterialData = m_MaterialConfigInfo.listMaterialConfigData;
            if (listMaterialData != null)
            {
                JsonData listMaterialJsonData = new JsonData();
                listMaterialJsonData.SetJsonType(JsonType.Array);
                foreach (MaterialConfigData materialConfigData in listMaterialData)
                {
                    JsonData jsonData = new JsonData();
                    jsonData["uTextureID"] = materialConfigData.uTextureID;
                    jsonData["uBaseTextureID"] = materialConfigData.uBaseTextureID;
                    // Empty or null names become "" so the key is always written.
                    if(!string.IsNullOrEmpty(materialConfigData.strName))
                    {
                        jsonData["strName"] = materialConfigData.strName;
                    }else
                    {
                        jsonData["strName"] = "";
                    }
                    jsonData["strJsonGuid"] = materialConfigData.strJsonGuid;
                    jsonData["tillingX"] = materialConfigData.tillingX;
                    jsonData["tillingY"] = materialConfigData.tillingY;
                    jsonData["offsetX"] = materialConfigData.offsetX;
                    jsonData["offsetY"] = materialConfigData.offsetY;
                    jsonData["rotation"] = materialConfigData.rotation;
                    jsonData["colorR"] = materialConfigData.colorR;
                    jsonData["colorG"] = materialConfigData.colorG;
                    jsonData["colorB"] = materialConfigData.colorB;
               
                    listMaterialJsonData.Add(jsonData);
                }
                materialJsonData.Add("MaterialConfigData", listMaterialJsonData);
            }
            
            return materialJsonData;
        }

        private void CollectOceanConfigInfo()
        {
            // Rechecks the ocean chain, while the caller guarantees the AutoShoreMask that
            // isLoadFoam reads below.
            if (CetoWaterMannager.Instance == null || CetoWaterMannager.Instance.oceanInstance == null || CetoWaterMannager.Instance.oceanInstance.gameObject == null)
            {
                return;
            }
            // The ocean object must carry UnderWater, WaveSpectrum and PlanarReflection
            // components.
            UnderWater underWater = CetoWaterMannager.Instance.oceanInstance.gameObject.GetComponent<UnderWater>();
            m_oceanConfigData = new OceanConfigData();
            m_oceanConfigData.isLoadFoam = TerrainMap.GetInstance().AutoShoreMask.useEdgeFoam;
            m_oceanConfigData.isUnderOcean = underWater.enabled;
            m_oceanConfigData.isBelowInscatter = CetoWaterMannager.Instance.oceanInstance.isEnableFog;
            // Any nonzero distortion counts as refraction on: 0.01 gives true, and exactly 0 gives
            // false.
            if(underWater.refractionDistortion == 0.0f)
            {
                m_oceanConfigData.isRefraction = false;
            }else
            {
                m_oceanConfigData.isRefraction = true;
            }
            m_oceanConfigData.isCausticsRay = CetoWaterMannager.Instance.oceanInstance.isEnableCaustics;

            WaveSpectrum waveSpectrum = CetoWaterMannager.Instance.oceanInstance.GetComponent<WaveSpectrum>();
            m_oceanConfigData.isWave = !waveSpectrum.disableDisplacements;

            PlanarReflection planarReflection = CetoWaterMannager.Instance.oceanInstance.GetComponent<PlanarReflection>();
            m_oceanConfigData.isReflection = planarReflection.enabled;

        }

        private void CollectMaterialConfigInfo()
        {
            // Builds one entry per distinct texture ID in texInfoList, adding a base texture's own
            // entry the first time that base appears, ahead of the entry for the texture derived
            // from it.
            m_MaterialConfigInfo = new MaterialConfigInfo();
            m_MaterialConfigInfo.listMaterialConfigData = new List<MaterialConfigData>();


            List<TextureInfo> texturelist = MaterialMgr.Instance.GetMatInfo().texInfoList;
            // Holds the IDs already emitted, so shared bases and repeated textures appear once
            // each.
            HashSet<uint> container = new HashSet<uint>();

            if (texturelist != null && texturelist.Count != 0)
            {
                // For example, entries (5, base 2), (6, base 2) and (2, base 2) give 2, 5, 6. The
                // first adds base 2 and then 5; the second adds only 6; the third adds nothing,
                // since its base equals its ID and 2 is already listed.
                foreach (TextureInfo textureInfo in texturelist)
                {
                    //基础纹理
                    if(textureInfo.uBaseTextureID != textureInfo.uTextureID && !container.Contains(textureInfo.uBaseTextureID))
                    {
                        // A base entry passes its own ID as both arguments, so its base refers to
                        // itself.
                        MaterialConfigData materialConfigData = GetMaterialConfigData(textureInfo.uBaseTextureID, textureInfo.uBaseTextureID);

                        m_MaterialConfigInfo.listMaterialConfigData.Add(materialConfigData);
                        container.Add(textureInfo.uBaseTextureID);
                    }

                    if(!container.Contains(textureInfo.uTextureID))
                    {
                        MaterialConfigData materialConfigData = GetMaterialConfigData(textureInfo.uTextureID, textureInfo.uBaseTextureID);

                        m_MaterialConfigInfo.listMaterialConfigData.Add(materialConfigData);
                        container.Add(textureInfo.uTextureID);
                    }
                }
            }
        }

        private MaterialConfigData GetMaterialConfigData(uint uid, uint ubaseId)
        {
            // The name is looked up by the translated ID, the JSON GUID by the untranslated base
            // ID, and the properties by the untranslated uid.
            uint id = TextureManager.Instance.TransLocalID2NDRId(uid);
            uint baseId = TextureManager.Instance.TransLocalID2NDRId(ubaseId);
            string texturename = TextureManager.Instance.GetTextureName(id);
            string textureGuid = TextureManager.Instance.GetTextureJsonGuid(ubaseId);
            // These start as zero tiling and offset, rotation 0 and white, and GetTexProperty then
            // fills them through ref.
            Vector2 tiling = default(Vector2);
            Vector2 offset = default(Vector2);
            float rotation = 0.0f;
            Color color = Color.white;
            TextureManager.Instance.GetTexProperty(uid, ref tiling, ref offset, ref rotation, ref color);

            // uTextureID keeps the local ID, while uBaseTextureID holds the translated one.
            MaterialConfigData materialConfigData = new MaterialConfigData
            {
                uTextureID = uid,
                uBaseTextureID = baseId,
                strName =  texturename,
                strJsonGuid = textureGuid,
                tillingX = tiling.x,
                tillingY = tiling.y,
                offsetX = offset.x,
                offsetY = offset.y,
                rotation = rotation,
                colorR = color.r,
                colorG = color.g,
                colorB = color.b
            };
            return materialConfigData;
        }

        private void ConfigFillByteArray<T>(ByteArrayWriter byteArray, T t)
        {
            // Serializes t with protobuf into a temporary stream and appends it to byteArray as a
            // length-prefixed block.
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(ms, t);
                AddMemStreamIntoByteArray(byteArray, ms);
            }
        }

        private void AddMemStreamIntoByteArray(ByteArrayWriter byteBuilder, MemoryStream ms)
        {
            if (ms == null || byteBuilder == null)
            {
                return;
            }
            // Rewinds, because serialization leaves the position at the end of the written data.
            ms.Position = 0;
            // The int length prefix comes before the bytes so a reader can find where the block
            // ends.
            byteBuilder.Append((int)ms.Length);
            long count = ms.Length;
            // Copies in chunks of 32768 bytes: 70000 bytes go as 32768, 32768 and 4464, each
            // appended with the count actually read.
            int length = 32768;
            byte[] buffer = new byte[length];
            int readCount = 0;
            while (count > 0)
            {
                if (count > length)
                {
                    readCount = ms.Read(buffer, 0, length);
                }
                else
                {
                    readCount = ms.Read(buffer, 0, (int)count);
                }

                byteBuilder.Append(buffer, readCount);
                count -= readCount;
            }
        }

        public static ConfigFileData ParseConfigFileData(ByteArrayReader byteArrayBuilder)
        {
            // Deserializes the reader's whole byte array as one ConfigFileData; only the four
            // ProtoMember fields come from the data.
            return ProtoBuf.Serializer.Deserialize<ConfigFileData>(new MemoryStream(byteArrayBuilder.GetByteArray()));
        }
    }
}
