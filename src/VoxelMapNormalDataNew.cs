/*
 * Holds the per-area water settings for this map format and moves them between the binary stream,
 * the live scene and the older simple water record. ReadAreaWaterInfo and WriteAreaWaterInfo
 * mirror each other field by field, so the byte layout is simply the order of those writes, and
 * the two methods must always change together. CollectAreaWaterInfo builds records from every
 * water registered with AreaWaterManager. SetAreaWaterInfo converts old-format records by carrying
 * over colours, geometry and height and filling the remaining optical settings with fixed values.
 * Every method works on the single areaWaterInfo field.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using VoxelTerrainCore.Ceto;
using VoxelTerrainCore.Utils;

namespace VoxelTerrainCore
{
    public class VoxelMapNormalDataNew : VoxelMapNormalData
    {
        /// <summary>
        /// WriteAreaWaterInfo dereferences this field and its waterList without null checks, so
        /// ReadAreaWaterInfo, CollectAreaWaterInfo or SetAreaWaterInfo must have filled it first.
        /// </summary>
        public AreaWaterInfo areaWaterInfo;

        /// <summary>
        /// Parses one tagged section: a marker string, a record count, then each record's optical
        /// settings followed by its geometry. Every read pairs with the write at the same position
        /// in WriteAreaWaterInfo. The stream carries no per-field tags, so reordering, adding or
        /// removing a field shifts every later value and corrupts the rest of the stream.
        /// </summary>
        protected override void ReadAreaWaterInfo(ByteArrayReader br)
        {
            // On a marker mismatch the method logs and returns. Nothing here rewinds the reader,
            // and areaWaterInfo keeps whatever it held before, which is null if nothing has set
            // it.
            if (br.ReadString() != "AreaWaterInfo")
            {
                UnityEngine.Debug.LogError("AreaWaterInfo is error !");
                return;
            }
            areaWaterInfo = new AreaWaterInfo();
            areaWaterInfo.waterList = new List<WaterInfo>();
            // The count prefix is read here. A zero count gives an empty but non-null waterList,
            // which WriteAreaWaterInfo writes back as just the marker plus a 0.
            int areasCount = br.ReadInt32();
            if (areasCount != 0)
            {
                for (int i = 0; i < areasCount; i++)
                {
                    WaterInfo singleData = new WaterInfo();
                    singleData.defaultSkyColR = br.ReadSingle();
                    singleData.defaultSkyColG = br.ReadSingle();
                    singleData.defaultSkyColB = br.ReadSingle();
                    singleData.defaultOceanColR = br.ReadSingle();
                    singleData.defaultOceanColG = br.ReadSingle();
                    singleData.defaultOceanColB = br.ReadSingle();
                    singleData.windDir = br.ReadSingle();
                    singleData.specularRoughness = br.ReadSingle();
                    singleData.specularIntensity = br.ReadSingle();
                    singleData.foamIntensity = br.ReadSingle();
                    singleData.foamAmount = br.ReadSingle();
                    singleData.windSpeed = br.ReadSingle();
                    singleData.waveAge = br.ReadSingle();
                    singleData.gridScale = br.ReadSingle();
                    // blurIterations and the two inscatter modes are the only ints among the
                    // optical settings; every other value before the flags is a float.
                    singleData.blurIterations = br.ReadInt32();
                    singleData.reflectionTintR = br.ReadSingle();
                    singleData.reflectionTintG = br.ReadSingle();
                    singleData.reflectionTintB = br.ReadSingle();
                    singleData.reflectionIntensity = br.ReadSingle();
                    singleData.reflectionDistortion = br.ReadSingle();
                    singleData.absorptionR = br.ReadSingle();
                    singleData.absorptionG = br.ReadSingle();
                    singleData.absorptionB = br.ReadSingle();
                    singleData.aboveAbsorptionModifierScale = br.ReadSingle();
                    singleData.aboveAbsorptionModifierIntensity = br.ReadSingle();
                    singleData.aboveAbsorptionModifierTintR = br.ReadSingle();
                    singleData.aboveAbsorptionModifierTintG = br.ReadSingle();
                    singleData.aboveAbsorptionModifierTintB = br.ReadSingle();
                    singleData.belowAbsorptionModifierScale = br.ReadSingle();
                    singleData.belowAbsorptionModifierIntensity = br.ReadSingle();
                    singleData.belowAbsorptionModifierTintR = br.ReadSingle();
                    singleData.belowAbsorptionModifierTintG = br.ReadSingle();
                    singleData.belowAbsorptionModifierTintB = br.ReadSingle();
                    singleData.aboveInscatterModifierScale = br.ReadSingle();
                    singleData.aboveInscatterModifierIntensity = br.ReadSingle();
                    // The enum travels as its underlying int, and the cast does no range checking,
                    // so an unexpected stored value becomes an undefined INSCATTER_MODE rather
                    // than an error.
                    singleData.aboveInscatterModifierMode = (INSCATTER_MODE)br.ReadInt32();
                    singleData.aboveInscatterModifierColorR = br.ReadSingle();
                    singleData.aboveInscatterModifierColorG = br.ReadSingle();
                    singleData.aboveInscatterModifierColorB = br.ReadSingle();
                    singleData.belowInscatterModifierScale = br.ReadSingle();
                    singleData.belowInscatterModifierIntensity = br.ReadSingle();
                    singleData.belowInscatterModifierMode = (INSCATTER_MODE)br.ReadInt32();
                    singleData.belowInscatterModifierColorR = br.ReadSingle();
                    singleData.belowInscatterModifierColorG = br.ReadSingle();
                    singleData.belowInscatterModifierColorB = br.ReadSingle();
                    singleData.refractionIntensity = br.ReadSingle();
                    singleData.refractionDistortion = br.ReadSingle();
                    // The interleaving of flag, float, flag, flag, float must match the writer
                    // exactly. BinaryWriter.Write(bool) on the write side emits one byte per flag.
                    singleData.isShowOcean = br.ReadBoolean();
                    singleData.edgeFoamAlpha = br.ReadSingle();
                    singleData.reflectEnable = br.ReadBoolean();
                    singleData.underWaterEnable = br.ReadBoolean();
                    singleData.waterLevel = br.ReadSingle();
                    // Geometry follows as count-prefixed lists of x, y, z int triples. For
                    // example, an area of two cells is written as 4 + 2 × 12 = 28 bytes.
                    singleData.area = new List<Vector3i>();
                    int areaCount = br.ReadInt32();
                    if (areaCount != 0)
                    {
                        for (int j = 0; j < areaCount; j++)
                        {
                            Vector3i v = new Vector3i();
                            v.x = br.ReadInt32();
                            v.y = br.ReadInt32();
                            v.z = br.ReadInt32();
                            singleData.area.Add(v);
                        }
                    }
                    // createPos, size and center are fixed triples with no count prefix, unlike
                    // the three lists around them.
                    singleData.createPos = new Vector3i();
                    singleData.createPos.x = br.ReadInt32();
                    singleData.createPos.y = br.ReadInt32();
                    singleData.createPos.z = br.ReadInt32();

                    singleData.aabb = new List<Vector3i>();
                    int aabbCount = br.ReadInt32();
                    if (aabbCount != 0)
                    {
                        for (int j = 0; j < aabbCount; j++)
                        {
                            Vector3i v = new Vector3i();
                            v.x = br.ReadInt32();
                            v.y = br.ReadInt32();
                            v.z = br.ReadInt32();
                            singleData.aabb.Add(v);
                        }
                    }

                    singleData.size = new Vector3i();
                    singleData.size.x = br.ReadInt32();
                    singleData.size.y = br.ReadInt32();
                    singleData.size.z = br.ReadInt32();

                    singleData.center = new Vector3i();
                    singleData.center.x = br.ReadInt32();
                    singleData.center.y = br.ReadInt32();
                    singleData.center.z = br.ReadInt32();

                    singleData.connectArea = new List<Vector3i>();
                    int connectAreaCount = br.ReadInt32();
                    if (connectAreaCount != 0)
                    {
                        for (int j = 0; j < connectAreaCount; j++)
                        {
                            Vector3i v = new Vector3i();
                            v.x = br.ReadInt32();
                            v.y = br.ReadInt32();
                            v.z = br.ReadInt32();
                            singleData.connectArea.Add(v);
                        }
                    }

                    // Records are appended in stream order, so list index i holds the i-th record
                    // written.
                    areaWaterInfo.waterList.Add(singleData);
                }
            }
        }

        /// <summary>
        /// Serialises areaWaterInfo in exactly the layout ReadAreaWaterInfo expects: the marker as
        /// BinaryWriter's length-prefixed string, the record count, then each record's fields. The
        /// area, aabb and connectArea lists of every record must be non-null because their Count is
        /// taken directly; an empty list writes only a 0 count.
        /// </summary>
        protected override void WriteAreaWaterInfo(ref BinaryWriter bw)
        {
            string areaWaterInfoStr = "AreaWaterInfo";
            bw.Write(areaWaterInfoStr);
            int areasCount = areaWaterInfo.waterList.Count;
            bw.Write(areasCount);
            if (areasCount != 0)
            {
                for (int i = 0; i < areasCount; i++)
                {
                    WaterInfo waterData = areaWaterInfo.waterList[i];
                    bw.Write(waterData.defaultSkyColR);
                    bw.Write(waterData.defaultSkyColG);
                    bw.Write(waterData.defaultSkyColB);
                    bw.Write(waterData.defaultOceanColR);
                    bw.Write(waterData.defaultOceanColG);
                    bw.Write(waterData.defaultOceanColB);
                    bw.Write(waterData.windDir);
                    bw.Write(waterData.specularRoughness);
                    bw.Write(waterData.specularIntensity);
                    bw.Write(waterData.foamIntensity);
                    bw.Write(waterData.foamAmount);
                    bw.Write(waterData.windSpeed);
                    bw.Write(waterData.waveAge);
                    bw.Write(waterData.gridScale);
                    bw.Write(waterData.blurIterations);
                    bw.Write(waterData.reflectionTintR);
                    bw.Write(waterData.reflectionTintG);
                    bw.Write(waterData.reflectionTintB);
                    bw.Write(waterData.reflectionIntensity);
                    bw.Write(waterData.reflectionDistortion);
                    bw.Write(waterData.absorptionR);
                    bw.Write(waterData.absorptionG);
                    bw.Write(waterData.absorptionB);
                    bw.Write(waterData.aboveAbsorptionModifierScale);
                    bw.Write(waterData.aboveAbsorptionModifierIntensity);
                    bw.Write(waterData.aboveAbsorptionModifierTintR);
                    bw.Write(waterData.aboveAbsorptionModifierTintG);
                    bw.Write(waterData.aboveAbsorptionModifierTintB);
                    bw.Write(waterData.belowAbsorptionModifierScale);
                    bw.Write(waterData.belowAbsorptionModifierIntensity);
                    bw.Write(waterData.belowAbsorptionModifierTintR);
                    bw.Write(waterData.belowAbsorptionModifierTintG);
                    bw.Write(waterData.belowAbsorptionModifierTintB);
                    bw.Write(waterData.aboveInscatterModifierScale);
                    bw.Write(waterData.aboveInscatterModifierIntensity);
                    // Enums are cast to int so each takes four bytes and matches the ReadInt32 on
                    // the read side.
                    int tempInscatterModifierMode = (int)waterData.aboveInscatterModifierMode;
                    bw.Write(tempInscatterModifierMode);
                    bw.Write(waterData.aboveInscatterModifierColorR);
                    bw.Write(waterData.aboveInscatterModifierColorG);
                    bw.Write(waterData.aboveInscatterModifierColorB);
                    bw.Write(waterData.belowInscatterModifierScale);
                    bw.Write(waterData.belowInscatterModifierIntensity);
                    int tempBelowInscatterModifierMode = (int)waterData.belowInscatterModifierMode;
                    bw.Write(tempBelowInscatterModifierMode);
                    bw.Write(waterData.belowInscatterModifierColorR);
                    bw.Write(waterData.belowInscatterModifierColorG);
                    bw.Write(waterData.belowInscatterModifierColorB);
                    bw.Write(waterData.refractionIntensity);
                    bw.Write(waterData.refractionDistortion);
                    bw.Write(waterData.isShowOcean);
                    bw.Write(waterData.edgeFoamAlpha);
                    bw.Write(waterData.reflectEnable);
                    bw.Write(waterData.underWaterEnable);
                    bw.Write(waterData.waterLevel);
                    List<Vector3i> area = waterData.area;
                    int areaCount = area.Count;
                    bw.Write(areaCount);
                    if (areaCount != 0)
                    {
                        // foreach writes the elements in list order, which is the order the reader
                        // appends them, so a round trip keeps the ordering.
                        foreach (var v in area)
                        {
                            bw.Write(v.x);
                            bw.Write(v.y);
                            bw.Write(v.z);
                        }
                    }
                    bw.Write(waterData.createPos.x);
                    bw.Write(waterData.createPos.y);
                    bw.Write(waterData.createPos.z);
                    List<Vector3i> aabb = waterData.aabb;
                    int aabbCount = aabb.Count;
                    bw.Write(aabbCount);
                    if (aabbCount != 0)
                    {
                        foreach (var v in aabb)
                        {
                            bw.Write(v.x);
                            bw.Write(v.y);
                            bw.Write(v.z);
                        }
                    }
                    bw.Write(waterData.size.x);
                    bw.Write(waterData.size.y);
                    bw.Write(waterData.size.z);
                    bw.Write(waterData.center.x);
                    bw.Write(waterData.center.y);
                    bw.Write(waterData.center.z);
                    List<Vector3i> connectArea = waterData.connectArea;
                    int connectAreaCount = connectArea.Count;
                    bw.Write(connectAreaCount);
                    if (connectAreaCount != 0)
                    {
                        foreach (var v in connectArea)
                        {
                            bw.Write(v.x);
                            bw.Write(v.y);
                            bw.Write(v.z);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds areaWaterInfo from the live waters held by AreaWaterManager. The field is
        /// replaced before the singleton check, so when there is no manager the result is an empty
        /// list, not stale data or null.
        /// </summary>
        protected override void CollectAreaWaterInfo()
        {
            areaWaterInfo = new AreaWaterInfo();
            areaWaterInfo.waterList = new List<WaterInfo>();
            if (AreaWaterManager._Instance == null)
            {
                return;
            }
            // Enumerates _AreaWaters and uses each entry's Value. Record order follows this
            // enumeration order, and that order is then written to the stream.
            var itr = AreaWaterManager._Instance._AreaWaters.GetEnumerator();
            while (itr.MoveNext())
            {
                //BaseInfo
                WaterInfo newData = new WaterInfo();
                // Geometry is taken as returned by the live object, with no copy made in this
                // method.
                newData.area = itr.Current.Value._area;
                newData.connectArea = itr.Current.Value.ConnectArea;
                newData.aabb = itr.Current.Value._aabb;
                newData.center = itr.Current.Value._center;
                newData.size = itr.Current.Value._size;
                newData.createPos = itr.Current.Value._createPos;
                //OceanInfo
                Color oceanColor = itr.Current.Value.GetSkyColor();
                newData.defaultSkyColR = oceanColor.r;
                newData.defaultSkyColG = oceanColor.g;
                newData.defaultSkyColB = oceanColor.b;
                oceanColor = itr.Current.Value.GetOceanColor();
                newData.defaultOceanColR = oceanColor.r;
                newData.defaultOceanColG = oceanColor.g;
                newData.defaultOceanColB = oceanColor.b;
                newData.windDir = itr.Current.Value.GetWingDir();
                newData.specularRoughness = itr.Current.Value.GetSpecularRoughness();
                newData.specularIntensity = itr.Current.Value.GetSpecularIntensity();
                newData.foamIntensity = itr.Current.Value.GetFoamIntensity();
                newData.foamAmount = itr.Current.Value.GetFoamAmount();
                newData.windSpeed = itr.Current.Value.GetWindSpeed();
                newData.waveAge = itr.Current.Value.GetWaveAge();
                newData.gridScale = itr.Current.Value.GetGridScale();
                newData.blurIterations = itr.Current.Value.GetBlurIterations();
                oceanColor = itr.Current.Value.GetReflectionTint();
                newData.reflectionTintR = oceanColor.r;
                newData.reflectionTintG = oceanColor.g;
                newData.reflectionTintB = oceanColor.b;
                newData.reflectionIntensity = itr.Current.Value.GetReflectionIntensity();
                newData.reflectionDistortion = itr.Current.Value.GetReflectionDistortion();
                // reflectEnable and underWaterEnable are set to true for every collected water
                // regardless of the live object, and edgeFoamAlpha is forced to 0 further down.
                // isShowOcean is not assigned in this method.
                newData.reflectEnable = true;
                newData.absorptionR = itr.Current.Value.GetAbsorptionR();
                newData.absorptionG = itr.Current.Value.GetAbsorptionG();
                newData.absorptionB = itr.Current.Value.GetAbsorptionB();
                newData.aboveAbsorptionModifierScale = itr.Current.Value.GetAboveAbsModScale();
                newData.aboveAbsorptionModifierIntensity = itr.Current.Value.GetAboveAbsModIntensity();
                oceanColor = itr.Current.Value.GetAboveAbsModColor();
                newData.aboveAbsorptionModifierTintR = oceanColor.r;
                newData.aboveAbsorptionModifierTintG = oceanColor.g;
                newData.aboveAbsorptionModifierTintB = oceanColor.b;
                newData.belowAbsorptionModifierScale = itr.Current.Value.GetBelowAbsModScale();
                newData.belowAbsorptionModifierIntensity = itr.Current.Value.GetBelowAbsModIntensity();
                oceanColor = itr.Current.Value.GetBelowAbsModColor();
                newData.belowAbsorptionModifierTintR = oceanColor.r;
                newData.belowAbsorptionModifierTintG = oceanColor.g;
                newData.belowAbsorptionModifierTintB = oceanColor.b;
                newData.aboveInscatterModifierScale = itr.Current.Value.GetAboveInsModScale();
                newData.aboveInscatterModifierIntensity = itr.Current.Value.GetAboveInsModIntensity();
                newData.aboveInscatterModifierMode = itr.Current.Value.GetAboveInsModMode();
                oceanColor = itr.Current.Value.GetAboveInsModColor();
                newData.aboveInscatterModifierColorR = oceanColor.r;
                newData.aboveInscatterModifierColorG = oceanColor.g;
                newData.aboveInscatterModifierColorB = oceanColor.b;
                newData.belowInscatterModifierScale = itr.Current.Value.GetBelowInsModScale();
                newData.belowInscatterModifierIntensity = itr.Current.Value.GetBelowInsModIntensity();
                newData.belowInscatterModifierMode = itr.Current.Value.GetBelowInsModMode();
                oceanColor = itr.Current.Value.GetBelowInsModColor();
                newData.belowInscatterModifierColorR = oceanColor.r;
                newData.belowInscatterModifierColorG = oceanColor.g;
                newData.belowInscatterModifierColorB = oceanColor.b;
                newData.refractionIntensity = itr.Current.Value.GetRefractionIntensity();
                newData.refractionDistortion = itr.Current.Value.GetRefractionDistortion();
                newData.underWaterEnable = true;
                //WaterLevel
                newData.waterLevel = itr.Current.Value.GetHeight();
                newData.edgeFoamAlpha = 0;
                //Add
                areaWaterInfo.waterList.Add(newData);
            }
        }
        
        /// <summary>
        /// Returns the stored instance itself, so changes a caller makes to it alter what
        /// WriteAreaWaterInfo will save. It is null until one of the filling methods has run.
        /// </summary>
        public override AreaWaterInfo GetAreaWaterInfo()
        {
            return areaWaterInfo;
        }

        /// <summary>
        /// Converts old-format records into full WaterInfo entries. Only colours, geometry and
        /// height carry over: baseCol becomes the above-water inscatter colour, refCol the
        /// reflection tint and height the waterLevel. Alpha channels, specular colour, light
        /// direction and transparency are dropped, and the other settings take fixed values. The
        /// field is replaced first, so a null or empty oldData leaves an empty list.
        /// </summary>
        public override void SetAreaWaterInfo(AreaWaterInfoOld oldData)
        {
            areaWaterInfo = new AreaWaterInfo();
            areaWaterInfo.waterList = new List<WaterInfo>();
            if (areaWaterInfo != null && oldData != null && oldData.simpleWaterList != null && oldData.simpleWaterList.Count > 0)
            {
                for (int i = 0; i < oldData.simpleWaterList.Count; i++)
                {
                    WaterInfo newData = new WaterInfo();
                    //baseCol
                    newData.aboveInscatterModifierColorR = oldData.simpleWaterList[i].baseColR;
                    newData.aboveInscatterModifierColorG = oldData.simpleWaterList[i].baseColG;
                    newData.aboveInscatterModifierColorB = oldData.simpleWaterList[i].baseColB;
                    //refCol
                    newData.reflectionTintR = oldData.simpleWaterList[i].refColR;
                    newData.reflectionTintG = oldData.simpleWaterList[i].refColG;
                    newData.reflectionTintB = oldData.simpleWaterList[i].refColB;
                    // The geometry lists and triples are assigned from the old record without
                    // cloning in this method.
                    newData.center = oldData.simpleWaterList[i].center;
                    newData.createPos = oldData.simpleWaterList[i].createPos;
                    newData.connectArea = oldData.simpleWaterList[i].connectArea;
                    newData.area = oldData.simpleWaterList[i].area;
                    newData.aabb = oldData.simpleWaterList[i].aabb;
                    newData.waterLevel = oldData.simpleWaterList[i].height;
                    newData.size = oldData.simpleWaterList[i].size;
                    // From here on the values are fixed. They are the same constants
                    // VoxelMapNormalDataOld.GetAreaWaterInfo uses, so both conversion paths give
                    // identical records for the same input, and the two lists must be kept in
                    // step.
                    newData.aboveAbsorptionModifierIntensity = 1.0f;
                    newData.aboveAbsorptionModifierScale = 2.0f;
                    newData.aboveAbsorptionModifierTintR = 1.0f;
                    newData.aboveAbsorptionModifierTintG = 1.0f;
                    newData.aboveAbsorptionModifierTintB = 1.0f;
                    newData.aboveInscatterModifierIntensity = 1.0f;
                    newData.aboveInscatterModifierMode = INSCATTER_MODE.EXP;
                    newData.aboveInscatterModifierScale = 50;
                    newData.absorptionR = 0.45f;
                    newData.absorptionG = 0.029f;
                    newData.absorptionB = 0.018f;
                    newData.belowAbsorptionModifierIntensity = 1.0f;
                    newData.belowAbsorptionModifierScale = 0.1f;
                    newData.belowAbsorptionModifierTintR = 1.0f;
                    newData.belowAbsorptionModifierTintG = 1.0f;
                    newData.belowAbsorptionModifierTintB = 1.0f;
                    newData.belowInscatterModifierColorR = 0.028f;
                    newData.belowInscatterModifierColorG = 0.2f;
                    newData.belowInscatterModifierColorB = 0.31f;
                    newData.belowInscatterModifierIntensity = 1.0f;
                    newData.belowInscatterModifierMode = INSCATTER_MODE.EXP;
                    newData.belowInscatterModifierScale = 60;
                    newData.blurIterations = 2;
                    newData.defaultOceanColR = 0.0f;
                    newData.defaultOceanColG = 0.09f;
                    newData.defaultOceanColB = 0.12f;
                    newData.defaultSkyColR = 0.39f;
                    newData.defaultSkyColG = 0.61f;
                    newData.defaultSkyColB = 0.89f;
                    newData.edgeFoamAlpha = 0.0f;
                    newData.foamAmount = 2.0f;
                    newData.foamIntensity = 1.0f;
                    newData.gridScale = 0.5f;
                    newData.reflectionDistortion = 0.5f;
                    newData.reflectionIntensity = 1.0f;
                    newData.refractionDistortion = 0.5f;
                    newData.refractionIntensity = 0.5f;
                    newData.specularIntensity = 0.2f;
                    newData.specularRoughness = 0.2f;
                    newData.waveAge = 0.64f;
                    newData.windDir = 0.0f;
                    newData.windSpeed = 2.0f;
                    // reflectEnable, underWaterEnable and isShowOcean are not assigned during
                    // conversion, whereas CollectAreaWaterInfo sets the first two to true.
                    areaWaterInfo.waterList.Add(newData);
                }
            }
        }
    }
}
