/*
 * Captures a map's surface materials, decorations, lights, ocean, caustics, post-effect settings,
 * VR view, roads and GPU-instanced vegetation into plain info objects, and writes and reads each
 * of them as a tagged section of a binary stream. The Collect methods pull live state from scene
 * singletons, translate IDs and local paths, and add every resource guid they meet to the shared
 * hashDependGuids set. Each Write method emits a section-name string followed by counts and
 * values. Its Read counterpart checks that name and reads the same fields in the same order, so a
 * change to one side must be made to the other.
 */
using UnityEngine;
using System.Collections.Generic;

using VoxelTerrainCore.Script.Road;
using System;
using VoxelTerrainCore.Ceto;
using VoxelTerrainCore.Utils;
using GPUInstancer;

namespace VoxelTerrainCore
{
	/// <summary>
	/// Holds one info object per map section. These fields are the output of the Collect methods
	/// and the input of the Write methods, and the Read methods replace them with fresh objects
	/// parsed from a stream. The base class fixes no section order, so a subclass's serialize and
	/// analyze overrides must call the Write and Read pairs in the same sequence.
	/// </summary>
	public abstract class MapNormalData
	{
		/// <summary>
		/// Does nothing, so every info field starts null; a section has data only after its Collect
		/// or Read method has run.
		/// </summary>
		public MapNormalData ()
		{
		}
        /// <summary>
        /// Resource guids the collected map depends on. Only CollectDependGuid adds to it and
        /// nothing in this class clears it, so collecting twice on one instance keeps the earlier
        /// entries, while the set itself removes duplicates.
        /// </summary>
        public HashSet<string> hashDependGuids = new HashSet<string>();

        /// <summary>
        /// 收集资源依赖
        /// </summary>
        /// <param name="guid"> guid </param>
        private void CollectDependGuid(string guid)
        {
            // Only strings that StringUtils.IsGuid accepts are recorded. Anything else, such as a
            // local path that could not be mapped to a guid, is logged and dropped, so callers can
            // pass lookup results straight in without checking them first.
            if (StringUtils.IsGuid(guid))
            {
                // Checking Contains first leaves the set unchanged for a guid already seen; for
                // example, a texture used by two layers is listed once.
                if (!hashDependGuids.Contains(guid))
                {
                    hashDependGuids.Add(guid);
                }
            }
            else
            {
                Debug.Log("非guid ：" + guid);
            }
        }

        /// <summary>
        /// 获取资源依赖
        /// </summary>
        /// <returns> 资源依赖列表 </returns>
        public List<string> GetDependGuids()
        {
            // Returns a new list, so callers can change it without touching the set; its order
            // follows HashSet enumeration and is not tied to the order in which guids were
            // collected.
            return new List<string>(hashDependGuids);
        }


        /// <summary>
        /// Surface material section holding texture IDs, repeat layers and blend layers, filled by
        /// CollectMaterialInfo or ReadMaterialInfo.
        /// </summary>
        public MaterialInfo materialInfo;//材质数据
        /// <summary>
        /// Decoration section whose decorationGuidList and templateInfoList are index-aligned:
        /// entry i of the template list holds the placements of the kind named by entry i of the
        /// guid list.
        /// </summary>
        public DecorationInfo decoInfo;//装饰物数据
        /// <summary>
        /// Point and spot light records, kept in two separate lists.
        /// </summary>
        public LightInfo lightInfo;//灯光数据
        public SimpleWaterInfo simpleWaterInfo;
        /// <summary>
        /// Ocean section, which also carries the sampled ocean height grid as a float array.
        /// </summary>
        public OceanInfo oceanInfo;//海洋数据
        public CausticsInfo causticsInfo;//焦散数据
        /// <summary>
        /// Post-effect section. CollectAfterFilter only default-constructs it, so its values are
        /// either AfterFilterInfo's defaults or whatever ReadAfterFilter parsed.
        /// </summary>
        public AfterFilterInfo afterfilterInfo;//后期属性

        /// <summary>
        /// VR view section holding two paths with a height and rotation for each, told apart by the
        /// Yj and Zj suffixes, plus an optional template.
        /// </summary>
        public VRViewInfo vrViewInfo;//VR视景信息

        /// <summary>
        /// Road section whose two index lists run parallel to the point list and the arc-line list.
        /// </summary>
        public RoadInfo roadInfo;//道路数据

        public BrushArgInfo brushInfo;//笔刷属性

        /// <summary>
        /// Wind settings, vegetation model entries and per-area density maps. This section is built
        /// by GPUInstancerDecManager; CollectGPUInstancerDecInfo only normalizes its guids and
        /// records dependencies.
        /// </summary>
        public GPUInstancer.GPUInstancerDecInfo GPUDecInfo;//GPUInstancer 树草

        /// <summary>
        /// 收集数据
        /// </summary>
        abstract public void CollectNormalData();


        /// <summary>
        ///  解析地图数据
        /// </summary>
        abstract public void AnalyzeNormalData(ByteArrayReader byteArrayBuilder);

        /// <summary>
        ///  序列化地图数据
        /// </summary>
        abstract public void SerializeNormalData(ref System.IO.BinaryWriter bw);
      
		/// <summary>
        /// 得到地表材质信息
        /// </summary>
        protected bool CollectMaterialInfo()
        {
            // Starts a fresh MaterialInfo on every call, dropping data from an earlier collection
            // or read. textureGuidList is not set here and stays null, which WriteMaterialInfo
            // writes as a count of 0.
            materialInfo = new MaterialInfo();
            materialInfo.listTextureID = new List<uint>();

            // Without a material manager the method returns false after setting only listTextureID
            // and listBlendTextureData to empty lists; listRepeatTextureData is not created on
            // this path.
            if (MaterialMgr.Instance == null)
            {
                materialInfo.listBlendTextureData = new List<BlendTextureData>();
                Debug.LogError("MaterialMgr.Instance is null !");
                return false;
            }

            // Each TextureInfo is one surface layer, and the loop below keeps the manager's layer
            // order in listTextureID.
            List<TextureInfo> listAllTexInfo = MaterialMgr.Instance.GetMatInfo().texInfoList;

            materialInfo.listRepeatTextureData = new List<RepeatTextureData>();

            //收集列表
            if (listAllTexInfo != null && listAllTexInfo.Count != 0)
            {
                foreach (var it in listAllTexInfo)
                {
                    // The local IDs are kept for the repeat-layer test, while the IDs translated
                    // by TransLocalID2NDRId are the ones stored and used for lookups.
                    uint oldTextureID = it.uTextureID;
                    uint oldBaseTextureID = it.uBaseTextureID;

                    uint newTextureID = TextureManager.Instance.TransLocalID2NDRId(oldTextureID);
                    uint newBaseTextureID = TextureManager.Instance.TransLocalID2NDRId(oldBaseTextureID);
                    // 重复层
                    if (oldBaseTextureID != 0 && oldBaseTextureID != oldTextureID)
                    {
                        // A layer counts as a repeat layer only when its base is non-zero and is a
                        // different texture. Example: uTextureID 7 with uBaseTextureID 0 or 7 is a
                        // plain layer; with uBaseTextureID 3 it adds a RepeatTextureData whose uID
                        // and uBaseID are the translated 7 and 3, carrying the layer's tiling,
                        // offset, rotation and color.
                        RepeatTextureData addRtd = new RepeatTextureData
                        {
                            uID = newTextureID,
                            uBaseID = newBaseTextureID,
                            tillingX = it.tillingX,
                            tillingY = it.tillingY,
                            offsetX = it.offsetX,
                            offsetY = it.offsetY,
                            rotation = it.rotation,
                            colorR = it.colorR,
                            colorG = it.colorG,
                            colorB = it.colorB,
                        };

                        materialInfo.listRepeatTextureData.Add(addRtd);
                    }

                    // Every layer, repeat or not, goes into listTextureID, so that list has one
                    // entry per TextureInfo while listRepeatTextureData holds only the repeat
                    // layers.
                    materialInfo.listTextureID.Add(newTextureID); //添加此图层

                    //收集依赖
                    string textureJsonGuid = MaterialMgr.Instance.GetTextureJsonGuid(newTextureID);
                    // Dependencies are looked up from the translated ID: first the texture's json
                    // guid, then the diffuse and normal guids stored under that json guid. Any
                    // lookup that does not give a guid is logged and skipped by CollectDependGuid.
                    CollectDependGuid(textureJsonGuid);

                    string diffGuid = TextureManager.Instance.GetDiffuseGuidByTextureID(textureJsonGuid);
                    CollectDependGuid(diffGuid);

                    string normalGuid = TextureManager.Instance.GetNormalGuidByTextureID(textureJsonGuid);
                    CollectDependGuid(normalGuid);
                }
            }

            // Blend layers are collected even when there were no texture layers.
            materialInfo.listBlendTextureData = new List<BlendTextureData>();
            //收集混合层列表
            List<BlendTextureData> listBlendTex = MaterialMgr.Instance.GetAllBlendData();
            // Null or empty manager data leaves listBlendTextureData as an empty list rather than
            // null, so the writer can always take its Count.
            if (listBlendTex != null && listBlendTex.Count != 0)
            {
                foreach (var it in listBlendTex)
                {
                    BlendTextureData oldBlendTexData = it;

                    // Builds a new BlendTextureData instead of editing the manager's entry. The
                    // top-level uID and the uIDs of both the surface and side-face sub-layers are
                    // translated, while names, json guids and texture indices are copied
                    // unchanged.
                    BlendTextureData addBtd = new BlendTextureData
                    {
                        strName = oldBlendTexData.strName,
                        strJsonGuid = oldBlendTexData.strJsonGuid,
                        uID = TextureManager.Instance.TransLocalID2NDRId(oldBlendTexData.uID),
                        dataSurface = new BlendTextureSubData
                        {
                            strJsonGuid = oldBlendTexData.dataSurface.strJsonGuid,
                            nTextureIndex = oldBlendTexData.dataSurface.nTextureIndex,
                            uID = TextureManager.Instance.TransLocalID2NDRId(oldBlendTexData.dataSurface.uID)
                        },
                        dataSideface = new BlendTextureSubData
                        {
                            strJsonGuid = oldBlendTexData.dataSideface.strJsonGuid,
                            nTextureIndex = oldBlendTexData.dataSideface.nTextureIndex,
                            uID = TextureManager.Instance.TransLocalID2NDRId(oldBlendTexData.dataSideface.uID)
                        }
                    };

                    materialInfo.listBlendTextureData.Add(addBtd);
                }
            }

            // True only means the manager existed; empty layer lists still count as success.
            return true;
        }

