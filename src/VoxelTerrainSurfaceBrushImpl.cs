/*
 * Moves a voxel surface onto a plane through a raised hit point, over a cube or sphere footprint.
 * Do runs the chosen shape twice. The first pass only registers affected chunks for the
 * before-snapshot. The second writes each block's iso value from its signed distance to the plane.
 * After the after-snapshot, the map is rebuilt, the block cache cleared, decorations handled and
 * GPU instances updated. DoBrush then refreshes roads and marks lake blocks. The strength, derived
 * from the iso delta and the frame time, scales the sphere radius and the plane's lift.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class VoxelTerrainSurfaceBrushImpl : VoxelTerrainNormalBaseImpl
    {
        /// <summary>
        /// Point the plane passes through, before GetDistance lifts it.
        /// </summary>
        private Vector3 m_hitPos;
        /// <summary>
        /// Scaled by strength / 10 in GetDistance to lift the plane above m_hitPos.
        /// </summary>
        private float m_brushHeight;

        public VoxelTerrainSurfaceBrushImpl(Vector3i position, Vector3 size, BrushShape brushShape, float brushHeight, Vector3 hitPos, Vector3 normal) : base(position, size)
        {
            this.brushShape = brushShape;
            this.m_hitPos = hitPos;
            this.brushNormal = normal;
            this.m_brushHeight = brushHeight;
        }

        public override void DoBrush(VoxelTerrain voxelTerrain, IActionRecorder actionRecorder, float fIsovalueDelta, int nTextureIndex)
        {
            Do(voxelTerrain, actionRecorder, fIsovalueDelta, nTextureIndex);

            Script.Road.RoadManager.GetInstance()?.UpdateRoad();

            //湖标记位置
            ConnectedArea._Instance._currentBlocks = this.GetEffectBlock(this.brushNormal, ActionDataType.Surface, 0);

        }

        protected override void Do(VoxelTerrain voxelTerrain, IActionRecorder actionRecorder, float fIsovalueDelta, int nTextureIndex)
        {
            isovalueToAdd = fIsovalueDelta;
            m_nTextureIndex = nTextureIndex;
            if (brushShape == BrushShape.Cube)
            {
                SurfaceBuildForCube(voxelTerrain, true);
            }
            else if (brushShape == BrushShape.Sphere)
            {
                SurfaceBuildForSpere(voxelTerrain, true);

            }
            // The registering pass ran first, so this snapshot holds the untouched iso values.
            actionRecorder.AddDragActionBefore(AffectedChunkPosSet);
            if (brushShape == BrushShape.Cube)
            {
                SurfaceBuildForCube(voxelTerrain, false);
            }
            else if (brushShape == BrushShape.Sphere)
            {
                SurfaceBuildForSpere(voxelTerrain, false);

            }

            actionRecorder.AddDragActionAfter(AffectedChunkPosSet);
            voxelTerrain.UpdateVoxelMap(false, false);
            dictChunkBlockCache.Clear();
            DealEffctDecoration(voxelTerrain, actionRecorder);
            UpdateGPUInstanceDec(brushShape);
        }

        private void SurfaceBuildForCube(VoxelTerrain voxelTerrain, bool onlyGetAffectedChunk)
        {
            // Strength is the iso delta per second, e.g. 0.5 over a 0.05 s frame gives 10. At 10,
            // neither the sphere radius nor the brush height lift is rescaled.
            float surfaceStrength = isovalueToAdd / Time.deltaTime;
            Vector3i regionBoundsMin = Vector3i.zero;
            Vector3i regionBoundsMax = Vector3i.zero;
            //边界不做修改
            voxelTerrain.GetTerrainExtension(ref regionBoundsMin, ref regionBoundsMax);
            List<Vector3i> blocks = new List<Vector3i>();
            // When the brush sits in the hit point's own block, the box is built upright along the
            // normal; otherwise GetEffectBlock picks the blocks.
            if (position == VoxelMap.WorldPosToBlockPosFloor(m_hitPos))
            {
                blocks = GetEffectBlockForSurface(brushNormal, surfaceStrength);
            }
            else
            {
                blocks = this.GetEffectBlock(this.brushNormal, ActionDataType.Surface, surfaceStrength);
            }

            foreach (var blockPos in blocks)
            {
                Vector3i chunkPos = VoxelMap.BlockPosToChunkPos(blockPos);
                Vector3i blockPosInChunk = VoxelMap.BlockPosToLocalBlockPos(blockPos);

                // Blocks past the size limit are neither registered nor written.
                if (CheckMapSizeLimit(voxelTerrain, chunkPos, blockPos.y, regionBoundsMin, regionBoundsMax))
                {
                    continue;
                }
                AddAffectedChunk(chunkPos, blockPosInChunk);

                if (!onlyGetAffectedChunk)
                {
                    List<Bounds> lockBoundsList = AreaLockBoundsData.GetInatance.GetLockAreaBounds();
                    bool isInLockArea = false;
                    for (int i = 0; i < lockBoundsList.Count; i++)
                    {
                        if (IsInBounds(blockPos, lockBoundsList[i]))
                        {
                            isInLockArea = true;
                        }
                    }
                    if (!isInLockArea)
                    {
                        // Blocks on the terrain's minimum x or z edge are set to isovalueToAdd
                        // outright and skip the plane test.
                        if (blockPos.x == regionBoundsMin.x || blockPos.z == regionBoundsMin.z)
                        {
                            voxelTerrain.SetBlockIsoValue(chunkPos, blockPosInChunk, isovalueToAdd, m_nTextureIndex);
                            continue;
                        }
                        // The signed distance to the lifted plane decides the value. A distance of
                        // 0.25 or more sets 1, -0.25 or less sets -1, and values in between scale
                        // linearly with distance over half a block. A distance of exactly 0 writes
                        // nothing.
                        float distance = GetDistance(VoxelMap.BlockPosToWorldPos(blockPos), surfaceStrength);
                        if (distance >= 0.25f)
                        {
                            voxelTerrain.SetBlockIsoValue(chunkPos, blockPosInChunk, 1, m_nTextureIndex);
                        }
                        else if (distance > -0.25f && distance < 0.25f && distance != 0)
                        {
                            float mark = distance / (VoxelMap.BlockSize / 2);
                            voxelTerrain.SetBlockIsoValue(chunkPos, blockPosInChunk, mark, m_nTextureIndex);

                        }
                        else if (distance <= -0.25f)
                        {
                            voxelTerrain.SetBlockIsoValue(chunkPos, blockPosInChunk, -1, m_nTextureIndex);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Builds a box of blocks around position: its half-width comes from GetRealRangeForCube,
        /// and it runs size.y in blocks from position.y upward. Every point is then rotated about
        /// position so the box's up axis follows normal. With normal straight up, FromToRotation
        /// gives the identity and the box stays axis-aligned.
        /// </summary>
        private List<Vector3i> GetEffectBlockForSurface(Vector3 normal, float surfaceStrength)
        {
            Vector3 minBounds = Vector3.zero;
            Vector3 maxBounds = Vector3.zero;
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up, normal);

            List<Vector3i> blockPosList = new List<Vector3i>();

            var xRange = 0.5f * (size.x / VoxelMap.BlockSize);
            var realHight = (size.y / VoxelMap.BlockSize);
            var xRealRange = GetRealRangeForCube((int)xRange, surfaceStrength);
            minBounds = (Vector3)position - new Vector3(xRealRange, 0, xRealRange);
            maxBounds = (Vector3)position + new Vector3(xRealRange, realHight, xRealRange);

            for (float x = minBounds.x; x <= maxBounds.x; x++)
            {
                for (float y = minBounds.y; y <= maxBounds.y; y++)
                {
                    for (float z = minBounds.z; z <= maxBounds.z; z++)
                    {
                        var pos = new Vector3(x, y, z);
                        pos = (rotation * (pos - (Vector3)position)) + (Vector3)position;
                        blockPosList.Add(Vector3ToVector3i(pos));
                    }
                }
            }
            return blockPosList;
        }
        /// <summary>
        /// Returns dot(n, current - start) / |n|, the signed distance from current to the plane
        /// through start with normal brushNormal. The result is positive on the side the normal
        /// points to, e.g. n (0, 1, 0), start y 2 and current y 2.5 give 0.5.
        /// </summary>
        protected float GetDistance(Vector3 current, float strength)
        {
            float realbrushHeight = m_brushHeight * strength / 10;
            // The lift is floored at 0.05, and an exact 0.25 becomes 0.24. Other values pass as
            // computed, e.g. m_brushHeight 2 at strength 5 gives 1.
            if (realbrushHeight <= 0.05)
            {
                realbrushHeight = 0.05f;
            }
            else if (realbrushHeight == 0.25f)
            {
                realbrushHeight = 0.24f;
            }
            var start = m_hitPos + Vector3.up * realbrushHeight;
            var fenzi = brushNormal.x * current.x + brushNormal.y * current.y + brushNormal.z * current.z - (brushNormal.x * start.x + brushNormal.y * start.y + brushNormal.z * start.z);
            var fenmu = Mathf.Sqrt(brushNormal.x * brushNormal.x + brushNormal.y * brushNormal.y + brushNormal.z * brushNormal.z);
            return (fenzi / fenmu);
        }

        private void SurfaceBuildForSpere(VoxelTerrain voxelTerrain, bool onlyGetAffectedChunk)
        {
            float surfaceStrength = isovalueToAdd / Time.deltaTime;
            Vector3i regionBoundsMin = new Vector3i(0, 0, 0);
            Vector3i regionBoundsMax = new Vector3i(0, 0, 0);
            //边界不做修改
            voxelTerrain.GetTerrainExtension(ref regionBoundsMin, ref regionBoundsMax);
            Vector3i effectPosMin = Vector3i.zero, effectPosMax = Vector3i.zero;

            // Base radius in blocks, rescaled by strength. The scan cube spans realRange on each
            // side of position.
            int range = Mathf.RoundToInt(size.x / 2f / VoxelMap.BlockSize);
            var realRange = GetRealRangeForSphere(range, surfaceStrength);
            int rangeSqr = realRange * realRange;
            effectPosMin = position - realRange * Vector3i.one;
            effectPosMax = position + realRange * (Vector3i.one);

            for (int x = effectPosMin.x; x <= effectPosMax.x; x++)
            {
                for (int z = effectPosMin.z; z <= effectPosMax.z; z++)
                {
                    for (int y = effectPosMin.y; y <= effectPosMax.y; y++)
                    {
                        var blockPos = new Vector3i(x, y, z);
                        // Only blocks inside the rescaled sphere are registered or written.
                        if (position.DistanceSquared(blockPos) <= rangeSqr)
                        {
                            Vector3i chunkPos = VoxelMap.BlockPosToChunkPos(blockPos);
                            Vector3i blockPosInChunk = VoxelMap.BlockPosToLocalBlockPos(blockPos);

                            if (CheckMapSizeLimit(voxelTerrain, chunkPos, y, regionBoundsMin, regionBoundsMax))
                            {
                                continue;
                            }
                            AddAffectedChunk(chunkPos, blockPosInChunk);

                            if (!onlyGetAffectedChunk)
                            {
                                List<Bounds> lockBoundsList = AreaLockBoundsData.GetInatance.GetLockAreaBounds();
                                bool isInLockArea = false;
                                for (int i = 0; i < lockBoundsList.Count; i++)
                                {
                                    if (IsInBounds(blockPos, lockBoundsList[i]))
                                    {
                                        isInLockArea = true;
                                    }
                                }
                                // Blocks on the scan cube's outer x or z faces are registered but
                                // not written.
                                if (!isInLockArea && x > effectPosMin.x && x < effectPosMax.x && z > effectPosMin.z && z < effectPosMax.z)
                                {
                                    if (x == regionBoundsMin.x || z == regionBoundsMin.z)
                                    {
                                        voxelTerrain.SetBlockIsoValue(chunkPos, blockPosInChunk, isovalueToAdd, m_nTextureIndex);
                                        continue;
                                    }
                                    float distance = GetDistance(VoxelMap.BlockPosToWorldPos(blockPos), surfaceStrength);
                                    if (distance >= 0.25f)
                                    {
                                        voxelTerrain.SetBlockIsoValue(chunkPos, blockPosInChunk, 1, m_nTextureIndex);
                                    }
                                    else if (distance > -0.25f && distance < 0.25f && distance != 0)
                                    {
                                        var mark = distance / (VoxelMap.BlockSize / 2);
                                        voxelTerrain.SetBlockIsoValue(chunkPos, blockPosInChunk, mark, m_nTextureIndex);

                                    }
                                    else if (distance <= -0.25f)
                                    {
                                        voxelTerrain.SetBlockIsoValue(chunkPos, blockPosInChunk, -1, m_nTextureIndex);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The area step cancels out, leaving range × sqrt(strength / 10) rounded half up. For
        /// example, range 4 gives 8 at strength 40, stays 4 at strength 10 and gives 2 at strength
        /// 2.5.
        /// </summary>
        protected int GetRealRangeForSphere(int range, float strength)
        {
            var area = range * range * Mathf.PI;
            var realStrength = strength / 10;
            var num = Mathf.Sqrt(area / Mathf.PI * realStrength);
            if (num - (int)num >= 0.5f)
            {
                range = (int)num + 1;
            }
            else
            {
                range = (int)num;
            }
            return range;
        }
    }
}
