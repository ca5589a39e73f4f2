/*
 * The sections of a map's config file that ConfigFileData reads and writes: the textures the map
 * uses, the ocean and area water switches, and the entry point. The material and ocean sections are
 * also protobuf contracts, as ConfigFileData's binary form carries them.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace VoxelTerrainCore
{
    [ProtoContract]
    public class MaterialConfigInfo
    {
        [ProtoMember(1)]
        public List<MaterialConfigData> listMaterialConfigData;
    }

    /// <summary>
    /// One texture of the map: its id, the id of the texture it repeats (the same id when it is a
    /// base texture), its name and json guid on the resource server, and its tiling, offset,
    /// rotation and colour.
    /// </summary>
    [ProtoContract]
    public class MaterialConfigData
    {
        [ProtoMember(1)]
        public uint uTextureID;
        [ProtoMember(2)]
        public uint uBaseTextureID;
        [ProtoMember(3)]
        public string strName;
        [ProtoMember(4)]
        public string strJsonGuid;
        [ProtoMember(5)]
        public float tillingX;
        [ProtoMember(6)]
        public float tillingY;
        [ProtoMember(7)]
        public float offsetX;
        [ProtoMember(8)]
        public float offsetY;
        [ProtoMember(9)]
        public float rotation;
        [ProtoMember(10)]
        public float colorR;
        [ProtoMember(11)]
        public float colorG;
        [ProtoMember(12)]
        public float colorB;
    }

    public class AreaWaterConfigInfo
    {
        public List<AreaWaterConfig> listAreaWaterConfigData;
    }

    public class EntryPointConfigData
    {
        public float posX;
        public float posY;
        public float posZ;
        public float rotationX;
        public float rotationY;
        public float rotationZ;
        public float rotationW;
        public float scaleX;
        public float scaleY;
        public float scaleZ;
    }

    /// <summary>
    /// Where a player enters the map.
    /// </summary>
    public class EntryPointInfo
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }
}
