/*
 * Defines the protobuf contracts for road, brush and legacy map data, and VoxelMapFileData, which
 * saves and loads a voxel map in separate sections. The normal section is a protobuf message
 * behind an int that CollectFileData later patches with an end offset. The edit-mode section holds
 * chunk data. The play-mode section holds init, high-detail and low-detail meshes in a
 * hand-written binary layout. Each writer first copies state out of the TerrainMap and Data
 * singletons into playModeData and then serializes it. Each reader resets its ByteArrayReader,
 * checks the header strings and rebuilds playModeData by reading fields in exactly the order the
 * writers emit them.
 */
using VoxelTerrainCore.Utils;


using ICSharpCode.SharpZipLib.GZip;
using System.Collections.Generic;
using System.IO;
using UnityEngine;



using ProtoBuf;
using Ping = UnityEngine.Ping;
using System.Linq;
namespace VoxelTerrainCore
{
    /// <summary>
    /// Protobuf contract for roads: the ProtoMember tag numbers fix the wire layout, so renumbering
    /// or reusing a tag breaks files that are already saved.
    /// </summary>
    [ProtoContract]
    public class RoadInfo
    {
        [ProtoMember(1)] public List<int> index; //同一index的作为一组
        [ProtoMember(2)] public List<RoadPointInfo> roadPoint;

        // 部分用于图层混合的点需要圆滑处理，弧线列表也需要持久化 Begin
        [ProtoMember(3)] public List<int> arcLinePointsIndex;
        /// <summary>
        /// Arc lists are stored beside arcLinePointsIndex; each ArcLinePointsListInfo is one list
        /// of points.
        /// </summary>
        [ProtoMember(4)] public List<ArcLinePointsListInfo> arcLinePointsListInfo;

        /// <summary>
        /// Replaces all four lists with new empty ones and discards any contents they held.
        /// </summary>
        public void Init()
        {
            index = new List<int>();
            roadPoint = new List<RoadPointInfo>();
            arcLinePointsIndex = new List<int>();
            arcLinePointsListInfo = new List<ArcLinePointsListInfo>();
        }
        // 部分用于图层混合的点需要圆滑处理，弧线列表也需要持久化 End
    }

    /// <summary>
    /// One road point: a position, a material index and nested linked points, which are written as
    /// nested messages of the same contract.
    /// </summary>
    [ProtoContract]
    public class RoadPointInfo
    {
        [ProtoMember(1)] public float pointX;
        [ProtoMember(2)] public float pointY;
        [ProtoMember(3)] public float pointZ;
        [ProtoMember(4)] public int matIdex;
        [ProtoMember(5)] public List<RoadPointInfo> linkPoints;
    }

    // 部分用于图层混合的点需要圆滑处理，弧线列表也需要持久化 Begin
    [ProtoContract]
    public class ArcLinePointsListInfo
    {
        /// <summary>
        /// Points are kept as three separate floats in ArcLinePointsInfo rather than as a Vector3.
        /// </summary>
        [ProtoMember(1)] public List<ArcLinePointsInfo> vectorList;
    }

    [ProtoContract]
    public class ArcLinePointsInfo
    {
        [ProtoMember(1)] public float vectorX;
        [ProtoMember(2)] public float vectorY;
        [ProtoMember(3)] public float vectorZ;
    }
    // 部分用于图层混合的点需要圆滑处理，弧线列表也需要持久化 End

    [ProtoContract]
    public class BrushArgInfo
    {
        /// <summary>
        /// Settings are grouped per brush (build, dig, smooth, two kinds of flatten, roughen,
        /// erosion, rigidity); the tags 1 to 25 must stay fixed for saved files to load.
        /// </summary>
        [ProtoMember(1)] public int buildBrushShape;
        [ProtoMember(2)] public int buildBrushSize;
        [ProtoMember(3)] public int buildBrushStrength;
        [ProtoMember(4)] public int digBrushShape;
        [ProtoMember(5)] public int digBrushSize;
        [ProtoMember(6)] public int digBrushStrength;
        [ProtoMember(7)] public bool isLockSurface;
        [ProtoMember(8)] public bool digBrushNoPenetra;
        [ProtoMember(9)] public int smoothBrushSize;
        [ProtoMember(10)] public int smoothBrushStrength;
        [ProtoMember(11)] public int horFlattenBrushShape;
        [ProtoMember(12)] public int horFlattenBrushSize;
        [ProtoMember(13)] public int horFlattenBrushStrength;
        [ProtoMember(14)] public int horFlattenBrushHeight;
        [ProtoMember(15)] public int surFlattenBrushShape;
        [ProtoMember(16)] public int surFlattenBrushSize;
        [ProtoMember(17)] public int surFlattenBrushStrength;
        [ProtoMember(18)] public int surFlattenBrushHeight;
        [ProtoMember(19)] public int roughenBrushSize;
        [ProtoMember(20)] public int roughenBrushStrength;
        [ProtoMember(21)] public int eronsionBrushSize;
        [ProtoMember(22)] public int eronsionBrushStrength;
        [ProtoMember(23)] public bool eronsionBrushLock; //选择后别的笔刷就不能被更改了
        [ProtoMember(24)] public int rigidityBrushSize;
        [ProtoMember(25)] public int rigidityBrushStrength;
    }

