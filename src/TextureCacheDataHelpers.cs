/*
 * Reads and rewrites the texture cache JSON kept in StreamingAssets, whose root holds a
 * "TextureData" array of flat objects with dotted keys such as "tilling.x". Reading keeps only
 * Common entries and normalises them: tilling under 0.25 becomes 1, a missing color becomes white,
 * and empty guid strings become null. Saving rebuilds the whole array from a map keyed by texture
 * ID. It writes shared fields for every entry and extra fields by type, and Common entries store
 * missing guids as empty strings, which the reader maps back to null. Blend and Repeat entries can
 * be saved but are skipped when read back.
 */
using System.Collections.Generic;
using LitJson;
using TerrainCommon;
using TerrainFactoryPlugin;
using UnityEngine;

namespace VoxelTerrainCore
{
    internal class TextureCacheDataHelpers
    {
        internal static List<TextureDataCommon> ReadTextureCacheDataFile()
        {
            List<TextureDataCommon> list = new List<TextureDataCommon>();
            // The file is loaded synchronously through the streaming-assets loader, while saving
            // writes to Application.streamingAssetsPath with the same constant appended.
            JsonData jsonData = JsonMapper.ToObject(WWWUtils.LoadStreamingTextSync(FactoryConstants.TEXTURE_CACHE_DATA, null));

            // An empty root or a root without "TextureData" yields an empty list and an error log
            // rather than an exception.
            if (jsonData.IsEmpty())
            {
                Debug.LogError("json is Empty !");
                return list;
            }
            if (!jsonData.ContainsKey("TextureData"))
            {
                Debug.LogError("TextureData is not ContainsKey!");
                return list;
            }

            JsonData textureDataListData = jsonData["TextureData"];
            var length = textureDataListData.Count;
            for (int i = 0; i < length; i++)
            {
                JsonData textureData = textureDataListData[i];
                uint uTextureID = textureData["TextureID"].AsUint;
                TextureDataType nType = (TextureDataType)textureData["nType"].AsInt;

                // Entries of any type other than Common are logged and skipped, so the returned
                // list can be shorter than the array.
                if (nType != TextureDataType.Common)
                {
                    Debug.LogError("TextureDataType.Common != nType …… nType = " + nType);
                    continue;
                }

                #region Common

                TextureDataCommon dataCommon = new TextureDataCommon();
                dataCommon.nType = nType;
                dataCommon.strJsonGuid = textureData["strJsonGuid"].AsString;
                dataCommon.strName = textureData["strName"].AsString;
                dataCommon.uID = textureData["uID"].AsUint;
                dataCommon.tilling.x = textureData["tilling.x"].AsFloat;
                // Tilling below 0.25, including zero and negative values, is forced to 1; for
                // example, 0.1 becomes 1 while 0.25 stays 0.25.
                dataCommon.tilling.x = (dataCommon.tilling.x < 0.25) ? 1 : dataCommon.tilling.x;
                dataCommon.tilling.y = textureData["tilling.y"].AsFloat;
                dataCommon.tilling.y = (dataCommon.tilling.y < 0.25) ? 1 : dataCommon.tilling.y;
                dataCommon.offset.x = textureData["offset.x"].AsFloat;
                dataCommon.offset.y = textureData["offset.y"].AsFloat;
                dataCommon.rotation = textureData["rotation"].AsFloat;

                // All three channels must be present for the stored color to be used, and the
                // resulting color has alpha 1; otherwise white is used.
                if (textureData.ContainsKey("color.r") && textureData.ContainsKey("color.g") && textureData.ContainsKey("color.b"))
                {
                    float r = textureData["color.r"].AsFloat;
                    float g = textureData["color.g"].AsFloat;
                    float b = textureData["color.b"].AsFloat;
                    dataCommon.color = new Color(r, g, b);
                }
                else
                {
                    dataCommon.color = Color.white;
                }

                // An absent key leaves the guid at its default of null, and an empty string is
                // also stored as null, so callers need only a null check.
                if (textureData.ContainsKey("strDiffuseGuid"))
                {
                    dataCommon.strDiffuseGuid = textureData["strDiffuseGuid"].AsString;
                    if (string.IsNullOrEmpty(dataCommon.strDiffuseGuid))
                    {
                        dataCommon.strDiffuseGuid = null;
                    }
                }

                if (textureData.ContainsKey("strSpecularGuid"))
                {
                    dataCommon.strSpecularGuid = textureData["strSpecularGuid"].AsString;
                    if (string.IsNullOrEmpty(dataCommon.strSpecularGuid))
                    {
                        dataCommon.strSpecularGuid = null;
                    }
                }

                if (textureData.ContainsKey("strNormalGuid"))
                {
                    dataCommon.strNormalGuid = textureData["strNormalGuid"].AsString;
                    if (string.IsNullOrEmpty(dataCommon.strNormalGuid))
                    {
                        dataCommon.strNormalGuid = null;
                    }
                }

                #endregion

                list.Add(dataCommon);
            }

            return list;
        }

