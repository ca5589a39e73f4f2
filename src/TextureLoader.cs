/*
 * Defines the texture and material records passed between loaders, plus TextureLoader, which
 * registers a material's textures with TextureManager and MaterialMgr. Config loading runs in two
 * steps. LoadMaterialConfigInfoFromLocal registers local entries, records an old-to-new texture ID
 * table and returns the tuples TextureManager placed in remainList; LoadMaterialConfigInfo then
 * passes those tuples on with a completion callback. LoadMaterialInfo registers textures by the
 * material's ID type and rewrites IDs through that table, so the table must be filled first, and
 * Clear empties it. CollectResourceId and LoadMaterialListIDInfo only gather identifiers and
 * register nothing.
 */
using System;
using System.Collections.Generic;
using LitJson;
using TerrainCommon;
using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// Per-texture record holding loaded textures and layout values; nTextureIndex starts at -1.
    /// </summary>
    public class TextureInfo
    {
        public int nTextureIndex = -1;
        public string name;
        public Texture diffuse;
        public Texture specular;
        public Texture normal;
        public uint uTextureID;
        public uint uBaseTextureID;
        public bool bLoadSuccess;
        public float tillingX;
        public float tillingY;
        public float offsetX;
        public float offsetY;
        public float rotation;
        public float colorR;
        public float colorG;
        public float colorB;
    }

    /// <summary>
    /// Marked Serializable so Unity can show the template and slot fields in the inspector; the
    /// runtime lists and counters below are hidden there.
    /// </summary>
    [System.Serializable]
    public class MatInfo
    {
        public bool blend = false;
        public Material baseLayerTemplate;
        public Material addLayerTemplate;
        public Material farMeshTemplate;
        public Material HeightMapTemlate_Base; //for Height Map
        public Material HeightMapTemlate_Add;  //for Height Map

        public bool changeRenderQueue = true;
        public bool recieveShadow = true;
        public bool castShadow = true;

        public string[] textureSlots;
        public string[] normalSlots;
        public string[] tillingOffsets;
        public string[] rotations;
        public string[] colors;

        [HideInInspector]
        public List<TextureInfo> texInfoList = new List<TextureInfo>();
        [HideInInspector]
        public List<uint> usedTexInfoList = new List<uint>();
        [HideInInspector]
        public int NextTextureIndex = 0;
        [HideInInspector]
        public int NextRenderQueue = 2000;

        /// <summary>
        /// Resets the texture list and both counters, with the render queue back to 2000;
        /// usedTexInfoList is left as it is.
        /// </summary>
        public void Clear()
        {
            texInfoList.Clear();
            NextTextureIndex = 0;
            NextRenderQueue = 2000;
        }
    }

    /// <summary>
    /// Carries the same layout fields as TextureDataBase plus a base ID, with the same defaults.
    /// </summary>
    public class TextureProperty
    {
        public string strJsonGuid;
        public string strName;
        public uint uId;
        public uint uBaseId;
        public Vector2 tilling = new Vector2(1, 1);
        public Vector2 offset = new Vector2(0, 0);
        public float rotation = 0;
        public Color color = Color.white;
    }

    /// <summary>
    /// Shared fields for every kind of texture data; nType starts as None, and the defaults give
    /// tilling 1,1, zero offset, no rotation and a white tint.
    /// </summary>
    public class TextureDataBase
    {
        public TextureDataType nType = TextureDataType.None;
        public string strJsonGuid;
        public string strName;
        public uint uID;
        public Vector2 tilling = new Vector2(1, 1);
        public Vector2 offset = new Vector2(0, 0);
        public float rotation = 0;
        public Color color = Color.white;
    }

    public class TextureDataCommon : TextureDataBase
    {
        public string strDiffuseGuid;
        public string strSpecularGuid;
        public string strNormalGuid;
    }

    /// <summary>
    /// Pairs a surface layer and a side-face layer; TextureCacheDataHelpers saves both under
    /// prefixed keys.
    /// </summary>
    public class TextureDataBlend : TextureDataBase
    {
        public TextureDataBase dataSurface;
        public TextureDataBase dataSideface;
    }

    public class TextureDataRepeat : TextureDataBase
    {
        public TextureDataBase baseTexture;
    }

    public class TextureDataLocal : TextureDataCommon
    {
        public bool isSubmit = false;
        public string strTag = "";

        /// <summary>
        /// Copies each field one by one, including inherited ones, so a field added to these
        /// classes must also be added here; Vector2 and Color are value types and strings are
        /// immutable, so the copy holds no reference to mutable state from the original.
        /// </summary>
        public TextureDataLocal Clone()
        {
            TextureDataLocal textureDataLocal = new TextureDataLocal();
            textureDataLocal.nType = nType;
            textureDataLocal.strJsonGuid = strJsonGuid;
            textureDataLocal.strName = strName;
            textureDataLocal.uID = uID;
            textureDataLocal.tilling = tilling;
            textureDataLocal.offset = offset;
            textureDataLocal.rotation = rotation;
            textureDataLocal.color = color;
            textureDataLocal.strDiffuseGuid = strDiffuseGuid;
            textureDataLocal.strSpecularGuid = strSpecularGuid;
            textureDataLocal.strNormalGuid = strNormalGuid;
            textureDataLocal.isSubmit = isSubmit;
            textureDataLocal.strTag = strTag;
            return textureDataLocal;
        }
    }

    public class TextureLoader
    {
        /// <summary>
        /// Maps texture IDs used in config files to the IDs TextureManager returned; IDs not found
        /// in the table are used unchanged.
        /// </summary>
        private readonly Dictionary<uint, uint> m_dicConfigFileOld2NewTextureID = new Dictionary<uint, uint>();

        /// <summary>
        /// A null config or an empty data list returns an empty list and leaves the table
        /// untouched. Otherwise TextureManager fills remainList itself, and each returned pair
        /// overwrites any earlier entry for the same old ID.
        /// </summary>
        internal List<Tuple<string, string, uint>> LoadMaterialConfigInfoFromLocal(MaterialConfigInfo materialConfigInfo)
        {
            List<Tuple<string, string, uint>> remainList = new List<Tuple<string, string, uint>>();

            if (materialConfigInfo == null)
            {
                return remainList;
            }

            List<MaterialConfigData> list = materialConfigInfo.listMaterialConfigData;
            if (list == null || list.Count == 0)
            {
                return remainList;
            }

            List<KeyValuePair<uint, uint>> dictionary = TextureManager.Instance.AddLocalTextureDataByMaterialConfigDataList(list, remainList);
            foreach (KeyValuePair<uint, uint> pair in dictionary)
            {
                m_dicConfigFileOld2NewTextureID[pair.Key] = pair.Value;
            }

            return remainList;
        }

        /// <summary>
        /// Takes the list returned by LoadMaterialConfigInfoFromLocal and hands it to
        /// TextureManager together with the callback.
        /// </summary>
        internal void LoadMaterialConfigInfo(List<Tuple<string, string, uint>> remainList, Action onFinishedCallback)
        {
            TextureManager.Instance.AddNDRTextureDataByMaterialConfigDataList(remainList, onFinishedCallback);
        }

        /// <summary>
        /// The returned list holds only what the Add...List calls return; blend data is registered
        /// with MaterialMgr but adds nothing to the list. Guid-typed materials are registered as
        /// given, with no ID rewriting.
        /// </summary>
        internal List<TextureInfo> LoadMaterialInfo(MaterialInfo matInfo)
        {
            List<TextureInfo> textures = new List<TextureInfo>();

            switch (matInfo.nTextureIDType)
            {
                case MaterialInfo.TextureIDType.Guid:
                    if (matInfo.textureGuidList != null && matInfo.textureGuidList.Count > 0)
                    {
                        textures.AddRange(MaterialMgr.Instance.AddTextureInfosByTextureGuidList(matInfo.textureGuidList));
                    }
                    break;
                case MaterialInfo.TextureIDType.JsonGuid:
                    if (matInfo.textureGuidList != null && matInfo.textureGuidList.Count > 0)
                    {
                        textures.AddRange(MaterialMgr.Instance.AddTextureInfoByJsonGuidList(matInfo.textureGuidList));
                    }
                    if (matInfo.listBlendTextureData != null && matInfo.listBlendTextureData.Count > 0)
                    {
                        MaterialMgr.Instance.AddBlendTextureDataList(matInfo.listBlendTextureData);
                    }
                    break;
                case MaterialInfo.TextureIDType.TextureID:
                    if (matInfo.listTextureID != null && matInfo.listTextureID.Count > 0)
                    {
                        // IDs are rewritten through the table and the new list is stored back into
                        // matInfo; with a table of {5→12}, [5, 7] becomes [12, 7].
                        List<uint> newTexIDList = matInfo.listTextureID.ConvertAll(uID => !m_dicConfigFileOld2NewTextureID.ContainsKey(uID) ? uID : m_dicConfigFileOld2NewTextureID[uID]);
                        matInfo.listTextureID = newTexIDList;
                        textures.AddRange(MaterialMgr.Instance.AddTextureInfoByTextureIdList(newTexIDList));
                    }
                    if (matInfo.listRepeatTextureData != null && matInfo.listRepeatTextureData.Count > 0)
                    {
                        // Each repeat entry's base ID is rewritten the same way before
                        // registration, and the converted list replaces the one in matInfo.
                        var listRepeatTextureData = matInfo.listRepeatTextureData.ConvertAll(repeatTextureData =>
                        {
                            if (m_dicConfigFileOld2NewTextureID.ContainsKey(repeatTextureData.uBaseID))
                            {
                                repeatTextureData.uBaseID = m_dicConfigFileOld2NewTextureID[repeatTextureData.uBaseID];
                            }

                            return repeatTextureData;
                        });
                        matInfo.listRepeatTextureData = listRepeatTextureData;
                        textures.AddRange(MaterialMgr.Instance.AddTextureInfoByRepeatTextureDataList(listRepeatTextureData));
                    }
                    if (matInfo.listBlendTextureData != null && matInfo.listBlendTextureData.Count > 0)
                    {
                        // The blend ID and both layer IDs are each looked up on their own, so a
                        // layer can be remapped even when the blend ID itself is not in the table.
                        for (int i = 0; i < matInfo.listBlendTextureData.Count; ++i)
                        {
                            BlendTextureData blendTextureData = matInfo.listBlendTextureData[i];
                            if (m_dicConfigFileOld2NewTextureID.ContainsKey(blendTextureData.uID))
                            {
                                blendTextureData.uID = m_dicConfigFileOld2NewTextureID[blendTextureData.uID];
                            }

                            if (m_dicConfigFileOld2NewTextureID.ContainsKey(blendTextureData.dataSurface.uID))
                            {
                                blendTextureData.dataSurface.uID = m_dicConfigFileOld2NewTextureID[blendTextureData.dataSurface.uID];
                            }

                            if (m_dicConfigFileOld2NewTextureID.ContainsKey(blendTextureData.dataSideface.uID))
                            {
                                blendTextureData.dataSideface.uID = m_dicConfigFileOld2NewTextureID[blendTextureData.dataSideface.uID];
                            }

                            MaterialMgr.Instance.AddBlendTextureData(blendTextureData);
                        }
                    }
                    break;
            }

            return textures;
        }

        /// <summary>
        /// Empties the ID table; without this, entries from an earlier config would keep rewriting
        /// IDs in later LoadMaterialInfo calls.
        /// </summary>
        internal void Clear()
        {
            m_dicConfigFileOld2NewTextureID.Clear();
        }

        /// <summary>
        /// 收集资源ID
        /// </summary>
        public HashSet<string> CollectResourceId(MaterialInfo matInfo, HashSet<string> remainIdSet)
        {
            // Returns the local ID set and, as a side effect, adds to the caller's remainIdSet.
            // IDs from Guid materials go only into the returned set, while the guid lists of
            // JsonGuid materials go into both sets.
            HashSet<string> retLocalIdSet = new HashSet<string>();

            switch (matInfo.nTextureIDType)
            {
                case MaterialInfo.TextureIDType.Guid:
                    if (matInfo.textureGuidList != null && matInfo.textureGuidList.Count > 0)
                    {
                        retLocalIdSet.UnionWith(matInfo.textureGuidList);
                    }
                    break;
                case MaterialInfo.TextureIDType.JsonGuid:
                    if (matInfo.textureGuidList != null && matInfo.textureGuidList.Count > 0)
                    {
                        retLocalIdSet.UnionWith(matInfo.textureGuidList);
                        remainIdSet.UnionWith(matInfo.textureGuidList);
                    }
                    if (matInfo.listBlendTextureData != null && matInfo.listBlendTextureData.Count > 0)
                    {
                        foreach (var blendTextureData in matInfo.listBlendTextureData)
                        {
                            // For each blend, the surface and side-face keys always go into the
                            // returned set. Keys that pass StringUtils.IsGuid also go to
                            // remainIdSet; for the others, their sub local texture paths from
                            // TextureManager are added to the returned set.
                            List<string> list = new List<string>();
                            list.Add(blendTextureData.dataSurface.strJsonGuid);
                            list.Add(blendTextureData.dataSideface.strJsonGuid);
                            foreach (var strJsonGuid in list)
                            {
                                retLocalIdSet.Add(strJsonGuid);
                                if (StringUtils.IsGuid(strJsonGuid))
                                {
                                    remainIdSet.Add(strJsonGuid);
                                }
                                else
                                {
                                    retLocalIdSet.UnionWith(TextureManager.Instance.GetSubLocalTexturePathSet(strJsonGuid));
                                }
                            }
                        }
                    }
                    break;
                case MaterialInfo.TextureIDType.TextureID:
                    // For TextureID materials only the repeat entries are examined, with the same
                    // guid split as the blend layers above; listTextureID and blend data add
                    // nothing here.
                    if (matInfo.listRepeatTextureData != null && matInfo.listRepeatTextureData.Count > 0)
                    {
                        foreach (var repeatTextureData in matInfo.listRepeatTextureData)
                        {
                            retLocalIdSet.Add(repeatTextureData.strJsonGuid);
                            if (StringUtils.IsGuid(repeatTextureData.strJsonGuid))
                            {
                                remainIdSet.Add(repeatTextureData.strJsonGuid);
                            }
                            else
                            {
                                retLocalIdSet.UnionWith(TextureManager.Instance.GetSubLocalTexturePathSet(repeatTextureData.strJsonGuid));
                            }
                        }
                    }
                    break;
            }

            return retLocalIdSet;
        }

        /// <summary>
        /// 加载贴图引用资源列表
        /// </summary>
        internal List<string> LoadMaterialListIDInfo(MaterialInfo matInfo)
        {
            // Results arrive through callbacks that append to textureList, and the list is
            // returned right after the calls, so it holds only what the callbacks added by then;
            // being a list, it keeps duplicates.
            List<string> textureList = new List<string>();
            switch (matInfo.nTextureIDType)
            {
                case MaterialInfo.TextureIDType.Guid:
                    {
                        if (matInfo.textureGuidList != null && matInfo.textureGuidList.Count > 0)
                        {
                            foreach (var guid in matInfo.textureGuidList)
                            {
                                textureList.Add(guid);
                            }
                        }
                    }
                    break;
                case MaterialInfo.TextureIDType.JsonGuid:
                    {
                        if (matInfo.textureGuidList != null && matInfo.textureGuidList.Count > 0)
                        {
                            foreach (string guid in matInfo.textureGuidList)
                            {
                                // For JsonGuid materials, both the guid list and each blend's own
                                // key are resolved through MaterialMgr.
                                MaterialMgr.Instance.GetTextureListByJsonGuid(guid, list => textureList.AddRange(list));
                            }
                        }
                        if (matInfo.listBlendTextureData != null && matInfo.listBlendTextureData.Count > 0)
                        {
                            foreach (BlendTextureData blendTextureData in matInfo.listBlendTextureData)
                            {
                                MaterialMgr.Instance.GetTextureListByJsonGuid(blendTextureData.strJsonGuid, list => textureList.AddRange(list));
                            }
                        }
                    }
                    break;
                case MaterialInfo.TextureIDType.TextureID:
                    {
                        // Repeat entries are looked up by base ID, then plain texture IDs, then
                        // blend IDs, and results are appended in that order; these are the IDs
                        // currently stored in matInfo, which LoadMaterialInfo may already have
                        // rewritten.
                        if (matInfo.listRepeatTextureData != null && matInfo.listRepeatTextureData.Count > 0)
                        {
                            for (int i = 0; i < matInfo.listRepeatTextureData.Count; ++i)
                            {
                                MaterialMgr.Instance.GetTextureListByID(matInfo.listRepeatTextureData[i].uBaseID, list => textureList.AddRange(list));
                            }
                        }

                        if (matInfo.listTextureID != null && matInfo.listTextureID.Count > 0)
                        {
                            for (int i = 0; i < matInfo.listTextureID.Count; ++i)
                            {
                                MaterialMgr.Instance.GetTextureListByID(matInfo.listTextureID[i], list => textureList.AddRange(list));
                            }
                        }

                        if (matInfo.listBlendTextureData != null && matInfo.listBlendTextureData.Count > 0)
                        {
                            for (int i = 0; i < matInfo.listBlendTextureData.Count; ++i)
                            {
                                MaterialMgr.Instance.GetTextureListByID(matInfo.listBlendTextureData[i].uID, list => textureList.AddRange(list));
                            }
                        }
                    }
                    break;
            }

            return textureList;
        }
    }
}