    /// <summary>
    /// Plain flag holder with no ProtoContract, so protobuf-net does not serialize it through these
    /// attributes.
    /// </summary>
    public class OceanConfig
    {
        public bool isLoadFoam;
        public bool isUnderOcean;
        public bool isBelowInscatter;
        public bool isRefraction;
        public bool isCausticsRay;
        public bool isWave;
        public bool isReflection;
    }

    public class AreaWaterConfig
    {
        public bool isWave;
        public bool isReflection;
        public bool isUnderWater;
        public bool isBelowInscatter;
        public bool isRefraction;
    }

    /// <summary>
    /// None of these fields carries a ProtoMember, so protobuf-net writes nothing for them; the
    /// play-mode meshes are saved only through the Fill*ByteArray methods and loaded through the
    /// ParseAndGet* methods below.
    /// </summary>
    [ProtoContract]
    public class VoxelMapPlayModeData
    {
        internal InitMeshDataInfo initMeshDataInfo;
        internal List<CMeshData> highMeshDataInfo;
        internal List<CMeshData> lowMeshDataInfo;
    }

    internal class InitMeshDataInfo
    {
        /// <summary>
        /// Created at construction so CollectInitMeshInfo and ParseAndGetInitMeshData can add to it
        /// right away.
        /// </summary>
        internal List<InitMeshDataInfoDetail> lstMeshData = new List<InitMeshDataInfoDetail>();
    }

    //暂时不用类，用字节数组代替
    [ProtoContract]
    public class MeshDataInfo
    {
        [ProtoMember(1)] public List<MeshDataInfoDetail> lstMeshDataInfo = new List<MeshDataInfoDetail>();
    }

    [ProtoContract]
    public class ChunksInfo
    {
        /// <summary>
        /// Both lists go together into SetChunksInfo when a legacy file is converted in
        /// CopyFromOldMapFileData.
        /// </summary>
        [ProtoMember(1)] public List<Vector3i> chunkPosList;
        [ProtoMember(2)] public List<ChunkInfo> chunkInfoList;
    }

    /// <summary>
    /// Legacy single-message layout that holds normal data and chunk data in one protobuf object;
    /// CopyFromOldMapFileData splits it into the current normal and edit-mode parts.
    /// </summary>
    [ProtoContract]
    public class VoxelMapFileDataOld
    {
        [ProtoMember(1)] public VoxelMapInfo voxMapInfo;
        [ProtoMember(2)] public MaterialInfo materialInfo;
        [ProtoMember(3)] public ChunksInfo chunksInfo;
        [ProtoMember(4)] public DecorationInfo decoInfo;
        [ProtoMember(5)] public LightInfo lightInfo;
        [ProtoMember(6)] public SimpleWaterInfo simpleWaterInfo;
        [ProtoMember(7)] public OceanInfo oceanInfo;
        [ProtoMember(8)] public CausticsInfo causticsInfo;
        [ProtoMember(9)] public AfterFilterInfo afterfilterInfo;
        [ProtoMember(10)] public VRViewInfo vrViewInfo;
        [ProtoMember(11)] public AreaWaterInfoOld areaWaterInfo;
        [ProtoMember(12)] public RoadInfo roadInfo;

        /// <summary>
        /// Always starts from the beginning of the buffer, because Reset is called first, so any
        /// position the caller left is ignored.
        /// </summary>
        public static VoxelMapFileDataOld ParseVoxelFileData(ByteArrayReader byteArrayBuilder)
        {
            byteArrayBuilder.Reset();
            byteArrayBuilder.GetString(); //SAVA_VOXEL
            byteArrayBuilder.GetString(); //m_FileVersion
            byteArrayBuilder.GetString(); //m_PlayVersion
            // The int is read only to move past it; its value is never used.
            var logicFileVersionLen = byteArrayBuilder.GetInt(); //m_LogicVersion
            var mStream = byteArrayBuilder.GetMemoryStream();
            // Serializer.Deserialize reads to the end of the stream, so the protobuf message must
            // be the last thing in the buffer.
            var voxelMapFileData = Serializer.Deserialize<VoxelMapFileDataOld>(mStream);
            return voxelMapFileData;
        }
    }
    public class VoxelMapFileData
    {
        /// <summary>
        /// The three version strings are fixed at "1.0"; the two private ones are exposed only
        /// through GetEditModeVersion and GetPlayModeVersion.
        /// </summary>
        public static readonly string highMapVersion = "1.0";
        private readonly string m_strEditModeVersion = "1.0";
        private readonly string m_strPlayModeVersion = "1.0";

        /// <summary>
        /// Set by CollectFileData, ParseVoxelFileNormalData or CopyFromOldMapFileData; it stays
        /// null until one of them runs.
        /// </summary>
        public VoxelMapNormalData normalData;
        public VoxelMapEditModeData editModeData;
        /// <summary>
        /// Created with the object so the Collect* and ParseAndGet* methods can replace its lists
        /// without a null check.
        /// </summary>
        public VoxelMapPlayModeData playModeData = new VoxelMapPlayModeData();

        /// <summary>
        /// Set to true only by CopyFromOldMapFileData.
        /// </summary>
        public bool copyFromOld = false;
        public bool isLastPlaymode = false;

