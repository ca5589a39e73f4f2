/*
 * Runs a terrain built from one height grid (a HeightMapData holding heights, texture blend
 * weights and a texture list) inside Unity. Each frame it lays out the areas around
 * TerrainCenterPos in near, middle and far rings, choosing each area's level of detail from its
 * neighbours, then passes queued shore edits to the shore mask and sets the area-water edge-blend
 * keywords. A grid comes from one of four paths: a flat default (CreateHeightMap), caller arrays
 * (CreateHeightMapAndFillData), a serialized stream (LoadMapFile, whose second stage can wait for
 * the caller's mesh callback), or procedural data (the two ChangeFromHeightMap overloads). Editing
 * tools read heights and blend weights through the cube, sphere and area helpers as index-aligned
 * lists, and SetPartControlMapData writes those lists back. Most public queries forward to the
 * grid and assume Init and one create or load path have already run.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using VoxelTerrainCore.Script.Road;

namespace VoxelTerrainCore
{
    /// <summary>
    /// Terrain map whose geometry comes from a single height grid; Awake calls Init, and Update and
    /// ProcessImmediately do no area work until a create or load path sets m_isInit.
    /// </summary>
    public class HeightMapTerrain : TerrainMap
    {
        /// <summary>
        /// 高度图数据
        /// </summary>
        private HeightMapData m_heightMapData;

        /// <summary>
        /// Current grid, or null before any create or load and after Clear, so callers outside this
        /// class must check it.
        /// </summary>
        public HeightMapData HMData {
            get { return m_heightMapData; }
        }

        /// <summary>
        /// 记录区域的视野宽度
        /// </summary>
        public static int NoAreaSizeByBlock = 2048 + 128;
        /// <summary>
        /// Far, middle and near ring sizes in blocks, read by ProcessImmediately through GetBounds;
        /// as mutable statics, a change affects every terrain instance. Each area takes the
        /// smallest ring that contains it, and areas inside NoAreaSizeByBlock but outside the far
        /// ring are cleared rather than shown.
        /// </summary>
        public static int FarAreaSizeByBlock = 2048;
        public static int MidAreaSizeByBlock = 512;
        public static int NearAreaSizeByBlock = 64;

        /// <summary>
        /// Constant copies of the default ring sizes; ProcessImmediately reads the static fields
        /// above, so editing these constants does not change its layout.
        /// </summary>
        public const int CLIP_AREA_SIZE_BY_BLOCK = 2048 + 128;
        public const int FAR_AREA_SIZE_BY_BLOCK = 2048;
        public const int MIDDLE_AREA_SIZE_BY_BLOCK = 512;
        public const int NEAR_AREA_SIZE_BY_BLOCK = 64;

        /// <summary>
        /// 是否初始化过
        /// </summary>
        private bool m_isInit = false;

        /// <summary>
        /// 记录区域数据的型
        /// </summary>
        private Transform heightMapParent;

        /// <summary>
        /// Area-coordinate queues, one per ring plus one for cache clearing; Clear empties all four
        /// together.
        /// </summary>
        private Queue<AreaPanel> m_needShowNear = new Queue<AreaPanel>();
        private Queue<AreaPanel> m_needShowMid = new Queue<AreaPanel>();
        private Queue<AreaPanel> m_needShowFar = new Queue<AreaPanel>();
        private Queue<AreaPanel> m_needClearCache = new Queue<AreaPanel>();

        /// <summary>
        /// Grid points whose heights changed since the last frame; a HashSet keeps each point once
        /// however often it is edited, and Update hands the whole set to the shore mask and then
        /// empties it.
        /// </summary>
        private HashSet<Vector3i> _needUpdateShorePoint = new HashSet<Vector3i>();
        /// <summary>
        /// Set by UpdateShoreDataAll; when true, the next qualifying Update rebuilds the whole
        /// shore mask and skips the point set that frame, so points queued after the flag was set
        /// wait for the following frame.
        /// </summary>
        private bool isUpdateShoreDataAll = false;

        /// <summary>
        /// Area grid coordinates x and z, the element type of the ring queues.
        /// </summary>
        private struct AreaPanel
        {
            public int x;
            public int z;
        }

        /// <summary>
        /// Runs Init when Unity wakes the component, so the child container exists before any
        /// create or load call; LoadMapFile and LoadFileData return early when it is missing.
        /// </summary>
        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// Detaches water from the terrain camera before Clear releases the grid, then raises
        /// PostDestroyed so listeners run after teardown.
        /// </summary>
        void OnDestroy()
        {
            RemoveWaterComponentFromTerrainCamera();
            Clear();
            PostDestroyed?.Invoke();
        }
        
        /// <summary>
        /// Sets the terrain type before base.Init so the base already sees HeightMap_Terrain, then
        /// creates a child GameObject whose transform is the parent given to every HeightMapData
        /// built later. SetParent with false keeps the child's local identity transform, so it sits
        /// at this terrain's origin.
        /// </summary>
        protected override void Init()
        {
            m_terrainType = TerrainType.HeightMap_Terrain;
            base.Init();

            GameObject heightMapData = new GameObject("HeightMapTerrain");
            heightMapData.transform.SetParent(transform, false);
            heightMapParent = heightMapData.transform;
        }

        /// <summary>
        /// Returns to the uninitialised state: base state first, then the queues, then the grid,
        /// whose own Clear runs before the reference is dropped. After this, Update skips area
        /// work, and any method that uses m_heightMapData without a null check needs a new create
        /// or load first.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            m_needShowNear.Clear();
            m_needShowMid.Clear();
            m_needShowFar.Clear();
            m_needClearCache.Clear();

            if (null != m_heightMapData)
            {
                m_heightMapData.Clear();
                m_heightMapData = null;
            }

            m_isInit = false;
        }

        /// <summary>
        /// Empty override, so this class does no shore-mask work when ocean info loads.
        /// </summary>
        protected override void LoadAutoShoreMask(OceanInfo oceanInfo)
        { }

        /// <summary>
        /// Keeps x and z and sets y to the stored height of the grid sample the position maps to;
        /// the result is never null.
        /// </summary>
        public override Vector3? GetFireTarget_ByDecorationPos(Vector3 pos)
        {
            Vector3i heightMapPos = this.TransWorldPosToHeightMapCoordinate(pos);
            pos.y = this.GetHeightValue(heightMapPos.x, heightMapPos.z);
            return pos;
        }

        /// <summary>
        /// Length of the grid's texture list, or 0 when no grid exists yet.
        /// </summary>
        public override int GetCountAllTexId()
        {
            if (null != m_heightMapData)
            {
                return m_heightMapData.TextureList.Count;
            }

            return 0;
        }
        
        /// <summary>
        /// Tracks the main camera in ViewPos even before init; once initialised, it lays out areas
        /// around TerrainCenterPos, updates decorations, flushes shore edits and sets up area-water
        /// edge blending.
        /// </summary>
        void Update()
        {
            if(_MainCamera!=null)
            {
                ViewPos = _MainCamera.transform.position;
            }

            if (!m_isInit) 
                return;

            ProcessMatrix(TerrainCenterPos);
            UpdateDecorations(false);

            if (_IsShowOcean && _autoShoreMask != null)
            {
                float beginTime = Time.realtimeSinceStartup;

                // A pending full rebuild takes the place of the per-point update in the same
                // frame.
                if (isUpdateShoreDataAll)
                {
                    _autoShoreMask.UpdateDataAll();
                    isUpdateShoreDataAll = false;
                }
                else 
                {
                    if (_needUpdateShorePoint.Count > 0)
                    {
                        // The set is copied to a list before it is cleared, so the mask gets a
                        // snapshot that later edits to the set cannot change.
                        List<Vector3i> _updateShorePointList = new List<Vector3i>(_needUpdateShorePoint);
                        _autoShoreMask.UpdateData(_updateShorePointList);
                        _needUpdateShorePoint.Clear();
                    }
                }
            }

            // Edge blending needs the camera depth texture: without support for the Depth
            // render-texture format the OFF keyword is enabled, and otherwise the main camera is
            // asked to render depth. These keywords are global, so every shader that uses them is
            // affected.
            if (AreaWaterManager._Instance.HasAreaWater())
            {
                if(false==SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth))
                {
                    Shader.EnableKeyword("WATER_EDGEBLEND_OFF");
                    Shader.DisableKeyword("WATER_EDGEBLEND_ON");
                }
                else
                {
                    Shader.EnableKeyword("WATER_EDGEBLEND_ON");
                    Shader.DisableKeyword("WATER_EDGEBLEND_OFF");

                    if (Camera.main)
                    {
                        // The bitwise OR keeps any depth-texture modes already requested instead
                        // of replacing them.
                        Camera.main.depthTextureMode |= DepthTextureMode.Depth;
                    }
                }
                
                AreaWaterManager._Instance.Update();
            }
        }
        
        /// <summary>
        /// Builds the grid from caller data. The world size becomes a cube of terrainSize on every
        /// axis, the decoration manager is initialised with that size and a centre at maxPos.y, and
        /// InitHeightMapData replaces any earlier grid. No areas are laid out here;
        /// ProcessImmediately or the next Update does that.
        /// </summary>
        public void CreateHeightMapAndFillData(float terrainSize, float[,] heightMap, List<Texture2D> lstControlMap, Vector3 minPos, Vector3 maxPos, List<int> lstTextureId, int precision)
        {
            _mapWorldSize = new Vector3(terrainSize, terrainSize, terrainSize);
            _decorationObjectMgr.Init(terrainSize, new Vector3(0, maxPos.y, 0), TerrainType.HeightMap_Terrain);

            InitHeightMapData(heightMap, lstControlMap, minPos, maxPos, lstTextureId, precision);
        }

        /// <summary>
        /// Creates a flat, editable terrain centred on the origin, painted with one texture, and
        /// lays out its areas at once. Example: mapXZSize 512 gives minPos (-256, 0, -256), maxPos
        /// (256, mapHeightSize, 256) and 513 samples per side. Integer division drops a unit for
        /// odd sizes: 513 / 2 is 256.
        /// </summary>
        public void CreateHeightMap(int mapXZSize,int mapHeightSize,int defaultTextureId)
        {
            SetMapRunTimeMode(RuntimeMode.Edit);
            Vector3 minPos = new Vector3(-mapXZSize / 2, 0, -mapXZSize / 2);
            Vector3 maxPos=new Vector3(mapXZSize / 2, mapHeightSize,mapXZSize / 2);

            // One sample more than units per side, so both boundary edges get a sample.
            int heightMapLength = mapXZSize + 1;

            // World height is fixed at 256 here, whatever mapHeightSize is.
            _mapWorldSize = new Vector3(mapXZSize, 256.0f, mapXZSize);

            float [,]heightMapData=new float[heightMapLength, heightMapLength];
            for(int i=0;i<heightMapLength;i++)
            {
                for(int j=0;j<heightMapLength;j++)
                {
                    // Every sample starts at the top height, so the new terrain is a plateau at
                    // maxPos.y, since minPos.y is 0.
                    heightMapData[i, j] = mapHeightSize;
                }
            }

            // One linear, non-mipmapped texel per sample; every texel gets red 1 and 0 elsewhere,
            // and the texture list below holds only defaultTextureId.
            Texture2D controlMap = new Texture2D(heightMapLength, heightMapLength, TextureFormat.ARGB32, false, true);
            for(int i=0;i<heightMapLength;++i)
            {
                for(int j=0;j<heightMapLength;++j)
                {
                    controlMap.SetPixel(i, j, new Color(1.0f, 0.0f, 0.0f, 0.0f));
                }
            }
            // Uploads the SetPixel writes to the GPU; the pixels stay unapplied until this call.
            // false leaves mipmap generation off.
            controlMap.Apply(false);
            List<Texture2D> lstControlMap = new List<Texture2D>();
            lstControlMap.Add(controlMap);

            List<int> lstTextureId = new List<int>();
            lstTextureId.Add(defaultTextureId);

            // The decoration manager is sized by the larger of width and height and centred at the
            // top height.
            InitHeightMapData(heightMapData, lstControlMap, minPos, maxPos, lstTextureId, HeightMapData.DefaultPrecision);
            _decorationObjectMgr.Init(Math.Max(mapXZSize, mapHeightSize), new Vector3(0, mapHeightSize, 0), TerrainType.HeightMap_Terrain);

            // Lays out areas now so the new terrain is visible before the next Update.
            ProcessImmediately();
        }        

        public void LoadMapData()
        {
        }

        /// <summary>
        /// 初始化高度图数据
        /// </summary>
        /// <param name="heightMapData"></param>
        /// <param name="lstControlMap"></param>
        /// <param name="minPos"></param>
        /// <param name="maxPos"></param>
        /// <param name="lstTextureId"></param>
        private void InitHeightMapData(float[,] heightMapData, List<Texture2D> lstControlMap, Vector3 minPos, Vector3 maxPos, List<int> lstTextureId, int precison)
        {
            //已经初始化过时先清掉旧的数据，再按新的数据初始化
            if (m_isInit)
            {
                // An existing grid releases its data before the reference is replaced.
                m_heightMapData.Clear();
            }

            // The grid is built under heightMapParent with the texture cap from TerrainMgr;
            // setting m_isInit next is what lets Update and ProcessImmediately start laying out
            // areas.
            m_heightMapData = new HeightMapData(heightMapParent, heightMapData, lstControlMap, lstTextureId, minPos, maxPos, precison, TerrainMgr.Instance.MaxTexture);
            m_isInit = true;
        }

        /// <summary>
        /// Returns false without touching areas when the grid rejects the precision. On success it
        /// lays out areas again with a control-map refresh, starts a coroutine that moves
        /// decorations to the new surface over several frames and, when the GPU decoration manager
        /// exists, another that adjusts its instances. Both coroutines belong to this component, so
        /// deactivating or destroying it stops them.
        /// </summary>
        public override bool ChangePrecision(int precison)
        {
            if (!m_heightMapData.ChangePrecision(precison))
                return false;

            ProcessImmediately(true);
            StartCoroutine(UpdateAllDecorationPosAsyn());

            if (GPUInstancer.GPUInstancerDecManager.GetInstance() != null)
            {
                StartCoroutine(GPUInstancer.GPUInstancerDecManager.GetInstance().ModifyALLDecorationInCoroutine());
            }
            return true;
        }

        /// <summary>
        /// 直接创建区域
        /// </summary>
        public void ProcessImmediately(bool isRefreshControlmap = false, bool isAllUpdate = false)
        {
            // Lays out all areas around TerrainCenterPos in one call, and the viewer's height also
            // goes into each area's detail choice. isRefreshControlmap refreshes control maps
            // after layout; isAllUpdate makes every area in the far ring rebuild even when its
            // neighbours' detail levels have not changed.
            Vector3 viewPos = TerrainCenterPos;

            if (!m_isInit)
            {
                Debug.LogError("HeightMapTerrain is not init");
                return;
            }

            //更新法线
            this.m_heightMapData.ReCalculateNormal();

            // All four bounds share this centre and differ only in the ring size passed in.
            VoxelTerrainCore.Vector3i viewCenterPos = HMData.TransViewPosToAreaCoordinate(viewPos);

            BoundsI boundNear = HMData.GetBounds(viewCenterPos, NearAreaSizeByBlock);
            BoundsI boundMid = HMData.GetBounds(viewCenterPos, MidAreaSizeByBlock);
            BoundsI boundFar = HMData.GetBounds(viewCenterPos, FarAreaSizeByBlock);
            BoundsI boundClear = HMData.GetBounds(viewCenterPos, NoAreaSizeByBlock);

            //layout区域
            for(int x = boundClear.min.x; x <= boundClear.max.x; x++)
            {
                for(int z = boundClear.min.z; z <= boundClear.max.z; z++)
                {
                    // First pass over the clear ring. Coordinates where GetCreateArea returns null
                    // are skipped. Each area is tested against the rings from smallest to largest
                    // and takes the first that contains it, so an area inside both the 64 and the
                    // 512 ring becomes NearArea; an area that is only in the clear ring is
                    // cleared.
                    var area = HMData.GetCreateArea(x, z);
                    if (null != area)
                    {
                        float areaHeight = HMData.GetAreaHeightValue(x, z);
                        // Positive when the viewer is above the area; it goes to SetPreLodType
                        // with the ring type and Lod0.
                        float deltaheight = viewPos.y - areaHeight;
                       
                        if (x >= boundNear.min.x && x <= boundNear.max.x && z >= boundNear.min.z && z <= boundNear.max.z)
                        {
                            area.SetPreLodType(HeightMapArea.AreaType.NearArea, LodType.Lod0, deltaheight);
                        }
                        else if (x >= boundMid.min.x && x <= boundMid.max.x && z >= boundMid.min.z && z <= boundMid.max.z)
                        {
                            area.SetPreLodType(HeightMapArea.AreaType.MidArea, LodType.Lod0, deltaheight);
                        }
                        else if (x >= boundFar.min.x && x <= boundFar.max.x && z >= boundFar.min.z && z <= boundFar.max.z)
                        {
                            area.SetPreLodType(HeightMapArea.AreaType.FarArea, LodType.Lod0, deltaheight);
                        }
                        else
                        {
                            area.ClearArea();
                        }
                    }
                }
            }

            //检查LOD
            for (int x = boundFar.min.x; x <= boundFar.max.x; x++)
            {
                for (int z = boundFar.min.z; z <= boundFar.max.z; z++)
                {
                    // Second pass, over the far ring only. It must run after the first pass so
                    // that every neighbour already holds its new pending level. Each area compares
                    // its four neighbours' pending levels with what it last built and rebuilds
                    // only when CheckIsNeedUpdate reports a change or isAllUpdate is set.
                    var area = HMData.GetCreateArea(x, z);
                    if (null == area) continue;

                    //先读取左右和前后，包括自己一共五个
                    var lodType_f = area.GetPreLodType();
                    // Each side defaults to the area's own pending level, so a side with no area
                    // counts as the same level as the area itself.
                    var lodType_b = area.GetPreLodType();
                    var lodType_l = area.GetPreLodType();
                    var lodType_r = area.GetPreLodType();

                    // +z is front, -z back, -x left and +x right; SetBoundLodType and
                    // CheckIsNeedUpdate take them in the order front, back, left, right.
                    var front = HMData.GetCreateArea(x, z + 1);
                    if (null != front)
                    {
                        lodType_f = front.GetPreLodType();
                    }

                    var back = HMData.GetCreateArea(x, z - 1);
                    if (null != back)
                    {
                        lodType_b = back.GetPreLodType();
                    }

                    var left = HMData.GetCreateArea(x - 1, z);
                    if (null != left)
                    {
                        lodType_l = left.GetPreLodType();
                    }

                    var right = HMData.GetCreateArea(x + 1, z);
                    if (null != right)
                    {
                        lodType_r = right.GetPreLodType();
                    }

                    // Every rebuild passes the current IsUseAllCollider to ShowArea;
                    // SetUseAllCollider forces isAllUpdate so that a changed setting reaches every
                    // area.
                    if (isAllUpdate || area.CheckIsNeedUpdate(lodType_f, lodType_b, lodType_l, lodType_r))
                    {
                        area.SetBoundLodType(lodType_f, lodType_b, lodType_l, lodType_r);
                        area.ShowArea(IsUseAllCollider);
                    }
                }
            }

            // Control maps are refreshed once, after all areas have been shown.
            if (isRefreshControlmap)
                RefreshControlMap();
        }

        /// <summary>
        /// 处理矩阵数据
        /// </summary>
        public void ProcessMatrix(Vector3 viewPos)
        {
            // Update calls this every frame with TerrainCenterPos; the work is a plain
            // ProcessImmediately with no control-map refresh, in which CheckIsNeedUpdate limits
            // rebuilds to areas whose neighbours' levels changed.
            if (!m_isInit)
            {
                Debug.LogError("HeightMapTerrain is not init");
                return;
            }

            ProcessImmediately();
        }

        /// <summary>
        /// Top of the grid in world y, truncated to an int, so 255.9 gives 255; returns 0 when no
        /// grid exists.
        /// </summary>
        public override int GetMaxCY()
        {
            if (m_heightMapData == null) return 0;
            return (int)m_heightMapData.MaxPos.y;
        }

         /// <summary>
         /// Samples per side; assumes a grid exists.
         /// </summary>
         public int GetHeightMapLength()
        {
             return m_heightMapData.HeightMapLength;
        }

        /// <summary>
        /// Defers a full shore rebuild to the next Update that has an ocean shown and a shore mask;
        /// the pending point set is emptied because the full rebuild includes those points.
        /// </summary>
        public void UpdateShoreDataAll()
        {
            Vector3 _terrainMinPos = m_heightMapData.MinPos;
            Vector3 _terrainMaxPos = m_heightMapData.MaxPos;
            _needUpdateShorePoint.Clear();

            isUpdateShoreDataAll = true;
        }

        /// <summary>
        /// x and z are grid indices. Returns the grid's result unchanged, and only when it is true
        /// is the point (x, 0, z) queued for the next shore update.
        /// </summary>
        public bool SetHeightMapValue(int x, int z, float heightValue, bool isKeepTexture = false)
        {
           bool flag =  this.m_heightMapData.SetHeightMapValue(x, z, heightValue, isKeepTexture);
           if (flag == true)         
           {
               Vector3i _tmpShorePoint = new Vector3i(x, 0, z);
               if (!_needUpdateShorePoint.Contains(_tmpShorePoint))
               {
                   _needUpdateShorePoint.Add(_tmpShorePoint);
               }
           }

           return flag;
        }

        /// <summary>
        /// Forwards the neighbour-point query for grid indices x and z to the grid.
        /// </summary>
        public List<Vector3> GetNeighborPoint(int x, int z)
        {
            return m_heightMapData.GetNeighborPoint(x, z);
        }

        /// <summary>
        /// 取立方体形状的塌陷数据
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public void GetHeightMapDataForCube(Vector3i centerPos, int size, ref Vector3i heightMapCenterPos, ref List<Vector3> heightMapData)
        {
            // Collects the samples of a square brush around the grid point for centerPos. Offsets
            // i and j run from 0 to size-1 and are mirrored into four quadrants; the mirrored
            // copies skip zero offsets, so the centre and axis lines are added only once. The
            // square is 2*size-1 samples wide: size 2 gives a 3 by 3 block, nine entries before
            // the range check. Entries are (x, height, z) in grid indices, and off-grid samples
            // are dropped.
            heightMapData.Clear();

            heightMapCenterPos = m_heightMapData.TransWorldPosToHeightMapCoordinate(centerPos);

            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        int x = 0;
                        int z = 0;
                        if (k == 0)
                        {
                            x = heightMapCenterPos.x - i;
                            z = heightMapCenterPos.z - j;
                        }
                        else if (k == 1)
                        {
                            if (i == 0) continue;
                            x = heightMapCenterPos.x + i;
                            z = heightMapCenterPos.z - j;
                        }
                        else if (k == 2)
                        {
                            if (j == 0) continue;
                            x = heightMapCenterPos.x - i;
                            z = heightMapCenterPos.z + j;
                        }
                        else if (k == 3)
                        {
                            if (i == 0 || j == 0) continue;
                            x = heightMapCenterPos.x + i;
                            z = heightMapCenterPos.z + j;
                        }
                        else
                        {
                            Debug.LogError("参数错误");
                            break;
                        }

                        if (m_heightMapData.CheckHeightMapInRange(x, z))
                        {
                            heightMapData.Add(new Vector3(x, m_heightMapData.GetHeightMapValue(x, z), z));
                        }
                    }
                }
            }
        }

        public void GetControlMapForCube(Vector3i centerPos, int size, ref List<Vector3> lstHeightMapData, ref Vector3i heightMapCenterPos, ref List<List<Color>> lstControlMap, ref List<int> lstTextureId)
        {
            // Walks the same square as GetHeightMapDataForCube and also records each kept sample's
            // blend weights. lstHeightMapData and lstControlMap stay index-aligned, entry i of one
            // belonging to entry i of the other, and lstTextureId takes a copy of the grid's
            // texture list entries; SetPartControlMapData takes back this same triple.
            lstHeightMapData.Clear();
            lstControlMap.Clear();
            lstTextureId.Clear();

            lstTextureId.AddRange(m_heightMapData.TextureList);

            heightMapCenterPos = m_heightMapData.TransWorldPosToHeightMapCoordinate(centerPos);

            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        int x = 0;
                        int z = 0;
                        if (k == 0)
                        {
                            x = heightMapCenterPos.x - i;
                            z = heightMapCenterPos.z - j;
                        }
                        else if (k == 1)
                        {
                            if (i == 0) continue;
                            x = heightMapCenterPos.x + i;
                            z = heightMapCenterPos.z - j;
                        }
                        else if (k == 2)
                        {
                            if (j == 0) continue;
                            x = heightMapCenterPos.x - i;
                            z = heightMapCenterPos.z + j;
                        }
                        else if (k == 3)
                        {
                            if (i == 0 || j == 0) continue;
                            x = heightMapCenterPos.x + i;
                            z = heightMapCenterPos.z + j;
                        }
                        else
                        {
                            Debug.LogError("参数错误");
                            break;
                        }

                        if (m_heightMapData.CheckHeightMapInRange(x, z))
                        {
                            lstHeightMapData.Add(new Vector3(x, m_heightMapData.GetHeightMapValue(x, z), z));

                            // Each sample gets a new list because each is stored in lstControlMap;
                            // reusing one list would make every entry share it.
                            List<Color> lstColors = new List<Color>();
                            m_heightMapData.GetControlMapValue(x, z, ref lstColors);

                            lstControlMap.Add(lstColors);
                        }
                    }
                }
            }
        }

        public void GetControlMaps(List<HashSet<Vector3i>> areas, ref List<Vector3> lstHeightMapData, ref List<List<Color>> lstControlMap, ref List<int> lstTextureId)
        {
            // Takes sets of world positions, converts each to grid indices and records height and
            // blend weights in the same aligned layout as the brush helpers. Positions are used as
            // converted, without CheckHeightMapInRange, and a position that appears in two sets
            // yields two entries.
            lstHeightMapData.Clear();
            lstControlMap.Clear();
            lstTextureId.Clear();

            lstTextureId.AddRange(m_heightMapData.TextureList);

            for (int area = 0; area < areas.Count; area++)
            {
                foreach (var worldp in areas[area])
                {
                    Vector3i heightMapCenterPos = TransWorldPosToHeightMapCoordinate(worldp);

                    int x = heightMapCenterPos.x;
                    int z = heightMapCenterPos.z;

                    lstHeightMapData.Add(new Vector3(x, m_heightMapData.GetHeightMapValue(x, z), z));

                    List<Color> lstColors = new List<Color>();
                    m_heightMapData.GetControlMapValue(x, z, ref lstColors);

                    lstControlMap.Add(lstColors);
                }
            }
        }
        
        public void GetControlMapForSphere(Vector3i centerPos, int size, ref List<Vector3> lstHeightMapData, ref Vector3i heightMapCenterPos, ref List<List<Color>> lstControlMap, ref List<int> lstTextureId)
        {
            // Like the cube version, but keeps only offsets with sqrt(i*i + j*j) <= size. Because
            // i and j stay below size, this test only trims corners: size 3 keeps offset (2,2), at
            // about 2.83, while size 4 drops (3,3), at about 4.24, in all four quadrants.
            lstHeightMapData.Clear();
            lstControlMap.Clear();
            lstTextureId.Clear();

            lstTextureId.AddRange(m_heightMapData.TextureList);

            heightMapCenterPos = m_heightMapData.TransWorldPosToHeightMapCoordinate(centerPos);

            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        float dis = Mathf.Sqrt(i * i + j * j);

                        if (dis > size)
                            continue;

                        int x = 0;
                        int z = 0;
                        if (k == 0)
                        {
                            x = heightMapCenterPos.x - i;
                            z = heightMapCenterPos.z - j;
                        }
                        else if (k == 1)
                        {
                            if (i == 0) continue;
                            x = heightMapCenterPos.x + i;
                            z = heightMapCenterPos.z - j;
                        }
                        else if (k == 2)
                        {
                            if (j == 0) continue;
                            x = heightMapCenterPos.x - i;
                            z = heightMapCenterPos.z + j;
                        }
                        else if (k == 3)
                        {
                            if (i == 0 || j == 0) continue;
                            x = heightMapCenterPos.x + i;
                            z = heightMapCenterPos.z + j;
                        }
                        else
                        {
                            Debug.LogError("参数错误");
                            break;
                        }

                        if (m_heightMapData.CheckHeightMapInRange(x, z))
                        {
                            lstHeightMapData.Add(new Vector3(x, m_heightMapData.GetHeightMapValue(x, z), z));

                            List<Color> lstColors = new List<Color>();
                            m_heightMapData.GetControlMapValue(x, z, ref lstColors);

                            lstControlMap.Add(lstColors);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 取圆球形状的塌陷数据
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public void GetHeightMapDataForSphere(Vector3i centerPos, int size, ref Vector3i heightMapCenterPos, ref List<Vector3> heightMapData)
        {
            // Heights-only sphere brush with the same radius test as GetControlMapForSphere, so
            // size 3 still returns the full 5 by 5 square, while size 4 leaves out the four corner
            // samples at offsets (±3, ±3).
            heightMapData.Clear();

            heightMapCenterPos = m_heightMapData.TransWorldPosToHeightMapCoordinate(centerPos);

            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        float dis = Mathf.Sqrt(i * i + j * j);

                        if (dis > size)
                            continue;

                        int x = 0;
                        int z = 0;
                        if (k == 0)
                        {
                            x = heightMapCenterPos.x - i;
                            z = heightMapCenterPos.z - j;
                        }
                        else if (k == 1)
                        {
                            if (i == 0) continue;
                            x = heightMapCenterPos.x + i;
                            z = heightMapCenterPos.z - j;
                        }
                        else if (k == 2)
                        {
                            if (j == 0) continue;
                            x = heightMapCenterPos.x - i;
                            z = heightMapCenterPos.z + j;
                        }
                        else if (k == 3)
                        {
                            if (i == 0 || j == 0) continue;
                            x = heightMapCenterPos.x + i;
                            z = heightMapCenterPos.z + j;
                        }
                        else
                        {
                            Debug.LogError("参数错误");
                            break;
                        }

                        if (m_heightMapData.CheckHeightMapInRange(x, z))
                        {
                            heightMapData.Add(new Vector3(x, m_heightMapData.GetHeightMapValue(x, z), z));
                        }
                    }
                }
            }
        }
        
        public void SetPartControlMapData(List<Vector3> lstHeightMapData, List<List<Color>> lstControlMap, List<int> lstTextureId)
        {
            // Writes back the aligned lists from the brush helpers. The texture list is replaced
            // first so that the stored weights refer to the same textures as when they were
            // captured, then each weight list is written at its sample's x and z, cast from the
            // vector. Control maps are refreshed once at the end. lstControlMap needs at least as
            // many entries as lstHeightMapData, and heights are not written.
            m_heightMapData.SetTextureIdList(lstTextureId);
            int count = lstHeightMapData.Count;

            for (int i = 0; i < count; i++)
            {
                int x = (int)lstHeightMapData[i].x;
                int z = (int)lstHeightMapData[i].z;
                List<Color> lstColor = lstControlMap[i];
                m_heightMapData.SetControlMapValue(x, z, lstColor);
            }

            RefreshControlMap();
        }

        /// <summary>
        /// Forwards lstTexture to the grid's RestControlValue and does nothing when no grid exists;
        /// ChangeFromHeightMap calls it before writing new weights.
        /// </summary>
        public void RestControlValue(List<int> lstTexture)
        {
            if (null != m_heightMapData)
            {
                m_heightMapData.RestControlValue(lstTexture);
            }
        }

        /// <summary>
        /// Returns false when no grid exists, otherwise the grid's result; control maps are not
        /// refreshed here, so a later refresh, for example ProcessImmediately(true), is needed to
        /// show the change.
        /// </summary>
        public bool SetControlValue(int x, int z, int textureId, float value)
        {
            if (null == m_heightMapData)
                return false;

            return m_heightMapData.SetControlValue(x, z, textureId, value);
        }

        /// <summary>
        /// Null-guarded refresh that SetPartControlMapData and ProcessImmediately run after writing
        /// weights.
        /// </summary>
        private void RefreshControlMap()
        {
            if (null != m_heightMapData)
            {
                m_heightMapData.RefreshControlMap();
            }
        }

        /// <summary>
        /// Height-range texture locks go to the grid only when one exists; LoadHeightMapInfo and
        /// CreateTerraMapByFillMap call this after building the grid.
        /// </summary>
        public void AddTextureRange(List<TextureLockInfo> lstTextureLockInfo)
        {
            if (null != m_heightMapData)
            {
                m_heightMapData.AddTextureRange(lstTextureLockInfo);
            }
        }

        public void SetBlendPoint(Dictionary<Vector2i,int> dicBlendTexture)
        {
            if (null != m_heightMapData)
            {
                m_heightMapData.SetBlendPoint(dicBlendTexture);
            }
        }

        #region ActionInputInferface : 提供绘制的入口
                
        /// <summary>
        /// Texture ids come straight from the grid's TextureList; these three members assume a grid
        /// exists.
        /// </summary>
        public override List<int> GetAllTexList()
        {
            return m_heightMapData.TextureList;
        }

        public override float GetBlendUpperLimit()
        {
            return m_heightMapData.BlendUpperLimit;
        }

        public override void SetBlendUpperLimit(float upperLimit)
        {
            m_heightMapData.BlendUpperLimit = upperLimit;
        }
        #endregion ActionInputInferface

        /// <summary>
        /// x and z are grid indices, not world coordinates; convert world positions with
        /// TransWorldPosToHeightMapCoordinate first.
        /// </summary>
        public float GetHeightValue(int x, int z)
        {
            return m_heightMapData.GetHeightMapValue(x, z);
        }

        public Vector3 TransHeightMapDataToWorldPos(Vector3 heightMapData)
        {
            return m_heightMapData.TransHeightMapDataToWorldPos(heightMapData);
        }

        public Vector3i TransWorldPosToHeightMapCoordinate(Vector3 worldpos)
        {
            return m_heightMapData.TransWorldPosToHeightMapCoordinate(worldpos);
        }

        public bool CheckHeightMapInRange(int x, int z)
        {
            return m_heightMapData.CheckHeightMapInRange(x, z);
        }

        /// <summary>
        /// Grid forwards for texture lookups at a grid position; see GetTextureIdListByWorldPos for
        /// the world-position form.
        /// </summary>
        public bool GetMaxTextureIndexList(Vector3i heightMapPos, ref List<int> textureIdList, ref int texId)
        {
            return m_heightMapData.GetMaxTextureIndexList(heightMapPos, ref textureIdList, ref texId);
        }

        public bool GetMaxTextureIndex(Vector3i heightMapPos, ref int textureId)
        {
            return m_heightMapData.GetMaxTextureIndex(heightMapPos, ref textureId);
        }

        public bool CheckTexIdFactor(Vector3i heightMapPos, int texIndex, float lowerFactor)
        {
            return m_heightMapData.CheckTexIdFactor(heightMapPos, texIndex, lowerFactor);
        }

        /// <summary>
        /// Forwards the heights as a flat array, with isCheckLevel and level passed through to the
        /// grid.
        /// </summary>
        public float[] GetHeightMapDataToLinearArray(bool isCheckLevel, float level)
        {
            return m_heightMapData.GetHeightMapDataToLinearArray(isCheckLevel, level);
        }

        #region HeightMapLoadSave

        /// <summary>
        /// Second load stage, run once the grid exists: decorations, GPU decorations, lights, the
        /// optional VR view, roads, then ocean, caustics and area water, and finally an area
        /// layout. Progress goes from 0.7 to 0.8 here. Does nothing when Init has not created the
        /// parent.
        /// </summary>
        internal void LoadFileData(HeightMapFileData fileData, RuntimeMode mode, OceanConfig oceanConfig = null, List<AreaWaterConfig> listAreaConfig = null)
        {
            if (null == heightMapParent)
                return;

            LoadDecorations(fileData.normalData.decoInfo, this);
            LoadGPUInstancerDec(fileData.normalData.GPUDecInfo);

            LoadTerrainEvent?.OnProgress(0.7f);

            LoadLightInfo(fileData.normalData.lightInfo);
            if (fileData.normalData.vrViewInfo != null)
            {
                DistanceViewManager._Instance.LoadVRView(fileData.normalData.vrViewInfo, this);
            }
           
            LoadRoad(fileData.normalData.roadInfo);

            LoadOceanInfo(fileData.normalData.oceanInfo, oceanConfig);
            LoadCausticsInfo(fileData.normalData.causticsInfo, oceanConfig);
            LoadAreaWaterInfo(fileData.normalData.areaWaterInfo, listAreaConfig);
            AddUnderWaterListener();

            LoadTerrainEvent?.OnProgress(0.8f);
            ProcessImmediately();
        }

        /// <summary>
        /// The control-map textures are copied into a new list before the grid is built; texture
        /// locks and blend points follow because both need the grid that CreateHeightMapAndFillData
        /// has just made. precision is cast to int.
        /// </summary>
        private void LoadHeightMapInfo(HeightMapInfo info)
        {
            CreateHeightMapAndFillData(info.terrainSize, info.heightMap, new List<Texture2D>(info.lstControlMapTexture), info.minPos, info.maxPos, info.lstTextureId, (int)info.precision);
            AddTextureRange(info.lstTextureLockInfo);
            SetBlendPoint(info.dicBlendTexture);
        }

        /// <summary>
        /// Writes the world x size, then lets the grid fill the rest; LoadHeightMapInfo reads the
        /// same fields back.
        /// </summary>
        internal void ExportData(ref HeightMapInfo info)
        {
            info.terrainSize = _mapWorldSize.x;
            m_heightMapData.ExportData(ref info);
        }

        /// <summary>
        /// First load stage: deserialises the stream, clears the old terrain, loads material info
        /// and builds the grid, then runs the second stage at once or through onMeshCreated.
        /// Returns false, with the current terrain untouched, when parsing fails or Init has not
        /// run; once it returns true the old terrain is gone even if the deferred stage never runs.
        /// </summary>
        internal override bool LoadMapFile(Stream stream, string extension, RuntimeMode mode, Action<Action> onMeshCreated = null, OceanConfig oceanConfig = null, List<AreaWaterConfig> listAreaConfig = null)
        {
            LoadTerrainEvent?.OnProgress(0.35f);

            HeightMapSerializer serializer = new HeightMapSerializer();
            HeightMapFileData fileData = serializer.UnSerialize(stream, extension);
            LoadTerrainEvent?.OnProgress(0.4f);

            if (fileData == null || null == heightMapParent)
            {
                return false;
            }

            // The runtime mode is set and Clear runs only after a successful parse, so an
            // unreadable file leaves the current map as it was.
            SetMapRunTimeMode(mode);
            Clear();
            
            LoadTerrainEvent?.OnProgress(0.45f);

            List<TextureInfo> newTextureInfoList = textureLoader.LoadMaterialInfo(fileData.normalData.materialInfo);

            LoadTerrainEvent?.OnProgress(0.5f);

            LoadHeightMapInfo(fileData.normalData.heightMapInfo);

            LoadTerrainEvent?.OnProgress(0.6f);

            // The deferred stage may run after this object has been destroyed; Unity's overloaded
            // equality then makes this != null false, and the else branch still reports completion
            // with a null object so listeners are not left waiting.
            Action onLoadMapFileDataDo = () =>
            {
                if (this != null)
                {
                    MaterialMgr.Instance.ApplyTextureInfoListByMultiLoad(newTextureInfoList, this);

                    LoadFileData(fileData, mode, oceanConfig, listAreaConfig);

                    LoadTerrainEvent?.OnAttachmentLoaded(this.gameObject);
                    LoadTerrainEvent?.OnProgress(1f);
                }
                else
                {
                    Debug.LogWarning("Terrain Wainng : 地形已经被销毁");
                    LoadTerrainEvent?.OnAttachmentLoaded(null);
                    LoadTerrainEvent?.OnProgress(1f);
                }
            };

            // With no callback the second stage runs before this method returns; with one, the
            // caller receives an action that wraps it and decides when it runs.
            if (onMeshCreated == null)
            {
                onLoadMapFileDataDo();
            }
            else
            {
                onMeshCreated(() => {
                    onLoadMapFileDataDo();
                });
            }
            return true;
        }

        /// <summary>
        /// Same as SaveToFile.
        /// </summary>
        public void SaveToTerrainData(string strMapFileName, string strConfigFileName, string strRootPath)
        {
            SaveToFile(strMapFileName, strConfigFileName, strRootPath);
        }

        /// <summary>
        /// A new HeightMapSerializer gets only the file names and root path; no terrain data is
        /// passed from here.
        /// </summary>
        public override void SaveToFile(string strMapFileName, string strConfigFileName, string strRootPath)
        {
            HeightMapSerializer serializer = new HeightMapSerializer();
            serializer.Serialize(strMapFileName, strConfigFileName, strRootPath);
        }

        /// <summary>
        /// Reads the config first; if that fails it logs the path and returns without writing,
        /// otherwise it writes the config back with the given map file guid.
        /// </summary>
        public override void SetConfigFileMapFileGuid(string strConfigFile, string strMapFileGuid, string strRootPath)
        {
            HeightMapSerializer serializer = new HeightMapSerializer();
            ConfigFileData config = serializer.UnSerializeConfig(strConfigFile, strRootPath);

            if (config == null)
            {
                Debug.LogError("SetConfigFileMapFileGuid is failed! path = " + strConfigFile);
                return;
            }

            serializer.SerializeConfigFile(strConfigFile, config, strMapFileGuid, strRootPath);

            return;
        }
        #endregion
        /// <summary>
        /// Takes the grid normal at current scaled by 0.5 on each axis and reports a groove unless
        /// the surface is within GrooveAngle degrees of facing straight up or straight down.
        /// Example: GrooveAngle 30 and a normal 45 degrees from up gives true.
        /// </summary>
        public override bool CheckIsGroove(Vector3 hitPos, ref Vector3i current)
        {
            Vector3 nor = new Vector3(current.x * 0.5f, current.y * 0.5f, current.z * 0.5f);
            Vector3 normal = CalculateNormalInHeightMap(nor);
            if (Vector3.Angle(normal, Vector3.up) < GrooveAngle || Vector3.Angle(normal, Vector3.down) < GrooveAngle)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// -1 at or below min x, 1 at or above max x, 0 strictly between, so the bounds count as
        /// outside. With min -256 and max 256, -256 gives -1 and 255 gives 0.
        /// </summary>
        public override int CompareXRangeWith(int x)
        {
            if (x <= m_heightMapData.MinPos.x)
            {
                return -1;
            }
            else if (x >= m_heightMapData.MaxPos.x)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Same rule as CompareXRangeWith, on z.
        /// </summary>
        public override int CompareZRangeWith(int z)
        {
            if (z <= m_heightMapData.MinPos.z)
            {
                return -1;
            }
            else if (z >= m_heightMapData.MaxPos.z)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Unlike the Compare methods, the bounds count as inside here: x equal to max x is not out
        /// of range.
        /// </summary>
        public override bool IsOutOfXZRange(Vector3i pos)
        {
            if (pos.x < m_heightMapData.MinPos.x || pos.x > m_heightMapData.MaxPos.x
              || pos.z < m_heightMapData.MinPos.z || pos.z > m_heightMapData.MaxPos.z)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The default precision, not the current one; GetCurPrecison returns the grid's current
        /// value.
        /// </summary>
        public override float GetUnit()
        {
            return HeightMapData.DefaultPrecision;
        }

        public override float GetCurPrecison()
        {
            return m_heightMapData.TerrainPrecision;
        }

        /// <summary>
        /// Precision levels go through HeightMapData's conversion; the maximum depends on the grid,
        /// while the minimum is HeightMapData's fixed MinPrecisionLevel.
        /// </summary>
        public int GetCurPrecisonLevel()
        {
            return HeightMapData.PrecisonToPrecisionLevel(m_heightMapData.TerrainPrecision);
        }

        public int GetMaxPrecisonLevel()
        {
            return HeightMapData.PrecisonToPrecisionLevel(m_heightMapData.TerrainMaxPrecison);
        }

        public int GetMinPrecisonLevel()
        {
            return HeightMapData.MinPrecisionLevel;
        }

        /// <summary>
        /// Returns false and leaves Vertices unchanged when x or z lies outside the grid's
        /// inclusive bounds; otherwise Vertices becomes the surface point the grid computes there,
        /// which TryGetHeight uses for its height.
        /// </summary>
        public override bool CalculateVertices(ref Vector3 Vertices)
        {
            if (Vertices.x < m_heightMapData.MinPos.x || Vertices.x > m_heightMapData.MaxPos.x
              || Vertices.z < m_heightMapData.MinPos.z || Vertices.z > m_heightMapData.MaxPos.z)
            {
                return false;
            }
            Vertices = CalculateVerticesInHeightMap(Vertices);
            return true;
        }

        /// <summary>
        /// Returns true whatever the grid lookup returns; texIdList and texId hold the lookup's
        /// output.
        /// </summary>
        public override bool GetTextureIdListByWorldPos(Vector3 worldPos, ref List<int> texIdList, ref int texId)
        {
            Vector3i heightMapPos = TransWorldPosToHeightMapCoordinate(worldPos);
            GetMaxTextureIndexList(heightMapPos, ref texIdList,ref texId);
            return true;
        }

        public override bool GetTextureIdByWorldPos(Vector3 worldPos, ref int texId)
        {
            Vector3i heightMapPos = TransWorldPosToHeightMapCoordinate(worldPos);
            GetMaxTextureIndex(heightMapPos, ref texId);
            return true;
        }
        
        /// <summary>
        /// Regenerates the current grid from procedural data without resizing it. Each sample's
        /// height is the generator's ratio at its normalised position, clamped to 0..1 and scaled
        /// between minPos.y and maxPos.y; blend weights come from the generator, or 255 for the
        /// first listed texture when none are given; plants are scattered on interior samples.
        /// bNoLimit is on during the loop and restored after it, then areas, decorations, GPU
        /// decorations and roads are refreshed and the callback runs.
        /// </summary>
        public override void ChangeFromHeightMap(VoxelTerrainCore.AutoCreateTerrain.AutoCreatedTerrainData autoCreatedTerrainData, bool resetUnusedBlocks = false, ChangeFromHeightMapFinsih FinsihCallBack = null)
        {
            bool oldFlag = bNoLimit;
            bNoLimit = true;

            // Example: minPos.y 0, maxPos.y 256 and a clamped ratio 0.5 give height 128.
            float maxY = m_heightMapData.MaxPos.y - m_heightMapData.MinPos.y;
            // Divisor that normalises indices: with 513 samples, x 512 maps to 1.0 and x 256 to
            // 0.5.
            float minus = m_heightMapData.HeightMapLength - 1;

            // Plant sub-steps per sample. If TerrainPrecision is 4 and VoxelMap.BlockSize is 1,
            // precisionScale is 4, each interior sample is probed on a 4 by 4 sub-grid with step
            // 0.25, and decorationHeightRaw for 513 samples is 512.75.
            int precisionScale = Mathf.CeilToInt(m_heightMapData.TerrainPrecision / VoxelMap.BlockSize);
            float decorationHeightRatio = 1.0f / precisionScale;
            float decorationHeightRaw = m_heightMapData.HeightMapLength - decorationHeightRatio;

            List<int> blendTexList = autoCreatedTerrainData.GetTextureIndexWeightHeightToLow();

            // Falls back to texture index 0 so RestControlValue and SetControlValue always receive
            // at least one texture.
            if(blendTexList.Count ==0)
                blendTexList.Add(0);

            RestControlValue(blendTexList);

            Dictionary<string,List<Vector3>> dicGPUDecPos = new Dictionary<string, List<Vector3>>();
            Dictionary<string,VoxelTerrainCore.AutoCreateTerrain.Plant> dicGPUDecPlant = new Dictionary<string, VoxelTerrainCore.AutoCreateTerrain.Plant>();

            for (int x = 0; x < m_heightMapData.HeightMapLength; x++)
            {
                for (int z = 0; z < m_heightMapData.HeightMapLength; z++)
                {
                    float ratioX = x / minus;
                    float ratioZ = z / minus;

                    float heightRatio = autoCreatedTerrainData.GetHeight(ratioX, ratioZ);

                    heightRatio = Mathf.Clamp(heightRatio, 0, 1);

                    float value = m_heightMapData.MinPos.y + maxY * heightRatio;

                    // Goes through this class's SetHeightMapValue so each changed sample is also
                    // queued for the shore update.
                    SetHeightMapValue(x, z, value);

                    List<byte> blendFactorList = autoCreatedTerrainData.GetBlendFactorList(ratioX, ratioZ);

                    if (blendFactorList != null && blendFactorList.Count > 0)
                    {
                        m_heightMapData.SetControlValue(x, z, blendTexList, blendFactorList);
                    }
                    else
                    {
                        blendFactorList = new List<byte>();
                        blendFactorList.Add(255);
                        m_heightMapData.SetControlValue(x, z, blendTexList, blendFactorList);
                    }

                    // Only interior samples get plants; the outer ring of samples gets heights and
                    // weights but no plants.
                    if (x > 0 && z > 0 && x < m_heightMapData.HeightMapLength - 1 && z < m_heightMapData.HeightMapLength - 1)
                    {
                        for (int i = 0; i < precisionScale; i++)
                        {
                            for (int j = 0; j < precisionScale; j++)
                            {
                                // Sub-step positions are normalised by decorationHeightRaw: with
                                // step 0.25 and 512.75, x 1 and i 3 give 1.75 / 512.75.
                                float plantRatioX = (x + i * decorationHeightRatio) / decorationHeightRaw;
                                float plantRatioZ = (z + j * decorationHeightRatio) / decorationHeightRaw;

                                VoxelTerrainCore.AutoCreateTerrain.Plant plant = autoCreatedTerrainData.GetPlant(plantRatioX, plantRatioZ);
                                

                                if (plant != null)
                                {
                                    // The placement is jittered by up to half a unit in x and z
                                    // around the sample itself and then passed through
                                    // TransViewPosInRange. Every sub-step of one sample starts
                                    // from the same sample position, so the sub-grid decides how
                                    // many plants a sample gets, not where they go.
                                    float addX = UnityEngine.Random.Range(-0.5f, 0.5f);
                                    float addZ = UnityEngine.Random.Range(-0.5f, 0.5f);
                                    Vector3 worldPos = TransHeightMapDataToWorldPos(new Vector3(x, value, z));
                                    worldPos.x += addX;
                                    worldPos.z += addZ;
                                    worldPos = m_heightMapData.TransViewPosInRange(worldPos);

                                    // GPU plants are grouped by Guid and handed over after the
                                    // loop in one batch per plant type; other plants are added one
                                    // at a time.
                                    if (plant.isGPU)
                                    {
                                        if(!dicGPUDecPlant.ContainsKey(plant.Guid))
                                        {
                                            dicGPUDecPlant.Add(plant.Guid,plant);
                                            dicGPUDecPos.Add(plant.Guid,new List<Vector3>() { worldPos});
                                        }else
                                        {
                                            dicGPUDecPos[plant.Guid].Add(worldPos);
                                        }
                                    }
                                    else
                                    {
                                        DecorationPlaceInfo decorationInfo = new DecorationPlaceInfo();
                                        decorationInfo.Position = worldPos;
                                        float s = plant.GetScale();
                                        decorationInfo.Scale = new Vector3(s,s,s);

                                        // Yaw is drawn from -360 to 360 degrees, twice a full
                                        // turn, which covers every heading.
                                        float randomRotation = UnityEngine.Random.value * 720f - 360f;
                                        Quaternion randomQuat = Quaternion.identity;
                                        randomQuat.eulerAngles = new Vector3(0, randomRotation, 0); 

                                        // Aligned plants tilt to the generator's normal at the
                                        // sample and then yaw about it; the raycast direction
                                        // points against that normal, or straight down when the
                                        // plant is not aligned.
                                        if (plant.ParallelToHitNormal)
                                        {
                                            Vector3 normal = autoCreatedTerrainData.GetNormal(ratioX, ratioZ);
                                            decorationInfo.Rotate = Quaternion.FromToRotation(Vector3.up, normal) * randomQuat;
                                            decorationInfo.RaycastDirection = -normal;
                                        }
                                        else
                                        {
                                            decorationInfo.Rotate = randomQuat;
                                            decorationInfo.RaycastDirection = -Vector3.up;
                                        }

                                        AddDecorationByAutoCreate(decorationInfo, plant.Guid, plant.DecorationGameObject, false, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            // Restored before the refresh calls, so they run under the caller's limit setting.
            this.bNoLimit = oldFlag;

            // The area layout with control-map refresh comes first, so the decoration reposition,
            // GPU decorations and roads work on the new surface.
            ProcessImmediately(true);
            StartCoroutine(UpdateAllDecorationPosAsyn());
            UpdateDecorationsAfterAutoCreate();

            UpdateGPUDecs(dicGPUDecPos,dicGPUDecPlant);

            RoadManager.GetInstance()?.UpdateRoad();

            if (FinsihCallBack != null)
            {
                FinsihCallBack();
            }
        }

        /// <summary>
        /// For each plant Guid gathered by ChangeFromHeightMap, adds all its positions in one call,
        /// with a minimum scale of at least 0.1 and dry and healthy colours looked up by the
        /// plant's jsonGuid. Assumes the GPU decoration manager instance exists.
        /// </summary>
        private void UpdateGPUDecs(Dictionary<string,List<Vector3>> dicGPUDecPos,Dictionary<string,VoxelTerrainCore.AutoCreateTerrain.Plant> dicGPUDecPlant)
        {
            foreach(var item in dicGPUDecPos)
            {
                var plant = dicGPUDecPlant[item.Key];

                GPUInstancer.FRange range = new GPUInstancer.FRange(plant.MinScale < 0.1f ? 0.1f : plant.MinScale, plant.MaxScale);
                Color healthColor = Color.white;
                Color dryColor = Color.white;
                GPUInstancer.GPUInstancerDecManager.GetInstance().GetDecDryAndHealthyColor(plant.jsonGuid, ref dryColor, ref healthColor);

                // QuaterDensity becomes a byte: above 255 gives 255, 1 or less gives 1, values in
                // between are truncated, so 37.9 gives 37. NaN fails all three tests and keeps 1.
                byte density = 1;
                if (plant.QuaterDensity > 255f)
                {
                    density = 255;
                }
                else if (plant.QuaterDensity <= 1.0f)
                {
                    density = 1;
                }
                else if (plant.QuaterDensity > 1.0f && plant.QuaterDensity <= 255.0f)
                {
                    density = (byte)plant.QuaterDensity;
                }

                GPUInstancer.GPUInstancerDecManager.GetInstance().AddDecoration(plant.jsonGuid, item.Value, range, dryColor, healthColor, density, null);
            }
        }

        /// <summary>
        /// Builds a new grid sized by the generator heightmap's width, with world size and height
        /// from the generator's constants and its two control maps and texture list, then computes
        /// heights and places at most one plant per sample, edge samples included.
        /// </summary>
        public void ChangeFromHeightMap(VoxelTerrainCore.AutoCreatedTerrainDataNew.AutoCreateHeightMapTerrainData autoCreatedTerrainData)
        {
            bool oldFlag = bNoLimit;
            bNoLimit = true;

            int terrainSize = VoxelTerrainCore.AutoCreatedTerrainDataNew.AutoCreateHeightMapTerrainData.TERRAIN_SIZE;
            int mapDimensional = autoCreatedTerrainData.heightMap.Width();
            int terrainHeight = VoxelTerrainCore.AutoCreatedTerrainDataNew.AutoCreateHeightMapTerrainData.TERRAIN_HEIGHT;

            // Example: width 1024 gives x and z bounds from -512 to 512.
            Vector3 minPos = new Vector3(-mapDimensional / 2, 0, -mapDimensional / 2);
            Vector3 maxPos = new Vector3(mapDimensional / 2, terrainHeight, mapDimensional / 2);

            float[,] heightMapData = new float[mapDimensional, mapDimensional];

            Texture2D controlMap1 = autoCreatedTerrainData.controlMap1;
            Texture2D controlMap2 = autoCreatedTerrainData.controlMap2;
            List<int> textureIndexList = autoCreatedTerrainData.textureIndexList;

            List<Texture2D> lstControlMap = new List<Texture2D>();
            lstControlMap.Add(controlMap1);
            lstControlMap.Add(controlMap2);

            CreateHeightMapAndFillData(terrainSize, heightMapData, lstControlMap, minPos, maxPos, textureIndexList, HeightMapData.DefaultPrecision);

            float rawValue = terrainHeight;

            for (int x = 0; x < mapDimensional; x++)
            {
                for (int z = 0; z < mapDimensional; z++)
                {
                    float heightRatio = autoCreatedTerrainData.GetHeight(x, z);

                    heightRatio = Mathf.Clamp(heightRatio, 0, 1);

                    // Scaled by TERRAIN_HEIGHT from minPos.y, which is 0 here, so a ratio of 0.25
                    // gives a quarter of TERRAIN_HEIGHT.
                    float value = m_heightMapData.MinPos.y + rawValue * heightRatio;

                    heightMapData[x, z] = value;

                    VoxelTerrainCore.AutoCreatedTerrainDataNew.Plant plant = autoCreatedTerrainData.GetPlant(x, z);

                    if (plant != null)
                    {
                        DecorationPlaceInfo decorationInfo = new DecorationPlaceInfo();

                        float addX = UnityEngine.Random.Range(-0.5f, 0.5f);
                        float addZ = UnityEngine.Random.Range(-0.5f, 0.5f);
                        Vector3 worldPos = TransHeightMapDataToWorldPos(new Vector3(x, value, z));
                        worldPos.x += addX;
                        worldPos.z += addZ;
                        worldPos = m_heightMapData.TransViewPosInRange(worldPos);

                        decorationInfo.Position = worldPos;

                        // Scale is drawn between the vegetation's min and max scale and used on
                        // all three axes.
                        float s = Mathf.Lerp(plant.Vegetation.MinScale, plant.Vegetation.MaxScale, UnityEngine.Random.value);
                        decorationInfo.Scale = new Vector3(s, s, s);
                                                                        
                        float randomRotation = UnityEngine.Random.value * 720f - 360f;
                        Quaternion randomQuat = Quaternion.identity;
                        randomQuat.eulerAngles = new Vector3(0, randomRotation, 0);

                        if (plant.Vegetation.ParallelToHitNormal)
                        {
                            Vector3 normal = autoCreatedTerrainData.GetNormal(x, z);
                            decorationInfo.Rotate = Quaternion.FromToRotation(Vector3.up, normal) * randomQuat;
                            decorationInfo.RaycastDirection = -normal;
                        }
                        else
                        {
                            decorationInfo.Rotate = randomQuat;
                            decorationInfo.RaycastDirection = -Vector3.up;
                        }

                        AddDecorationByAutoCreate(decorationInfo, plant.DecorationGuid, plant.DecorationGameObject, false, true);
                    }
                }
            }

            // This overload updates decorations before laying out areas and starts the reposition
            // coroutine last.
            this.bNoLimit = oldFlag;
            UpdateDecorationsAfterAutoCreate();
            ProcessImmediately( true);
            StartCoroutine(UpdateAllDecorationPosAsyn());
        }

        /// <summary>
        /// xz holds world x and z, the vector's y being world z. Returns false with a NaN height
        /// outside the grid's inclusive bounds.
        /// </summary>
        public override bool TryGetHeight(Vector2 xz, out float height)
        {
            Vector3 worldPos = new Vector3(xz.x, 0, xz.y);

            var value = CalculateVertices(ref worldPos);

            if (value == true)
            {
                height = worldPos.y;
                return value;

            }
            else
            {
                height = float.NaN;
                return value;
            }
        }

        /// <summary>
        /// Always true; returns the grid's recorded highest point.
        /// </summary>
        public override bool TryGetMaxHeight(out Vector3 worldPos)
        {
            worldPos = m_heightMapData.MaxHeightPoint;
            return true;
        }
        /// <summary>
        /// Turns a list of height bands into a flat square terrain with side wideSize. Each entry's
        /// texture is applied and locked to the band from the previous entry's end percent (0 for
        /// the first) up to its own end percent of heightSize, and the texture whose band ends
        /// highest becomes the default paint.
        /// </summary>
        public override void CreateTerraMapByFillMap(int longSize, int wideSize, int heightSize, List<FillAreaInfo> m_list,uint uTerraTextureID)
        {
            int maxIndex = 0; //高度最高的点的indx
            float maxHeight = 0.0f;
            List<TextureLockInfo> lstTextureLockInfo = new List<TextureLockInfo>();
            for (int i = 0; i < m_list.Count; i++)
            {
                uint uTextureID = m_list[i].uTexId;
                MaterialMgr.Instance.ApplyTextureByID(uTextureID);
                int textureIndex = MaterialMgr.Instance.GetTextureIndexByTextureID(uTextureID);
                float  nPercentStart  = 0.0f;
                if (i > 0)
                { 
                    nPercentStart = m_list[i - 1].nEndPercent;
                }

                // Example: heightSize 200 with entries ending at 30 and 100 percent gives bands 0
                // to 60 and 60 to 200.
                float minHeight = heightSize * nPercentStart / 100;
                float maxHeight1 = heightSize * m_list[i].nEndPercent / 100f;
                TextureLockInfo info;
                info.id = textureIndex;
                info.minHeight = minHeight;
                info.maxHeight = maxHeight1;
                lstTextureLockInfo.Add(info);
                // Strict comparison, so with equal band ends the earlier entry stays the default;
                // because maxHeight starts at 0, the default is texture index 0 when every end is
                // 0.
                if (maxHeight < maxHeight1)
                {
                    maxIndex = textureIndex;
                    maxHeight = maxHeight1;
                }
            }

            // The terrain is created before the locks are added because AddTextureRange only acts
            // when a grid exists.
            CreateHeightMap(wideSize, heightSize, maxIndex);
            AddTextureRange(lstTextureLockInfo);
        }

        /// <summary>
        /// Auto-creation size: samples per side, max height and samples per side again, each
        /// multiplied by GetUnit over the block size rounded up, so 513 samples and a scale of 2
        /// give 1026. It uses the default precision, not the current one.
        /// </summary>
        public override Vector3i GetAutoCreateDataSize()
        {
            int heightMapLen = GetHeightMapLength();
            int cY = GetMaxCY();

            int precisionScale = Mathf.CeilToInt(GetUnit() / VoxelMap.BlockSize);

            return new Vector3i(heightMapLen, cY, heightMapLen) * precisionScale;
        }

        /// <summary>
        /// Passes the position through the grid's TransViewPosInRange.
        /// </summary>
        public override Vector3 TransPosInTerrain(Vector3 worldPos)
        {
            return m_heightMapData.TransViewPosInRange(worldPos);
        }

        public int GetTerrainPrecision()
        {
            return m_heightMapData.TerrainPrecision;
        }
        /// <summary>
        /// Both helpers ask the grid for point and normal together and keep one of them: the point
        /// for CalculateVertices, the normal for CheckIsGroove.
        /// </summary>
        private Vector3 CalculateVerticesInHeightMap(Vector3 worldpos)
        {
            Vector3 point = Vector3.zero;
            Vector3 normal = Vector3.zero;
            m_heightMapData.CalculateVerticesAndNormalInHeightMap(worldpos, ref point, ref normal);
            return point;
        }

        private Vector3 CalculateNormalInHeightMap(Vector3 worldpos)
        {
            Vector3 point = Vector3.zero;
            Vector3 normal = Vector3.zero;
            m_heightMapData.CalculateVerticesAndNormalInHeightMap(worldpos, ref point, ref normal);
            return normal;
        }

        /// <summary>
        /// Maps a world position to 0..1 across the grid's x and z extent after TransPosInTerrain,
        /// with offsets truncated to whole units first. Example: min -256, max 256 and x 10.7 give
        /// offset 266 and u = 266 / 512, about 0.52.
        /// </summary>
        public override Vector2 TryGetUVInHeightMap(Vector3 worldPos)
        {
            Vector2 point = Vector2.zero;
            worldPos = TransPosInTerrain(worldPos);
            int x = (int)(worldPos.x - m_heightMapData.MinPos.x);
            int z = (int)(worldPos.z - m_heightMapData.MinPos.z);
            point.x = x / (m_heightMapData.MaxPos.x- m_heightMapData.MinPos.x);
            point.y = z / (m_heightMapData.MaxPos.z- m_heightMapData.MinPos.z);
            return point;
        }

        /// <summary>
        /// Forces every area in the far ring to rebuild so the new collider setting applies even
        /// where detail levels did not change.
        /// </summary>
        public override void SetUseAllCollider(bool flag)
        {
            IsUseAllCollider = flag;
            ProcessImmediately(false, true);
        }

        /// <summary>
        /// Rewrites every slot holding oldTextureIndex in the grid's texture list, then runs
        /// ProcessImmediately with a control-map refresh so the swap becomes visible; does nothing
        /// when no grid exists.
        /// </summary>
        protected override void ReplaceTexture(int oldTextureIndex, int newTextureIndex)
        {
            if (m_heightMapData == null) return;
            var lst = m_heightMapData.TextureList;
            int count = lst.Count;
            for (int i = 0; i < count; i++)
            {
                if (lst[i] == oldTextureIndex)
                {
                    lst[i] = newTextureIndex;
                }
            }

            ProcessImmediately(true);
        }

        /// <summary>
        /// The grid fills the mesh and material lists and the default normal texture and returns
        /// the exported object.
        /// </summary>
        public override GameObject ExportStaticTerrain(ref  List<Mesh> lstMesh, ref  List<Material> lstMaterial, ref Texture2D defaultNormal)
        {
            return m_heightMapData.ExportStaticTerrain(ref lstMesh, ref lstMaterial, ref defaultNormal);
        }

        /// <summary>
        /// Brush size is size.x truncated to an int; size.y and size.z are not read, and any shape
        /// other than Cube uses the sphere query.
        /// </summary>
        public List<Vector3> GetVertices(BrushShape brushShape,Vector3 centerPos,Vector3 size)
        {
            var brushSize = (int)size.x;
            if(brushShape == BrushShape.Cube)
            {
                return m_heightMapData.GetVerticesForCube(centerPos,brushSize);
            }else
            {
                return m_heightMapData.GetVerticesForSphere(centerPos,brushSize);
            }
        }

        /// <summary>
        /// True only when the bound's whole x-z footprint lies in the grid, edges inclusive; y is
        /// not checked.
        /// </summary>
        public override bool CheckBoundXZInTerrain(Bounds bound)
        {
            if (bound.min.x >= m_heightMapData.MinPos.x
                && bound.min.z >= m_heightMapData.MinPos.z
                && bound.max.x <= m_heightMapData.MaxPos.x
                && bound.max.z <= m_heightMapData.MaxPos.z)
            {
                return true;
            }

            return false;
        }
        #region Test
        /// <summary>
        /// Forwards the grid's vertex count query.
        /// </summary>
        public int GetAllVertices()
        {
            return m_heightMapData.GetAllVertices();
        }
        #endregion
    }
}
