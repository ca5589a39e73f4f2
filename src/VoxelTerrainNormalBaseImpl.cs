/*
 * Shared base for voxel brushes. It holds the brush shape, isovalue delta, texture index and
 * normal, and a cache that maps each touched chunk to the local block positions recorded in it.
 * The cache's keys are exposed as AffectedChunkPosSet for undo recording. The helpers test map
 * limits and lock-area bounds. GetEffectBlock lists the block positions a stroke covers, rotated
 * from up to a given normal, and subclasses assign that list to the connected-area system. Do is
 * empty here, so subclasses supply the actual edit.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore {
    public class VoxelTerrainNormalBaseImpl : VoxelTerrainBrushImpl {
        protected BrushShape brushShape;
        protected float isovalueToAdd;
        protected int m_nTextureIndex = 0;
        protected Vector3 brushNormal = Vector3.up;

        /// <summary>
        /// Builds a new list on each read, so callers get a snapshot of the keys that later
        /// additions or Clear do not change.
        /// </summary>
        public List<Vector3i> AffectedChunkPosSet => new List<Vector3i>(dictChunkBlockCache.Keys);

        /// <summary>
        /// Local block positions are appended on every call without de-duplication, so a block
        /// recorded in two passes appears twice in its chunk's list.
        /// </summary>
        protected Dictionary<Vector3i, List<Vector3i>> dictChunkBlockCache = new Dictionary<Vector3i, List<Vector3i>>();

        public VoxelTerrainNormalBaseImpl(Vector3i position, Vector3 size) : base(position, size) {
        }

        protected override void Do(VoxelTerrain voxelTerrain, IActionRecorder actionRecorder, float fIsovalueDelta,
            int nTextureIndex) {
        }

        /// <summary>
        /// Returns true when the block is out of bounds. Chunk x and z are checked against the
        /// terrain's chunk range, and y is checked per block against the world extent; chunk y is
        /// not tested.
        /// </summary>
        protected bool CheckMapSizeLimit(VoxelTerrain voxelTerrain, Vector3i cPos, int blockPosY, Vector3i worldMin,
            Vector3i worldMax) {
            if (cPos.x < voxelTerrain.MinCX || cPos.x > voxelTerrain.MaxCX
                                            || cPos.z < voxelTerrain.MinCZ ||
                                            cPos.z > voxelTerrain.MaxCZ) {
                return true;
            }

            if (blockPosY < worldMin.y || blockPosY > worldMax.y) {
                return true;
            }

            return false;
        }

        protected void AddAffectedChunk(Vector3i chunkPos, Vector3i blockPos) {
            if (!dictChunkBlockCache.ContainsKey(chunkPos)) {
                dictChunkBlockCache[chunkPos] = new List<Vector3i>();
            }

            dictChunkBlockCache[chunkPos].Add(blockPos);
        }

        /// <summary>
        /// The bounds are widened outward to whole blocks (floor for min, ceil for max), and the
        /// test is inclusive on every face.
        /// </summary>
        protected bool IsInBounds(Vector3i position, Bounds collectBounds) {
            Vector3i min = VoxelMap.WorldPosToBlockPosFloor(collectBounds.min);
            Vector3i max = VoxelMap.WorldPosToBlockPosCeil(collectBounds.max);

            if (position.x >= min.x && position.y >= min.y && position.z >= min.z &&
                position.x <= max.x && position.y <= max.y && position.z <= max.z) {
                return true;
            }

            return false;
        }

        protected Vector3i Vector3ToVector3i(Vector3 vec) {
            // Mathf.RoundToInt rounds halves to the nearest even integer, so 2.5 becomes 2 and 3.5
            // becomes 4.
            return new Vector3i(Mathf.RoundToInt(vec.x), Mathf.RoundToInt(vec.y), Mathf.RoundToInt(vec.z));
        }


        //获取笔刷范围内的所有的坐标 normal--笔刷旋转的轴
        protected List<Vector3i> GetEffectBlock(Vector3 normal, ActionDataType type, float surfaceStrength = 0f) {
            // Enumerates one-block steps over a box chosen by shape and action type, then rotates
            // each point about position from up to normal and rounds it to a block. Only the cube
            // branch uses type and surfaceStrength. Any other shape returns an empty list.
            Vector3 start = Vector3.zero;
            Vector3 end = Vector3.zero;
            // With normal equal to up, the rotation is the identity and points are only rounded.
            Quaternion r = Quaternion.FromToRotation(Vector3.up, normal);
            List<Vector3i> effectBlockList = new List<Vector3i>();
            if (brushShape == BrushShape.Cube) {
                float sx = 0.5f * (size.x / VoxelMap.BlockSize);
                float sz = 0.5f * (size.z / VoxelMap.BlockSize);
                float sy = 0.5f * (size.y / VoxelMap.BlockSize);
                float bx = size.x / VoxelMap.BlockSize;
                float bz = size.z / VoxelMap.BlockSize;
                float by = size.y / VoxelMap.BlockSize;

                // Build and Paint cover the full height above position; Dig covers the full height
                // below it.
                if (type == ActionDataType.Build || type == ActionDataType.Paint) {
                    start = position - new Vector3(sx, 0, sz);
                    end = start + new Vector3(bx, by, bz);
                }
                else if (type == ActionDataType.Dig) {
                    start = position - new Vector3(sx, by, sz);
                    end = start + new Vector3(bx, by, bz);
                }
                else if (type == ActionDataType.Horizontal || type == ActionDataType.Erosion) {
                    // Horizontal and Erosion span by below and by above position, so they cover
                    // twice the brush height.
                    start = position - new Vector3(sx, by, sz);
                    end = position + new Vector3(sx, by, sz);
                }else if (type == ActionDataType.Surface) {
                    // Surface shrinks the horizontal half-size by strength; the half-size is
                    // truncated to int before it is passed in.
                    var realHalfSize = GetRealRangeForCube((int)sx, surfaceStrength);
                    start = position - new Vector3(realHalfSize, by, realHalfSize);
                    end = position + new Vector3(realHalfSize, by, realHalfSize);
                }
                else {
                    start = position - new Vector3(sx, sy, sz);
                    end = start + new Vector3(bx, by, bz);
                }
                // The loops step by 1 from start, inclusive of end, so a 4-block cube with an
                // integer start yields 5 positions per axis, and a fractional start keeps its
                // fraction until rounding.
                for (float bx1 = start.x; bx1 <= end.x; bx1++) {
                    for (float by1 = start.y; by1 <= end.y; by1++) {
                        for (float bz1 = start.z; bz1 <= end.z; bz1++) {
                            Vector3 center = new Vector3(bx1, by1, bz1);
                            center = r * (center - position) + position;
                            effectBlockList.Add(Vector3ToVector3i(center));
                        }
                    }
                }
            }
            else if (brushShape == BrushShape.Sphere) {
                // The sphere radius is half of size.x in blocks, and points farther than that from
                // position are dropped before rotation.
                float br = 0.5f * size.x / VoxelMap.BlockSize;
                start = position - br * Vector3.one;
                end = position + br * Vector3.one;
                for (float bx1 = start.x; bx1 <= end.x; bx1++) {
                    for (float by1 = start.y; by1 <= end.y; by1++) {
                        for (float bz1 = start.z; bz1 <= end.z; bz1++) {
                            Vector3 center = new Vector3(bx1, by1, bz1);
                            if (Vector3.Distance(center, position) > br) continue;
                            center = r * (center - position) + position;

                            effectBlockList.Add(Vector3ToVector3i(center));
                        }
                    }
                }
            }

            return effectBlockList;
        }
        //边缘体素偏移后的对应生成范围
        protected int GetRealRangeForCube(int range, float strength)
        {
            // Result is sqrt(range²·strength/10), rounded with halves going up; range 4 and
            // strength 5 give sqrt(8)=2.83, which becomes 3, and strength 10 returns range
            // unchanged.
            float pow = range * range;//体素半径平方
            float scale = strength / 10;
            float offsetLength = Mathf.Sqrt(pow * scale);
            float offsetValue = offsetLength - (int) offsetLength;
            if (offsetValue >= 0.5f)
            {
                range = (int) offsetLength + 1;
            }
            else
            {
                range = (int)offsetLength;
            }
            return range;
        }
    }
}