        /// <summary>
        /// 获得依赖文件
        /// </summary>
        /// <returns></returns>
        public List<string> GetDependGuids()
        {
            // Returns null rather than an empty list when no normal data has been collected or
            // parsed yet.
            if (normalData != null)
            {
                return normalData.GetDependGuids();
            }
            return null;
        }

        public string GetEditModeVersion()
        {
            return m_strEditModeVersion;
        }

        public string GetPlayModeVersion()
        {
            return m_strPlayModeVersion;
        }


        /// <summary>
        /// Writes an int placeholder and then the normal data, and finally patches the placeholder
        /// with the stream's end position so that a reader can tell where the section ends.
        /// </summary>
        public void CollectFileData(ByteArrayWriter byteArrayWriter)
        {
            normalData = new VoxelMapNormalDataNew();
            normalData.CollectNormalData();
            // Writes start at the stream's current position, which GetMemoryStreamWithoutReset
            // keeps. The writer is left undisposed, because disposing a BinaryWriter closes its
            // stream by default.
            BinaryWriter byteArray = new BinaryWriter(byteArrayWriter.GetMemoryStreamWithoutReset());
            // Remembers where the placeholder starts so it can be overwritten later.
            long logicVersionOffSet = byteArray.Seek(0, SeekOrigin.Current);
            int tmpOffset = 0;
            // Holds a 4-byte slot; the real value is not known until SerializeNormalData has
            // finished.
            byteArray.Write(tmpOffset);
            normalData.SerializeNormalData(ref byteArray);


            // Example: if the stream already held 20 bytes, the placeholder takes bytes 20 to 23,
            // and 100 bytes of normal data make the end 124. The value 124 is then written at
            // offset 20. It is an absolute position that is cast to int.
            tmpOffset = (int)byteArray.Seek(0, SeekOrigin.End);
            // Overwriting in place keeps the stream length unchanged, because the new int is the
            // same 4 bytes wide as the placeholder.
            byteArray.Seek((int)logicVersionOffSet, SeekOrigin.Begin);
            byteArray.Write(tmpOffset);
            // Moves back to the end so that later sections are appended after the normal data and
            // do not overwrite it.
            byteArray.Seek(0, SeekOrigin.End);

        }

        internal void CollectEditModeData(ByteArrayWriter byteArrayWriter, bool needClone = false)
        {
            // Always writes through the default-iso-value subclass. AnalyzeVoxelFileEditModeData
            // reads back into the base VoxelMapEditModeData.
            editModeData = new VoxelMapEditModeDataWithDefaultIsoValue();
            editModeData.CollectChunkInfo(needClone);
            BinaryWriter byteArray = new BinaryWriter(byteArrayWriter.GetMemoryStreamWithoutReset());
            // Appends at the stream's current position, like CollectFileData, so sections written
            // in sequence follow one another.
            editModeData.WriteEditModeData(byteArray);
        }

        public void CollectInitMeshData(ByteArrayWriter byteArrayWriter)
        {
            // The collect step must run first, because FillInitMeshDataByteArray reads
            // playModeData.initMeshDataInfo, which this call rebuilds.
            CollectInitMeshInfo();
            FillInitMeshDataByteArray(byteArrayWriter, playModeData.initMeshDataInfo);
        }

        private void FillInitMeshDataByteArray(ByteArrayWriter byteArray, InitMeshDataInfo initMeshDataInfo)
        {
            if (initMeshDataInfo == null)
            {
                return;
            }
            // Layout: the tag "initMeshDataInfos", a count, and then per entry a bool LOD flag, an
            // int map position and one mesh record. ParseAndGetInitMeshData reads the same order.
            int count = initMeshDataInfo.lstMeshData.Count;
            byteArray.Append("initMeshDataInfos", true);
            byteArray.Append(count);
            for (int i = 0; i < count; i++)
            {

                InitMeshDataInfoDetail detail = initMeshDataInfo.lstMeshData[i];
                // The LOD flag and position come before the mesh record because the reader fills
                // the detail fields in this order before it reads the mesh.
                byteArray.Append(detail.isLodData);
                byteArray.Append(detail.initMeshPositon);
                CMeshData meshData = detail.meshData;
                // The mesh record is position x, y, z; needMatNumber; a triangle count and its
                // ints; a texture-index count and its ints; a vertex count and its xyz floats.
                // Normals and blend factors follow with no count of their own.
                byteArray.Append(meshData.vect3iPosition.x);
                byteArray.Append(meshData.vect3iPosition.y);
                byteArray.Append(meshData.vect3iPosition.z);
                byteArray.Append(meshData.needMatNumber);
                int meshTrianglesCount = meshData.meshTrianges.Count;
                byteArray.Append(meshTrianglesCount);
                foreach (int t in meshData.meshTrianges)
                {
                    byteArray.Append(t);
                }
                int textureIndexCount = meshData.lstTextureIndex.Count;//= CTerrainData.matNumber
                byteArray.Append(textureIndexCount);
                foreach (int t in meshData.lstTextureIndex)
                {
                    byteArray.Append(t);
                }
                int meshVertexCount = meshData.meshVertices.Count;
                byteArray.Append(meshVertexCount);
                foreach (Vector3 v3 in meshData.meshVertices)
                {
                    byteArray.Append(v3.x);
                    byteArray.Append(v3.y);
                    byteArray.Append(v3.z);
                }

                // No count is written for normals, because the reader reuses the vertex count.
                // meshNormals must therefore have exactly one entry per vertex, or every later
                // field is read misaligned.
                foreach (Vector3 v3 in meshData.meshNormals)
                {
                    byteArray.Append(v3.x);
                    byteArray.Append(v3.y);
                    byteArray.Append(v3.z);
                }

                // Blend factors are written flat. The reader expects one array per vertex, each of
                // lstTextureIndex.Count floats. With 3 vertices and 2 texture indices that is 6
                // floats after the 9 vertex floats and the 9 normal floats.
                foreach (float[] facVector in meshData.lstBlendFactors)
                {
                    foreach (float fData in facVector)
                    {
                        byteArray.Append(fData);
                    }
                }
            }
        }

