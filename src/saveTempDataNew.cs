/*
 * Plain data types and interfaces shared by terrain editing, decoration, water and texture code,
 * with three protobuf-net contracts for texture records. Most structs are mutable field bags with
 * no behaviour, and their list and array fields start null in a default value.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace VoxelTerrainCore
{
    /// <summary>
    /// As a struct with an array field, copies of a BlockData share the same blendColorList array.
    /// </summary>
    public struct BlockData
    {
        public float isoValue;
        public byte[] blendColorList;
        public int nTextureIndex;
    }

    /// <summary>
    /// One LOD level for each side: up, down, left and right.
    /// </summary>
    public struct BoundLodType
    {
        public LodType UpLodType;
        public LodType DownLodType;
        public LodType leftLodType;
        public LodType RightLodType;
    }

    public struct ConnectedAreaData
    {
        public List<Vector3i> _blocks;
    }

    /// <summary>
    /// Holds two percentages and a texture id; nothing here checks their range or order.
    /// </summary>
    public struct FillAreaInfo
    {
        public int nPercent;
        public int nEndPercent;
        public uint uTexId;
    }

    /// <summary>
    /// The Before and After overloads come in pairs over the same kinds of argument: one chunk
    /// position, a list of chunk positions, or matching height, control-map and texture-id lists.
    /// </summary>
    public interface IActionRecorder
    {
        void AddDragActionBefore(Vector3i v3iPosChunk);
        void AddDragActionAfter(Vector3i v3iPosChunk);
        void AddDragActionBefore(List<Vector3i> affectedChunkPosSet);
        void AddDragActionAfter(List<Vector3i> affectedChunkPosSet);
        void AddDragActionBefore(List<Vector3> effectHeightMap, List<List<Color>> effectControlMap, List<int> effectTextureId);
        void AddDragActionAfter(List<Vector3> effectHeightMap, List<List<Color>> effectControlMap, List<int> effectTextureId);
        void AddRandomDecorations(List<DecorationObject> randomDecorations);
        void DelRandomDecorations(DecorationObject delObj);
        void Record(DecorationObject[] objects, DecorateAction curAction);
        void AddDragActionEffectedDecObjs(List<DecorationObject> decorationObjects);
        void AddDeleteDecorationDragActionArea(List<DecorationObject> decorationObjects);
    }

    /// <summary>
    /// Internal to the assembly; GetInside takes the bounds by ref, so the struct is not copied on
    /// the call.
    /// </summary>
    internal interface IDecorationTree
    {
        void Add(DecorationObject deObject);
        DecorationObject[] GetInside(ref Bounds checkBound);
        bool Remove(DecorationObject obj);
    }

    public interface IDynamicObject
    {
        void Create(object param);
        object GetInnerObject();
        bool IsValidate();
        void Release();
    }

    public interface LoadTerrainEvent
    {
        void OnMeshCreated(bool success, GameObject gameObject);
        void OnProgress(float progress);
        void OnAttachmentLoaded(GameObject gameObject);
    }

    /// <summary>
    /// Scale and rotation limits are paired min and max fields; dir chooses between the two
    /// PlaceDirection values.
    /// </summary>
    public struct RandomDecorationPlaceInfo
    {
        public List<string> m_lGuid;
        public int density;
        public bool isRandomRotate;
        public bool isRandomScale;
        public float scaleMax;
        public float scaleMin;
        public float rotateMax;
        public float rotateMin;
        public PlaceDirection dir;
        public List<string> m_mainMaterialGuid;
    }

    public struct ResourceData
    {
        public string name;
        public string guid;
        public string config;
        public List<string> tags;
    }

    /// <summary>
    /// Same tiling, offset, rotation and colour as RepeatTextureData, but with Unity vector and
    /// Color types, and its colour includes an alpha that RepeatTextureData does not hold.
    /// </summary>
    public struct SimpleRepeatTextureData
    {
        public uint textureId;
        public uint baseTextureId;
        public Vector2 tilling;
        public Vector2 offset;
        public float rotation;
        public Color color;
    }

    public struct SimpleWaterColorParam
    {
        public Color baseColor;
        public Color reflectionColor;
        public Color specularColor;
        public Vector4 specularLightDirection;
        public float transparency;
    }

    public struct SimpleWaterPhisicsParam
    {
        public float reflectivity;
        public float height;
    }

    public struct TerraSetInfo
    {
        public Color AmbientColor;
        public Color DirectionalLightColor;
        public Vector3 LightDir;
        public Vector3 TerraSize;
        public uint uTerraTextureID;
        public Material TerraSkybox;
        public List<FillAreaInfo> m_lFillAreaList;
        public TerrainType terrainType;
    }

    public struct TextureInfoStruct
    {
        public uint uid;
        public string name;
    }

    public struct TextureLockInfo
    {
        public int id;
        public float maxHeight;
        public float minHeight;
    }

    /// <summary>
    /// A mutable generic struct in this namespace, separate from System.Tuple and from the
    /// non-generic Tuple in VoxelTerrainCore.AutoCreateTerrain.
    /// </summary>
    public struct Tuple<T1, T2, T3>
    {
        public T1 First;
        public T2 Second;
        public T3 Third;
    }

    /// <summary>
    /// The ProtoMember numbers are the wire tags and must not change once data is stored; this
    /// contract has no tag 1. In protobuf-net, IsRequired = true writes the field even when it
    /// holds its default value.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public struct BlendTextureData
    {
        [ProtoBuf.ProtoMember(2, IsRequired = true)]
        public string strName;
        [ProtoBuf.ProtoMember(3, IsRequired = false)]
        public string strJsonGuid;
        [ProtoBuf.ProtoMember(4, IsRequired = true)]
        public BlendTextureSubData dataSurface;
        [ProtoBuf.ProtoMember(5, IsRequired = true)]
        public BlendTextureSubData dataSideface;
        [ProtoBuf.ProtoMember(6, IsRequired = true)]
        public uint uID;
    }

    [ProtoBuf.ProtoContract]
    public struct BlendTextureSubData
    {
        [ProtoBuf.ProtoMember(1, IsRequired = false)]
        public string strJsonGuid;
        [ProtoBuf.ProtoMember(2, IsRequired = true)]
        public int nTextureIndex;
        [ProtoBuf.ProtoMember(3, IsRequired = true)]
        public uint uID;
    }

    /// <summary>
    /// colorR, colorG and colorB have no ProtoMember, so protobuf-net neither writes nor reads
    /// them, and on a freshly read value they are 0.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public struct RepeatTextureData
    {
        [ProtoBuf.ProtoMember(1, IsRequired = true)]
        public string strName;
        [ProtoBuf.ProtoMember(2, IsRequired = false)]
        public string strJsonGuid;
        [ProtoBuf.ProtoMember(3, IsRequired = true)]
        public uint uBaseID;
        [ProtoBuf.ProtoMember(4, IsRequired = true)]
        public int nTextureIndex;
        [ProtoBuf.ProtoMember(5, IsRequired = true)]
        public uint uID;
        [ProtoBuf.ProtoMember(6, IsRequired = true)]
        public float tillingX;
        [ProtoBuf.ProtoMember(7, IsRequired = true)]
        public float tillingY;
        [ProtoBuf.ProtoMember(8, IsRequired = true)]
        public float offsetX;
        [ProtoBuf.ProtoMember(9, IsRequired = true)]
        public float offsetY;
        [ProtoBuf.ProtoMember(10, IsRequired = true)]
        public float rotation;
        public float colorR;
        public float colorG;
        public float colorB;
    }
}
