/*
 * Extends edit-mode data for file formats whose chunks can be stored as one default value instead
 * of every block. Unserialize reads the normal data into a VoxelMapFileData, then, depending on
 * SerializType, the init, low, high and edit-mode zip entries. The edit-mode part is read through
 * an instance of this class, so CreateChunkInfo yields ChunkInfoWithDefaultIsoValue records.
 * CollectChunkInfo is the writing side: for each chunk it decides, using neighbouring chunks,
 * whether to keep full blocks or only a default value.
 */
using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;
using VoxelTerrainCore.Utils;

namespace VoxelTerrainCore
{
    class VoxelMapEditModeDataWithDefaultIsoValue : VoxelMapEditModeData
    {
        /// <summary>
        /// Shared by the three newest map formats in VoxelMapSerializer, and builder must already
        /// be past the file header. The init mesh is read whenever present, the low and high meshes
        /// only for All or PlayMode, and edit data only for All or EditMode.
        /// </summary>
        internal static void Unserialize(VoxelMapFileData fileData, ByteArrayReader builder, Dictionary<string, byte[]> dictMs, SerializType type)
        {
            fileData.normalData.AnalyzeNormalData(builder);
            fileData.normalData.materialInfo.nTextureIDType = MaterialInfo.TextureIDType.TextureID;

            if (dictMs.ContainsKey(VoxelMapSerializer.m_strMapFileInitMeshEntryName))
            {
                byte[] bytesInitMesh = dictMs[VoxelMapSerializer.m_strMapFileInitMeshEntryName];
                if (null != bytesInitMesh)
                {
                    ByteArrayReader byteArrayStream = new ByteArrayReader(bytesInitMesh);
                    fileData.ParseAndGetInitMeshData(byteArrayStream);
                }
            }

            if (type == SerializType.All || type == SerializType.PlayMode)
            {
                if (dictMs.ContainsKey(VoxelMapSerializer.m_strMapFileLowMeshEntryName))
                {
                    byte[] bytesLowmesh = dictMs[VoxelMapSerializer.m_strMapFileLowMeshEntryName];
                    if (null != bytesLowmesh)
                    {
                        ByteArrayReader byteArrayStream = new ByteArrayReader(bytesLowmesh);
                        fileData.ParseAndGetLowMeshData(byteArrayStream);
                    }
                }

                if (dictMs.ContainsKey(VoxelMapSerializer.m_strMapFileHighMeshEntryName))
                {
                    byte[] bytesHighmesh = dictMs[VoxelMapSerializer.m_strMapFileHighMeshEntryName];
                    if (null != bytesHighmesh)
                    {
                        ByteArrayReader byteArrayStream = new ByteArrayReader(bytesHighmesh);
                        fileData.ParseAndGetHighMeshData(byteArrayStream);
                    }
                }
            }

            if (type == SerializType.All || type == SerializType.EditMode)
            {
                // Unlike the mesh entries, the edit entry is not checked with ContainsKey, so it
                // must be in dictMs or the indexer throws KeyNotFoundException.
                ByteArrayReader byteArrayStream = new ByteArrayReader(dictMs[VoxelMapSerializer.m_strMapFileEditModeEntryName]);
                ValidateAndReadEditModeData(fileData, byteArrayStream);
            }
        }

        /// <summary>
        /// Expects the entry to start with EDIT_VERSION, followed by the edit-mode version string
        /// and an Int32, both read and discarded. This leaves the reader at the marker that
        /// ReadEditModeData checks. A wrong first string logs and leaves fileData.editModeData
        /// untouched.
        /// </summary>
        private static void ValidateAndReadEditModeData(VoxelMapFileData fileData, ByteArrayReader byteArrayBuilder)
        {
            string strFileVersion = byteArrayBuilder.GetString();
            if (strFileVersion != VoxelMapSerializer.EDIT_VERSION)
            {
                Debug.LogError("Parse EditVersion Error!");
                return;
            }
            byteArrayBuilder.GetString();
            byteArrayBuilder.GetInt();

            // Creating this subclass rather than the base makes ReadEditModeData build
            // ChunkInfoWithDefaultIsoValue records.
            fileData.editModeData = new VoxelMapEditModeDataWithDefaultIsoValue();
            fileData.editModeData.ReadEditModeData(byteArrayBuilder);
        }

        protected override ChunkInfo CreateChunkInfo()
        {
            return new ChunkInfoWithDefaultIsoValue();
        }