        public void CollectHighMeshData(ByteArrayWriter byteArrayWriter)
        {
            CollectHighMeshInfo();
            FillMeshDataByteArray(byteArrayWriter, playModeData.highMeshDataInfo);
        }

        /// <summary>
        /// Writes the same mesh record layout as the init writer but without the LOD flag and
        /// position, under the tag "meshDataInfos", which ParseAndGetHighMeshData checks for. It
        /// does not write the "PlayVersion" header that the reader checks first.
        /// </summary>
        internal void FillMeshDataByteArray(ByteArrayWriter byteArray, List<CMeshData> lstMeshData)
        {

            int count = lstMeshData.Count;
            byteArray.Append("meshDataInfos", true);
            byteArray.Append(count);
            for (int i = 0; i < count; i++)
            {
                CMeshData meshData = lstMeshData[i];
                byteArray.Append(meshData.vect3iPosition.x);
                byteArray.Append(meshData.vect3iPosition.y);
                byteArray.Append(meshData.vect3iPosition.z);
                byteArray.Append(meshData.needMatNumber);
                int meshTrianglesCount = meshData.meshTrianges.Count;
                byteArray.Append(meshTrianglesCount);
                foreach (int t in meshData.meshTrianges)
                {
                    byteArray.Append(t);
                }
                int textureIndexCount = meshData.lstTextureIndex.Count;//= CTerrainData.matNumber
                byteArray.Append(textureIndexCount);
                foreach (int t in meshData.lstTextureIndex)
                {
                    byteArray.Append(t);
                }
                int meshVertexCount = meshData.meshVertices.Count;
                byteArray.Append(meshVertexCount);
                foreach (Vector3 v3 in meshData.meshVertices)
                {
                    byteArray.Append(v3.x);
                    byteArray.Append(v3.y);
                    byteArray.Append(v3.z);
                }

                foreach (Vector3 v3 in meshData.meshNormals)
                {
                    byteArray.Append(v3.x);
                    byteArray.Append(v3.y);
                    byteArray.Append(v3.z);
                }

                foreach (float[] facVector in meshData.lstBlendFactors)
                {
                    foreach (float fData in facVector)
                    {
                        byteArray.Append(fData);
                    }
                }
            }
        }

        public void CollectLowMeshData(ByteArrayWriter byteArrayWriter)
        {
            CollectLowMeshInfo();
            FillLodMeshDataByteArray(byteArrayWriter, playModeData.lowMeshDataInfo);
        }

        /// <summary>
        /// Identical layout and tag to FillMeshDataByteArray, so a change to one must be matched in
        /// the other and in both readers.
        /// </summary>
        private void FillLodMeshDataByteArray(ByteArrayWriter byteArray, List<CMeshData> lstMeshData)
        {
            int count = lstMeshData.Count;
            byteArray.Append("meshDataInfos", true);
            byteArray.Append(count);
            for (int i = 0; i < count; i++)
            {
                CMeshData meshData = lstMeshData[i];
                byteArray.Append(meshData.vect3iPosition.x);
                byteArray.Append(meshData.vect3iPosition.y);
                byteArray.Append(meshData.vect3iPosition.z);
                byteArray.Append(meshData.needMatNumber);
                int meshTrianglesCount = meshData.meshTrianges.Count;
                byteArray.Append(meshTrianglesCount);
                foreach (int t in meshData.meshTrianges)
                {
                    byteArray.Append(t);
                }
                int textureIndexCount = meshData.lstTextureIndex.Count;//= CTerrainData.matNumber
                byteArray.Append(textureIndexCount);
                foreach (int t in meshData.lstTextureIndex)
                {
                    byteArray.Append(t);
                }
                int meshVertexCount = meshData.meshVertices.Count;
                byteArray.Append(meshVertexCount);
                foreach (Vector3 v3 in meshData.meshVertices)
                {
                    byteArray.Append(v3.x);
                    byteArray.Append(v3.y);
                    byteArray.Append(v3.z);
                }

                foreach (Vector3 v3 in meshData.meshNormals)
                {
                    byteArray.Append(v3.x);
                    byteArray.Append(v3.y);
                    byteArray.Append(v3.z);
                }

                foreach (float[] facVector in meshData.lstBlendFactors)
                {
                    foreach (float fData in facVector)
                    {
                        byteArray.Append(fData);
                    }
                }
            }
        }

