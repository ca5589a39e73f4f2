/*
 * Merges the meshes of this region's shown chunks into child objects under one root, one group per
 * shared material, and hides the source chunk renderers while the merged copies are visible.
 * CombineChunk drives the path: Combiner queues renderer and filter pairs in _dictChunkObjectMesh,
 * and CreateCombinerObj fills numbered child slots from that queue and then empties it. HideChunks
 * runs last. ReleaseCombine destroys the root and asks the map to drop the area once no chunk
 * positions remain. ReleaseCombineByEditor only deactivates the root and reshows the chunks, so
 * the next combine reuses the existing children.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VoxelTerrainCore
{
    /// <summary>
    /// One source renderer and filter pair queued for merging; Combiner sets only meshFileter and
    /// meshRenderer.
    /// </summary>
    class CombineData
    {
        public CMeshData meshData;
        public MeshFilter meshFileter;
        public MeshRenderer meshRenderer;

        public Vector2[] uvs;//同一图集的不同贴图，需要各自的uv偏移过来  
        public Vector2[] uv2s;
        public Color[] colors;

    }

    class VoxelArea
    { 
        private Vector2i _areaPos = Vector2i.zero;
        public Vector2i AreaPos { get { return _areaPos; } }
        /// <summary>
        /// Stores positions, not chunk references, so each chunk is looked up through _map when
        /// used and a chunk the map no longer returns yields null and is skipped.
        /// </summary>
        private HashSet<Vector3i> _chunksPos = new HashSet<Vector3i>();
        /// <summary>
        /// Material-keyed queue filled by Combiner and cleared at the end of CreateCombinerObj.
        /// </summary>
        private Dictionary<Material, List<CombineData>> _dictChunkObjectMesh = new Dictionary<Material, List<CombineData>>();
        private GameObject _areaMain = null;
        private Transform _parent = null;
        private VoxelMap _map = null;
        private List<int> textureList = new List<int>();

        public bool IsCombined = false;
        public bool IsShow = false;
        /// <summary>
        /// Vertex ceiling per merged mesh, kept below the 65535 reachable with Unity's default
        /// 16-bit index buffers.
        /// </summary>
        private int nVerterMaxCount = 65000;
        public VoxelArea(VoxelMap map, Vector2i areaPos, Transform parent)
        {
            _areaPos = areaPos;
            _parent = parent;
            _map = map;
        }
        public void Clear()
        {
            if (_areaMain != null)
            {
                ReleaseRenderObject();
                GameObject.Destroy(_areaMain);
            }
        }
        public GameObject AreaMain { get { return _areaMain; } }
        public void AddChunk(Chunk chunk)
        {
            _chunksPos.Add(chunk.ChunkPosition);
        }
        public void RemoveChunk(Chunk chunk)
        {
            _chunksPos.Remove(chunk.ChunkPosition);
        }
        /// <summary>
        /// IsCombined is set even when nothing qualifies and no root gets built, so IsCanCombine
        /// stays false until a release.
        /// </summary>
        public void CombineChunk()
        {
            IsCombined = true;
            Combiner();
            HideChunks();
        }
        public bool IsCanCombine()
        {
            return !IsCombined && IsShow;
        }
        public bool IsCanRelease()
        {
            return _areaMain != null && !IsShow;
        }
        public bool IsCanHideRender()
        {
            return AreaMain != null && AreaMain.activeSelf;
        }
        /// <summary>
        /// Unlike Clear, this nulls the root and resets IsCombined so the next CombineChunk builds
        /// a fresh root; the chunks themselves are not reshown here.
        /// </summary>
        public void ReleaseCombine()
        {
            if (_areaMain != null)
            {
                ReleaseRenderObject();
                GameObject.Destroy(_areaMain);
            }
            _areaMain = null;
            IsCombined = false;
            if (_chunksPos.Count == 0)
            {
                _map.RemoveArea(_areaPos);
            }
        }
        void HideComibner()
        {
            if (_areaMain != null)
            {
                _areaMain.SetActive(false);
            }

        }
        /// <summary>
        /// Keeps the root and its meshes and only deactivates them; the next CreateCombinerObj
        /// reactivates the root and overwrites child meshes slot by slot.
        /// </summary>
        public void ReleaseCombineByEditor()
        {
            ShowChunks();
            HideComibner();
            IsCombined = false;
        }

        static List<Vector3> vertices = new List<Vector3>();
        static List<Vector3> normals = new List<Vector3>();
        static List<Color> colors = new List<Color>();
        static List<Vector2> uv = new List<Vector2>();
        static List<Vector2> uv2 = new List<Vector2>();
        static List<int> newTriangles = new List<int>();

        private void Combiner()
        {
            if (MaterialMgr.TexturePerDraw != 0)
            {
            }
            else
            {
            }

            // A chunk contributes only if it exists, has a root, has renderers and filters, and is
            // currently shown; renderers and filters are paired by index j.
            foreach (var p in _chunksPos)
            {
                var chunk = _map.GetChunk(p);
                if (chunk != null && chunk._chunkMain != null && chunk.ChunkRenderer.Count > 0 && chunk.ChunkMeshFilter.Count > 0 && chunk.IsChunkShow)
                {
                    var lstChunkRender = chunk.ChunkRenderer;
                    var lstVolxMeshFilter = chunk.ChunkMeshFilter;
                    if (lstChunkRender.Count != lstVolxMeshFilter.Count)
                    {
                        UnityEngine.Debug.LogError("Combiner Chunk U3D Obj Error");
                    }
                    for (int j = 0; j < lstChunkRender.Count; j++)
                    {
                        // Skipping filters without a mesh guarantees sharedMesh is non-null when
                        // vertex counts are summed later.
                        if (lstVolxMeshFilter[j].sharedMesh == null)
                            continue;

                        UnityEngine.Material material = lstChunkRender[j].sharedMaterial;
                        CombineData data = new CombineData();
                        data.meshFileter = lstVolxMeshFilter[j];
                        data.meshRenderer = lstChunkRender[j];

                        // The key is the material reference, so only renderers sharing the same
                        // material instance merge into one group.
                        if (!_dictChunkObjectMesh.ContainsKey(material))
                        {
                            _dictChunkObjectMesh[material] = new List<CombineData>();
                        }
                        _dictChunkObjectMesh[material].Add(data);
                    }
                }
            }

            // With nothing queued, no root is created or reactivated and existing children stay as
            // they were.
            if (_dictChunkObjectMesh.Count == 0)
            {
                return;
            }

            CreateCombinerObj();
        }
        /// <summary>
        /// Each child's mesh is destroyed explicitly because a mesh made with new Mesh is not freed
        /// with its GameObject; Destroy is deferred, so childCount stays stable during the loop.
        /// </summary>
        void ReleaseRenderObject()
        {
            for (int i = 0; i < _areaMain.transform.childCount; i++)
            {
                var obj = _areaMain.transform.GetChild(i);
                GameObject.Destroy(obj.GetComponent<MeshFilter>().sharedMesh);
                GameObject.Destroy(obj.gameObject);
            }
        }
        /// <summary>
        /// Sums vertex counts until item i would push the total past the ceiling, then hands items
        /// from i onward to a recursive call, which fills slot num first; this call then fills the
        /// following slot with the items before i. Example with 30000, 30000 and 10000 vertices and
        /// num 0: the third item brings the total to 70000, so the recursion puts it in child 0 and
        /// num becomes 1, then this call merges the first two (60000) into child 1.
        /// </summary>
        void CreateCombinerObj(UnityEngine.Material mat, List<CombineData> lstCombineData, ref int num)
        {
            int vertexCount = 0;
            List<UnityEngine.CombineInstance> lstCombine = new List<UnityEngine.CombineInstance>();
            for (int i = 0; i < lstCombineData.Count; i++)
            {
                vertexCount += lstCombineData[i].meshFileter.sharedMesh.vertexCount;
                if (vertexCount > nVerterMaxCount && i > 0)
                {
                    List<CombineData> lstCombineData2 = new List<CombineData>();
                    for (; i < lstCombineData.Count; i++)
                    {
                        lstCombineData2.Add(lstCombineData[i]);
                    }
                    CreateCombinerObj(mat, lstCombineData2, ref num);
                    break;
                }

                UnityEngine.CombineInstance ci;
                ci = new UnityEngine.CombineInstance();
                ci.mesh = lstCombineData[i].meshFileter.sharedMesh;
                // Vertices are baked with _parent's worldToLocalMatrix multiplied by the source's
                // localToWorldMatrix, in that order; the child and root are parented with
                // worldPositionStays false.
                ci.transform = _parent.worldToLocalMatrix * lstCombineData[i].meshFileter.transform.localToWorldMatrix;
                lstCombine.Add(ci);
            }

            GameObject obj = null;
            MeshFilter meshFilter = null;
            // num is the next slot to fill: an existing child at that index is reused, otherwise a
            // new child with a renderer and filter is added.
            if (_areaMain.transform.childCount > num)
            {
                obj = _areaMain.transform.GetChild(num).gameObject;
                meshFilter = obj.GetComponent<MeshFilter>();
            }
            else
            {
                obj = new GameObject();
                obj.name = "child : + " + _areaPos.ToString();
                obj.transform.SetParent(_areaMain.transform, false);
                obj.layer = LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_Map);
                obj.AddComponent<MeshRenderer>();
                meshFilter = obj.AddComponent<MeshFilter>();
            }
            Mesh combineMesh = new Mesh();
            // mergeSubMeshes true yields a single submesh so one material covers it, and
            // useMatrices true applies each ci.transform.
            combineMesh.CombineMeshes(lstCombine.ToArray(), true, true);
            combineMesh.RecalculateBounds();
            // The replaced mesh was created by an earlier combine and is owned here, so it is
            // destroyed only after the new one is assigned.
            if (meshFilter.sharedMesh != null)
            {
                GameObject.Destroy(meshFilter.sharedMesh);
            }
            meshFilter.sharedMesh = combineMesh;

            obj.SetActive(true);
            obj.GetComponent<MeshRenderer>().sharedMaterial = mat;
            num++;
        }
        void CreateCombinerObj()
        {
            if (_areaMain == null)
            {
                _areaMain = new GameObject();
                _areaMain.name = "Combined Object: + " + _areaPos.ToString();
                _areaMain.transform.SetParent(_parent, false);
                _areaMain.layer = LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_Map);
            }
            else
            {
                _areaMain.SetActive(true);
            }


            // Counts slots filled across all materials; children at index num or higher are
            // leftovers from an earlier, larger combine.
            int num = 0;

            Dictionary<Material, List<CombineData>>.Enumerator itor = _dictChunkObjectMesh.GetEnumerator();
            while (itor.MoveNext())
            {
                var value = itor.Current;
                var lstCombineData = value.Value;
                var mat = value.Key;

                CreateCombinerObj(mat, lstCombineData, ref num);
            }

            if (num < _areaMain.transform.childCount)
            {
                // Destroy is deferred to the end of the frame, so childCount does not shrink while
                // this loop runs.
                for (int i = num; i < _areaMain.transform.childCount; i++)
                {
                    var obj = _areaMain.transform.GetChild(i).gameObject;
                    GameObject.Destroy(obj.GetComponent<MeshFilter>().sharedMesh);
                    GameObject.Destroy(obj.gameObject);
                }
            }

            // Dropping the queued pairs means the next Combiner starts from empty groups instead
            // of re-merging stale ones.
            _dictChunkObjectMesh.Clear();
        }
        /// <summary>
        /// Reshows every chunk the map still returns, not only those HideChunks hid.
        /// </summary>
        void ShowChunks()
        {
            foreach (var p in _chunksPos)
            {
                var chunk = _map.GetChunk(p);
                if (chunk != null)
                {
                    chunk.ShowChunkRenderer();
                }
            }
        }
        /// <summary>
        /// Only shown chunks are hidden, the same condition Combiner used to pick its sources.
        /// </summary>
        void HideChunks()
        {
            foreach (var p in _chunksPos)
            {
                var chunk = _map.GetChunk(p);
                if (chunk != null && chunk.IsChunkShow)
                {
                    chunk.HideChunkRenderer();
                }
            }
        }

    }
}