        /// <summary>
        /// Sorts chunks into three cases by what CloneAllBlocks reports. A non-null fIsoValue
        /// stores only that value, a returned count of 0 stores every block, and any other count is
        /// settled by the neighbour pass. Positions must be unique, because dicPosToIndex.Add
        /// throws ArgumentException on a repeated key. Like the base method, it leaves chunksInfo
        /// unchanged when TerrainMap has no instance.
        /// </summary>
        internal override void CollectChunkInfo(bool needClone)
        {
            if (null == TerrainMap.GetInstance())
            {
                Debug.LogError("TerrainMap.GetInstance() is null !");
                return;
            }

            List<Vector3i> chunkPosList = new List<Vector3i>();
            List<ChunkInfo> chunkInfoList = new List<ChunkInfo>();

            List<List<Block>> normalChunkBlockList = new List<List<Block>>();
            List<Vector3i> normalChunkPosList = new List<Vector3i>();
            List<ChunkData> normalChunkDataList = new List<ChunkData>();

            Dictionary<Vector3i, int> dicPosToIndex = new Dictionary<Vector3i, int>();

            List<ChunkData> allChunkDataList;
            List<Vector3i> allChunkPosList;
            Data.GetInstance().GetAllChunkData(out allChunkDataList, out allChunkPosList);

            for (int i = 0; i < allChunkPosList.Count; i++)
            {
                ChunkData chunkData = allChunkDataList[i];
                Vector3i chunkPos = allChunkPosList[i];

                List<Block> lstBlock = new List<Block>();
                float? fIsoValue;
                int nMapNumPerAxis = chunkData.CloneAllBlocks(lstBlock, out fIsoValue);
                // Every chunk's returned value is recorded, including chunks already saved above,
                // so the neighbour pass compares against all chunks.
                dicPosToIndex.Add(chunkPos, nMapNumPerAxis);

                if (fIsoValue != null)
                {
                    ChunkInfoWithDefaultIsoValue chunkInfo = new ChunkInfoWithDefaultIsoValue();
                    chunkInfo.useDefaultIsoValue = true;
                    chunkInfo.defaultIsoValue = (float)fIsoValue;
                    chunkInfo.blockInfos = null;

                    chunkPosList.Add(chunkPos);
                    chunkInfoList.Add(chunkInfo);
                }
                else if (nMapNumPerAxis == 0)
                {
                    ChunkInfoWithDefaultIsoValue chunkInfo = new ChunkInfoWithDefaultIsoValue();
                    chunkInfo.useDefaultIsoValue = false;
                    chunkInfo.defaultIsoValue = 1f;
                    chunkInfo.blockInfos = lstBlock;

                    chunkPosList.Add(chunkPos);
                    chunkInfoList.Add(chunkInfo);
                }
                else
                {
                    normalChunkPosList.Add(chunkPos);
                    normalChunkBlockList.Add(lstBlock);
                    normalChunkDataList.Add(chunkData);
                }
            }

            // A chunk in the third case keeps its full blocks if any of the 27 positions around
            // and including it has a different recorded value, and positions with no chunk count
            // as 1. For example, a chunk with value 2 whose neighbours all record 2 gets a default
            // record, while one bordering a position with no chunk keeps its blocks.
            Vector3i chunkIndex = Vector3i.zero;
            if (normalChunkPosList.Count > 0)
            {
                for (int x = 0; x < normalChunkPosList.Count; x++)
                {
                    bool bIsAddedToList = false;
                    Vector3i chunkPos = normalChunkPosList[x];
                    List<Block> lstBlock = normalChunkBlockList[x];
                    int nMapNumPerAxis = dicPosToIndex[chunkPos];
                    for (int cur_chunk_x = chunkPos.x - 1; cur_chunk_x <= chunkPos.x + 1; cur_chunk_x ++)
                    {
                        if (bIsAddedToList)
                            break;
                        for (int cur_chunk_y = chunkPos.y - 1; cur_chunk_y <= chunkPos.y + 1; cur_chunk_y ++)
                        {
                            if (bIsAddedToList)
                                break;
                            for (int cur_chunk_z = chunkPos.z - 1; cur_chunk_z <= chunkPos.z + 1; cur_chunk_z ++)
                            {
                                chunkIndex.x = cur_chunk_x;
                                chunkIndex.y = cur_chunk_y;
                                chunkIndex.z = cur_chunk_z;
                                int nCurMapNumPerAxis;
                                if (!dicPosToIndex.TryGetValue(chunkIndex, out nCurMapNumPerAxis))
                                {
                                    nCurMapNumPerAxis = 1;
                                }
                                if (nMapNumPerAxis != nCurMapNumPerAxis)
                                {
                                    ChunkInfoWithDefaultIsoValue chunkInfo = new ChunkInfoWithDefaultIsoValue();
                                    chunkInfo.useDefaultIsoValue = false;
                                    chunkInfo.defaultIsoValue = 1f;
                                    chunkInfo.blockInfos = lstBlock;
                                    chunkPosList.Add(chunkPos);
                                    chunkInfoList.Add(chunkInfo);

                                    bIsAddedToList = true;
                                    // Leaves only the z loop; the flag checks in the y and x loops
                                    // end the rest of the scan.
                                    break;
                                }
                            }
                        }
                    }

                    // No neighbour differed, so the chunk's live data is reset with
                    // InitBlocksByDefault and only the value is saved, converted to a float
                    // defaultIsoValue (1 becomes 1f). The cloned blocks are not stored.
                    if (!bIsAddedToList)
                    {
                        normalChunkDataList[x].InitBlocksByDefault(nMapNumPerAxis);
                        ChunkInfoWithDefaultIsoValue chunkInfo2 = new ChunkInfoWithDefaultIsoValue();
                        chunkInfo2.useDefaultIsoValue = true;
                        chunkInfo2.defaultIsoValue = nMapNumPerAxis;
                        chunkInfo2.blockInfos = null;
                        chunkPosList.Add(chunkPos);
                        chunkInfoList.Add(chunkInfo2);
                    }
                }
            }

            chunksInfo = new ChunksInfoForEditMode();
            chunksInfo.chunkPosList = chunkPosList;
            chunksInfo.chunkInfoList = chunkInfoList;
        }
    }

}
