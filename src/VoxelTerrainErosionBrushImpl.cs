/*
 * Carves or fills a voxel terrain inside a sphere around the brush position, using a texture as a
 * stencil. Do runs DigEronsionForSphere twice. The first pass, with isCollectBlock true, only
 * registers affected chunks so the recorder can snapshot them, and the second pass changes iso
 * values. The voxel map is then rebuilt, the chunk block cache cleared and decorations handled.
 * DoBrush follows with lake block marking and a road refresh. Each pass drops every scanned block
 * straight down onto the map or water surface and edits the block it lands in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class VoxelTerrainErosionBrushImpl : VoxelTerrainNormalBaseImpl
    {
        private Texture2D texture;

        /// <summary>
        /// The normal is kept for the GetEffectBlock call DoBrush makes after the edit.
        /// </summary>
        public VoxelTerrainErosionBrushImpl(Vector3i position, Vector3 size, Vector3 normal, Texture2D texture) : base(position, size)
        {
            this.texture = texture;
            this.brushNormal = normal;
        }

        public override void DoBrush(VoxelTerrain voxelTerrain, IActionRecorder actionRecorder, float fIsovalueDelta, int nTextureIndex)
        {
            Do(voxelTerrain, actionRecorder, fIsovalueDelta, nTextureIndex);
            //湖标记位置
            ConnectedArea._Instance._currentBlocks = GetEffectBlock(this.brushNormal, ActionDataType.Erosion, 0);
            Script.Road.RoadManager.GetInstance()?.UpdateRoad();
        }

        protected override void Do(VoxelTerrain voxelTerrain, IActionRecorder actionRecorder, float fIsovalueDelta, int nTextureIndex)
        {
            // Both are stored before the passes because the edit pass reads them for every block.
            isovalueToAdd = fIsovalueDelta;
            m_nTextureIndex = nTextureIndex;

            // Pass order matters: the registering pass must run first so the before-snapshot is
            // taken while iso values are unchanged.
            DigEronsionForSphere(voxelTerrain, true);
            actionRecorder.AddDragActionBefore(AffectedChunkPosSet);

            DigEronsionForSphere(voxelTerrain, false);
            actionRecorder.AddDragActionAfter(AffectedChunkPosSet);

            // The map is rebuilt only after both snapshots are taken, and the cache is cleared
            // after the rebuild.
            voxelTerrain.UpdateVoxelMap(false, false);
            dictChunkBlockCache.Clear();

            DealEffctDecoration(voxelTerrain, actionRecorder);

            this.UpdateGPUInstanceDec(BrushShape.Sphere);
        }

        private void DigEronsionForSphere(VoxelTerrain voxelTerrain, bool isCollectBlock)
        {
            // Radius in blocks is size.x / 2 / BlockSize rounded, e.g. 4.6 becomes 5. The scan
            // covers the cube of side 2 * range + 1 around position.
            int range = Mathf.RoundToInt(size.x / 2f / VoxelMap.BlockSize);
            int rangeSqr = range * range;

            Vector3i minBounds = position - range * (Vector3i.one);
            Vector3i maxBounds = position + range * (Vector3i.one);
            // mapSize is 2 * range on each axis and normalises the texture lookup below.
            Vector3i mapSize = new Vector3i(Mathf.Abs(maxBounds.x - minBounds.x), Mathf.Abs(maxBounds.y - minBounds.y), Mathf.Abs(maxBounds.z - minBounds.z));

            Vector3i regionBoundsMin = new Vector3i(0, 0, 0);
            Vector3i regionBoundsMax = new Vector3i(0, 0, 0);
            //边界不做修改
            voxelTerrain.GetTerrainExtension(ref regionBoundsMin, ref regionBoundsMax);

            var blockPosList = new List<Vector3i>();

            for (int x = minBounds.x; x <= maxBounds.x; x++)
            {
                for (int y = minBounds.y; y <= maxBounds.y; y++)
                {
                    for (int z = minBounds.z; z <= maxBounds.z; z++)
                    {
                        Vector3i blockPos = new Vector3i(x, y, z);

                        // A block inside any lock bound is skipped whole, before the sphere test.
                        List<Bounds> lockBoundsList = AreaLockBoundsData.GetInatance.GetLockAreaBounds();
                        bool isInLockArea = false;
                        for (int i = 0; i < lockBoundsList.Count; i++)
                        {
                            if (IsInBounds(blockPos, lockBoundsList[i]))
                            {
                                isInLockArea = true;
                            }
                        }

                        if (!isInLockArea && position.DistanceSquared(blockPos) <= rangeSqr)
                        {
                            Vector3 worldPos = VoxelMap.BlockPosToWorldPos(blockPos);
                            var downRay = new Ray(worldPos, Vector3.down);
                            RaycastHit hit;
                            // The ray length is range / 2 in integer division, e.g. range 5 gives
                            // 2. Scanned blocks farther than that above a surface hit nothing and
                            // are skipped.
                            if (Physics.Raycast(downRay.origin, downRay.direction, out hit, range / 2, LayerManager.Instance.GetMask(TerrainLayer.VoxelTerrain_Map, TerrainLayer.VoxelTerrain_Water)))
                            {
                                // The hit becomes the block to edit. If that block is already
                                // listed, it moves up once, so two scanned blocks landing on one
                                // cell edit that cell and the one above.
                                blockPos = VoxelMap.WorldPosToBlockPosFloor(hit.point);
                                if (blockPosList.Contains(blockPos))
                                {
                                    blockPos = blockPos + Vector3i.up;
                                }
                                blockPosList.Add(blockPos);
                                Vector3i chunkPos = VoxelMap.BlockPosToChunkPos(blockPos);
                                Vector3i blockPosInChunk = VoxelMap.BlockPosToLocalBlockPos(blockPos);
                                // Registered before the size-limit check and in both passes, so
                                // limited blocks still mark their chunk.
                                AddAffectedChunk(chunkPos, blockPosInChunk);
                                if (CheckMapSizeLimit(voxelTerrain, chunkPos, blockPos.y, regionBoundsMin, regionBoundsMax) == false && isCollectBlock == false)
                                {
                                    // Rates run 0 to 1 across the scan cube, e.g. with range 5, a
                                    // block 5 past minBounds.x reads the texture's middle column.
                                    float xRate = Mathf.Abs(blockPos.x - minBounds.x) / (float)mapSize.x;
                                    float zRate = Mathf.Abs(blockPos.z - minBounds.z) / (float)mapSize.z;

                                    var x1 = Mathf.RoundToInt((float)texture.width * xRate);
                                    var y1 = Mathf.RoundToInt((float)texture.height * zRate);
                                    var color = texture.GetPixel(x1, y1);

                                    // Blocks on the terrain's minimum x or z edge are set to
                                    // isovalueToAdd outright instead of following the stencil.
                                    if (blockPos.x == regionBoundsMin.x || blockPos.z == regionBoundsMin.z)
                                    {
                                        voxelTerrain.SetBlockIsoValue(chunkPos, blockPosInChunk, isovalueToAdd, m_nTextureIndex);
                                        continue;
                                    }

                                    //如果是红色
                                    if (color.r > 0 && color.r < 1)
                                    {
                                        // Red, when strictly between 0 and 1, removes
                                        // isovalueToAdd and shuts out green. It acts only on
                                        // blocks whose y differs from position.y by less than r ×
                                        // size.x × 1.2, e.g. r 0.5 and size.x 10 allow differences
                                        // under 6.
                                        if (Mathf.Abs(position.y - blockPos.y) < color.r * size.x * 1.2)
                                        {
                                            voxelTerrain.AddBlockIsoValue(chunkPos, blockPosInChunk, -isovalueToAdd, m_nTextureIndex);
                                        }
                                    }
                                    else if (color.g > 0 && color.g < 1)
                                    {
                                        // Green adds isovalueToAdd under the same height window,
                                        // scaled by g instead of r.
                                        if (Mathf.Abs(position.y - blockPos.y) < color.g * size.x * 1.2)
                                        {
                                            voxelTerrain.AddBlockIsoValue(chunkPos, blockPosInChunk, isovalueToAdd, m_nTextureIndex);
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
}