        /// <summary>
        /// 收集装饰物信息
        /// </summary>
        /// <returns></returns>
        protected bool CollectDecorationInfo()
        {
            // isJsonGuid is set to false here and nothing else in this method changes it, although
            // the guid list built below can hold prefixed json resource IDs.
            decoInfo = new DecorationInfo();
            decoInfo.decorationGuidList = new List<string>();//装饰物guid列表
            decoInfo.templateInfoList = new List<DecorationTemplateInfo>();//装饰物单体信息列表
            decoInfo.isJsonGuid = false;

            // Returns false with both lists empty when the terrain map is missing, before any
            // decoration or combined group is read.
            if (TerrainMap.GetInstance() == null)
            {
                Debug.LogError("TerrainMap.GetInstance() is null !");
                return false;
            }

            // Keys are either decoration guids or local paths; values are the placed objects of
            // that kind.
            Dictionary<string, List<DecorationObject>> listDecorations = TerrainMap.GetInstance().GetAllDecoration();
            // 强制合并的装饰物只留在合并体中，按其放置信息一并保存
            foreach (var combinedList in TerrainMap.GetInstance()._decorationObjectMgr.DicDecCombined.Values)
            {
                foreach (var combined in combinedList)
                {
                    // Decorations merged into a combined group keep their placements only in that
                    // group, so each placement is turned back into a DecorationObject under the
                    // original object's guid and saved like an ordinary placement.
                    string guid = combined.OriDecObj.Guid;
                    // The entry is replaced by a copy before anything is appended, so the List
                    // previously stored under that key is not modified. A second group with the
                    // same guid copies the first group's additions along. Example: 2 plain objects
                    // plus a group with 3 placements give a new list of 5.
                    listDecorations[guid] = listDecorations.ContainsKey(guid) ? new List<DecorationObject>(listDecorations[guid]) : new List<DecorationObject>();
                    foreach (var placeInfo in combined.ListDecPlaceInfo)
                    {
                        // Rebuilt objects are made from the placement and guid alone, with a
                        // combine argument of -1, and inherit IsMainMaterialDecoration from the
                        // group's original object so that the flag reaches the stream.
                        listDecorations[guid].Add(new DecorationObject(placeInfo, guid, null, -1) { IsMainMaterialDecoration = combined.OriDecObj.IsMainMaterialDecoration });
                    }
                }
            }
            if (listDecorations.Count != 0)
            {
                // 一种模型集
                foreach (var decoration in listDecorations)
                {
                    var decoGuid = decoration.Key;
                    var listDecoObject = decoration.Value;

                    // Kinds with no placements are skipped entirely, adding neither a guid nor a
                    // template, which keeps the two lists index-aligned.
                    if (listDecoObject != null && listDecoObject.Count != 0)
                    {
                        //处理 guid key 为 local path 的情况
                        if (!StringUtils.IsGuid(decoGuid))
                        {                          
                            // A local-path key is mapped to a guid and recorded as a dependency in
                            // its unprefixed form, and only then given the json-resource prefix.
                            // If the mapping does not give a guid, the returned value is stored
                            // without a prefix and CollectDependGuid drops it from the
                            // dependencies.
                            decoGuid = DecorationTemplateMgr.GetInstance().GetGuidByLocalPath(decoGuid);
                            CollectDependGuid(decoGuid);

                            // 全球可以打地图和装饰物，
                            // 当json找不到时，将 decoGuid == resGuid
                            // 那么 decoGuid 不能有前缀(如果有前缀，用guid检查资源依赖时，是找不到这个json资源的)
                            if (StringUtils.IsGuid(decoGuid))
                            {
                                decoGuid = TerrainFactoryPlugin.FactoryConstants.DECORATION_JSON_RESOURCE_ID_PREFIX + decoGuid;
                            }
                        }
                        else
                        {
                            // A guid key is recorded both as itself and as the json-resource or
                            // resource ID it maps to, while the list stores the prefixed form
                            // returned by GetPrefixedJsonResourceIdOrResourceId.
                            CollectDependGuid(decoGuid);

                            string jsonResIdOrResId = DecorationTemplateMgr.GetInstance().GetJsonResourceIdOrResourceId(decoGuid);
                            CollectDependGuid(jsonResIdOrResId);

                            decoGuid = DecorationTemplateMgr.GetInstance().GetPrefixedJsonResourceIdOrResourceId(decoGuid);
                        }

                        // Appended in step with templateInfoList below: one entry per non-empty
                        // kind, in dictionary enumeration order.
                        decoInfo.decorationGuidList.Add(decoGuid);

                        DecorationTemplateInfo info = new DecorationTemplateInfo();
                        List<DecPlaceInfo> listPlace = new List<DecPlaceInfo>();
                        // Iterates the original value list, the same object as listDecoObject. The
                        // converted decoGuid only changes the stored key, not which objects are
                        // saved.
                        foreach (var decoObject in decoration.Value)
                        {
                            int combateId = -1;
                            DecPlaceInfo temp = new DecPlaceInfo();
                            // The combine ID is looked up for each object, including objects
                            // rebuilt from combined groups above, and is stored with the placement
                            // and the main-material flag.
                            combateId = TerrainMap.GetInstance().GetCombateDecorationsId(decoObject);
                            temp.Set(decoObject.PlaceInfo, combateId, decoObject.IsMainMaterialDecoration);
                            listPlace.Add(temp);
                        }
                        info.decorationPlaceInfoList = listPlace;
                        decoInfo.templateInfoList.Add(info);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 收集灯光信息
        /// </summary>
        /// <returns></returns>
        protected bool CollectLightInfo()
        {
            // Both lists are created before the manager check, so a failed collection still writes
            // two zero counts.
            lightInfo = new LightInfo();
            lightInfo.pointLightList = new List<PointLightInfo>();//点光源
            lightInfo.spotLightList = new List<SpotLightInfo>();//聚光灯

            if (LightBaseManager.Instance == null)
            {
                Debug.LogError("LightManager.Instance is null !");
                return false;
            }

            // Lights that are neither Point nor Spot fall through the switch and are not saved.
            List<BaseLight> listLight = LightBaseManager.Instance.GetAllLight();
            if (listLight.Count != 0)
            {
                foreach (var it in listLight)
                {
                    LightType type = it.GetLightType();
                    switch (type)
                    {
                        case LightType.Point: //点光源
                            {
                                PointLightInfo temp = new PointLightInfo();
                                temp.colorR = it.GetColor().r;
                                temp.colorG = it.GetColor().g;
                                temp.colorB = it.GetColor().b;
                                temp.colorA = it.GetColor().a;
                                temp.intensity = it.GetIntensity();
                                temp.name = it.LightName;
                                // Position is taken from transform.position in world space, while
                                // rotation comes from localEulerAngles relative to the parent, so
                                // the stored rotation matches world orientation only for lights
                                // whose parent is not rotated.
                                temp.posX = it.transform.position.x;
                                temp.posY = it.transform.position.y;
                                temp.posZ = it.transform.position.z;
                                temp.rotateX = it.transform.localEulerAngles.x;
                                temp.rotateY = it.transform.localEulerAngles.y;
                                temp.rotateZ = it.transform.localEulerAngles.z;
                                temp.range = it.GetRange();
                                lightInfo.pointLightList.Add(temp);
                            }
                            break;
                        case LightType.Spot://聚光灯
                            {
                                // Same fields as a point light plus the cone angle. The cast to
                                // SpotLight requires that GetLightType reports Spot only for
                                // SpotLight instances, because `as` gives null for any other type.
                                SpotLightInfo temp = new SpotLightInfo();
                                temp.colorR = it.GetColor().r;
                                temp.colorG = it.GetColor().g;
                                temp.colorB = it.GetColor().b;
                                temp.colorA = it.GetColor().a;
                                temp.intensity = it.GetIntensity();
                                temp.name = it.LightName;
                                temp.posX = it.transform.position.x;
                                temp.posY = it.transform.position.y;
                                temp.posZ = it.transform.position.z;
                                temp.rotateX = it.transform.localEulerAngles.x;
                                temp.rotateY = it.transform.localEulerAngles.y;
                                temp.rotateZ = it.transform.localEulerAngles.z;
                                temp.range = it.GetRange();
                                temp.SpotAngle = (it as SpotLight).GetSpotAngle();
                                lightInfo.spotLightList.Add(temp);
                            }
                            break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        ///  收集海洋信息
        /// </summary>
        /// <returns></returns>
        protected bool CollectOceanInfo()
        {
            // Fields not reached before an early return keep OceanInfo's defaults, and
            // WriteOceanInfo still writes all of them.
            oceanInfo = new OceanInfo();
            if (TerrainMap.GetInstance() == null)
            {
                Debug.LogError("TerrainMap.GetInstance() is null !");
                return false;
            }

            // isShowOcean is read before the Ceto check, so a map without an ocean instance still
            // records whether the ocean is shown, even though the method then returns false.
            oceanInfo.isShowOcean = TerrainMap.GetInstance()._IsShowOcean;

            if (CetoWaterMannager.Instance == null ||
                CetoWaterMannager.Instance.oceanInstance == null)
            {
                return false;
            }

            // One Color local is reused for each color group, and each group is split into R, G
            // and B; alpha is not stored.
            Color col = new Color();

            //fresnelWater
            col = CetoWaterMannager.Instance.oceanInstance.defaultSkyColor;
            oceanInfo.defaultSkyColR = col.r;
            oceanInfo.defaultSkyColG = col.g;
            oceanInfo.defaultSkyColB = col.b;

            col = CetoWaterMannager.Instance.oceanInstance.defaultOceanColor;
            oceanInfo.defaultOceanColR = col.r;
            oceanInfo.defaultOceanColG = col.g;
            oceanInfo.defaultOceanColB = col.b;

            oceanInfo.windDir = CetoWaterMannager.Instance.oceanInstance.windDir;
            oceanInfo.specularRoughness = CetoWaterMannager.Instance.oceanInstance.specularRoughness;
            oceanInfo.specularIntensity = CetoWaterMannager.Instance.oceanInstance.specularIntensity;
            oceanInfo.foamIntensity = CetoWaterMannager.Instance.oceanInstance.foamIntensity;

            //waveSpectrum
            WaveSpectrum ws = CetoWaterMannager.Instance.oceanInstance.GetComponent<WaveSpectrum>();
            // Wave settings come from the WaveSpectrum component on the ocean object. GetComponent
            // returns null when the component is absent, so the ocean object must carry
            // WaveSpectrum, PlanarReflection and UnderWater for this method to read them.
            oceanInfo.foamAmount = ws.foamAmount;
            oceanInfo.windSpeed = ws.windSpeed;
            oceanInfo.waveAge = ws.waveAge;
            oceanInfo.gridScale = ws.gridScale;

            //reflection
            PlanarReflection pr = CetoWaterMannager.Instance.oceanInstance.GetComponent<PlanarReflection>();

            // Reflection values are copied only while PlanarReflection is enabled. When it is
            // disabled they keep their defaults and reflectEnable records false, so the stored
            // numbers are then not the component's settings.
            if (pr.enabled)
            {
                oceanInfo.blurIterations = pr.blurIterations;

                col = pr.reflectionTint;
                oceanInfo.reflectionTintR = col.r;
                oceanInfo.reflectionTintG = col.g;
                oceanInfo.reflectionTintB = col.b;

                oceanInfo.reflectionIntensity = pr.reflectionIntensity;
                oceanInfo.reflectionDistortion = pr.reflectionDistortion;
            }
            oceanInfo.reflectEnable = pr.enabled;

            //underWater
            UnderWater underWater = CetoWaterMannager.Instance.oceanInstance.gameObject.GetComponent<UnderWater>();

            // Underwater follows the same pattern: absorption, the four above and below modifiers
            // and refraction are saved only when UnderWater is enabled, and underWaterEnable tells
            // whether those values are meaningful.
            if (underWater.enabled)
            {
                oceanInfo.absorptionR = underWater.absorptionR;
                oceanInfo.absorptionG = underWater.absorptionG;
                oceanInfo.absorptionB = underWater.absorptionB;

                oceanInfo.aboveAbsorptionModifierScale = underWater.aboveAbsorptionModifier.scale;
                oceanInfo.aboveAbsorptionModifierIntensity = underWater.aboveAbsorptionModifier.intensity;

                col = underWater.aboveAbsorptionModifier.tint;
                oceanInfo.aboveAbsorptionModifierTintR = col.r;
                oceanInfo.aboveAbsorptionModifierTintG = col.g;
                oceanInfo.aboveAbsorptionModifierTintB = col.b;

                oceanInfo.belowAbsorptionModifierScale = underWater.belowAbsorptionModifier.scale;
                oceanInfo.belowAbsorptionModifierIntensity = underWater.belowAbsorptionModifier.intensity;

                col = underWater.belowAbsorptionModifier.tint;

                oceanInfo.belowAbsorptionModifierTintR = col.r;
                oceanInfo.belowAbsorptionModifierTintG = col.g;
                oceanInfo.belowAbsorptionModifierTintB = col.b;


                oceanInfo.aboveInscatterModifierScale = underWater.aboveInscatterModifier.scale;
                oceanInfo.aboveInscatterModifierIntensity = underWater.aboveInscatterModifier.intensity;
                // The inscatter mode is an enum value here; WriteOceanInfo stores it as an Int32.
                oceanInfo.aboveInscatterModifierMode = underWater.aboveInscatterModifier.mode;

                col = underWater.aboveInscatterModifier.color;
                oceanInfo.aboveInscatterModifierColorR = col.r;
                oceanInfo.aboveInscatterModifierColorG = col.g;
                oceanInfo.aboveInscatterModifierColorB = col.b;

                oceanInfo.belowInscatterModifierScale = underWater.belowInscatterModifier.scale;
                oceanInfo.belowInscatterModifierIntensity = underWater.belowInscatterModifier.intensity;
                oceanInfo.belowInscatterModifierMode = underWater.belowInscatterModifier.mode;

                col = underWater.belowInscatterModifier.color;
                oceanInfo.belowInscatterModifierColorR = col.r;
                oceanInfo.belowInscatterModifierColorG = col.g;
                oceanInfo.belowInscatterModifierColorB = col.b;

                oceanInfo.refractionIntensity = underWater.refractionIntensity;
                oceanInfo.refractionDistortion = underWater.refractionDistortion;
            }
            oceanInfo.underWaterEnable = underWater.enabled;

            // Water level and edge-foam alpha are stored whenever the ocean instance exists,
            // independent of the component flags. Edge foam is read from an AddAutoShoreMask on
            // the terrain map's GameObject.
            oceanInfo.waterLevel = CetoWaterMannager.Instance.oceanInstance.level;
            oceanInfo.edgeFoamAlpha = TerrainMap.GetInstance().GetComponent<AddAutoShoreMask>().edgeFoamAlpha;

            OceanHeightData oceanHeightData = new OceanHeightData();
            // The height grid is a float array taken from the static AddAutoShoreMask._Instance
            // and assigned here without a copy.
            oceanHeightData.heightData = AddAutoShoreMask._Instance.GetHeightData();

            oceanInfo.oceanHeightData = oceanHeightData;
            

            return true;
        }

        //得到焦散
        protected bool CollectCausticsInfo()
        {
            // Copies eight values from CausticsMgr._Instance. There is no path for a missing
            // manager, so the method always returns true.
            causticsInfo = new CausticsInfo();
            causticsInfo.size = CausticsMgr._Instance._CausticsSize;
            causticsInfo.colorR = CausticsMgr._Instance._CausticColor.r;
            causticsInfo.colorG = CausticsMgr._Instance._CausticColor.g;
            causticsInfo.colorB = CausticsMgr._Instance._CausticColor.b;
            causticsInfo.intensity = CausticsMgr._Instance._CausticIntensity;
            causticsInfo.mipLevel = CausticsMgr._Instance._MipLevel;
            causticsInfo.maxDepth = CausticsMgr._Instance._MaxDepth;
            causticsInfo.beginPos = CausticsMgr._Instance._BeginPos;

            return true;
        }

        //得到后期效果
        protected bool CollectAfterFilter()
        {
            // Only creates a default AfterFilterInfo and copies no live post-effect settings into
            // it, so WriteAfterFilter stores whatever defaults the type has.
            afterfilterInfo = new AfterFilterInfo();
            return true;
        }

        /// <summary>
        /// Converts 2D points to a VectorLineInfo, copying x to PosX and y to PosY in the same
        /// order. An empty input gives an empty points list, which the writer stores as count 0 and
        /// the reader turns into a null curve.
        /// </summary>
        private VectorLineInfo CollectVectorLineInfo(List<Vector2> point)
        {
            VectorLineInfo info = new VectorLineInfo();
            List<VectorLinePointInfo> listVectorPoint = new List<VectorLinePointInfo>();
            for (int i = 0; i < point.Count; ++i)
            {
                VectorLinePointInfo vectorPoint = new VectorLinePointInfo();
                vectorPoint.PosX = point[i].x;
                vectorPoint.PosY = point[i].y;
                listVectorPoint.Add(vectorPoint);
            }
            info.points = listVectorPoint;
            return info;
        }

        /// <summary>
        /// VeiwInfo
        /// </summary>
        /// <returns></returns>
        protected bool CollectVRViewInfo()
        {
            vrViewInfo = new VRViewInfo();

            // When the manager is missing, both paths are set to empty strings so WriteVRViewInfo,
            // which writes them unconditionally, still has values; heights, rotations and the
            // template keep their defaults.
            if (DistanceViewManager._Instance == null)
            {
                vrViewInfo.sYjPath = "";
                vrViewInfo.sZjPath = "";
                Debug.LogError("VRViewManager._Instance is null !");
                return false;
            }

            // Throughout this method, true selects the Yj view and false selects the Zj view.
            vrViewInfo.sYjPath = DistanceViewManager._Instance.GetPath(true);
            // A Yj path that is a local resource is converted to a guid before it is stored. The
            // result is then recorded as a dependency, and a value that is not a guid is only
            // logged.
            if (DistanceViewManager._Instance.IsLocalResource(true))
            {
                vrViewInfo.sYjPath = DecorationTemplateMgr.GetInstance().GetGuidByLocalPath(vrViewInfo.sYjPath);                        
            }
            CollectDependGuid(vrViewInfo.sYjPath);

            // The Zj path is stored in relative form through ToRelativePath and is not added to
            // the dependency set.
            vrViewInfo.sZjPath = DistanceViewManager._Instance.GetPath(false);
            vrViewInfo.sZjPath = DistanceViewManager.ToRelativePath(vrViewInfo.sZjPath);
            vrViewInfo.yPos_Yj = DistanceViewManager._Instance.GetYpos(true);
            vrViewInfo.yPos_Zj = DistanceViewManager._Instance.GetYpos(false);
            vrViewInfo.yRotate_Yj = DistanceViewManager._Instance.GetAngel(true);
            vrViewInfo.yRotate_Zj = DistanceViewManager._Instance.GetAngel(false);
            vrViewInfo.nMapHeight = DistanceViewManager._Instance.nMapOrgHeight;

            // hasAction is set to true on every collection; ReadVRViewInfo takes it from the
            // stream instead.
            vrViewInfo.hasAction = true;
            vrViewInfo.YjAction = DistanceViewManager._Instance.YJswitch;
            vrViewInfo.ZjAction = DistanceViewManager._Instance.ZJswitch;

            // TemplateInfo may be null, in which case WriteVRViewTemplateInfo writes a marker
            // string in place of template data.
            vrViewInfo.TemplateInfo = DistanceViewManager._Instance.GetTemplateInfo();

            return true;
        }

        /// <summary>
        /// 收集道路信息
        /// </summary>
        /// <returns></returns>
        protected bool CollectRoadInfo()
        {
            roadInfo = new RoadInfo();

            // Without a road manager, roadInfo.Init() fills the section and false is returned;
            // whatever Init sets is what WriteRoadInfo will write.
            if (RoadManager.GetInstance() == null)
            {
                Debug.Log("RoadManager.GetInstance() is null !");
                roadInfo.Init();
                return false;
            }

            // Enumerating the dictionary once and appending key and value together keeps
            // listIndex[i] paired with listRoadPoint[i]. The format relies on this pairing, not on
            // any key order. Example: keys 4 and 9 give index [4, 9] and roadPoint [p4, p9].
            Dictionary<int, RoadPoint> dicPoint = RoadManager.GetInstance().GetRoadPointDic();
            List<int> listIndex = new List<int>();
            List<RoadPoint> listRoadPoint = new List<RoadPoint>();
            foreach (var temp in dicPoint)
            {
                listIndex.Add(temp.Key);
                listRoadPoint.Add(temp.Value);
            }

            List<RoadPointInfo> listRoadPointInfo = CollectRoadPointInfo(listRoadPoint);


            // Arc lines use the same pairing, so arcLinePointsIndex[i] belongs to
            // arcLinePointsListInfo[i].
            Dictionary<int, List<Vector3>> dicArcLinePoints = RoadManager.GetInstance().GetArcLinePointsDic();
            List<int> listArcLinePointsIndex = new List<int>();
            List<List<Vector3>> listArcLinePointsList = new List<List<Vector3>>();
            foreach (var temp in dicArcLinePoints)
            {
                listArcLinePointsIndex.Add(temp.Key);
                listArcLinePointsList.Add(temp.Value);
            }
            List<ArcLinePointsListInfo> listArcLinePointsListInfo = CollectArcLinePointListInfo(listArcLinePointsList);


            // The four lists are assigned only after both conversions have finished, so roadInfo
            // never holds a half-built pair.
            roadInfo.index = listIndex;
            roadInfo.roadPoint = listRoadPointInfo;
            roadInfo.arcLinePointsIndex = listArcLinePointsIndex;
            roadInfo.arcLinePointsListInfo = listArcLinePointsListInfo;

            return true;
        }

        /// <summary>
        /// Deep-copies road points into RoadPointInfo, recursing into each point's linkPoints, so
        /// every linkPoints must be non-null. The links must form a tree: a point reachable from
        /// two parents is copied under both, and a link back to an ancestor never ends the
        /// recursion.
        /// </summary>
        private List<RoadPointInfo> CollectRoadPointInfo(List<RoadPoint> roadPoint)
        {
            List<RoadPointInfo> listRoadPointInfo = new List<RoadPointInfo>();

            for (int i = 0; i < roadPoint.Count; ++i)
            {
                RoadPointInfo info = new RoadPointInfo();
                info.pointX = roadPoint[i].point.x;
                info.pointY = roadPoint[i].point.y;
                info.pointZ = roadPoint[i].point.z;
                info.matIdex = roadPoint[i]._iMatIdex;
                // The result is nested the same way as the source, and WriteRoadPointInfo walks it
                // with the same depth-first recursion.
                info.linkPoints = CollectRoadPointInfo(roadPoint[i].linkPoints);//递归

                listRoadPointInfo.Add(info);
            }

            return listRoadPointInfo;
        }

        /// <summary>
        /// Wraps each inner Vector3 list in an ArcLinePointsListInfo, keeping both outer and inner
        /// order; an empty inner list gives an empty vectorList.
        /// </summary>
        private List<ArcLinePointsListInfo> CollectArcLinePointListInfo(List<List<Vector3>> arcLinePointList)
        {
            List<ArcLinePointsListInfo> list = new List<ArcLinePointsListInfo>();

            for (int i = 0; i < arcLinePointList.Count; ++i)
            {
                ArcLinePointsListInfo info = new ArcLinePointsListInfo();
                List<Vector3> vecList = arcLinePointList[i];
                info.vectorList = CollectArcLinePointsInfo(vecList);
                list.Add(info);
            }

            return list;
        }

        /// <summary>
        /// Flattens each Vector3 into three floats, keeping the count and order of the input.
        /// </summary>
        private List<ArcLinePointsInfo> CollectArcLinePointsInfo(List<Vector3> arcLineList)
        {
            List<ArcLinePointsInfo> list = new List<ArcLinePointsInfo>();

            for (int i = 0; i < arcLineList.Count; ++i)
            {
                ArcLinePointsInfo info = new ArcLinePointsInfo();
                info.vectorX = arcLineList[i].x;
                info.vectorY = arcLineList[i].y;
                info.vectorZ = arcLineList[i].z;

                list.Add(info);
            }

            return list;
        }

        // 树草
        protected void CollectGPUInstancerDecInfo()
        {
            // Replaces GPUDecInfo with the manager's freshly collected result. Unlike the other
            // collectors, this method has no branch for a missing manager and returns no success
            // flag.
            GPUDecInfo = GPUInstancerDecManager.GetInstance().CollectGPUInstancerDecInfo();
            // 树草资源guid依赖
            for (int i = 0; i < GPUDecInfo.lstGPUInstancerDecObj.Count; i++)
            {
                // Model entries whose resGuid is a local path are rewritten in place to the mapped
                // guid, so WriteGPUDecInfo later stores that guid. The value after mapping goes to
                // CollectDependGuid, which drops anything that is not a guid.
                GPUInstancerDecObj decObj = GPUDecInfo.lstGPUInstancerDecObj[i];
                string resGuid = decObj.resGuid;
                // 处理 guid key 为 local path 的情况
                if (!StringUtils.IsGuid(resGuid))
                {
                    resGuid = DecorationTemplateMgr.GetInstance().GetGuidByLocalPath(resGuid);
                    decObj.resGuid = resGuid;
                }
                CollectDependGuid(resGuid);
            }
            // GPUInstancer资源guid依赖
            for (int i = 0; i < GPUDecInfo.lstGPUInstancerDecDataInfo.Count; i++)
            {
                // Area entries get the same in-place local-path rewrite of strResGuid, but their
                // guids are not added to the dependency set here.
                GPUInstancerDecDataInfo decDataInfo = GPUDecInfo.lstGPUInstancerDecDataInfo[i];
                string resGuid = decDataInfo.strResGuid;
                // 处理 guid key 为 local path 的情况
                if (!StringUtils.IsGuid(resGuid))
                {
                    resGuid = DecorationTemplateMgr.GetInstance().GetGuidByLocalPath(resGuid);
                    decDataInfo.strResGuid = resGuid;
                }
            }
        }

        /// <summary>
        ///  写Afterfilter
        /// </summary>
        /// <param name="bw"></param>
        protected void WriteAfterFilter(ref System.IO.BinaryWriter bw)
        {
            // Every section starts with its name string so the matching Read method can confirm it
            // is at the right place; BinaryWriter stores the string with a length prefix.
            string name = "AfterFilterInfo";
            bw.Write(name);

            // Fixed-order block of flags and values. ReadAfterFilter reads it in exactly this
            // order with Boolean, Single or Int32 reads, so the order and the C# type of each
            // field together define the format and must change on both sides at once.
            bw.Write(afterfilterInfo.IsAliasingEnable);
            bw.Write(afterfilterInfo.IsAmbientEnable);
            

            bw.Write(afterfilterInfo.AmbientIntensity);
            bw.Write(afterfilterInfo.AmbientRadius);
            // AmbientHits, ReflectionQual, IterationCout and StepSize are read back with
            // ReadInt32; the other values in this block are read as Single or Boolean.
            bw.Write(afterfilterInfo.AmbientHits);
            bw.Write(afterfilterInfo.IsSSREnable);
            bw.Write(afterfilterInfo.ReflectionQual);
            bw.Write(afterfilterInfo.MaxDistance);
            bw.Write(afterfilterInfo.IterationCout);
            bw.Write(afterfilterInfo.StepSize);
            bw.Write(afterfilterInfo.WidthModifier);
            bw.Write(afterfilterInfo.ReflectionBlur);
            bw.Write(afterfilterInfo.ReflectionMulti);
            bw.Write(afterfilterInfo.FadeDistance);
            bw.Write(afterfilterInfo.FresnelFade);
            bw.Write(afterfilterInfo.IsDepthOfFiledEnable);
            bw.Write(afterfilterInfo.IsEyeAdaptationEnable);

            bw.Write(afterfilterInfo.IsBloomEnable);
            bw.Write(afterfilterInfo.BloomLight);
            bw.Write(afterfilterInfo.BloomThreshold);
            bw.Write(afterfilterInfo.BloomSoftKnee);
            bw.Write(afterfilterInfo.BloomRadius);


            bw.Write(afterfilterInfo.IsColorGradingEnable);
            bw.Write(afterfilterInfo.BlackIn);
            bw.Write(afterfilterInfo.WhiteIn);
            bw.Write(afterfilterInfo.BlackOut);
            bw.Write(afterfilterInfo.WhiteOut);
            bw.Write(afterfilterInfo.WhiteLevel);
            bw.Write(afterfilterInfo.WhiteClip);
            bw.Write(afterfilterInfo.PostExposure);
            bw.Write(afterfilterInfo.Temperature);
            bw.Write(afterfilterInfo.Saturature);
            bw.Write(afterfilterInfo.Contrast);
            bw.Write(afterfilterInfo.GreenToRed);
            bw.Write(afterfilterInfo.RedToGreen);
            bw.Write(afterfilterInfo.YelToBlue);
            bw.Write(afterfilterInfo.ClipOfColor);


            bw.Write(afterfilterInfo.IsCharmaticEnable);
            bw.Write(afterfilterInfo.Streng);

            bw.Write(afterfilterInfo.IsGrainEnable);

            bw.Write(afterfilterInfo.IsVignetteEnable);
            bw.Write(afterfilterInfo.VignetteColorR);
            bw.Write(afterfilterInfo.VignetteColorG);
            bw.Write(afterfilterInfo.VignetteColorB);
            bw.Write(afterfilterInfo.VignetteCenterX);
            bw.Write(afterfilterInfo.VignetteCenterY);
            bw.Write(afterfilterInfo.VignetteStrength);
            bw.Write(afterfilterInfo.VignetteSmooth);

            bw.Write(afterfilterInfo.IsOpenDirty);
            bw.Write(afterfilterInfo.FocusDistance);
            bw.Write(afterfilterInfo.ExposureCompensation);


            // Each of the seven curves is stored as a point count followed by PosX, PosY pairs,
            // and a null curve or null points list writes count 0 and nothing more. Example: a red
            // curve with 3 points writes 3 and six singles, 28 bytes.
            VectorLineInfo redLine = null;
            List<VectorLinePointInfo> listVectorPoints = null;
            int countPoints = 0;
            if (afterfilterInfo.redCurve != null)
            {
                redLine = afterfilterInfo.redCurve;
                if (redLine.points != null)
                {
                    listVectorPoints = redLine.points;
                    countPoints = listVectorPoints.Count;
                }
            }

            // The count is written even when it is zero so the reader always finds it.
            // ReadAfterFilter turns a zero count into a null curve, so an empty list written here
            // comes back as null.
            bw.Write(countPoints);
            if (countPoints != 0)
            {
                for (int i = 0; i < countPoints; ++i)
                {
                    VectorLinePointInfo point = listVectorPoints[i];
                    bw.Write(point.PosX);
                    bw.Write(point.PosY);
                }
            }

            // Same layout as the red curve. ReadAfterFilter expects the curves in the order red,
            // green, blue, depth red, depth green, depth blue, blend.
            VectorLineInfo greenLine = null;
            List<VectorLinePointInfo> listVectorGreenPoints = null;
            int countGreenPoints = 0;
            if (afterfilterInfo.greenCurve != null)
            {
                greenLine = afterfilterInfo.greenCurve;
                if (greenLine.points != null)
                {
                    listVectorGreenPoints = greenLine.points;
                    countGreenPoints = listVectorGreenPoints.Count;
                }
            }


            bw.Write(countGreenPoints);
            if (countGreenPoints != 0)
            {
                for (int i = 0; i < countGreenPoints; ++i)
                {
                    VectorLinePointInfo point = listVectorGreenPoints[i];
                    bw.Write(point.PosX);
                    bw.Write(point.PosY);
                }
            }


            VectorLineInfo blueLine = null;
            List<VectorLinePointInfo> listVectorBluePoints = null;
            int countBluePoints = 0;
            if (afterfilterInfo.blueCurve != null)
            {
                blueLine = afterfilterInfo.blueCurve;
                if (blueLine.points != null)
                {
                    listVectorBluePoints = blueLine.points;
                    countBluePoints = listVectorBluePoints.Count;
                }
            }

            bw.Write(countBluePoints);
            if (countBluePoints != 0)
            {
                for (int i = 0; i < countBluePoints; ++i)
                {
                    VectorLinePointInfo point = listVectorBluePoints[i];
                    bw.Write(point.PosX);
                    bw.Write(point.PosY);
                }
            }

            // Depth curves start here and use the same count-then-pairs layout.
            VectorLineInfo depthRedLine = null;
            List<VectorLinePointInfo> listDepthVectorPoints = null;
            int countDepthPoints = 0;
            if (afterfilterInfo.depthRedCurve != null)
            {
                depthRedLine = afterfilterInfo.depthRedCurve;
                if (depthRedLine.points != null)
                {
                    listDepthVectorPoints = depthRedLine.points;
                    countDepthPoints = listDepthVectorPoints.Count;
                }
            }

            bw.Write(countDepthPoints);
            if (countDepthPoints != 0)
            {
                for (int i = 0; i < countDepthPoints; ++i)
                {
                    VectorLinePointInfo point = listDepthVectorPoints[i];
                    bw.Write(point.PosX);
                    bw.Write(point.PosY);
                }
            }


            VectorLineInfo depthGreenLine = null;
            List<VectorLinePointInfo> listDepthVectorGreenPoints = null;
            int countDepthGreenPoints = 0;
            if (afterfilterInfo.depthGreenCurve != null)
            {
                depthGreenLine = afterfilterInfo.depthGreenCurve;
                if (depthGreenLine.points != null)
                {
                    listDepthVectorGreenPoints = depthGreenLine.points;
                    countDepthGreenPoints = listDepthVectorGreenPoints.Count;
                }
            }


            bw.Write(countDepthGreenPoints);
            if (countDepthGreenPoints != 0)
            {
                for (int i = 0; i < countDepthGreenPoints; ++i)
                {
                    VectorLinePointInfo point = listDepthVectorGreenPoints[i];
                    bw.Write(point.PosX);
                    bw.Write(point.PosY);
                }
            }


            VectorLineInfo depthBlueLine = null;
            List<VectorLinePointInfo> listDepthVectorBluePoints = null;
            int countDepthBluePoints = 0;
            if (afterfilterInfo.depthBlueCurve != null)
            {
                depthBlueLine = afterfilterInfo.depthBlueCurve;
                if (depthBlueLine.points != null)
                {
                    listDepthVectorBluePoints = depthBlueLine.points;
                    countDepthBluePoints = listDepthVectorBluePoints.Count;
                }
            }

            bw.Write(countDepthBluePoints);
            if (countDepthBluePoints != 0)
            {
                for (int i = 0; i < countDepthBluePoints; ++i)
                {
                    VectorLinePointInfo point = listDepthVectorBluePoints[i];
                    bw.Write(point.PosX);
                    bw.Write(point.PosY);
                }
            }


            // Blend is the last curve of the section, so the next section's name string begins
            // right after its points.
            VectorLineInfo blendLine = null;
            List<VectorLinePointInfo> listBlendVectorPoints = null;
            int countBlendPoints = 0;
            if (afterfilterInfo.blendCurve != null)
            {
                blendLine = afterfilterInfo.blendCurve;
                if (blendLine.points != null)
                {
                    listBlendVectorPoints = blendLine.points;
                    countBlendPoints = listBlendVectorPoints.Count;
                }
            }

            bw.Write(countBlendPoints);
            if (countBlendPoints != 0)
            {
                for (int i = 0; i < countBlendPoints; ++i)
                {
                    VectorLinePointInfo point = listBlendVectorPoints[i];
                    bw.Write(point.PosX);
                    bw.Write(point.PosY);
                }
            }
        }

        /// <summary>
        /// 执行写装饰物信息
        /// </summary>
        /// <param name="bw"></param>
        public void WriteDecorationInfo(ref System.IO.BinaryWriter bw)
        {
            // Layout: name, guid count and guids, template count, then for each template a
            // placement count and its placements, and finally the isJsonGuid flag.
            string name = "DecorationInfo";
            bw.Write(name);

            // Requires decoInfo with both lists set, which CollectDecorationInfo and
            // ReadDecorationInfo always provide. The two counts are written separately; for
            // collected data they are equal.
            int countGuid = decoInfo.decorationGuidList.Count;

            bw.Write(countGuid);
            if (countGuid != 0)
            {
                for (int i = 0; i < countGuid; i++)
                {
                    string str = decoInfo.decorationGuidList[i];
                    bw.Write(str);
                }
            }

            int countTemplate = decoInfo.templateInfoList.Count;
            bw.Write(countTemplate);

            if (countTemplate != 0)
            {
                for (int i = 0; i < countTemplate; i++)
                {
                    List<DecPlaceInfo> listPlace = decoInfo.templateInfoList[i].decorationPlaceInfoList;

                    // The reader takes each placement as 13 singles (position, direction, scale
                    // and a four-part rotation), one Int32 combine ID and one Boolean, 57 bytes in
                    // all. A template with 10 placements therefore adds 4 + 570 bytes.
                    int countPlace = listPlace.Count;
                    bw.Write(countPlace);
                    if (countPlace != 0)
                    {
                        for (int j = 0; j < countPlace; ++j)
                        {
                            DecPlaceInfo info = listPlace[j];

                            bw.Write(info.posX);
                            bw.Write(info.posY);
                            bw.Write(info.posZ);

                            bw.Write(info.directionX);
                            bw.Write(info.directionY);
                            bw.Write(info.directionZ);

                            bw.Write(info.scaleX);
                            bw.Write(info.scaleY);
                            bw.Write(info.scaleZ);

                            bw.Write(info.rotateX);
                            bw.Write(info.rotateY);
                            bw.Write(info.rotateZ);
                            bw.Write(info.rotateW);

                            bw.Write(info.nCombateId);
                            bw.Write(info.isMainMaterial);
                        }
                    }
                }
            }

            // isJsonGuid comes after all templates, so the reader reaches it only after consuming
            // every placement.
            bw.Write(decoInfo.isJsonGuid);
        }


        /// <summary>
        /// 执行写灯光属性信息
        /// </summary>
        /// <param name="bw"></param>
        public void WriteLightInfo(ref System.IO.BinaryWriter bw)
        {
            // Point lights come first, then spot lights, each written as a count followed by its
            // records.
            string name = "LightInfo";
            bw.Write(name);

            int count = lightInfo.pointLightList.Count;
            bw.Write(count);
            if (count != 0)
            {
                for (int i = 0; i < count; ++i)
                {
                    PointLightInfo point = lightInfo.pointLightList[i];

                    // Each record holds name, position, rotation, RGBA color, range and intensity;
                    // ReadLightInfo reads the fields in this order.
                    bw.Write(point.name);

                    bw.Write(point.posX);
                    bw.Write(point.posY);
                    bw.Write(point.posZ);

                    bw.Write(point.rotateX);
                    bw.Write(point.rotateY);
                    bw.Write(point.rotateZ);

                    bw.Write(point.colorR);
                    bw.Write(point.colorG);
                    bw.Write(point.colorB);
                    bw.Write(point.colorA);

                    bw.Write(point.range);
                    bw.Write(point.intensity);
                }
            }

            // count is reused for the spot list. Both counts are always written, so an empty list
            // writes only a zero.
            count = lightInfo.spotLightList.Count;
            bw.Write(count);

            if (count != 0)
            {
                for (int i = 0; i < count; ++i)
                {
                    SpotLightInfo spot = lightInfo.spotLightList[i];

                    bw.Write(spot.name);

                    bw.Write(spot.posX);
                    bw.Write(spot.posY);
                    bw.Write(spot.posZ);

                    bw.Write(spot.rotateX);
                    bw.Write(spot.rotateY);
                    bw.Write(spot.rotateZ);

                    bw.Write(spot.colorR);
                    bw.Write(spot.colorG);
                    bw.Write(spot.colorB);
                    bw.Write(spot.colorA);

                    bw.Write(spot.range);
                    bw.Write(spot.intensity);
                    // SpotAngle is the one extra field a spot record has after the point-light
                    // fields.
                    bw.Write(spot.SpotAngle);
                }
            }
        }

        /// <summary>
        ///  写材质信息
        /// </summary>
        /// <param name="bw"></param>
        public void WriteMaterialInfo(ref System.IO.BinaryWriter bw)
        {
            // Layout: guid strings, blend layers, texture IDs, then repeat layers.
            string name = "MaterialInfo";
            bw.Write(name);

            // A null textureGuidList is written as count 0, which is the usual case for collected
            // data because CollectMaterialInfo does not fill it; ReadMaterialInfo turns count 0
            // back into null.
            int countGuid = 0;
            if (materialInfo.textureGuidList != null)
            {
                countGuid = materialInfo.textureGuidList.Count;
            }
            
            
            bw.Write(countGuid);
            if (countGuid != 0)
            {
                for (int i = 0; i < countGuid; i++)
                {
                    string str = materialInfo.textureGuidList[i];
                    bw.Write(str);
                }
            }

            // listBlendTextureData must be non-null; every Collect and Read path in this class
            // sets it.
            int countBlend = materialInfo.listBlendTextureData.Count;

            bw.Write(countBlend);
            if (countBlend != 0)
            {
                for (int i = 0; i < countBlend; ++i)
                {
                    BlendTextureData blendInfo = materialInfo.listBlendTextureData[i];

                    bw.Write(blendInfo.strName);
                    // Null and empty json guids are both written as an empty string, so a null
                    // comes back from the reader as empty.
                    if (!string.IsNullOrEmpty(blendInfo.strJsonGuid))
                    {
                        bw.Write(blendInfo.strJsonGuid);
                    }
                    else
                    {
                        bw.Write("");
                    }
                    
                    
                    if (!string.IsNullOrEmpty(blendInfo.dataSurface.strJsonGuid))
                    {
                        bw.Write(blendInfo.dataSurface.strJsonGuid);
                    }
                    else
                    {
                        bw.Write("");
                    }

                    // After the strings, each blend layer writes the surface index and ID, the
                    // side-face guid, index and ID, and the layer's own uID last, matching
                    // ReadMaterialInfo.
                    bw.Write(blendInfo.dataSurface.nTextureIndex);

                    bw.Write(blendInfo.dataSurface.uID);

                    if (!string.IsNullOrEmpty(blendInfo.dataSideface.strJsonGuid))
                    {
                        bw.Write(blendInfo.dataSideface.strJsonGuid);
                    }
                    else
                    {
                        bw.Write("");
                    }

                    bw.Write(blendInfo.dataSideface.nTextureIndex);

                    bw.Write(blendInfo.dataSideface.uID);

                    bw.Write(blendInfo.uID);
                }
            }

            int countID = materialInfo.listTextureID.Count;
            // Texture IDs are written as UInt32 values in layer order, one per collected
            // TextureInfo.
            bw.Write(countID);
            if (countID != 0)
            {
                for (int i = 0; i < countID; ++i)
                {
                    uint id = materialInfo.listTextureID[i];
                    bw.Write(id);
                }
            }

            // A repeat layer is written as name, json guid, base ID, texture index, ID, tiling,
            // offset and rotation. Layers from CollectMaterialInfo have no name or json guid set,
            // so both are written as empty strings.
            int countRepeat = materialInfo.listRepeatTextureData.Count;
            bw.Write(countRepeat);
            if (countRepeat != 0)
            {
                for (int i = 0; i < countRepeat; ++i)
                {
                    RepeatTextureData temp = materialInfo.listRepeatTextureData[i];
                    if (!string.IsNullOrEmpty(temp.strName))
                    {
                        bw.Write(temp.strName);
                    }
                    else
                    {
                        bw.Write("");
                    }
                    
                    if (!string.IsNullOrEmpty(temp.strJsonGuid))
                    {
                        bw.Write(temp.strJsonGuid);
                    }
                    else
                    {
                        bw.Write("");
                    }
                    
                    bw.Write(temp.uBaseID);
                    bw.Write(temp.nTextureIndex);
                    bw.Write(temp.uID);
                    bw.Write(temp.tillingX);
                    bw.Write(temp.tillingY);
                    bw.Write(temp.offsetX);
                    bw.Write(temp.offsetY);
                    bw.Write(temp.rotation);
                }
            }
        }

        /// <summary>
        /// 写海洋信息
        /// </summary>
        /// <param name="bw"></param>
        public void WriteOceanInfo(ref System.IO.BinaryWriter bw)
        {
            // Color and modifier values come first; the isShowOcean flag, the enable flags and the
            // water level come after them, and ReadOceanInfo follows exactly this order.
            string name = "OceanInfo";
            bw.Write(name);

            bw.Write(oceanInfo.defaultSkyColR);
            bw.Write(oceanInfo.defaultSkyColG);
            bw.Write(oceanInfo.defaultSkyColB);

            bw.Write(oceanInfo.defaultOceanColR);
            bw.Write(oceanInfo.defaultOceanColG);
            bw.Write(oceanInfo.defaultOceanColB);

            bw.Write(oceanInfo.windDir);
            bw.Write(oceanInfo.specularRoughness);
            bw.Write(oceanInfo.specularIntensity);
            bw.Write(oceanInfo.foamIntensity);

            bw.Write(oceanInfo.foamAmount);
            bw.Write(oceanInfo.windSpeed);
            bw.Write(oceanInfo.waveAge);
            bw.Write(oceanInfo.gridScale);

            // blurIterations is the only integer among the reflection values and is read back with
            // ReadInt32.
            bw.Write(oceanInfo.blurIterations);
            bw.Write(oceanInfo.reflectionTintR);
            bw.Write(oceanInfo.reflectionTintG);
            bw.Write(oceanInfo.reflectionTintB);
            bw.Write(oceanInfo.reflectionIntensity);
            bw.Write(oceanInfo.reflectionDistortion);

            bw.Write(oceanInfo.absorptionR);
            bw.Write(oceanInfo.absorptionG);
            bw.Write(oceanInfo.absorptionB);

            bw.Write(oceanInfo.aboveAbsorptionModifierScale);
            bw.Write(oceanInfo.aboveAbsorptionModifierIntensity);
            bw.Write(oceanInfo.aboveAbsorptionModifierTintR);
            bw.Write(oceanInfo.aboveAbsorptionModifierTintG);
            bw.Write(oceanInfo.aboveAbsorptionModifierTintB);

            bw.Write(oceanInfo.belowAbsorptionModifierScale);
            bw.Write(oceanInfo.belowAbsorptionModifierIntensity);
            bw.Write(oceanInfo.belowAbsorptionModifierTintR);
            bw.Write(oceanInfo.belowAbsorptionModifierTintG);
            bw.Write(oceanInfo.belowAbsorptionModifierTintB);

            bw.Write(oceanInfo.aboveInscatterModifierScale);
            bw.Write(oceanInfo.aboveInscatterModifierIntensity);
            // The inscatter mode enum is cast to int and written as an Int32. The reader casts it
            // back to INSCATTER_MODE, so reordering the enum's members would change what stored
            // numbers mean.
            int mode = (int)oceanInfo.aboveInscatterModifierMode;
            bw.Write(mode);
            bw.Write(oceanInfo.aboveInscatterModifierColorR);
            bw.Write(oceanInfo.aboveInscatterModifierColorG);
            bw.Write(oceanInfo.aboveInscatterModifierColorB);

            bw.Write(oceanInfo.belowInscatterModifierScale);
            bw.Write(oceanInfo.belowInscatterModifierIntensity);
            int belowMode = (int)oceanInfo.belowInscatterModifierMode;
            bw.Write(belowMode);
            bw.Write(oceanInfo.belowInscatterModifierColorR);
            bw.Write(oceanInfo.belowInscatterModifierColorG);
            bw.Write(oceanInfo.belowInscatterModifierColorB);

            bw.Write(oceanInfo.refractionIntensity);
            bw.Write(oceanInfo.refractionDistortion);

            bw.Write(oceanInfo.isShowOcean);
            bw.Write(oceanInfo.edgeFoamAlpha);

            bw.Write(oceanInfo.reflectEnable);
            bw.Write(oceanInfo.underWaterEnable);

            bw.Write(oceanInfo.waterLevel);

            //写海面高度
            OceanHeightData oceanHeightData = oceanInfo.oceanHeightData;

            // Heights are written as a count followed by that many floats, and a missing
            // OceanHeightData or null array writes count 0. Example: a 3-sample array writes 3 and
            // three singles, 16 bytes.
            float[] arr = null;
            if (oceanHeightData != null && oceanHeightData.heightData != null)
            {
                arr = oceanHeightData.heightData;
            }
            if (arr == null)
            {
                bw.Write(0);
            }
            else
            {
                int countGrid = arr.Length;
                bw.Write(countGrid);
                if (countGrid > 0)
                {
                    for (int i = 0; i < countGrid; ++i)
                    {
                        float value = arr[i];
                        bw.Write(value);
                    }
                }
            }

        }

        /// <summary>
        /// 写焦散信息
        /// </summary>
        /// <param name="bw"></param>
        public void WriteCausticsInfo(ref System.IO.BinaryWriter bw)
        {
            // Eight values, each read back with ReadSingle, so their order here is the entire
            // section format.
            string name = "CausticsInfo";
            bw.Write(name);

            bw.Write(causticsInfo.size);
            bw.Write(causticsInfo.colorR);
            bw.Write(causticsInfo.colorG);
            bw.Write(causticsInfo.colorB);
            bw.Write(causticsInfo.intensity);
            bw.Write(causticsInfo.mipLevel);
            bw.Write(causticsInfo.maxDepth);
            bw.Write(causticsInfo.beginPos);
        }


        /// <summary>
        /// 写道路信息
        /// </summary>
        /// <param name="bw"></param>
        public void WriteRoadInfo(ref System.IO.BinaryWriter bw)
        {
            // Layout: point indices, the recursive point tree, arc indices, then the arc point
            // lists, each introduced by its count.
            string name = "RoadInfo";
            bw.Write(name);

            // Every list in roadInfo must be non-null, because each Count is read without a check.
            List<int> listIndex = roadInfo.index;
            int countIndex = listIndex.Count;
            bw.Write(countIndex);
            if (countIndex != 0)
            {
                for (int i = 0; i < countIndex; ++i)
                {
                    int index = listIndex[i];
                    bw.Write(index);
                }
            }


            // The list is passed by ref, but WriteRoadPointInfo never reassigns it.
            WriteRoadPointInfo(ref roadInfo.roadPoint, ref bw);


            List<int> listArcLinePointsIndex = roadInfo.arcLinePointsIndex;
            int countArcLinePointsIndex = listArcLinePointsIndex.Count;
            bw.Write(countArcLinePointsIndex);
            if (countArcLinePointsIndex != 0)
            {
                for (int i = 0; i < countArcLinePointsIndex; ++i)
                {
                    int value = listArcLinePointsIndex[i];
                    bw.Write(value);
                }
            }

            List<ArcLinePointsListInfo> listArcLinePointsListInfo = roadInfo.arcLinePointsListInfo;
            int countArcLinePointsList = listArcLinePointsListInfo.Count;
            bw.Write(countArcLinePointsList);
            if (countArcLinePointsList != 0)
            {
                for (int i = 0; i < countArcLinePointsList; ++i)
                {
                    // Each arc list writes its own count before its points, three floats each, and
                    // the reader rebuilds the nested lists from these counts. Example: arcs of 2
                    // and 0 points write 2, then 2 and six floats, then 0.
                    List<ArcLinePointsInfo> list = listArcLinePointsListInfo[i].vectorList;
                    int count = list.Count;
                    bw.Write(count);
                    if (count != 0)
                    {
                        for (int j = 0; j < count; ++j)
                        {
                            ArcLinePointsInfo info = list[j];
                            bw.Write(info.vectorX);
                            bw.Write(info.vectorY);
                            bw.Write(info.vectorZ);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a point list depth-first: its count, then for each point its coordinates,
        /// material index and, recursively, its linked points. Example: one point A linked to B,
        /// with B having no links, writes 1, A's xyz and index, 1, B's xyz and index, 0.
        /// </summary>
        private void WriteRoadPointInfo(ref List<RoadPointInfo> listRoadPoint, ref System.IO.BinaryWriter bw)
        {
            int countRoadPoint = listRoadPoint.Count;
            bw.Write(countRoadPoint);

            if (countRoadPoint != 0)
            {
                for (int i = 0; i < countRoadPoint; ++i)
                {
                    RoadPointInfo info = listRoadPoint[i];
                    bw.Write(info.pointX);
                    bw.Write(info.pointY);
                    bw.Write(info.pointZ);
                    bw.Write(info.matIdex);
                    WriteRoadPointInfo(ref info.linkPoints, ref bw);//递归
                }
            }
        }

        /// <summary>
        /// Writes both paths, then the Yj height and rotation before the Zj height and rotation,
        /// the map height, the two action flags, hasAction, and finally the template block;
        /// ReadVRViewInfo reads in this order.
        /// </summary>
        public void WriteVRViewInfo(ref System.IO.BinaryWriter bw)
        {

            string name = "VRViewInfo";
            bw.Write(name);

            // Both paths must be non-null, because BinaryWriter.Write(string) throws
            // ArgumentNullException on null; CollectVRViewInfo sets empty strings on its failure
            // path.
            bw.Write(vrViewInfo.sYjPath);
            bw.Write(vrViewInfo.sZjPath);
            bw.Write(vrViewInfo.yPos_Yj);
            bw.Write(vrViewInfo.yRotate_Yj);
            bw.Write(vrViewInfo.yPos_Zj);
            bw.Write(vrViewInfo.yRotate_Zj);
            bw.Write(vrViewInfo.nMapHeight);

            bw.Write(vrViewInfo.YjAction);
            bw.Write(vrViewInfo.ZjAction);
            bw.Write(vrViewInfo.hasAction);

            WriteVRViewTemplateInfo(ref bw);

        }

        /// <summary>
        /// Writes the No_TemplateInfo marker for a missing template, or else the name, nCount and
        /// one nine-float record per child. The reader reads exactly nCount children, so nCount
        /// must equal the number of entries in m_lChildInfo. A template actually named after the
        /// marker would read back as having no data.
        /// </summary>
        private void WriteVRViewTemplateInfo(ref System.IO.BinaryWriter bw)
        {
            if (vrViewInfo.TemplateInfo == null)
            {
                string name = "No_TemplateInfo";
                bw.Write(name);
                return;
            }
            string projectName = vrViewInfo.TemplateInfo.name;
            bw.Write(projectName);
            int num = vrViewInfo.TemplateInfo.nCount;
            bw.Write(num);
            foreach (var temp in vrViewInfo.TemplateInfo.m_lChildInfo)
            {
                bw.Write(temp.posX);
                bw.Write(temp.posY);
                bw.Write(temp.posZ);
                bw.Write(temp.scaleX);
                bw.Write(temp.scaleY);
                bw.Write(temp.scaleZ);
                bw.Write(temp.rotateX);
                bw.Write(temp.rotateY);
                bw.Write(temp.rotateZ);
            }
        }

        /// <summary>
        /// 写树草数据
        /// </summary>
        /// <param name="bw"> 写入缓存区 </param>
        public void WriteGPUDecInfo(ref System.IO.BinaryWriter bw)
        {
            // Layout: wind settings, model entries, then per-area density maps.
            string name = "GPUDecInfo";
            bw.Write(name);

            // 风数据
            WindInfo windInfo = GPUDecInfo.windInfo;
            // Wind is written as a flag, three RGBA colors with a strength value between the
            // second and third, a four-part wind vector and a rotation; ReadGPUDecInfo rebuilds
            // the Color and Vector4 values from these singles.
            bw.Write(windInfo.WindWavesOn);
            bw.Write(windInfo.BottomColor.r);
            bw.Write(windInfo.BottomColor.g);
            bw.Write(windInfo.BottomColor.b);
            bw.Write(windInfo.BottomColor.a);
            bw.Write(windInfo.UpColor.r);
            bw.Write(windInfo.UpColor.g);
            bw.Write(windInfo.UpColor.b);
            bw.Write(windInfo.UpColor.a);
            bw.Write(windInfo.WindWaveColorStrength);
            bw.Write(windInfo.WindWaveColor.r);
            bw.Write(windInfo.WindWaveColor.g);
            bw.Write(windInfo.WindWaveColor.b);
            bw.Write(windInfo.WindWaveColor.a);
            bw.Write(windInfo.WindVector.x);
            bw.Write(windInfo.WindVector.y);
            bw.Write(windInfo.WindVector.z);
            bw.Write(windInfo.WindVector.w);
            bw.Write(windInfo.WindRotation);

            // 树草模型数据
            List<GPUInstancerDecObj> lstGPUInstancerDecObj = GPUDecInfo.lstGPUInstancerDecObj;
            // Each model entry writes its resource guid, the dry and healthy RGBA colors, and the
            // minimum and maximum of its scale range.
            bw.Write(lstGPUInstancerDecObj.Count);
            for (int i = 0; i < lstGPUInstancerDecObj.Count; i++)
            {
                GPUInstancerDecObj tempDec = lstGPUInstancerDecObj[i];
                bw.Write(tempDec.resGuid);
                bw.Write(tempDec.DryColor.r);
                bw.Write(tempDec.DryColor.g);
                bw.Write(tempDec.DryColor.b);
                bw.Write(tempDec.DryColor.a);
                bw.Write(tempDec.HealthyColor.r);
                bw.Write(tempDec.HealthyColor.g);
                bw.Write(tempDec.HealthyColor.b);
                bw.Write(tempDec.HealthyColor.a);
                bw.Write(tempDec.scale.minValue);
                bw.Write(tempDec.scale.maxValue);
            }

            // 区域数据
            List<GPUInstancerDecDataInfo> lstGPUInstancerDecDataInfo = GPUDecInfo.lstGPUInstancerDecDataInfo;
            // Each area writes its integer grid position, its resource guid, the density map's two
            // dimensions, and then its cells.
            bw.Write(lstGPUInstancerDecDataInfo.Count);
            for (int i = 0; i < lstGPUInstancerDecDataInfo.Count; i++)
            {
                GPUInstancerDecDataInfo info = lstGPUInstancerDecDataInfo[i];
                bw.Write(info.areaPos.x);
                bw.Write(info.areaPos.y);

                bw.Write(info.strResGuid);

                // GetLength(0) is the x extent and GetLength(1) the y extent; they are written in
                // that order, as colCount then rowCount.
                int colCount = info.densityMapData.GetLength(0);
                int rowCount = info.densityMapData.GetLength(1);

                bw.Write(colCount);
                bw.Write(rowCount);

                // Cells are written row by row with x varying fastest, matching the reader's fill
                // loop. Example: a 2 by 3 map writes [0,0], [1,0], [0,1], [1,1], [0,2], [1,2], six
                // bytes.
                for (int y = 0; y < rowCount; y++)
                {
                    for(int x = 0; x < colCount; x++)
                    {
                        bw.Write(info.densityMapData[x,y]);
                    }
                }
            }
        }

        /// <summary>
        /// 读取材质信息
        /// </summary>
        /// <param name="br"></param>
        protected void ReadMaterialInfo(ByteArrayReader br)
        {
            // On a name mismatch the method logs and returns with only the name consumed and
            // materialInfo unchanged, leaving the stream positioned inside the section for
            // whatever reads next.
            string name = br.ReadString();
            if (name != "MaterialInfo")
            {
                Debug.LogError("MaterialInfo is error !");
                return;
            }

            // Every list is rebuilt, so the result shares no state with previously collected data.
            materialInfo = new MaterialInfo();
            materialInfo.textureGuidList = new List<string>();
            int countGuid = br.ReadInt32();
            if (countGuid != 0)
            {
                for (int i = 0; i < countGuid; i++)
                {
                    string str = br.ReadString();
                    materialInfo.textureGuidList.Add(str);
                }
            }
            else
            {
                // A zero count is stored as null rather than an empty list, the same state
                // CollectMaterialInfo leaves this list in.
                materialInfo.textureGuidList = null;
            }

            materialInfo.listBlendTextureData = new List<BlendTextureData>();
            int countBlend = br.ReadInt32();
            if (countBlend != 0)
            {
                for (int i = 0; i < countBlend; ++i)
                {
                    // Fields are read in WriteMaterialInfo's order; an empty string from the
                    // stream stays empty rather than becoming null.
                    BlendTextureData blendInfo = new BlendTextureData();
                    blendInfo.strName = br.ReadString();
                    blendInfo.strJsonGuid = br.ReadString();
                    blendInfo.dataSurface = new BlendTextureSubData();
                    blendInfo.dataSurface.strJsonGuid = br.ReadString();
                    blendInfo.dataSurface.nTextureIndex = br.ReadInt32();
                    blendInfo.dataSurface.uID = br.ReadUInt32();
                    blendInfo.dataSideface = new BlendTextureSubData();
                    blendInfo.dataSideface.strJsonGuid = br.ReadString();
                    blendInfo.dataSideface.nTextureIndex = br.ReadInt32();
                    blendInfo.dataSideface.uID = br.ReadUInt32();
                    blendInfo.uID = br.ReadUInt32();

                    materialInfo.listBlendTextureData.Add(blendInfo);
                }
            }

            materialInfo.listTextureID = new List<uint>();
            //贴图
            int countID = br.ReadInt32();
            if (countID != 0)
            {
                for (int i = 0; i < countID; ++i)
                {
                    // IDs are read as UInt32, the type WriteMaterialInfo writes for listTextureID.
                    uint id = br.ReadUInt32();
                    materialInfo.listTextureID.Add(id);
                }
            }

            materialInfo.listRepeatTextureData = new List<RepeatTextureData>();
            int countRepeat = br.ReadInt32();
            if (countRepeat != 0)
            {
                for (int i = 0; i < countRepeat; ++i)
                {
                    // Repeat layers come back with only the stored fields, so the color values
                    // that CollectMaterialInfo sets are absent after a read.
                    RepeatTextureData temp = new RepeatTextureData();
                    temp.strName = br.ReadString();
                    temp.strJsonGuid = br.ReadString();
                    temp.uBaseID = br.ReadUInt32();
                    temp.nTextureIndex = br.ReadInt32();
                    temp.uID = br.ReadUInt32();
                    temp.tillingX = br.ReadSingle();
                    temp.tillingY = br.ReadSingle();
                    temp.offsetX = br.ReadSingle();
                    temp.offsetY = br.ReadSingle();
                    temp.rotation = br.ReadSingle();

                    materialInfo.listRepeatTextureData.Add(temp);
                }
            }
        }

        /// <summary>
        /// 读装饰物信息
        /// </summary>
        /// <param name="br"></param>
        protected void ReadDecorationInfo(ByteArrayReader br)
        {
            // A name mismatch logs, returns and leaves decoInfo unchanged, with only the name
            // consumed.
            string name = br.ReadString();
            if (name != "DecorationInfo")
            {
                Debug.LogError("DecorationInfo is error !");
                return;
            }

            decoInfo = new DecorationInfo();
            decoInfo.decorationGuidList = new List<string>();

            // The guid count and the template count are read independently, so the stream alone
            // does not enforce that the two lists have the same length.
            int countGuid = br.ReadInt32();
            if (countGuid != 0)
            {
                for (int i = 0; i < countGuid; i++)
                {
                    string str = br.ReadString();
                    decoInfo.decorationGuidList.Add(str);
                }
            }


            decoInfo.templateInfoList = new List<DecorationTemplateInfo>();

            int countTemplate = br.ReadInt32();
            if (countTemplate != 0)
            {
                for (int i = 0; i < countTemplate; i++)
                {
                    // Each template reads its own placement count, followed by 57 bytes per
                    // placement as WriteDecorationInfo laid them out.
                    DecorationTemplateInfo info = new DecorationTemplateInfo();
                    info.decorationPlaceInfoList = new List<DecPlaceInfo>();

                    int countPlace = br.ReadInt32();
                    if (countPlace != 0)
                    {
                        for (int j = 0; j < countPlace; ++j)
                        {
                            DecPlaceInfo place = new DecPlaceInfo();

                            place.posX = br.ReadSingle();
                            place.posY = br.ReadSingle();
                            place.posZ = br.ReadSingle();

                            place.directionX = br.ReadSingle();
                            place.directionY = br.ReadSingle();
                            place.directionZ = br.ReadSingle();

                            place.scaleX = br.ReadSingle();
                            place.scaleY = br.ReadSingle();
                            place.scaleZ = br.ReadSingle();

                            place.rotateX = br.ReadSingle();
                            place.rotateY = br.ReadSingle();
                            place.rotateZ = br.ReadSingle();
                            place.rotateW = br.ReadSingle();
                            place.nCombateId = br.ReadInt32();
                            place.isMainMaterial = br.ReadBoolean();

                            info.decorationPlaceInfoList.Add(place);
                        }
                    }

                    decoInfo.templateInfoList.Add(info);
                }
            }

            // The flag is the last field of the section.
            decoInfo.isJsonGuid = br.ReadBoolean();
        }

        /// <summary>
        /// 读灯光信息
        /// </summary>
        /// <param name="br"></param>
        protected void ReadLightInfo(ByteArrayReader br)
        {
            // A name mismatch logs, returns and leaves lightInfo unchanged.
            string name = br.ReadString();
            if (name != "LightInfo")
            {
                Debug.LogError("LightInfo is error !");
                return;
            }

            lightInfo = new LightInfo();
            lightInfo.pointLightList = new List<PointLightInfo>();

            // Point lights are read first, then spot lights; both lists are created even when
            // their count is 0.
            int count = br.ReadInt32();
            if (count != 0)
            {
                for (int i = 0; i < count; ++i)
                {
                    PointLightInfo point = new PointLightInfo();

                    point.name = br.ReadString();

                    point.posX = br.ReadSingle();
                    point.posY = br.ReadSingle();
                    point.posZ = br.ReadSingle();

                    point.rotateX = br.ReadSingle();
                    point.rotateY = br.ReadSingle();
                    point.rotateZ = br.ReadSingle();

                    point.colorR = br.ReadSingle();
                    point.colorG = br.ReadSingle();
                    point.colorB = br.ReadSingle();
                    point.colorA = br.ReadSingle();

                    point.range = br.ReadSingle();
                    point.intensity = br.ReadSingle();

                    lightInfo.pointLightList.Add(point);
                }
            }

            lightInfo.spotLightList = new List<SpotLightInfo>();

            count = br.ReadInt32();
            if (count != 0)
            {
                for (int i = 0; i < count; ++i)
                {
                    SpotLightInfo spot = new SpotLightInfo();

                    spot.name = br.ReadString();

                    spot.posX = br.ReadSingle();
                    spot.posY = br.ReadSingle();
                    spot.posZ = br.ReadSingle();

                    spot.rotateX = br.ReadSingle();
                    spot.rotateY = br.ReadSingle();
                    spot.rotateZ = br.ReadSingle();

                    spot.colorR = br.ReadSingle();
                    spot.colorG = br.ReadSingle();
                    spot.colorB = br.ReadSingle();
                    spot.colorA = br.ReadSingle();

                    spot.range = br.ReadSingle();
                    spot.intensity = br.ReadSingle();
                    // SpotAngle is the one field a spot record has beyond a point record.
                    spot.SpotAngle = br.ReadSingle();

                    lightInfo.spotLightList.Add(spot);
                }
            }
        }

        /// <summary>
        /// 读取海洋信息
        /// </summary>
        /// <param name="br"></param>
        protected void ReadOceanInfo(ByteArrayReader br)
        {
            string name = br.ReadString();
            if (name != "OceanInfo")
            {
                Debug.LogError("OceanInfo is error !");
                return;
            }

            // Reflection and underwater values are read even when their enable flags are false,
            // because the writer always writes them.
            oceanInfo = new OceanInfo();

            oceanInfo.defaultSkyColR = br.ReadSingle();
            oceanInfo.defaultSkyColG = br.ReadSingle();
            oceanInfo.defaultSkyColB = br.ReadSingle();

            oceanInfo.defaultOceanColR = br.ReadSingle();
            oceanInfo.defaultOceanColG = br.ReadSingle();
            oceanInfo.defaultOceanColB = br.ReadSingle();

            oceanInfo.windDir = br.ReadSingle();
            oceanInfo.specularRoughness = br.ReadSingle();
            oceanInfo.specularIntensity = br.ReadSingle();
            oceanInfo.foamIntensity = br.ReadSingle();

            oceanInfo.foamAmount = br.ReadSingle();
            oceanInfo.windSpeed = br.ReadSingle();
            oceanInfo.waveAge = br.ReadSingle();
            oceanInfo.gridScale = br.ReadSingle();

            oceanInfo.blurIterations = br.ReadInt32();
            oceanInfo.reflectionTintR = br.ReadSingle();
            oceanInfo.reflectionTintG = br.ReadSingle();
            oceanInfo.reflectionTintB = br.ReadSingle();
            oceanInfo.reflectionIntensity = br.ReadSingle();
            oceanInfo.reflectionDistortion = br.ReadSingle();

            oceanInfo.absorptionR = br.ReadSingle();
            oceanInfo.absorptionG = br.ReadSingle();
            oceanInfo.absorptionB = br.ReadSingle();

            oceanInfo.aboveAbsorptionModifierScale = br.ReadSingle();
            oceanInfo.aboveAbsorptionModifierIntensity = br.ReadSingle();
            oceanInfo.aboveAbsorptionModifierTintR = br.ReadSingle();
            oceanInfo.aboveAbsorptionModifierTintG = br.ReadSingle();
            oceanInfo.aboveAbsorptionModifierTintB = br.ReadSingle();

            oceanInfo.belowAbsorptionModifierScale = br.ReadSingle();
            oceanInfo.belowAbsorptionModifierIntensity = br.ReadSingle();
            oceanInfo.belowAbsorptionModifierTintR = br.ReadSingle();
            oceanInfo.belowAbsorptionModifierTintG = br.ReadSingle();
            oceanInfo.belowAbsorptionModifierTintB = br.ReadSingle();

            oceanInfo.aboveInscatterModifierScale = br.ReadSingle();
            oceanInfo.aboveInscatterModifierIntensity = br.ReadSingle();
            // The Int32 is cast straight to the enum; C# enum casts do not validate, so a number
            // outside the defined members still converts.
            oceanInfo.aboveInscatterModifierMode = (INSCATTER_MODE)br.ReadInt32();
            oceanInfo.aboveInscatterModifierColorR = br.ReadSingle();
            oceanInfo.aboveInscatterModifierColorG = br.ReadSingle();
            oceanInfo.aboveInscatterModifierColorB = br.ReadSingle();

            oceanInfo.belowInscatterModifierScale = br.ReadSingle();
            oceanInfo.belowInscatterModifierIntensity = br.ReadSingle();
            oceanInfo.belowInscatterModifierMode = (INSCATTER_MODE)br.ReadInt32();
            oceanInfo.belowInscatterModifierColorR = br.ReadSingle();
            oceanInfo.belowInscatterModifierColorG = br.ReadSingle();
            oceanInfo.belowInscatterModifierColorB = br.ReadSingle();

            oceanInfo.refractionIntensity = br.ReadSingle();
            oceanInfo.refractionDistortion = br.ReadSingle();


            oceanInfo.isShowOcean = br.ReadBoolean();
            oceanInfo.edgeFoamAlpha = br.ReadSingle();

            oceanInfo.reflectEnable = br.ReadBoolean();
            oceanInfo.underWaterEnable = br.ReadBoolean();

            oceanInfo.waterLevel = br.ReadSingle();

            oceanInfo.oceanHeightData = new OceanHeightData();

            int countGrid = br.ReadInt32();

            // A zero count leaves oceanHeightData null rather than holding an empty array, so both
            // a null and an empty height grid written by WriteOceanInfo read back as null.
            if (countGrid == 0)
            {
                oceanInfo.oceanHeightData.heightData = null;
                oceanInfo.oceanHeightData = null;
            }
            else
            {
                // Samples are gathered in a List and copied with ToArray, giving a float array of
                // exactly countGrid entries.
                List<float> listHeight = new List<float>();
                for (int i = 0; i < countGrid; ++i)
                {
                    listHeight.Add(br.ReadSingle());
                }
                oceanInfo.oceanHeightData.heightData = listHeight.ToArray();
            }
        }

        /// <summary>
        /// 读取后期属性
        /// </summary>
        /// <param name="br"></param>
        protected void ReadAfterFilter(ByteArrayReader br)
        {
            // A name mismatch logs, returns and leaves afterfilterInfo unchanged.
            string name = br.ReadString();
            if (name != "AfterFilterInfo")
            {
                Debug.LogError("AfterFilterInfo is error !");
                return;
            }
            
            // Every scalar is read in WriteAfterFilter's order and with the matching type.
            afterfilterInfo = new AfterFilterInfo();
            afterfilterInfo.IsAliasingEnable = br.ReadBoolean();
            afterfilterInfo.IsAmbientEnable = br.ReadBoolean();
          
            afterfilterInfo.AmbientIntensity = br.ReadSingle();
            afterfilterInfo.AmbientRadius = br.ReadSingle();
            afterfilterInfo.AmbientHits = br.ReadInt32();
            afterfilterInfo.IsSSREnable = br.ReadBoolean();
            afterfilterInfo.ReflectionQual = br.ReadInt32();
            afterfilterInfo.MaxDistance = br.ReadSingle();
            afterfilterInfo.IterationCout = br.ReadInt32();
            afterfilterInfo.StepSize = br.ReadInt32();
            afterfilterInfo.WidthModifier = br.ReadSingle();
            afterfilterInfo.ReflectionBlur = br.ReadSingle();
            afterfilterInfo.ReflectionMulti = br.ReadSingle();
            afterfilterInfo.FadeDistance = br.ReadSingle();
            afterfilterInfo.FresnelFade = br.ReadSingle();
            afterfilterInfo.IsDepthOfFiledEnable = br.ReadBoolean();
            afterfilterInfo.IsEyeAdaptationEnable = br.ReadBoolean();

            afterfilterInfo.IsBloomEnable = br.ReadBoolean();
            afterfilterInfo.BloomLight = br.ReadSingle();
            afterfilterInfo.BloomThreshold = br.ReadSingle();
            afterfilterInfo.BloomSoftKnee = br.ReadSingle();
            afterfilterInfo.BloomRadius = br.ReadSingle();


            afterfilterInfo.IsColorGradingEnable = br.ReadBoolean();
            afterfilterInfo.BlackIn = br.ReadSingle();
            afterfilterInfo.WhiteIn = br.ReadSingle();
            afterfilterInfo.BlackOut = br.ReadSingle();
            afterfilterInfo.WhiteOut = br.ReadSingle();
            afterfilterInfo.WhiteLevel = br.ReadSingle();
            afterfilterInfo.WhiteClip = br.ReadSingle();
            afterfilterInfo.PostExposure = br.ReadSingle();
            afterfilterInfo.Temperature = br.ReadSingle();
            afterfilterInfo.Saturature = br.ReadSingle();
            afterfilterInfo.Contrast = br.ReadSingle();
            afterfilterInfo.GreenToRed = br.ReadSingle();
            afterfilterInfo.RedToGreen = br.ReadSingle();
            afterfilterInfo.YelToBlue = br.ReadSingle();
            afterfilterInfo.ClipOfColor = br.ReadSingle();

            afterfilterInfo.IsCharmaticEnable = br.ReadBoolean();
            afterfilterInfo.Streng = br.ReadSingle();

            afterfilterInfo.IsGrainEnable = br.ReadBoolean();

            afterfilterInfo.IsVignetteEnable = br.ReadBoolean();
            afterfilterInfo.VignetteColorR = br.ReadSingle();
            afterfilterInfo.VignetteColorG = br.ReadSingle();
            afterfilterInfo.VignetteColorB = br.ReadSingle();
            afterfilterInfo.VignetteCenterX = br.ReadSingle();
            afterfilterInfo.VignetteCenterY = br.ReadSingle();
            afterfilterInfo.VignetteStrength = br.ReadSingle();
            afterfilterInfo.VignetteSmooth = br.ReadSingle();

            afterfilterInfo.IsOpenDirty = br.ReadBoolean();
            afterfilterInfo.FocusDistance = br.ReadSingle();
            afterfilterInfo.ExposureCompensation = br.ReadSingle();


            // Each curve is created first and set back to null when its count is 0, so a curve
            // exists after reading only if it had at least one point. Example: counts 3 then 0
            // leave redCurve with 3 points and greenCurve null.
            afterfilterInfo.redCurve = new VectorLineInfo();
            afterfilterInfo.redCurve.points = new List<VectorLinePointInfo>();

            int countPoints = br.ReadInt32();
            if (countPoints != 0)
            {
                for (int i = 0; i < countPoints; ++i)
                {
                    VectorLinePointInfo point = new VectorLinePointInfo();
                    point.PosX = br.ReadSingle();
                    point.PosY = br.ReadSingle();
                    afterfilterInfo.redCurve.points.Add(point);
                }
            }
            else
            {
                afterfilterInfo.redCurve.points = null;
                afterfilterInfo.redCurve = null;
            }

            // Green follows the same pattern; the curves must be read in the writer's order for
            // the counts to line up.
            afterfilterInfo.greenCurve = new VectorLineInfo();
            afterfilterInfo.greenCurve.points = new List<VectorLinePointInfo>();

            int countGreenPoints = br.ReadInt32();
            if (countGreenPoints != 0)
            {
                for (int i = 0; i < countGreenPoints; ++i)
                {
                    VectorLinePointInfo point = new VectorLinePointInfo();
                    point.PosX = br.ReadSingle();
                    point.PosY = br.ReadSingle();
                    afterfilterInfo.greenCurve.points.Add(point);
                }
            }
            else
            {
                afterfilterInfo.greenCurve.points = null;
                afterfilterInfo.greenCurve = null;
            }


            afterfilterInfo.blueCurve = new VectorLineInfo();
            afterfilterInfo.blueCurve.points = new List<VectorLinePointInfo>();

            int countBluePoints = br.ReadInt32();
            if (countBluePoints != 0)
            {
                for (int i = 0; i < countBluePoints; ++i)
                {
                    VectorLinePointInfo point = new VectorLinePointInfo();
                    point.PosX = br.ReadSingle();
                    point.PosY = br.ReadSingle();
                    afterfilterInfo.blueCurve.points.Add(point);
                }
            }
            else
            {
                afterfilterInfo.blueCurve.points = null;
                afterfilterInfo.blueCurve = null;
            }


            // Depth curves begin here and use the same create-then-null pattern.
            afterfilterInfo.depthRedCurve = new VectorLineInfo();
            afterfilterInfo.depthRedCurve.points = new List<VectorLinePointInfo>();

            int countDepthPoints = br.ReadInt32();
            if (countDepthPoints != 0)
            {
                for (int i = 0; i < countDepthPoints; ++i)
                {
                    VectorLinePointInfo point = new VectorLinePointInfo();
                    point.PosX = br.ReadSingle();
                    point.PosY = br.ReadSingle();
                    afterfilterInfo.depthRedCurve.points.Add(point);
                }
            }
            else
            {
                afterfilterInfo.depthRedCurve.points = null;
                afterfilterInfo.depthRedCurve = null;
            }


            afterfilterInfo.depthGreenCurve = new VectorLineInfo();
            afterfilterInfo.depthGreenCurve.points = new List<VectorLinePointInfo>();

            int countDepthGreenPoints = br.ReadInt32();
            if (countDepthGreenPoints != 0)
            {
                for (int i = 0; i < countDepthGreenPoints; ++i)
                {
                    VectorLinePointInfo point = new VectorLinePointInfo();
                    point.PosX = br.ReadSingle();
                    point.PosY = br.ReadSingle();
                    afterfilterInfo.depthGreenCurve.points.Add(point);
                }
            }
            else
            {
                afterfilterInfo.depthGreenCurve.points = null;
                afterfilterInfo.depthGreenCurve = null;
            }


            afterfilterInfo.depthBlueCurve = new VectorLineInfo();
            afterfilterInfo.depthBlueCurve.points = new List<VectorLinePointInfo>();

            int countDepthBluePoints = br.ReadInt32();
            if (countDepthBluePoints != 0)
            {
                for (int i = 0; i < countDepthBluePoints; ++i)
                {
                    VectorLinePointInfo point = new VectorLinePointInfo();
                    point.PosX = br.ReadSingle();
                    point.PosY = br.ReadSingle();
                    afterfilterInfo.depthBlueCurve.points.Add(point);
                }
            }
            else
            {
                afterfilterInfo.depthBlueCurve.points = null;
                afterfilterInfo.depthBlueCurve = null;
            }


            // The blend curve is the last field of the section.
            afterfilterInfo.blendCurve = new VectorLineInfo();
            afterfilterInfo.blendCurve.points = new List<VectorLinePointInfo>();

            int countBlendPoints = br.ReadInt32();
            if (countBlendPoints != 0)
            {
                for (int i = 0; i < countBlendPoints; ++i)
                {
                    VectorLinePointInfo point = new VectorLinePointInfo();
                    point.PosX = br.ReadSingle();
                    point.PosY = br.ReadSingle();
                    afterfilterInfo.blendCurve.points.Add(point);
                }
            }
            else
            {
                afterfilterInfo.blendCurve.points = null;
                afterfilterInfo.blendCurve = null;
            }
        }

        /// <summary>
        /// Reads the VR view section in WriteVRViewInfo's order and finishes with the template
        /// block.
        /// </summary>
        protected void ReadVRViewInfo(ByteArrayReader br)
        {
            string name = br.ReadString();
            if (name != "VRViewInfo")
            {
                Debug.LogError("VRViewInfo is error !");
                return;
            }

            vrViewInfo = new VRViewInfo();
            vrViewInfo.sYjPath = br.ReadString();
            vrViewInfo.sZjPath = br.ReadString();
            vrViewInfo.yPos_Yj = br.ReadSingle();
            vrViewInfo.yRotate_Yj = br.ReadSingle();
            vrViewInfo.yPos_Zj = br.ReadSingle();
            vrViewInfo.yRotate_Zj = br.ReadSingle();
            vrViewInfo.nMapHeight = br.ReadInt32();

            vrViewInfo.YjAction = br.ReadBoolean();
            vrViewInfo.ZjAction = br.ReadBoolean();
            vrViewInfo.hasAction = br.ReadBoolean();

            // The template block is always present after the flags, so ReadTemplate must run even
            // when the writer had no template.
            ReadTemplate(br);

        }

        /// <summary>
        /// Sets TemplateInfo to a new object before checking for the marker, so after the marker it
        /// is an empty VRViewTemplateInfo with no child list rather than null. Otherwise it reads
        /// the name, a count and that many nine-single child records; a negative count reads no
        /// children.
        /// </summary>
        private void ReadTemplate(ByteArrayReader br)
        {
            vrViewInfo.TemplateInfo = new VRViewTemplateInfo();
            string name = br.ReadString();
            if (name == "No_TemplateInfo")
            {
                return;
            }
            vrViewInfo.TemplateInfo.name = name;
            int num = br.ReadInt32();
            vrViewInfo.TemplateInfo.nCount = num;
            vrViewInfo.TemplateInfo.m_lChildInfo = new List<VRViewChildTemplate>();
            for (int i = 0; i < num; ++i)
            {
                VRViewChildTemplate temp = new VRViewChildTemplate();
                temp.posX = br.ReadSingle();
                temp.posY = br.ReadSingle();
                temp.posZ = br.ReadSingle();
                temp.scaleX = br.ReadSingle();
                temp.scaleY = br.ReadSingle();
                temp.scaleZ = br.ReadSingle();
                temp.rotateX = br.ReadSingle();
                temp.rotateY = br.ReadSingle();
                temp.rotateZ = br.ReadSingle();
                vrViewInfo.TemplateInfo.m_lChildInfo.Add(temp);
            }
        }

        /// <summary>
        /// 读取焦散属性
        /// </summary>
        /// <param name="br"></param>
        protected void ReadCausticsInfo(ByteArrayReader br)
        {
            // A name mismatch logs, returns and leaves causticsInfo unchanged.
            string name = br.ReadString();
            if (name != "CausticsInfo")
            {
                Debug.LogError("CausticsInfo is error !");
                return;
            }

            causticsInfo = new CausticsInfo();
            // Eight singles, read in the writer's order.
            causticsInfo.size = br.ReadSingle();
            causticsInfo.colorR = br.ReadSingle();
            causticsInfo.colorG = br.ReadSingle();
            causticsInfo.colorB = br.ReadSingle();
            causticsInfo.intensity = br.ReadSingle();
            causticsInfo.mipLevel = br.ReadSingle();
            causticsInfo.maxDepth = br.ReadSingle();
            causticsInfo.beginPos = br.ReadSingle();
        }

        /// <summary>
        /// 读取道路信息
        /// </summary>
        /// <param name="br"></param>
        protected void ReadRoadInfo(ByteArrayReader br)
        {
            // A name mismatch logs, returns and leaves roadInfo unchanged.
            string name = br.ReadString();
            if (name != "RoadInfo")
            {
                Debug.LogError("RoadInfo is error !");
                return;
            }

            roadInfo = new RoadInfo();
            
            // A zero count gives an empty index list rather than null, unlike the material and
            // curve readers.
            roadInfo.index = new List<int>();
            int countIndex = br.ReadInt32();
            if (countIndex != 0)
            {
                for (int i = 0; i < countIndex; ++i)
                {
                    int index = br.ReadInt32();
                    roadInfo.index.Add(index);
                }
            }

            roadInfo.roadPoint = new List<RoadPointInfo>();
            // The point tree is read recursively into the list created just above.
            ReadRoadPointInfo(ref roadInfo.roadPoint, br);


            roadInfo.arcLinePointsIndex = new List<int>();
            int countArcLinePointsIndex = br.ReadInt32();
            if (countArcLinePointsIndex != 0)
            {
                for (int i = 0; i < countArcLinePointsIndex; ++i)
                {
                   int index = br.ReadInt32();
                    roadInfo.arcLinePointsIndex.Add(index);
                }
            }

            // Arc lists are rebuilt from their nested counts; an arc with count 0 becomes an empty
            // vectorList.
            roadInfo.arcLinePointsListInfo = new List<ArcLinePointsListInfo>();
            int countArcLinePointsList = br.ReadInt32();
            if (countArcLinePointsList != 0)
            {
                for (int i = 0; i < countArcLinePointsList; ++i)
                {
                    ArcLinePointsListInfo info = new ArcLinePointsListInfo();
                    info.vectorList = new List<ArcLinePointsInfo>();
                    int count = br.ReadInt32();
                    if (count != 0)
                    {
                        for (int j = 0; j < count; ++j)
                        {
                            ArcLinePointsInfo temp = new ArcLinePointsInfo();
                            temp.vectorX = br.ReadSingle();
                            temp.vectorY = br.ReadSingle();
                            temp.vectorZ = br.ReadSingle();
                            info.vectorList.Add(temp);
                        }
                    }
                    roadInfo.arcLinePointsListInfo.Add(info);
                }
            }
        }
        /// <summary>
        /// Reads a count, then for each point three singles, an Int32 material index and,
        /// recursively, that point's own link list into a newly created list, mirroring
        /// WriteRoadPointInfo's depth-first layout. Results are appended to the list passed in,
        /// which the caller must create.
        /// </summary>
        private void ReadRoadPointInfo(ref List<RoadPointInfo> listRoadPoint, ByteArrayReader br)
        {
            int countRoadPoint = br.ReadInt32();
            if (countRoadPoint != 0)
            {
                for (int i = 0; i < countRoadPoint; ++i)
                {
                    RoadPointInfo info = new RoadPointInfo();
                    info.pointX = br.ReadSingle();
                    info.pointY = br.ReadSingle();
                    info.pointZ = br.ReadSingle();
                    info.matIdex = br.ReadInt32();
                    info.linkPoints = new List<RoadPointInfo>();
                    ReadRoadPointInfo(ref info.linkPoints, br);//递归
                    // A point is added only after its links are read, but it still takes its place
                    // among its siblings in stream order.
                    listRoadPoint.Add(info);
                }
            }
        }

        /// <summary>
        ///  读回树草信息
        /// </summary>
        /// <param name="br"></param>
        public void ReadGPUDecInfo(ByteArrayReader br)
        {
            // A name mismatch logs, returns and leaves GPUDecInfo unchanged.
            string name = br.ReadString();
            if (name != "GPUDecInfo")
            {
                Debug.LogError("GPUDecInfo is error !");
                return;
            }

            // The reads below add straight into the lists of this new GPUInstancerDecInfo, so its
            // constructor must create those lists.
            GPUDecInfo = new GPUInstancerDecInfo();

            // 风数据
            WindInfo windInfo = new WindInfo();
            windInfo.WindWavesOn = br.ReadBoolean();
            // A Color local can be filled field by field without new, because C# treats a struct
            // as definitely assigned once all its fields are set; the Vector4 below works the same
            // way.
            Color BottomColor;
            BottomColor.r = br.ReadSingle();
            BottomColor.g = br.ReadSingle();
            BottomColor.b = br.ReadSingle();
            BottomColor.a = br.ReadSingle();
            windInfo.BottomColor = BottomColor;
            Color UpColor;
            UpColor.r = br.ReadSingle();
            UpColor.g = br.ReadSingle();
            UpColor.b = br.ReadSingle();
            UpColor.a = br.ReadSingle();
            windInfo.UpColor = UpColor;
            windInfo.WindWaveColorStrength = br.ReadSingle();
            Color WindWaveColor;
            WindWaveColor.r = br.ReadSingle();
            WindWaveColor.g = br.ReadSingle();
            WindWaveColor.b = br.ReadSingle();
            WindWaveColor.a = br.ReadSingle();
            windInfo.WindWaveColor = WindWaveColor;
            Vector4 WindVector;
            WindVector.x = br.ReadSingle();
            WindVector.y = br.ReadSingle();
            WindVector.z = br.ReadSingle();
            WindVector.w = br.ReadSingle();
            windInfo.WindVector = WindVector;
            windInfo.WindRotation = br.ReadSingle();
            GPUDecInfo.windInfo = windInfo;

            // 树草模型数据
            int countDecObj = br.ReadInt32();
            for (int i = 0; i < countDecObj; i++)
            {
                GPUInstancerDecObj tempDec = new GPUInstancerDecObj();
                tempDec.resGuid = br.ReadString();
                Color drycolor;
                drycolor.r = br.ReadSingle();
                drycolor.g = br.ReadSingle();
                drycolor.b = br.ReadSingle();
                drycolor.a = br.ReadSingle();
                tempDec.DryColor = drycolor;
                Color HealthyColor;
                HealthyColor.r = br.ReadSingle();
                HealthyColor.g = br.ReadSingle();
                HealthyColor.b = br.ReadSingle();
                HealthyColor.a = br.ReadSingle();
                tempDec.HealthyColor = HealthyColor;
                FRange scale = default(FRange);
                scale.minValue = br.ReadSingle();
                scale.maxValue = br.ReadSingle();
                tempDec.scale = scale;

                GPUDecInfo.lstGPUInstancerDecObj.Add(tempDec);
            }

            // 区域数据
            int countDataInfo = br.ReadInt32();
            for (int i = 0; i < countDataInfo; i++)
            {
                GPUInstancerDecDataInfo info = new GPUInstancerDecDataInfo();
                // The area position is two Int32 values, the grid coordinates written from
                // areaPos.
                Vector2i areaPos = default(Vector2i);
                areaPos.x = br.ReadInt32();
                areaPos.y = br.ReadInt32();
                info.areaPos = areaPos;

                info.strResGuid = br.ReadString();

                int colCount = br.ReadInt32();
                int rowCount = br.ReadInt32();
                // Negative dimensions stop parsing with an error, leaving GPUDecInfo with the
                // models and any areas read so far.
                if (colCount < 0 || rowCount < 0)
                {
                    Debug.LogError("GPUDecInfo is error !");
                    return;
                }
                // The product is taken as a long so that two large dimensions cannot overflow int;
                // for example, 50000 by 50000 is 2,500,000,000 cells, above int.MaxValue.
                long cellCount = (long)colCount * rowCount;
                List<byte> listDensity = new List<byte>();
                for (long n = 0; n < cellCount; n++)
                {
                    listDensity.Add(br.ReadByte());
                }
                // The flat bytes fill a [colCount, rowCount] array with x varying fastest, the
                // order WriteGPUDecInfo used, so byte k lands at x = k mod colCount and y = k div
                // colCount.
                byte[,] densityMapData = new byte[colCount, rowCount];
                int k = 0;
                for (int y = 0; y < rowCount; y++)
                {
                    for (int x = 0; x < colCount; x++)
                    {
                        densityMapData[x,y] = listDensity[k++];
                    }
                }
                info.densityMapData = densityMapData;

                GPUDecInfo.lstGPUInstancerDecDataInfo.Add(info);
            }
        }
	}
}
