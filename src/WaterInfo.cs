/*
 * Defines the stored water settings for protobuf-net. SimpleWaterInfo, grouped by
 * AreaWaterInfoOld, holds colors, a light direction, transparency, height and Vector3i area data.
 * WaterInfo and OceanInfo share the same 52 tagged fields for sky and ocean color, wind, waves,
 * reflection, absorption, inscatter and refraction, then differ at tag 53: WaterInfo adds area
 * geometry and OceanInfo adds an OceanHeightData float array. AreaWaterInfo groups WaterInfo
 * entries but carries no ProtoContract.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace VoxelTerrainCore
{
    public class AreaWaterInfo
    {
        public List<WaterInfo> waterList;
    }

    /// <summary>
    /// Each color here is four floats, with alpha at tags 4, 8 and 12, and the light direction
    /// likewise has a fourth W component at tag 16.
    /// </summary>
    [ProtoContract]
    public class AreaWaterInfoOld
    {
        [ProtoMember(1)]
        public List<SimpleWaterInfo> simpleWaterList;
    }
    [ProtoContract]
    public class SimpleWaterInfo
    {
        [ProtoMember(1)]
        public float baseColR;
        [ProtoMember(2)]
        public float baseColG;
        [ProtoMember(3)]
        public float baseColB;
        [ProtoMember(4)]
        public float baseColA;

        [ProtoMember(5)]
        public float refColR;
        [ProtoMember(6)]
        public float refColG;
        [ProtoMember(7)]
        public float refColB;
        [ProtoMember(8)]
        public float refColA;

        [ProtoMember(9)]
        public float speColR;
        [ProtoMember(10)]
        public float speColG;
        [ProtoMember(11)]
        public float speColB;
        [ProtoMember(12)]
        public float speColA;

        [ProtoMember(13)]
        public float speLightDirX;
        [ProtoMember(14)]
        public float speLightDirY;
        [ProtoMember(15)]
        public float speLightDirZ;
        [ProtoMember(16)]
        public float speLightDirW;

        [ProtoMember(17)]
        public float transparency;

        [ProtoMember(18)]
        public float height;

        /// <summary>
        /// area, aabb and connectArea are Vector3i lists. protobuf-net writes nothing for an empty
        /// list, so these lists load as null when empty, and Vector3i must itself be serializable
        /// by protobuf-net for these tags to work.
        /// </summary>
        [ProtoMember(19)]
        public List<Vector3i> area;
        [ProtoMember(20)]
        public Vector3i createPos;
        [ProtoMember(21)]
        public List<Vector3i> aabb;
        [ProtoMember(22)]
        public Vector3i size;
        [ProtoMember(23)]
        public Vector3i center;
        [ProtoMember(24)]
        public List<Vector3i> connectArea;

    }


    /// <summary>
    /// Tags 1 to 52 match OceanInfo one for one in name and type, so the same bytes read into
    /// either class give the same values for those tags. Tag 53 is a Vector3i list here but an
    /// OceanHeightData there, so data written as one type must not be read as the other.
    /// </summary>
    [ProtoContract]
    public class WaterInfo
    {
        //新版水的属性：
        [ProtoMember(1)]
        public float defaultSkyColR;
        [ProtoMember(2)]
        public float defaultSkyColG;
        [ProtoMember(3)]
        public float defaultSkyColB;
        [ProtoMember(4)]
        public float defaultOceanColR;
        [ProtoMember(5)]
        public float defaultOceanColG;
        [ProtoMember(6)]
        public float defaultOceanColB;
        [ProtoMember(7)]
        public float windDir;
        [ProtoMember(8)]
        public float specularRoughness;
        [ProtoMember(9)]
        public float specularIntensity;
        [ProtoMember(10)]
        public float foamIntensity;
        [ProtoMember(11)]
        public float foamAmount;
        [ProtoMember(12)]
        public float windSpeed;
        [ProtoMember(13)]
        public float waveAge;
        [ProtoMember(14)]
        public float gridScale;
        /// <summary>
        /// blurIterations is the only plain int among these settings; protobuf-net writes it as a
        /// varint, while the floats take a fixed four bytes each.
        /// </summary>
        [ProtoMember(15)]
        public int blurIterations;
        [ProtoMember(16)]
        public float reflectionTintR;
        [ProtoMember(17)]
        public float reflectionTintG;
        [ProtoMember(18)]
        public float reflectionTintB;
        [ProtoMember(19)]
        public float reflectionIntensity;
        [ProtoMember(20)]
        public float reflectionDistortion;
        /// <summary>
        /// Absorption and the above and below modifier tints are R, G, B floats without alpha,
        /// unlike SimpleWaterInfo's four-channel colors, so each color here takes three fields and
        /// three tags.
        /// </summary>
        [ProtoMember(21)]
        public float absorptionR;
        [ProtoMember(22)]
        public float absorptionG;
        [ProtoMember(23)]
        public float absorptionB;
        [ProtoMember(24)]
        public float aboveAbsorptionModifierScale;
        [ProtoMember(25)]
        public float aboveAbsorptionModifierIntensity;
        [ProtoMember(26)]
        public float aboveAbsorptionModifierTintR;
        [ProtoMember(27)]
        public float aboveAbsorptionModifierTintG;
        [ProtoMember(28)]
        public float aboveAbsorptionModifierTintB;
        [ProtoMember(29)]
        public float belowAbsorptionModifierScale;
        [ProtoMember(30)]
        public float belowAbsorptionModifierIntensity;
        [ProtoMember(31)]
        public float belowAbsorptionModifierTintR;
        [ProtoMember(32)]
        public float belowAbsorptionModifierTintG;
        [ProtoMember(33)]
        public float belowAbsorptionModifierTintB;
        [ProtoMember(34)]
        public float aboveInscatterModifierScale;
        [ProtoMember(35)]
        public float aboveInscatterModifierIntensity;
        /// <summary>
        /// The inscatter mode enum is written as its integer value, so reordering or renumbering
        /// INSCATTER_MODE members changes how stored data is read.
        /// </summary>
        [ProtoMember(36)]
        public VoxelTerrainCore.Ceto.INSCATTER_MODE aboveInscatterModifierMode;
        [ProtoMember(37)]
        public float aboveInscatterModifierColorR;
        [ProtoMember(38)]
        public float aboveInscatterModifierColorG;
        [ProtoMember(39)]
        public float aboveInscatterModifierColorB;
        [ProtoMember(40)]
        public float belowInscatterModifierScale;
        [ProtoMember(41)]
        public float belowInscatterModifierIntensity;
        [ProtoMember(42)]
        public VoxelTerrainCore.Ceto.INSCATTER_MODE belowInscatterModifierMode;
        [ProtoMember(43)]
        public float belowInscatterModifierColorR;
        [ProtoMember(44)]
        public float belowInscatterModifierColorG;
        [ProtoMember(45)]
        public float belowInscatterModifierColorB;
        [ProtoMember(46)]
        public float refractionIntensity;
        [ProtoMember(47)]
        public float refractionDistortion;
        /// <summary>
        /// A boolean left false is not written by default and loads as false, so an absent tag
        /// cannot be told apart from an explicit false.
        /// </summary>
        [ProtoMember(48)]
        public bool isShowOcean;
        [ProtoMember(49)]
        public float edgeFoamAlpha;
        [ProtoMember(50)]
        public bool reflectEnable;
        [ProtoMember(51)]
        public bool underWaterEnable;
        [ProtoMember(52)]
        public float waterLevel;


        //区域范围
        [ProtoMember(53)]
        public List<Vector3i> area;
        /// <summary>
        /// createPos, size and center are single Vector3i values and aabb is a list, all stored
        /// independently of area. Nothing in this class derives one from another, so whatever fills
        /// them must keep them consistent.
        /// </summary>
        [ProtoMember(54)]
        public Vector3i createPos;
        [ProtoMember(55)]
        public List<Vector3i> aabb;
        [ProtoMember(56)]
        public Vector3i size;
        [ProtoMember(57)]
        public Vector3i center;
        [ProtoMember(58)]
        public List<Vector3i> connectArea;
    }


    /// <summary>
    /// Uses the same tags 1 to 52 as WaterInfo, so a shared setting added to one class should be
    /// added to both. A new tag must also avoid 53, which the two classes use for different types.
    /// </summary>
    [ProtoContract]
    public class OceanInfo
    {
        //新版水的属性：
        [ProtoMember(1)]
        public float defaultSkyColR;
        [ProtoMember(2)]
        public float defaultSkyColG;
        [ProtoMember(3)]
        public float defaultSkyColB;
        [ProtoMember(4)]
        public float defaultOceanColR;
        [ProtoMember(5)]
        public float defaultOceanColG;
        [ProtoMember(6)]
        public float defaultOceanColB;
        [ProtoMember(7)]
        public float windDir;
        [ProtoMember(8)]
        public float specularRoughness;
        [ProtoMember(9)]
        public float specularIntensity;
        [ProtoMember(10)]
        public float foamIntensity;
        [ProtoMember(11)]
        public float foamAmount;
        [ProtoMember(12)]
        public float windSpeed;
        [ProtoMember(13)]
        public float waveAge;
        [ProtoMember(14)]
        public float gridScale;
        [ProtoMember(15)]
        public int blurIterations;
        [ProtoMember(16)]
        public float reflectionTintR;
        [ProtoMember(17)]
        public float reflectionTintG;
        [ProtoMember(18)]
        public float reflectionTintB;
        [ProtoMember(19)]
        public float reflectionIntensity;
        [ProtoMember(20)]
        public float reflectionDistortion;
        [ProtoMember(21)]
        public float absorptionR;
        [ProtoMember(22)]
        public float absorptionG;
        [ProtoMember(23)]
        public float absorptionB;
        [ProtoMember(24)]
        public float aboveAbsorptionModifierScale;
        [ProtoMember(25)]
        public float aboveAbsorptionModifierIntensity;
        [ProtoMember(26)]
        public float aboveAbsorptionModifierTintR;
        [ProtoMember(27)]
        public float aboveAbsorptionModifierTintG;
        [ProtoMember(28)]
        public float aboveAbsorptionModifierTintB;
        [ProtoMember(29)]
        public float belowAbsorptionModifierScale;
        [ProtoMember(30)]
        public float belowAbsorptionModifierIntensity;
        [ProtoMember(31)]
        public float belowAbsorptionModifierTintR;
        [ProtoMember(32)]
        public float belowAbsorptionModifierTintG;
        [ProtoMember(33)]
        public float belowAbsorptionModifierTintB;
        [ProtoMember(34)]
        public float aboveInscatterModifierScale;
        [ProtoMember(35)]
        public float aboveInscatterModifierIntensity;
        [ProtoMember(36)]
        public VoxelTerrainCore.Ceto.INSCATTER_MODE aboveInscatterModifierMode;
        [ProtoMember(37)]
        public float aboveInscatterModifierColorR;
        [ProtoMember(38)]
        public float aboveInscatterModifierColorG;
        [ProtoMember(39)]
        public float aboveInscatterModifierColorB;
        [ProtoMember(40)]
        public float belowInscatterModifierScale;
        [ProtoMember(41)]
        public float belowInscatterModifierIntensity;
        [ProtoMember(42)]
        public VoxelTerrainCore.Ceto.INSCATTER_MODE belowInscatterModifierMode;
        [ProtoMember(43)]
        public float belowInscatterModifierColorR;
        [ProtoMember(44)]
        public float belowInscatterModifierColorG;
        [ProtoMember(45)]
        public float belowInscatterModifierColorB;
        [ProtoMember(46)]
        public float refractionIntensity;
        [ProtoMember(47)]
        public float refractionDistortion;
        [ProtoMember(48)]
        public bool isShowOcean;
        [ProtoMember(49)]
        public float edgeFoamAlpha;
        [ProtoMember(50)]
        public bool reflectEnable;
        [ProtoMember(51)]
        public bool underWaterEnable;
        [ProtoMember(52)]
        public float waterLevel;

        //海啸影响数据
        [ProtoMember(53)]
        public OceanHeightData oceanHeightData;

    }


    /// <summary>
    /// heightData is a plain float array with no size field beside it. protobuf-net writes each
    /// element, and an empty array comes back null, so readers must check for null before indexing.
    /// </summary>
    [ProtoContract]
    public class OceanHeightData
    {
        [ProtoMember(1)]
        public float[] heightData;
    }
}