        /// <summary>
        /// Collects every high-detail chunk mesh. A mesh that is empty in vertices, triangles or
        /// normals is dropped unless its chunk lies on the boundary of DefaultChunkBounds on any
        /// axis.
        /// </summary>
        private void CollectHighMeshInfo()
        {
            playModeData.highMeshDataInfo = new List<CMeshData>();
            VoxelMap voxelMap = TerrainMap.GetInstance<VoxelTerrain>().voxelMap;
            int minX = voxelMap.DefaultChunkBounds.min.x;
            int minY = voxelMap.DefaultChunkBounds.min.y;
            int minZ = voxelMap.DefaultChunkBounds.min.z;
            int maxX = voxelMap.DefaultChunkBounds.max.x;
            int maxY = voxelMap.DefaultChunkBounds.max.y;
            int maxZ = voxelMap.DefaultChunkBounds.max.z;
            // The dictionary is grouped by a Vector2i key and then by an int key. Both levels are
            // flattened into one list, and the keys themselves are not saved.
            Dictionary<Vector2i, Dictionary<int, CMeshData>> lstAllHighResMeshData = Data.GetInstance().chunkHighResMeshDataMeanager.GetAllDicMeshData();
            foreach (KeyValuePair<Vector2i, Dictionary<int, CMeshData>> kv in lstAllHighResMeshData)
            {
                foreach (KeyValuePair<int, CMeshData> kv2 in kv.Value)
                {
                    CMeshData curMeshData = kv2.Value;
                    // Example with bounds min (0,0,0) and max (7,3,7): an empty mesh at (3,1,3) is
                    // skipped, but an empty mesh at (0,1,3) is kept because x equals minX. An
                    // equality match on any one axis is enough.
                    if ((curMeshData.meshVertices.Count == 0 || curMeshData.meshTrianges.Count == 0 || curMeshData.meshNormals.Count == 0) &&
                        !(curMeshData.vect3iPosition.x == minX || curMeshData.vect3iPosition.x == maxX ||
                          curMeshData.vect3iPosition.y == minY || curMeshData.vect3iPosition.y == maxY ||
                          curMeshData.vect3iPosition.z == minZ || curMeshData.vect3iPosition.z == maxZ))
                    {
                        continue;
                    }
                    playModeData.highMeshDataInfo.Add(curMeshData);
                }
            }
        }

        private void CollectInitMeshInfo()
        {
            playModeData.initMeshDataInfo = new InitMeshDataInfo();
            // Init meshes are keyed by a MAPPOSITION enum rather than by chunk coordinates. The
            // enum is cast to int for storage.
            Dictionary<CChunkMashDataManager.MAPPOSITION, CMeshData> lstAllInitMeshData = Data.GetInstance().chunkHighResMeshDataMeanager.GetAllDicInitMeshData();
            foreach (KeyValuePair<CChunkMashDataManager.MAPPOSITION, CMeshData> kv in lstAllInitMeshData)
            {
                CMeshData currMeshData = kv.Value;
                if (currMeshData.meshVertices.Count != 0 && currMeshData.meshTrianges.Count != 0 && currMeshData.meshNormals.Count != 0)
                {
                    InitMeshDataInfoDetail initDetail = new InitMeshDataInfoDetail();
                    initDetail.isLodData = false;
                    // The enum's int value is what gets saved, so renumbering MAPPOSITION changes
                    // what saved files mean.
                    initDetail.initMeshPositon = (int)kv.Key;
                    initDetail.meshData = currMeshData;
                    playModeData.initMeshDataInfo.lstMeshData.Add(initDetail);

                    // The LOD entry, when present, is added directly after its full mesh with the
                    // same position and isLodData set. Its own vertex, triangle and normal counts
                    // are not checked.
                    CMeshData lodMeshData = currMeshData.lowMeshData;
                    if (lodMeshData != null)
                    {
                        InitMeshDataInfoDetail initLodDetail = new InitMeshDataInfoDetail();
                        initLodDetail.isLodData = true;
                        initLodDetail.initMeshPositon = (int)kv.Key;
                        initLodDetail.meshData = lodMeshData;
                        playModeData.initMeshDataInfo.lstMeshData.Add(initLodDetail);
                    }
                }
            }
        }

        private void CollectLowMeshInfo()
        {
            // Keeps only the LOD mesh, and only when both the full mesh and its lowMeshData are
            // non-empty. Unlike CollectHighMeshInfo, no boundary exception applies.
            playModeData.lowMeshDataInfo = new List<CMeshData>();
            VoxelMap voxelMap = TerrainMap.GetInstance<VoxelTerrain>().voxelMap;
            int minX = voxelMap.DefaultChunkBounds.min.x;
            int minY = voxelMap.DefaultChunkBounds.min.y;
            int minZ = voxelMap.DefaultChunkBounds.min.z;
            int maxX = voxelMap.DefaultChunkBounds.max.x;
            int maxY = voxelMap.DefaultChunkBounds.max.y;
            int maxZ = voxelMap.DefaultChunkBounds.max.z;
            Dictionary<Vector2i, Dictionary<int, CMeshData>> lstAllHighResMeshData = Data.GetInstance().chunkHighResMeshDataMeanager.GetAllDicMeshData();
            foreach (KeyValuePair<Vector2i, Dictionary<int, CMeshData>> kv in lstAllHighResMeshData)
            {
                foreach (KeyValuePair<int, CMeshData> kv2 in kv.Value)
                {
                    CMeshData curMeshData = kv2.Value;
                    if (curMeshData.meshVertices.Count == 0 || curMeshData.meshTrianges.Count == 0 || curMeshData.meshNormals.Count == 0)
                    {
                        continue;
                    }
                    // A full mesh with no lowMeshData is skipped, so this list can be shorter than
                    // the high-detail list.
                    CMeshData lodMeshData = curMeshData.lowMeshData;
                    if (lodMeshData == null || lodMeshData.meshVertices.Count == 0 || lodMeshData.meshTrianges.Count == 0 || lodMeshData.meshNormals.Count == 0)
                    {
                        continue;
                    }
                    playModeData.lowMeshDataInfo.Add(lodMeshData);
                }
            }
        }

