/*
 * Keeps area water in the older simple layout and also serves as a protobuf contract, with
 * areaWaterInfo carried as member 10. Read and write use the same marker string as the newer
 * format, but each record starts with 18 floats (base, reflection and specular RGBA, a four-part
 * light direction, transparency and height) before the same geometry blocks. The two layouts
 * therefore cannot be read with each other's code. Collecting from the scene and setting from old
 * data both do nothing here. Callers get the newer WaterInfo shape through GetAreaWaterInfo, which
 * converts on every call.
 */
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using VoxelTerrainCore.Ceto;
using VoxelTerrainCore.Utils;

namespace VoxelTerrainCore
{
    [ProtoContract()]
    public class VoxelMapNormalDataOld : VoxelMapNormalData
    {
        /// <summary>
        /// Protobuf field number 10. Changing it stops previously serialised protobuf data from
        /// mapping onto this member.
        /// </summary>
        [ProtoMember(10)]
        public AreaWaterInfoOld areaWaterInfo;
        protected override void ReadAreaWaterInfo(ByteArrayReader br)
        {
            // The marker is the same as in VoxelMapNormalDataNew, so it cannot tell which layout
            // follows; the instance's class decides how the bytes are read. On a mismatch the
            // reader is not rewound and the field keeps its previous value.
            if (br.ReadString() != "AreaWaterInfo")
            {
                UnityEngine.Debug.LogError("AreaWaterInfo is error !");
                return;
            }
            areaWaterInfo = new AreaWaterInfoOld();
            areaWaterInfo.simpleWaterList = new List<SimpleWaterInfo>();
            int areasCount = br.ReadInt32();
            if (areasCount != 0)
            {
                for (int i = 0; i < areasCount; i++)
                {
                    SimpleWaterInfo singleData = new SimpleWaterInfo();
                    // The 18 leading floats are read in the order WriteAreaWaterInfo emits them:
                    // base RGBA, reflection RGBA, specular RGBA, light direction XYZW,
                    // transparency, then height.
                    singleData.baseColR = br.ReadSingle();
                    singleData.baseColG = br.ReadSingle();
                    singleData.baseColB = br.ReadSingle();
                    singleData.baseColA = br.ReadSingle();
                    singleData.refColR = br.ReadSingle();
                    singleData.refColG = br.ReadSingle();
                    singleData.refColB = br.ReadSingle();
                    singleData.refColA = br.ReadSingle();
                    singleData.speColR = br.ReadSingle();
                    singleData.speColG = br.ReadSingle();
                    singleData.speColB = br.ReadSingle();
                    singleData.speColA = br.ReadSingle();
                    singleData.speLightDirX = br.ReadSingle();
                    singleData.speLightDirY = br.ReadSingle();
                    singleData.speLightDirZ = br.ReadSingle();
                    singleData.speLightDirW = br.ReadSingle();
                    singleData.transparency = br.ReadSingle();
                    singleData.height = br.ReadSingle();
                    // The geometry blocks match the newer format exactly: count-prefixed triple
                    // lists for area, aabb and connectArea, and fixed triples for createPos, size
                    // and center.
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

                    // Records are appended in stream order, so index i is the i-th record written.
                    areaWaterInfo.simpleWaterList.Add(singleData);
                }
            }
        }
        /// <summary>
        /// Mirror of ReadAreaWaterInfo. It dereferences areaWaterInfo, its list and each record's
        /// lists without null checks. Because CollectAreaWaterInfo is empty here, the field must
        /// already have been filled by reading the stream or by protobuf deserialisation.
        /// </summary>
        protected override void WriteAreaWaterInfo(ref BinaryWriter bw)
        {
            string areaWaterInfoStr = "AreaWaterInfo";
            bw.Write(areaWaterInfoStr);
            int areasCount = areaWaterInfo.simpleWaterList.Count;
            bw.Write(areasCount);
            if (areasCount != 0)
            {
                for (int i = 0; i < areasCount; i++)
                {
                    SimpleWaterInfo waterData = areaWaterInfo.simpleWaterList[i];

                    bw.Write(waterData.baseColR);
                    bw.Write(waterData.baseColG);
                    bw.Write(waterData.baseColB);
                    bw.Write(waterData.baseColA);

                    bw.Write(waterData.refColR);
                    bw.Write(waterData.refColG);
                    bw.Write(waterData.refColB);
                    bw.Write(waterData.refColA);

                    bw.Write(waterData.speColR);
                    bw.Write(waterData.speColG);
                    bw.Write(waterData.speColB);
                    bw.Write(waterData.speColA);

                    bw.Write(waterData.speLightDirX);
                    bw.Write(waterData.speLightDirY);
                    bw.Write(waterData.speLightDirZ);
                    bw.Write(waterData.speLightDirW);

                    bw.Write(waterData.transparency);
                    bw.Write(waterData.height);

                    // An empty list writes only its 0 count; for example, an area of three cells
                    // writes 4 + 3 × 12 = 40 bytes.
                    List<Vector3i> area = waterData.area;
                    int areaCount = area.Count;
                    bw.Write(areaCount);
                    if (areaCount != 0)
                    {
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
        /// Does nothing, so a save writes back whatever areaWaterInfo already holds.
        /// </summary>
        protected override void CollectAreaWaterInfo()
        {
        }

        /// <summary>
        /// Builds a new AreaWaterInfo on every call rather than caching one, so edits to the
        /// returned WaterInfo fields are not kept. The geometry lists are assigned straight from
        /// the stored records without cloning. A null or empty areaWaterInfo yields an empty list.
        /// baseCol maps to the above-water inscatter colour, refCol to the reflection tint and
        /// height to waterLevel.
        /// </summary>
        public override AreaWaterInfo GetAreaWaterInfo()
        {
            AreaWaterInfo areaWaterMan = new AreaWaterInfo();
            areaWaterMan.waterList = new List<WaterInfo>();
            if (areaWaterInfo != null && areaWaterInfo.simpleWaterList != null && areaWaterInfo.simpleWaterList.Count > 0)
            {
                for (int i = 0; i < areaWaterInfo.simpleWaterList.Count; i++)
                {
                    WaterInfo newData = new WaterInfo();
                    //baseCol
                    newData.aboveInscatterModifierColorR = areaWaterInfo.simpleWaterList[i].baseColR;
                    newData.aboveInscatterModifierColorG = areaWaterInfo.simpleWaterList[i].baseColG;
                    newData.aboveInscatterModifierColorB = areaWaterInfo.simpleWaterList[i].baseColB;
                    //refCol
                    newData.reflectionTintR = areaWaterInfo.simpleWaterList[i].refColR;
                    newData.reflectionTintG = areaWaterInfo.simpleWaterList[i].refColG;
                    newData.reflectionTintB = areaWaterInfo.simpleWaterList[i].refColB;
                    newData.center = areaWaterInfo.simpleWaterList[i].center;
                    newData.createPos = areaWaterInfo.simpleWaterList[i].createPos;
                    newData.connectArea = areaWaterInfo.simpleWaterList[i].connectArea;
                    newData.area = areaWaterInfo.simpleWaterList[i].area;
                    newData.aabb = areaWaterInfo.simpleWaterList[i].aabb;
                    newData.waterLevel = areaWaterInfo.simpleWaterList[i].height;
                    newData.size = areaWaterInfo.simpleWaterList[i].size;
                    // The fixed values match VoxelMapNormalDataNew.SetAreaWaterInfo and must stay
                    // identical to it.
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
                    areaWaterMan.waterList.Add(newData);
                }
            }
            return areaWaterMan;
        }

        /// <summary>
        /// Does nothing: the old data passed in is ignored and areaWaterInfo is left unchanged.
        /// </summary>
        public override void SetAreaWaterInfo(AreaWaterInfoOld oldData)
        {
        }
    }
}
