/*
 * Plain data classes for a map in the older format, with no behaviour of their own. They hold the
 * map dimensions, a texture table keyed by ushort index, lists of block data keyed by Vector3i
 * position, decorations grouped under ushort keys, point and spot lights, and a water entry with
 * no fields. Light positions, rotations and colours are kept as separate floats rather than as
 * Unity vector and colour types.
 */
using System.Collections.Generic;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 旧格式地图文件（.VoxelTerra）的数据
    /// </summary>
    public class SerialiableMap
    {
        public SerialiableMapInfo MapInfo;
        public SerialiableMaterials Materials;
        public Dictionary<Vector3i, List<SerialiableBlockData>> dicBlockDatas;
        public SerialiableDecorations decorations;
        public SerialiableLights lights;
        public SerialiableSimpleWater simpleWater;
    }

    public class SerialiableMapInfo
    {
        public int BlockXNumPerChunk;
        public float BlockSizeX;
        public int MapSizeX;
        public int MapSizeY;
        public int MapSizeZ;
    }

    public class SerialiableMaterials
    {
        public Dictionary<ushort, SerialiableTextureInfo> dicIndexTextureInfo;
    }

    public class SerialiableTextureInfo
    {
        public string jsonGuid;
        public string textureID;
        public int textureIndex;
    }

    public class SerialiableBlockData
    {
        public byte[] BlendFactors;
        public float Isovalue;
        public ushort BlockIndex;
    }

    public class SerialiableDecorations
    {
        public Dictionary<ushort, List<SerialiableDecorationObject>> dicDecorations;
        /// <summary>
        /// Maps a string to a ushort, the same key type that dicDecorations groups its objects
        /// under.
        /// </summary>
        public Dictionary<string, ushort> dicTemplates;
    }

    public class SerialiableDecorationObject
    {
        /// <summary>
        /// DecorationPlaceInfo has a constructor that takes this DecPlaceInfo and marks the result
        /// active.
        /// </summary>
        public DecPlaceInfo PlaceInfo;
    }

    public class SerialiableLights
    {
        public List<SerialiablePointLight> lstPointLight;
        public List<SerialiableSpotLight> lstSpotLight;
    }

    public class SerialiableLightCommonData
    {
        public string name;
        public float posX;
        public float posY;
        public float posZ;
        public float rotateX;
        public float rotateY;
        public float rotateZ;
        public float colorR;
        public float colorG;
        public float colorB;
        public float colorA;
        public float range;
        public float intensity;
    }

    public class SerialiablePointLight
    {
        public SerialiableLightCommonData commonData;
    }

    public class SerialiableSpotLightData
    {
        public float SpotAngle;
    }

    public class SerialiableSpotLight
    {
        public SerialiableLightCommonData commonData;
        /// <summary>
        /// A spot light adds spotData to the common fields; a point light has only commonData.
        /// </summary>
        public SerialiableSpotLightData spotData;
    }

    public class SerialiableSimpleWater
    {
    }
}