        public void ParseVoxelFileNormalData(ByteArrayReader byteArrayBuilder)
        {
            byteArrayBuilder.Reset();
            byteArrayBuilder.GetString(); //SAVA_VOXEL
            byteArrayBuilder.GetString(); //m_FileVersion
            byteArrayBuilder.GetString(); //m_PlayVersion
            int logicFileVersionLen = byteArrayBuilder.GetInt(); //m_LogicVersion
            MemoryStream mStream = byteArrayBuilder.GetMemoryStream();
            // The header is three strings and an int, the same as the legacy parser. The remaining
            // stream is read as a VoxelMapNormalDataSoOld message.
            VoxelMapNormalDataSoOld normalDataOld = Serializer.Deserialize<VoxelMapNormalDataSoOld>(mStream);

            // Fields are copied one by one into a new VoxelMapNormalDataOld. areaWaterInfo is set
            // through a cast because it is set on that subclass. A cast to anything else would
            // give null here.
            normalData = new VoxelMapNormalDataOld();
            normalData.afterfilterInfo = normalDataOld.afterfilterInfo;
            // A null brushInfo in the file leaves whatever brushInfo the new VoxelMapNormalDataOld
            // already holds.
            if (normalDataOld.brushInfo != null)
            {
                normalData.brushInfo = normalDataOld.brushInfo;
            }

            normalData.causticsInfo = normalDataOld.causticsInfo;
            normalData.decoInfo = normalDataOld.decoInfo;
            normalData.lightInfo = normalDataOld.lightInfo;
            normalData.materialInfo = normalDataOld.materialInfo;
            normalData.oceanInfo = normalDataOld.oceanInfo;
            normalData.roadInfo = normalDataOld.roadInfo;
            normalData.simpleWaterInfo = normalDataOld.simpleWaterInfo;
            normalData.voxMapInfo = normalDataOld.voxMapInfo;
            normalData.vrViewInfo = normalDataOld.vrViewInfo;
            (normalData as VoxelMapNormalDataOld).areaWaterInfo = normalDataOld.areaWaterInfo;
        }

        public void ParseVoxelFileEditModeData(ByteArrayReader byteArrayBuilder)
        {
            // On a version mismatch the method logs an error and returns, and editModeData keeps
            // its previous value.
            byteArrayBuilder.Reset();
            string version = byteArrayBuilder.GetString();
            if (version != VoxelMapSerializer.EDIT_VERSION)
            {
                Debug.LogError("Parse EditVersion Error!");
                return;
            }
            byteArrayBuilder.GetString();
            int logicFileVersionLen = byteArrayBuilder.GetInt(); //m_LogicVersion
            MemoryStream mStream = byteArrayBuilder.GetMemoryStream();
            // The edit-mode body is a protobuf message running to the end of the stream.
            editModeData = Serializer.Deserialize<VoxelMapEditModeData>(mStream);
        }

        public void AnalyzeVoxelFileEditModeData(ByteArrayReader byteArrayBuilder)
        {
            // There is no Reset, so reading starts wherever the caller left the reader. The reader
            // must already be positioned at the version string.
            string version = byteArrayBuilder.GetString();
            if (version != VoxelMapSerializer.EDIT_VERSION)
            {
                Debug.LogError("Parse EditVersion Error!");
                return;
            }
            byteArrayBuilder.GetString();
            int logicFileVersionLen = byteArrayBuilder.GetInt(); //m_LogicVersion
            // A fresh base VoxelMapEditModeData fills itself through ReadEditModeData instead of
            // through protobuf.
            editModeData = new VoxelMapEditModeData();
            editModeData.ReadEditModeData(byteArrayBuilder);
        }

        /// <summary>
        /// Reads count floats in order. A count of zero or less gives an empty array.
        /// </summary>
        private static float[] ReadFloatArray(ByteArrayReader byteArrayBuilder, int count)
        {
            List<float> values = new List<float>();
            for (int f = 0; f < count; f++)
            {
                values.Add(byteArrayBuilder.GetFloat());
            }
            return values.ToArray();
        }

