/*
 * Holds the per-chunk voxel data kept for edit mode and moves it between the live terrain and a
 * binary stream. CollectChunkInfo scans every chunk from Data.GetInstance() and keeps two groups:
 * chunks with any block whose isoValue is not 1f, and unmodified chunks next to one. It stores
 * them as two lists paired by index. WriteEditModeData emits that data behind a length slot that
 * it patches afterwards. ReadEditModeData rebuilds the data from a reader positioned just after
 * that slot, and CreateChunkInfo lets subclasses choose the ChunkInfo type used when reading.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using ProtoBuf;
using VoxelTerrainCore.Utils;

namespace VoxelTerrainCore
{
    /// <summary>
    /// Protobuf contract for the edit-mode chunk set. chunkPosList[i] is the position of
    /// chunkInfoList[i], and the ProtoMember numbers are wire tags that stored data depends on.
    /// </summary>
    [ProtoContract]
    public class ChunksInfoForEditMode
    {
        [ProtoMember(1)]
        public List<Vector3i> chunkPosList;
        [ProtoMember(2)]
        public List<ChunkInfo> chunkInfoList;
    }

    [ProtoContract]
    public class VoxelMapEditModeData
    {
        /// <summary>
        /// Marker string written before the chunk lists and checked by ReadEditModeData.
        /// </summary>
        public static readonly string DATA_NAME = "ChunksInfoForEditMode";
     
        [ProtoMember(1)]
        protected ChunksInfoForEditMode chunksInfo;
 
        /// <summary>
        /// Factory used only while reading, so a subclass can supply a derived ChunkInfo whose Read
        /// handles its own record layout.
        /// </summary>
        virtual protected ChunkInfo CreateChunkInfo()
        {
            return new ChunkInfo();
        }

        public ChunksInfoForEditMode GetChunksInfo()
        {
            return chunksInfo;
        }
        /// <summary>
        /// Stores the caller's lists directly in a new container; the caller must keep them paired
        /// by index.
        /// </summary>
        public void SetChunksInfo(List<Vector3i> chunkPosList, List<ChunkInfo> chunkInfoList)
        {
            chunksInfo = new ChunksInfoForEditMode();
            chunksInfo.chunkPosList = chunkPosList;
            chunksInfo.chunkInfoList = chunkInfoList;
        }

        /// <summary>
        /// Layout is a marker string, a position count, three Int32 per position, an info count,
        /// then one ChunkInfo record each. A mismatched marker logs and returns with chunksInfo
        /// unchanged. A count of zero leaves that list null rather than empty, matching how
        /// WriteEditModeData writes a null list as zero.
        /// </summary>
        public void ReadEditModeData(ByteArrayReader byteArrayBuilder)
        {
            string strSpecifier = byteArrayBuilder.ReadString();
            if (strSpecifier != DATA_NAME)
            {
                UnityEngine.Debug.LogError("ChunksInfoForEditMode is error !");
                return;
            }
            
            chunksInfo = new ChunksInfoForEditMode();

            //blockPos
            int nBlockPosListCount = byteArrayBuilder.ReadInt32();
            if (nBlockPosListCount != 0)
            {
                chunksInfo.chunkPosList = new List<Vector3i>();
                for (int i = 0; i < nBlockPosListCount; ++i )
                {
                    Vector3i chunkPos = new Vector3i();
                    chunkPos.x = byteArrayBuilder.ReadInt32();
                    chunkPos.y = byteArrayBuilder.ReadInt32();
                    chunkPos.z = byteArrayBuilder.ReadInt32();
                    chunksInfo.chunkPosList.Add(chunkPos);
                }
            }
            else
            {
                chunksInfo.chunkPosList = null;
            }
            
            //chunkinfo
            int nBlockInfoListCount = byteArrayBuilder.ReadInt32();
            if (nBlockInfoListCount != 0)
            {
                chunksInfo.chunkInfoList = new List<ChunkInfo>();
                for (int i = 0; i < nBlockInfoListCount; ++i)
                {
                    ChunkInfo chunkInfo = CreateChunkInfo();
                    chunkInfo.Read(byteArrayBuilder);
                    chunksInfo.chunkInfoList.Add(chunkInfo);
                }
            }
            else
            {
                chunksInfo.chunkInfoList = null;
            }
        }

        /// <summary>
        /// Chooses which chunks to save. bHasInit stays true only when every cloned block has
        /// isoValue exactly 1f, and such chunks are saved only if a chunk in the 3x3x3 group of
        /// positions around them was modified. For example, if (1,0,0) has a block at 0.4, an
        /// all-1f chunk at (0,0,0) is saved too, while an all-1f chunk with no modified neighbour
        /// is left out. If TerrainMap has no instance, chunksInfo keeps its previous value.
        /// </summary>
        internal virtual void CollectChunkInfo(bool needClone)
        {
            List<ChunkInfo> chunkInfoList = new List<ChunkInfo>();
            List<Vector3i> chunkPosList = new List<Vector3i>();
            if (null == TerrainMap.GetInstance())
            {
                Debug.LogError("TerrainMap.GetInstance() is null !");
                return;
            }

            List<List<Block>> normalChunkBlockList = new List<List<Block>>();
            List<Vector3i> normalChunkPosList = new List<Vector3i>();
            HashSet<Vector3i> initedChunkPosList = new HashSet<Vector3i>();

            List<ChunkData> allChunkDataList;
            List<Vector3i> allChunkPosList;
            Data.GetInstance().GetAllChunkData(out allChunkDataList, out allChunkPosList);

            // Data returns two parallel lists, so index i of the data list belongs to index i of
            // the position list.
            for (int i = 0; i < allChunkPosList.Count; i++)
            {
                ChunkData chunkData = allChunkDataList[i];
                Vector3i chunkPos = allChunkPosList[i];
                bool bHasInit = true;
                List<Block> lstBlock = new List<Block>();
                // Clones BlockNumPerAxisInAChunk cubed blocks per chunk, for example 4096 for 16
                // per axis, even for chunks that are later dropped.
                for (int x = 0; x < VoxelMap.BlockNumPerAxisInAChunk; x++)
                {
                    for (int y = 0; y < VoxelMap.BlockNumPerAxisInAChunk; y++)
                    {
                        for (int z = 0; z < VoxelMap.BlockNumPerAxisInAChunk; z++)
                        {
                            Block block = new Block();
                            chunkData.CloneBlock(x, y, z, block);
                            lstBlock.Add(block);
                            if (block.isoValue != 1f)
                            {
                                bHasInit = false;
                            }
                        }
                    }
                } 
                // Modified chunks are saved at once, in source order, and go into
                // initedChunkPosList so the neighbour pass below can find them; all-1f chunks wait
                // for that pass.
                if (!bHasInit)
                {
                    initedChunkPosList.Add(chunkPos);
                    ChunkInfo chunkInfo = new ChunkInfo();
                    chunkInfo.blockInfos = lstBlock;
                    chunkInfoList.Add(chunkInfo);
                    chunkPosList.Add(chunkPos);
                }
                else
                {
                    normalChunkPosList.Add(chunkPos);
                    normalChunkBlockList.Add(lstBlock);
                }
            }

            // Checking the chunk's own position does no harm, because an all-1f chunk is never in
            // initedChunkPosList. The flag stops the scan at the first modified neighbour, so each
            // chunk is added once.
            if (normalChunkPosList.Count > 0)
            {
                Vector3i chunkIndex = Vector3i.zero;
                for (int x = 0; x < normalChunkPosList.Count; x++)
                {
                    bool bIsAddedToList = false;
                    Vector3i chunkPos = normalChunkPosList[x];
                    List<Block> lstBlock = normalChunkBlockList[x];
                    for (int cur_chunk_x = chunkPos.x - 1; cur_chunk_x <= chunkPos.x + 1; cur_chunk_x++)
                    {
                        if (bIsAddedToList)
                            break;
                        for (int cur_chunk_y = chunkPos.y - 1; cur_chunk_y <= chunkPos.y + 1; cur_chunk_y++)
                        {
                            if (bIsAddedToList)
                                break;
                            for (int cur_chunk_z = chunkPos.z - 1; cur_chunk_z <= chunkPos.z + 1; cur_chunk_z++)
                            {
                                if (bIsAddedToList)
                                    break;
                                chunkIndex.x = cur_chunk_x;
                                chunkIndex.y = cur_chunk_y;
                                chunkIndex.z = cur_chunk_z;
                                if (initedChunkPosList.Contains(chunkIndex))
                                {
                                    bIsAddedToList = true;
                                    ChunkInfo chunkInfo = new ChunkInfo();
                                    chunkInfo.blockInfos = lstBlock;
                                    chunkInfoList.Add(chunkInfo);
                                    chunkPosList.Add(chunkPos);
                                }
                            }
                        }
                    }
                }
            }

            
            chunksInfo = new ChunksInfoForEditMode();
            chunksInfo.chunkInfoList = chunkInfoList;
            chunksInfo.chunkPosList = chunkPosList;
        }

        /// <summary>
        /// Requires chunksInfo to be set by CollectChunkInfo, SetChunksInfo or ReadEditModeData,
        /// since it dereferences it. Writes an Int32 placeholder, the marker and both lists, then
        /// seeks back to overwrite the placeholder and returns to the end of the stream.
        /// </summary>
        public void WriteEditModeData(BinaryWriter binaryWriter)
        {
            long nStart = binaryWriter.Seek(0, SeekOrigin.Current);

            int nDataLength = 0;
            binaryWriter.Write(nDataLength);

            //strSpecifier
            binaryWriter.Write(DATA_NAME);
            //blockPos
            int nChunkPosListCount = chunksInfo.chunkPosList == null ? 0 : chunksInfo.chunkPosList.Count;
            binaryWriter.Write(nChunkPosListCount);
            if (nChunkPosListCount != 0)
            {
                for (int i = 0; i < nChunkPosListCount; ++i)
                {
                    Vector3i chunkPos = chunksInfo.chunkPosList[i];
                    binaryWriter.Write(chunkPos.x);
                    binaryWriter.Write(chunkPos.y);
                    binaryWriter.Write(chunkPos.z);
                }
            }
            //chunkinfo
            int nChunkInfoListCount = chunksInfo.chunkInfoList == null ? 0 : chunksInfo.chunkInfoList.Count;
            binaryWriter.Write(nChunkInfoListCount);
            if (nChunkInfoListCount != 0)
            {
                for (int i = 0; i < nChunkInfoListCount; ++i)
                {
                    ChunkInfo chunkInfo = chunksInfo.chunkInfoList[i];
                    chunkInfo.Write(binaryWriter);
                }
            }

            // The patched value is the writer's absolute position after the block, not the
            // distance from nStart; for example, starting at 10 and ending at 110 stores 110.
            nDataLength = (int)binaryWriter.Seek(0, SeekOrigin.Current);
            binaryWriter.Seek((int)nStart, SeekOrigin.Begin);
            binaryWriter.Write(nDataLength);
            binaryWriter.Seek(0, SeekOrigin.End);
        }
    }
}
