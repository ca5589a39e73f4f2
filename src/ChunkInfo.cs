/*
 * Stores a chunk's blocks and moves them between a compact binary form, a ChunkData grid and
 * protobuf. The binary layout is an int32 block count, then for each block a float iso value, an
 * int32 texture index, an int32 blend-color length and that many bytes. Read and Write mirror each
 * other, so a field added to one must be added to the other in the same place. CopyDataToChunkData
 * hands blocks to ChunkData.SetBlock with z varying fastest, then y, then x. The subclass puts a
 * bool first: when it is true, only a float default iso value follows, and the chunk is filled
 * with that value instead of a block list.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.IO;
using VoxelTerrainCore.Utils;

namespace VoxelTerrainCore
{
    #region ProtoChunkInfo

    /// <summary>
    /// For protobuf, only blockInfos is tagged; the binary Read/Write path below is a separate
    /// layout and does not use these tags.
    /// </summary>
    [ProtoContract]
    public class ChunkInfo
    {
        [ProtoMember(1)]
        public List<Block> blockInfos;

        /// <summary>
        /// A zero block count leaves blockInfos null rather than an empty list, and a zero blend
        /// length leaves that block's blendColorList null; since Write emits zero for both null and
        /// empty, a round trip turns empty into null.
        /// </summary>
        public virtual void Read(ByteArrayReader byteArrayBuilder)
        {
            int nBlockCount = byteArrayBuilder.ReadInt32();
            if (nBlockCount != 0)
            {
                blockInfos = new List<Block>();
                for (int i = 0; i < nBlockCount; ++i)
                {
                    Block block = new Block();
                    block.isoValue = byteArrayBuilder.ReadSingle();
                    block.m_nTextureIndex = byteArrayBuilder.ReadInt32();

                    int nBlendColorListCount = byteArrayBuilder.ReadInt32();
                    if (nBlendColorListCount != 0)
                    {
                        block.blendColorList = new byte[nBlendColorListCount];
                        for (int j = 0; j < nBlendColorListCount; ++j)
                        {
                            byte value = byteArrayBuilder.ReadByte();
                            block.blendColorList[j] = value;
                        }
                    }
                    else
                    {
                        block.blendColorList = null;
                    }

                    blockInfos.Add(block);
                }
            }
            else
            {
                blockInfos = null;
            }
        }

        /// <summary>
        /// Returns at once when blockInfos is null. Otherwise, for a list with no null entries, the
        /// list must hold one entry per grid cell in this order: with 4 blocks per axis it needs 64
        /// entries, and cell (1,0,0) takes entry 16, because z runs fastest, then y, then x.
        /// </summary>
        public virtual void CopyDataToChunkData(ChunkData chunkData)
        {
            if (this.blockInfos == null)
            {
                return;
            }
            // One blockIndex variable is updated for each cell rather than built anew.
            Vector3i blockIndex = Vector3i.zero;
            int index = 0;
            for (int x = 0; x < VoxelMap.BlockNumPerAxisInAChunk; ++x)
            {
                for (int y = 0; y < VoxelMap.BlockNumPerAxisInAChunk; ++y)
                {
                    for (int z = 0; z < VoxelMap.BlockNumPerAxisInAChunk; ++z)
                    {
                        Block block = this.blockInfos[index];
                        if (block != null)
                        {
                            blockIndex.x = x;
                            blockIndex.y = y;
                            blockIndex.z = z;

                            chunkData.SetBlock(blockIndex, block);
                            ++index;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null blockInfos is written as count 0, which Read turns back into null; blocks are
        /// written in list order, which must match the grid order CopyDataToChunkData walks.
        /// </summary>
        public virtual void Write(BinaryWriter binaryWriter)
        {
            int nBlockNum = 0;
            if (blockInfos != null)
            {
                nBlockNum = blockInfos.Count;
            }
            binaryWriter.Write(nBlockNum);
            if (nBlockNum != 0)
            {
                for (int i = 0; i < nBlockNum; ++i)
                {
                    Block block = blockInfos[i];
                    binaryWriter.Write(block.isoValue);
                    binaryWriter.Write(block.m_nTextureIndex);

                    int nBlendColorLen = 0;
                    if (block.blendColorList != null)
                    {
                        nBlendColorLen = block.blendColorList.Length;
                    }
                    binaryWriter.Write(nBlendColorLen);

                    if (nBlendColorLen != 0)
                    {
                        for (int j = 0; j < nBlendColorLen; ++j)
                        {
                            byte data = block.blendColorList[j];
                            binaryWriter.Write(data);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a leading bool so a chunk filled with a single iso value can be stored as that one
    /// float instead of a full block list.
    /// </summary>
    public class ChunkInfoWithDefaultIsoValue : ChunkInfo
    {
        public bool useDefaultIsoValue;
        public float defaultIsoValue;

        public override void Read(ByteArrayReader byteArrayBuilder)
        {
            useDefaultIsoValue = byteArrayBuilder.ReadBoolean();
            if (useDefaultIsoValue)
            {
                defaultIsoValue = byteArrayBuilder.ReadSingle();
                // The override of CopyDataToChunkData checks useDefaultIsoValue first, so this
                // null list is never walked in the default case.
                blockInfos = null;
            }
            else
            {
                // With a block list present, the default value is set to 1 rather than read,
                // because Write does not store it in that case.
                defaultIsoValue = 1;
                base.Read(byteArrayBuilder);
            }
        }

        public override void CopyDataToChunkData(ChunkData chunkData)
        {
            if (useDefaultIsoValue)
            {
                chunkData.InitBlocksByDefault(defaultIsoValue);
            }
            else
            {
                base.CopyDataToChunkData(chunkData);
            }
        }

        public override void Write(BinaryWriter binaryWriter)
        {
            // The bool is written first so Read can choose its branch before reading anything
            // else.
            binaryWriter.Write(useDefaultIsoValue);
            if (useDefaultIsoValue)
            {
                binaryWriter.Write(defaultIsoValue);
            }
            else
            {
                base.Write(binaryWriter);
            }
        }
    }

    #endregion
}