        public void ParseAndGetInitMeshData(ByteArrayReader byteArrayBuilder)
        {
            byteArrayBuilder.Reset();

            // The play-mode buffer must start with the literal "PlayVersion". On mismatch the
            // method returns before touching playModeData.
            string mPlayVersion = byteArrayBuilder.GetString();//m_PlayVersion
            if (mPlayVersion != "PlayVersion")
            {
                Debug.LogError("Parse FileVersion Error!");
                return;
            }

            byteArrayBuilder.GetString(); //m_FileVersion

            // Replaced before the tag check, so a wrong tag leaves an empty InitMeshDataInfo
            // rather than the previous data.
            playModeData.initMeshDataInfo = new InitMeshDataInfo();
            string version = byteArrayBuilder.GetString();
            if (version != "initMeshDataInfos")
            {
                Debug.LogError("Parse initMeshDataInfos Error!");
                return;
            }
            int onedImeshLstCount = byteArrayBuilder.GetInt();
            for (int i = 0; i < onedImeshLstCount; i++)
            {
                InitMeshDataInfoDetail detail = new InitMeshDataInfoDetail();
                // The LOD flag and position are read back before the mesh fields, matching
                // FillInitMeshDataByteArray. LOD entries come back as separate details flagged
                // isLodData, and nothing here links them to a full mesh's lowMeshData.
                detail.isLodData = byteArrayBuilder.GetBool();
                detail.initMeshPositon = byteArrayBuilder.GetInt();
                CMeshData cm = new CMeshData();

                int vectorX = byteArrayBuilder.GetInt();
                int vectorY = byteArrayBuilder.GetInt();
                int vectorZ = byteArrayBuilder.GetInt();
                cm.vect3iPosition = new Vector3i(vectorX, vectorY, vectorZ);
                cm.needMatNumber = byteArrayBuilder.GetInt();
                int meshTrianglesCount = byteArrayBuilder.GetInt();
                for (int j = 0; j < meshTrianglesCount; j++)
                {
                    var mInt = byteArrayBuilder.GetInt();
                    cm.meshTrianges.Add(mInt);
                }
                int textureIndexCount = byteArrayBuilder.GetInt(); //= CTerrainData.matNumber
                for (int j = 0; j < textureIndexCount; j++)
                {
                    var mInt = byteArrayBuilder.GetInt();
                    cm.lstTextureIndex.Add(mInt);
                }
                int meshVertexCount = byteArrayBuilder.GetInt();
                for (int j = 0; j < meshVertexCount; j++)
                {
                    var mX = byteArrayBuilder.GetFloat();
                    var mY = byteArrayBuilder.GetFloat();
                    var mZ = byteArrayBuilder.GetFloat();
                    Vector3 mV3 = new Vector3(mX, mY, mZ);
                    cm.meshVertices.Add(mV3);
                }
                // Normals reuse meshVertexCount because the writer stores no separate count for
                // them.
                for (int j = 0; j < meshVertexCount; j++)
                {
                    var mX = byteArrayBuilder.GetFloat();
                    var mY = byteArrayBuilder.GetFloat();
                    var mZ = byteArrayBuilder.GetFloat();
                    Vector3 mV3 = new Vector3(mX, mY, mZ);
                    cm.meshNormals.Add(mV3);
                }


                // Each vertex gets one blend array whose length is the texture-index count read
                // above. For example, 4 vertices and 3 texture indices consume 12 floats.
                for (int j = 0; j < meshVertexCount; j++)
                {
                    float[] facVector = ReadFloatArray(byteArrayBuilder, textureIndexCount);
                    cm.lstBlendFactors.Add(facVector);
                }


                detail.meshData = cm;

                playModeData.initMeshDataInfo.lstMeshData.Add(detail);

            }
        }

        public void ParseAndGetHighMeshData(ByteArrayReader byteArrayBuilder)
        {
            byteArrayBuilder.Reset();

            string mPlayVersion = byteArrayBuilder.GetString();//m_PlayVersion
            if (mPlayVersion != "PlayVersion")
            {
                Debug.LogError("Parse FileVersion Error!");
                return;
            }

            byteArrayBuilder.GetString(); //m_FileVersion

            // Replaced before the tag check, so a wrong tag leaves an empty list and the old
            // high-detail meshes are lost.
            playModeData.highMeshDataInfo = new List<CMeshData>();
            string version = byteArrayBuilder.GetString();
            if (version != "meshDataInfos")
            {
                Debug.LogError("Parse meshDataInfos Error!");
                return;
            }
            int onedImeshLstCount = byteArrayBuilder.GetInt();
            for (int i = 0; i < onedImeshLstCount; i++)
            {
                CMeshData cm = new CMeshData();

                int vectorX = byteArrayBuilder.GetInt();
                int vectorY = byteArrayBuilder.GetInt();
                int vectorZ = byteArrayBuilder.GetInt();
                cm.vect3iPosition = new Vector3i(vectorX, vectorY, vectorZ);
                cm.needMatNumber = byteArrayBuilder.GetInt();
                int meshTrianglesCount = byteArrayBuilder.GetInt();
                for (int j = 0; j < meshTrianglesCount; j++)
                {
                    var mInt = byteArrayBuilder.GetInt();
                    cm.meshTrianges.Add(mInt);
                }
                int textureIndexCount = byteArrayBuilder.GetInt(); //= CTerrainData.matNumber
                for (int j = 0; j < textureIndexCount; j++)
                {
                    var mInt = byteArrayBuilder.GetInt();
                    cm.lstTextureIndex.Add(mInt);
                }
                int meshVertexCount = byteArrayBuilder.GetInt();
                for (int j = 0; j < meshVertexCount; j++)
                {
                    var mX = byteArrayBuilder.GetFloat();
                    var mY = byteArrayBuilder.GetFloat();
                    var mZ = byteArrayBuilder.GetFloat();
                    Vector3 mV3 = new Vector3(mX, mY, mZ);
                    cm.meshVertices.Add(mV3);
                }
                for (int j = 0; j < meshVertexCount; j++)
                {
                    var mX = byteArrayBuilder.GetFloat();
                    var mY = byteArrayBuilder.GetFloat();
                    var mZ = byteArrayBuilder.GetFloat();
                    Vector3 mV3 = new Vector3(mX, mY, mZ);
                    cm.meshNormals.Add(mV3);
                }


                for (int j = 0; j < meshVertexCount; j++)
                {
                    float[] facVector = ReadFloatArray(byteArrayBuilder, textureIndexCount);
                    cm.lstBlendFactors.Add(facVector);
                }


                playModeData.highMeshDataInfo.Add(cm);

            }
        }

