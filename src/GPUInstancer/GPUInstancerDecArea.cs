/*
 * One area of GPU-instanced plants (OneAreaPointCount - 1 points on a side, a point a metre): a
 * density map per plant kind, edited by the manager and drawn as instanced meshes. At most
 * LimitPerAreaDensityMapLevel plant kinds share an area, and the plants of all kinds on one point
 * are at most LimitDensityMapPerPointTotal. Every edit hands back the maps it touched, before and
 * after, for undo. GPUInstancerDecInstancing is one plant kind of one area: its instances are
 * placed from the density map as TerrainMap.ExportAllGPUGrass places them, and placed again when
 * the area is next shown after an edit, a scale change or a brush.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using VoxelTerrainCore;

namespace GPUInstancer
{
    /// <summary>
    /// Plant kinds of one area keyed by resource guid. After each edit, UpdateInstancing keeps a
    /// kind only while its density map has any plants.
    /// </summary>
    public class GPUInstancerDecArea
    {
        protected Vector2i m_areaPos;
        /// <summary>
        /// Passed to every new GPUInstancerDecInstancing as its area seed, which fixes where its
        /// plants land.
        /// </summary>
        protected int m_index;
        protected Dictionary<string, GPUInstancerDecInstancing> m_dicGuid2DecInfo = new Dictionary<string, GPUInstancerDecInstancing>();

        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public Dictionary<string, GPUInstancerDecInstancing> Guid2DecInfo
        {
            get { return m_dicGuid2DecInfo; }
        }

        public GPUInstancerDecArea(Vector2i areaPos, int index)
        {
            m_areaPos = areaPos;
            m_index = index;
        }

        public void Show(Bounds bounds, Camera camera, bool isShow)
        {
            if (!isShow)
            {
                return;
            }
            foreach (KeyValuePair<string, GPUInstancerDecInstancing> pair in m_dicGuid2DecInfo)
            {
                pair.Value.Show(bounds, camera);
            }
        }

        /// <summary>
        /// Sums density values, not placed plants; points without terrain height are skipped when
        /// placing, so fewer may be drawn.
        /// </summary>
        public int GetInstanceCount()
        {
            int count = 0;
            foreach (KeyValuePair<string, GPUInstancerDecInstancing> pair in m_dicGuid2DecInfo)
            {
                count += pair.Value.InstanceCount;
            }
            return count;
        }

        public void AddDecoration(string resGuid, List<Vector2i> lstDensityPos, FRange scale, byte addDensity, ref List<GPUInstancerDecDataInfo> lstBefore, ref List<GPUInstancerDecDataInfo> lstAfter)
        {
            GPUInstancerDecInstancing instancing = null;
            // A new kind is created outside the dictionary and only joins it through
            // UpdateInstancing if it ends up with plants.
            if (!m_dicGuid2DecInfo.TryGetValue(resGuid, out instancing))
            {
                // 一个区域最多LimitPerAreaDensityMapLevel种树草
                if (m_dicGuid2DecInfo.Count >= GPUInstancerDecManager.LimitPerAreaDensityMapLevel)
                {
                    // Refused kinds record nothing in lstBefore or lstAfter, so undo sees no
                    // change.
                    return;
                }
                instancing = new GPUInstancerDecInstancing(resGuid, m_areaPos, m_index);
            }
            // For a new kind this snapshot is an all-zero map, which undo can restore to remove it
            // again.
            lstBefore.Add(instancing.GetGPUInstancerDecDataInfo());
            byte[,] densityMap = instancing.DensityMap;
            for (int i = 0; i < lstDensityPos.Count; i++)
            {
                Vector2i pos = lstDensityPos[i];
                // 一个点上所有树草的密度之和不超过LimitDensityMapPerPointTotal
                int total = 0;
                foreach (KeyValuePair<string, GPUInstancerDecInstancing> pair in m_dicGuid2DecInfo)
                {
                    // A new kind is not yet in the dictionary, but its map is all zero, so the
                    // total is unchanged. Positions must lie inside the map, or the array access
                    // throws.
                    total += pair.Value.DensityMap[pos.x, pos.y];
                }
                // Example: with a limit of 8, a point holding 5 and addDensity 4 gets min(4, 3) =
                // 3. A duplicate position is re-totalled, so it stays capped. While the limit fits
                // a byte, the addition cannot wrap.
                int add = Mathf.Min(addDensity, GPUInstancerDecManager.LimitDensityMapPerPointTotal - total);
                if (add > 0)
                {
                    densityMap[pos.x, pos.y] += (byte)add;
                }
            }
            instancing.OnDensityChanged();
            lstAfter.Add(instancing.GetGPUInstancerDecDataInfo());
            UpdateInstancing(resGuid, instancing);
        }

        public void RemoveDecoration(string resGuid, List<Vector2i> lstDensityPos, ref List<GPUInstancerDecDataInfo> lstBefore, ref List<GPUInstancerDecDataInfo> lstAfter)
        {
            GPUInstancerDecInstancing instancing = null;
            if (!m_dicGuid2DecInfo.TryGetValue(resGuid, out instancing))
            {
                return;
            }
            // A kind absent from this area records nothing.
            lstBefore.Add(instancing.GetGPUInstancerDecDataInfo());
            byte[,] densityMap = instancing.DensityMap;
            for (int i = 0; i < lstDensityPos.Count; i++)
            {
                densityMap[lstDensityPos[i].x, lstDensityPos[i].y] = 0;
            }
            // If every point is now zero, the count drops to 0 and UpdateInstancing removes the
            // kind.
            instancing.OnDensityChanged();
            lstAfter.Add(instancing.GetGPUInstancerDecDataInfo());
            UpdateInstancing(resGuid, instancing);
        }

        public void RemoveDecoration(List<Vector2i> lstDensityPos, ref List<GPUInstancerDecDataInfo> lstBefore, ref List<GPUInstancerDecDataInfo> lstAfter)
        {
            // The keys are copied first because RemoveDecoration can remove entries, and a
            // dictionary may not change while it is enumerated.
            List<string> lstGuid = new List<string>(m_dicGuid2DecInfo.Keys);
            for (int i = 0; i < lstGuid.Count; i++)
            {
                RemoveDecoration(lstGuid[i], lstDensityPos, ref lstBefore, ref lstAfter);
            }
        }

        public void ReplaceDecoration(string sourceResGuid, string targetResGuid, ref List<GPUInstancerDecDataInfo> lstBefore, ref List<GPUInstancerDecDataInfo> lstAfter)
        {
            GPUInstancerDecInstancing source = null;
            // Same guid or a missing source makes this a no-op with nothing recorded.
            if (sourceResGuid == targetResGuid || !m_dicGuid2DecInfo.TryGetValue(sourceResGuid, out source))
            {
                return;
            }
            GPUInstancerDecInstancing target = null;
            if (!m_dicGuid2DecInfo.TryGetValue(targetResGuid, out target))
            {
                // The kind limit is not checked here. The source ends all zero and is removed, so
                // the number of kinds does not grow.
                target = new GPUInstancerDecInstancing(targetResGuid, m_areaPos, m_index);
            }
            // Before and after lists both hold the source snapshot first, then the target.
            lstBefore.Add(source.GetGPUInstancerDecDataInfo());
            lstBefore.Add(target.GetGPUInstancerDecDataInfo());
            // 两种树草在一个点上的密度之和本来就不超过上限
            byte[,] sourceMap = source.DensityMap;
            byte[,] targetMap = target.DensityMap;
            for (int x = 0; x < sourceMap.GetLength(0); x++)
            {
                for (int y = 0; y < sourceMap.GetLength(1); y++)
                {
                    targetMap[x, y] += sourceMap[x, y];
                    sourceMap[x, y] = 0;
                }
            }
            source.OnDensityChanged();
            target.OnDensityChanged();
            lstAfter.Add(source.GetGPUInstancerDecDataInfo());
            lstAfter.Add(target.GetGPUInstancerDecDataInfo());
            // Removes the emptied source; the target joins or stays because it now holds the
            // merged plants.
            UpdateInstancing(sourceResGuid, source);
            UpdateInstancing(targetResGuid, target);
        }

        public void ModifyDecoration(string resGuid)
        {
            GPUInstancerDecInstancing instancing = null;
            if (m_dicGuid2DecInfo.TryGetValue(resGuid, out instancing))
            {
                // Only marks it for re-placement; the density map is unchanged.
                instancing.SetDirty();
            }
        }

        public void ModifyDecoration()
        {
            foreach (KeyValuePair<string, GPUInstancerDecInstancing> pair in m_dicGuid2DecInfo)
            {
                pair.Value.SetDirty();
            }
        }

        public List<string> GetUseDec()
        {
            // A copy, so callers may edit the area while going through it.
            return new List<string>(m_dicGuid2DecInfo.Keys);
        }

        public List<GPUInstancerDecDataInfo> CollectDecDataInfoInUse()
        {
            List<GPUInstancerDecDataInfo> lstDataInfo = new List<GPUInstancerDecDataInfo>();
            foreach (KeyValuePair<string, GPUInstancerDecInstancing> pair in m_dicGuid2DecInfo)
            {
                // Each entry is a clone, independent of later edits.
                lstDataInfo.Add(pair.Value.GetGPUInstancerDecDataInfo());
            }
            return lstDataInfo;
        }

        /// <summary>
        /// 用保存的(或撤销的)密度图替换这种树草在本区域的密度图
        /// </summary>
        public void AddDecorationInfo(GPUInstancerDecDataInfo dataInfo)
        {
            // Unlike AddDecoration, neither the kind limit nor the per-point total is applied; the
            // saved map is taken as it is.
            GPUInstancerDecInstancing instancing = null;
            if (!m_dicGuid2DecInfo.TryGetValue(dataInfo.strResGuid, out instancing))
            {
                instancing = new GPUInstancerDecInstancing(dataInfo.strResGuid, m_areaPos, m_index);
            }
            byte[,] densityMap = instancing.DensityMap;
            System.Array.Clear(densityMap, 0, densityMap.Length);
            // Only the overlapping part is copied. A larger saved map is cut, and a smaller one
            // leaves zeros from the clear above.
            int colCount = Mathf.Min(densityMap.GetLength(0), dataInfo.densityMapData.GetLength(0));
            int rowCount = Mathf.Min(densityMap.GetLength(1), dataInfo.densityMapData.GetLength(1));
            for (int x = 0; x < colCount; x++)
            {
                for (int y = 0; y < rowCount; y++)
                {
                    densityMap[x, y] = dataInfo.densityMapData[x, y];
                }
            }
            // An all-zero saved map removes the kind, which is how undo takes back a newly added
            // kind.
            instancing.OnDensityChanged();
            UpdateInstancing(dataInfo.strResGuid, instancing);
        }

        public bool CheckExitDec(string resGuid)
        {
            // True only for kinds that currently have plants, since empty kinds are dropped.
            return m_dicGuid2DecInfo.ContainsKey(resGuid);
        }

        public void Clear()
        {
            m_dicGuid2DecInfo.Clear();
        }

        // 只保留有树草的密度图
        private void UpdateInstancing(string resGuid, GPUInstancerDecInstancing instancing)
        {
            // Adds a newly created instancing once it has plants, and drops one whose map became
            // empty.
            if (instancing.InstanceCount > 0)
            {
                m_dicGuid2DecInfo[resGuid] = instancing;
            }
            else
            {
                m_dicGuid2DecInfo.Remove(resGuid);
            }
        }
    }

    /// <summary>
    /// One plant kind in one area. The density map is the data; matrices are cached from it and
    /// rebuilt on the first Show after it is marked dirty.
    /// </summary>
    public class GPUInstancerDecInstancing
    {
        // DrawMeshInstanced一次最多画1023个
        private const int MaxInstancePerDraw = 1023;

        private string m_resGuid;
        private Vector2i m_areaPos;
        /// <summary>
        /// Holds the owning area's index, the base of every random seed in PlaceInstances.
        /// </summary>
        private float m_areaSeed;
        private byte[,] m_densityMap;
        private int m_instanceCount;
        /// <summary>
        /// Starts true, so the first Show places the plants.
        /// </summary>
        private bool m_isDirty = true;
        /// <summary>
        /// Each array holds at most 1023 matrices, the most DrawMeshInstanced accepts in one call.
        /// </summary>
        private List<Matrix4x4[]> m_lstMatrixBatch = new List<Matrix4x4[]>();

        public GPUInstancerDecInstancing(string resGuid, Vector2i areaPos, float areaSeed)
        {
            m_resGuid = resGuid;
            m_areaPos = areaPos;
            m_areaSeed = areaSeed;
            // One point per metre. Example: an OneAreaPointCount of 65 gives a 64 by 64 map.
            int pointCount = GPUInstancerDecManager.OneAreaPointCount - 1;
            m_densityMap = new byte[pointCount, pointCount];
        }

        /// <summary>
        /// 树草数量: 密度图之和
        /// </summary>
        public int InstanceCount
        {
            // Cached; only OnDensityChanged updates it, so direct edits to DensityMap must be
            // followed by that call.
            get { return m_instanceCount; }
        }

        public Mesh InstanceMesh
        {
            get
            {
                // Looked up in the manager on every access; null while the kind is not registered,
                // and Show then draws nothing.
                GPUInstancerDecObj decObj = GPUInstancerDecManager.GetInstance().GetGPUInstancerDecObj(m_resGuid);
                return decObj != null ? decObj.mesh : null;
            }
        }

        public Material InstanceMaterial
        {
            get
            {
                GPUInstancerDecObj decObj = GPUInstancerDecManager.GetInstance().GetGPUInstancerDecObj(m_resGuid);
                return decObj != null ? decObj.material : null;
            }
        }

        /// <summary>
        /// 密度图, x和z各OneAreaPointCount - 1个点; 改了以后调用OnDensityChanged
        /// </summary>
        internal byte[,] DensityMap
        {
            // The live array, edited in place by GPUInstancerDecArea.
            get { return m_densityMap; }
        }

        /// <summary>
        /// 上次显示时摆好的树草
        /// </summary>
        internal IEnumerable<Matrix4x4> Matrices
        {
            // Lazily evaluated: it yields the batches as they are when enumerated and is empty
            // before the first Show.
            get
            {
                foreach (Matrix4x4[] batch in m_lstMatrixBatch)
                {
                    foreach (Matrix4x4 matrix in batch)
                    {
                        yield return matrix;
                    }
                }
            }
        }

        /// <summary>
        /// 一份密度图的拷贝
        /// </summary>
        public GPUInstancerDecDataInfo GetGPUInstancerDecDataInfo()
        {
            GPUInstancerDecDataInfo info = new GPUInstancerDecDataInfo();
            info.areaPos = m_areaPos;
            info.strResGuid = m_resGuid;
            // Cloning a byte array copies its values, so the snapshot is unaffected by later
            // edits.
            info.densityMapData = (byte[,])m_densityMap.Clone();
            info.areaSeed = m_areaSeed;
            return info;
        }

        internal void OnDensityChanged()
        {
            m_instanceCount = 0;
            foreach (byte density in m_densityMap)
            {
                m_instanceCount += density;
            }
            m_isDirty = true;
        }

        /// <summary>
        /// 地形或缩放变了, 下次显示时重新摆放
        /// </summary>
        internal void SetDirty()
        {
            m_isDirty = true;
        }

        internal void Show(Bounds bounds, Camera camera)
        {
            if (m_isDirty)
            {
                // Placing only happens in Show, so edits to areas that are never shown cost
                // nothing. The flag is cleared first.
                m_isDirty = false;
                PlaceInstances();
            }
            Mesh mesh = InstanceMesh;
            Material material = InstanceMaterial;
            // Placement is still cached when the mesh or material is missing; only drawing is
            // skipped.
            if (mesh == null || material == null)
            {
                return;
            }
            for (int i = 0; i < m_lstMatrixBatch.Count; i++)
            {
                Matrix4x4[] batch = m_lstMatrixBatch[i];
                // Submesh 0, no property block, shadows cast and received, layer 0, rendered only
                // for the given camera.
                Graphics.DrawMeshInstanced(mesh, 0, material, batch, batch.Length, null, ShadowCastingMode.On, true, 0, camera);
            }
        }

        // 与TerrainMap.ExportAllGPUGrass的摆放相同: 每棵的随机数由区域种子和点的位置决定
        private void PlaceInstances()
        {
            m_lstMatrixBatch.Clear();
            int decAreaPointCount = GPUInstancerDecManager.OneAreaPointCount - 1;
            // Example: area (2, -1) with 64 points a side starts at world x 128, z -64.
            float baseX = m_areaPos.x * decAreaPointCount;
            float baseZ = m_areaPos.y * decAreaPointCount;
            // Each plant is jittered within half a metre of its point.
            float halfStep = 1.0f / 2.0f;
            FRange scaleRange = GPUInstancerDecManager.GetInstance().GetDecScale(m_resGuid);
            List<Matrix4x4> lstMatrix = new List<Matrix4x4>();
            // The global random state is saved and restored below, so other users of
            // UnityEngine.Random see no change.
            UnityEngine.Random.State oldState = UnityEngine.Random.state;
            for (int i = 0; i < decAreaPointCount; ++i)
            {
                for (int j = 0; j < decAreaPointCount; ++j)
                {
                    // The map is indexed [x, z], so j is x and i is z.
                    byte count = m_densityMap[j, i];
                    for (int k = 0; k < count; ++k)
                    {
                        // Example: seed 1, j 5, i 7, k 2 gives 10,000,000 + 500,000 + 7,000 + 2 =
                        // 10,507,002. The same plant gets the same numbers every time, and the
                        // draw order (offsets, then scale, then rotation) must match
                        // TerrainMap.ExportAllGPUGrass.
                        UnityEngine.Random.InitState((int)(m_areaSeed * 100 * 100 * 1000 + j * 100 * 1000 + i * 1000 + k));
                        float offsetX = UnityEngine.Random.Range(-halfStep, halfStep);
                        float offsetZ = UnityEngine.Random.Range(-halfStep, halfStep);
                        Vector2 xz = new Vector2(baseX + j + offsetX, baseZ + i + offsetZ);
                        float height = 0;
                        if (!TerrainMgr.Instance.TryGetHeight(xz, out height))
                        {
                            // Points without terrain height are skipped, so fewer plants may be
                            // placed than InstanceCount.
                            continue;
                        }
                        float scale = UnityEngine.Random.Range(scaleRange.minValue, scaleRange.maxValue);
                        // Integer arguments pick Unity's integer overload, giving whole degrees
                        // from 0 to 359.
                        float rotY = UnityEngine.Random.Range(0, 360);
                        lstMatrix.Add(Matrix4x4.TRS(new Vector3(xz.x, height, xz.y), Quaternion.Euler(0f, rotY, 0f), new Vector3(scale, scale, scale)));
                    }
                }
            }
            UnityEngine.Random.state = oldState;
            // Example: 2500 matrices are split into batches of 1023, 1023 and 454.
            for (int start = 0; start < lstMatrix.Count; start += MaxInstancePerDraw)
            {
                m_lstMatrixBatch.Add(lstMatrix.GetRange(start, Mathf.Min(MaxInstancePerDraw, lstMatrix.Count - start)).ToArray());
            }
        }
    }
}
