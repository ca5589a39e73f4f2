/*
 * Flattens voxel terrain toward a horizontal plane that passes through the hit block, raised by
 * twice the brush height, over a cube or sphere region. Do runs FlattenBuild twice. The first run
 * only collects the touched chunks into dictChunkBlockCache so AddDragActionBefore can snapshot
 * them. The second run changes the isovalues, and AddDragActionAfter then records the same chunk
 * set. The cache is cleared after the voxel map updates, so each stroke starts empty. DoBrush then
 * refreshes roads and the connected-area blocks using a Horizontal footprint.
 */
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore.Script.Road;

namespace VoxelTerrainCore {
    public class VoxelTerrainHorizontalBrushImpl : VoxelTerrainNormalBaseImpl {
        private float m_brushHeight;

        /// <summary>
        /// World-space hit point; it is floored to a block position to set the flatten plane.
        /// </summary>
        private Vector3 m_hitPos;

        public VoxelTerrainHorizontalBrushImpl(Vector3i position, Vector3 size, BrushShape brushShape, float brushHeight,
            Vector3 hitPos) : base(position, size) {
            this.brushShape = brushShape;
            m_brushHeight = brushHeight;
            m_hitPos = hitPos;
        }

        public override void DoBrush(VoxelTerrain voxelTerrain, IActionRecorder actionRecorder, float fIsovalueDelta,
            int nTextureIndex) {
            Do(voxelTerrain, actionRecorder, fIsovalueDelta, nTextureIndex);
            RoadManager.GetInstance()?.UpdateRoad();
            ConnectedArea._Instance._currentBlocks = GetEffectBlock(brushNormal, ActionDataType.Horizontal);
        }

        protected override void Do(VoxelTerrain voxelTerrain, IActionRecorder actionRecorder, float fIsovalueDelta,
            int nTextureIndex) {
            isovalueToAdd = fIsovalueDelta;
            m_nTextureIndex = nTextureIndex;
            // The pass with onlyGetAffectedChunk true modifies nothing, so the "before" record
            // covers exactly the chunks the next pass will edit.
            FlattenBuild(voxelTerrain, true);
            actionRecorder.AddDragActionBefore(AffectedChunkPosSet);
            FlattenBuild(voxelTerrain, false);
            actionRecorder.AddDragActionAfter(AffectedChunkPosSet);
            voxelTerrain.UpdateVoxelMap();
            // The affected-chunk set must be cleared here, or chunks from this stroke would carry
            // into the next stroke's undo record.
            dictChunkBlockCache.Clear();

            DealEffctDecoration(voxelTerrain, actionRecorder);
            UpdateGPUInstanceDec(brushShape);
        }

