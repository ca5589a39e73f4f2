/*
 * Lists the integer block positions that a terrain-editing brush touches, and maps height-map
 * cells to world positions. The cube and surface shapes scan every unit step of a box built around
 * the brush point, and the sphere shape keeps only points within its radius. Each kept point is
 * turned about the brush point so the box's up axis follows the given normal, then rounded to a
 * block. The cube and surface boxes can shrink their horizontal extent with a strength value. The
 * result lists are not deduplicated, so different points that round to the same block are listed
 * more than once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class AreaWaterBlocksCollectHelper{

        /// <summary>
        /// Sizes are converted to block units, so with size.x = 4 and BlockSize = 1, xRange is 2
        /// and xLength is 4. The cube brush uses the action type to set the box. Build and Paint
        /// stack it upward from the point, Dig hangs it below, Horizontal and Erosion extend
        /// ±yLength, and any other type centres it. A brush that is neither cube nor sphere gets an
        /// empty list.
        /// </summary>
        internal static List<Vector3i> GetEffectVoxelTerrainBlocks(BrushShape brush,ActionDataType type, Vector3i positionFloor, Vector3 size, Vector3 normal, float surfaceStrength = 0)
        {
            if (brush == BrushShape.Cube)
            {
                List<Vector3i> blocks = new List<Vector3i>();
                Vector3 startPosition = Vector3.zero;
                Vector3 endPosition = Vector3.zero;
                Quaternion rotation = Quaternion.FromToRotation(Vector3.up, normal);
                float xRange = 0.5f * (size.x / VoxelMap.BlockSize);
                float zRange = 0.5f * (size.z / VoxelMap.BlockSize);
                float yRange = 0.5f * (size.y / VoxelMap.BlockSize);

                float xLength = size.x / VoxelMap.BlockSize;
                float zLength = size.z / VoxelMap.BlockSize;
                float yLength = size.y / VoxelMap.BlockSize;

                if (type == ActionDataType.Build || type == ActionDataType.Paint)
                {
                    // The box is centred in x and z, and its bottom sits at the brush point. With
                    // xRange 2, x scans p-2 to p+2, which is five blocks.
                    startPosition = (Vector3)positionFloor - new Vector3(xRange, 0, zRange);
                    endPosition = startPosition + new Vector3(xLength, yLength, zLength);
                }
                else if (type == ActionDataType.Dig)
                {
                    startPosition = (Vector3)positionFloor - new Vector3(xRange, yLength, zRange);
                    endPosition = startPosition + new Vector3(xLength, yLength, zLength);
                }
                else if (type == ActionDataType.Horizontal || type == ActionDataType.Erosion)
                {
                    // This box is symmetric about the point, so it is 2*yLength tall, twice the
                    // Dig height.
                    startPosition = (Vector3)positionFloor - new Vector3(xRange, yLength, zRange);
                    endPosition = (Vector3)positionFloor + new Vector3(xRange, yLength, zRange);
                }
                else if (type == ActionDataType.Surface)
                {
                    // The half-width is truncated to an int before it is scaled. For example,
                    // size.x = 5 gives xRange 2.5, and 2 is passed.
                    int realRange = GetRealRangeForCube((int)xRange, surfaceStrength);
                    startPosition = (Vector3)positionFloor - new Vector3(realRange, yLength, realRange);
                    endPosition = (Vector3)positionFloor + new Vector3(realRange, yLength, realRange);
                }
                else
                {
                    startPosition = (Vector3)positionFloor - new Vector3(xRange, yRange, zRange);
                    endPosition = startPosition + new Vector3(xLength, yLength, zLength);
                }
                // The loops step by 1 from a start value that may be fractional and include the
                // end value. For example, xRange 1.5 visits p-1.5, p-0.5, p+0.5 and p+1.5 before
                // rounding.
                for (float i = startPosition.x; i <= endPosition.x; i++)
                {
                    for (float j = startPosition.y; j <= endPosition.y; j++)
                    {
                        for (float k = startPosition.z; k <= endPosition.z; k++)
                        {
                            Vector3 tempVec = new Vector3(i, j, k);
                            // The offset from the brush point is rotated, not the absolute
                            // position, so the box pivots about the brush point.
                            tempVec = (rotation) * (tempVec - (Vector3)positionFloor) + (Vector3)positionFloor;
                            blocks.Add(Vector3i.RoundVector3(tempVec));
                        }
                    }
                }
                return blocks;
            }
            else if (brush == BrushShape.Sphere)
            {
                return GetEffectVoxelTerrainBlocksWithSphereBrush(positionFloor, size, normal);
            }
            return new List<Vector3i>();
        }

        
        internal static List<Vector3i> GetEffectVoxelTerrainBlocksWithSphereBrush(Vector3i positionFloor, Vector3 size, Vector3 normal)
        {
            List<Vector3i> blocks = new List<Vector3i>();
            // The radius comes from size.x alone, and size.y and size.z are ignored.
            float range = 0.5f * size.x / VoxelMap.BlockSize;
            Vector3 startPosition = (Vector3)positionFloor - range * Vector3.one;
            Vector3 endPosition = (Vector3)positionFloor + range * Vector3.one;
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up, normal);
            for (float i = startPosition.x; i <= endPosition.x; i++)
            {
                for (float j = startPosition.y; j <= endPosition.y; j++)
                {
                    for (float k = startPosition.z; k <= endPosition.z; k++)
                    {
                        Vector3 tempVec = new Vector3(i, j, k);
                        // The distance test runs before rotation. Rotation keeps distance, so the
                        // ball stays the same while its sample grid turns.
                        if (Vector3.Distance(tempVec, (Vector3)positionFloor) <= range)
                        {
                            tempVec = (rotation) * (tempVec - (Vector3)positionFloor) + (Vector3)positionFloor;
                            blocks.Add(Vector3i.RoundVector3(tempVec));
                        }
                    }
                }
            }
            return blocks;
        }
        
        internal static List<Vector3i> GetEffectVoxelTerrainBlocksForSurface(Vector3i positionFloor, Vector3 size, Vector3 normal, float surfaceStrength)
        {
            Vector3 startPosition = Vector3.zero;
            Vector3 endPosition = Vector3.zero;
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up, normal);
            List<Vector3i> blocks = new List<Vector3i>();
            // The surface box is centred in x and z with the scaled half-width. It rises from the
            // point by size.y in blocks and never goes below it.
            float r = 0.5f * (size.x / VoxelMap.BlockSize);
            float length = size.y / VoxelMap.BlockSize;
            int realRange = GetRealRangeForCube((int)r, surfaceStrength);
            {
                startPosition = (Vector3)positionFloor - new Vector3(realRange, 0, realRange);
                endPosition = (Vector3)positionFloor + new Vector3(realRange, length, realRange);
            }
            for (float i = startPosition.x; i <= endPosition.x; i++)
            {
                for (float j = startPosition.y; j <= endPosition.y; j++)
                {
                    for (float k = startPosition.z; k <= endPosition.z; k++)
                    {
                        Vector3 tempVec = new Vector3(i, j, k);
                        tempVec = (rotation) * (tempVec - (Vector3)positionFloor) + (Vector3)positionFloor;
                        blocks.Add(Vector3i.RoundVector3(tempVec));
                    }
                }
            }
            return blocks;
        }

        /// <summary>
        /// This scales the half-width by the square root of strength/10, rounding halves up. For
        /// example, range 4 and strength 5 give sqrt(16*0.5) ≈ 2.83, which becomes 3. Strength 10
        /// leaves range unchanged, and strength 0 gives 0, a single column.
        /// </summary>
        static int GetRealRangeForCube(int range, float strength)
        {
            float px = range * range;
            float ps = strength / 10;
            float temp2 = Mathf.Sqrt(px * ps);
            if (temp2 - (int)temp2 >= 0.5)
            {
                range = ((int)temp2 + 1);
            }
            else
            {
                range = (int)temp2;
            }
            return range;
        }

        //获取高度图对应的World地块
        internal static List<Vector3i> GetEffectHeightMapTerrainPositions(HeightMapTerrain heightMapTerrain, List<Vector3> effectHeightMap)
        {
            // Each height-map entry expands to precision × precision samples, so the output count
            // is effectHeightMap.Count * precision². Only x and z of each entry are read.
            List<Vector3i> pos = new List<Vector3i>();
            int precision = (int)heightMapTerrain.GetCurPrecison();
            float minX = heightMapTerrain.HMData.MinPos.x;
            float minZ = heightMapTerrain.HMData.MinPos.z;
            // Samples start at -precision/2 in integer division. Precision 4 gives offsets -2..1,
            // and precision 3 gives -1..1.
            int n = precision / 2;
            float startPosX = -n; ;
            float startPosZ = -n;
            for (int i = 0; i < effectHeightMap.Count; i++)
            {
                Vector3 mapPos = effectHeightMap[i];
                Vector3 realPos = Vector3.zero;
                realPos.x = mapPos.x * precision + minX;
                realPos.z = mapPos.z * precision + minZ;

                for (int k = 0; k < precision; k++)
                {
                    for (int j = 0; j < precision; j++)
                    {
                        Vector3 tempVec = Vector3.zero;
                        tempVec.x = k + startPosX + realPos.x;
                        tempVec.z = j + startPosZ + realPos.z;
                        // The sample goes in by ref with only x and z set. The value after
                        // CalculateVertices is what gets converted to a block position.
                        heightMapTerrain.CalculateVertices(ref tempVec);

                        Vector3i result = new Vector3i(tempVec);
                        pos.Add(result);
                    }
                }
            }
            return pos;
        }
    }
}
