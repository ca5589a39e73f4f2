/*
 * Builds merged low-detail meshes for the terrain outside the display area, one GameObject per
 * square rectangle of chunk columns. GetInstance hands out one shared object, and Init must come
 * first: it clears the old rectangles and stores the root, center and sizes that UpdateRectangles
 * later reads. Each update works out the display area in chunk columns and walks every rectangle
 * of the map. A rectangle is rebuilt when the part of the display area inside it differs from the
 * part recorded at its last build, or on every rectangle when all are forced. BuildRectangle
 * gathers the columns outside the display, keeps the textures with the most blend weight, and
 * packs per-vertex weights into two UV channels. The two dictionaries, keyed by rectangle
 * coordinate, hold what was built.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 显示区域以外的远处地形网格：地图按rectangleSize划分成矩形，每个矩形把显示区域外那些区块列的低模网格
    /// （区块网格数据管理中的低模，没有低模用高模）合成一个网格；IsUseAllCollider时远处网格也带碰撞体
    /// </summary>
    internal class FarMeshRectangleMgr
    {
        /// <summary>
        /// Created lazily by GetInstance and never reset, so one map's state lives here until Init
        /// or Clear.
        /// </summary>
        private static FarMeshRectangleMgr _instance;

        /// <summary>
        /// Read only in BuildRectangle, so a change reaches only rectangles built afterwards;
        /// UpdateFarMeshImmediately rebuilds all of them.
        /// </summary>
        public bool IsUseAllCollider;

        private Transform _terrainRoot;
        private Vector3 _terrainCenter;
        private int _displayAreaXZSize;
        private int _realMapWorldSize;
        private int _chunkSize;
        /// <summary>
        /// Sizes are in world units; UpdateRectangles does nothing unless _chunkSize &gt; 0 and
        /// _rectangleSize &gt;= _chunkSize.
        /// </summary>
        private int _rectangleSize;

        /// <summary>
        /// Parent of every rectangle; created on the first update and destroyed in Clear.
        /// </summary>
        private GameObject _farMeshRoot;

        /// <summary>
        /// 已生成的矩形：矩形坐标 -> 矩形物体，以及生成时矩形内显示区域的范围
        /// </summary>
        private Dictionary<Vector2i, GameObject> _dictRectangleObj = new Dictionary<Vector2i, GameObject>();
        /// <summary>
        /// Entries are written before the rectangle is built, even when BuildRectangle returns
        /// null. An empty rectangle is therefore not retried until its display part changes.
        /// </summary>
        private Dictionary<Vector2i, ColumnRange> _dictRectangleDisplay = new Dictionary<Vector2i, ColumnRange>();

        /// <summary>
        /// 区块列范围[minX, maxX) x [minZ, maxZ)
        /// </summary>
        private struct ColumnRange
        {
            /// <summary>
            /// The default value, all zeros, is the empty range: Contains is false for every
            /// column.
            /// </summary>
            public int minX, minZ, maxX, maxZ;

            public ColumnRange(int minX, int minZ, int maxX, int maxZ)
            {
                this.minX = minX;
                this.minZ = minZ;
                this.maxX = maxX;
                this.maxZ = maxZ;
            }

            public bool Contains(int x, int z)
            {
                return x >= minX && x < maxX && z >= minZ && z < maxZ;
            }
        }

        public static FarMeshRectangleMgr GetInstance()
        {
            if (_instance == null)
            {
                _instance = new FarMeshRectangleMgr();
            }
            return _instance;
        }

        /// <summary>
        /// Clear runs before the fields are replaced, so rectangles of a previous map are destroyed
        /// under the old root.
        /// </summary>
        public void Init(Transform terrainRoot, Vector3 terrainCenter, int displayAreaXZSize, int realMapWorldSize, int chunkSize, int rectangleSize)
        {
            Clear();
            _terrainRoot = terrainRoot;
            _terrainCenter = terrainCenter;
            _displayAreaXZSize = displayAreaXZSize;
            _realMapWorldSize = realMapWorldSize;
            _chunkSize = chunkSize;
            _rectangleSize = rectangleSize;
        }

        /// <summary>
        /// 只重建显示区域变化过的矩形
        /// </summary>
        public void UpdateFarMesh()
        {
            UpdateRectangles(false);
        }

        /// <summary>
        /// 重建所有矩形（网格数据或碰撞设置变了）
        /// </summary>
        public void UpdateFarMeshImmediately()
        {
            UpdateRectangles(true);
        }

        public void Clear()
        {
            // Destroy is deferred to the end of the frame, but the dictionaries are emptied at
            // once, so a later update rebuilds from scratch.
            foreach (var obj in _dictRectangleObj.Values)
            {
                DestroyRectangle(obj);
            }
            _dictRectangleObj.Clear();
            _dictRectangleDisplay.Clear();
            if (_farMeshRoot != null)
            {
                GameObject.Destroy(_farMeshRoot);
                _farMeshRoot = null;
            }
        }

        private void UpdateRectangles(bool isRebuildAll)
        {
            // With _rectangleSize < _chunkSize, chunksPerRect below would be 0 and every rectangle
            // would span no columns.
            if (_terrainRoot == null || _chunkSize <= 0 || _rectangleSize < _chunkSize)
            {
                return;
            }
            if (_farMeshRoot == null)
            {
                _farMeshRoot = new GameObject("FarMesh");
                _farMeshRoot.transform.SetParent(_terrainRoot, false);
                _farMeshRoot.layer = LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_Map);
            }

            // 显示区域（区块列），与VoxelTerrain.ProcessChunkMatrix的算法一致
            Vector3 center = TerrainMap.GetInstance() != null ? TerrainMap.GetInstance().TerrainCenterPos : _terrainCenter;
            // _displayAreaXZSize / 2 is integer division. Example: size 256, chunk 16 gives 128 /
            // 16 = 8, and a center x of 40 gives column floor(2.5) = 2. The display then covers
            // columns [-6, 10), sixteen in all.
            int halfDisplay = Mathf.FloorToInt(_displayAreaXZSize / 2 / (float)_chunkSize);
            int centerX = Mathf.FloorToInt(center.x / _chunkSize);
            int centerZ = Mathf.FloorToInt(center.z / _chunkSize);
            ColumnRange display = new ColumnRange(centerX - halfDisplay, centerZ - halfDisplay, centerX + halfDisplay, centerZ + halfDisplay);

            // 地图的区块列范围（地图以原点为中心）
            int chunkNum = _realMapWorldSize / _chunkSize;
            // maxChunk is inclusive, unlike ColumnRange. Example: map 1024, chunk 16 gives 64
            // columns, so minChunk is -32 and maxChunk is 31.
            int minChunk = -chunkNum / 2;
            int maxChunk = chunkNum / 2 - 1;
            int chunksPerRect = _rectangleSize / _chunkSize;
            // The float division floors negatives correctly. Example: with 4 columns per
            // rectangle, -32 / 4 gives -8 and 31 / 4 gives 7, so there are 16 rectangles per axis.
            // Integer division would turn -1 / 4 into 0, not -1.
            int minRect = Mathf.FloorToInt(minChunk / (float)chunksPerRect);
            int maxRect = Mathf.FloorToInt(maxChunk / (float)chunksPerRect);

            for (int rx = minRect; rx <= maxRect; rx++)
            {
                for (int rz = minRect; rz <= maxRect; rz++)
                {
                    Vector2i rectPos = new Vector2i(rx, rz);
                    ColumnRange rect = new ColumnRange(rx * chunksPerRect, rz * chunksPerRect, (rx + 1) * chunksPerRect, (rz + 1) * chunksPerRect);
                    ColumnRange inside = Intersect(rect, display);
                    ColumnRange builtInside;
                    // Struct equality compares all four fields. Because Intersect turns every
                    // empty overlap into zeros, a rectangle wholly outside the display is not
                    // rebuilt as the display moves elsewhere.
                    if (!isRebuildAll && _dictRectangleDisplay.TryGetValue(rectPos, out builtInside) && builtInside.Equals(inside))
                    {
                        continue;
                    }
                    _dictRectangleDisplay[rectPos] = inside;
                    GameObject obj;
                    if (_dictRectangleObj.TryGetValue(rectPos, out obj))
                    {
                        // The old rectangle and its mesh are destroyed before the replacement is
                        // built, so a rectangle that now has no columns disappears.
                        DestroyRectangle(obj);
                        _dictRectangleObj.Remove(rectPos);
                    }
                    // minChunk and maxChunk let BuildRectangle skip columns past the map edge when
                    // the map size is not a whole number of rectangles.
                    obj = BuildRectangle(rectPos, rect, inside, minChunk, maxChunk);
                    if (obj != null)
                    {
                        _dictRectangleObj[rectPos] = obj;
                    }
                }
            }
        }

        private static ColumnRange Intersect(ColumnRange a, ColumnRange b)
        {
            ColumnRange range = new ColumnRange(Mathf.Max(a.minX, b.minX), Mathf.Max(a.minZ, b.minZ), Mathf.Min(a.maxX, b.maxX), Mathf.Min(a.maxZ, b.maxZ));
            // Example: rect [0,4) and display [-6,10) give [0,4), so every column is inside and
            // BuildRectangle returns null. Disjoint ranges give the zeroed empty range.
            if (range.maxX <= range.minX || range.maxZ <= range.minZ)
            {
                return new ColumnRange();
            }
            return range;
        }

        /// <summary>
        /// 合并矩形内显示区域以外的区块列网格；最多用MaterialMgr.TexturePerDraw张贴图（总权值最大的几张）
        /// </summary>
        private GameObject BuildRectangle(Vector2i rectPos, ColumnRange rect, ColumnRange inside, int minChunk, int maxChunk)
        {
            List<CMeshData> lstMeshData = new List<CMeshData>();
            for (int x = rect.minX; x < rect.maxX; x++)
            {
                for (int z = rect.minZ; z < rect.maxZ; z++)
                {
                    if (x < minChunk || x > maxChunk || z < minChunk || z > maxChunk || inside.Contains(x, z))
                    {
                        continue;
                    }
                    foreach (CMeshData meshData in Data.GetInstance().chunkHighResMeshDataMeanager.GetMeshDataByXZ(new Vector2i(x, z), true))
                    {
                        // Normals are appended alongside vertices below, so a column whose normal
                        // count differs would misalign the combined lists; empty pieces add
                        // nothing.
                        if (meshData.meshVertices.Count > 0 && meshData.meshTrianges.Count > 0 && meshData.meshNormals.Count == meshData.meshVertices.Count)
                        {
                            lstMeshData.Add(meshData);
                        }
                    }
                }
            }
            // Returning null leaves no entry in _dictRectangleObj, while _dictRectangleDisplay
            // keeps the range.
            if (lstMeshData.Count == 0)
            {
                return null;
            }

            // 各贴图的总权值，取最大的几张
            Dictionary<int, float> dictTextureWeight = new Dictionary<int, float>();
            foreach (CMeshData meshData in lstMeshData)
            {
                // lstBlendFactors holds one array per vertex, and factors[i] is the weight of
                // texture lstTextureIndex[i] in that piece. Summing over all vertices ranks
                // textures by how much surface they cover.
                for (int v = 0; v < meshData.lstBlendFactors.Count; v++)
                {
                    float[] factors = meshData.lstBlendFactors[v];
                    for (int i = 0; i < factors.Length && i < meshData.lstTextureIndex.Count; i++)
                    {
                        float weight;
                        dictTextureWeight.TryGetValue(meshData.lstTextureIndex[i], out weight);
                        dictTextureWeight[meshData.lstTextureIndex[i]] = weight + factors[i];
                    }
                }
            }
            List<int> textureIndexList = new List<int>(dictTextureWeight.Keys);
            // Sorts in descending order of total weight; ties may come out in any order.
            textureIndexList.Sort((a, b) => dictTextureWeight[b].CompareTo(dictTextureWeight[a]));
            if (textureIndexList.Count > MaterialMgr.TexturePerDraw)
            {
                textureIndexList.RemoveRange(MaterialMgr.TexturePerDraw, textureIndexList.Count - MaterialMgr.TexturePerDraw);
            }
            // When no piece carries blend factors, texture 0 is used, so the material is always
            // asked for at least one texture.
            if (textureIndexList.Count == 0)
            {
                textureIndexList.Add(0);
            }
            List<int> enableList;
            // enableList maps shader channel k to a position in textureIndexList, with -1 for an
            // unused channel, as the loop below reads it.
            Material material = MaterialMgr.Instance.GetFarMeshMaterial(textureIndexList, out enableList);

            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<int> triangles = new List<int>();
            List<Vector2> uv = new List<Vector2>();
            List<Vector2> uv2 = new List<Vector2>();
            // Reused for every vertex and reset channel by channel. Channels 0 to 3 end up in uv
            // (0,1) and uv2 (2,3).
            float[] slotWeights = new float[MaterialMgr.TexturePerDraw];
            foreach (CMeshData meshData in lstMeshData)
            {
                // Offsets this piece's triangle indices. Example: if the first piece had 100
                // vertices, index 0 of the second becomes 100.
                int startIndex = vertices.Count;
                vertices.AddRange(meshData.meshVertices);
                normals.AddRange(meshData.meshNormals);
                foreach (int index in meshData.meshTrianges)
                {
                    triangles.Add(startIndex + index);
                }
                for (int v = 0; v < meshData.meshVertices.Count; v++)
                {
                    // 着色器第k通道 -> textureIndexList中的位置 -> 该网格数据里的权值
                    float weightSum = 0f;
                    for (int k = 0; k < slotWeights.Length; k++)
                    {
                        slotWeights[k] = 0f;
                        // A vertex without a blend-factor array gets zero weight in every channel.
                        if (k < enableList.Count && enableList[k] != -1 && v < meshData.lstBlendFactors.Count)
                        {
                            // Each piece stores its textures in its own order, so the kept texture
                            // is looked up per piece; a piece that lacks it gives weight 0.
                            int slot = meshData.lstTextureIndex.IndexOf(textureIndexList[enableList[k]]);
                            if (slot != -1 && slot < meshData.lstBlendFactors[v].Length)
                            {
                                slotWeights[k] = meshData.lstBlendFactors[v][slot];
                            }
                        }
                        weightSum += slotWeights[k];
                    }
                    // This renormalizes what is left after dropping textures. Example: kept
                    // weights 0.5 and 0.3 with 0.2 dropped become 0.625 and 0.375. Sums of 0.01 or
                    // less are left as they are.
                    if (weightSum > 0.01f)
                    {
                        for (int k = 0; k < slotWeights.Length; k++)
                        {
                            slotWeights[k] /= weightSum;
                        }
                    }
                    uv.Add(new Vector2(slotWeights[0], slotWeights[1]));
                    uv2.Add(new Vector2(slotWeights[2], slotWeights[3]));
                }
            }

            Mesh mesh = new Mesh();
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.SetNormals(normals);
            mesh.SetUVs(0, uv);
            mesh.SetUVs(1, uv2);
            mesh.RecalculateBounds();

            GameObject obj = new GameObject("FarMesh: " + rectPos);
            obj.layer = LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_Map);
            obj.transform.SetParent(_farMeshRoot.transform, false);
            obj.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            // Shadow settings follow the material info shared with the rest of the terrain.
            renderer.receiveShadows = MaterialMgr.Instance.GetMatInfo().recieveShadow;
            renderer.shadowCastingMode = MaterialMgr.Instance.GetMatInfo().castShadow ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
            if (IsUseAllCollider)
            {
                // The collider shares the rendered mesh, so DestroyRectangle frees both together.
                obj.AddComponent<MeshCollider>().sharedMesh = mesh;
            }
            return obj;
        }

        private void DestroyRectangle(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            MeshFilter meshFilter = obj.GetComponent<MeshFilter>();
            if (meshFilter != null && meshFilter.sharedMesh != null)
            {
                // A mesh created with new Mesh is not freed with its GameObject, so it is
                // destroyed explicitly.
                GameObject.Destroy(meshFilter.sharedMesh);
            }
            GameObject.Destroy(obj);
        }
    }
}