        private void FlattenBuild(VoxelTerrain voxelTerrain, bool onlyGetAffectedChunk) {
            Vector3i start = Vector3i.zero;
            Vector3i end = Vector3i.zero;
            // The sphere radius in blocks is half of size.x, rounded; if size.x spans 8 blocks,
            // the radius is 4 and radius² is 16.
            int brushRadius = Mathf.RoundToInt(size.x / 2 / VoxelMap.BlockSize);
            int brushRadius2 = brushRadius * brushRadius;
            //获取范围内的chunk
            if (brushShape == BrushShape.Cube) {
                // The cube uses per-axis half sizes; the sphere below uses a cubic box of
                // brushRadius, which the distance test then trims.
                GetEffectRange(out start, out end);
            } else if (brushShape == BrushShape.Sphere) {
                start = position - brushRadius * Vector3i.one;
                end = position + brushRadius * Vector3i.one;
            }

            Vector3i min = new Vector3i(0, 0, 0);
            Vector3i max = new Vector3i(0, 0, 0);
            voxelTerrain.GetTerrainExtension(ref min, ref max);

            // Target level: the hit block lifted by 2·brushHeight blocks along y (the brush height
            // is truncated to int first).
            Vector3i brushPos = VoxelMap.WorldPosToBlockPosFloor(m_hitPos) +
                                Vector3i.up * 2 * (int)m_brushHeight;
            for (int bx = start.x; bx <= end.x; bx++) {
                for (int by = start.y; by <= end.y; by++) {
                    for (int bz = start.z; bz <= end.z; bz++) {
                        Vector3i blockPos = new Vector3i(bx, by, bz);
                        // The sphere test compares squared distances, so no square root is needed
                        // per block.
                        if (brushShape == BrushShape.Cube || position.DistanceSquared(blockPos) <= brushRadius2) {
                            Vector3i curChunkPos = VoxelMap.BlockPosToChunkPos(blockPos);
                            Vector3i localBlockPos = VoxelMap.BlockPosToLocalBlockPos(blockPos);
                            //地图大小限制
                            bool outMap = CheckMapSizeLimit(voxelTerrain, curChunkPos, by, min, max);
                            // Blocks in chunks outside the terrain's chunk range, or outside the
                            // world's y extent, are skipped in both passes.
                            if (outMap) {
                                continue;
                            }

                            //获取受影响的chunk
                            AddAffectedChunk(curChunkPos, localBlockPos);
                            // Both passes record the block, so the chunk keys match between the
                            // before and after records.
                            if (!onlyGetAffectedChunk) {
                                //解锁区域内数据不做改动，确保四周平坦
                                List<Bounds> bounds = AreaLockBoundsData.GetInatance.GetLockAreaBounds();
                                // Blocks inside any locked area's bounds are left unchanged so
                                // that the ground around those areas stays flat.
                                bool isInLockArea = false;
                                for (int i = 0; i < bounds.Count; ++i) {
                                    if (IsInBounds(blockPos, bounds[i]))
                                        isInLockArea = true;
                                }

                                if (isInLockArea == false) {
                                    // Only strictly interior x and z columns are edited, so the
                                    // outermost columns are recorded but never changed; y has no
                                    // such limit.
                                    if (bx > start.x && bx < end.x && bz > start.z && bz < end.z) {
                                        float bufferCoef = position.Distance(blockPos);
                                        // Blocks above the plane get +isovalueToAdd and blocks at
                                        // or below it get the negative; for a sphere the amount
                                        // fades linearly, so distance 2 with radius 4 halves it.
                                        var fv = blockPos.y > brushPos.y ? isovalueToAdd : -isovalueToAdd;
                                        if (brushShape == BrushShape.Sphere) {
                                            fv *= 1 - bufferCoef / brushRadius;
                                        }

                                        // Blocks on the terrain's minimum x or z edge are set to
                                        // the unscaled delta instead of having it added.
                                        if (bx == min.x || bz == min.z) {
                                            voxelTerrain.SetBlockIsoValue(curChunkPos, localBlockPos, isovalueToAdd,
                                                m_nTextureIndex);
                                        } else {
                                            //计算值
                                            if (blockPos.y > brushPos.y) {
                                                // Both height branches add the signed and scaled fv;
                                                // the sign was already chosen from the same
                                                // comparison.
                                                voxelTerrain.AddBlockIsoValue(curChunkPos, localBlockPos, fv,
                                                    m_nTextureIndex);
                                            } else if (blockPos.y <= brushPos.y) {
                                                voxelTerrain.AddBlockIsoValue(curChunkPos, localBlockPos, fv,
                                                    m_nTextureIndex);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an inclusive block box around position. For a cube, each half-extent is half
        /// that axis's size in blocks, rounded, so 6 blocks gives ±3, which spans 7 blocks. For a
        /// sphere, it is the full size.x in blocks plus 2 on every axis.
        /// </summary>
        void GetEffectRange(out Vector3i start, out Vector3i end) {
            start = Vector3i.zero;
            end = Vector3i.zero;
            if (brushShape == BrushShape.Cube) {
                var sx = Mathf.RoundToInt(0.5f * (size.x / VoxelMap.BlockSize));
                var sz = Mathf.RoundToInt(0.5f * (size.z / VoxelMap.BlockSize));
                var sy = Mathf.RoundToInt(0.5f * (size.y / VoxelMap.BlockSize));
                start = position - new Vector3i(sx, sy, sz);
                end = position + new Vector3i(sx, sy, sz);
            } else if (brushShape == BrushShape.Sphere) {
                int br = Mathf.RoundToInt(size.x / VoxelMap.BlockSize) + 2;
                start = position - br * Vector3i.one;
                end = position + br * Vector3i.one;
            }
        }
    }
}
