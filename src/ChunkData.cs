/*
 * Holds one chunk's voxel blocks (iso value, texture index, per-texture blend weights and a dirty
 * flag) and answers reads and edits for single positions. A chunk starts in a uniform mode where
 * every block reads the same iso value, texture 0 and the shared default blend list, and no
 * per-block arrays exist. The first edit that would make one block differ calls CreateBlockArray,
 * which gives every block the uniform values and then switches to per-block storage. Edits mark
 * blocks dirty, and SetDirtyFalse clears them. A null blend entry means the default blend, which
 * is full weight on texture 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class ChunkData
    {
        /// <summary>
        /// Serves as the uniform iso value of a new chunk, as the value SetBlockNull writes to
        /// empty a block, and as the bound AddIsoValue clamps to on both sides (−1 to 1).
        /// </summary>
        public const float DEFAULT_ISO_VALUE = 1.0f;
        /// <summary>
        /// Full weight for one texture; blend bytes are divided by this to get factors in 0..1.
        /// </summary>
        const byte MAX_BLEND_FACTOR = 255;
        /// <summary>
        /// Shared by every block that has no blend list of its own; most readers hand out a clone
        /// of it so callers cannot change the shared copy.
        /// </summary>
        static readonly byte[] DEFAULT_BLEND_FACTOR_ARRAY;
        /// <summary>
        /// The four per-block arrays are indexed by GetBlockIndex, are created together by
        /// CreateBlockArray and are all null while the chunk is in uniform mode.
        /// </summary>
        float[] isoValueCube;
        int[] textureIndexCube;
        byte[][] blendColorsCube;
        bool[] dirtyCube;

        /// <summary>
        /// Together with the field initializers these give a new instance uniform mode with iso
        /// DEFAULT_ISO_VALUE; while the flag is true, defaultIsoValue is the value of every block.
        /// </summary>
        bool useDefaultIsoValue = true;
        float defaultIsoValue = DEFAULT_ISO_VALUE;

        static ChunkData()
        {
            DEFAULT_BLEND_FACTOR_ARRAY = Block.CreateDefaultBlendColorList();
        }

        public ChunkData()
        {

        }
        

        public void Init() { }

        /// <summary>
        /// Returns the chunk to uniform mode with the given iso value and drops all per-block
        /// values, blend lists and dirty flags.
        /// </summary>
        public void InitBlocksByDefault(float isoValue)
        {
            useDefaultIsoValue = true;
            defaultIsoValue = isoValue;
            isoValueCube = null;
            textureIndexCube = null;
            blendColorsCube = null;
            dirtyCube = null;
        }

        /// <summary>
        /// Switches from uniform mode to per-block storage: every block gets the old uniform iso
        /// value, texture 0, a null blend list (the default blend) and a clear dirty flag. Callers
        /// invoke it only while in uniform mode, because calling it later would replace stored
        /// blocks with these values.
        /// </summary>
        void CreateBlockArray()
        {
            int nBlockCountsPerChunk = VoxelMap.BlockNumPerAxisInAChunk * VoxelMap.BlockNumPerAxisInAChunk * VoxelMap.BlockNumPerAxisInAChunk;
            isoValueCube = new float[nBlockCountsPerChunk];
            textureIndexCube = new int[nBlockCountsPerChunk];
            blendColorsCube = new byte[nBlockCountsPerChunk][];
            dirtyCube = new bool[nBlockCountsPerChunk];
            for (int i = 0; i < nBlockCountsPerChunk; ++i)
            {
                isoValueCube[i] = defaultIsoValue;
                textureIndexCube[i] = 0;
                dirtyCube[i] = false;
            }

            // Once per-block arrays exist, defaultIsoValue is no longer read until
            // InitBlocksByDefault sets it again, so it is reset here.
            defaultIsoValue = DEFAULT_ISO_VALUE;
            useDefaultIsoValue = false;
        }

        /// <summary>
        /// Flattens a position with x slowest and z fastest; with 16 blocks per axis, (1,2,3) maps
        /// to 1*256 + 2*16 + 3 = 291. Coordinates are not range-checked.
        /// </summary>
        int GetBlockIndex(int x, int y, int z)
        {
            return x * VoxelMap.BlockNumPerAxisInAChunk * VoxelMap.BlockNumPerAxisInAChunk
                + y * VoxelMap.BlockNumPerAxisInAChunk + z;
        }

        #region Clone存储有记录的方格数据

        /// <summary>
        /// Appends a Block for every stored position in flat index order and returns the shared
        /// sign of their iso values: 1 or −1 when all agree, 0 when signs differ or the first is
        /// zero. In uniform mode nothing is appended; the uniform value goes out through isoValue
        /// instead, and isoValue is null otherwise.
        /// </summary>
        public int CloneAllBlocks(List<Block> blockList, out float? isoValue)
        {
            if (useDefaultIsoValue)
            {
                isoValue = defaultIsoValue;
                return Math.Sign(defaultIsoValue);
            }
            else
            {
                int? nSymbol = null;
                for (int i = 0; i < isoValueCube.Length; ++i)
                {
                    Block block = new Block();
                    if (blendColorsCube[i] == null)
                    {
                        block.Init(isoValueCube[i], textureIndexCube[i]);
                    }
                    else
                    {
                        block.Init(isoValueCube[i], textureIndexCube[i], blendColorsCube[i]);
                    }
                    blockList.Add(block);

                    // Once nSymbol becomes 0 it stays 0, so for signs 1, 1, −1, 1 the result is 0.
                    if (nSymbol == null)
                        nSymbol = Math.Sign(block.isoValue);
                    else if (nSymbol != 0 && Math.Sign(block.isoValue) != nSymbol)
                        nSymbol = 0;
                }
                isoValue = null;
                return nSymbol.Value;
            }
        }

        /// <summary>
        /// Fills the given Block from one position; a null blend list uses Block.Init without blend
        /// colors.
        /// </summary>
        public void CloneBlock(int x, int y, int z, Block block)
        {
            int blockIndex = GetBlockIndex(x, y, z);
            if (useDefaultIsoValue)
            {
                block.Init(defaultIsoValue, 0);
            }
            else
            {
                if (blendColorsCube[blockIndex] == null)
                {
                    block.Init(isoValueCube[blockIndex], textureIndexCube[blockIndex]);
                }
                else
                {
                    block.Init(isoValueCube[blockIndex], textureIndexCube[blockIndex], blendColorsCube[blockIndex]);
                }
            }
        }

        /// <summary>
        /// Copies one position into a BlockData, cloning every blend list so the caller can change
        /// it without touching the chunk or the shared default.
        /// </summary>
        public void CloneBlock(Vector3i v3iPos, ref BlockData blockData)
        {
            if (useDefaultIsoValue)
            {
                blockData.isoValue = defaultIsoValue;
                blockData.nTextureIndex = 0;
                blockData.blendColorList = (byte[])DEFAULT_BLEND_FACTOR_ARRAY.Clone();
            }
            else
            {
                int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
                blockData.isoValue = isoValueCube[blockIndex];
                blockData.nTextureIndex = textureIndexCube[blockIndex];
                if (blendColorsCube[blockIndex] == null)
                {
                    blockData.blendColorList = (byte[])DEFAULT_BLEND_FACTOR_ARRAY.Clone();
                }
                else
                {
                    blockData.blendColorList = (byte[])blendColorsCube[blockIndex].Clone();
                }
            }
        }

        #endregion 

        #region 获取方格数据

        /// <summary>
        /// Reads through GetIsoValue and returns true in every case.
        /// </summary>
        public bool TryGetIsoValue(Vector3i v3iPos, out float isoValue)
        {
            isoValue = GetIsoValue(v3iPos);
            return true;
        }

        /// <summary>
        /// Looks only at the block at flat index 0 (position 0,0,0), not the whole chunk.
        /// </summary>
        public int GetFirstIsoValueSign()
        {
            if (useDefaultIsoValue)
            {
                return Math.Sign(defaultIsoValue);
            }
            else
            {
                return Math.Sign(isoValueCube[0]);
            }
        }

        /// <summary>
        /// In uniform mode the position is ignored.
        /// </summary>
        public float GetIsoValue(Vector3i v3iPos)
        {
            if (useDefaultIsoValue)
            {
                return defaultIsoValue;
            }
            else
            {
                return isoValueCube[GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z)];
            }
        }

        /// <summary>
        /// 查找融合贴图中贡献最多的索引
        /// </summary>
        public bool GetMaxBlendTextureIndex(Vector3i v3iPos, ref int textureIndex)
        {
            // Picks the index with the largest weight; the strict comparison keeps the lowest
            // index on ties, so [80,120,120] gives 1. If every weight is zero the caller's
            // textureIndex is left as it was and true is still returned; false comes only from an
            // empty blend list.
            if (useDefaultIsoValue)
            {
                textureIndex = 0;
                return true;
            }
            int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
            if (blendColorsCube[blockIndex] == null)
            {
                textureIndex = 0;
                return true;
            }
            byte[] list = blendColorsCube[blockIndex];
            if (list.Length > 0)
            {
                float maxWeight = 0;
                for (int i=0; i<list.Length; ++i)
                {
                    if (list[i] > maxWeight)
                    {
                        textureIndex = i;
                        maxWeight = list[i];
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 按照权重从大到小取八种贴图索引
        /// </summary>
        public bool GetBlendTextureIndexList(Vector3i v3iPos, ref List<int> textureIndexList, ref int textureIndex)
        {
            // Appends every texture index with nonzero weight in ascending order and sets
            // textureIndex to the heaviest one; uniform mode and null blend lists give just index
            // 0. The count checks below see the whole list, including anything it held on entry.
            if (useDefaultIsoValue)
            {
                textureIndexList.Add(0);
                textureIndex = 0;
                return true;
            }
            int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
            if (blendColorsCube[blockIndex] == null)
            {
                textureIndexList.Add(0);
                textureIndex = 0;
                return true;
            }
            byte[] list = blendColorsCube[blockIndex];
            if (list.Length > 0)
            {
                float maxWeight = 0;
                for (int i = 0; i < list.Length; ++i)
                {
                    if (list[i] > 0)
                    {
                        textureIndexList.Add(i);

                        if (list[i] > maxWeight)
                        {
                            textureIndex = i;
                            maxWeight = list[i];
                        }
                    }
                }

                // 如果所有材质贡献度一样小，都不大于阈值
                if (textureIndexList.Count <= 0)
                {
                    textureIndexList.Add(0);
                    textureIndex = 0;
                }
                else if (textureIndexList.Count > 8)
                {
                    // 贡献度按照从大到小排序，取前N个
                    List<byte> listTemp = list.ToList();
                    // Sorts a copy of the weights in descending order so that listTemp[0..7] are
                    // the eight largest weights.
                    listTemp.Sort((left, right) =>
                    {
                        if (left < right)
                        {
                            return 1;
                        }
                        else if (left == right)
                        {
                            return 0;
                        }
                        else
                        {
                            return -1;
                        }
                    });// 按照贡献度降序
                    // Rebuilds the list in weight order: for each of the eight largest weights,
                    // every unused index with that weight is added until eight are held, so equal
                    // weights keep ascending index order. With weights [9,5,5,...] the list starts
                    // 0, then the two indexes holding 5.
                    textureIndexList.Clear();
                    for (int i = 0; i < 8; ++i)
                    {
                        for (int j = 0; j < list.Length; j++)
                        {
                            if (textureIndexList.Count >= 8)
                                break;
                            if (listTemp[i] == list[j] && !textureIndexList.Contains(j))
                            {
                                textureIndexList.Add(j);
                            }
                        }
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Uniform mode and null blend lists report length 1, matching the single entry of texture
        /// 0 that the default blend implies.
        /// </summary>
        public int GetBlendColorListLength(Vector3i v3iPos)
        {
            int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
            if (useDefaultIsoValue
                || blendColorsCube[blockIndex] == null)
            {
                return 1;
            }
            else
            {
                return blendColorsCube[blockIndex].Length;
            }
        }

        /// <summary>
        /// The default blend gives 255 to texture 0 and 0 to all others; indexes past the end of a
        /// stored list read as 0.
        /// </summary>
        public byte GetBlendColor(Vector3i v3iPos, int textureIndex)
        {
            int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
            if (useDefaultIsoValue
                || blendColorsCube[blockIndex] == null)
            {
                if (textureIndex != 0)
                    return 0;
                else
                    return MAX_BLEND_FACTOR;
            }
            else
            {
                if (textureIndex >= blendColorsCube[blockIndex].Length)
                {
                    return 0;
                }
                else
                {
                    return blendColorsCube[blockIndex][textureIndex];
                }
            }
        }

        /// <summary>
        /// With create false the shared default array or the stored array itself is returned, so
        /// such callers must only read it; create true clones only the default, never a stored
        /// list.
        /// </summary>
        byte[] GetBlendColorList(Vector3i v3iPos, bool create = true)
        {
            int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
            if (useDefaultIsoValue
                || blendColorsCube[blockIndex] == null)
            {
                return create ? (byte[])DEFAULT_BLEND_FACTOR_ARRAY.Clone() : DEFAULT_BLEND_FACTOR_ARRAY;
            }
            else
            {
                return blendColorsCube[blockIndex];
            }
        }

        /// <summary>
        /// Same lookup as GetBlendColor but scaled to 0..1, so a stored 128 gives 128/255, about
        /// 0.502.
        /// </summary>
        public float GetBlendFactor(Vector3i v3iPos, int textureIndex)
        {
            int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
            if(useDefaultIsoValue
                || blendColorsCube[blockIndex] == null)
            {
                if (textureIndex != 0)
                    return 0;
                else
                    return 1f;
            }
            else
            {
                if (textureIndex >= blendColorsCube[blockIndex].Length)
                {
                    return 0;
                }
                else
                {
                    return blendColorsCube[blockIndex][textureIndex] / (float)MAX_BLEND_FACTOR;
                }
            }
        }

        public int GetTextureIndex(Vector3i v3iPos)
        {
            if (useDefaultIsoValue)
            {
                return 0;
            }
            else
            {
                return textureIndexCube[GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z)];
            }
        }

        /// <summary>
        /// Uniform mode always reports not dirty, because no per-block flags exist.
        /// </summary>
        public KeyValuePair<float, bool> GetIsoValueDirtyPair(Vector3i v3iPos)
        {
            if (useDefaultIsoValue)
            {
                return new KeyValuePair<float, bool>(defaultIsoValue, false);
            }
            else
            {
                int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
                return new KeyValuePair<float, bool>(isoValueCube[blockIndex], dirtyCube[blockIndex]);
            }
        }

        #endregion

        #region 修改方格数据

        /// <summary>
        /// Writes iso and texture and marks the block dirty but keeps any stored blend list. In
        /// uniform mode, a value approximately equal to the uniform iso changes nothing, and the
        /// texture index is dropped too.
        /// </summary>
        public void InitBlock(Vector3i v3iPos, float isoValue, int textureIndex)
        {
            if (useDefaultIsoValue)
            {
                if (!Mathf.Approximately(isoValue, defaultIsoValue))
                {
                    CreateBlockArray();
                }
            }
            if (!useDefaultIsoValue)
            {
                int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
                isoValueCube[blockIndex] = isoValue;
                textureIndexCube[blockIndex] = textureIndex;
                dirtyCube[blockIndex] = true;
            }
        }

        /// <summary>
        /// Like InitBlock, but also resets the blend list to null, so the block goes back to the
        /// default blend.
        /// </summary>
        public void UpdateBlock(Vector3i v3iPos, float isoValue, int textureIndex)
        {
            if (useDefaultIsoValue)
            {
                if (!Mathf.Approximately(isoValue, defaultIsoValue))
                {
                    CreateBlockArray();
                }
            }
            if (!useDefaultIsoValue)
            {
                int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
                isoValueCube[blockIndex] = isoValue;
                textureIndexCube[blockIndex] = textureIndex;
                blendColorsCube[blockIndex] = null;
                dirtyCube[blockIndex] = true;
            }
        }

        /// <summary>
        /// Always leaves uniform mode, since blend colors can only be kept per block.
        /// </summary>
        public void UpdateBlock(Vector3i v3iPos, float isoValue, int textureIndex, byte[] blendColors)
        {
            if (useDefaultIsoValue)
            {
                CreateBlockArray();
            }
            int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
            isoValueCube[blockIndex] = isoValue;
            textureIndexCube[blockIndex] = textureIndex;
            ReplaceBlendColorArray(blockIndex, blendColors);
            dirtyCube[blockIndex] = true;
        }

        /// <summary>
        /// Raises one texture's weight at a position by strength, taken as a fraction of the
        /// current total, and rescales the others so the total stays near 255. Returns false for a
        /// negative index or when that texture's current factor is already at or above
        /// Block.BlendUpperLimit.
        /// </summary>
        public bool AddBlendFactor(Vector3i v3iPos, int textureIndex, float strength)
        {
            if (textureIndex < 0)
            {
                return false;
            }
            if (useDefaultIsoValue)
            {
                CreateBlockArray();
            }
            int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);

            byte[] newBlendColors = null;
            int colorSum = 0;
            if (blendColorsCube[blockIndex] == null)
            {
                // A block with no blend list has the implicit default: factor 1 for texture 0, 0
                // for all others.
                float oldFactor = textureIndex == 0 ? 1 : 0;
                if (oldFactor >= Block.BlendUpperLimit)
                {
                    return false;
                }
                else
                {
                    // Rounds the new length up to a whole multiple of MaterialMgr.TexturePerDraw;
                    // with 4 per draw and texture index 5, ceil(6/4) * 4 = 8 entries.
                    int maxLength = Mathf.CeilToInt((float)(textureIndex + 1) / MaterialMgr.TexturePerDraw) * MaterialMgr.TexturePerDraw;
                    newBlendColors = new byte[maxLength];
                    newBlendColors[0] = MAX_BLEND_FACTOR;
                    for (int i = 1; i < maxLength; ++i)
                    {
                        newBlendColors[i] = 0;
                    }
                    colorSum += MAX_BLEND_FACTOR;
                }
            }
            else
            {
                // When the index lies beyond the stored list, its old factor is 0 and the list
                // grows to the next multiple of TexturePerDraw; otherwise the new array keeps the
                // old length.
                if (textureIndex >= blendColorsCube[blockIndex].Length)
                {
                    float oldFactor = 0;
                    if (oldFactor >= Block.BlendUpperLimit)
                    {
                        return false;
                    }
                    else
                    {
                        int maxLength = Mathf.CeilToInt((float)(textureIndex + 1) / MaterialMgr.TexturePerDraw) * MaterialMgr.TexturePerDraw;
                        newBlendColors = new byte[maxLength];
                    }
                }
                else
                {
                    float oldFactor = blendColorsCube[blockIndex][textureIndex] / (float)MAX_BLEND_FACTOR;
                    if (oldFactor >= Block.BlendUpperLimit)
                    {
                        return false;
                    }
                    else
                    {
                        newBlendColors = new byte[blendColorsCube[blockIndex].Length];
                    }
                }

                // Copies the old weights into the new array and totals them, so colorSum is the
                // stored total, which may differ from 255.
                for (int i = 0; i < blendColorsCube[blockIndex].Length; ++i)
                {
                    newBlendColors[i] = blendColorsCube[blockIndex][i];
                    colorSum += newBlendColors[i];
                }
                for (int i = blendColorsCube[blockIndex].Length; i < newBlendColors.Length; ++i)
                {
                    newBlendColors[i] = 0;
                }
            }

            // With no weight anywhere there is nothing to rescale, so the target simply gets
            // strength clamped to the upper limit, in 0..255 steps, rounded up.
            if (colorSum == 0)
            {
                newBlendColors[textureIndex] = (byte)Mathf.CeilToInt(Mathf.Clamp(strength, 0, Block.BlendUpperLimit) * MAX_BLEND_FACTOR);
            }
            else
            {
                // 提升贡献的材质笔刷，并重新归一化（保证总贡献值为255）
                float newAdd = Mathf.Clamp(newBlendColors[textureIndex] + strength * colorSum, 0, Block.BlendUpperLimit * colorSum);
                // Worked example, limit not reached: weights [255,0,0,0], index 1, strength 0.2
                // give newAdd 51, newRest 204, oldRest 255, ratio 0.8, so index 0 becomes 204 and
                // index 1 becomes 51. The factor 255/colorSum also rescales a total other than
                // 255.
                float newRest = colorSum - newAdd;
                int oldRest = colorSum - newBlendColors[textureIndex];
                // oldRest is 0 when the target already holds all the weight; the other weights are
                // then all zero, so a ratio of 0 changes nothing.
                float ratio = oldRest == 0 ? 0 : newRest / oldRest;
                ratio *= (float)MAX_BLEND_FACTOR / colorSum;
                for (int i = 0; i < newBlendColors.Length; ++i)
                {
                    // Scaling truncates each byte, so the total can end a few units below 255.
                    newBlendColors[i] = (byte)(newBlendColors[i] * ratio);
                }
                // The target is set after the loop, overwriting the value the loop scaled.
                newBlendColors[textureIndex] = (byte)((newAdd * MAX_BLEND_FACTOR) / colorSum);
            }

            blendColorsCube[blockIndex] = newBlendColors;
            dirtyCube[blockIndex] = true;
            return true;
        }

        /// <summary>
        /// Adds addValue and clamps the result to −1..1, but only when it moves toward a bound not
        /// yet reached. From 0.9, adding 0.3 gives 1.0 and returns true; from 1.0, adding 0.3
        /// returns false and changes nothing, not even the texture index.
        /// </summary>
        public bool AddIsoValue(Vector3i v3iPos, float addValue, int textureIndex)
        {
            if (useDefaultIsoValue)
            {
                CreateBlockArray();
            }
            int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
            float oldIso = isoValueCube[blockIndex];
            if ((addValue < 0 && oldIso > -DEFAULT_ISO_VALUE) || (addValue > 0 && oldIso < DEFAULT_ISO_VALUE))
            {
                isoValueCube[blockIndex] = Mathf.Clamp(oldIso + addValue, -DEFAULT_ISO_VALUE, DEFAULT_ISO_VALUE);
                textureIndexCube[blockIndex] = textureIndex;
                dirtyCube[blockIndex] = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Nothing to clear in uniform mode, which keeps no dirty flags.
        /// </summary>
        public void SetDirtyFalse(Vector3i v3iPos)
        {
            if(useDefaultIsoValue)
            {
                
            }
            else
            {
                dirtyCube[GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z)] = false;
            }
        }

        /// <summary>
        /// Does not leave uniform mode and does not set the dirty flag, so in uniform mode the
        /// index is dropped.
        /// </summary>
        public void SetTextureIndex(Vector3i v3iPos, int textureIndex)
        {
            if (useDefaultIsoValue)
            {

            }
            else
            {
                textureIndexCube[GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z)] = textureIndex;
            }
        }

        /// <summary>
        /// A textureIndex of −1 leaves the stored index alone. Only a change in iso marks the block
        /// dirty and returns true; a texture change alone returns false.
        /// </summary>
        public bool SetBlock(Vector3i v3iPos, float isoValue, int textureIndex)
        {
            if (useDefaultIsoValue)
            {
                if (!Mathf.Approximately(isoValue, defaultIsoValue))
                {
                    CreateBlockArray();
                }
            }
            if (!useDefaultIsoValue)
            {
                bool bDirty = false;
                int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
                if (!Mathf.Approximately(isoValue, isoValueCube[blockIndex]))
                {
                    isoValueCube[blockIndex] = isoValue;
                    bDirty = true;
                }

                if (textureIndex != -1)
                {
                    textureIndexCube[blockIndex] = textureIndex;
                }

                if (bDirty)
                {
                    dirtyCube[blockIndex] = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Always leaves uniform mode. Iso is compared exactly, unlike the approximate check in the
        /// other SetBlock, and any change to iso or blend list returns true.
        /// </summary>
        public bool SetBlock(Vector3i v3iPos, BlockData blockData)
        {
            if (useDefaultIsoValue)
            {
                CreateBlockArray();
            }
            if (!useDefaultIsoValue)
            {
                bool bDirty = false;
                int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
                if (isoValueCube[blockIndex] != blockData.isoValue)
                {
                    isoValueCube[blockIndex] = blockData.isoValue;
                    bDirty = true;
                }
                textureIndexCube[blockIndex] = blockData.nTextureIndex;
                if (CheckAndSetBlendColorArray(blockIndex, blockData.blendColorList))
                {
                    bDirty = true;
                }
                if (bDirty)
                {
                    dirtyCube[blockIndex] = true;
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Empties a block: iso becomes DEFAULT_ISO_VALUE and the blend list goes back to the
        /// default; the texture index is not touched. Returns true only when something changed.
        /// </summary>
        public bool SetBlockNull(Vector3i v3iPos)
        {
            if (useDefaultIsoValue)
            {
                // A uniform chunk already at DEFAULT_ISO_VALUE is empty everywhere, so only a
                // different uniform value needs per-block storage.
                if (!Mathf.Approximately(defaultIsoValue, DEFAULT_ISO_VALUE))
                {
                    CreateBlockArray();
                    int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
                    isoValueCube[blockIndex] = DEFAULT_ISO_VALUE;
                    dirtyCube[blockIndex] = true;
                    return true;
                }
            }
            else
            {
                int blockIndex = GetBlockIndex(v3iPos.x, v3iPos.y, v3iPos.z);
                bool bDirty = false;
                if (!Mathf.Approximately(isoValueCube[blockIndex], DEFAULT_ISO_VALUE))
                {
                    isoValueCube[blockIndex] = DEFAULT_ISO_VALUE;
                    bDirty = true;
                }
                if (blendColorsCube[blockIndex] != null)
                {
                    blendColorsCube[blockIndex] = null;
                    bDirty = true;
                }
                if (bDirty)
                {
                    dirtyCube[blockIndex] = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Forwards to the coordinate overload below.
        /// </summary>
        public void SetBlock(Vector3i v3iPos, Block block)
        {
            SetBlock(v3iPos.x, v3iPos.y, v3iPos.z, block);
        }

        /// <summary>
        /// block为null代表空方格
        /// </summary>
        public void SetBlock(int x, int y, int z, Block block)
        {
            // A non-null block always needs per-block storage; a null block needs it only when the
            // uniform value is not already the empty value.
            if (useDefaultIsoValue)
            {
                if ((block == null && !Mathf.Approximately(defaultIsoValue, DEFAULT_ISO_VALUE)) ||
                    (block != null))
                {
                    CreateBlockArray();
                }
            }
            if (!useDefaultIsoValue)
            {
                int blockIndex = GetBlockIndex(x, y, z);
                // Empty blocks go through SetBlockNull, which sets its own dirty flag and return
                // value.
                if (block == null)
                {
                    SetBlockNull(new Vector3i(x, y, z));
                    return;
                }
                isoValueCube[blockIndex] = block.isoValue;
                textureIndexCube[blockIndex] = block.m_nTextureIndex;
                // Keeps the block's own blend array rather than a copy, and takes the dirty flag
                // from the block instead of setting it.
                ReplaceBlendColorArray(blockIndex, block.blendColorList);
                dirtyCube[blockIndex] = block.Dirty;
            }
        }

        /// <summary>
        /// Keeps the given array unless it is the default pattern: weight only at index 0 and zero
        /// elsewhere, which is stored as null. So [255,0,0] and [200,0,0] both become null, while
        /// [0,255] and [10,5] are kept. The caller's array itself is stored.
        /// </summary>
        void ReplaceBlendColorArray(int index, byte[] blendColors)
        {
            if (blendColors[0] == 0)
            {
                blendColorsCube[index] = blendColors;
                return;
            }
            for (int i = 1; i < blendColors.Length; ++i)
            {
                if (blendColors[i] > 0)
                {
                    blendColorsCube[index] = blendColors;
                    return;
                }
            }
            blendColorsCube[index] = null;
        }

        /// <summary>
        /// Stores a clone when the blend changes and reports whether it did. With no stored list,
        /// the default pattern (as in ReplaceBlendColorArray) counts as no change; with a stored
        /// list, any difference in contents or length counts, and the clone is stored even if it is
        /// the default pattern.
        /// </summary>
        bool CheckAndSetBlendColorArray(int index, byte[] blendColors)
        {
            byte[] oldBlendColors = blendColorsCube[index];
            if (oldBlendColors == null)
            {
                if (blendColors[0] == 0)
                {
                    blendColorsCube[index] = (byte[])blendColors.Clone();
                    return true;
                }
                for (int i = 1; i < blendColors.Length; ++i)
                {
                    if (blendColors[i] > 0)
                    {
                        blendColorsCube[index] = (byte[])blendColors.Clone();
                        return true;
                    }
                }
            }
            else
            {
                if (!oldBlendColors.SequenceEqual(blendColors))
                {
                    blendColorsCube[index] = (byte[])blendColors.Clone();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves texture oldIndex's weight to newIndex in every block of the chunk, capping the sum
        /// at 255. Returns false when the indexes match, or when a uniform chunk has nothing at
        /// oldIndex; otherwise it returns true even if no block held that texture.
        /// </summary>
        internal bool MoveChunkBlend(int oldIndex, int newIndex)
        {
            if (oldIndex == newIndex)
            {
                return false;
            }
            // A null blend array means uniform mode, where every block weights only texture 0, so
            // only moving index 0 changes anything.
            if (blendColorsCube == null)
            {
                if (oldIndex != 0)
                {
                    return false;
                }
                else
                {
                    CreateBlockArray();
                }
            }
            for (int i = 0; i < blendColorsCube.Length; ++i)
            {
                byte[] blendColors = blendColorsCube[i];
                if (blendColors == null)
                {
                    // A null blend list is the implicit full weight on texture 0, so moving 0
                    // gives it a new list of length newIndex + 1 with 255 at newIndex.
                    if (oldIndex == 0)
                    {
                        blendColorsCube[i] = new byte[newIndex + 1];
                        for (int j = 0; j < newIndex; ++j)
                        {
                            blendColorsCube[i][j] = 0;
                        }
                        blendColorsCube[i][newIndex] = MAX_BLEND_FACTOR;
                        dirtyCube[i] = true;
                    }
                }
                else if (blendColors.Length > oldIndex)
                {
                    // The list grows to newIndex + 1 when needed: [100,155] moving 1 to 3 becomes
                    // [100,155,0,0] and then [100,0,0,155]. Lists too short to hold oldIndex are
                    // left alone.
                    if (blendColors.Length <= newIndex)
                    {
                        byte[] newBlendColors = new byte[newIndex + 1];
                        blendColors.CopyTo(newBlendColors, 0);
                        for (int j = blendColors.Length; j < newBlendColors.Length; ++j)
                        {
                            newBlendColors[j] = 0;
                        }
                        blendColorsCube[i] = newBlendColors;
                        blendColors = newBlendColors;
                    }
                    byte curve = blendColors[oldIndex];
                    blendColors[oldIndex] = 0;
                    blendColors[newIndex] = (byte)Mathf.Min(blendColors[newIndex] + curve, MAX_BLEND_FACTOR);
                    dirtyCube[i] = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Same move as MoveChunkBlend, but only at the listed positions and for several source
        /// indexes, each merged into newIndex in turn.
        /// </summary>
        internal bool MoveBlocksBlend(List<Vector3i> v3iPosList, List<int> oldIndexes, int newIndex)
        {
            if (oldIndexes == null || oldIndexes.Count == 0)
            {
                return false;
            }
            if (blendColorsCube == null)
            {
                // In uniform mode, only a move from texture 0 can change anything.
                if (oldIndexes.FindIndex(oldIndex => oldIndex == 0) == -1)
                {
                    return false;
                }
                else
                {
                    CreateBlockArray();
                }
            }
            foreach (var v3i in v3iPosList)
            {
                int blockIndex = GetBlockIndex(v3i.x, v3i.y, v3i.z);
                byte[] blendColors = blendColorsCube[blockIndex];
                // A null list gets full weight at newIndex when 0 is among the sources; the other
                // sources are then skipped for that block, since its only weight was on texture 0.
                if (blendColors == null)
                {
                    if (oldIndexes.Contains(0))
                    {
                        blendColorsCube[blockIndex] = new byte[newIndex + 1];
                        for (int j = 0; j < newIndex; ++j)
                        {
                            blendColorsCube[blockIndex][j] = 0;
                        }
                        blendColorsCube[blockIndex][newIndex] = MAX_BLEND_FACTOR;
                        dirtyCube[blockIndex] = true;
                    }
                }
                else
                    foreach (int oldIndex in oldIndexes)
                    {
                        if (blendColors.Length > oldIndex)
                        {
                            if (blendColors.Length <= newIndex)
                            {
                                byte[] newBlendColors = new byte[newIndex + 1];
                                blendColors.CopyTo(newBlendColors, 0);
                                for (int j = blendColors.Length; j < newBlendColors.Length; ++j)
                                {
                                    newBlendColors[j] = 0;
                                }
                                blendColorsCube[blockIndex] = newBlendColors;
                                blendColors = newBlendColors;
                            }
                            // When newIndex itself is in oldIndexes, that step reads, zeroes and
                            // adds back the same entry, leaving it unchanged.
                            byte curve = blendColors[oldIndex];
                            blendColors[oldIndex] = 0;
                            blendColors[newIndex] = (byte)Mathf.Min(blendColors[newIndex] + curve, MAX_BLEND_FACTOR);
                            dirtyCube[blockIndex] = true;
                        }
                    }
            }
            return true;
        }

        /// <summary>
        /// Interpolates the blend weights of two positions by t, which Mathf.Lerp clamps to 0..1,
        /// and normalizes the result to sum to 1; a null chunk counts as the default blend. With
        /// [255] and [0,255] at t 0.25 the raw values are 191.25 and 63.75, which become 0.75 and
        /// 0.25.
        /// </summary>
        internal static void ComputeBlendFactors(KeyValuePair<Chunk, Vector3i> pair1,
            KeyValuePair<Chunk, Vector3i> pair2, float t, ref float[] blendFactors)
        {
            // Reads without cloning, so neither list may be written here.
            byte[] blendList1 = pair1.Key == null ? DEFAULT_BLEND_FACTOR_ARRAY : pair1.Key.chunkData.GetBlendColorList(pair1.Value, false);
            byte[] blendList2 = pair2.Key == null ? DEFAULT_BLEND_FACTOR_ARRAY : pair2.Key.chunkData.GetBlendColorList(pair2.Value, false);
            int blendLength1 = blendList1.Length;
            int blendLength2 = blendList2.Length;

            int shortLen = Mathf.Min(blendLength1, blendLength2);   // 重叠部分
            int longLen = Mathf.Max(blendLength1, blendLength2);    // 超出部分
            // Reuses the caller's array when its length already fits; the length is at least
            // MaterialMgr.Instance.MaxBlendCount, and entries past both lists are zeroed at the
            // end.
            int factorLen = Mathf.Max(longLen, MaterialMgr.Instance.MaxBlendCount);
            if (blendFactors == null || blendFactors.Length != factorLen)
                blendFactors = new float[factorLen];

            float sum = 0f;
            for (int i = 0; i < shortLen; ++i)  // 两者重叠部分
            {
                blendFactors[i] = Mathf.Lerp(blendList1[i], blendList2[i], t);
                sum += blendFactors[i];
            }
            // At most one of these two loops runs, filling the entries only the longer list has,
            // with the shorter side taken as 0.
            for (int i = blendLength2; i < blendLength1; ++i)	// 1长
            {
                blendFactors[i] = Mathf.Lerp(blendList1[i], 0, t);
                sum += blendFactors[i];
            }
            for (int i = blendLength1; i < blendLength2; ++i)	// 2长
            {
                blendFactors[i] = Mathf.Lerp(0, blendList2[i], t);
                sum += blendFactors[i];
            }
            // A total under 0.01, for example two all-zero lists, is left unscaled rather than
            // divided by nearly zero.
            float _sum = sum < 0.01f ? 1f : (1f / sum);
            for (int i = 0; i < longLen; i++)
            {
                blendFactors[i] *= _sum;
            }
            for (int i = longLen; i < blendFactors.Length; i++)
            {
                blendFactors[i] = 0f;
            }
        }

        #endregion
    }
}