        /// <summary>
        /// Rebuilds the file from the given map; the dictionary key, not the entry's uID, is
        /// written as TextureID.
        /// </summary>
        internal static void SaveTextureCacheDataFile(Dictionary<uint, TextureDataBase> ndrIdToTextureDataMap)
        {
            JsonData wholeConfig = null;
            string relFilePath = Application.streamingAssetsPath + FactoryConstants.TEXTURE_CACHE_DATA;
            // An existing file is read and then cleared, so none of its earlier contents survive
            // and only the rebuilt array is written back.
            if (System.IO.File.Exists(relFilePath))
            {
                wholeConfig = JsonUtils.ReadFromFile(relFilePath);
                wholeConfig.Clear();
            }
            else
            {
                wholeConfig = JsonData.CreateEmptyObj();
            }

            JsonData textureDataList = new JsonData();
            var enumer = ndrIdToTextureDataMap.GetEnumerator();
            while (enumer.MoveNext())
            {
                JsonData data = new JsonData();
                uint uTextureID = enumer.Current.Key;
                data["TextureID"] = uTextureID;

                TextureDataBase textureDataBase = enumer.Current.Value;
                TextureDataType nType = textureDataBase.nType;
                data["nType"] = (int)nType;
                // Both the numeric type, which the reader uses, and its enum name are written.
                data["TextureDataType"] = nType.ToString();
                data["strJsonGuid"] = textureDataBase.strJsonGuid;
                data["strName"] = textureDataBase.strName;
                data["uID"] = textureDataBase.uID;
                data["tilling.x"] = textureDataBase.tilling.x;
                data["tilling.y"] = textureDataBase.tilling.y;
                data["offset.x"] = textureDataBase.offset.x;
                data["offset.y"] = textureDataBase.offset.y;
                data["rotation"] = textureDataBase.rotation;
                data["color.r"] = textureDataBase.color.r;
                data["color.g"] = textureDataBase.color.g;
                data["color.b"] = textureDataBase.color.b;

                // Every entry gets the shared fields above; the switch adds fields by type, and
                // None adds nothing more.
                switch (nType)
                {
                    case TextureDataType.None:
                        break;
                    case TextureDataType.Common:
                        TextureDataCommon common = (TextureDataCommon)textureDataBase;
                        // Null and empty guids both become empty strings, so all three guid keys
                        // are present on every Common entry.
                        if (!string.IsNullOrEmpty(common.strDiffuseGuid))
                        {
                            data["strDiffuseGuid"] = common.strDiffuseGuid;
                        }
                        else
                        {
                            data["strDiffuseGuid"] = "";
                        }

                        if (!string.IsNullOrEmpty(common.strSpecularGuid))
                        {
                            data["strSpecularGuid"] = common.strSpecularGuid;
                        }
                        else
                        {
                            data["strSpecularGuid"] = "";
                        }

                        if (!string.IsNullOrEmpty(common.strNormalGuid))
                        {
                            data["strNormalGuid"] = common.strNormalGuid;
                        }
                        else
                        {
                            data["strNormalGuid"] = "";
                        }

                        break;
                    case TextureDataType.Blend:
                        {
                            TextureDataBlend blend = (TextureDataBlend)textureDataBase;
                            TextureDataBase surface = blend.dataSurface;
                            // The layer is still written when its type is not Blend; the mismatch
                            // is only logged.
                            if (surface.nType != TextureDataType.Blend)
                            {
                                Debug.LogError("dataSurface.nType != TextureDataType.Blend");
                            }

                            // The surface and side-face layers are flattened into the same object
                            // under prefixed keys such as "SurfaceTilling.x" and
                            // "SidefaceTilling.x"; layer colors are not written.
                            data["nSurfaceType"] = (int)surface.nType;
                            data["strSurfaceJsonGuid"] = surface.strJsonGuid;
                            data["strSurfaceName"] = surface.strName;
                            data["uSurfaceID"] = surface.uID;
                            data["SurfaceTilling.x"] = surface.tilling.x;
                            data["SurfaceTilling.y"] = surface.tilling.y;
                            data["SurfaceOffset.x"] = surface.offset.x;
                            data["SurfaceOffset.y"] = surface.offset.y;
                            data["SurfaceRotation"] = surface.rotation;

                            TextureDataBase baseLayer = blend.dataSideface;
                            if (baseLayer.nType != TextureDataType.Blend)
                            {
                                Debug.LogError("dataSideface.nType != TextureDataType.Blend");
                            }

                            data["nSidefaceType"] = (int)baseLayer.nType;
                            data["strSidefaceJsonGuid"] = baseLayer.strJsonGuid;
                            data["strSidefaceName"] = baseLayer.strName;
                            data["uSidefaceID"] = baseLayer.uID;
                            data["SidefaceTilling.x"] = baseLayer.tilling.x;
                            data["SidefaceTilling.y"] = baseLayer.tilling.y;
                            data["SidefaceOffset.x"] = baseLayer.offset.x;
                            data["SidefaceOffset.y"] = baseLayer.offset.y;
                            data["SidefaceRotation"] = baseLayer.rotation;

                            break;
                        }

                    // Repeat entries get no fields beyond the shared ones; this branch only logs.
                    case TextureDataType.Repeat:
                        {
                            Debug.LogError("data.nType == TextureDataType.Blend");
                            TextureDataRepeat repeat = (TextureDataRepeat)textureDataBase;
                            Debug.LogError("baseTexture.nType = " + repeat.nType);
                            break;
                        }
                }

                textureDataList.Add(data);
            }

            // The array is stored under the same key the reader looks up.
            wholeConfig.Add("TextureData", textureDataList);

            JsonUtils.WriteToFile(wholeConfig, relFilePath);
        }
    }
}
