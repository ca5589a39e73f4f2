/*
 * Pulls a height-map patch toward a plane given by the hit point and the brush normal, over a cube
 * or sphere footprint. DoBrush runs the chosen shape twice. The first pass only gathers the region
 * for the undo record, and the second edits it, processes the terrain and gathers it again. The
 * re-gathered region then goes to the recorder, decorations, lake block marking, the road refresh
 * and the GPU instance update. Both shapes widen the footprint by a ring of 8 cells. Inside the
 * original size, samples snap to the plane, and in the ring they blend by a Gauss falloff between
 * the patch minimum and the plane height at the rim.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore.Script.Road;

namespace VoxelTerrainCore
{
    public class HeightMapTerrainSurfaceBrushImpl : HeightMapTerrainNormalBaseImpl
    {
        /// <summary>
        /// World-space point the plane passes through. GetHeightInSurface measures every sample
        /// against it.
        /// </summary>
        private Vector3 m_hitPos;

        public HeightMapTerrainSurfaceBrushImpl(Vector3i position, Vector3 size, BrushShape brushShape, Vector3 hitPos, Vector3 normal) : base(position, size, brushShape)
        {
            this.m_hitPos = hitPos;
            this.brushNormal = normal;
        }

        public override void DoBrush(HeightMapTerrain heightMapTerrain, IActionRecorder actionRecorder, float raise)
        {
            // Forwards to the two-argument overload, which takes its plane from m_hitPos and
            // brushNormal set in the constructor.
            DoBrush(heightMapTerrain, actionRecorder);
        }

        public void DoBrush(HeightMapTerrain heightMapTerrain, IActionRecorder actionRecorder)
        {

            //记录前
            if (brushShape == BrushShape.Cube)
            {
                DoSurfaceBuildForCube(heightMapTerrain, false);
            }
            else if (brushShape == BrushShape.Sphere)
            {
                DoSurfaceBuildForSphere(heightMapTerrain, false);
            }
            // The gather pass returns before any height is written, so this records the untouched
            // region.
            actionRecorder.AddDragActionBefore(m_effectHeightMap, m_effectControlMap, m_effectTextureId);

            //实际操作
            if (brushShape == BrushShape.Cube)
            {
                DoSurfaceBuildForCube(heightMapTerrain, true);
            }
            else if (brushShape == BrushShape.Sphere)
            {
                DoSurfaceBuildForSphere(heightMapTerrain, true);
            }
            // By now the shape pass has processed the terrain and gathered the region again, so
            // these lists hold post-edit values.
            actionRecorder.AddDragActionAfter(m_effectHeightMap, m_effectControlMap, m_effectTextureId);
            DealEffctDecoration(heightMapTerrain, actionRecorder);

            //湖标记位置
            ConnectedArea._Instance._currentBlocks = GetEffectPos(heightMapTerrain);

            RoadManager.GetInstance()?.UpdateRoad();

            UpdateGPUInstanceDec(brushShape);
        }

        private void DoSurfaceBuildForCube(HeightMapTerrain heightMapTerrain, bool isChange)
        {
            Vector3i realpos = new Vector3i();
            // Each coordinate is halved and truncated toward zero before the lookup, e.g. 7
            // becomes 3 and -3 becomes -1.
            realpos.x = (int)(position.x / 2f);
            realpos.y = (int)(position.y / 2f);
            realpos.z = (int)(position.z / 2f);
            // oldSize is the core half-width rounded up, e.g. size.x 4.2 gives 5. Adding extend
            // makes the gathered cube 13 wide on each side, and realsize is set to match so later
            // effect lookups cover the blend ring too.
            int oldSize = Mathf.CeilToInt(size.x);
            var extend = 8;
            int newSize = oldSize + extend;
            realsize.x = newSize;
            realsize.y = newSize;
            realsize.z = newSize;

            Vector3i center = Vector3i.zero;

            List<Vector3> data = new List<Vector3>();
            List<List<Color>> controlMap = new List<List<Color>>();
            List<int> textureId = new List<int>();
            heightMapTerrain.GetControlMapForCube(realpos, newSize, ref data, ref center, ref controlMap, ref textureId);

            m_effectHeightMap = data;
            m_effectControlMap = controlMap;
            m_effectTextureId = textureId;

            if (!isChange)
            {
                return;
            }
            // Starts high so the first sample replaces it. After the loop, minValue is the lowest
            // height in the gathered patch and serves as the floor for every edit below. An empty
            // patch skips both loops.
            var minValue = 9999f;
            for (int i = 0; i < data.Count; i++)
            {
                Vector3 dataInfo = data[i];
                if (minValue > dataInfo.y)
                {
                    minValue = dataInfo.y;
                }
            }
            // Falloff at distance 0 from the rim. Dividing later falloff values by it makes the
            // blend ratio 1 right at the rim.
            float a = GaussFalloff(0, extend);
            for (int i = 0; i < data.Count; i++)
            {
                Vector3 dataInfo = data[i];
                Vector3 curPos = heightMapTerrain.TransHeightMapDataToWorldPos(dataInfo);
                // Offsets from the centre are truncated to ints and made absolute, so one set of
                // tests covers all four quadrants.
                int x = Math.Abs((int)(center.x - dataInfo.x));
                int z = Math.Abs((int)(center.z - dataInfo.z));
                // Samples farther than oldSize along x or z lie in the blend ring; all others take
                // the plane height directly.
                if (x > oldSize || z > oldSize)
                {
                    Vector3 beyondPos = Vector3.zero;
                    float distance = 0;
                    // Edge strip along x. distance is how far past the rim the sample lies, and
                    // beyondPos is the rim cell on the same row. For example, oldSize 5, center.x
                    // 20 and sample x 27 give distance 2 and beyondPos.x 25.
                    if (x >= oldSize && z < oldSize)
                    {
                        distance = Math.Abs(x - oldSize);
                        beyondPos.z = dataInfo.z;
                        if (dataInfo.x > center.x)
                        {
                            beyondPos.x = center.x + oldSize;
                        }
                        else
                        {
                            beyondPos.x = center.x - oldSize;
                        }
                    }
                    else if (x < oldSize && z >= oldSize)
                    {
                        distance = Math.Abs(z - oldSize);
                        beyondPos.x = dataInfo.x;
                        if (dataInfo.z > center.z)
                        {
                            beyondPos.z = center.z + oldSize;
                        }
                        else
                        {
                            beyondPos.z = center.z - oldSize;
                        }
                    }
                    else
                    {
                        // Corner region. distance is measured from the rim corner, and beyondPos
                        // is the corner on the sample's side, e.g. x 8 and z 9 with oldSize 5 give
                        // sqrt(9 + 16) = 5.
                        distance = Mathf.Sqrt((x - oldSize) * (x - oldSize) + (z - oldSize) * (z - oldSize));
                        if (dataInfo.x > center.x && dataInfo.z > center.z)
                        {
                            beyondPos.x = center.x + oldSize;
                            beyondPos.z = center.z + oldSize;
                        }
                        else if (dataInfo.x < center.x && dataInfo.z < center.z)
                        {
                            beyondPos.x = center.x - oldSize;
                            beyondPos.z = center.z - oldSize;
                        }
                        else if (dataInfo.x < center.x && dataInfo.z > center.z)
                        {
                            beyondPos.x = center.x - oldSize;
                            beyondPos.z = center.z + oldSize;
                        }
                        else if (dataInfo.x > center.x && dataInfo.z < center.z)
                        {
                            beyondPos.x = center.x + oldSize;
                            beyondPos.z = center.z - oldSize;
                        }
                        else
                        {
                            // Reached only when the sample lies exactly on the centre's x or z
                            // line, which this branch allows only when oldSize is 0 or less. Such
                            // a sample is not written.
                            Debug.Log("条件有误");
                            continue;
                        }
                    }
                    // If the rim cell is outside the map, the sample keeps its height and is not
                    // written.
                    if (heightMapTerrain.CheckHeightMapInRange((int)beyondPos.x, (int)beyondPos.z))
                    {
                        // The rim cell's stored height completes its position before that position
                        // is measured against the plane.
                        beyondPos.y = heightMapTerrain.GetHeightValue((int)beyondPos.x, (int)beyondPos.z);
                        Vector3 beyondPosd = heightMapTerrain.TransHeightMapDataToWorldPos(beyondPos);
                        var curHeight = GetHeightInSurface(curPos, m_hitPos, brushNormal);
                        var beyondHeight = GetHeightInSurface(beyondPosd, m_hitPos, brushNormal);
                        var cur = GaussFalloff(distance, extend);
                        // Blends from the patch minimum toward the rim's plane height, e.g.
                        // minValue 10, beyondHeight 20 and cur / a of 0.5 give 15.
                        var height = minValue + cur / a * (beyondHeight - minValue);
                        // The blend is capped at this sample's own plane height, so the ring never
                        // rises above the plane.
                        if (curHeight < height)
                        {
                            height = curHeight;
                        }
                        // This step only raises: a sample already above the target, e.g. 17
                        // against 15, keeps its height.
                        if (dataInfo.y < height)
                        {
                            dataInfo.y = height;
                        }
                        // A target under the patch minimum sets the sample to that minimum, and
                        // this is the one ring case that can lower it.
                        if (height < minValue)
                        {
                            dataInfo.y = minValue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    // Inside the core the sample snaps to the plane, up or down. If the plane lies
                    // below the patch minimum, the sample is still written but keeps its own
                    // height.
                    var curHeight = GetHeightInSurface(curPos, m_hitPos, brushNormal);
                    if (curHeight >= minValue)
                    {
                        dataInfo.y = curHeight;
                    }
                }

                // data[i] takes the new height only when the terrain accepts the write.
                if (heightMapTerrain.SetHeightMapValue((int)dataInfo.x, (int)dataInfo.z, dataInfo.y, false))
                {
                    data[i] = dataInfo;
                }
            }
            // Processing before the second gather makes the after-record match what the terrain
            // stored.
            heightMapTerrain.ProcessImmediately(true, false);
            heightMapTerrain.GetControlMapForCube(realpos, newSize, ref data, ref center, ref controlMap, ref textureId);

            m_effectHeightMap = data;
            m_effectControlMap = controlMap;
            m_effectTextureId = textureId;
        }

        /// <summary>
        /// Subtracts the vertical part of the offset's projection on the normal from the sample's
        /// own y. With normal (0, 1, 0) the projection is (0, y - hitPoint.y, 0), so every sample
        /// gets hitPoint.y, a level plane through the hit. Tilted normals make the result vary
        /// across x and z.
        /// </summary>
        private float GetHeightInSurface(Vector3 heightMapData, Vector3 hitPoint, Vector3 normal)
        {
            Vector3 now = heightMapData - hitPoint;
            var useNormal = normal;
            Vector3 nowinNormal = (Vector3.Project(now, useNormal));
            float height = heightMapData.y - nowinNormal.y;
            return height;
        }

        private void DoSurfaceBuildForSphere(HeightMapTerrain heightMapTerrain, bool isChange)
        {
            Vector3i realpos = new Vector3i();
            realpos.x = (int)(position.x / 2f);
            realpos.y = (int)(position.y / 2f);
            realpos.z = (int)(position.z / 2f);
            int oldSize = Mathf.CeilToInt(size.x);
            var extend = 8;
            int newSize = oldSize + extend;
            realsize.x = newSize;
            realsize.y = newSize;
            realsize.z = newSize;

            Vector3i center = Vector3i.zero;

            List<Vector3> data = new List<Vector3>();
            List<List<Color>> controlMap = new List<List<Color>>();
            List<int> textureId = new List<int>();
            // Sized like the cube, but the terrain gathers a sphere of radius newSize.
            heightMapTerrain.GetControlMapForSphere(realpos, newSize, ref data, ref center, ref controlMap, ref textureId);

            m_effectHeightMap = data;
            m_effectControlMap = controlMap;
            m_effectTextureId = textureId;

            if (!isChange)
            {
                return;
            }
            var minValue = 9999f;
            for (int i = 0; i < data.Count; i++)
            {
                Vector3 dataInfo = data[i];
                if (minValue > dataInfo.y)
                {
                    minValue = dataInfo.y;
                }
            }
            float a = GaussFalloff(0, extend);
            for (int i = 0; i < data.Count; i++)
            {
                Vector3 dataInfo = data[i];
                Vector3 curPos = heightMapTerrain.TransHeightMapDataToWorldPos(dataInfo);
                // Radial distance uses the truncated absolute offsets. distance is how far past
                // the core radius the sample lies, and zero or less means inside the core.
                int x = Math.Abs((int)(center.x - dataInfo.x));
                int z = Math.Abs((int)(center.z - dataInfo.z));
                var allDis = Mathf.Sqrt(x * x + z * z);
                var distance = allDis - oldSize;
                if (distance <= 0)
                {
                    var curHeight = GetHeightInSurface(curPos, m_hitPos, brushNormal);
                    if (curHeight >= minValue)
                    {
                        dataInfo.y = curHeight;
                    }
                }
                else
                {
                    Vector3 beyondPos = Vector3.zero;
                    // beyondPos is the point on the core circle along the ray from the centre to
                    // the sample. For example, centre (0, 0), sample (10, 0) and oldSize 5 give
                    // bili 0.5 and beyondPos (5, 0).
                    var bili = oldSize / allDis;
                    beyondPos.x = center.x + (dataInfo.x - center.x) * bili;
                    beyondPos.z = center.z + (dataInfo.z - center.z) * bili;
                    if (heightMapTerrain.CheckHeightMapInRange((int)beyondPos.x, (int)beyondPos.z))
                    {
                        beyondPos.y = heightMapTerrain.GetHeightValue((int)beyondPos.x, (int)beyondPos.z);
                        Vector3 beyondPosd = heightMapTerrain.TransHeightMapDataToWorldPos(beyondPos);
                        var curHeight = GetHeightInSurface(curPos, m_hitPos, brushNormal);
                        var beyondHeight = GetHeightInSurface(beyondPosd, m_hitPos, brushNormal);
                        // The falloff is taken one step beyond the true distance. Samples more
                        // than extend - 1, that is 7, past the core are left untouched, as are
                        // samples whose falloff exceeds the distance-0 value.
                        var cur = GaussFalloff(distance + 1, extend);
                        if (cur > a || distance > extend - 1)
                        {
                            continue;
                        }
                        // Same blend, cap and floor as the cube ring: the result is capped at
                        // curHeight, only raises the sample, and a target below minValue pins the
                        // sample to the minimum.
                        var height = minValue + cur / a * (beyondHeight - minValue);
                        if (curHeight < height)
                        {
                            height = curHeight;
                        }
                        if (dataInfo.y < height)
                        {
                            dataInfo.y = height;
                        }
                        if (height < minValue)
                        {
                            dataInfo.y = minValue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                if (heightMapTerrain.SetHeightMapValue((int)dataInfo.x, (int)dataInfo.z, dataInfo.y, false))
                {
                    data[i] = dataInfo;
                }
            }
            // Processed before the second gather so the after-record reads stored heights.
            heightMapTerrain.ProcessImmediately(true, false);
            heightMapTerrain.GetControlMapForSphere(realpos, newSize, ref data, ref center, ref controlMap, ref textureId);

            m_effectHeightMap = data;
            m_effectControlMap = controlMap;
            m_effectTextureId = textureId;
        }
    }
}
