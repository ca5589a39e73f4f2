using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using LitJson;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 1. 管理贴图资源的加载，包括加载方式
    /// 
    /// 贴图资源加载方式，可分为两类：
    /// 1. 独立存在的Unity贴图，其作用是远景贴图，可以直接从NDR加载Texture资源
    /// 2. 由Manifest文件+压缩包 构成的贴图，压缩包中包括 JSON文件和Unity贴图文件
    /// 
    /// 2. 管理贴图资源的释放(未定)
    /// </summary>
    public class TextureManager
    {
        /// <summary>
        /// Private so the only instance comes from Instance, and every caller shares the same
        /// dictionaries and id cursors.
        /// </summary>
        private TextureManager()
        {
            
        }
        
        /// <summary>
        /// Built on the first read and reused until DestroyInstance clears it; a fresh instance
        /// starts with empty dictionaries and all cursors back at their range starts.
        /// </summary>
        public static TextureManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TextureManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Only drops the static reference. The delegates bound by InitDelegate still point at the
        /// old instance's methods until Init is called on a new instance and rebinds them.
        /// </summary>
        public static void DestroyInstance()
        {
            instance = null;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Local folders are registered and cached NDR records replayed before the delegates
            // are bound, so by the time MaterialMgr can call in, both kinds of record already
            // resolve.
            InitLocal();
            IEnumerable<TextureDataCommon> cacheDataEnumber = TextureCacheDataHelpers.ReadTextureCacheDataFile();
            foreach (TextureDataCommon cacheData in cacheDataEnumber)
            {
                // A cache entry whose jsonGuid already maps to an NDR record is skipped, so when
                // the cache holds the same jsonGuid twice the first entry's record and id are
                // kept.
                uint textureId = GetNDRTextureIDByJsonGuid(cacheData.strJsonGuid);
                if (IsValidID(textureId))
                {
                    continue;
                }

                // No id is requested here, so each cached record gets the next free NDR id from
                // GetNewNDRID, starting at 1000000000.
                AddNDRTextureData(cacheData, cacheData.strJsonGuid);
            }

            InitDelegate();
        }
        
        /// <summary>
        /// Each assignment overwrites whatever handler MaterialMgr held before, so only the most
        /// recently initialised manager answers MaterialMgr.
        /// </summary>
        private void InitDelegate()
        {
            // 获取贴图数据类型
            MaterialMgr.Instance.m_fucGetTextureDataType = GetTextureDataType;

            // 获取混合贴图数据
            MaterialMgr.Instance.loadBlendTextureEvent = GetBlendTextureData;

            // 获取重复贴图数据
            MaterialMgr.Instance.loadRepeatTextureEvent = GetRepeatTextureData;

            // 由jsonGuid值获取贴图ID值
            MaterialMgr.Instance.m_funcChangeBlendTextureDataJsonGuid2ID = ChangeBlendTextureDataJsonGuid2ID;
            
            // 根据TextureGuid获取TextureID
            MaterialMgr.Instance.CallBackForTextureIDEvent = GetTextureIDByTextureGuid;

            // 加载贴图
            MaterialMgr.Instance.loadTextureEvent = LoadTexture;
            // Batch loads go to MultiLoadTextures, which, unlike LoadTexture, also handles repeat
            // ids by loading their base texture.
            MaterialMgr.Instance.multiLoadTexturesEvent = MultiLoadTextures;

            // 获取贴图jsonGuid
            MaterialMgr.Instance.m_fucGetTextureJsonGuid = GetTextureJsonGuid;

            MaterialMgr.Instance.m_funcGetTextureIDByJsonGuid = GetTextureIDByJsonGuid;

            // 获取无效ID
            MaterialMgr.Instance.m_funcGetInvalidID = GetInvalidID;

            // 判断ID是否有效
            MaterialMgr.Instance.m_funcIsValidID = IsValidID;

            // 获取一个笔刷ID
            MaterialMgr.Instance.m_funcGetNewTempBlendID = GetNewTempBlendID;

            // The repeat-id delegate always hands out the single fixed id 399999. Fresh repeat ids
            // come only from GetNewRepeatID.
            MaterialMgr.Instance.m_funcGetNewTempRepeatID = GetTempRepeatID;

            MaterialMgr.Instance.m_funcIsTempBlendID = IsTempBlendID;

            // IsRepeatTexID accepts both the allocation range and the fixed id 399999, so ids from
            // m_funcGetNewTempRepeatID are treated as repeat ids.
            MaterialMgr.Instance.m_funcIsRepeatID = IsRepeatTexID;

            MaterialMgr.Instance.m_funcIsLocalID = IsLocalID;

            // 获取贴图Guid列表
            MaterialMgr.Instance.m_getTextureListEvent = GetTextureList;
        }
        
        #region 对外接口

        /// <summary>
        /// 0 is the invalid id for every range; each range starts above it, and the id allocators
        /// return 0 when their range is full.
        /// </summary>
        public uint GetInvalidID()
        {
            return INVALID_ID;
        }

        /// <summary>
        /// Only 0 is invalid. A nonzero id that lies in no range, for example 500000, still counts
        /// as valid here and is rejected later by the per-range checks.
        /// </summary>
        public bool IsValidID(uint uID)
        {
            if (uID == GetInvalidID())
            {
                return false;
            }
            return true;
        }

        
        /// <summary>
        /// Resolves the blend's own id and both face ids. A guid-shaped blend jsonGuid must already
        /// be registered; any other string gets a new temporary blend id. The face jsonGuids must
        /// already resolve through GetTextureIDByJsonGuid, which tries NDR records and then local
        /// folder paths. The three ids are written into data only after all lookups succeed, so on
        /// a false return data's uID fields are untouched.
        /// </summary>
        public bool ChangeBlendTextureDataJsonGuid2ID(ref BlendTextureData data)
        {
            string strJsonGuid = data.strJsonGuid;
            uint textureID = GetInvalidID();
            if (StringUtils.IsGuid(strJsonGuid))
            {
                textureID = GetTextureIDByJsonGuid(strJsonGuid);
                if (IsValidID(textureID) == false)
                {
                    Debug.LogError("GetTextureIDByJsonGuid failed  strJsonGuid = " + strJsonGuid);
                    return false;
                }
            }
            else
            {
                // A non-guid blend jsonGuid, such as an empty string or a local path, has no
                // registered record, so an id is reserved in m_setTempBlendID instead.
                textureID = GetNewTempBlendID();
                if (IsValidID(textureID) == false)
                {
                    Debug.LogError("GetNewTempBlendID failed");
                    return false;
                }
            }

            string strSurfaceJsonGuid = data.dataSurface.strJsonGuid;
            uint textureIDSurface = GetTextureIDByJsonGuid(strSurfaceJsonGuid);
            if (IsValidID(textureIDSurface) == false)
            {
                Debug.LogError("GetTextureIDByJsonGuid failed  strSurfaceJsonGuid = " + strSurfaceJsonGuid);
                return false;
            }

            string strSidefaceJsonGuid = data.dataSideface.strJsonGuid;
            uint textureIDSideface = GetTextureIDByJsonGuid(strSidefaceJsonGuid);
            if (IsValidID(textureIDSideface) == false)
            {
                Debug.LogError("GetTextureIDByJsonGuid failed  strSidefaceJsonGuid = " + strSidefaceJsonGuid);
                return false;
            }

            data.uID = textureID;
            data.dataSurface.uID = textureIDSurface;
            data.dataSideface.uID = textureIDSideface;

            return true;
        }

        
        /// <summary>
        /// Maps each saved material entry's texture id to the id it has in this session and returns
        /// the pairs (saved id, current id). The saved id's range picks the handler: local folder,
        /// NDR, diffuse-only or repeat. NDR entries whose JSON is not loaded yet get an id reserved
        /// now and are queued in remainList, which AddNDRTextureDataByMaterialConfigDataList later
        /// uses to fill the reserved ids.
        /// </summary>
        internal List<KeyValuePair<uint, uint>> AddLocalTextureDataByMaterialConfigDataList(
            List<MaterialConfigData> materialConfigDataList,
            List<Tuple<string, string, uint>> remainList)
        {
            var result = new List<KeyValuePair<uint, uint>>();
            foreach (var data in materialConfigDataList)
            {
                var originTextureId = data.uTextureID;
                var name = data.strName;
                var jsonGuid = data.strJsonGuid;
                // For repeat entries this becomes the base texture id: whatever the jsonGuid
                // resolves to now, falling back to the saved uBaseTextureID when nothing resolves.
                var ndrTextureId = GetTextureIDByJsonGuid(jsonGuid);
                if (!IsValidID(ndrTextureId))
                {
                    ndrTextureId = data.uBaseTextureID;
                }

                string errorTips;
                uint newTextureId;
                if (IsLocalID(originTextureId))
                {
                    errorTips = AddLocalTextureData(originTextureId, name, jsonGuid, out newTextureId);
                }
                else if (IsNDRID(originTextureId))
                {
                    // An NDR jsonGuid that is already registered reuses its current id, even when
                    // that id differs from the saved one.
                    var textureId = GetNDRTextureIDByJsonGuid(jsonGuid);
                    if (IsValidID(textureId))
                    {
                        errorTips = null;
                        newTextureId = textureId;
                    }
                    else
                    {
                        errorTips = null;
                        // The reservation keeps the saved id when it is free and otherwise takes a
                        // new one. The same jsonGuid always returns the same reservation, so two
                        // entries saved as 1000000005 with one jsonGuid both map to 1000000005 and
                        // add two tuples to remainList.
                        newTextureId = PreloadNDRTextureData(jsonGuid, originTextureId);
                        remainList.Add(new Tuple<string, string, uint>
                            {
                                First = jsonGuid,
                                Second = name,
                                Third = newTextureId,
                            }
                        );
                    }
                }
                else if (IsDiffuseGuidOnlyID(originTextureId))
                {
                    // The diffuse-only handler always returns null tips; it reuses an existing
                    // record for the same diffuse guid or stores a new one.
                    errorTips = AddDiffuseGuidOnlyTextureData(originTextureId, name, jsonGuid, out newTextureId);
                }
                else if (IsRepeatTexID(originTextureId))
                {
                    Vector2 tilling = new Vector2(data.tillingX, data.tillingY);
                    Vector2 offset = new Vector2(data.offsetX, data.offsetY);
                    float rotation = data.rotation;
                    Color color = new Color(data.colorR, data.colorG, data.colorB);
                    // The repeat record is stored under the saved id itself, which replaces any
                    // repeat record already held under that id.
                    errorTips = AddRepeatTextureData(originTextureId, ndrTextureId, data.strJsonGuid, data.strName, tilling, offset, rotation, color, out newTextureId);
                }
                else
                {
                    // Ids in no recognised range, including 0 and temporary blend ids, produce
                    // this message and an invalid id.
                    errorTips = "textureId 字段错误, 请程序排查 textureId = " + originTextureId + ", name = " + name + ", jsonGuid = " + jsonGuid;
                    newTextureId = GetInvalidID();
                }

                // Only tips that are exactly null mark success; an entry with any tips string is
                // left out of the returned pairs.
                if (errorTips is null)
                {
                    result.Add(new KeyValuePair<uint, uint>(originTextureId, newTextureId));
                }
            }

            return result;
        }

        /// <summary>
        /// Collects the resource ids a material list depends on. Every entry contributes its
        /// jsonGuid. Local entries add the assetbundle paths of their _D and _N subfolders, and NDR
        /// entries also go into remainSet so that GetSubTextureJsonResourceIdSet can expand them
        /// from their JSON later. A repeat entry counts as local when its jsonGuid is a registered
        /// local folder path and as remote otherwise.
        /// </summary>
        public HashSet<string> GetDependResourceIdSet(List<MaterialConfigData> materialConfigDataList, HashSet<string> remainSet)
        {
            var result = new HashSet<string>();
            foreach (var data in materialConfigDataList)
            {
                var originTextureId = data.uTextureID;
                var jsonGuid = data.strJsonGuid;
                // Entries with id 0 and an empty jsonGuid are empty slots and are skipped. An
                // entry with id 0 but a nonempty jsonGuid is still added to the result before it
                // reaches the error branch.
                if (originTextureId == 0 && jsonGuid == "")
                {
                    continue;
                }
                
                // Added before the range check, so even an entry with an unrecognised id
                // contributes its jsonGuid.
                result.Add(jsonGuid);
                
                if (IsLocalID(originTextureId))
                {
                    result.UnionWith(GetSubLocalTexturePathSet(jsonGuid));
                }
                else if (IsNDRID(originTextureId))
                {
                    remainSet.Add(jsonGuid);
                }
                else if (IsDiffuseGuidOnlyID(originTextureId))
                {
                }
                else if (IsRepeatTexID(originTextureId))
                {
                    var localTextureId = GetLocalTextureIDByFolderPath(jsonGuid);
                    if (IsValidID(localTextureId))
                    {
                        result.UnionWith(GetSubLocalTexturePathSet(jsonGuid));
                    }
                    else
                    {
                        remainSet.Add(jsonGuid);
                    }
                }
                else
                {
                    Debug.LogErrorFormat("textureId 字段错误, 请程序排查 textureId = {0}, jsonGuid = {1}", originTextureId, jsonGuid);
                    continue;
                }
            }

            return result;
        }

        /// <summary>
        /// Starts the recursive expansion with an empty accumulator; callback receives the
        /// accumulated set once.
        /// </summary>
        public void GetSubTextureJsonResourceIdSet(HashSet<string> jsonResourceIdSet, Action<HashSet<string>> callback)
        {
            var result = new HashSet<string>();
            GetSubTextureJsonResourceIdSet(jsonResourceIdSet, result, callback);
        }

        /// <summary>
        /// Loads the JSON for every id in the set and adds the diffuse, specular and normal guids
        /// of common textures. For blend textures it adds the surface and sideface jsonGuids and
        /// then repeats the process on just those, because a face may itself be a common or a blend
        /// texture. The recursion ends at the first level that finds no blend faces, and only then
        /// is callback invoked with the full set.
        /// </summary>
        private void GetSubTextureJsonResourceIdSet(HashSet<string> jsonResourceIdSet, HashSet<string> result, Action<HashSet<string>> callback)
        {
            AssetBundleLoader.Instance.GetDownLoadResource().LoadJsonDatasByJsonGuids(jsonResourceIdSet, (jsonGuidJsonDataMap) =>{
                var customBlendTextureSet = new HashSet<string>();
                foreach (var kv in jsonGuidJsonDataMap)
                {
                    string jsonGuid = kv.Key;
                    LitJson.JsonData json = kv.Value;
                    
                    // Missing JSON or JSON without a TerraTexture object contributes nothing, and
                    // the loop moves on.
                    if (json == null || !json.ContainsKey("TerraTexture"))
                    {
                        continue;
                    }

                    // struct TextureDataCommon : TextureDataBase
                    if (json["TerraTexture"].ContainsKey("data"))
                    {
                        // Only the guids are read from the parsed record, so an empty name is
                        // passed.
                        var commonTextureData = AnalysisTextureDataCommonByJsonData(jsonGuid, "", json["TerraTexture"]["data"]);
                        // add diffuse guid
                        if (!string.IsNullOrEmpty(commonTextureData.strDiffuseGuid))
                        {
                            result.Add(commonTextureData.strDiffuseGuid);
                        }

                        // add specular guid
                        if (!string.IsNullOrEmpty(commonTextureData.strSpecularGuid))
                        {
                            result.Add(commonTextureData.strSpecularGuid);
                        }

                        // add normal guid
                        if (!string.IsNullOrEmpty(commonTextureData.strNormalGuid))
                        {
                            result.Add(commonTextureData.strNormalGuid);
                        }
                    }
                    // struct TextureDataBlend : TextureDataBase
                    else if (json["TerraTexture"].ContainsKey("CustomBlendMaterialData"))
                    {
                        // The face jsonGuids go both into the result and into the next level's
                        // input set.
                        var surfacePath = GetJsonGuidFromCustomBlendMaterial(
                            json["TerraTexture"]["CustomBlendMaterialData"], "Surface");
                        if (surfacePath != null)
                        {
                            result.Add(surfacePath);
                            customBlendTextureSet.Add(surfacePath);
                        }

                        var sidePath = GetJsonGuidFromCustomBlendMaterial(
                            json["TerraTexture"]["CustomBlendMaterialData"], "Sideface");
                        if (sidePath != null)
                        {
                            result.Add(sidePath);
                            customBlendTextureSet.Add(sidePath);
                        }
                    }
                }

                // When no blend faces were found at this level, nothing more is needed, and the
                // accumulated set is returned.
                if (customBlendTextureSet.Count == 0)
                {
                    callback.Invoke(result);
                    return;
                }
                
                GetSubTextureJsonResourceIdSet(customBlendTextureSet, result, callback);
            } );
        }
        
        /// <summary>
        /// 加载贴图, 传入textureIndex和TextureInfo只为了回传时对unityTexture的赋值，
        /// textureInfo.uTextureID和textureInfo.bLoadSuccess可能会被修改
        /// </summary>
        public void LoadTexture(uint uID, int textureIndex, TextureInfo textureInfo, MaterialMgr.LoadTextureFinishedCallback onFinishedCallback)
        {
            // An invalid id or a null callback is logged and returns without a callback. Only
            // local, NDR and diffuse-only ids are dispatched; blend and repeat ids fall through,
            // and repeat ids are loaded by MultiLoadTextures instead.
            if (!IsValidID(uID) || onFinishedCallback == null)
            {
                Debug.LogError("LoadTexture failed.");
                return;
            }
            
            if (IsLocalID(uID))
            {
                LoadLocalTexture(uID, textureIndex, textureInfo, onFinishedCallback);
            }
            else if (IsNDRID(uID))
            {
                LoadNDRTexture(uID, textureIndex, textureInfo, onFinishedCallback);
            }
            else if (IsDiffuseGuidOnlyID(uID))
            {
                LoadDiffuseGuidOnlyTexture(uID, textureIndex, textureInfo, onFinishedCallback);
            }
        }

        /// <summary>
        /// Each entry is dispatched on its own id range and reports through onLodLoaded with its
        /// own nTextureIndex, so results may arrive in any order. Invalid or unknown ids are only
        /// marked failed and logged here.
        /// </summary>
        public void MultiLoadTextures(List<TextureInfo> textureInfoList, MaterialMgr.LoadTextureFinishedCallback onLodLoaded)
        {
            var textureInfoArray = new List<TextureInfo>();
            
            foreach (var textureInfo in textureInfoList)
            {
                var uID = textureInfo.uTextureID;
                if (IsLocalID(uID))
                {
                    LoadLocalTexture(uID, textureInfo.nTextureIndex, textureInfo, onLodLoaded);
                }
                else if (IsNDRID(uID))
                {
                    MultiLoadNDRTexture(textureInfo, onLodLoaded);
                }
                else if (IsDiffuseGuidOnlyID(uID))
                {
                    MultiLoadDiffuseGuidOnlyTexture(textureInfo, onLodLoaded);
                }
                else if (IsRepeatTexID(uID))
                {
                    // Repeat entries load their base texture's maps; see MultiLoadRepeatTextures.
                    MultiLoadRepeatTextures(textureInfo, onLodLoaded);
                }
                else if (!IsValidID(uID))
                {
                    textureInfo.bLoadSuccess = false;
                    Debug.LogError("LoadTextures, invalid textureId, textureId = " + uID);
                }
                else
                {
                    textureInfo.bLoadSuccess = false;
                    Debug.LogError("LoadTextures, unknown texture, textureId = " + uID);
                }
            }
        }
        
        /// <summary>
        /// 使用TextureId获取TexturGuid
        /// </summary>
        public uint GetTextureIDByTextureGuid(string strTextureGuid)
        {
            // Scans every NDR record for a common texture whose diffuse guid equals
            // strTextureGuid, then the diffuse-only records. If neither matches, a diffuse-only
            // record is created, so the call always yields an id once any NDR record exists. When
            // no NDR record is registered at all it returns 0 at once, without the fallbacks.
            if (m_dicNDRID2TextureData.Count == 0)
            {
                Debug.LogError("GetTextureIDByTextureGuid is Error");
                return 0;
            }
            foreach (var kv in m_dicNDRID2TextureData)
            {
                var tData = kv.Value;
                if (tData.nType == TextureDataType.Common)
                {
                    TextureDataCommon common = (TextureDataCommon)tData;
                    if (strTextureGuid == common.strDiffuseGuid)
                    {
                        return kv.Key;
                    }
                }
            }

            uint uTextureID = GetDiffuseGuidOnlyTextureIDByDiffuseGuidd(strTextureGuid);
            if (IsValidID(uTextureID))
            {
                return uTextureID;
            }

            // 由于之前笔刷功能是只有基础DiffuseGuid，所以需要得到该texture
            uTextureID = AddDiffuseGuidOnlyTextureData("", strTextureGuid);
            return uTextureID;
        }

        /// <summary>
        /// 获取贴图名字
        /// </summary>
        public string GetTextureName(uint uID)
        {
            // Unknown or invalid ids give an empty name.
            TextureDataBase data = GetTextureDataBase(uID);
            if (data == null)
            {
                return "";
            }
            return data.strName;
        }

        /// <summary>
        /// 获取贴图名称
        /// </summary>
        public void GetTextureName(uint uID, Action<string> onFinishedCallback)
        {
            // The callback runs synchronously, before this method returns; a null callback makes
            // the call do nothing.
            if (onFinishedCallback != null)
            {
                TextureDataBase data = GetTextureDataBase(uID);
                if (data == null)
                {
                    onFinishedCallback("");
                    return;
                }
                onFinishedCallback(data.strName);
            }
        }

        /// <summary>
        /// 获取贴图数据类型
        /// </summary>
        public TextureDataType GetTextureDataType(uint uID)
        {
            // Unknown or invalid ids report TextureDataType.None, which StartLoadTexture treats as
            // an error.
            TextureDataBase data = GetTextureDataBase(uID);
            if (data == null)
            {
                return TextureDataType.None;
            }
            return data.nType;
        }

        /// <summary>
        /// 使用textureId获取jsonGuid
        /// </summary>
        public uint GetTextureIDByJsonGuid(string strJsonGuid)
        {
            // Tries the NDR jsonGuid map first, then a linear scan of local records whose stored
            // folder path equals the string exactly. Null or empty input gives 0 without any
            // lookup.
            if (String.IsNullOrEmpty(strJsonGuid))
            {
                return GetInvalidID();
            }
            
            uint textureID = GetNDRTextureIDByJsonGuid(strJsonGuid);
            if (!IsValidID(textureID))
            {
                textureID = GetLocalTextureIDByFolderPath(strJsonGuid);
            }

            return textureID;
        }

        /// <summary>
        /// 通过textureJson获取diffuseGuid 
        /// </summary>
        public string GetDiffuseGuidByTextureID(string jsonGuid)
        {
            // The argument is a jsonGuid, resolved through GetTextureIDByJsonGuid. For local
            // records the diffuse "guid" is the assetbundle file path found under the _D folder or
            // the folder itself. Missing records, non-common records and null guids all give an
            // empty string, never null.
            uint textureId = GetTextureIDByJsonGuid(jsonGuid);
            TextureDataBase data = GetTextureDataBase(textureId);
            if (data == null || data.nType != TextureDataType.Common)
            {
                return "";
            }
            
            // 4份因为 需要给GetBlendTextureData等接口使用
            // 4份因为 需要在大小地形笔刷编辑过程中 使用DiffuseGuid作为编辑中的唯一索引(因为TextureId会变)
            if (data is TextureDataLocal)
            {
                if (((TextureDataLocal)data).strDiffuseGuid != null)
                {
                    return ((TextureDataLocal)data).strDiffuseGuid;
                }
                return "";
            }
            else
            {
                var textureDataCommon = (TextureDataCommon)data;
                if (textureDataCommon.strDiffuseGuid != null)
                {
                    return textureDataCommon.strDiffuseGuid;
                }
                return "";    
            }
        }

        /// <summary>
        /// 通过textureJson获取normalGuid
        /// </summary>
        public string GetNormalGuidByTextureID(string jsonGuid)
        {
            // Same resolution as GetDiffuseGuidByTextureID; a missing record, a non-common record
            // or a null normal guid gives an empty string.
            uint textureId = GetTextureIDByJsonGuid(jsonGuid);
            TextureDataBase data = GetTextureDataBase(textureId);
            if (data == null || data.nType != TextureDataType.Common)
            {
                return "";
            }
            
            if (data.nType != TextureDataType.Common)
            {
                return "";
            }
            
            var textureDataCommon = (TextureDataCommon)data;
            if (textureDataCommon.strNormalGuid != null)
            {
                return textureDataCommon.strNormalGuid;
            }
            return "";
        }

        /// <summary>
        /// 获取贴图JsonGuid
        /// </summary>
        public string GetTextureJsonGuid(uint uID)
        {
            TextureDataBase data = GetTextureDataBase(uID);
            if (data == null)
            {
                return "";
            }

            return data.strJsonGuid;
        }

        /// <summary>
        /// Private alias of GetTextureDataBase.
        /// </summary>
        private TextureDataBase GetTextureData(uint uID)
        {
            return GetTextureDataBase(uID);
        }

        /// <summary>
        /// 通过uID获取贴图的BASE数据
        /// </summary>
        public TextureDataBase GetTextureDataBase(uint uID)
        {
            if (!IsValidID(uID))
            {
                return null;
            }
            
            if (IsLocalID(uID) && m_dicLocalID2TextureData.ContainsKey(uID))
            {
                return m_dicLocalID2TextureData[uID];
            }
            else if (IsNDRID(uID) && m_dicNDRID2TextureData.ContainsKey(uID))
            {
                return m_dicNDRID2TextureData[uID];
            }
            else if (IsDiffuseGuidOnlyID(uID) && m_dicDiffuseGuidOnlyID2TextureData.ContainsKey(uID))
            {
                return m_dicDiffuseGuidOnlyID2TextureData[uID];
            }
            else if (IsRepeatTexID(uID) && m_dicRepeatID2TextureData.ContainsKey(uID))
            {
                return m_dicRepeatID2TextureData[uID];
            }

            return null;
        }

        /// <summary>
        /// 获取混合材质, 由于接口特性，使用回调函数，不要将值返回
        /// </summary>
        public void GetBlendTextureData(uint uID, MaterialMgr.LoadBlendTextureFinishedCallback onLoadBlendTextureFinished)
        {
            if (onLoadBlendTextureFinished == null)
            {
                return;
            }

            TextureDataBase data = GetTextureDataBase(uID);
            if (data == null)
            {
                Debug.LogError("GetBlendTextureData is Error !! uID = " + uID);
                onLoadBlendTextureFinished(uID, null, GetInvalidID(), GetInvalidID());
                return;
            }
            if (data.nType != TextureDataType.Blend)
            {
                Debug.LogError("TextureDataType is  " + data.nType);
                onLoadBlendTextureFinished(uID, null, GetInvalidID(), GetInvalidID());
                return;
            }
            
            string strBlendName = data.strName;
            TextureDataBlend dataBlend = (TextureDataBlend)data;
            
            if (dataBlend.dataSurface == null)
            {
                Debug.LogError("dataBlend.dataSurface is null");
                onLoadBlendTextureFinished(uID, null, GetInvalidID(), GetInvalidID());
                return;
            }
            if (dataBlend.dataSideface == null)
            {
                Debug.LogError("dataBlend.dataSideface is null");
                onLoadBlendTextureFinished(uID, null, GetInvalidID(), GetInvalidID());
                return;
            }

            uint iDSurface = dataBlend.dataSurface.uID;
            uint iDSideface = dataBlend.dataSideface.uID;

            onLoadBlendTextureFinished(uID, strBlendName, iDSurface, iDSideface);
        }
        
        /// <summary>
        /// 获取重复材质
        /// </summary>
        public SimpleRepeatTextureData GetRepeatTextureData(uint textureId)
        {
            // The defaults form an identity transform with the id as its own base, so a caller
            // gets a usable value even when the lookup below fails.
            SimpleRepeatTextureData result = new SimpleRepeatTextureData()
            {
                textureId = textureId,
                baseTextureId = textureId,
                tilling = Vector2.one,
                offset = Vector2.zero,
                rotation = 0.0f,
                color = Color.white,
            };
            
            TextureDataBase data = GetTextureDataBase(textureId);
            if (data == null)
            {
                Debug.LogError("GetRepeatTextureData failed, textureId = " + textureId);
                return result;
            }
            if (data.nType != TextureDataType.Repeat)
            {
                Debug.LogError("TextureDataType is  " + data.nType);
                return result;
            }
            
            TextureDataRepeat dataRepeat = (TextureDataRepeat)data;
            if (dataRepeat.baseTexture == null)
            {
                Debug.LogError("dataRepeat.baseTexture is null");
                return result;
            }

            // Tiling, offset, rotation and colour are fields of the base record type, so they are
            // read through data without another cast.
            result.baseTextureId = dataRepeat.baseTexture.uID;
            result.tilling = data.tilling;
            result.offset = data.offset;
            result.rotation = data.rotation;
            result.color = data.color;
            
            return result;
        }
        
        /// <summary>
        /// 得到当前已经Load的贴图列表
        /// </summary>
        public void GetAllLoadedListTextureID(ref List<uint> listID)
        {
            if (listID == null)
            {
                listID = new List<uint>();
            }
            
            listID.Clear();

            if (m_bLocal && m_dicLocalID2TextureData.Count > 0)
            {
                foreach (var key in m_dicLocalID2TextureData.Keys)
                {
                    listID.Add(key);
                }
            }
            
            if (m_dicNDRID2TextureData.Count > 0)
            {
                foreach (var key in m_dicNDRID2TextureData.Keys)
                {
                    listID.Add(key);
                }
            }
        }

        /// <summary>
        /// 通过Tag得到当前的Texture列表, 如果没有加载的会自动加载
        /// </summary>
        public void GetNDRListTextureID(string tags, Action<List<uint>> onFinishedCallback, Action<string, Action<List<ResourceData>>> loadAllResourceDataByTags)
        {
            if (string.IsNullOrEmpty(tags) || onFinishedCallback == null)
            {
                return;
            }
            if (m_dicTags2ListIDCallback.ContainsKey(tags))
            {
                m_dicTags2ListIDCallback[tags].Add(onFinishedCallback);
                return;
            }
            
            if (m_dicTags2ListID.ContainsKey(tags))
            {
                var result = m_dicTags2ListID[tags];
                result.Sort();
                onFinishedCallback(result);
                return;
            }
            
            // Both entries must exist before the load starts, because AnalysisTextureData appends
            // straight into m_dicTags2ListID[tags] and later requests test
            // m_dicTags2ListIDCallback to decide whether to queue.
            m_dicTags2ListID[tags] = new List<uint>();
            
            m_dicTags2ListIDCallback[tags] = new List<Action<List<uint>>>();
            m_dicTags2ListIDCallback[tags].Add(onFinishedCallback);

            // The tag-to-resources query comes from the caller, so this class never chooses where
            // resource lists come from.
            loadAllResourceDataByTags(tags, (List<ResourceData> resourceDataList) => 
            {
                AnalysisTextureData(tags, resourceDataList, () =>
                {
                    List<Action<List<uint>>> arrCallback = null;
                    List<uint> result = null;
                    if (m_dicTags2ListIDCallback.ContainsKey(tags))
                    {
                        arrCallback = m_dicTags2ListIDCallback[tags];
                    }
                    
                    if (m_dicTags2ListID.ContainsKey(tags))
                    {
                        result = m_dicTags2ListID[tags];
                        result.Sort();
                    }
                    
                    if (arrCallback != null && arrCallback.Count > 0)
                    {
                        foreach (var callback in arrCallback)
                        {
                            callback?.Invoke(result);
                        }
                        
                        // Removing the queue sends later requests for this tag to the cached-list
                        // branch instead of queueing them.
                        if (m_dicTags2ListIDCallback.ContainsKey(tags))
                        {
                            m_dicTags2ListIDCallback.Remove(tags);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Records that a local folder path stands for a remote jsonGuid, but only after that
        /// jsonGuid's JSON loads and parses, and the parsed record is registered as an NDR texture
        /// as well. A path that is already bound returns at once, and the first binding is kept.
        /// </summary>
        public void BindLocalPath2Guid(string localPath, string guid, string textureName)
        {
            List<string> resourceIdList = new List<string>();
            resourceIdList.Add(guid);

            if (m_dicLocalPath2Guid.ContainsKey(localPath))
            {
                return;
            }
            
            AssetBundleLoader.Instance.GetDownLoadResource().LoadJsonDatasByJsonGuids(resourceIdList, (List<LitJson.JsonData> dicJsonData) => {
                if (dicJsonData == null)
                {
                    return;
                }
                
                // The loaded JSON list is read in the same order as resourceIdList; only index 0
                // exists here.
                for (int i = 0; i < dicJsonData.Count; i++)
                {
                    string strJsonGuid = resourceIdList[i];
                    JsonData json = dicJsonData[i];
                    string strName = textureName;
                    AnalysisTextureDataByJsonData(strJsonGuid, strName, json, (data) =>
                    {
                        if (data != null)
                        {
                            AddNDRTextureData(data, strJsonGuid);
                            m_dicLocalPath2Guid.Add(localPath, guid);
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Returns the NDR id that a local texture's folder path is bound to through
        /// BindLocalPath2Guid, or the input id when the record is missing or unbound. If the bound
        /// jsonGuid no longer resolves, GetTextureIDByJsonGuid gives 0 and that 0 is returned.
        /// </summary>
        public uint TransLocalID2NDRId(uint localTexId)
        {
            uint result = localTexId;
            
            TextureDataBase data = GetTextureData(localTexId);
            if (data == null)
            {
                return result;
            }

            //data.strJsonGuid == localPath
            if (m_dicLocalPath2Guid.ContainsKey(data.strJsonGuid))
            {
                string guid = m_dicLocalPath2Guid[data.strJsonGuid];
                result = GetTextureIDByJsonGuid(guid);
            }

            return result;
        }
        
        /// <summary>
        /// Appends the ids of a tag's resources to m_dicTags2ListID[strTags], which must already
        /// exist. Resources whose jsonGuid is already registered are appended directly; the rest
        /// are fetched in one batch request. The batch result is matched by position to
        /// listJsonGuid, and dicJsonGuidToResourceDataIndex recovers each resource's display name.
        /// </summary>
        private void AnalysisTextureData(string strTags, List<ResourceData> listResourceData, Action onFinishedCallback)
        {
            // A null resource list still runs onFinishedCallback, so the queued tag callbacks
            // always fire.
            if (listResourceData == null)
            {
                onFinishedCallback();
                return;
            }

            List<string> listJsonGuid = new List<string>();
            Dictionary<string, int> dicJsonGuidToResourceDataIndex = new Dictionary<string, int>();
            
            var len = listResourceData.Count;
            for (int i = 0; i < len; i++)
            {
                ResourceData data = listResourceData[i];
                string strJsonGuid = data.guid;
                if (m_dicJsonGuid2ID.ContainsKey(strJsonGuid))
                {
                    var uID = m_dicJsonGuid2ID[strJsonGuid];
                    m_dicTags2ListID[strTags].Add(uID);
                    continue;
                }
                
                listJsonGuid.Add(strJsonGuid);
                dicJsonGuidToResourceDataIndex[strJsonGuid] = i;
            }
            
            AssetBundleLoader.Instance.GetDownLoadResource().LoadJsonDatasByJsonGuids(listJsonGuid, dicJsonData =>
            {
                // A failed batch still completes the tag; ids added earlier from already
                // registered jsonGuids stay in the list.
                if (dicJsonData == null)
                {
                    onFinishedCallback();
                    return;
                }
                int pending = dicJsonData.Count + 1;
                Action done = () => { if (--pending == 0) onFinishedCallback(); };
                for (int i = 0; i < dicJsonData.Count; i++)
                {
                    string strJsonGuid = listJsonGuid[i];
                    JsonData json = dicJsonData[i];
                    var index = dicJsonGuidToResourceDataIndex[strJsonGuid];
                    string strName = listResourceData[index].name;
                    AnalysisTextureDataByJsonData(strJsonGuid, strName, json, (data) =>
                    {
                        if (data != null)
                        {
                            var uID = AddNDRTextureData(data, strJsonGuid);
                            m_dicTags2ListID[strTags].Add(uID);
                        }
                        done();
                    });
                }
                
                done();
            });
        }

        /// <summary>
        /// 通过jsonGuid得到id
        /// </summary>
        public void GetTextureIDByJsonGuid(string jsonGuid, string textureName, Action onFinishedCallback)
        {
            if (jsonGuid == "")
            {
                onFinishedCallback();
                return;
            }
            List<string> listJsonGuid = new List<string>();
            listJsonGuid.Add(jsonGuid);
            AssetBundleLoader.Instance.GetDownLoadResource().LoadJsonDatasByJsonGuids(listJsonGuid, dicJsonData =>
            {
                if (dicJsonData == null)
                {
                    onFinishedCallback();
                    return;
                }
                int pending = dicJsonData.Count + 1;
                Action done = () => { if (--pending == 0) onFinishedCallback(); };
                for (int i = 0; i < dicJsonData.Count; i++)
                {
                    string strJsonGuid = listJsonGuid[i];
                    JsonData json = dicJsonData[i];
                    string strName = textureName;
                    AnalysisTextureDataByJsonData(strJsonGuid, strName, json, (data) =>
                    {
                        if (data != null)
                        {
                            AddNDRTextureData(data, strJsonGuid);
                        }
                        done();
                    });
                }
                done();
            });
        }
        
        /// 遍历texture的json文件,得到uid
        private void AnalysisTextureData(string strTags, List<ResourceData> listResourceData, int nIndex, Action onFinishedCallback)
        {
            if (listResourceData == null || listResourceData.Count <= 0 || nIndex >= listResourceData.Count ||
                nIndex < 0)
            {
                if (onFinishedCallback != null)
                {
                    onFinishedCallback();
                }
                return;
            }

            ResourceData data = listResourceData[nIndex];
            string strJsonGuid = data.guid;
            string strName = data.name;

            // A jsonGuid that already has an id is appended without a fetch, and the walk moves
            // on.
            if (m_dicJsonGuid2ID.ContainsKey(strJsonGuid))
            {
                var uID = m_dicJsonGuid2ID[strJsonGuid];
                m_dicTags2ListID[strTags].Add(uID);

                nIndex += 1;
                AnalysisTextureData(strTags, listResourceData, nIndex, onFinishedCallback);
                return;
            }
            
            AssetBundleLoader.Instance.GetDownLoadResource().LoadJsonDataByJsonGuid(strJsonGuid, (json) =>
            {
                // The index advances before the null check, so a failed fetch skips that entry
                // instead of retrying it.
                nIndex += 1;
                if (json == null)
                {
                    AnalysisTextureData(strTags, listResourceData, nIndex, onFinishedCallback);
                    return;
                }

                AnalysisTextureDataByJsonData(strJsonGuid, strName, json, (data) =>
                {
                    if (data != null)
                    {
                        var uID = AddNDRTextureData(data, strJsonGuid);
                        m_dicTags2ListID[strTags].Add(uID);
                    }
                    
                    AnalysisTextureData(strTags, listResourceData, nIndex, onFinishedCallback);
                });
            });
        }
        
        /// <summary>
        /// 通过json数据解析贴图
        /// </summary>
        private void AnalysisTextureDataByJsonData(string strJsonGuid, string strName, JsonData json, Action<TextureDataBase> onFinishedCallback)
        {
            if (onFinishedCallback == null)
            {
                return;
            }
            if (json == null)
            {
                onFinishedCallback(null);
                return;
            }
            
            if (!json.ContainsKey("TerraTexture"))
            {
                onFinishedCallback(null);
                return;
            }

            if (json["TerraTexture"].ContainsKey("data"))
            {
                onFinishedCallback(AnalysisTextureDataCommonByJsonData(strJsonGuid, strName, json["TerraTexture"]["data"]));
            }
            if (json["TerraTexture"].ContainsKey("CustomBlendMaterialData"))
            {
                AnalysisTextureDataBlendByJsonData(strJsonGuid, strName, json["TerraTexture"]["CustomBlendMaterialData"], onFinishedCallback);
            }
        }
        
        /// <summary>
        /// 通过json数据解析Common
        /// </summary>
        private TextureDataCommon AnalysisTextureDataCommonByJsonData(string strJsonGuid, string strName, JsonData json)
        {
            TextureDataCommon dataCommon = new TextureDataCommon();
            dataCommon.nType = TextureDataType.Common;
            dataCommon.strJsonGuid = strJsonGuid;
            dataCommon.strName = strName;
            if (json.ContainsKey("name"))
            {
                dataCommon.strName = json["name"].AsString;
            }
            if (json.ContainsKey("uid"))
            {
                dataCommon.strDiffuseGuid = json["uid"].AsString;
            }
            else
            {
                dataCommon.strDiffuseGuid = null;
            }

            if (json.ContainsKey("specular"))
            {
                dataCommon.strSpecularGuid = json["specular"].AsString;
            }
            else
            {
                dataCommon.strSpecularGuid = null;
            }

            if (json.ContainsKey("normal"))
            {
                dataCommon.strNormalGuid = json["normal"].AsString;
            }
            else
            {
                dataCommon.strNormalGuid = null;
            }
            
            return dataCommon;
        }
        
        /// <summary>
        /// 通过json数据解析Repeat
        /// </summary>
        public void AnalysisTextureDataRepeatByJsonData(string strJsonGuid, string strName, JsonData json, Action<TextureDataBase> onFinishedCallback)
        {
            if (onFinishedCallback == null)
            {
                return;
            }
            TextureDataRepeat data = new TextureDataRepeat();
            data.nType = TextureDataType.Repeat;
            data.strJsonGuid = strJsonGuid;
            data.strName = strName;
            
            // 获取大小
            if (!json.ContainsKey("tillingX") || !json.ContainsKey("tillingY"))
            {
                Debug.LogError("tilling is null   strName" + strName);
                onFinishedCallback(null);
                return;
            }
            data.tilling = new Vector2(json["tillingX"].AsFloat, json["tillingY"].AsFloat);

            // 获取偏移
            if (!json.ContainsKey("offsetX") || !json.ContainsKey("offsetY"))
            {
                Debug.LogError("offset is null  strName" + strName);
                onFinishedCallback(null);
                return;
            }
            data.offset = new Vector2(json["offsetX"].AsFloat, json["offsetY"].AsFloat);

            // 获取旋转
            if (!json.ContainsKey("rotation"))
            {
                Debug.LogError("rotation is null  strName" + strName);
                onFinishedCallback(null);
                return;
            }
            data.rotation = json["rotation"].AsFloat;

            // 获取颜色
            if (json.ContainsKey("colorR") && json.ContainsKey("colorG") && json.ContainsKey("colorB"))
            {
                float r = json["colorR"].AsFloat;
                float g = json["colorG"].AsFloat;
                float b = json["colorB"].AsFloat;
                data.color = new Color(r, g, b);
            }
            else
            {
                data.color = Color.white;
            }
            
            if (!json.ContainsKey("BaseJsonGuid"))
            {
                Debug.LogError("BaseJsonGuid is null  strJsonGuid = " + strJsonGuid + "  strName" + strName);
                onFinishedCallback(null);
                return;
            }
            var strRepeatJsonGuid = json["BaseJsonGuid"].AsString;
            var strRepeatName = json["BaseName"].AsString;
            // An empty base jsonGuid is rejected, because the base lookup would give the invalid
            // id anyway.
            if (string.IsNullOrEmpty(strRepeatJsonGuid))
            {
                Debug.LogError("BaseJsonGuid is IsNullOrEmpty  strJsonGuid = " + strJsonGuid + "  strName" + strName);
                onFinishedCallback(null);
                return;
            }

            AddRepeatTextureByJsonGuidOrReleative(strRepeatJsonGuid, data.tilling, data.offset, data.rotation, data.color, repeatUID =>
            {
                if (!IsValidID(repeatUID))
                {
                    onFinishedCallback(null);
                    return;
                }

                TextureDataRepeat repeatData = GetTextureData(repeatUID) as TextureDataRepeat;
                if (repeatData == null)
                {
                    onFinishedCallback(null);
                    return;
                }

                data.strJsonGuid = repeatData.strJsonGuid;
                data.baseTexture = repeatData.baseTexture;
                data.uID = repeatData.uID;
                onFinishedCallback(data);
            });
        }
        
        /// <summary>
        /// 通过json数据解析Blend
        /// </summary>
        public void AnalysisTextureDataBlendByJsonData(string strJsonGuid, string strName, JsonData json, Action<TextureDataBase> onFinishedCallback)
        {
            if (onFinishedCallback == null)
            {
                return;
            }
            TextureDataBlend data = new TextureDataBlend();
            data.nType = TextureDataType.Blend;
            data.strJsonGuid = strJsonGuid;
            data.strName = strName;
            
            bool bSurface = false;
            bool bSideface = false;
            // Surface
            AnalysisTextureDataBlendSubByJsonData("Surface", strJsonGuid, strName, json, (dataSurface) =>
            {
                bSurface = true;
                data.dataSurface = dataSurface;
                if (bSideface)
                {
                    onFinishedCallback(data);
                }
            });
            // Sideface
            AnalysisTextureDataBlendSubByJsonData("Sideface", strJsonGuid, strName, json, (dataSideface) => 
            {
                bSideface = true;
                data.dataSideface = dataSideface;
                if (bSurface)
                {
                    onFinishedCallback(data);
                }
            });
        }

        /// <summary>
        /// 通过json数据解析Blend的子项
        /// </summary>
        private void AnalysisTextureDataBlendSubByJsonData(string strKey, string strJsonGuid, string strName, JsonData json, Action<TextureDataBase> onFinishedCallback)
        {
            if (!json.ContainsKey(strKey + "JsonGuid"))
            {
                Debug.LogError(strKey + "JsonGuid is null  strJsonGuid = " + strJsonGuid + "  strName" + strName);
                onFinishedCallback(null);
                return;
            }
            // 构造子项贴图
            var strSubJsonGuid = json[strKey + "JsonGuid"].AsString;
            var strSubeName = json[strKey + "Name"].AsString;
            if (string.IsNullOrEmpty(strSubJsonGuid))
            {
                Debug.LogError(strKey + "JsonGuid is IsNullOrEmpty  strJsonGuid = " + strJsonGuid + "  strName" + strName);
                onFinishedCallback(null);
                return;
            }
            
            // Reusing the registered record keeps a face and the standalone texture with the same
            // jsonGuid as one object and one id.
            if (m_dicJsonGuid2ID.ContainsKey(strSubJsonGuid))
            {
                var uId = m_dicJsonGuid2ID[strSubJsonGuid];
                if (m_dicNDRID2TextureData.ContainsKey(uId))
                {
                    var dataSub = m_dicNDRID2TextureData[uId];
                    onFinishedCallback(dataSub);
                    return;
                }
            }
    
            // PRO RES
            if (!StringUtils.IsGuid(strSubJsonGuid))
            {
                var dataSub = GetLocalTextureDataByFolderPath(strSubJsonGuid);
                onFinishedCallback(dataSub);
                return;
            }
            
            AssetBundleLoader.Instance.GetDownLoadResource().LoadJsonDataByJsonGuid(strSubJsonGuid, (jsonSub) =>
            {
                if (jsonSub == null)
                {
                    Debug.LogError("LoadTextureJsonByJsonGuid is Error  strJsonGuid = " + strJsonGuid + "  strName" +
                                   strName);
                    onFinishedCallback(null);
                    return;
                }
                AnalysisTextureDataByJsonData(strSubJsonGuid, strSubeName, jsonSub, (dataSub) =>
                {
                    if (dataSub == null)
                    {
                        Debug.LogError("AnalysisTextureDataByJsonData is Error  strJsonGuid = " + strJsonGuid +
                                       "  strName" + strName);
                        onFinishedCallback(null);
                        return;
                    }

                    onFinishedCallback(dataSub);
                });
            });
        }

        /// <summary>
        /// 开始加载贴图-接口
        /// </summary>
        public void StartLoadTexture(uint uID, string strName)
        {
            if (m_dicTextureLoadStateData.ContainsKey(uID))
            {
                return;
            }
            var dataLoadState = new TextureLoadStateData();
            dataLoadState.nType = TextureLoadStateType.None;
            dataLoadState.uID = uID;
            dataLoadState.strName = strName;
            dataLoadState.fStartLoadTime = Time.time;
            
            TextureDataType nTextureDataType = GetTextureDataType(uID);
            switch (nTextureDataType)
            {
                case TextureDataType.None:
                    Debug.LogError("nTextureDataType is None  uID = " + uID);
                    dataLoadState.nType = TextureLoadStateType.Error;
                    // TextureLoadStateData is a struct, so every state change writes the captured
                    // copy back into the dictionary; changing dataLoadState alone would not show
                    // to GetLoadTextureStateData.
                    m_dicTextureLoadStateData[uID] = dataLoadState;
                    break;
                case TextureDataType.Common:
                    TextureInfo info = new TextureInfo();
                    info.uTextureID = uID;
                    info.name = strName;
                    dataLoadState.nType = TextureLoadStateType.Loading;
                    m_dicTextureLoadStateData[uID] = dataLoadState;
                    // LoadTexture fills info and reports through the callback, which may run
                    // later; the Loading state stored above is what callers see until then.
                    LoadTexture(uID, 0, info, (textureIndex, infoLoad) =>
                    {
                        if (!infoLoad.bLoadSuccess)
                        {
                            dataLoadState.nType = TextureLoadStateType.Error;
                            m_dicTextureLoadStateData[uID] = dataLoadState;
                            return;
                        }
                        dataLoadState.nType = TextureLoadStateType.Loaded;
                        m_dicTextureLoadStateData[uID] = dataLoadState;
                    });
                    break;
                case TextureDataType.Blend:
                    dataLoadState.nType = TextureLoadStateType.Loading;
                    m_dicTextureLoadStateData[uID] = dataLoadState;
                    GetBlendTextureData(uID, (uBlendID, strBlendName, uSurfaceID, uSidefaceID) =>
                    {
                        // GetBlendTextureData reports the invalid id for both faces on any
                        // failure, so checking the face ids covers every error it can report.
                        if (!IsValidID(uSurfaceID) || !IsValidID(uSidefaceID))
                        {
                            dataLoadState.nType = TextureLoadStateType.Error;
                            m_dicTextureLoadStateData[uID] = dataLoadState;
                            return ;
                        }

                        TextureInfo surfaceInfo = new TextureInfo();
                        surfaceInfo.uTextureID = uSurfaceID;
                        surfaceInfo.name = GetTextureName(uSurfaceID);
                        // The sideface load starts only from the surface callback, so the state
                        // reaches Loaded only after both maps load.
                        LoadTexture(uSurfaceID, 0, surfaceInfo, (nIndexSurface, infoSurface) => {
                            if (!infoSurface.bLoadSuccess)
                            {
                                dataLoadState.nType = TextureLoadStateType.Error;
                                m_dicTextureLoadStateData[uID] = dataLoadState;
                                return ;
                            }
                            TextureInfo sidefaceInfo = new TextureInfo();
                            sidefaceInfo.uTextureID = uSidefaceID;
                            sidefaceInfo.name = GetTextureName(uSidefaceID);
                            LoadTexture(uSidefaceID, 0, sidefaceInfo, (nIndexSideface, infoSideface) => {
                                if (!infoSideface.bLoadSuccess)
                                {
                                    dataLoadState.nType = TextureLoadStateType.Error;
                                    m_dicTextureLoadStateData[uID] = dataLoadState;
                                    return ;
                                }
                                dataLoadState.nType = TextureLoadStateType.Loaded;
                                m_dicTextureLoadStateData[uID] = dataLoadState;
                            });
                        });
                    });
                    break;
            }
        }

        /// <summary>
        /// 获取贴图加载状态
        /// </summary>
        public bool GetLoadTextureStateData(uint uID, ref TextureLoadStateData data)
        {
            if (!m_dicTextureLoadStateData.ContainsKey(uID))
            {
                return false;
            }
            data = m_dicTextureLoadStateData[uID];
            return true;
        }
        
        /// <summary>
        /// 设置贴图加载状态错误
        /// </summary>
        public void SetLoadTextureStateError(uint uID)
        {
            // Only ids that already have a state are changed; the struct copy is edited and stored
            // back.
            if (!m_dicTextureLoadStateData.ContainsKey(uID))
            {
                return;
            }
            var data = m_dicTextureLoadStateData[uID];
            data.nType = TextureLoadStateType.Error;
            m_dicTextureLoadStateData[uID] = data;
        }

        /// <summary>
        /// 重新加载贴图
        /// </summary>
        public void ReLoadTexture(uint uID, string strName)
        {
            // Removing the state first lets StartLoadTexture pass its "already started" check and
            // begin again.
            if(m_dicTextureLoadStateData.ContainsKey(uID))
            {
                m_dicTextureLoadStateData.Remove(uID);
            }
            StartLoadTexture(uID, strName);
        }

        /// <summary>
        /// Lists every texture guid behind an id. Blend ids contribute both faces' guids, and
        /// repeat ids contribute their base texture's guids. An invalid id is logged and gives null
        /// rather than an empty list.
        /// </summary>
        private List<string> GetTextureList(uint uID)
        {
            if (!IsValidID(uID))
            {
                Debug.LogError("LoadTexture is Error");
                return null;
            }

            TextureDataBase dataBase = GetTextureDataBase(uID);

            List<string> result = new List<string>();
            GetTextureListByDataBase(dataBase, ref result);
            return result;
        }

        /// <summary>
        /// Recurses through the record graph: common adds its non-empty diffuse, specular and
        /// normal guids in that order; blend recurses into surface then sideface; repeat looks up
        /// its base record by id and recurses into it. Other types add nothing.
        /// </summary>
        private void GetTextureListByDataBase(TextureDataBase dataBase, ref List<string> textureList)
        {
            TextureDataType textureDataType = dataBase.nType;
            switch (textureDataType)
            {
                case TextureDataType.Common:
                {
                    TextureDataCommon commonData = (TextureDataCommon)dataBase;
                    if (commonData.strDiffuseGuid != null && commonData.strDiffuseGuid != "")
                    {
                        textureList.Add(commonData.strDiffuseGuid);
                    }
                    if (commonData.strSpecularGuid != null && commonData.strSpecularGuid != "")
                    {
                        textureList.Add(commonData.strSpecularGuid);
                    }
                    if (commonData.strNormalGuid != null && commonData.strNormalGuid != "")
                    {
                        textureList.Add(commonData.strNormalGuid);
                    }
                }
                    break;
                case TextureDataType.Blend:
                {
                    TextureDataBlend blendData = (TextureDataBlend) dataBase;
                    GetTextureListByDataBase(blendData.dataSurface, ref textureList);
                    GetTextureListByDataBase(blendData.dataSideface, ref textureList);
                }
                    break;
                case TextureDataType.Repeat:
                {
                    TextureDataRepeat repeatData = (TextureDataRepeat) dataBase;
                    TextureDataBase baseData = GetTextureData(repeatData.baseTexture.uID);
                    GetTextureListByDataBase(baseData, ref textureList);
                }
                    break;
            }
        }
        
        /// <summary>
        /// Guid-shaped input is used as is, and anything else is taken as a path relative to the
        /// local texture folder. For example "Rock" becomes LOCAL_TEXTURE_PATH + "Rock", which
        /// matches a local record only if its stored folder path is exactly that string.
        /// </summary>
        public uint GetTextureIdByJsonGuidOrReleativePath(string jsonGuidOrReleativePath)
        {
            string path;
            // ndr
            if (StringUtils.IsGuid(jsonGuidOrReleativePath))
            {
                path = jsonGuidOrReleativePath;
            }
            // local
            else
            {
                path = LOCAL_TEXTURE_PATH + jsonGuidOrReleativePath;
            }

            return GetTextureIDByJsonGuid(path);
        }

        /// <summary>
        /// Inverse of GetTextureIdByJsonGuidOrReleativePath: everything up to and including the
        /// local texture folder prefix is removed. For example ".../LocalTextures/Rock" gives
        /// "Rock", while an NDR jsonGuid, which has no such prefix, comes back unchanged.
        /// </summary>
        public string GetJsonGuidOrReleativePath(uint textureId)
        {
            var path = GetTextureJsonGuid(textureId);
            var index = path.IndexOf(LOCAL_TEXTURE_PATH);
            if (index != -1)
            {
                path = path.Substring(index + LOCAL_TEXTURE_PATH.Length);
            }
            return path;
        }

        // call back textureId != unityTexture != uniyTextureId Instance
        public void AddTextureByJsonGuidOrReleative(string jsonGuidOrReleativePath, string textureName, Action<uint> callback)
        {
            // Empty input gives the invalid id immediately. Guid-shaped input is registered from
            // its JSON when needed, which may finish later; a relative path only looks up an
            // existing local record, never creates one, and gives 0 when nothing matches.
            if (string.IsNullOrEmpty(jsonGuidOrReleativePath))
            {
                callback.Invoke(GetInvalidID());
                return;
            }
            // ndr
            if (StringUtils.IsGuid(jsonGuidOrReleativePath))
            {
                AddTextureByJsonGuid(jsonGuidOrReleativePath, textureName, callback);
            }
            // local
            else
            {
                var textureId = GetLocalTextureIDByFolderPath(LOCAL_TEXTURE_PATH + jsonGuidOrReleativePath);
                callback(textureId);
            }
        }

        /// <summary>
        /// Resolves the base texture and then adds or reuses a repeat variant of it. An invalid
        /// base id is passed straight through.
        /// </summary>
        public void AddRepeatTextureByJsonGuidOrReleative(string jsonGuidOrReleativePath, Vector2 tilling, Vector2 offset, float rotation, Color color, Action<uint> callback)
        {
            AddTextureByJsonGuidOrReleative(jsonGuidOrReleativePath, "", uBaseId =>
            {
                if (!IsValidID(uBaseId))
                {
                    callback?.Invoke(uBaseId);
                    return;
                }

                // Exact neutral values (tiling 1×1, zero offset and rotation, white) need no
                // variant, so the base id itself is returned and no repeat record is created.
                if (tilling.x == 1 && tilling.y == 1 && offset.x == 0 && offset.y == 0 && rotation == 0 && color == Color.white)
                {
                    callback?.Invoke(uBaseId);
                    return;
                }
                
                uint uRepeatTextureID = 0;
                // For example, base 1000000003 with tiling (2,2) reuses an existing repeat record
                // of that base with the same values, or else stores a new one with the next free
                // id from 300000 upward.
                AddRepeatTextureData(uBaseId, tilling, offset, rotation, color, out uRepeatTextureID);
                callback?.Invoke(uRepeatTextureID);
            });
        }
        
        /// <summary>
        /// The outputs are set to neutral values first, so a false return for an unknown id still
        /// leaves usable defaults in the caller's variables.
        /// </summary>
        public bool GetTexProperty(uint uid, ref Vector2 tilling, ref Vector2 offset, ref float rotation, ref Color color)
        {
            tilling = new Vector2(1.0f, 1.0f);
            offset = new Vector2(0.0f, 0.0f);
            rotation = 0.0f;
            color = Color.white;
            
            TextureDataBase data = GetTextureData(uid);
            if (data == null)
            {
                return false;
            }

            tilling = data.tilling;
            offset = data.offset;
            rotation = data.rotation;
            color = data.color;

            return true;
        }
        
        /// <summary>
        /// Copies the shared properties into a TextureProperty. None and blend records give null.
        /// For repeat records uBaseId is replaced with the base texture's id; for the other types
        /// it equals the texture's own id.
        /// </summary>
        public TextureProperty GetTextureInfo(uint uid)
        {
            TextureDataBase data = GetTextureData(uid);
            if (data == null || data.nType == TextureDataType.None || data.nType == TextureDataType.Blend)
            {
                return null;
            }
            TextureProperty result = new TextureProperty();

            result.strJsonGuid = data.strJsonGuid;
            result.strName = data.strName;
            result.uId = data.uID;
            result.uBaseId = data.uID;
            result.tilling = data.tilling;
            result.offset = data.offset;
            result.rotation = data.rotation;
            result.color = data.color;

            if (data.nType == TextureDataType.Repeat)
            {
                result.uBaseId = ((TextureDataRepeat)data).baseTexture.uID;
            }

            return result;
        }
        #endregion

        #region DiffuseGuidOnly

        /// DiffuseGuidOnly贴图ID相关
        private const uint START_DIFFUSE_GUID_ONLY_ID = 200000;
        /// <summary>
        /// The bound is exclusive in IsDiffuseGuidOnlyID and GetNewDiffuseGuidOnlyID, so usable ids
        /// are 200000–299998.
        /// </summary>
        private const uint MAX_DIFFUSE_GUID_ONLY_ID = 299999;
        /// <summary>
        /// Allocation cursor: the search for a free id starts here, and it only moves forward.
        /// </summary>
        private uint m_uCurDiffuseGuidOnlyID = START_DIFFUSE_GUID_ONLY_ID;
        /// <summary>
        /// Diffuse-only records are common records whose jsonGuid is the diffuse texture guid
        /// itself; they stand for textures that have only a diffuse guid and no JSON.
        /// </summary>
        private readonly Dictionary<uint, TextureDataBase> m_dicDiffuseGuidOnlyID2TextureData = new Dictionary<uint, TextureDataBase>();

        /// <summary>
        /// 是否有效
        /// </summary>
        private bool IsDiffuseGuidOnlyID(uint uID)
        {
            return START_DIFFUSE_GUID_ONLY_ID <= uID && uID < MAX_DIFFUSE_GUID_ONLY_ID;
        }

        /// <summary>
        /// 得到新的ID
        /// </summary>
        private uint GetNewDiffuseGuidOnlyID()
        {
            // Returns the first free id at or after the cursor, and the cursor moves to it but not
            // past it. The id is only reserved once a record is stored, so two calls without a
            // store in between return the same id; both callers store immediately. Ids below the
            // cursor are never searched again, and a full range gives 0.
            for (uint k = m_uCurDiffuseGuidOnlyID; k < MAX_DIFFUSE_GUID_ONLY_ID; k++)
            {
                if (!m_dicDiffuseGuidOnlyID2TextureData.ContainsKey(k))
                {
                    m_uCurDiffuseGuidOnlyID = k;
                    return k;
                }
            }

            Debug.LogError("GetNewDiffuseGuidOnlyID is Error");
            return 0;
        }
        
        /// <summary>
        /// 添加DiffuseGuidOnly贴图数据
        /// </summary>
        private uint AddDiffuseGuidOnlyTextureData(string strName, string strDiffuseGuid)
        {
            Debug.LogError("DiffuseTexture need Json ! DiffuseGuid = " + strDiffuseGuid);
            var uID = GetNewDiffuseGuidOnlyID();
            TextureDataCommon common = new TextureDataCommon();
            common.nType = TextureDataType.Common;
            common.strName = strName;
            // strJsonGuid holds the diffuse guid, which is what
            // GetDiffuseGuidOnlyTextureIDByDiffuseGuidd matches on.
            common.strJsonGuid = strDiffuseGuid;
            common.strDiffuseGuid = strDiffuseGuid;
            common.uID = uID;
            m_dicDiffuseGuidOnlyID2TextureData[uID] = common;
            return uID;
        }

        /// 使用strDiffuseGuid获取对应的DiffuseGuidOnly的TextureID
        private uint GetDiffuseGuidOnlyTextureIDByDiffuseGuidd(string strDiffuseGuid)
        {
            // Linear scan matching strJsonGuid, which holds the diffuse guid for these records;
            // the first match in dictionary order wins.
            if (m_dicDiffuseGuidOnlyID2TextureData.Count <= 0)
            {
                return GetInvalidID();
            }
            foreach (var kv in m_dicDiffuseGuidOnlyID2TextureData)
            {
                var tData = kv.Value;
                if (tData.strJsonGuid == strDiffuseGuid)
                {
                    return kv.Key;
                }
            }
            return GetInvalidID();
        }
        
        /// <summary>
        /// 从指定的Id添加DiffuseGuidOnly贴图数据
        /// </summary>
        private string AddDiffuseGuidOnlyTextureData(uint uTextureID, string strName, string strDiffuseGuid, out uint uNewTextureID)
        {
            uint textureID = GetDiffuseGuidOnlyTextureIDByDiffuseGuidd(strDiffuseGuid);
            if (!IsValidID(textureID))
            {
                if (!m_dicDiffuseGuidOnlyID2TextureData.ContainsKey(uTextureID))
                {
                    textureID = uTextureID;
                }
                else
                {
                    textureID = GetNewDiffuseGuidOnlyID();
                }
                TextureDataCommon common = new TextureDataCommon();
                common.nType = TextureDataType.Common;
                common.strName = strName;
                common.strJsonGuid = strDiffuseGuid;
                common.strDiffuseGuid = strDiffuseGuid;
                common.uID = textureID;
                m_dicDiffuseGuidOnlyID2TextureData[textureID] = common;
            }
            uNewTextureID = textureID;
            return null;
        }
        
        /// <summary>
        /// 加载DiffuseGuidOnly的贴图-回调用
        /// </summary>
        private void LoadDiffuseGuidOnlyTexture(uint textureId, int textureIndex, TextureInfo textureInfo, MaterialMgr.LoadTextureFinishedCallback onFinishedCallback)
        {
            // Only common records can be loaded; anything else reports failure through the
            // callback at once.
            var textureData = GetTextureDataBase(textureId);
            if (textureData == null || textureData.nType != TextureDataType.Common)
            {
                Debug.LogError("LoadDiffuseGuidOnlyTexture failed, invalid textureId, textureId = " + textureId);
                textureInfo.bLoadSuccess = false;
                onFinishedCallback(textureIndex, textureInfo);
                return;
            }
            // For diffuse-only records the jsonGuid is the texture guid, so it is loaded directly
            // as an NDR texture and only the diffuse map is set.
            var diffuseGuid = textureData.strJsonGuid;


            AssetBundleLoader.Instance.GetDownLoadResource().LoadTextureFromNDR(diffuseGuid, diffuse =>
            {
                if (diffuse == null)
                {
                    Debug.LogError("LoadDiffuseGuidOnlyTexture failed, diffuseGuid = " + diffuseGuid);
                    textureInfo.bLoadSuccess = false;
                    onFinishedCallback(textureIndex, textureInfo);
                    return;
                }
                textureInfo.diffuse = diffuse;
                textureInfo.bLoadSuccess = true;
                onFinishedCallback(textureIndex, textureInfo);
            });


               
        }

        /// <summary>
        /// Batch form: invalid entries are marked failed and skipped. textureIndexList maps each
        /// position in the compacted request back to its TextureInfo. For example, entries [A
        /// (bad), B, C] request [B, C] with indexes [1, 2], so result 1 fills entry 2. If nothing
        /// is requestable, callback runs at once.
        /// </summary>
        private void LoadDiffuseGuidOnlyTextures(List<TextureInfo> textureInfoList, Action callback)
        {
            List<string> diffuseGuidList = new List<string>();
            List<int> textureIndexList = new List<int>();
            
            var textureInfoCount = textureInfoList.Count;
            for (int i = 0; i < textureInfoCount; i++)
            {
                var textureInfo = textureInfoList[i];
                var textureId = textureInfo.uTextureID;
                var textureData = GetTextureDataBase(textureId);
                if (textureData == null || textureData.nType != TextureDataType.Common)
                {
                    Debug.LogError("LoadDiffuseGuidOnlyTexture failed, invalid textureId, textureId = " + textureId);
                    textureInfo.bLoadSuccess = false;
                    continue;
                }
                
                var diffuseGuid = textureData.strJsonGuid;
                if (String.IsNullOrEmpty(diffuseGuid))
                {
                    Debug.LogError("LoadDiffuseGuidOnlyTexture failed, strDiffuseGuid is null or empty.");
                    textureInfo.bLoadSuccess = false;
                    continue;
                }
            
                diffuseGuidList.Add(diffuseGuid);
                textureIndexList.Add(i);
            }

            if (diffuseGuidList.Count == 0)
            {
                callback();
                return;
            }
            
            AssetBundleLoader.Instance.GetDownLoadResource().LoadTexturesFromNDR(diffuseGuidList, textureList =>
            {
                var loadTextureCount = textureList.Count;
                for (int i = 0; i < loadTextureCount; i++)
                {
                    if (textureList[i] == null)
                    {
                        Debug.LogError("LoadDiffuseGuidOnlyTexture failed, diffuseGuid = " + diffuseGuidList[i]);
                        continue;
                    }
                    var textureInfo = textureInfoList[textureIndexList[i]];
                    textureInfo.diffuse = textureList[i];
                    textureInfo.bLoadSuccess = true;
                }

                callback();
            });
        }

        /// <summary>
        /// Same load as LoadDiffuseGuidOnlyTexture, but the index reported comes from the
        /// TextureInfo's own nTextureIndex.
        /// </summary>
        private void MultiLoadDiffuseGuidOnlyTexture(TextureInfo textureInfo, MaterialMgr.LoadTextureFinishedCallback onLodLoaded)
        {
            var textureId = textureInfo.uTextureID;
            var textureIndex = textureInfo.nTextureIndex;
            var textureData = GetTextureDataBase(textureId);
            if (textureData == null || textureData.nType != TextureDataType.Common)
            {
                Debug.LogError("LoadDiffuseGuidOnlyTexture failed, invalid textureId, textureId = " + textureId);
                textureInfo.bLoadSuccess = false;
                onLodLoaded(textureIndex, textureInfo);
                return;
            }
            var diffuseGuid = textureData.strJsonGuid;
            
            AssetBundleLoader.Instance.GetDownLoadResource().LoadTextureFromNDR(diffuseGuid, texture =>
            {
                if (texture == null)
                {
                    Debug.LogError("LoadDiffuseGuidOnlyTexture failed, diffuseGuid = " + diffuseGuid);
                    textureInfo.bLoadSuccess = false;
                    onLodLoaded(textureIndex, textureInfo);
                    return;
                }
                textureInfo.diffuse = texture;
                textureInfo.bLoadSuccess = true;
                onLodLoaded(textureIndex, textureInfo);
            });
        }
        #endregion

        #region 本地贴图-ZBrush资源

        /// 本地贴图ID相关
        private const uint START_LOCAL_ID = 1;
        /// <summary>
        /// The bound is exclusive, so local ids run 1–99998.
        /// </summary>
        private const uint MAX_LOCAL_ID = 99999;
        /// <summary>
        /// Gates whether GetAllLoadedListTextureID includes local ids; it starts false.
        /// </summary>
        private bool m_bLocal;
        /// <summary>
        /// Allocation cursor for local ids; it only moves forward.
        /// </summary>
        private uint m_uCurLocalID = START_LOCAL_ID;
        private readonly Dictionary<uint, TextureDataBase> m_dicLocalID2TextureData = new Dictionary<uint, TextureDataBase>();
        // 通过文件夹索引uID
        private Dictionary<string, List<uint>> m_dicLocalPath2ListID = new Dictionary<string, List<uint>>();
        // 保存Local贴图对应标记
        private Dictionary<uint, string> m_dicID2Tag = new Dictionary<uint, string>();

        /// <summary>
        /// 初始化Local
        /// </summary>
        private void InitLocal()
        {
            // Scans the local texture folder against the tag tree for textures. The root tag's
            // list ends up holding every local id, and each child tag's list is recorded inside
            // LoadLocalTextureData.
            m_bLocal = TerrainFactoryPlugin.FactoryConfig.Instance.UseLocalTextures;
            string path = Application.dataPath;
            int nIndex = path.LastIndexOf("/");
            string basePath = path.Substring(0, nIndex);
            var nodeData = TerrainRepNodeDataManager.GetInstance().GetTagData(RepNodeType.Texture);
            List<uint> eachLstTexture = new List<uint>();
            LoadLocalTextureData(GetLocalTextureFolderPath(), nodeData, ref eachLstTexture);
            m_dicLocalPath2ListID[nodeData.strTag] = eachLstTexture;
        }

        /// <summary>
        /// 得到指定Uid的详细信息
        /// 返回TRUE表示找到uid, 否则失败
        /// </summary>
        public bool GetLocalTextureDetailByUid(uint uid, ref TextureDataLocal copyTextureData, ref string strTag)
        {
            // Returns false unless the id is a local id with both a record and a tag. On success
            // the caller gets a Clone of the record rather than the stored instance, together with
            // its tag.
            if (!IsLocalID(uid))
            {
                return false;
            }
            
            if (!m_dicLocalID2TextureData.ContainsKey(uid)
                || !m_dicID2Tag.ContainsKey(uid))
            {
                return false;
            }
            TextureDataLocal dataLocal = (TextureDataLocal)m_dicLocalID2TextureData[uid];
            copyTextureData = dataLocal.Clone();
            strTag = m_dicID2Tag[uid];
            
            return true;
        }

        /// <summary>
        /// 设置提交，需要将物理文件copy资源库
        /// </summary>
        public void SetLocalTextureSubmit(uint uid)
        {
            // Marks the stored record in place; unknown or non-local ids are ignored.
            if (!IsLocalID(uid))
            {
                return;
            }
            
            if (!m_dicLocalID2TextureData.ContainsKey(uid))
            {
                return;
            }
            TextureDataLocal dataLocal = (TextureDataLocal)m_dicLocalID2TextureData[uid];
            dataLocal.isSubmit = true;
        }

        /// <summary>
        /// 获取是否submit， 用于判断是否将物理文件copy资源库
        /// </summary>
        public bool GetLocalIsSubmit(uint uid)
        {
            // Non-local and unknown ids report true, so only registered local records that were
            // never submitted report false.
            if (!IsLocalID(uid))
            {
                return true;
            }
            
            if (!m_dicLocalID2TextureData.ContainsKey(uid))
            {
                return true;
            }
            TextureDataLocal dataLocal = (TextureDataLocal)m_dicLocalID2TextureData[uid];
            return dataLocal.isSubmit;
        }

        /// <summary>
        /// 通过Tag得到本地贴图列表
        /// </summary>
        public void GetLocalListTextureID(string tags, Action<List<uint>> onFinishedCallback)
        {
            // Answers synchronously. The stored list itself is passed on, not a copy, and an
            // unknown tag gets a new empty list.
            List<uint> result = new List<uint>();
            if (m_dicLocalPath2ListID.ContainsKey(tags))
            {
                result = m_dicLocalPath2ListID[tags];
            }
            onFinishedCallback(result);
        }

        /// <summary>
        /// 获取本地贴图文件夹路径
        /// </summary>
        public string GetLocalTextureFolderPath()
        {
            // Backslashes become forward slashes so that scanned folder paths use the same
            // separators as the paths stored in records.
            return LOCAL_TEXTURE_PATH.Replace('\\', '/');
        }

        /// <summary>
        /// 加载本地贴图文件夹中的贴图数据
        /// </summary>
        private void LoadLocalTextureData(string releativePath, RepNodeData nodeData, ref List<uint> lstTexutreUid)
        {
            string path = releativePath;
            if (!Directory.Exists(path))
            {
                return;
            }

            if (nodeData.listChild == null || nodeData.listChild.Count == 0)
            {
                foreach (string folder in Directory.GetDirectories(path))
                {
                    TextureDataLocal data = new TextureDataLocal();
                    data.nType = TextureDataType.Common;
                    // The normalised folder path is the local record's identity; lookups by folder
                    // path compare against this exact string.
                    string folderPath = folder.Replace("\\", "/");
                    data.strJsonGuid = folderPath;
                    string[] arrPath = folderPath.Split(new char[] { '/' });
                    string folderName = arrPath[arrPath.Length - 1];
                    string strName = "";
                    string strTag = "";
                    if (!LocalResFolderStandard.AnalysisFloderAndGetResDetail(folderName, ref strName, ref strTag))
                    {
                        continue;
                    }

                    data.strName = strName;
                    data.strTag = strTag;
                    data.strDiffuseGuid = null;
                    data.strSpecularGuid = null;
                    data.strNormalGuid = null;

                    // Names starting with HavsNoramlFlag need both a _D subfolder (diffuse, reused
                    // as specular) and an _N subfolder (normal), each holding an assetbundle, or
                    // the folder is skipped.
                    if (data.strName.StartsWith(HavsNoramlFlag))
                    {
                        foreach (string subFolder in Directory.GetDirectories(folderPath))
                        {
                            if (subFolder.EndsWith("_D"))
                            {
                                data.strDiffuseGuid = ConvertLocalTexturePathToLocalTextureJsonGuid(subFolder);
                                data.strSpecularGuid = data.strDiffuseGuid;
                            }
                            else if (subFolder.EndsWith("_N"))
                            {
                                data.strNormalGuid = ConvertLocalTexturePathToLocalTextureJsonGuid(subFolder);
                            }
                        }

                        if (string.IsNullOrEmpty(data.strDiffuseGuid) || string.IsNullOrEmpty(data.strSpecularGuid))
                        {
                            continue;
                        }
                        if (string.IsNullOrEmpty(data.strNormalGuid))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Other folders use their own assetbundle as diffuse and specular and have
                        // no normal map.
                        data.strDiffuseGuid = ConvertLocalTexturePathToLocalTextureJsonGuid(folder);
                        data.strSpecularGuid = data.strDiffuseGuid;
                        if (string.IsNullOrEmpty(data.strDiffuseGuid))
                        {
                            continue;
                        }
                    }

                    uint uID = AddLocalTextureData(data);
                    lstTexutreUid.Add(uID);
                    // Each id remembers the leaf tag it was found under.
                    m_dicID2Tag[uID] = nodeData.strTag;
                }
                return;
            }

            List<RepNodeData> listChild = nodeData.listChild;
            for (int i = 0; i < listChild.Count; i++)
            {
                List<uint> childLstTexture = new List<uint>();
                RepNodeData childNode = listChild[i];
                LoadLocalTextureData(path + childNode.strName + "/", childNode, ref childLstTexture);
                m_dicLocalPath2ListID[childNode.strTag] = childLstTexture;
                lstTexutreUid.AddRange(childLstTexture);
            }
        }

        public bool IsLocalID(uint uID)
        {
            // Upper bound exclusive: 1–99998.
            return START_LOCAL_ID <= uID && uID < MAX_LOCAL_ID;
        }

        /// <summary>
        /// 得到新的ID
        /// </summary>
        private uint GetNewLocalID()
        {
            // Same cursor rule as GetNewDiffuseGuidOnlyID: the returned id stays free until
            // AddLocalTextureData stores a record right after.
            for (uint k = m_uCurLocalID; k < MAX_LOCAL_ID; k++)
            {
                if (!m_dicLocalID2TextureData.ContainsKey(k))
                {
                    m_uCurLocalID = k;
                    return k;
                }
            }

            Debug.LogError("GetNewLocalID failed.");
            return 0;
        }

        /// <summary>
        /// 添加本地贴图数据
        /// </summary>
        private uint AddLocalTextureData(TextureDataBase data)
        {
            // Always allocates a new id and writes it into the record as well as the dictionary
            // key.
            uint uID = GetNewLocalID();
            data.uID = uID;
            m_dicLocalID2TextureData[uID] = data;
            return uID;
        }

        /// <summary>
        /// 从指定的Id添加本地贴图数据
        /// </summary>
        private string AddLocalTextureData(uint uTextureID, string strName, string strJsonGuid, out uint uNewTextureID)
        {
            string strErrorTips = null;
            uint textureID = GetLocalTextureIDByFolderPath(strJsonGuid);
            if (!IsValidID(textureID))
            {
                textureID = AddLocalTextureDataByFolderPath(uTextureID, strName, strJsonGuid, ref strErrorTips);
            }
            uNewTextureID = textureID;
            return strErrorTips;
        }

        /// <summary>
        /// 获取本地贴图文件夹包含的贴图路径
        /// </summary>
        internal HashSet<string> GetSubLocalTexturePathSet(string path)
        {
            // Missing folders are logged and give an empty set. Otherwise the set holds the
            // assetbundle path for each _D and _N subfolder.
            HashSet<string> result = new HashSet<string>();
            path = path.Replace("\\", "/");
            if (!Directory.Exists(path))
            {
                Debug.LogError("本地资源不存在, " + path);
            }
            else
            {
                foreach (string folder in Directory.GetDirectories(path))
                {
                    if (folder.EndsWith("_D"))
                    {
                        result.Add(ConvertLocalTexturePathToLocalTextureJsonGuid(folder));
                    }
                    else if (folder.EndsWith("_N"))
                    {
                        result.Add(ConvertLocalTexturePathToLocalTextureJsonGuid(folder));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 通过文件夹路径添加本地贴图数据
        /// </summary>
        private uint AddLocalTextureDataByFolderPath(uint uTextureID, string strName, string strFolderPath, ref string strErrorTips)
        {
            strErrorTips = null;
            strFolderPath = strFolderPath.Replace("\\", "/");
            if (!Directory.Exists(strFolderPath))
            {
                strErrorTips = strName + " 本地资源不存在! 请添加对应的本地资源";
                return GetInvalidID();
            }

            // TextureDataLocal records are common textures whose jsonGuid is the normalised folder
            // path.
            TextureDataLocal data = new TextureDataLocal();
            data.nType = TextureDataType.Common;
            data.strJsonGuid = strFolderPath;
            string strTag = "";
            if (!LocalResFolderStandard.AnalysisFloderAndGetResDetail(strFolderPath, ref strName, ref strTag))
            {
                return GetInvalidID();
            }
            data.strName = strName;
            data.strTag = strTag;
            data.strDiffuseGuid = null;
            data.strSpecularGuid = null;
            data.strNormalGuid = null;

            foreach (string folder in Directory.GetDirectories(strFolderPath))
            {
                if (folder.EndsWith("_D"))
                {
                    data.strDiffuseGuid = ConvertLocalTexturePathToLocalTextureJsonGuid(folder);
                    data.strSpecularGuid = data.strDiffuseGuid;
                }
                else if (folder.EndsWith("_N"))
                {
                    data.strNormalGuid = ConvertLocalTexturePathToLocalTextureJsonGuid(folder);
                }
            }

            if (string.IsNullOrEmpty(data.strDiffuseGuid) || string.IsNullOrEmpty(data.strSpecularGuid))
            {
                strErrorTips = strName + " 本地资源缺少带有高光信息的主贴图! 请添加对应的本地资源";
                return GetInvalidID();
            }
            if (string.IsNullOrEmpty(data.strNormalGuid))
            {
                strErrorTips = strName + " 本地资源缺少法线贴图! 请添加对应的本地资源";
                return GetInvalidID();
            }

            // A taken requested id goes through AddLocalTextureData, which allocates a new id and
            // sets the record's uID.
            if (m_dicLocalID2TextureData.ContainsKey(uTextureID))
            {
                return AddLocalTextureData(data);
            }
            data.uID = uTextureID;
            m_dicLocalID2TextureData[uTextureID] = data;
            return uTextureID;
        }

        /// <summary>
        /// 通过文件夹路径获取本地贴图ID
        /// </summary>
        private uint GetLocalTextureIDByFolderPath(string strFolderPath)
        {
            if (m_dicLocalID2TextureData.Count == 0)
            {
                return GetInvalidID();
            }
            foreach (var kv in m_dicLocalID2TextureData)
            {
                if (kv.Value.strJsonGuid == strFolderPath)
                {
                    return kv.Key;
                }
            }
            return GetInvalidID();
        }

        /// <summary>
        /// 通过文件夹路径获取本地贴图数据
        /// </summary>
        private TextureDataBase GetLocalTextureDataByFolderPath(string strFolderPath)
        {
            if (m_dicLocalID2TextureData.Count == 0)
            {
                return null;
            }
            foreach (var kv in m_dicLocalID2TextureData)
            {
                var tData = kv.Value;
                if (tData.strJsonGuid == strFolderPath)
                {
                    return tData;
                }
            }
            return null;
        }
        
        /// <summary>
        /// 加载本地的texture文件夹
        /// </summary>
        private void LoadLocalTexture(uint textureId, int textureIndex, TextureInfo textureInfo, MaterialMgr.LoadTextureFinishedCallback onFinishedCallback)
        {
            var textureData = GetTextureDataBase(textureId);
            if (textureData == null || textureData.nType != TextureDataType.Common)
            {
                Debug.LogError("LoadLocalTexture failed, invalid textureId, textureId = " + textureId);
                textureInfo.bLoadSuccess = false;
                onFinishedCallback(textureIndex, textureInfo);
                return;
            }

            // Local records are stored as TextureDataLocal, so this cast matches them.
            var localTextureData = textureData as TextureDataLocal;
            if (localTextureData.strDiffuseGuid == null)
            {
                Debug.LogError("LoadLocalTexture failed, strDiffuseGuid is null.");
                textureInfo.bLoadSuccess = false;
                onFinishedCallback(textureIndex, textureInfo);
                return;
            }
            
            List<string> localTexturePathList = new List<string>();
            localTexturePathList.Add(localTextureData.strDiffuseGuid);
            if (localTextureData.strNormalGuid != null)
            {
                localTexturePathList.Add(localTextureData.strNormalGuid);
            }

            AssetBundleLoader.Instance.GetLoadLocalResource().LoadLocalTextures(localTexturePathList, textureList =>
            {
                var diffuse = textureList[0];
                if (diffuse == null)
                {
                    Debug.LogError("LoadLocalTexture failed, diffusePath = " + localTexturePathList[0]);
                    textureInfo.bLoadSuccess = false;
                    onFinishedCallback(textureIndex, textureInfo);
                    return;
                }
                textureInfo.diffuse = diffuse;
                textureInfo.specular = diffuse;
                
                if (localTexturePathList.Count > 1)
                {
                    var normal = textureList[1];
                    if (normal == null)
                    {
                        Debug.LogError("LoadLocalNormalTexture failed, normalPath = " + localTexturePathList[1]);
                    }
                    textureInfo.normal = normal;
                }
                
                textureInfo.bLoadSuccess = true;
                onFinishedCallback(textureIndex, textureInfo);
            });
        }

        /// <summary>
        /// Batch form that loads every path in one request. textureCountList records how many files
        /// each entry added (0, 1 or 2) so the flat result can be split again. For example, A
        /// (diffuse+normal), B (bad), C (diffuse only) request [A_d, A_n, C_d] with counts [2, 0,
        /// 1]: A takes results 0 and 1, B is skipped, C takes result 2.
        /// </summary>
        private void LoadLocalTextures(List<TextureInfo> textureInfoList, Action callback)
        {
            var localTexturePathList = new List<string>();
            var textureCountList = new List<int>();
            
            var textureInfoCount = textureInfoList.Count;
            for (int i = 0; i < textureInfoCount; i++)
            {
                var textureInfo = textureInfoList[i];
                textureCountList.Add(0);
            
                var textureData = GetTextureDataBase(textureInfo.uTextureID);
                if (textureData == null || textureData.nType != TextureDataType.Common)
                {
                    Debug.LogError("LoadLocalTexture failed, invalid textureId, textureId = " + textureInfo.uTextureID);
                    textureInfo.bLoadSuccess = false;
                    continue;
                }

                var commonData = textureData as TextureDataCommon;
                if (String.IsNullOrEmpty(commonData.strDiffuseGuid))
                {
                    Debug.LogError("LoadLocalTexture failed, strDiffuseGuid is null.");
                    textureInfo.bLoadSuccess = false;
                    continue;
                }
            
                localTexturePathList.Add(commonData.strDiffuseGuid);
                textureCountList[i] += 1;
                
                if (!String.IsNullOrEmpty(commonData.strNormalGuid))
                {
                    localTexturePathList.Add(commonData.strNormalGuid);
                    textureCountList[i] += 1;
                }
            }

            if (localTexturePathList.Count == 0)
            {
                callback();
                return;
            }
            AssetBundleLoader.Instance.GetLoadLocalResource().LoadLocalTextures(localTexturePathList, textureList => { 
                int textureIndex = 0;
                // textureIndex walks the flat result list, advancing once for the diffuse and once
                // more when a normal was requested.
                for (int i = 0; i < textureInfoCount; i++)
                {
                    var loadTextureCount = textureCountList[i];
                    
                    if (loadTextureCount == 0)
                    {
                        continue;
                    }

                    var textureInfo = textureInfoList[i];

                    var diffuse = textureList[textureIndex];
                    if (diffuse == null)
                    {
                        Debug.LogError("LoadLocalTexture failed, diffusePath = " + localTexturePathList[textureIndex]);
                        textureInfo.bLoadSuccess = false;
                    }
                    else
                    {
                        textureInfo.bLoadSuccess = true;
                    }

                    textureInfo.diffuse = diffuse;
                    textureInfo.specular = diffuse;

                    textureIndex += 1;
                    if (loadTextureCount > 1)
                    {
                        var normal = textureList[textureIndex];
                        if (normal == null)
                        {
                            Debug.LogError("LoadLocalNormalTexture failed, normalPath = " + localTexturePathList[textureIndex]);
                        }
                        
                        textureInfo.normal = normal;
                        
                        textureIndex += 1;
                    }
                }
                
                callback();
            });
        }
        
        /// <summary>
        /// A local texture "guid" is the path of the first .assetbundle file in the folder's
        /// "windows" subfolder, with forward slashes. A missing subfolder or no matching file gives
        /// null, which the callers treat as "no such map". The extension test is case sensitive.
        /// </summary>
        private static String ConvertLocalTexturePathToLocalTextureJsonGuid(String strPath)
        {
            // 获取assetbundle路径
            string strAsBPath = strPath + "/windows";
            if (!Directory.Exists(strAsBPath))
            {
                return null;
            }
            foreach (string file in Directory.GetFiles(strAsBPath))
            {
                if (file.EndsWith(".assetbundle"))
                {
                    return file.Replace("\\", "/");
                }
            }
            return null;
        }
        /// <summary>
        /// Looks in decPath/platform for the first file ending in .assetbundle or .unitypackage,
        /// ignoring case. Any exception from the directory listing, such as a missing folder, is
        /// logged and gives null.
        /// </summary>
        public static String GetLocalTextureAssetBundlePath(String decPath, String platform)
        {
            // 补全路径
            var path = decPath + "/" + platform;

            try
            {
                var files = Directory.GetFiles(path);
                foreach (var file in files)
                {
                    if (file.ToLower().EndsWith(".assetbundle") ||
                        file.ToLower().EndsWith(".unitypackage"))
                    {
                        path = file.Replace("\\", "/");
                        return path;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("error : " + e.Message);
            }

            return null;
        }
        
        #endregion
        
        #region NDR贴图资源 -资源库贴图

        /// NDR贴图
        private const uint START_NDR_ID = 1000000000;
        /// <summary>
        /// IsNDRID includes this bound, so NDR ids run 1000000000–1999999999.
        /// </summary>
        private const uint MAX_NDR_ID = 1999999999;
        /// <summary>
        /// Allocation cursor for NDR ids; it only moves forward.
        /// </summary>
        private uint m_uCurNDRID = START_NDR_ID;

        // ndr贴图数据
        private readonly Dictionary<uint, TextureDataBase> m_dicNDRID2TextureData = new Dictionary<uint, TextureDataBase>();
        /// <summary>
        /// Ids reserved for NDR textures whose JSON hasn't been parsed yet; GetNewNDRID and
        /// AddNDRTextureData treat them as taken.
        /// </summary>
        private readonly HashSet<uint> preloadTextureIdSet = new HashSet<uint>();
        /// <summary>
        /// jsonGuid to reserved id, so repeated reservations for one jsonGuid share an id until
        /// AddNDRTextureDataWithPreloadTextureId releases it.
        /// </summary>
        private readonly Dictionary<string, uint> jsonGuid2PreloadTextureId = new Dictionary<string, uint>();

        /// <summary>
        /// Returns the first id from the cursor on that has neither a record nor a reservation.
        /// Like the other allocators it doesn't reserve the id itself; callers store or reserve it
        /// right away.
        /// </summary>
        private uint GetNewNDRID()
        {
            for (uint k = m_uCurNDRID; k < MAX_NDR_ID; k++)
            {
                if (!m_dicNDRID2TextureData.ContainsKey(k) && !preloadTextureIdSet.Contains(k))
                {
                    m_uCurNDRID = k;
                    return k;
                }
            }

            Debug.LogError("GetNewNDRID is Error");
            return 0;
        }

        /// <summary>
        /// Inclusive at both ends, unlike the other ranges.
        /// </summary>
        public bool IsNDRID(uint uID)
        {
            return START_NDR_ID <= uID && uID <= MAX_NDR_ID;
        }

        // 处理预料贴图的textureId冲突
        private uint PreloadNDRTextureData(string jsonGuid, uint textureId)
        {
            // A jsonGuid that already has a reservation reuses it, so it isn't reserved twice.
            if (jsonGuid2PreloadTextureId.ContainsKey(jsonGuid))
            {
                return jsonGuid2PreloadTextureId[jsonGuid];
            }

            uint finalTextureId;
            // The saved id is kept only when no record or reservation holds it. For example,
            // saving 1000000002 while another texture already holds it gives the next free id
            // instead.
            if (m_dicNDRID2TextureData.ContainsKey(textureId) || preloadTextureIdSet.Contains(textureId))
            {
                finalTextureId = GetNewNDRID();
            }
            else
            {
                finalTextureId = textureId;
                
            }

            preloadTextureIdSet.Add(finalTextureId);
            jsonGuid2PreloadTextureId.Add(jsonGuid, finalTextureId);
            
            return finalTextureId;
        }

        /// <summary>
        /// Stores the parsed record under the reserved id, maps the jsonGuid to it, and releases
        /// the reservation. Any existing record under that id is replaced.
        /// </summary>
        private void AddNDRTextureDataWithPreloadTextureId(TextureDataBase data, string jsonGuid, uint textureId)
        {
            data.uID = textureId;
            m_dicNDRID2TextureData[textureId] = data;
            m_dicJsonGuid2ID[jsonGuid] = textureId;
            
            preloadTextureIdSet.Remove(textureId);
            jsonGuid2PreloadTextureId.Remove(jsonGuid);
        }

        /// <summary>
        /// 添加ndr贴图数据
        /// </summary>
        private uint AddNDRTextureData(TextureDataBase data, string jsonGuid, uint? textureId = null)
        {
            uint uID;
            if (m_dicJsonGuid2ID.ContainsKey(jsonGuid))
            {
                uID = m_dicJsonGuid2ID[jsonGuid];
            }
            else if (jsonGuid2PreloadTextureId.ContainsKey(jsonGuid))
            {
                uID = jsonGuid2PreloadTextureId[jsonGuid];
            }
            else if (!textureId.HasValue || m_dicNDRID2TextureData.ContainsKey(textureId.Value) || preloadTextureIdSet.Contains(textureId.Value))
            {
                uID = GetNewNDRID();
            }
            else
            {
                uID = textureId.Value;
            }

            data.uID = uID;
            m_dicNDRID2TextureData[uID] = data;
            m_dicJsonGuid2ID[jsonGuid] = uID;
            return uID;
        }
        
        /// <summary>
        /// 通过JSON GUID添加贴图
        /// </summary>
        public void AddTextureByJsonGuid(string jsonGuid, string textureName, Action<uint> callback)
        {
            // Already registered jsonGuids answer synchronously; others are fetched and parsed
            // first, and the callback gets 0 when that fails.
            var textureId = GetNDRTextureIDByJsonGuid(jsonGuid);
            
            if (!IsValidID(textureId))
            {
                // START_NDR_ID is passed as the requested id; AddNDRTextureData takes it only
                // while it is free, so in practice it goes to the first texture registered this
                // way.
                textureId = START_NDR_ID;
                AddNDRTextureData(textureId, textureName, jsonGuid, (errorTips, uNewTextureID) => {
                    callback(uNewTextureID);
                });
            }
            else
            {
                callback(textureId);
            }
        }

        public void AddTextureByJsonGuid(string jsonResourceId, Action<bool, uint> callback)
        {
            var textureId = GetNDRTextureIDByJsonGuid(jsonResourceId);
            
            if (!IsValidID(textureId))
            {
                textureId = START_NDR_ID;
                // The jsonGuid is also used as the display name unless the JSON "name" field
                // overrides it.
                var textureName = jsonResourceId;
                AddNDRTextureData(textureId, textureName, jsonResourceId, (error, uNewTextureID) => {
                    if (string.IsNullOrEmpty(error))
                    {
                        callback(true, uNewTextureID);
                    }
                    else
                    {
                        callback(false, 0);
                    }
                });
            }
            else
            {
                callback(true, textureId);
            }
        }
        
        /// <summary>
        /// 添加ndr贴图数据
        /// </summary>
        private void AddNDRTextureData(uint uTextureID, string strName, string strJsonGuid, MaterialMgr.AddTextureCallback onFinishedCallback)
        {
            string strErrorTips = null;
            uint uNewTextureID = GetInvalidID();
            
            uint textureId = GetNDRTextureIDByJsonGuid(strJsonGuid);
            if (!IsValidID(textureId))
            {
                AddNDRTextureDataByJsonGuid(uTextureID, strName, strJsonGuid, onFinishedCallback);
            }
            else
            {
                uNewTextureID = textureId;
                onFinishedCallback?.Invoke(strErrorTips, uNewTextureID);
            }
        }
        
        private void AddNDRTextureDataByJsonGuid(uint uTextureID, string strName, string strJsonGuid, MaterialMgr.AddTextureCallback onFinishedCallback)
        {
            string strErrorTips = null;
            uint uNewTextureID = GetInvalidID();
            // A null JSON passes into AnalysisTextureDataByJsonData, which reports null, so the
            // callback gets the invalid id.
            AssetBundleLoader.Instance.GetDownLoadResource().LoadJsonDataByJsonGuid(strJsonGuid, (json) =>
            {
                AnalysisTextureDataByJsonData(strJsonGuid, strName, json, (data) =>
                {
                    if (data != null)
                    {
                        uNewTextureID = AddNDRTextureData(data, strJsonGuid, uTextureID);
                    }

                    onFinishedCallback?.Invoke(strErrorTips, uNewTextureID);
                });
            });
        }

        /// <summary>
        /// Second phase after AddLocalTextureDataByMaterialConfigDataList: the queued NDR jsonGuids
        /// are fetched in one batch, and each parsed record is stored under every id reserved for
        /// its jsonGuid. Because reservations for one jsonGuid share an id, the id list usually
        /// repeats one id, and repeated stores just overwrite the same entry.
        /// </summary>
        internal void AddNDRTextureDataByMaterialConfigDataList(List<Tuple<string, string, uint>> materialDataList, Action callback)
        {
            // Nothing queued means nothing to fetch; the callback still runs so callers can chain
            // on it.
            if (materialDataList.Count == 0)
            {
                callback?.Invoke();
                return;
            }

            var unloadJsonGuidList = new List<string>();
            // 根据jsonGuid 加载数据时取得textureId数组
            var unloadJsonGuidTextureIdListMap = new Dictionary<string, List<uint>>();
            // 根据jsonGuid 返回名字
            var jsonGuidTextureNameMap = new Dictionary<string, string>();

            foreach (var tuple in materialDataList)
            {
                var jsonGuid = tuple.First;
                var name = tuple.Second;
                var textureId = tuple.Third;
                
                unloadJsonGuidList.Add(jsonGuid);
                
                if (!unloadJsonGuidTextureIdListMap.ContainsKey(jsonGuid))
                {
                    unloadJsonGuidTextureIdListMap.Add(jsonGuid, new List<uint>());
                }
                unloadJsonGuidTextureIdListMap[jsonGuid].Add(textureId);

                jsonGuidTextureNameMap[jsonGuid] = name;
            }

            LoadNDRTextureJsonDatasByJsonGuids(unloadJsonGuidList, jsonGuidTextureNameMap, (jsonGuidTextureDataMap) =>
            {
                foreach (var jsonGuidTextureDataPair in jsonGuidTextureDataMap)
                {
                    var jsonGuid = jsonGuidTextureDataPair.Key;
                    // Only jsonGuids that were queued here have reserved ids to fill.
                    if (!unloadJsonGuidTextureIdListMap.ContainsKey(jsonGuid))
                    {
                        continue;
                    }
                    
                    var textureIdList = unloadJsonGuidTextureIdListMap[jsonGuid];
                    foreach (var textureId in textureIdList)
                    {
                        var textureData = jsonGuidTextureDataPair.Value;
                        AddNDRTextureDataWithPreloadTextureId(textureData, jsonGuid, textureId);
                    }
                }
                
                callback?.Invoke();
            });
        }
        
        /// <summary>
        /// Parses a batch of NDR JSON into records keyed by jsonGuid. Blend faces are taken from
        /// records already registered or from local folders; faces that are still unresolved are
        /// fetched together in one recursive batch and then assigned to every blend record waiting
        /// on them, so nested blends resolve level by level. The loader's result is read by
        /// position against jsonGuidList, and every jsonGuid needs a name entry.
        /// </summary>
        private void LoadNDRTextureJsonDatasByJsonGuids(List<string> jsonGuidList,
            Dictionary<string, string> jsonGuidTextureNameMap,
            Action<Dictionary<string, TextureDataBase>> callback)
        {
            Dictionary<string, TextureDataBase> jsonGuidTextureDataMap = new Dictionary<string, TextureDataBase>();
            
            if (jsonGuidList.Count == 0)
            {
                callback(jsonGuidTextureDataMap);
                return;
            }
            
            AssetBundleLoader.Instance.GetDownLoadResource().LoadJsonDatasByJsonGuids(jsonGuidList, jsonGuidJsonDataMap => {
                var subTextureJsonGuidSet = new HashSet<string>();
                var subTextureJsonGuidMap = new Dictionary<string, string>();

                var surfaceTextureJsonGuidTextureDataListMap = new Dictionary<string, List<TextureDataBlend>>();
                var sidefaceTextureJsonGuidTextureDataListMap = new Dictionary<string, List<TextureDataBlend>>();

                // A failed batch is logged and the callback still gets whatever map exists, here
                // an empty one.
                if (jsonGuidJsonDataMap == null)
                {
                    Debug.LogError("LoadNDRTextureJsonDatasByJsonGuids failed.");
                }
                else
                {
                    for (var i = 0; i < jsonGuidJsonDataMap.Count; i++)
                    {
                        var jsonGuid = jsonGuidList[i];
                        var jsonData = jsonGuidJsonDataMap[i];
                        var name = jsonGuidTextureNameMap[jsonGuid];

                        if (jsonData == null)
                        {
                            continue;
                        }
                        if (!jsonData.ContainsKey("TerraTexture"))
                        {
                            continue;
                        }

                        // "data" wins over "CustomBlendMaterialData" when both are present,
                        // because of the else-if.
                        if (jsonData["TerraTexture"].ContainsKey("data"))
                        {
                            var textureDataCommon = AnalysisTextureDataCommonByJsonData(jsonGuid, name, jsonData["TerraTexture"]["data"]);
                            jsonGuidTextureDataMap[jsonGuid] = textureDataCommon;
                            
                        }
                        else if (jsonData["TerraTexture"].ContainsKey("CustomBlendMaterialData"))
                        {
                            var textureDataBlend = new TextureDataBlend()
                            {
                                nType = TextureDataType.Blend,
                                strJsonGuid = jsonGuid,
                                strName = name,
                            };

                            string surfaceJsonGuid;
                            string surfaceName;
                            var surfaceData = ParseCustomBlendMaterialData(
                                jsonData["TerraTexture"]["CustomBlendMaterialData"], "Surface", out surfaceJsonGuid, out surfaceName);
                            if (surfaceData != null)
                            {
                                textureDataBlend.dataSurface = surfaceData;
                            }
                            else if (surfaceJsonGuid != null)
                            {
                                // Several blend records can share a face jsonGuid, so each face
                                // jsonGuid is fetched once and its waiting blend records are kept
                                // in a list.
                                subTextureJsonGuidSet.Add(surfaceJsonGuid);
                                subTextureJsonGuidMap[surfaceJsonGuid] = surfaceName;
                                
                                if (!surfaceTextureJsonGuidTextureDataListMap.ContainsKey(surfaceJsonGuid))
                                {
                                    surfaceTextureJsonGuidTextureDataListMap.Add(surfaceJsonGuid, new List<TextureDataBlend>());
                                }
                                surfaceTextureJsonGuidTextureDataListMap[surfaceJsonGuid].Add(textureDataBlend);
                            }
                            
                            string sidefaceJsonGuid;
                            string sidefaceName;
                            var sidefaceData = ParseCustomBlendMaterialData(
                                jsonData["TerraTexture"]["CustomBlendMaterialData"], "Sideface", out sidefaceJsonGuid, out sidefaceName);
                            if (sidefaceData != null)
                            {
                                textureDataBlend.dataSideface = sidefaceData;
                            }
                            else if (sidefaceJsonGuid != null)
                            {
                                subTextureJsonGuidSet.Add(sidefaceJsonGuid);
                                subTextureJsonGuidMap[sidefaceJsonGuid] = sidefaceName;

                                if (!sidefaceTextureJsonGuidTextureDataListMap.ContainsKey(sidefaceJsonGuid))
                                {
                                    sidefaceTextureJsonGuidTextureDataListMap.Add(sidefaceJsonGuid, new List<TextureDataBlend>());
                                }
                                sidefaceTextureJsonGuidTextureDataListMap[sidefaceJsonGuid].Add(textureDataBlend);
                            }

                            // The blend record goes into the map right away, even with faces still
                            // missing; the patch-up below fills the same instances before the
                            // callback runs.
                            jsonGuidTextureDataMap[jsonGuid] = textureDataBlend;
                        }
                    }
                }
                
                if (subTextureJsonGuidSet.Count == 0)
                {
                    callback(jsonGuidTextureDataMap);
                    return;
                }

                var subTextureJsonGuidList = new List<string>(subTextureJsonGuidSet);
                // Face records can be blends themselves; the recursion resolves their own faces
                // before this continuation assigns them.
                LoadNDRTextureJsonDatasByJsonGuids(subTextureJsonGuidList, subTextureJsonGuidMap, subTextureJsonGuidTextureDataMap =>
                {
                    foreach (var pair in subTextureJsonGuidTextureDataMap)
                    {
                        var subTextureJsonGuid = pair.Key;
                        var subTextureData = pair.Value;

                        if (surfaceTextureJsonGuidTextureDataListMap.ContainsKey(subTextureJsonGuid))
                        {
                            foreach (var textureBlendData in surfaceTextureJsonGuidTextureDataListMap[subTextureJsonGuid])
                            {
                                textureBlendData.dataSurface = subTextureData;
                            }
                        }
                        
                        if (sidefaceTextureJsonGuidTextureDataListMap.ContainsKey(subTextureJsonGuid))
                        {
                            foreach (var textureBlendData in sidefaceTextureJsonGuidTextureDataListMap[subTextureJsonGuid])
                            {
                                textureBlendData.dataSideface = subTextureData;
                            }
                        }
                    }
                    
                    callback(jsonGuidTextureDataMap);
                });
            });
        } 
        
        /// <summary>
        /// Gives the face jsonGuid stored under key + "JsonGuid", or null when the key is missing
        /// or the value is empty.
        /// </summary>
        private string GetJsonGuidFromCustomBlendMaterial(JsonData json, string key)
        {
            if (!json.ContainsKey(key + "JsonGuid"))
            {
                return null;
            }

            var jsonGuid = json[key + "JsonGuid"].AsString;
            if (string.IsNullOrEmpty(jsonGuid))
            {
                return null;
            }

            return jsonGuid;
        }

        /// <summary>
        /// Three outcomes: a record (registered NDR or local folder) when the face resolves now;
        /// null with subJsonGuid set when the face must be fetched; null with subJsonGuid null when
        /// the key is missing or empty. Callers queue a fetch only in the second case.
        /// </summary>
        private TextureDataBase ParseCustomBlendMaterialData(JsonData json, string key, out string subJsonGuid, out string subName)
        {
            subJsonGuid = null;
            subName = null;

            if (!json.ContainsKey(key + "JsonGuid"))
            {
                return null;
            }
            // 构造子项贴图
            subJsonGuid = json[key + "JsonGuid"].AsString;

            if (string.IsNullOrEmpty(subJsonGuid))
            {
                subJsonGuid = null;
                return null;
            }
            
            subName = json[key + "Name"].AsString;
           
            if (m_dicJsonGuid2ID.ContainsKey(subJsonGuid))
            {
                var uId = m_dicJsonGuid2ID[subJsonGuid];
                if (m_dicNDRID2TextureData.ContainsKey(uId))
                {
                    return m_dicNDRID2TextureData[uId];
                }
            }
    
            // PRO RES
            if (!StringUtils.IsGuid(subJsonGuid))
            {
                return GetLocalTextureDataByFolderPath(subJsonGuid);
            }

            return null;
        }
        
        
        /// <summary>
        /// 通过jsonGuid获取NDR中的贴图ID
        /// </summary>
        private uint GetNDRTextureIDByJsonGuid(string strJsonGuid)
        {
            // Requires both the jsonGuid mapping and a stored record under the mapped id, so a
            // jsonGuid with only a reservation gives the invalid id.
            if (m_dicNDRID2TextureData.Count == 0)
            {
                return GetInvalidID();
            }
            if (m_dicJsonGuid2ID.Count == 0)
            {
                return GetInvalidID();
            }
            if (!m_dicJsonGuid2ID.ContainsKey(strJsonGuid))
            {
                return GetInvalidID();
            }
            uint uID = m_dicJsonGuid2ID[strJsonGuid];
            if (!m_dicNDRID2TextureData.ContainsKey(uID))
            {
                return GetInvalidID();
            }
            return uID;
        }
        
        /// <summary>
        /// 加载NDR贴图-回调用
        /// </summary>
        private void LoadNDRTexture(uint textureId, int textureIndex, TextureInfo textureInfo, MaterialMgr.LoadTextureFinishedCallback onFinishedCallback)
        {
            var textureData = GetTextureDataBase(textureId);
            if (textureData == null || textureData.nType != TextureDataType.Common)
            {
                Debug.LogError("LoadNDRTexture failed, invalid textureId, textureId = " + textureId);
                textureInfo.bLoadSuccess = false;
                onFinishedCallback(textureIndex, textureInfo);
                return;
            }
            string strJsonGuid = textureData.strJsonGuid;

            
            TextureDataType nDataType = GetTextureDataType(textureId);
            if (nDataType != TextureDataType.Common)
            {
                Debug.LogError("LoadTextureFromNDR failed, nDataType =  " + nDataType + ", jsonGuid " + strJsonGuid);
                textureInfo.bLoadSuccess = false;
                onFinishedCallback(textureIndex, textureInfo);
                return;
            }
            TextureDataCommon commonTextureData = GetTextureData(textureId) as TextureDataCommon;
            if (commonTextureData == null)
            {
                Debug.LogError("LoadTextureFromNDR failed, invalid textureId, textureId = " + textureId + ", jsonGuid = " + strJsonGuid);
                textureInfo.bLoadSuccess = false;
                onFinishedCallback(textureIndex, textureInfo);
                return;
            }

            if (string.IsNullOrEmpty(commonTextureData.strDiffuseGuid))
            {
                Debug.LogError("LoadTextureFromNDR failed, strDiffuseGuid is null or empty.");
                textureInfo.bLoadSuccess = false;
                onFinishedCallback(textureIndex, textureInfo);
                return;
            }

            List<string> textureGuidList = new List<string>();
            textureGuidList.Add(commonTextureData.strDiffuseGuid);

            if (!string.IsNullOrEmpty(commonTextureData.strSpecularGuid) && commonTextureData.strSpecularGuid != commonTextureData.strDiffuseGuid)
            {
                textureGuidList.Add(commonTextureData.strSpecularGuid);
            }

            if (!string.IsNullOrEmpty(commonTextureData.strNormalGuid))
            {
                textureGuidList.Add(commonTextureData.strNormalGuid);
            }

            AssetBundleLoader.Instance.GetDownLoadResource().LoadTexturesFromNDR(textureGuidList, textureList => {
                textureInfo.diffuse = textureList[0];
                if (textureInfo.diffuse == null)
                {
                    Debug.LogError("LoadTextureFromNDR failed, load diffuse failed.");
                    textureInfo.bLoadSuccess = false;
                }
                else
                {
                    // Success depends only on the diffuse map; missing specular or normal maps are
                    // logged but don't fail the load.
                    textureInfo.bLoadSuccess = true;
                }

                if (!string.IsNullOrEmpty(commonTextureData.strSpecularGuid))
                {
                    if (commonTextureData.strSpecularGuid == commonTextureData.strDiffuseGuid)
                    {
                        textureInfo.specular = textureInfo.diffuse;
                    }
                    else
                    {
                        textureInfo.specular = textureList[1];
                        if (textureInfo.specular == null)
                        {
                            Debug.LogError("LoadTextureFromNDR, load specular failed.");
                        }
                    }
                } else
                {
                    textureInfo.specular = null;
                }

                if (!string.IsNullOrEmpty(commonTextureData.strNormalGuid))
                {
                    textureInfo.normal = textureList[textureList.Count - 1];
                    if (textureInfo.normal == null)
                    {
                        Debug.LogError("LoadTextureFromNDR, load normal failed.");
                    }
                } else
                {
                    textureInfo.normal = null;
                }
                onFinishedCallback(textureIndex, textureInfo);
            });
        }

        /// <summary>
        /// Batch form using one request for all entries. Bit flags record which maps each entry
        /// added, so the flat result can be walked in the same order. For example, A with D/D/N and
        /// B with D2/S2/no normal request [D, N, D2, S2]: A takes D and N with specular reusing D,
        /// and B takes D2 and S2.
        /// </summary>
        private void LoadNDRTextures(List<TextureInfo> textureInfoList, Action callback)
        {
            List<string> textureGuidList = new List<string>();

            // Diffuse-requested flag; a zero flag marks an entry that was skipped and consumes no
            // result slots.
            const int useDiffuseGuid = 1;
            // Specular equals diffuse, so no slot is requested and the diffuse texture is reused.
            const int useDiffuseInsteadSpecularGuid = 1 << 1;
            const int useSpecularGuid = 1 << 2;
            const int useNormalGuid = 1 << 3;
            List<int> textureFlagList = new List<int>();

            var textureInfoCount = textureInfoList.Count;
            for (var i = 0; i < textureInfoCount; i++)
            {
                var textureInfo = textureInfoList[i];
                textureFlagList.Add(0);
                
                var textureId = textureInfo.uTextureID;
                var textureData = GetTextureDataBase(textureId);
                if (textureData == null || textureData.nType != TextureDataType.Common)
                {
                    Debug.LogError("LoadNDRTexture failed, invalid textureId, textureId = " + textureId);
                    textureInfo.bLoadSuccess = false;
                    continue;
                }
                string strJsonGuid = textureData.strJsonGuid;

                
                TextureDataType nDataType = GetTextureDataType(textureId);
                if (nDataType != TextureDataType.Common)
                {
                    Debug.LogError("LoadTextureFromNDR failed, nDataType =  " + nDataType + ", jsonGuid " + strJsonGuid);
                    textureInfo.bLoadSuccess = false;
                    continue;
                }
                TextureDataCommon commonTextureData = GetTextureData(textureId) as TextureDataCommon;
                if (commonTextureData == null)
                {
                    Debug.LogError("LoadTextureFromNDR failed, invalid textureId, textureId = " + textureId + ", jsonGuid = " + strJsonGuid);
                    textureInfo.bLoadSuccess = false;
                    continue;
                }

                if (String.IsNullOrEmpty(commonTextureData.strDiffuseGuid))
                {
                    Debug.LogError("LoadTextureFromNDR failed, strDiffuseGuid is null.");
                    textureInfo.bLoadSuccess = false;
                    continue;
                }
            
                textureGuidList.Add(commonTextureData.strDiffuseGuid);
                textureFlagList[i] |= useDiffuseGuid;
            
                if (!String.IsNullOrEmpty(commonTextureData.strSpecularGuid))
                {
                    if (commonTextureData.strSpecularGuid == commonTextureData.strDiffuseGuid)
                    {
                        textureFlagList[i] |= useDiffuseInsteadSpecularGuid;
                    }
                    else
                    {
                        textureGuidList.Add(commonTextureData.strSpecularGuid);
                        textureFlagList[i] |= useSpecularGuid;
                    }
                }

                if (!String.IsNullOrEmpty(commonTextureData.strNormalGuid))
                {
                    textureGuidList.Add(commonTextureData.strNormalGuid);
                    textureFlagList[i] |= useNormalGuid;
                }
            }

            if (textureGuidList.Count == 0)
            {
                callback();
                return;
            }
            
            AssetBundleLoader.Instance.GetDownLoadResource().LoadTexturesFromNDR(textureGuidList, textureList => {
                // The walk must consume slots in the same diffuse, specular, normal order the
                // request was built in, or every later entry would read the wrong slot.
                var textureIndex = 0;
                for (var i = 0; i < textureInfoCount; i++)
                {
                    var flag = textureFlagList[i];
                    
                    if (flag == 0)
                    {
                        continue;
                    }

                    var textureInfo = textureInfoList[i];

                    textureInfo.diffuse = textureList[textureIndex++];
                    if (textureInfo.diffuse == null)
                    {
                        Debug.LogError("LoadNDRTexture failed, textureGuid = " + textureGuidList[textureIndex - 1]);
                        textureInfo.bLoadSuccess = false;
                    }
                    else
                    {
                        textureInfo.bLoadSuccess = true;
                    }

                    if ((flag & useDiffuseInsteadSpecularGuid) != 0)
                    {
                        textureInfo.specular = textureInfo.diffuse;
                    }
                    else if ((flag & useSpecularGuid) != 0)
                    {
                        textureInfo.specular = textureList[textureIndex++];
                        if (textureInfo.specular == null)
                        {
                            Debug.LogError("LoadNDRNormalTexture failed, textureGuid = " + textureGuidList[textureIndex - 1]);
                        }
                    }
                    else
                    {
                        textureInfo.specular = null;
                    }
                    
                    if ((flag & useNormalGuid) != 0)
                    {
                        textureInfo.normal = textureList[textureIndex++];
                        if (textureInfo.normal == null)
                        {
                            Debug.LogError("LoadNDRNormalTexture failed, textureGuid = " + textureGuidList[textureIndex - 1]);
                        }
                    }
                    else
                    {
                        textureInfo.normal = null;
                    }
                }

                callback();
            });
        }

        /// <summary>
        /// Same request layout as LoadNDRTexture, but the result is reported under the
        /// TextureInfo's own nTextureIndex.
        /// </summary>
        private void MultiLoadNDRTexture(TextureInfo textureInfo, MaterialMgr.LoadTextureFinishedCallback onLodLoaded)
        {
            var textureId = textureInfo.uTextureID;
            var textureIndex = textureInfo.nTextureIndex;
            var textureData = GetTextureDataBase(textureId);
            if (textureData == null || textureData.nType != TextureDataType.Common)
            {
                Debug.LogError("LoadNDRTexture failed, invalid textureId, textureId = " + textureId);
                textureInfo.bLoadSuccess = false;
                onLodLoaded(textureIndex, textureInfo);
                return;
            }
            var strJsonGuid = textureData.strJsonGuid;

            TextureDataType nDataType = GetTextureDataType(textureId);
            if (nDataType != TextureDataType.Common)
            {
                Debug.LogError("LoadTextureFromNDR failed, nDataType =  " + nDataType + ", jsonGuid " + strJsonGuid);
                textureInfo.bLoadSuccess = false;
                onLodLoaded(textureIndex, textureInfo);
                return;
            }
            TextureDataCommon commonTextureData = GetTextureData(textureId) as TextureDataCommon;
            if (commonTextureData == null)
            {
                Debug.LogError("LoadTextureFromNDR failed, invalid textureId, textureId = " + textureId + ", jsonGuid = " + strJsonGuid);
                textureInfo.bLoadSuccess = false;
                onLodLoaded(textureIndex, textureInfo);
                return;
            }

            if (string.IsNullOrEmpty(commonTextureData.strDiffuseGuid))
            {
                Debug.LogError("LoadTextureFromNDR failed, strDiffuseGuid is null or empty.");
                textureInfo.bLoadSuccess = false;
                onLodLoaded(textureIndex, textureInfo);
                return;
            }

            List<string> textureGuidList = new List<string>();
            textureGuidList.Add(commonTextureData.strDiffuseGuid);

            if (!string.IsNullOrEmpty(commonTextureData.strSpecularGuid) && commonTextureData.strSpecularGuid != commonTextureData.strDiffuseGuid)
            {
                textureGuidList.Add(commonTextureData.strSpecularGuid);
            }

            if (!string.IsNullOrEmpty(commonTextureData.strNormalGuid))
            {
                textureGuidList.Add(commonTextureData.strNormalGuid);
            }

            AssetBundleLoader.Instance.GetDownLoadResource().LoadTexturesFromNDR(textureGuidList, textureList => {
                textureInfo.diffuse = textureList[0];
                if (textureInfo.diffuse == null)
                {
                    Debug.LogError("LoadTextureFromNDR failed, load diffuse failed.");
                    textureInfo.bLoadSuccess = false;
                }
                else
                {
                    textureInfo.bLoadSuccess = true;
                }

                if (!string.IsNullOrEmpty(commonTextureData.strSpecularGuid))
                {
                    if (commonTextureData.strSpecularGuid == commonTextureData.strDiffuseGuid)
                    {
                        textureInfo.specular = textureInfo.diffuse;
                    }
                    else
                    {
                        textureInfo.specular = textureList[1];
                        if (textureInfo.specular == null)
                        {
                            Debug.LogError("LoadTextureFromNDR, load specular failed.");
                        }
                    }
                } else
                {
                    textureInfo.specular = null;
                }

                if (!string.IsNullOrEmpty(commonTextureData.strNormalGuid))
                {
                    textureInfo.normal = textureList[textureList.Count - 1];
                    if (textureInfo.normal == null)
                    {
                        Debug.LogError("LoadTextureFromNDR, load normal failed.");
                    }
                } else
                {
                    textureInfo.normal = null;
                }
                onLodLoaded(textureIndex, textureInfo);
            });
        }

        #endregion

        #region 混合贴图资源

        /// 笔刷贴图ID相关
        private const uint START_TEMP_BLEND_ID = 100000;
        /// <summary>
        /// Exclusive bound, so temporary blend ids run 100000–199998. They exist only as
        /// reservations in m_setTempBlendID and have no records.
        /// </summary>
        private const uint MAX_TEMP_BLEND_ID = 199999;
        private uint m_uTempBlendID = START_TEMP_BLEND_ID;
        private readonly HashSet<uint> m_setTempBlendID = new HashSet<uint>();

        private bool IsTempBlendID(uint uID)
        {
            return START_TEMP_BLEND_ID <= uID && uID < MAX_TEMP_BLEND_ID;
        }

        /// <summary>
        /// 得到新的ID
        /// </summary>
        private uint GetNewTempBlendID()
        {
            // Unlike the other allocators, this one reserves the id in the set immediately, so
            // each call returns a different id even when nothing else is stored.
            for (uint k = m_uTempBlendID; k < MAX_TEMP_BLEND_ID; k++)
            {
                if (!m_setTempBlendID.Contains(k))
                {
                    m_uTempBlendID = k;
                    m_setTempBlendID.Add(k);
                    return k;
                }
            }

            Debug.LogError("GetNewTempBlendID is Error");
            return 0;
        }

        #endregion

        #region 重复贴图资源

        /// 重复贴图ID相关
        private const uint START_REPEAT_ID = 300000;
        /// <summary>
        /// Allocated repeat ids run 300000–399997; 399998 is outside every range, and 399999 is a
        /// single fixed placeholder id that IsRepeatTexID also accepts.
        /// </summary>
        private const uint MAX_REPEAT_ID = 399998;
        private const uint TEMP_REPEAT_ID = 399999;

        private uint m_uTempRepeatID = START_REPEAT_ID;
        /// <summary>
        /// Every repeat id in use, whether allocated here or registered from saved data through
        /// AddRepeatID, so GetNewRepeatID skips them.
        /// </summary>
        private readonly HashSet<uint> m_setTempRepeatID = new HashSet<uint>();

        private readonly Dictionary<uint, TextureDataBase> m_dicRepeatID2TextureData = new Dictionary<uint, TextureDataBase>();

        public bool IsRepeatTexID(uint uID)
        {
            return (START_REPEAT_ID <= uID && uID < MAX_REPEAT_ID) || uID == TEMP_REPEAT_ID;
        }

        /// <summary>
        /// Registers an id chosen elsewhere, such as a saved one, so that GetNewRepeatID never
        /// hands it out again.
        /// </summary>
        private void AddRepeatID(uint uID)
        {
            if (!m_setTempRepeatID.Contains(uID))
            {
                m_setTempRepeatID.Add(uID);
            }
        }

        /// <summary>
        /// Reserves the first free id from the cursor, like GetNewTempBlendID; a full range gives
        /// 0.
        /// </summary>
        private uint GetNewRepeatID()
        {
            for (uint k = m_uTempRepeatID; k < MAX_REPEAT_ID; k++)
            {
                if (!m_setTempRepeatID.Contains(k))
                {
                    m_uTempRepeatID = k;
                    m_setTempRepeatID.Add(k);
                    return k;
                }
            }

            Debug.LogError("GetNewTempRepeatID is Error");
            return 0;
        }

        private uint GetTempRepeatID()
        {
            return TEMP_REPEAT_ID;
        }

        /// <summary>
        /// 添加重复材质
        /// </summary>
        private string AddRepeatTextureData(uint uTextureID, uint uBaseId, string jsonGuid, string strName,
            Vector2 tilling, Vector2 offset, float rotation, Color color, out uint uRepeatTextureID)
        {
            uRepeatTextureID = 0;
            TextureDataRepeat data = new TextureDataRepeat();
            data.nType = TextureDataType.Repeat;
            data.strName = strName;
            data.strJsonGuid = jsonGuid;
            data.uID = uTextureID;

            AddRepeatID(uTextureID);

            data.tilling = tilling;
            data.offset = offset;
            data.rotation = rotation;
            data.color = color;

            TextureDataBase baseData = GetTextureDataBase(uBaseId);
            if (baseData == null)
            {
                baseData = new TextureDataBase();
                baseData.uID = uBaseId;
                baseData.strJsonGuid = jsonGuid;
            }

            data.baseTexture = baseData;
            m_dicRepeatID2TextureData[uTextureID] = data;
            
            uRepeatTextureID = data.uID;
            return null;
        }
        
        /// <summary>
        /// 添加重复材质
        /// </summary>
        private string AddRepeatTextureData(uint uBaseId, Vector2 tilling, Vector2 offset, float rotation, Color color, out uint uRepeatTextureID)
        {
            string errorTips = null;
            uRepeatTextureID = 0;

            TextureDataBase baseData = GetTextureDataBase(uBaseId);

            if (baseData != null)
            {
                TextureDataRepeat data = new TextureDataRepeat();

                // data is passed by ref so that on a match it is replaced by the existing record,
                // whose id is then returned.
                if (! IsTheSameRepeatTextureData(uBaseId, tilling, offset, rotation, color, ref data))
                {
                    data.nType = TextureDataType.Repeat;
                    data.strName = CreateRepeatName(baseData.strName, tilling, offset, rotation, color);
                    data.strJsonGuid = baseData.strJsonGuid;

                    data.baseTexture = baseData;

                    data.uID = GetNewRepeatID();
                    data.tilling = tilling;
                    data.offset = offset;
                    data.rotation = rotation;
                    data.color = color;

                    m_dicRepeatID2TextureData[data.uID] = data;
                }

                uRepeatTextureID = data.uID;
            }
            else
            {
                errorTips = "无效的uBaseId";
            }
            
            return errorTips;
        }

        /// <summary>
        /// 是否是相同的Repeat贴图
        /// </summary>
        private bool IsTheSameRepeatTextureData(uint uBaseID, Vector2 tilling, Vector2 offset, float rotation, Color color, ref TextureDataRepeat data)
        {
            float fThr = 0.0001f;

            foreach (var dataRepeat in m_dicRepeatID2TextureData)
            {
                TextureDataRepeat dataTmp = (TextureDataRepeat)dataRepeat.Value;
                if (dataTmp.baseTexture.uID != uBaseID)
                {
                    continue;
                }
                if (Mathf.Abs(dataTmp.tilling.x - tilling.x) >= fThr ||
                    Mathf.Abs(dataTmp.tilling.y - tilling.y) >= fThr)
                {
                    continue;
                }
                if (Mathf.Abs(dataTmp.offset.x - offset.x) >= fThr ||
                    Mathf.Abs(dataTmp.offset.y - offset.y) >= fThr)
                {
                    continue;
                }
                if (Mathf.Abs(dataTmp.rotation - rotation) >= fThr)
                {
                    continue;
                }

                if (color != dataTmp.color)
                {
                    continue;
                }

                data = dataTmp;
                return true;
            }

            return false;
        }

        /// <summary>
        /// 加载重复贴图的base-回调用
        /// </summary>
        private void MultiLoadRepeatTextures(TextureInfo textureInfo, MaterialMgr.LoadTextureFinishedCallback onLodLoaded)
        {
            // The same TextureInfo is handed to LoadTexture for the base id, so the base load also
            // sets its success flag; the maps are then copied and the result is reported under the
            // repeat entry's own nTextureIndex. uBaseTextureID must already be set by the caller.
            LoadTexture(textureInfo.uBaseTextureID, 0, textureInfo, (textureIndex, outTexInfo) =>
            {
                textureInfo.diffuse = outTexInfo.diffuse;
                textureInfo.specular = outTexInfo.specular;
                textureInfo.normal = outTexInfo.normal;

                onLodLoaded(textureInfo.nTextureIndex, textureInfo);
            });
        }

        #endregion

        #region 资源最终加载状态数据

        /// <summary>
        /// Load state per id, written by StartLoadTexture and its callbacks and read through
        /// GetLoadTextureStateData.
        /// </summary>
        private Dictionary<uint, TextureLoadStateData> m_dicTextureLoadStateData = new Dictionary<uint, TextureLoadStateData>();

        /// <summary>
        /// A struct, so reads hand out copies and every change has to be written back into the
        /// dictionary.
        /// </summary>
        public struct TextureLoadStateData
        {
            public TextureLoadStateType nType;
            public float        fStartLoadTime;
            public uint         uID;
            public string       strName;
        }

        /// <summary>
        /// None is the initial value before StartLoadTexture picks a path; Loading, Loaded and
        /// Error follow the load's progress.
        /// </summary>
        public enum TextureLoadStateType
        {
            None = 0,
            Loading,
            Loaded,
            Error,
        }

        #endregion

        #region 通用属性接口

        /// <summary>
        /// Builds a display name from tiling.x, rotation, offset.x, offset.y and the colour;
        /// tiling.y isn't part of it. For example, "Rock" with tiling (2,3), rotation 45, offset
        /// (0.5,0) and white gives "Rock(2_45_0.5_0)RGB(1,1,1)".
        /// </summary>
        public string CreateRepeatName(string baseName, Vector2 tilling, Vector2 offset, float rotation, Color color)
        {
            return baseName + "(" + tilling.x + "_"  + rotation + "_" + offset.x + "_" + offset.y + ")"
                  + "RGB(" + color.r + "," + color.g + "," + color.b + ")";
        }

        /// <summary>
        /// Folder-name prefix that makes the local scan require separate _D and _N subfolders.
        /// </summary>
        public static string HavsNoramlFlag = "Pro";

        /// <summary>
        /// Set once during static initialisation from Unity's streaming assets path and ends with a
        /// slash, so relative paths are appended directly.
        /// </summary>
        private static readonly String LOCAL_TEXTURE_PATH = Application.streamingAssetsPath + "/LocalTextures/";
        #endregion

        #region 公用

        private const uint INVALID_ID = 0;

        //  uID 唯一性判断
        private readonly Dictionary<string, uint> m_dicJsonGuid2ID = new Dictionary<string, uint>();
        /// <summary>
        /// Tag to NDR ids, created empty by GetNDRListTextureID before loading and then filled by
        /// AnalysisTextureData.
        /// </summary>
        private Dictionary<string, List<uint>> m_dicTags2ListID = new Dictionary<string, List<uint>>();
        /// <summary>
        /// Local folder path to remote jsonGuid, filled by BindLocalPath2Guid and read by
        /// TransLocalID2NDRId.
        /// </summary>
        private Dictionary<string, string> m_dicLocalPath2Guid = new Dictionary<string, string>();

        /// <summary>
        /// Callbacks waiting on a tag's load; an entry exists only while that load is running.
        /// </summary>
        private Dictionary<string, List<Action<List<uint>>>> m_dicTags2ListIDCallback = new Dictionary<string, List<Action<List<uint>>>>();

        #endregion

        #region 单例

        /// <summary>
        /// Set by Instance and cleared by DestroyInstance.
        /// </summary>
        private static TextureManager instance = null;
        
        #endregion
    }
}
