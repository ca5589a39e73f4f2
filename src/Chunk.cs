/*
 * Represents one terrain chunk. It builds a ChunkMesh from its ChunkData through the ChunkBuilder
 * singleton, or takes mesh data from the chunk high-res mesh data manager when that manager is
 * enabled, and turns the result into Unity objects under a per-chunk parent GameObject.
 * BuildImmediately runs data init, mesh build and ApplyTerrain in one call. EnqueueVoxel queues
 * BuildAction, which applies terrain without rebuilding the mesh. ApplyTerrain lays out the
 * parent's children as a collider at index 0 followed by one renderer per material pass, each fed
 * its own slice of texture indices and blend weights. Clear and Free release cached data, the mesh
 * reference and the GameObjects, and initChunk resets the flags for a new position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    class Chunk : SimpleObject
    {
        /// <summary>
        /// 区块坐标
        /// </summary>
        private Vector3i _chunkPos = Vector3i.zero;
        /// <summary>
        /// 区块坐标的XZ坐标
        /// </summary>
        public Vector2i ChunkPosXZ = Vector2i.zero;
        /// <summary>
        /// 是否有边界点
        /// </summary>
        public bool isBoundaryHasVertex;
        /// <summary>
        /// 是否有顶点
        /// </summary>
        public bool isHasVertex = true;
        /// <summary>
        /// 是否第一次双轮廓生成
        /// </summary>
        public bool isFirstDualBuild = true;
        /// <summary>
        /// 是否编辑过
        /// </summary>
        public bool isEdited;
        /// <summary>
        /// 是否初始化
        /// </summary>
        public bool isInitChunkData;
        /// <summary>
        /// 世界坐标
        /// </summary>
        private Vector3 _worldPos = Vector3.zero;
        /// <summary>
        /// 是否第一次构建
        /// </summary>
        private bool _isFirstBuild = true;
        /// <summary>
        /// 高精度生成器
        /// </summary>
        public ChunkData chunkData;
        /// <summary>
        /// Mesh数据
        /// </summary>
        private ChunkMesh _chunkMesh;
        /// <summary>
        /// 地形
        /// </summary>
        private VoxelMap _map;
        /// <summary>
        /// Chunk的父亲
        /// </summary>
        public GameObject _chunkMain;
        /// <summary>
        /// 是否初始化渲染对象
        /// </summary>
        private bool _initRenderObject = false;

        /// <summary>
        /// 是否显示
        /// </summary>
        private bool _isChunkShow = false;

        /// <summary>
        /// ChunkRenderer
        /// </summary>
        private List<MeshRenderer> _lstChunkRenderer = new List<MeshRenderer>();

        /// <summary>
        /// ChunkMeshFilter
        /// </summary>
        private List<MeshFilter> _lstChunkMeshFilter = new List<MeshFilter>();

        /// <summary>
        /// Filled by ApplyTerrain with one renderer per material pass, in pass order, and emptied
        /// by ClearChunkMainChildren; callers receive the live list itself.
        /// </summary>
        public List<MeshRenderer> ChunkRenderer { get { return _lstChunkRenderer; } }

        public List<MeshFilter> ChunkMeshFilter { get { return _lstChunkMeshFilter; } }

        public ChunkMesh Mesh { get { return _chunkMesh; } }

        /// <summary>
        /// Set false at the end of BuildVoxel and whenever ApplyTerrain finds usable mesh data;
        /// only initChunk sets it back to true.
        /// </summary>
        public bool IsFirstBuild
        {
            get
            {
                return _isFirstBuild;
            }
        }

        public Vector3 ChunkWorldPosition
        {
            get
            {
                return _worldPos;
            }
            set
            {
                _worldPos = value;
            }
        }

        /// <summary>
        /// Setting the flag also toggles the parent GameObject when it exists; if it does not exist
        /// yet, InitRenderObject applies the stored value when it creates the object.
        /// </summary>
        public bool IsChunkShow
        {
            get
            {
                return _isChunkShow;
            }
            set
            {
                _isChunkShow = value;
                if (_chunkMain != null)
                {
                    _chunkMain.SetActive(_isChunkShow);
                }
            }
        }

        public Vector3i ChunkPosition
        {
            get
            {
                return _chunkPos;
            }
            set
            {
                _chunkPos = value;
            }
        }

        /// <summary>
        /// Meaningful only for a chunk with no surface, where it reports the sign of the first iso
        /// value from chunkData, so chunkData must be set. A chunk with vertices reports 0.
        /// </summary>
        public int Sign
        {
            get
            {
                if (!isHasVertex)
                {
                    return chunkData.GetFirstIsoValueSign();
                }
                return 0;
            }
        }

        /// <summary>
        /// Only stores the map; position and flags come from initChunk.
        /// </summary>
        public Chunk(VoxelMap map)
        {
            //初始化地形
            _map = map;
        }

        public Chunk()
        {

        }

        #region 区块初始化

        /// <summary>
        /// 区块初始化
        /// </summary>
        /// <param name="map">地形</param>
        /// <param name="worldPosition">世界坐标</param>
        /// <param name="chunkPos">区块坐标</param>
        public void initChunk(VoxelMap map, Vector3 worldPosition, Vector3i chunkPos)
        {
            // Positions are stored before the flags are reset. ChunkPosXZ drops the y coordinate,
            // so chunk (3,1,-2) gets XZ (3,-2).
            _map = map;
            ChunkWorldPosition = worldPosition;
            ChunkPosition = chunkPos;
            ChunkPosXZ.x = chunkPos.x;
            ChunkPosXZ.y = chunkPos.z;

            //区块属性
            this.isBoundaryHasVertex = false;
            // isHasVertex starts true so the build paths run InitChunkData and BuildVoxel before
            // the chunk can be treated as empty.
            this.isHasVertex = true;
            this.isFirstDualBuild = true;

            this.isEdited = false;
            this.isInitChunkData = false;
            this._isFirstBuild = true;
            this._initRenderObject = false;
            this._isChunkShow = false;
        }

        #endregion

        #region 清理
        /// <summary>
        /// 清理区块
        /// </summary>
        public void Clear()
        {
            //清理Data缓存
            if (!isEdited)
            {
                // Cached chunk data is released only for unedited chunks, so an edited chunk
                // leaves its entry in the Data cache.
                Data.GetInstance().ReleaseChunkData(_chunkPos);
            }
            //清理Mesh数据
            _chunkMesh = null;
            //清理高精度Data数据
            chunkData = null;
            //清理节点对象
            if (_chunkMain != null)
            {
                // Meshes are destroyed before the parent, because destroying a GameObject does not
                // destroy meshes assigned through sharedMesh.
                ClearChunkMainChildren();
                GameObject.Destroy(_chunkMain);
                _chunkMain = null;
            }
        }

        /// <summary>
        /// Destroys the meshes of the tracked filters and empties both tracking lists. The child
        /// GameObjects stay in place so ApplyTerrain can reuse them.
        /// </summary>
        private void ClearChunkMainChildren()
        {
            for (int i = 0; i < _lstChunkMeshFilter.Count; i++)
            {
                GameObject.Destroy(_lstChunkMeshFilter[i].sharedMesh);
            }
            _lstChunkRenderer.Clear();
            _lstChunkMeshFilter.Clear();
        }
        #endregion

        #region 构建区块

        /// <summary>
        /// 构建区块
        /// </summary>
        /// <param name="queue">构建队列</param>
        public void EnqueueVoxel(Queue<System.Action> queue)
        {
            // Queues BuildAction as a delegate, so the chunk's state is read when the queue runs
            // it, not at enqueue time.
            queue.Enqueue(BuildAction);
        }

        /// <summary>
        /// 构建行为
        /// </summary>
        public void BuildAction()
        {
            // Edit mode initializes chunk data on first use and returns when isHasVertex is false
            // afterwards. Neither mode rebuilds the mesh here, so ApplyTerrain uses whatever
            // _chunkMesh or manager data already exists.
            bool isGetDataFromMeshManager = Data.GetInstance().chunkHighResMeshDataMeanager.IsEnable;
            //编辑模式生成区块
            if (TerrainMap.GetInstance<VoxelTerrain>().GetMapRunTimeMode() == RuntimeMode.Edit)
            {
                if (!isInitChunkData)
                {
                    InitChunkData();
                    if (!isHasVertex)
                    {
                        return;
                    }
                }
                ApplyTerrain(false, isGetDataFromMeshManager);
            }
            //运行模式生成区块
            else if (TerrainMap.GetInstance<VoxelTerrain>().GetMapRunTimeMode() == RuntimeMode.Play)
            {
                ApplyTerrain(false, isGetDataFromMeshManager);
            }
        }

        /// <summary>
        /// 立即构建（否则会放入队列中构建）
        /// </summary>
        public void BuildImmediately()
        {
            // Unlike BuildAction, this path calls BuildVoxel, so the mesh reflects current data
            // before ApplyTerrain runs.
            bool isGetDataFromMeshManager = Data.GetInstance().chunkHighResMeshDataMeanager.IsEnable;
            //编辑模式生成区块
            if (TerrainMap.GetInstance<VoxelTerrain>().GetMapRunTimeMode() == RuntimeMode.Edit)
            {
                if (!isInitChunkData)
                {
                    InitChunkData();
                    if (!isHasVertex)
                    {
                        return;
                    }
                }

                BuildVoxel(true);
                // 是否编辑过
                if (isEdited)
                {
                    // An edited chunk pushes its freshly built mesh into the mesh manager through
                    // ChangeMeshData instead of reading the stored one; the flag only matters when
                    // the manager is enabled.
                    ApplyTerrain(true, isGetDataFromMeshManager);
                }
                else
                {
                    ApplyTerrain(false, isGetDataFromMeshManager);
                }

            }
            //运行模式生成区块
            else if (TerrainMap.GetInstance<VoxelTerrain>().GetMapRunTimeMode() == RuntimeMode.Play)
            {
                //不使用全局Mesh的方式
                if (!isGetDataFromMeshManager)
                {
                    // This branch runs only without the mesh manager; with the manager enabled,
                    // play mode skips data init and building and relies on the manager's stored
                    // mesh.
                    if (!isInitChunkData)
                    {
                        InitChunkData();
                        if (!isHasVertex)
                        {
                            return;
                        }
                    }
                    BuildVoxel(true);
                }
                //玩游戏情况下，不管是否编辑，都用最原始的Mesh（高精度格子信息里面）来创建物体
                ApplyTerrain(false, isGetDataFromMeshManager);
            }
        }

        /// <summary>
        /// 构建ChunkData
        /// </summary>
        /// <param name="isImmediately">是否立即创建，否则会放入队列中创建</param>
        private void BuildVoxel(bool isImmediately)
        {
            // The mesh comes from ChunkMesh.Pool and goes back to it below when the build yields
            // nothing. After this method, _chunkMesh is either a mesh with vertices and indices or
            // null.
            if (_chunkMesh == null)
            {
                _chunkMesh = ChunkMesh.Pool.Get();
            }
            // The flat-terrain shortcut is tried only for non-immediate builds. If FlatBuild emits
            // no indices, the full Build runs on the same mesh object.
            if (!isImmediately && ChunkBuilder.GetInstance().IsCanUseFlatBuild(this))
            {
                ChunkBuilder.GetInstance().FlatBuild(this, _chunkMesh);

                // 判断chunk是否使用平坦地形顶点优化生成
                if (_chunkMesh.indices.Count == 0)
                {
                    ChunkBuilder.GetInstance().Build(this, _chunkMesh);
                }
            }
            else
            {
                ChunkBuilder.GetInstance().Build(this, _chunkMesh);
            }

            //重置边界点信息
            isBoundaryHasVertex = false;
            isHasVertex = false;
            // A mesh counts as a surface only with both vertices and indices. Normals, twin-vertex
            // harmonizing, the border flag and blend factors are then computed in this order, and
            // unused blend factors are removed before the material count is derived.
            if (_chunkMesh.vertices.Count > 0 && _chunkMesh.indices.Count > 0)
            {
                isHasVertex = true;
                ChunkBuilder.GetInstance().ComputeUnSmoothedNormals(_chunkMesh);
                ChunkBuilder.GetInstance().HarmonizeTwinVertices(_chunkMesh, this);
                isBoundaryHasVertex = ChunkBuilder.GetInstance().IsBoundaryHasVertex(_chunkMesh);
                //根据Mesh计算BlendFactors
                ChunkBuilder.GetInstance().ComputeCustomBlendMaterialBlendFactors(_chunkMesh);
                ChunkBuilder.GetInstance().RemoveUnuseBlendFactor(_chunkMesh);
                if (_chunkMesh.blendFactors.Count > 0)
                {
                    // One material pass covers TexturePerDraw textures, so the pass count is the
                    // first vertex's blend-factor length divided by that and rounded up. With 10
                    // factors and a TexturePerDraw of 4, ceil(2.5) gives 3 passes.
                    _chunkMesh.needMatNumber = Mathf.CeilToInt(_chunkMesh.blendFactors[0].Length * 1.0f / MaterialMgr.TexturePerDraw);
                }
            }
            else
            {
                // An empty result goes back to the pool so the chunk holds no mesh.
                ChunkMesh.Pool.Free(_chunkMesh);
                _chunkMesh = null;
            }
            // The chunk is marked as built even when empty, which IsBuildVoxeled relies on.
            _isFirstBuild = false;
        }

        /// <summary>
        /// 构建完成，返回Mesh数据
        /// </summary>
        /// <returns></returns>
        public ChunkMesh bulidAndOutMeshData()
        {
            // Runs the full immediate build without creating any GameObjects; the returned mesh is
            // null when the chunk has no surface.
            BuildVoxel(true);
            return _chunkMesh;
        }
        #endregion

        #region 构建可视化物体

        private void InitRenderObject()
        {
            _initRenderObject = true;
            // The parent keeps its local transform relative to the map's chunkParent, since
            // worldPositionStays is false, and starts with the current show flag.
            _chunkMain = new GameObject();
            _chunkMain.name = "Chunk: " + _chunkPos;
            _chunkMain.transform.SetParent(_map.chunkParent, false);
            _chunkMain.layer = LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_Map);
            _chunkMain.SetActive(_isChunkShow);
        }

        /// <summary>
        /// The isEdited parameter hides the field of the same name. Mesh arrays come either from
        /// the mesh manager or from _chunkMesh. On missing or empty data, isHasVertex is set false
        /// and the method returns before any GameObject is created.
        /// </summary>
        private void ApplyTerrain(bool isEdited, bool isGetDataFromMeshManager)
        {
            //清理格子的实例物体
            if (_chunkMain != null)
            {
                // Destroys the meshes of the previous passes and empties the lists; each pass
                // below re-adds its renderer and filter.
                ClearChunkMainChildren();
            }

            int needMatNumber;
            List<Vector3> verts;
            List<int> tris;
            List<Vector3> normals;
            List<int> lstTexIndex;
            List<float[]> lstBlendFactors;
            if (isGetDataFromMeshManager)
            {
                CMeshData meshData = null;
                // Unedited chunks read the stored mesh. Edited chunks replace the stored entry
                // with _chunkMesh and use whatever comes back.
                if (!isEdited)
                {
                    meshData = Data.GetInstance().chunkHighResMeshDataMeanager.GetMeshData(_chunkPos, false);
                }
                else
                {
                    meshData = Data.GetInstance().chunkHighResMeshDataMeanager.ChangeMeshData(_chunkPos, _chunkMesh);
                }

                if (meshData == null || meshData.meshVertices.Count == 0 || meshData.meshTrianges.Count == 0 || meshData.meshNormals.Count == 0)
                {
                    isHasVertex = false;
                    return;
                }
                needMatNumber = meshData.needMatNumber;
                verts = meshData.meshVertices;
                tris = meshData.meshTrianges;
                normals = meshData.meshNormals;
                lstTexIndex = meshData.lstTextureIndex;
                lstBlendFactors = meshData.lstBlendFactors;
            }
            else
            {
                if (_chunkMesh == null || _chunkMesh.indices.Count == 0 || _chunkMesh.unsmoothedNormals.Count == 0 || _chunkMesh.vertices.Count == 0)
                {
                    isHasVertex = false;
                    return;
                }
                needMatNumber = _chunkMesh.needMatNumber;
                verts = _chunkMesh.vertices;
                tris = _chunkMesh.indices;
                normals = _chunkMesh.unsmoothedNormals;
                lstTexIndex = _chunkMesh.textureIndexList;
                lstBlendFactors = _chunkMesh.blendFactors;
            }
            isHasVertex = true;
            this._isFirstBuild = false;

            //挂上GameObject
            if (!_initRenderObject)
            {
                InitRenderObject();
            }

            //创建碰撞体
            GameObject goCollider = null;
            // Child 0 is the collider, created on the first apply and reused afterwards. The
            // renderer for pass i lives at child i + 1.
            if (_chunkMain.transform.childCount == 0)
            {
                goCollider = new GameObject();
                goCollider.name = "Collider";
                goCollider.transform.SetParent(_chunkMain.transform, false);
                goCollider.layer = LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_Map);
                goCollider.AddComponent<MeshCollider>();
            }
            else
            {
                goCollider = _chunkMain.transform.GetChild(0).gameObject;
            }

            //创建otherRenderer物体
            for (int i = 0; i < needMatNumber; i++)
            {
                int index = i;

                // Pass i takes texture indices i*TexturePerDraw through i*TexturePerDraw +
                // TexturePerDraw - 1, stopping at the end of the list, so the last pass may get
                // fewer.
                List<int> lst = new List<int>();
                //添加基础材质的贴图索引
                for (int j = 0; j < MaterialMgr.TexturePerDraw; j++)
                {
                    if (lstTexIndex.Count > index * MaterialMgr.TexturePerDraw + j)
                    {
                        lst.Add(lstTexIndex[index * MaterialMgr.TexturePerDraw + j]);
                    }
                }
                List<int> enableList = null;
                Material chunkMat = null;
                // Pass 0 uses the base-layer material and later passes use the add-layer material.
                // enableList tells which blend column within this slice feeds each of up to four
                // slots, and a -1 entry gives that slot weight 0.
                if (index == 0)
                    chunkMat = MaterialMgr.Instance.GetGroundBaseLayerMaterial(lst, out enableList);
                else
                    chunkMat = MaterialMgr.Instance.GetGroundAddLayerMaterial(lst, out enableList);

                // Set uvs to default values
                var uv = new Vector2[lstBlendFactors.Count];
                // Four weights per vertex are packed into uv.xy and uv2.xy, one per slot. Each is
                // read from the vertex's blend-factor array at the enableList entry plus the pass
                // offset index*TexturePerDraw.
                var uv2 = new Vector2[lstBlendFactors.Count];

                Color[] colors = new Color[normals.Count];

                for (int j = 0; j < lstBlendFactors.Count; j++)
                {
                    float weightSum = 0;
                    float[] fw = lstBlendFactors[j];
                    // 0
                    uv[j].x = enableList.Count > 0 && enableList[0] != -1 ? fw[enableList[0] + index * MaterialMgr.TexturePerDraw] : 0;
                    // 1
                    uv[j].y = enableList.Count > 1 && enableList[1] != -1 ? fw[enableList[1] + index * MaterialMgr.TexturePerDraw] : 0;
                    // 2
                    uv2[j].x = enableList.Count > 2 && enableList[2] != -1 ? fw[enableList[2] + index * MaterialMgr.TexturePerDraw] : 0;
                    // 3
                    uv2[j].y = enableList.Count > 3 && enableList[3] != -1 ? fw[enableList[3] + index * MaterialMgr.TexturePerDraw] : 0;

                    weightSum += uv[j].x;
                    weightSum += uv[j].y;
                    weightSum += uv2[j].x;
                    weightSum += uv2[j].y;
                    // Weights are scaled to sum to 1 only when their sum exceeds 0.01. For 0.2,
                    // 0.2, 0, 0 the sum is 0.4, and the weights become 0.5, 0.5, 0, 0. With a zero
                    // sum the reciprocal is infinite but is never applied.
                    float normalisation = 1 / weightSum;
                    if (weightSum > 0.01f)
                    { // this should be ok to use, since the total energy will mostly be controlled by the biggest value
                        uv[j].x *= normalisation;
                        uv[j].y *= normalisation;
                        uv2[j].x *= normalisation;
                        uv2[j].y *= normalisation;
                    }
                    Vector3 normal = normals[j];
                    // Near-zero normals are replaced by straight up, so the color always carries a
                    // usable direction.
                    if (normal.sqrMagnitude < 0.001f)
                        normal = new Vector3(0.0f, 1.0f, 0.0f);
                    // The color's rgb holds the normal and its alpha the weight sum taken before
                    // scaling, 0.4 in the example above.
                    colors[j] = new Color(normal.x, normal.y, normal.z, weightSum);
                }

                var mesh = new Mesh();
                mesh.SetVertices(verts);
                mesh.SetTriangles(tris, 0);
                mesh.SetNormals(normals);
                mesh.uv = uv;
                mesh.uv2 = uv2;
                mesh.RecalculateBounds();
                // Only add-layer passes receive vertex colors; pass 0 gets none.
                if (i > 0)
                    mesh.colors = colors;

                GameObject goOtherRenderer = null;
                // Existing renderer children are reused by index; new ones get their own
                // MeshFilter and MeshRenderer.
                if (_chunkMain.transform.childCount > i + 1)
                {
                    goOtherRenderer = _chunkMain.transform.GetChild(i + 1).gameObject;
                }
                else
                {
                    goOtherRenderer = new GameObject();
                    goOtherRenderer.name = "Renderer + " + i;
                    goOtherRenderer.layer = LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_Map);
                    goOtherRenderer.AddComponent<MeshFilter>();
                    goOtherRenderer.AddComponent<MeshRenderer>();
                    goOtherRenderer.transform.SetParent(_chunkMain.transform, false);
                }
                MeshRenderer ren = goOtherRenderer.GetComponent<MeshRenderer>();
                _lstChunkRenderer.Add(ren);
                ren.receiveShadows = MaterialMgr.Instance.GetMatInfo().recieveShadow;
                ren.shadowCastingMode = MaterialMgr.Instance.GetMatInfo().castShadow ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
                ren.sharedMaterial = chunkMat;

                MeshFilter mf = goOtherRenderer.GetComponent<MeshFilter>();
                // The previous mesh is destroyed immediately, so it is gone before the new one is
                // assigned.
                if (mf.sharedMesh != null)
                    GameObject.DestroyImmediate(mf.sharedMesh);

                mf.sharedMesh = mesh;
                _lstChunkMeshFilter.Add(mf);
            }
            if (_lstChunkMeshFilter.Count > 0)
            {
                // The collider shares the pass-0 mesh. Every pass uses the same vertices and
                // triangles, so collision matches all of them.
                goCollider.GetComponent<MeshCollider>().sharedMesh = _lstChunkMeshFilter[0].sharedMesh;
            }
            ShowChunkRenderer();

            //销毁一下多余的
            for (int i = _chunkMain.transform.childCount - 1; i > needMatNumber; i--)
            {
                // Children above index needMatNumber belong to passes from an earlier apply that
                // had more materials. The loop walks down from the last child so indices stay
                // valid while destroying. For 3 passes after a 5-pass apply, children 5 and 4 are
                // removed.
                var child = _chunkMain.transform.GetChild(i);
                GameObject.DestroyImmediate(child.GetComponent<MeshFilter>().sharedMesh);
                GameObject.DestroyImmediate(child.gameObject);
            }
        }
        #endregion

        #region 设置渲染

        /// <summary>
        /// Enables every tracked renderer; does nothing before the parent exists.
        /// </summary>
        public void ShowChunkRenderer()
        {
            if (_chunkMain != null)
            {
                SetChunkRendererActive(true);
            }
        }

        private void SetChunkRendererActive(bool isActive)
        {
            foreach (var ren in _lstChunkRenderer)
            {
                ren.enabled = isActive;
            }
        }

        /// <summary>
        /// Disables the renderers but leaves the parent active, unlike IsChunkShow.
        /// </summary>
        public void HideChunkRenderer()
        {
            if (_chunkMain != null)
            {
                SetChunkRendererActive(false);
            }
        }
        #endregion

        #region 区块辅助方法
        /// <summary>
        /// 这个区块是否生成
        /// </summary>
        /// <returns></returns>
        public bool IsBuildVoxeled()
        {
            // True when the chunk has no surface or has been built at least once; this is
            // equivalent to !isHasVertex || !_isFirstBuild.
            return !isHasVertex || (isHasVertex && !_isFirstBuild);
        }

        /// <summary>
        /// 获得并创建邻居（有就生成，没有就创建并且生成）
        /// </summary>
        /// <param name="dir">方向</param>
        /// <returns></returns>
        public Chunk GetCreateNeighbour(Vector3i dir)
        {
            // The neighbour position is this chunk's position plus dir, so (2,0,5) + (1,0,0) gives
            // (3,0,5).
            Vector3i chunkPos = _chunkPos + dir;
            Chunk akChunk = _map.GetCreate(chunkPos, true);
            return akChunk;
        }
        /// <summary>
        /// 初始化genJobData
        /// </summary>
        public void InitChunkData()
        {
            // Delegates to the map, which receives this chunk.
            _map.InitChunk(this);
        }

        /// <summary>
        /// 获得并创建邻居（有就生成，没有就创建并且生成）
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public Chunk GetBuildingNeighbour(Vector3i dir)
        {
            Vector3i chunkPos = _chunkPos + dir;
            // An existing neighbour gets its data initialized if that has not happened yet. A
            // missing one comes from the map's GetCreate.
            Chunk akChunk = GetNeighbour(dir);
            if (akChunk != null)
            {
                if (!akChunk.isInitChunkData)
                {
                    akChunk.InitChunkData();
                }
                return akChunk;
            }
            Chunk akCreateChunk = _map.GetCreate(chunkPos, true);
            return akCreateChunk;
        }

        /// <summary>
        /// 获得某个方向的邻居
        /// </summary>
        /// <param name="dir">方向</param>
        /// <returns></returns>
        public Chunk GetNeighbour(Vector3i dir)
        {
            Vector3i v = _chunkPos + dir;
            // Returns whatever the map holds at that position, possibly null; nothing is created.
            Chunk ret = _map.GetChunk(v);
            return ret;
        }

        /// <summary>
        /// 获得格子信息
        /// </summary>
        /// <param name="blockPos">格子坐标</param>
        /// <param name="isoValue">输出格子isovalue值</param>
        /// <param name="isVert">true表示找到可用的顶点或者格子数据类型，false表示该格子没有可用数据</param>
        public void TryGetIsoValue(Vector3i blockPos, out float isoValue, out bool isVert)
        {
            isVert = false;
            // The world block position is converted to a chunk-local one before any lookup.
            // chunkData must be set, because the iso value is read before the mesh check.
            Vector3i vLocalBlockPos = VoxelMap.BlockPosToLocalBlockPos(blockPos);

            int nearVert;
            isoValue = chunkData.GetIsoValue(vLocalBlockPos);
            if (Mesh == null || Mesh.block2VerticeIndex == null)
            {
                isVert = false;
                return;
            }
            // isVert is true only when the built mesh maps this local block to a vertex; the iso
            // value is returned either way.
            if (Mesh.block2VerticeIndex.TryGetValue(vLocalBlockPos, out nearVert))
            {
                isVert = true;
            }
        }
        /// <summary>
        /// 获取格子集中的真实坐标
        /// </summary>
        /// <param name="blockPos">格子坐标</param>
        /// <returns></returns>
        public Vector3 TryGetRealPos(Vector3i blockPos)
        {
            Vector3i vLocalBlockPos = VoxelMap.BlockPosToLocalBlockPos(blockPos);

            int nearVert;
            if (Mesh == null || Mesh.block2VerticeIndex == null)
            {
                // Without a mesh mapping, the position falls back to the block grid point. With a
                // BlockSize of 0.5, block (2,0,3) gives (1,0,1.5).
                return blockPos * VoxelMap.BlockSize;
            }
            if (Mesh.block2VerticeIndex.TryGetValue(vLocalBlockPos, out nearVert))
            {
                // Returns the stored vertex position that the mesh maps to this block.
                return Mesh.vertices[nearVert];
            }
            return blockPos * VoxelMap.BlockSize;
        }
        #endregion

        /// <summary>
        /// 释放Chunk
        /// </summary>
        public override void Free()
        {
            // Freeing only runs Clear; the flags stay as they are until initChunk.
            Clear();
        }
    }
}
