/*
 * Raises or digs voxel terrain under a sphere or box brush. DoBrush fills the inherited
 * blockHeightDict with a weight for each block from GetEffectBlock, hands over to the base class,
 * and then empties the dictionary. Do runs NormalBuild twice. The first pass only collects the
 * affected chunks, so the recorder gets them before anything changes, and the second pass changes
 * the iso values. The chunks are then recorded again, and the voxel map, the chunk cache,
 * decorations and instanced decorations are updated. Blocks that CheckMapSizeLimit rejects or that
 * lie in a locked area are left unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 体素地形的隆起/挖掘笔刷（球形或方形）
    /// </summary>
    public class VoxelTerrainNormalBrushImpl : VoxelTerrainNormalBaseImpl
    {
        protected bool dig;

        public VoxelTerrainNormalBrushImpl(Vector3i position, Vector3 size, BrushShape brushShape, bool dig) : base(position, size)
        {
            this.brushShape = brushShape;
            this.dig = dig;
        }

        public override void DoBrush(VoxelTerrain voxelTerrain, IActionRecorder actionRecorder, float fIsovalueDelta, int nTextureIndex)
        {
            //笔刷范围内的体素块及其强度（球形由中心向边缘线性衰减）
            blockHeightDict.Clear();
            // Brush radius in blocks is half the brush width over the block size: size.x 8 with
            // BlockSize 2 gives 2.
            float brushRadius = 0.5f * size.x / VoxelMap.BlockSize;
            foreach (Vector3i blockPos in GetEffectBlock(brushNormal, dig ? ActionDataType.Dig : ActionDataType.Build))
            {
                // A sphere's weight falls linearly with the distance from position. With radius 2,
                // a block 1 away gets 0.5 and a block on the rim gets 0. A box gives every block a
                // weight of 1.
                blockHeightDict[blockPos] = brushShape == BrushShape.Sphere ? 1 - position.Distance(blockPos) / brushRadius : 1f;
            }

            base.DoBrush(voxelTerrain, actionRecorder, fIsovalueDelta, nTextureIndex);
            // Cleared again so that no weights from this stroke are left over for the next one.
            blockHeightDict.Clear();
        }

        protected override void Do(VoxelTerrain voxelTerrain, IActionRecorder actionRecorder, float fIsovalueDelta, int nTextureIndex)
        {
            isovalueToAdd = fIsovalueDelta;
            m_nTextureIndex = nTextureIndex;
            // This pass only records the affected chunks, so AddDragActionBefore is called before
            // any iso value changes. If the two passes were swapped, the recorded before-state
            // would already hold the edit.
            NormalBuild(voxelTerrain, true);
            actionRecorder.AddDragActionBefore(AffectedChunkPosSet);
            NormalBuild(voxelTerrain, false);
            actionRecorder.AddDragActionAfter(AffectedChunkPosSet);
            voxelTerrain.UpdateVoxelMap();
            dictChunkBlockCache.Clear();

            DealEffctDecoration(voxelTerrain, actionRecorder);
            UpdateGPUInstanceDec(brushShape);
        }

        private void NormalBuild(VoxelTerrain voxelTerrain, bool onlyGetAffectedChunk)
        {
            Vector3i min = Vector3i.zero;
            Vector3i max = Vector3i.zero;
            voxelTerrain.GetTerrainExtension(ref min, ref max);
            List<Bounds> lockBoundsList = AreaLockBoundsData.GetInatance.GetLockAreaBounds();

            foreach (KeyValuePair<Vector3i, float> pair in blockHeightDict)
            {
                Vector3i blockPos = pair.Key;
                Vector3i chunkPos = VoxelMap.BlockPosToChunkPos(blockPos);
                Vector3i localBlockPos = VoxelMap.BlockPosToLocalBlockPos(blockPos);
                //地图大小限制
                if (CheckMapSizeLimit(voxelTerrain, chunkPos, blockPos.y, min, max))
                {
                    continue;
                }

                // This runs in both passes and before the lock check, so chunks holding locked
                // blocks still count as affected.
                AddAffectedChunk(chunkPos, localBlockPos);
                if (onlyGetAffectedChunk)
                {
                    continue;
                }

                //锁定区域内数据不做改动
                bool isInLockArea = false;
                for (int i = 0; i < lockBoundsList.Count; i++)
                {
                    if (IsInBounds(blockPos, lockBoundsList[i]))
                    {
                        isInLockArea = true;
                    }
                }
                if (isInLockArea)
                {
                    continue;
                }

                // Blocks on the terrain's minimum x or minimum z edge get isovalueToAdd set
                // outright instead of a weighted addition.
                if (blockPos.x == min.x || blockPos.z == min.z)
                {
                    voxelTerrain.SetBlockIsoValue(chunkPos, localBlockPos, isovalueToAdd, m_nTextureIndex);
                }
                else
                {
                    //iso小于0为实心：隆起减少，挖掘增加
                    float fv = isovalueToAdd * pair.Value;
                    // The change is weighted: a delta of 0.2 at weight 0.5 gives 0.1, which is
                    // subtracted when building and added when digging.
                    voxelTerrain.AddBlockIsoValue(chunkPos, localBlockPos, dig ? fv : -fv, m_nTextureIndex);
                }
            }
        }
    }
}