        public void ParseAndGetLowMeshData(ByteArrayReader byteArrayBuilder)
        {
            byteArrayBuilder.Reset();

            string mPlayVersion = byteArrayBuilder.GetString();//m_PlayVersion
            if (mPlayVersion != "PlayVersion")
            {
                Debug.LogError("Parse FileVersion Error!");
                return;
            }

            byteArrayBuilder.GetString(); //m_FileVersion

            // Same layout and tag as the high-detail reader. Records are rebuilt as standalone
            // CMeshData, so nothing here links them to a full mesh's lowMeshData.
            playModeData.lowMeshDataInfo = new List<CMeshData>();
            string version = byteArrayBuilder.GetString();
            if (version != "meshDataInfos")
            {
                Debug.LogError("Parse meshDataInfos Error!");
                return;
            }
            int onedImeshLstCount = byteArrayBuilder.GetInt();
            for (int i = 0; i < onedImeshLstCount; i++)
            {
                CMeshData cm = new CMeshData();

                int vectorX = byteArrayBuilder.GetInt();
                int vectorY = byteArrayBuilder.GetInt();
                int vectorZ = byteArrayBuilder.GetInt();
                cm.vect3iPosition = new Vector3i(vectorX, vectorY, vectorZ);
                cm.needMatNumber = byteArrayBuilder.GetInt();
                int meshTrianglesCount = byteArrayBuilder.GetInt();
                for (int j = 0; j < meshTrianglesCount; j++)
                {
                    var mInt = byteArrayBuilder.GetInt();
                    cm.meshTrianges.Add(mInt);
                }
                int textureIndexCount = byteArrayBuilder.GetInt(); //= CTerrainData.matNumber
                for (int j = 0; j < textureIndexCount; j++)
                {
                    var mInt = byteArrayBuilder.GetInt();
                    cm.lstTextureIndex.Add(mInt);
                }
                int meshVertexCount = byteArrayBuilder.GetInt();
                for (int j = 0; j < meshVertexCount; j++)
                {
                    var mX = byteArrayBuilder.GetFloat();
                    var mY = byteArrayBuilder.GetFloat();
                    var mZ = byteArrayBuilder.GetFloat();
                    Vector3 mV3 = new Vector3(mX, mY, mZ);
                    cm.meshVertices.Add(mV3);
                }
                for (int j = 0; j < meshVertexCount; j++)
                {
                    var mX = byteArrayBuilder.GetFloat();
                    var mY = byteArrayBuilder.GetFloat();
                    var mZ = byteArrayBuilder.GetFloat();
                    Vector3 mV3 = new Vector3(mX, mY, mZ);
                    cm.meshNormals.Add(mV3);
                }


                for (int j = 0; j < meshVertexCount; j++)
                {
                    float[] facVector = ReadFloatArray(byteArrayBuilder, textureIndexCount);
                    cm.lstBlendFactors.Add(facVector);
                }


                playModeData.lowMeshDataInfo.Add(cm);

            }
        }

        /// <summary>
        /// Converts a legacy single-message file into the current split form: normal data goes to a
        /// new VoxelMapNormalDataNew and chunk data to a new VoxelMapEditModeData.
        /// </summary>
        public void CopyFromOldMapFileData(VoxelMapFileDataOld oldData)
        {
            normalData = new VoxelMapNormalDataNew();
            normalData.voxMapInfo = oldData.voxMapInfo;
            normalData.materialInfo = oldData.materialInfo;
            normalData.decoInfo = oldData.decoInfo;
            normalData.lightInfo = oldData.lightInfo;
            normalData.simpleWaterInfo = oldData.simpleWaterInfo;
            normalData.oceanInfo = oldData.oceanInfo;
            normalData.causticsInfo = oldData.causticsInfo;
            normalData.afterfilterInfo = oldData.afterfilterInfo;
            normalData.vrViewInfo = oldData.vrViewInfo;
            // Goes through SetAreaWaterInfo because the legacy field has the AreaWaterInfoOld
            // type. brushInfo is not set, since the legacy layout has no such field.
            normalData.SetAreaWaterInfo(oldData.areaWaterInfo);
            normalData.roadInfo = oldData.roadInfo;

            editModeData = new VoxelMapEditModeData();
            // oldData.chunksInfo is dereferenced without a check, so it must be present in the
            // legacy file.
            editModeData.SetChunksInfo(oldData.chunksInfo.chunkPosList, oldData.chunksInfo.chunkInfoList);
            copyFromOld = true;
        }
    }
}
