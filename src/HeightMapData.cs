/*
 * Holds a square terrain height grid, a normal for each vertex, and RGBA control-map textures
 * whose channels store blend weights for a capped list of ground textures, four textures per
 * control map. Edits arrive through SetHeightMapValue and the SetControlValue overloads. These
 * write the arrays, queue normals for ReCalculateNormal, and flag the surrounding HeightMapArea
 * chunks as edited; GetCreateArea creates those chunks, 33 vertices per side, the first time each
 * is requested. RefreshControlMap must run after control-map pixel writes to upload them and
 * rebind the materials. ChangePrecision resamples from a backup taken by BakeUpHeightMapData and
 * rebuilds everything, and a set of helpers converts between world positions, grid indices and
 * chunk indices.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TerrainCommon;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 高度图数据
    /// </summary>
    public class HeightMapData
    {
        /// <summary>
        /// Shader texture property that RefreshControlMap binds each control map to, one control
        /// map per entry of m_mats.
        /// </summary>
        static readonly string CONTROLMAP_NAME = "_ControlMapTxt0";
        /// <summary>
        /// 一格为1米
        /// </summary>
        public static readonly int DefaultPrecision = 1;
        /// <summary>
        /// Accepted range of precision levels for ChangePrecision: 0 through 3, which
        /// PrecisionLevelToPrecison maps to 1, 2, 4 and 8 meters per grid step.
        /// </summary>
        public static readonly int MaxPrecisionLevel = 0;
        public static readonly int MinPrecisionLevel = 3;

        /// <summary>
        /// Texture-slot caps: Max_TextureNum returns the mobile value on mobile whatever was
        /// stored, while the editor value is only the initial default of m_maxTextureNum.
        /// </summary>
        public static readonly int Max_TextureNumInMobile = 4;
        public static readonly int Max_TextureNumInEditor = 8;

        /// <summary>
        /// 每个区块一边的顶点数
        /// </summary>
        private static readonly int OneAreaPointCount = 33;

        /// <summary>
        /// 最大支持影响层数
        /// </summary>
        private int m_maxTextureNum = Max_TextureNumInEditor;
        /// <summary>
        /// Cap on how many texture IDs m_textureList may hold; each further group of four slots
        /// needs one more control-map texture.
        /// </summary>
        private int Max_TextureNum
        {
            get
            {
                // On mobile the getter ignores whatever the setter stored, so InitControlMap
                // raising the cap has no effect there and ID lists longer than 4 are cut to 4.
                if (PlatformUtils.IsMobile())
                {
                    return Max_TextureNumInMobile;
                }
                return m_maxTextureNum;
            }
            set
            {
                m_maxTextureNum = value;
            }
        }

        /// <summary>
        /// 整份高度图矩阵
        /// </summary>
        private float[,] m_szHeightMap;

        /// <summary>
        /// 整份高度图 导出时进行矫正的复制备份
        /// </summary>
        private float[,] m_bakeupSZHeightMap = null;

        /// <summary>
        /// 法线贴图
        /// </summary>
        private Vector3[,] m_szNormals;

        /// <summary>
        /// 控制每个顶点的纹理混合情况 支持到纹理影响度4层 由MaxTextureNum 控制
        /// </summary>
        private List<Texture2D> m_contorlMapArray = new List<Texture2D>();
        /// <summary>
        /// 当前已设置的纹理ID列表
        /// </summary>
        private List<int> m_textureList = new List<int>();

        /// <summary>
        /// 高度图总长度=顶点总数量  高度图必须是正方形
        /// </summary>
        private int m_heightMapLength;

        /// <summary>
        /// 地表最低显示精度
        /// </summary>
        private LodType m_lowestLodType = LodType.Lod4;

        /// <summary>
        /// 所有块的矩阵数据 处理逻辑的业务对象
        /// </summary>
        private HeightMapArea[,] m_szHighMapArea;

        /// <summary>
        /// 如果A=HeightMapGridCount 则 AreaCount = A * A
        /// </summary>
        private int m_areaLength;

        /// <summary>
        /// 添加lock的地表用于快速检索
        /// </summary>
        private List<TextureLockInfo> m_lstTextureLockInfo = new List<TextureLockInfo>();

        /// <summary>
        /// 以权重方式计算出的渲染层级 非排序结果
        /// </summary>
        private List<float> m_lstSumFactor = new List<float>();
        /// <summary>
        /// 地形在世界坐标系坐标中最低点和最高点使用
        /// </summary>
        private Vector3 m_minPos = Vector3.zero;
        /// <summary>
        /// Together with m_minPos this bounds the terrain in world space; grid widths are derived
        /// from the x extent alone, so the terrain is treated as square with side m_maxPos.x -
        /// m_minPos.x.
        /// </summary>
        private Vector3 m_maxPos = Vector3.zero;


        /// <summary>
        /// 影响的材质集合
        /// </summary>
        private List<Material> m_mats = new List<Material>();


        /// <summary>
        /// 顶端混合纹理信息表
        /// </summary>
        private Dictionary<Vector2i, int> dicBlendTexture = new Dictionary<Vector2i, int>();

        /// <summary>
        /// 地块父节点
        /// </summary>
        private Transform m_transParent;

        /// <summary>
        /// 需要重计算的顶点集合
        /// </summary>
        private HashSet<Vector2i> m_needReCalculateNormal = new HashSet<Vector2i>();
        /// <summary>
        /// Control maps captured by BakeUpHeightMapData; ChangePrecision samples these, not the
        /// live maps, so a second precision change still starts from the backed-up data.
        /// </summary>
        private List<Texture2D> m_bakeupControlMap = new List<Texture2D>();

        /// <summary>
        /// 高度图精度上限值  打开archive的值 导出时会进行还原时用到
        /// </summary>
        private List<float> m_bakeupFactorWeight = new List<float>();

        /// <summary>
        /// 高度图精度上限值  打开archive的值 导出时会进行还原时用到
        /// </summary>
        private int m_bakeupPrecison = 1;
        /// <summary>
        /// 高度图当前精度
        /// </summary>
        private int m_terrainPrecision = 1;


        /// <summary>
        /// Highest vertex stored as grid indices in x and z with its height in y, not as a world
        /// position; it starts at Vector3.zero and is replaced only by strictly greater heights, so
        /// it stays at index (0,0) with height 0 when no height is above 0.
        /// </summary>
        private Vector3 _maxHeightPoint = Vector3.zero;
        /// <summary>
        /// 最高点被降低后需重新查找
        /// </summary>
        private bool _isMaxHeightPointDirty = false;

        /// <summary>
        /// Returns the live slot list; its order decides which control-map channel each texture ID
        /// uses, slot s living in map s / 4, channel s % 4.
        /// </summary>
        public List<int> TextureList { get { return m_textureList; } }
        /// <summary>
        /// Set by InitHeightMap from the vertex count per side.
        /// </summary>
        public LodType LowestLodType { get { return m_lowestLodType; } }
        public int HeightMapLength { get { return m_heightMapLength; } }
        public Vector3 MinPos { get { return m_minPos; } }
        public Vector3 MaxPos { get { return m_maxPos; } }
        /// <summary>
        /// Number of chunks per side; chunk i covers vertices i * 32 through i * 32 + 32 along each
        /// axis.
        /// </summary>
        public int AreaLength { get { return m_areaLength; } }

        /// <summary>
        /// 最大允许设置精度值
        /// </summary>
        public int TerrainMaxPrecison {
            // Precision recorded at the last backup; ChangePrecision refuses any precision value
            // smaller than this.
            get { return m_bakeupPrecison; } }
        /// <summary>
        /// 地表精度
        /// </summary>
        public int TerrainPrecision { get { return m_terrainPrecision; } set { m_terrainPrecision = value; } }
        /// <summary>
        /// 地表最高点坐标
        /// </summary>
        public Vector3 MaxHeightPoint { 
            get 
            {
                // Rescans the whole grid only after an edit may have lowered the stored maximum
                // vertex.
                if (_isMaxHeightPointDirty)
                {
                    FindMaxHeightPoint();
                }
                // Converts grid indices to world space; index (10, h, 4) with precision 2 and
                // m_minPos (100, 0, 50) gives (120, h, 58). The height is returned as stored, with
                // no y offset.
                float x = _maxHeightPoint.x * m_terrainPrecision + m_minPos.x;
                float z = _maxHeightPoint.z * m_terrainPrecision + m_minPos.z;
                float y = _maxHeightPoint.y;
                return new Vector3(x, y, z);
            } 
        }

        public float BlendUpperLimit = 1.0f;

        /// <summary>
        /// Order matters: m_minPos and m_terrainPrecision must be set before InitHeightMap because
        /// normals are computed in world units, and InitControlMap must run before
        /// BakeUpHeightMapData so the per-slot blend sums exist when they are turned into backup
        /// weights.
        /// </summary>
        public HeightMapData(Transform transParent, float[,] heightMap, List<Texture2D> controlMapTex, List<int> lstTextureId, Vector3 minPos, Vector3 maxPos, int precision,int maxTextureNum)
        {
            m_transParent = transParent;
            m_minPos = minPos;
            m_maxPos = maxPos;
            // Only dimension 0 is read; the height map is taken to be square, with
            // m_heightMapLength vertices per side.
            m_heightMapLength = heightMap.GetLength(0);
            m_terrainPrecision = precision;

            InitHeightMap(minPos, maxPos, heightMap);
            InitControlMap(controlMapTex, m_heightMapLength, lstTextureId, minPos.x, minPos.z, maxTextureNum, ref m_mats);
            BakeUpHeightMapData();

            // Chunks are 32 cells wide because neighbouring chunks share the border row of their
            // 33 vertices. For example, 257 vertices per side give 256 / 32 = 8 chunks, and 260
            // give ceil(259 / 32) = 9, the last one partial.
            m_areaLength = Mathf.CeilToInt((m_heightMapLength - 1) / (float)(OneAreaPointCount - 1));
            // Chunk slots start as null and are filled on demand by GetCreateArea.
            m_szHighMapArea = new HeightMapArea[m_areaLength, m_areaLength];
            // The singleton mesh builder receives the current arrays and materials;
            // ChangePrecision and ExportStaticTerrain call Init again whenever these change.
            HeightMapMeshCreator.GetInstance().Init(m_szHeightMap, m_szNormals, m_mats, m_minPos.x, m_minPos.y, m_minPos.z, m_terrainPrecision);
        }

        /// <summary>
        /// 精度值换算精度等级
        /// </summary>
        /// <param name="precision"></param>
        public static int PrecisonToPrecisionLevel(int precision)
        {
            // Counts halvings with integer division until the value is 1 or less, which is
            // floor(log2): 8 gives 3, 6 gives 2 (6, 3, 1), and 1, 0 or negative values give 0.
            int precisionLevel = 0;
            while (precision > 1)
            {
                precision = precision / 2;
                precisionLevel = precisionLevel + 1;
            }
            return precisionLevel;
        }

        /// <summary>
        /// 精度等级 换算精度值
        /// </summary>
        /// <param name="precisionLevel"></param>
        /// <returns></returns>
        public static int PrecisionLevelToPrecison(int precisionLevel)
        {
            // Inverse of PrecisonToPrecisionLevel for powers of two, so level 3 gives 8; the
            // double from Math.Pow is truncated by the cast.
            return (int)(Math.Pow(2, precisionLevel));
        }

        /// <summary>
        /// Precisons the level to precison.
        /// </summary>
        /// <returns><c>true</c>, if level to precison was meted, <c>false</c> otherwise.</returns>
        /// <param name="level">Level.</param>
        public bool ChangePrecision(int level)
        {
            // Levels outside 0..3 return false before any state is touched.
            if (level < MaxPrecisionLevel ||   level > MinPrecisionLevel)
            {
                Debug.Log("精度值超出可设置范围");
                return false;
            }
            // Precision is meters per grid step, so a larger value is a coarser grid; the check
            // below refuses anything finer than the backup, since resampling can only pick
            // existing backup samples.
            int precison = PrecisionLevelToPrecison(level);

            //如果要修改的精度值小于初始化精度值直接返回false控制 必须在db中修改
            if (m_bakeupPrecison > precison)
            {
                Debug.Log("修改的精度必须小于初始精度");
                return false;
            }

            // While the terrain is still at the backed-up precision, current edits are captured
            // first so resampling reads them; once the terrain is coarser, later calls keep
            // sampling the older, finer backup.
            if (m_bakeupPrecison == m_terrainPrecision)
            {//现有精度修改记录精度值 导出时使用
                BakeUpHeightMapData();
            }

            int bakeUpPrecison = m_bakeupPrecison;

            //------------------------------- 平滑高度图 ---------------------------
            float terrainSizeInMeter = m_maxPos.x - m_minPos.x;

            // Vertex counts per side for the new and backed-up grids, both from the x extent; a
            // 256 m wide terrain gives 65 vertices at precision 4 and 257 at precision 1.
            int newMapHeightLength = Mathf.CeilToInt(terrainSizeInMeter / precison) + 1;

            int oldMapHeightLength = Mathf.CeilToInt(terrainSizeInMeter / bakeUpPrecison) + 1;

            float[,] newHeightMapData = new float[newMapHeightLength, newMapHeightLength];

            List<Texture2D> lstMapTex = new List<Texture2D>();

            for (int i = 0; i < m_contorlMapArray.Count; i++)
            {
                // New control maps match the new grid size, without mipmaps and in linear color
                // space (last argument true).
                Texture2D tex = new Texture2D(newMapHeightLength, newMapHeightLength, TextureFormat.ARGB32, false, true);
                lstMapTex.Add(tex);
            }

            // Ratio of new to old step size; with precision 4 over a backup of 1 the factor is 4,
            // so new vertex i reads backup vertex floor(4 * i).
            float factor = (float)precison / (float)m_bakeupPrecison;

            for (int i = 0; i < newMapHeightLength; i++)
            {
                for (int j = 0; j < newMapHeightLength; j++)
                {
                    // Nearest-lower sampling, not averaging: for i = 64 and factor 4 the source is
                    // 256, the last backup vertex of a 257-wide grid.
                    int posX = Mathf.FloorToInt(i * factor);
                    int posY = Mathf.FloorToInt(j * factor);

                    // Clamps to the last backup vertex when the width is not a multiple of the new
                    // step; for 250 m at precision 4, i = 63 maps to 252 and is clamped to 250.
                    posX = posX < oldMapHeightLength ? posX : (oldMapHeightLength - 1);
                    posY = posY < oldMapHeightLength ? posY : (oldMapHeightLength - 1);

                    newHeightMapData[i, j] = m_bakeupSZHeightMap[posX, posY];

                    for (int k = 0; k < lstMapTex.Count; k++)
                    {
                        // Copies all four channels of each backup control map unchanged, so every
                        // texture slot keeps its weight at the sampled vertex.
                        Color pixel = m_bakeupControlMap[k].GetPixel(posX, posY);
                        lstMapTex[k].SetPixel(i, j, pixel);
                    }
                }
            }

            for (int i = 0; i < lstMapTex.Count; i++)
            {
                // Uploads the resampled pixels; InitControlMap later normalises them and uploads
                // again.
                lstMapTex[i].Apply(false);
            }

            //------------------------------- 平滑高度图 完成 重新初始化高度图 --------------
            m_heightMapLength = newHeightMapData.GetLength(0);
            m_terrainPrecision = precison;

            // Rebuilding the height map also recomputes every normal and resets the maximum-height
            // tracking, because InitHeightMapNormal runs inside InitHeightMap.
            InitHeightMap(m_minPos, m_maxPos, newHeightMapData);
            //InitNormals就跟着InitHeightMap

            List<int> lstTextureMapId = new List<int>();
            // A copy is passed because InitControlMap clears m_textureList before refilling it
            // from this argument; passing the list itself would leave it empty.
            lstTextureMapId.AddRange(m_textureList);

            // The resampled maps keep the old slot order, so each weight stays tied to the same
            // texture ID.
            InitControlMap(lstMapTex, m_heightMapLength, lstTextureMapId, m_minPos.x, m_minPos.z,Max_TextureNum, ref m_mats);

            //清空之前所有AREA
            for (int i = 0; i < m_areaLength; i++)
            {
                for (int j = 0; j < m_areaLength; j++)
                {
                    // Chunks built for the old grid are cleared before the chunk array is
                    // replaced, since their vertex ranges no longer match the new grid.
                    HeightMapArea area = m_szHighMapArea[i, j];
                    if (area != null)
                    {
                        area.ClearArea();
                    }
                }
            }

            // Chunk count for the new vertex count, e.g. 65 vertices give 2 chunks per side.
            m_areaLength = Mathf.CeilToInt((m_heightMapLength - 1) / (float)(OneAreaPointCount - 1));
            m_szHighMapArea = new HeightMapArea[m_areaLength, m_areaLength];
            // Mesh builder re-initialised with the new arrays and precision so chunks created from
            // now on use them.
            HeightMapMeshCreator.GetInstance().Init(m_szHeightMap, m_szNormals, m_mats, m_minPos.x, m_minPos.y, m_minPos.z, m_terrainPrecision);

            return true;
        }

        /// <summary>
        /// 将高度图和控制图數據做个备份 为导出时做准备
        /// </summary>
        private void BakeUpHeightMapData()
        {
            // Stores references, not copies: arrays and Texture2D are reference types, so the
            // backup follows later in-place edits until ChangePrecision replaces m_szHeightMap
            // with a new array.
            m_bakeupSZHeightMap = m_szHeightMap;
            m_bakeupControlMap = new List<Texture2D>();
            m_bakeupFactorWeight.Clear();

            // Backup weights are each slot's share of the total blend sum; sums [30, 10] become
            // [0.75, 0.25].
            for (int k = 0; k < m_lstSumFactor.Count; k++)
            {
                m_bakeupFactorWeight.Add(0);
            }

            for (int i = 0; i < m_contorlMapArray.Count; i++)
            {
                m_bakeupControlMap.Add(m_contorlMapArray[i]);
            }

            // Precision the backup was taken at; ChangePrecision uses it both as the finest
            // allowed value and as the source step for resampling.
            m_bakeupPrecison = m_terrainPrecision;

            float sumFactor = 0.0f;
            foreach (float value in m_lstSumFactor)
            {
                sumFactor += value;
            }

            for (int k = 0; k < m_lstSumFactor.Count; k++)
            {
                m_bakeupFactorWeight[k] = (m_lstSumFactor[k] / sumFactor);
            }

        }


        /// <summary>
        /// 初始化高度图数据
        /// </summary>
        /// <param name="minPos">起始坐标点</param>
        /// <param name="maxPos">终点坐标点</param>
        /// <param name="heightMap">高度图数据</param>
        private void InitHeightMap(Vector3 minPos, Vector3 maxPos, float[,] heightMap)
        {
            // Keeps the caller's array as the live grid, without copying.
            m_szHeightMap = heightMap;

            // Normals depend on the new array and on m_terrainPrecision and m_minPos, which every
            // caller sets beforehand.
            InitHeightMapNormal();

            int heightMapCount = heightMap.GetLength(0);
            // Lowest LOD by vertices per side: above 32 gives Lod4, 17 to 32 Lod3, 9 to 16 Lod2, 5
            // to 8 Lod1, and 4 or fewer Lod0; a 65-wide grid gets Lod4.
            if(heightMapCount > 32)
            {
                m_lowestLodType = LodType.Lod4;
            }
            else if (heightMapCount > 16 && heightMapCount <= 32)
            {
                m_lowestLodType = LodType.Lod3;
            }
            else if (heightMapCount > 8 && heightMapCount <= 16)
            {
                m_lowestLodType = LodType.Lod2;
            }
            else if (heightMapCount > 4 && heightMapCount <= 8)
            {
                m_lowestLodType = LodType.Lod1;
            }
            else
            {
                m_lowestLodType = LodType.Lod0;
            }
            
        }

        /// <summary>
        /// Computes every vertex normal from the six triangles around it, in a grid whose cells are
        /// split along the direction where x and y both grow, and sums the unnormalised cross
        /// products so larger triangles weigh more. It also rebuilds the maximum-height point and
        /// empties the pending-normal set, since all normals are now fresh.
        /// </summary>
        private void InitHeightMapNormal()
        {
            if (m_szHeightMap == null)
            {
                Debug.Log("法线初始化需要在高度图数据初始化之后");
                return;
            }

            int length = m_szHeightMap.GetLength(0);

            m_szNormals = new Vector3[length, length];
            m_needReCalculateNormal.Clear();
            _maxHeightPoint = Vector3.zero;
            _isMaxHeightPointDirty = false;

            for (int x = 0; x < length; x++)
            {
                for (int y = 0; y < length; y++)
                {
                    // World-space positions are used so that cross products carry true slopes; at
                    // precision 2 the same height step spreads over twice the distance and gives a
                    // flatter normal.
                    float xPos = x * m_terrainPrecision + m_minPos.x;
                    float zPos = y * m_terrainPrecision + m_minPos.z;
                    float height = m_szHeightMap[x, y];

                    // Tracks the highest vertex in the same pass; the strict comparison keeps the
                    // first one in x-then-y order on ties.
                    if(_maxHeightPoint.y < height)
                    {
                        _maxHeightPoint = new Vector3(x, height, y);
                    }

                    Vector3 currentPoint = new Vector3(xPos, height, zPos);

                    Vector3 normalCube = new Vector3(0.0f, 0.0f, 0.0f);


                    int newX = 0;
                    int newY = 0;

                    Vector3 point1;
                    Vector3 point2;
                    //1
                    if (x - 1 >= 0 && y - 1 >= 0)
                    {
                        // Triangle toward (x-1, y) and (x-1, y-1). On flat ground at precision 1,
                        // Cross((-1,0,-1), (-1,0,0)) = (0,1,0), so this operand order yields
                        // upward normals.
                        newX = x - 1;
                        newY = y;
                        point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                        point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                        point1.y = m_szHeightMap[newX, newY];

                        newX = x - 1;
                        newY = y - 1;
                        point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                        point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                        point2.y = m_szHeightMap[newX, newY];

                        Vector3 line1 = (point1 - currentPoint);
                        Vector3 line2 = (point2 - currentPoint);

                        Vector3 normalSurface = Vector3.Cross(line2, line1);
                        normalCube += normalSurface;
                    }
                    //2
                    if (x - 1 >= 0 && y - 1 >= 0)
                    {
                        // The second triangle also needs both x-1 and y-1, hence the same guard as
                        // the first.
                        newX = x - 1;
                        newY = y - 1;
                        point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                        point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                        point1.y = m_szHeightMap[newX, newY];

                        newX = x;
                        newY = y - 1;
                        point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                        point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                        point2.y = m_szHeightMap[newX, newY];

                        Vector3 line1 = (point1 - currentPoint);
                        Vector3 line2 = (point2 - currentPoint);

                        Vector3 normalSurface = Vector3.Cross(line2, line1);
                        normalCube += normalSurface;
                    }

                    //3
                    if (y - 1 >= 0 && x + 1 < length)
                    {
                        // Triangle toward (x, y-1) and (x+1, y), present only when both neighbours
                        // exist.
                        newX = x;
                        newY = y - 1;
                        point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                        point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                        point1.y = m_szHeightMap[newX, newY];

                        newX = x + 1;
                        newY = y;
                        point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                        point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                        point2.y = m_szHeightMap[newX, newY];

                        Vector3 line1 = (point1 - currentPoint);
                        Vector3 line2 = (point2 - currentPoint);

                        Vector3 normalSurface = Vector3.Cross(line2, line1);
                        normalCube += normalSurface;
                    }
                    //4
                    if (y + 1 < length && x + 1 < length)
                    {
                        // Triangles four and five share the (x+1, y+1) corner and need both x+1
                        // and y+1 inside the grid.
                        newX = x + 1;
                        newY = y;
                        point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                        point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                        point1.y = m_szHeightMap[newX, newY];

                        newX = x + 1;
                        newY = y + 1;
                        point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                        point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                        point2.y = m_szHeightMap[newX, newY];

                        Vector3 line1 = (point1 - currentPoint);
                        Vector3 line2 = (point2 - currentPoint);

                        Vector3 normalSurface = Vector3.Cross(line2, line1);
                        normalCube += normalSurface;
                    }
                    //5
                    if (y + 1 < length && x + 1 < length)
                    {
                        newX = x + 1;
                        newY = y + 1;
                        point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                        point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                        point1.y = m_szHeightMap[newX, newY];

                        newX = x;
                        newY = y + 1;
                        point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                        point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                        point2.y = m_szHeightMap[newX, newY];

                        Vector3 line1 = (point1 - currentPoint);
                        Vector3 line2 = (point2 - currentPoint);

                        Vector3 normalSurface = Vector3.Cross(line2, line1);
                        normalCube += normalSurface;
                    }
                    //6
                    if (y + 1 < length && x - 1 >= 0)
                    {
                        // The last triangle, toward (x, y+1) and (x-1, y), closes the fan back
                        // where the first one starts.
                        newX = x;
                        newY = y + 1;
                        point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                        point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                        point1.y = m_szHeightMap[newX, newY];

                        newX = x - 1;
                        newY = y;
                        point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                        point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                        point2.y = m_szHeightMap[newX, newY];

                        Vector3 line1 = (point1 - currentPoint);
                        Vector3 line2 = (point2 - currentPoint);

                        Vector3 normalSurface = Vector3.Cross(line2, line1);
                        normalCube += normalSurface;
                    }

                    // A vertex with no complete triangle, as on a single-vertex grid, sums to zero
                    // and is given straight up instead of normalising a zero vector.
                    if (normalCube == Vector3.zero)
                    {
                        normalCube = Vector3.up;
                    }
                    else
                    {
                        normalCube.Normalize();
                    }

                    m_szNormals[x, y] = normalCube;

                }
            }
        }


        /// <summary>
        /// 初始化绑定控制图数据
        /// </summary>
        /// <param name="lstControlMap">控制图列表</param>
        /// <param name="textureWidth">地表层级宽度</param>
        /// <param name="lstTextureId">地表层列表</param>
        /// <param name="minPosX">最小坐标点</param>
        /// <param name="minPosZ">最小坐标点</param>
        private void InitControlMap(List<Texture2D> lstControlMap, int textureWidth, List<int> lstTextureId, float minPosX, float minPosZ, int maxTextureNum, ref List<Material> mat)
        {
            //如果超出纹理数量先设置纹理 再设置影响度

            Max_TextureNum = maxTextureNum;

            // If more IDs arrive than the cap allows, the cap is raised to the next multiple of
            // four, e.g. 10 IDs with a cap of 8 give 12; on mobile the getter still reports 4.
            if (lstTextureId.Count > Max_TextureNum)
            {
                Max_TextureNum = Mathf.CeilToInt(lstTextureId.Count / 4f) * 4;
            }

            m_textureList.Clear();
            for (int i = 0; i < lstTextureId.Count; i++)
            {
                // IDs past the cap are dropped, keeping the first Max_TextureNum in their given
                // order.
                if (i < Max_TextureNum)
                {
                    m_textureList.Add(lstTextureId[i]);
                }
            }

            // One control map per four kept IDs, rounded up; 6 IDs need 2 maps.
            int MaxLayerDepth = Mathf.CeilToInt(m_textureList.Count / 4f);

            m_contorlMapArray.Clear();

            for (int i = 0; i < lstControlMap.Count; i++)
            {
                // Maps are matched to slots purely by list position; surplus incoming maps are
                // destroyed here, so the caller must not use those textures afterwards.
                if (i < MaxLayerDepth)
                {
                    m_contorlMapArray.Add(lstControlMap[i]);
                }
                else
                {
                    UnityEngine.Object.Destroy(lstControlMap[i]);
                }
            }

            // Normalisation runs before the upload, so every vertex reaches the GPU with weights
            // that sum to 1.
            NormalizeControlMap(m_contorlMapArray);

            // Uploads the maps and binds them to the materials updated for the current slot list.
            RefreshControlMap();

            m_lstSumFactor.Clear();
            // One running sum per slot, indexed map * 4 + channel, which equals the slot's index
            // in m_textureList.
            int maxPass = m_contorlMapArray.Count * 4;
            for (int k = 0; k < maxPass; k++)
            {
                m_lstSumFactor.Add(0);
            }

            // Sums each channel over the first textureWidth by textureWidth pixels, giving each
            // slot's total coverage for least-used selection and for the backup weights.
            for (int x = 0; x < textureWidth; x++)
            {
                for (int y = 0; y < textureWidth; y++)
                {
                    for (int i = 0; i < m_contorlMapArray.Count; i++)
                    {
                        Color color = m_contorlMapArray[i].GetPixel(x, y);
                        m_lstSumFactor[i * 4 + 0] += color.r;
                        m_lstSumFactor[i * 4 + 1] += color.g;
                        m_lstSumFactor[i * 4 + 2] += color.b;
                        m_lstSumFactor[i * 4 + 3] += color.a;
                    }
                }
            }
        }

        /// <summary>
        /// 准备清理高度图区域以及缓存的数据
        /// </summary>
        public void Clear()
        {
            // Destroys the live control maps and asks every built chunk to clear; height, normal
            // and slot data are left in place.
            for (int i = 0; i < m_contorlMapArray.Count; i++)
            {
                UnityEngine.Object.Destroy(m_contorlMapArray[i]);
            }

            for (int i = 0; i < m_areaLength; i++)
            {
                for (int j = 0; j < m_areaLength; j++)
                {
                    HeightMapArea area = m_szHighMapArea[i, j];
                    if (area != null)
                    {
                        area.ClearArea();
                    }
                }
            }
        }

        /// <summary>
        /// 将高度图数据坐标系中的坐标转换为区块的M坐标
        /// </summary>
        /// <param name="pos">高度图数据坐标系中某高度点的坐标</param>
        /// <returns>代表高度图数据坐标系中该点所属的区块 XZ坐标</returns>
        public Vector3i TransWorldPosToHeightMapCoordinate(Vector3i pos)
        {
            // Integer arithmetic: the offset is truncated first, then integer-divided by
            // precision, so x 105 with m_minPos.x 100 and precision 2 gives 5 / 2 = 2. y stays 0
            // and nothing is clamped.
            return new Vector3i() { x = (int)(pos.x - m_minPos.x) / m_terrainPrecision, z = (int)(pos.z - m_minPos.z) / m_terrainPrecision };
        }

        public Vector3 TransHeightMapDataToWorldPos(Vector3 heightMapData)
        {
            Vector3 pos = Vector3.zero;
            // Adds only the minimum-corner offset and does not scale by precision, so the input
            // must already be in meters relative to the terrain corner.
            pos.x = heightMapData.x + m_minPos.x;
            pos.y = heightMapData.y;
            pos.z = heightMapData.z + m_minPos.z;
            return pos;
        }

        public Vector3i TransViewPosToAreaCoordinate(Vector3 viewPos)
        {
            // No clamping here; GetCreateArea returns null for indices outside the chunk grid.
            return CalculateAreaPos(viewPos);
        }

        /// <summary>
        /// 将世界坐标系中的坐标转换为高度图数据坐标系中的坐标
        /// </summary>
        /// <param name="viewPos">世界坐标系中的坐标</param>
        /// <returns>代表观察坐标系中该点所属的高度图数据坐标 XZ坐标</returns>
        public Vector3i TransWorldPosToHeightMapCoordinate(Vector3 viewPos)
        {
            // Clamps into the terrain first, so points outside it map to an edge vertex; any x
            // below m_minPos.x gives index 0.
            Vector3 viewPosInRange = TransViewPosInRange(viewPos);
            return CalculateHeightMapPos(viewPosInRange);
        }

        /// <summary>
        /// 世界坐标系中的坐标转换为相对某地表的坐标
        /// </summary>
        /// <param name="posWorld">世界坐标系中的坐标</param>
        /// <returns>世界坐标系中的坐标转换为相对某地表中的坐标</returns>
        public Vector3 TransViewPosInRange(Vector3 posWorld)
        {
            Vector3 posInRange = new Vector3();
            // x and z are clamped independently to the terrain rectangle; y passes through
            // unchanged.
            if (posWorld.x < m_minPos.x)
            {
                posInRange.x = m_minPos.x;
            }
            else if (posWorld.x > m_maxPos.x)
            {
                posInRange.x = m_maxPos.x;
            }
            else
            {
                posInRange.x = posWorld.x;
            }

            if (posWorld.z < m_minPos.z)
            {
                posInRange.z = m_minPos.z;
            }
            else if (posWorld.z > m_maxPos.z)
            {
                posInRange.z = m_maxPos.z;
            }
            else
            {
                posInRange.z = posWorld.z;
            }

            posInRange.y = posWorld.y;

            return posInRange;
        }

        private Vector3i CalculateAreaPos(Vector3 viewPos)
        {
            Vector3i areaPos = new Vector3i();

            // Chunk index = world offset / 32 cells / precision, truncated; an offset of 200 m at
            // precision 2 gives 3.125, chunk 3. C# casts truncate toward zero, so offsets above
            // -64 m at precision 2 also give chunk 0.
            areaPos.x = (int)((viewPos.x - m_minPos.x) / (OneAreaPointCount - 1) / m_terrainPrecision);
            areaPos.z = (int)((viewPos.z - m_minPos.z) / (OneAreaPointCount - 1) / m_terrainPrecision);

            return areaPos;
        }

        /// <summary>
        /// 执行转换计算
        /// </summary>
        /// <param name="worldPos"></param>
        /// <returns></returns>
        private Vector3i CalculateHeightMapPos(Vector3 worldPos)
        {
            Vector3i heightMapPos = new Vector3i();
            // Same truncation as the Vector3i overload; the public caller passes a position
            // already clamped by TransViewPosInRange.
            heightMapPos.x = (int)(worldPos.x - m_minPos.x) / m_terrainPrecision;
            heightMapPos.z = (int)(worldPos.z - m_minPos.z) / m_terrainPrecision;
            return heightMapPos;
        }

        /// <summary>
        /// 通过格子哀求返回所有与该格子交叉的观察坐标系内的块组合成一个需要执行的块的格子范围范围
        /// </summary>
        /// <param name="areaViewPos">在观察坐标系中的格子坐标</param>
        /// <returns>根据输入的格子坐标返回一个所有与该格子交叉的观察坐标系内的块组合成一个需要地启更新的范围</returns>
        public BoundsI GetBounds(Vector3i areaViewPos, int range)
        {
            BoundsI bounds = new BoundsI();

            // range is divided by 32 vertex steps per chunk and halved with integer division;
            // range 200 gives 6, then 3 chunks each way, clamped to the chunk grid.
            int len = range / (OneAreaPointCount - 1) / 2;
            bounds.min.x = Mathf.Max(areaViewPos.x - len, 0);
            bounds.max.x = Mathf.Min(areaViewPos.x + len, m_areaLength - 1);
            bounds.min.z = Mathf.Max(areaViewPos.z - len, 0);
            bounds.max.z = Mathf.Min(areaViewPos.z + len, m_areaLength - 1);

            return bounds;
        }

        public HeightMapArea GetCreateArea(int i, int j)
        {
            // Returns null outside the chunk grid; otherwise creates the chunk on first request
            // and caches it, so each cell holds at most one HeightMapArea until the array is
            // replaced.
            if (i < 0 || j < 0 || i >= m_areaLength || j >= m_areaLength)
            {
                return null;
            }

            if (m_szHighMapArea[i, j] == null)
            {
                m_szHighMapArea[i, j] = new HeightMapArea(this, m_transParent, i, j, OneAreaPointCount);
            }

            return m_szHighMapArea[i, j];
        }

        /// <summary>
        /// 获取Grid的高度值
        /// </summary>
        /// <param name="i"></param>
        /// <param name="j"></param>
        /// <returns></returns>
        public float GetAreaHeightValue(int i, int j)
        {
            // Indices outside the chunk grid return the sentinel 9999; valid ones read the chunk's
            // first corner vertex (i * 32, j * 32), which always lies inside the height grid.
            if (i < 0 || j < 0 || i >= m_areaLength || j >= m_areaLength)
            {
                return 9999;
            }

            return m_szHeightMap[i * (OneAreaPointCount - 1), j * (OneAreaPointCount - 1)];
        }

        /// <summary>
        /// 检查是否超出高度图顶点数量范围
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <returns>如果落为高度图内则返回true否则为false</returns>
        public bool CheckHeightMapInRange(int x, int z)
        {
            // Bounds test in vertex indices against m_heightMapLength, used before every
            // control-map or height read that must not leave the grid.
            if (x < 0
               || z < 0
               || x >= m_heightMapLength
               || z >= m_heightMapLength)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 替换控制贴图值
        /// </summary>
        public bool ReplaceControlValue(int oldTextureId, int newTextureid)
        {
            bool isSuccess = false;

            // Swaps only the ID in the first slot holding oldTextureId; the channel weights stay,
            // so the new texture takes over the old one's coverage. Materials are not rebound
            // here; RefreshControlMap does that.
            if (m_textureList.Contains(oldTextureId) == false)
            {
                return isSuccess;
            }

            int index = m_textureList.IndexOf(oldTextureId);
            m_textureList[index] = newTextureid;

            return true;
        }

        /// <summary>
        /// 查找影响最小的index
        /// </summary>
        /// <returns>The factor index.</returns>
        private int GetMinFactorIndex()
        {
            // Picks the slot with the smallest blend sum among the first Max_TextureNum slots,
            // ties going to the lower index; SetControlValue reuses that slot when the list is
            // full.
            int minFactorIndex = 0;
            float minFactor = m_lstSumFactor[0];

            for (int i = 1; i < Max_TextureNum; i++)
            {
                if (m_lstSumFactor[i] < minFactor)
                {
                    minFactorIndex = i;
                    minFactor = m_lstSumFactor[i];
                }
            }
            return minFactorIndex;
        }

        private float GetBlendFactorByTexId(int heightMapPosX, int heightMapPosZ, int texId)
        {
            // Resolves texId's blend entry into its surface and side texture IDs and reads the
            // weight of whichever is in m_textureList, surface first. It stops at the first weight
            // above 0.4; otherwise the last weight read is returned. An out-of-range vertex or a
            // texId without blend data gives 0.
            float weight = 0;
            if (CheckHeightMapInRange(heightMapPosX, heightMapPosZ) == false)
            {
                return 0f;
            }

            List<int> list = new List<int>();
            BlendTextureData blendData = new BlendTextureData();
            if (MaterialMgr.Instance.GetBlendDataByTextureID(texId, ref blendData) == true)
            {
                list.Add(blendData.dataSurface.nTextureIndex);
                list.Add(blendData.dataSideface.nTextureIndex);
            }

            for (int pos = 0; pos < list.Count; pos++)
            {
                texId = list[pos];
                int index = m_textureList.IndexOf(texId);
                if (index >= 0)
                {
                    // Slot position to control map (index / 4) and channel (index % 4); slot 6 is
                    // the b channel of map 1.
                    int j = index % 4;
                    int i = index / 4;

                    Color color = GetControlMapValue(heightMapPosX, heightMapPosZ, i);

                    if (j == 0)
                    {
                        weight = color.r;
                    }
                    else if (j == 1)
                    {
                        weight = color.g;
                    }
                    else if (j == 2)
                    {
                        weight = color.b;
                    }
                    else if (j == 3)
                    {
                        weight = color.a;
                    }

                    if (weight > 0.4f)
                    {
                        break;
                    }
                }
            }

            return weight;
        }

        public void RestControlValue(List<int> lstTexture)
        {
            // Drops the current maps from the list without destroying them and keeps at most
            // Max_TextureNum IDs; CheckAndAddControlMap then creates fresh all-zero maps for those
            // IDs and, when any map is created, refreshes materials and chunks.
            m_lstSumFactor.Clear();
            m_contorlMapArray.Clear();

            m_textureList.Clear();

            for (int i = 0; i < lstTexture.Count; i++)
            {
                if (i >= Max_TextureNum)
                {
                    break;
                }

                int textureId = lstTexture[i];
                m_textureList.Add(textureId);
            }

            CheckAndAddControlMap();
        }

        public bool SetControlValue(int x, int z, List<int> lstTextureIndex, List<byte> lstBlendFactor)
        {
            // Each index of lstBlendFactor is taken as a texture ID, and only IDs present in
            // m_textureList count. Their factors are scaled to sum to 1: with slots [0, 2] and
            // factors [100, 50, 50], ID 1 is ignored, the sum is 150, and IDs 0 and 2 get 0.667
            // and 0.333.
            float sumFactor = 0.0f;

            for (int i = 0; i < lstBlendFactor.Count; i++)
            {
                int textureId = i;
                if (m_textureList.Contains(textureId) == true)
                {
                    sumFactor += lstBlendFactor[textureId];
                }
            }

            // Slots whose IDs lie past the end of lstBlendFactor keep their old weights. Pixels go
            // to the CPU copy only; RefreshControlMap must follow to upload them.
            for (int i = 0; i < lstBlendFactor.Count; i++)
            {
                int textureId = i;

                if (m_textureList.Contains(textureId) == false)
                {
                    continue;
                }

                //需要混合的部分总和为百分百 根据窗体输入的数值按一定比例计算影响值
                float mValue = sumFactor == 0 ? 0 : lstBlendFactor[textureId] / sumFactor;

                int index = m_textureList.IndexOf(textureId);
                int j = index % 4;
                int i1 = index / 4;

                Color color = m_contorlMapArray[i1].GetPixel(x, z);
                if (j == 0)
                {
                    color.r = mValue;
                    CaculateAllTexFactorCount(i1, 0, mValue);
                }
                else if (j == 1)
                {
                    color.g = mValue;
                    CaculateAllTexFactorCount(i1, 1, mValue);
                }
                else if (j == 2)
                {
                    color.b = mValue;
                    CaculateAllTexFactorCount(i1, 2, mValue);
                }
                else if (j == 3)
                {
                    color.a = mValue;
                    CaculateAllTexFactorCount(i1, 3, mValue);
                }
                m_contorlMapArray[i1].SetPixel(x, z, color);
            }

            return true;
        }

        /// <summary>
        /// 通那个指定某一个控制图值 和效果值 其他的会按当前比例自动计算
        /// </summary>

        public bool SetControlValue(int x, int z, int textureId, float value)
        {
            // value is the target weight in 0..1; every other slot at this vertex is rescaled so
            // that all channels of all maps still sum to 1.
            if (value < 0 || value > 1)
            {
                Debug.Log("value is rang in 0 - 1");
                return false;
            }

            BlendTextureData data = new BlendTextureData();

            // For a texture with blend data, the ID actually painted is chosen from the current
            // vertex normal, and that chosen ID is recorded per vertex so SetHeightMapValue can
            // repaint it after later height edits.
            if (MaterialMgr.Instance.GetBlendDataByTextureID(textureId, ref data) == true)
            {
                Vector3 normal = GetCurrentNormal(x, z);
                textureId = MaterialMgr.Instance.ComputeBlendTexureId(normal, data);
                Vector2i indexPoint = new Vector2i(x, z);

                if(dicBlendTexture.ContainsKey(indexPoint))
                {
                    dicBlendTexture[indexPoint] = textureId;
                }
                else
                {
                    dicBlendTexture.Add(indexPoint, textureId);
                }
                
            }


            // An unknown ID takes a new slot, or the least-used slot when the list is full; that
            // slot's existing weights then count for the new texture.
            if (m_textureList.Contains(textureId) == false)
            {
                if (m_textureList.Count >= Max_TextureNum)
                {
                    int index = GetMinFactorIndex();
                    m_textureList[index] = textureId;
                }
                else
                {
                    m_textureList.Add(textureId);
                }
            }

            // Adds a blank control map if the new slot needs one, before the map and channel
            // indices below are used.
            CheckAndAddControlMap();

            //获取纹理的索引值
            int pos = m_textureList.IndexOf(textureId);
            // Slot position to map and channel; slot 5 is the g channel of map 1.
            int j = pos % 4;
            int i = pos / 4;

            float mValue = 1.0f - value;
            float sum = 0.0f;

            //获取非目标纹理值的总和
            for (int p = 0; p < m_contorlMapArray.Count; p++)
            {
                // Sums every channel at this vertex and then removes the target's own channel,
                // leaving the combined weight of all other slots.
                Color colorT = m_contorlMapArray[p].GetPixel(x, z);
                sum = sum + colorT.r + colorT.g + colorT.b + colorT.a;

                if (i == p && j == 0)
                {
                    sum = sum - colorT.r;
                }
                else if (i == p && j == 1)
                {
                    sum = sum - colorT.g;
                }
                else if (i == p && j == 2)
                {
                    sum = sum - colorT.b;
                }
                else if (i == p && j == 3)
                {
                    sum = sum - colorT.a;
                }
            }

            //需要混合的部分总和为百分百 根据窗体输入的数值按一定比例计算影响值
            float modefy = 0.0f;

            // Scale that makes the other slots fill 1 - value. For target r 0.2, others g 0.5 and
            // b 0.3, and value 0.6, the scale is 0.4 / 0.8 = 0.5, giving g 0.25 and b 0.15 for a
            // total of 1. With no other weight the scale is 0.
            if (sum == 0)
            {
                modefy = 0;
            }
            else
            {
                modefy = mValue / sum;
            }

            //设置控制图的值
            for (int p = 0; p < m_contorlMapArray.Count; p++)
            {
                Color color = m_contorlMapArray[p].GetPixel(x, z);
                float tryValue = 0.0f;
                float oldValue = 0.0f;

                oldValue = color.r;
                if (i == p && j == 0)
                {
                    // With nothing else to rescale, the target takes the full weight 1 whatever
                    // value was asked for, so the vertex never ends with a zero total.
                    if (sum == 0)
                    {
                        tryValue = 1.0f;
                    }
                    else
                    {
                        tryValue = value;
                    }
                }
                else
                {
                    tryValue = color.r * modefy;
                }

                color.r = tryValue;
                // Each channel's change is added to the slot's running sum, keeping least-used
                // selection current.
                CaculateAllTexFactorCount(p, 0, tryValue - oldValue);

                oldValue = color.g;
                if (i == p && j == 1)
                {
                    if (sum == 0)
                    {
                        tryValue = 1.0f;
                    }
                    else
                    {
                        tryValue = value;
                    }
                }
                else
                {
                    tryValue = color.g * modefy;
                }
                color.g = tryValue;
                CaculateAllTexFactorCount(p, 1, tryValue - oldValue);

                oldValue = color.b;
                if (i == p && j == 2)
                {
                    if (sum == 0)
                    {
                        tryValue = 1.0f;
                    }
                    else
                    {
                        tryValue = value;
                    }
                }
                else
                {
                    tryValue = color.b * modefy;
                }
                color.b = tryValue;
                CaculateAllTexFactorCount(p, 2, tryValue - oldValue);

                oldValue = color.a;
                if (i == p && j == 3)
                {
                    if (sum == 0)
                    {
                        tryValue = 1.0f;
                    }
                    else
                    {
                        tryValue = value;
                    }
                }
                else
                {
                    tryValue = color.a * modefy;
                }
                color.a = tryValue;
                CaculateAllTexFactorCount(p, 3, tryValue - oldValue);

                // Written to the CPU copy only; the upload happens in RefreshControlMap.
                m_contorlMapArray[p].SetPixel(x, z, color);
            }

            return true;
        }

        /// <summary>
        /// 计算所有纹理影响度总和
        /// </summary>
        /// <param name="controlMapId"></param>
        /// <param name="pass"></param>
        /// <param name="addFactor"></param>
        private void CaculateAllTexFactorCount(int controlMapId, int pass, float addFactor)
        {
            // Sums are stored flat, four per control map; an invalid map or channel index is
            // logged and ignored.
            if (controlMapId >= m_contorlMapArray.Count || pass < 0 || pass > 3)
            {
                Debug.LogError("非法参数");
                return;
            }
            m_lstSumFactor[controlMapId * 4 + pass] += addFactor;
        }

        public void RefreshControlMap()
        {
            //先将控制图刷到GPU中
            for (int i = 0; i < m_contorlMapArray.Count; i++)
            {
                // Apply without a mipmap rebuild uploads pixel edits made by the SetControlValue
                // methods.
                m_contorlMapArray[i].Apply(false);
            }

            // Materials are updated for the current slot list, then control map i is bound to
            // material i, so m_mats needs an entry for each map.
            MaterialMgr.Instance.UpdateHeightMapMeterial(m_textureList, ref m_mats);

            for (int i = 0; i < m_contorlMapArray.Count; ++i)
            {
                Texture2D controlmap = m_contorlMapArray[i];
                //纹理设置
                m_mats[i].SetTexture(CONTROLMAP_NAME, controlmap);
            }
        }

        /// <summary>
        /// 直接设置该控制图所属的纹理列表
        /// </summary>
        public void SetTextureIdList(List<int> lstTextureId)
        {
            // Replaces the slot list as given, with no cap and no new control maps; slots map to
            // channels by position.
            m_textureList.Clear();
            m_textureList.AddRange(lstTextureId);
        }

        /// <summary>
        /// 获取一个控制图的值
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public Color GetControlMapValue(int x, int z, int index)
        {
            if (index >= m_contorlMapArray.Count)
            {
                Debug.Log("参数错误");
            }
            // Reads the CPU copy of map index at vertex (x, z); its four channels are slots index
            // * 4 through index * 4 + 3.
            return m_contorlMapArray[index].GetPixel(x, z);
        }

        public void GetControlMapValue(int x, int z, ref List<Color> lstPixelColor)
        {
            // Clears the caller's list and adds one colour per control map in map order, matching
            // what SetControlMapValue expects.
            lstPixelColor.Clear();
            for (int i = 0; i < m_contorlMapArray.Count; i++)
            {
                lstPixelColor.Add(m_contorlMapArray[i].GetPixel(x, z));
            }
        }
        public void SetControlMapValue(int x, int z, List<Color> lstPixelColor)
        {
            // A longer list is rejected before anything is written; a shorter one is allowed, and
            // maps past its end are zeroed at this vertex.
            if (lstPixelColor.Count > m_contorlMapArray.Count)
            {
                Debug.LogError("设置控制图失败");
                return;
            }

            for (int i = 0; i < m_contorlMapArray.Count; i++)
            {
                Texture2D tex = m_contorlMapArray[i];
                if (i < lstPixelColor.Count)
                {
                    Color color = lstPixelColor[i];
                    tex.SetPixel(x, z, color);
                }
                else
                {
                    tex.SetPixel(x, z, new Color(0, 0, 0, 0));
                }
            }
        }

        /// <summary>
        /// 获取某个高度点的高度值
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public float GetHeightMapValue(int x, int z)
        {
            // Indices are clamped to the grid instead of failing; (-3, 300) on a 257-wide grid
            // reads (0, 256).
            x = x > 0 ? x : 0;
            x = x < m_heightMapLength - 1 ? x : m_heightMapLength - 1;
            z = z > 0 ? z : 0;
            z = z < m_heightMapLength - 1 ? z : m_heightMapLength - 1;

            return m_szHeightMap[x, z];
        }

        /// <summary>
        /// 重计算法线
        /// </summary>
        public void ReCalculateNormal()
        {
            // Recomputes normals only for vertices queued by SetHeightMapValue, with the same
            // six-triangle fan as InitHeightMapNormal, then empties the queue; until this runs,
            // m_szNormals stays behind for edited vertices.
            foreach (Vector2i needReCalNormalPoint in m_needReCalculateNormal)
            {
                int x = needReCalNormalPoint.x;
                // Vector2i.y holds the z index here.
                int z = needReCalNormalPoint.y;

                float xPos = x * m_terrainPrecision + m_minPos.x;
                float zPos = z * m_terrainPrecision + m_minPos.z;
                float height = m_szHeightMap[x, z];

                Vector3 currentPoint = new Vector3(xPos, height, zPos);

                Vector3 normalCube = new Vector3(0.0f, 0.0f, 0.0f);


                int newX = 0;
                int newY = 0;

                Vector3 point1;
                Vector3 point2;
                //1
                if (x - 1 >= 0 && z - 1 >= 0)
                {
                    newX = x - 1;
                    newY = z;
                    point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                    point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                    point1.y = m_szHeightMap[newX, newY];

                    newX = x - 1;
                    newY = z - 1;
                    point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                    point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                    point2.y = m_szHeightMap[newX, newY];

                    Vector3 line1 = (point1 - currentPoint);
                    Vector3 line2 = (point2 - currentPoint);

                    Vector3 normalSurface = Vector3.Cross(line2, line1);
                    normalCube += normalSurface;
                }
                //2
                if (x - 1 >= 0 && z - 1 >= 0)
                {
                    newX = x - 1;
                    newY = z - 1;
                    point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                    point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                    point1.y = m_szHeightMap[newX, newY];

                    newX = x;
                    newY = z - 1;
                    point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                    point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                    point2.y = m_szHeightMap[newX, newY];

                    Vector3 line1 = (point1 - currentPoint);
                    Vector3 line2 = (point2 - currentPoint);

                    Vector3 normalSurface = Vector3.Cross(line2, line1);
                    normalCube += normalSurface;
                }

                //3
                if (z - 1 >= 0 && x + 1 < m_heightMapLength)
                {
                    newX = x;
                    newY = z - 1;
                    point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                    point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                    point1.y = m_szHeightMap[newX, newY];

                    newX = x + 1;
                    newY = z;
                    point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                    point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                    point2.y = m_szHeightMap[newX, newY];

                    Vector3 line1 = (point1 - currentPoint);
                    Vector3 line2 = (point2 - currentPoint);

                    Vector3 normalSurface = Vector3.Cross(line2, line1);
                    normalCube += normalSurface;
                }
                //4
                if (z + 1 < m_heightMapLength && x + 1 < m_heightMapLength)
                {
                    newX = x + 1;
                    newY = z;
                    point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                    point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                    point1.y = m_szHeightMap[newX, newY];

                    newX = x + 1;
                    newY = z + 1;
                    point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                    point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                    point2.y = m_szHeightMap[newX, newY];

                    Vector3 line1 = (point1 - currentPoint);
                    Vector3 line2 = (point2 - currentPoint);

                    Vector3 normalSurface = Vector3.Cross(line2, line1);
                    normalCube += normalSurface;
                }
                //5
                if (z + 1 < m_heightMapLength && x + 1 < m_heightMapLength)
                {
                    newX = x + 1;
                    newY = z + 1;
                    point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                    point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                    point1.y = m_szHeightMap[newX, newY];

                    newX = x;
                    newY = z + 1;
                    point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                    point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                    point2.y = m_szHeightMap[newX, newY];

                    Vector3 line1 = (point1 - currentPoint);
                    Vector3 line2 = (point2 - currentPoint);

                    Vector3 normalSurface = Vector3.Cross(line2, line1);
                    normalCube += normalSurface;
                }
                //6
                if (z + 1 < m_heightMapLength && x - 1 >= 0)
                {
                    newX = x;
                    newY = z + 1;
                    point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                    point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                    point1.y = m_szHeightMap[newX, newY];

                    newX = x - 1;
                    newY = z;
                    point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                    point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                    point2.y = m_szHeightMap[newX, newY];

                    Vector3 line1 = (point1 - currentPoint);
                    Vector3 line2 = (point2 - currentPoint);

                    Vector3 normalSurface = Vector3.Cross(line2, line1);
                    normalCube += normalSurface;
                }

                // Same straight-up fallback as InitHeightMapNormal when no triangle exists.
                if (normalCube == Vector3.zero)
                {
                    normalCube = Vector3.up;
                }
                else
                {
                    normalCube.Normalize();
                }

                m_szNormals[x, z] = normalCube;
            }

            m_needReCalculateNormal.Clear();
        }

        /// <summary>
        /// 设置高度图数据顶点坐标的高度值
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <param name="value">所需要设置的高度值</param>
        /// <param name="isKeepTexture">是否由该函数保持该点的纹理使用数据的不被改变由调用者的到控制权</param>
        /// <returns></returns>
        public bool SetHeightMapValue(int x, int z, float value, bool isKeepTexture = false)
        {
            // Heights below the terrain floor are raised to m_minPos.y.
            if (value < m_minPos.y)
            {
                value = m_minPos.y;
            }
            Vector2i setPoint = new Vector2i(x, z);

            // A vertex painted with a blend texture is repainted at its current weight so the
            // slope-based choice is redone; weights of 0.1 or less are left alone. This repaint
            // sees the height before the write below.
            if (dicBlendTexture.ContainsKey(setPoint))
            {
                int blendTexId = dicBlendTexture[setPoint];
                float blendFactor = GetBlendFactorByTexId(x, z, blendTexId);
                if (blendFactor > 0.1f)
                {
                    SetControlValue(x, z, blendTexId, blendFactor);
                }
            }

            m_szHeightMap[x, z] = value;

            // A new maximum replaces the cached point at once; a write at the cached point that
            // does not exceed it may lower it, so the point is marked dirty and MaxHeightPoint
            // rescans lazily.
            if(_maxHeightPoint.y < value)
            {
                _maxHeightPoint = new Vector3(x, value, z);
            }
            else if (_maxHeightPoint.x == x && _maxHeightPoint.z == z)
            {
                _isMaxHeightPointDirty = true;
            }

            // Only this vertex is queued for ReCalculateNormal.
            if (m_needReCalculateNormal.Contains(setPoint) == false)
            {
                m_needReCalculateNormal.Add(setPoint);
            }

            // Unless the caller keeps the texturing, every lock range containing the new height
            // (min inclusive, max exclusive) paints its texture at full weight; with overlapping
            // ranges the last match ends up with weight 1.
            if (isKeepTexture == false)
            {
                for (int i = 0; i < m_lstTextureLockInfo.Count; i++)
                {
                    TextureLockInfo lockInfo = m_lstTextureLockInfo[i];

                    if (value >= lockInfo.minHeight && value < lockInfo.maxHeight)
                    {
                        SetControlValue(x, z, lockInfo.id, 1);
                    }
                }
            }

            // Flags this vertex's chunk and its eight neighbours as edited.
            RefreshEffectArea(x, z);

            return true;
        }

        /// <summary>
        /// 重新查找地表最高点
        /// </summary>
        private void FindMaxHeightPoint()
        {
            // Full scan of the grid; as with the incremental tracking, only heights above 0 can
            // become the maximum.
            _maxHeightPoint = Vector3.zero;
            for (int x = 0; x < m_heightMapLength; x++)
            {
                for (int z = 0; z < m_heightMapLength; z++)
                {
                    if (_maxHeightPoint.y < m_szHeightMap[x, z])
                    {
                        _maxHeightPoint = new Vector3(x, m_szHeightMap[x, z], z);
                    }
                }
            }
            _isMaxHeightPointDirty = false;
        }

        public bool CheckTexIdFactor(Vector3i heightMapPos, int texIndex, float lowerFactor)
        {
            // texIndex is a slot position, not a texture ID: slot 6 reads channel b of map 1.
            // Returns true when that weight is at least lowerFactor; negative slots give false.
            int textureId = texIndex;
            if (textureId >= 0)
            {
                float weight = 0f;

                int layerIndex = textureId / 4;
                int channel = textureId % 4;

                Color rvalue = m_contorlMapArray[layerIndex].GetPixel(heightMapPos.x, heightMapPos.z);
                if (channel == 0)
                {
                    weight = rvalue.r;
                }
                if (channel == 1)
                {
                    weight = rvalue.g;
                }
                if (channel == 2)
                {
                    weight = rvalue.b;
                }
                if (channel == 3)
                {
                    weight = rvalue.a;
                }

                if (weight >= lowerFactor)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        public bool GetMaxTextureIndexList(Vector3i heightMapPos, ref List<int> textureIdList, ref int textureId)
        {
            // Appends, without clearing, the ID of every slot with positive weight and sets
            // textureId to the heaviest slot's ID, earlier slots winning ties. If every weight is
            // 0, slot 0's ID is returned. Out-of-range positions return false and leave both
            // outputs untouched.
            if (CheckHeightMapInRange(heightMapPos.x, heightMapPos.z))
            {
                float max = 0f;
                int maxIndex = 0;
                for (int i = 0; i < m_contorlMapArray.Count; i++)
                {
                    Color color = m_contorlMapArray[i].GetPixel(heightMapPos.x, heightMapPos.z);
                    if (color.r > 0f)
                    {
                        textureIdList.Add(m_textureList[i * 4]);
                        if (color.r > max)
                        {
                            max = color.r;
                            maxIndex = i * 4;
                        }
                    }
                    if (color.g > 0f)
                    {
                        textureIdList.Add(m_textureList[i * 4 + 1]);
                        if (color.g > max)
                        {
                            max = color.g;
                            maxIndex = i * 4 + 1;
                        }
                    }
                    if (color.b > 0f)
                    {
                        textureIdList.Add(m_textureList[i * 4 + 2]);
                        if (color.b > max)
                        {
                            max = color.b;
                            maxIndex = i * 4 + 2;
                        }
                    }
                    if (color.a > 0f)
                    {
                        textureIdList.Add(m_textureList[i * 4 + 3]);
                        if (color.a > max)
                        {
                            max = color.a;
                            maxIndex = i * 4 + 3;
                        }
                    }
                }
                textureId = m_textureList[maxIndex];
                return true;
            }
            return false;
        }

        public bool GetMaxTextureIndex(Vector3i heightMapPos, ref int textureId)
        {
            if (CheckHeightMapInRange(heightMapPos.x, heightMapPos.z))
            {
                // Same choice as GetMaxTextureIndexList without collecting the list; all-zero
                // weights give slot 0's ID.
                float max = 0f;
                int maxIndex = 0;
                for (int i = 0; i < m_contorlMapArray.Count; i++)
                {
                    Color color = m_contorlMapArray[i].GetPixel(heightMapPos.x, heightMapPos.z);
                    if (color.r > max)
                    {
                        max = color.r;
                        maxIndex = i * 4;
                    }
                    if (color.g > max)
                    {
                        max = color.g;
                        maxIndex = i * 4 + 1;
                    }
                    if (color.b > max)
                    {
                        max = color.b;
                        maxIndex = i * 4 + 2;
                    }
                    if (color.a > max)
                    {
                        max = color.a;
                        maxIndex = i * 4 + 3;
                    }
                }
                textureId = m_textureList[maxIndex];
                return true;
            }
            return false;
        }

        public List<Vector3> GetNeighborPoint(int x, int z)
        {
            // Returns up to eight neighbours as grid indices in x and z with their height in y,
            // skipping the vertex itself and anything off the grid; a corner vertex yields 3.
            List<Vector3> lst = new List<Vector3>();
            for (int i = x - 1; i <= x + 1; i++)
            {
                for (int j = z - 1; j <= z + 1; j++)
                {
                    if ((i >= 0) && (j >= 0) && (i < m_heightMapLength) && (j < m_heightMapLength))
                    {
                        if (i == x && j == z)
                        {
                            continue;
                        }
                        Vector3 temp = new Vector3();
                        temp.x = i;
                        temp.z = j;
                        temp.y = m_szHeightMap[i, j];
                        lst.Add(temp);
                    }
                }
            }
            return lst;
        }

        /// <summary>
        /// 当前地形的所有有效顶点个数==高度图的所有顶点个数
        /// </summary>
        /// <returns></returns>
        public int GetAllVertices()
        {
            // Counts every element of the square array, i.e. vertices per side squared.
            return m_szHeightMap.Length;
        }

        /// <summary>
        /// 添加的高度区域信息
        /// </summary>
        /// <param name="lstTextureLockInfo"></param>
        public void AddTextureRange(List<TextureLockInfo> lstTextureLockInfo)
        {
            // Every lock range is stored even if its texture cannot fit. IDs are appended until
            // Max_TextureNum is reached, and the method returns at the first one that does not
            // fit. No control map is created here; CheckAndAddControlMap does that when
            // SetControlValue paints a slot.
            m_lstTextureLockInfo.AddRange(lstTextureLockInfo);

            for (int i = 0; i < lstTextureLockInfo.Count; i++)
            {
                TextureLockInfo texLockInfo = lstTextureLockInfo[i];

                if (m_textureList.Contains(texLockInfo.id) == false)
                {
                    if (m_textureList.Count >= Max_TextureNum)
                    {
                        return;
                    }
                    m_textureList.Add(texLockInfo.id);
                }
            }
        }

        /// <summary>
        /// 设置过的纹理信息
        /// </summary>
        public void SetBlendPoint(Dictionary<Vector2i, int> dicBlendTexture)
        {
            // Keeps the caller's dictionary itself, so later blend records written by
            // SetControlValue show up there, and ExportData hands the same instance back.
            this.dicBlendTexture = dicBlendTexture;
        }

        /// <summary>
        /// 获取高度图矩阵数据转换为x行优先的一维数组
        /// </summary>
        /// <returns></returns>
        public float[] GetHeightMapDataToLinearArray(bool isCheckLevel,float level)
        {
            // A missing or empty grid gives null.
            if (m_szHeightMap == null || m_szHeightMap.Length == 0)
            {
                return null;
            }

            int xLen = m_szHeightMap.GetLength(0);
            int yLen = m_szHeightMap.GetLength(1);

            float[] result = new float[xLen * yLen];

            // x varies fastest: element (i, j) goes to j * xLen + i, so (2, 1) on a 3-wide grid
            // lands at index 5.
            for (int j = 0; j < yLen; j++)
            {
                for (int i = 0; i < xLen; i++)
                {
                    float value = m_szHeightMap[i, j];
                    // With isCheckLevel set, heights under the terrain floor are written as level
                    // - 10.
                    if (isCheckLevel == true && value < m_minPos.y)
                    {
                        value = level - 10;
                    }
                    result[j * xLen + i] = value;
                
                }
            }
            return result;
        }

        /// <summary>
        /// 导出地图数据
        /// </summary>
        /// <returns></returns>
        internal void ExportData(ref HeightMapInfo info)
        {
            // Fills info with the live objects, not copies: the lists, dictionary and height array
            // are shared, and the control-map array is new but holds the same Texture2D instances.
            info.lstTextureId = m_textureList;

            info.minPos = m_minPos;
            info.maxPos = m_maxPos;
            info.precision = m_terrainPrecision;
            info.heightMap = m_szHeightMap;
            info.controlMapTextureCount = m_contorlMapArray.Count;
            info.lstControlMapTexture = m_contorlMapArray.ToArray();
            info.lstTextureLockInfo = m_lstTextureLockInfo;
            info.dicBlendTexture = dicBlendTexture;
        }

        public Vector3 GetCurrentNormal(int heightMapPosX, int heightMapPosZ)
        {
            // Builds the normal from current heights with the same six-triangle fan, ignoring the
            // cached m_szNormals, so it reflects edits not yet handled by ReCalculateNormal.
            // Out-of-range indices log an error and return the zero vector, unlike the straight-up
            // fallback.
            if (heightMapPosX < 0 || heightMapPosZ < 0 || heightMapPosX >= m_heightMapLength || heightMapPosZ >= m_heightMapLength)
            {
                Debug.LogError("错误:高度图索引越限");
                return Vector3.zero;
            }

            // Neighbour distance in vertices; 1 gives the same fan as InitHeightMapNormal.
            int newPointGap = 1;

            Vector3 normalCube = new Vector3(0.0f, 0.0f, 0.0f);

            int x = heightMapPosX;
            int y = heightMapPosZ;

            float xPos = x * m_terrainPrecision + m_minPos.x;
            float zPos = y * m_terrainPrecision + m_minPos.z;
            float height = m_szHeightMap[x, y];

            Vector3 currentPoint = new Vector3(xPos, height, zPos);


            int newX = 0;
            int newY = 0;

            Vector3 point1;
            Vector3 point2;
            //1
            if (x - newPointGap >= 0 && y - newPointGap >= 0)
            {
                newX = x - newPointGap;
                newY = y;
                point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                point1.y = m_szHeightMap[newX, newY];

                newX = x - newPointGap;
                newY = y - newPointGap;
                point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                point2.y = m_szHeightMap[newX, newY];

                Vector3 line1 = (point1 - currentPoint);
                Vector3 line2 = (point2 - currentPoint);

                Vector3 normalSurface = Vector3.Cross(line2, line1);
                normalCube += normalSurface;
            }
            //2
            if (x - newPointGap >= 0 && y - newPointGap >= 0)
            {
                newX = x - newPointGap;
                newY = y - newPointGap;
                point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                point1.y = m_szHeightMap[newX, newY];

                newX = x;
                newY = y - newPointGap;
                point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                point2.y = m_szHeightMap[newX, newY];

                Vector3 line1 = (point1 - currentPoint);
                Vector3 line2 = (point2 - currentPoint);

                Vector3 normalSurface = Vector3.Cross(line2, line1);
                normalCube += normalSurface;
            }

            //3
            if (y - newPointGap >= 0 && x + newPointGap < m_heightMapLength)
            {
                newX = x;
                newY = y - newPointGap;
                point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                point1.y = m_szHeightMap[newX, newY];

                newX = x + newPointGap;
                newY = y;
                point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                point2.y = m_szHeightMap[newX, newY];

                Vector3 line1 = (point1 - currentPoint);
                Vector3 line2 = (point2 - currentPoint);

                Vector3 normalSurface = Vector3.Cross(line2, line1);
                normalCube += normalSurface;
            }
            //4
            if (y + newPointGap < m_heightMapLength && x + newPointGap < m_heightMapLength)
            {
                newX = x + newPointGap;
                newY = y;
                point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                point1.y = m_szHeightMap[newX, newY];

                newX = x + newPointGap;
                newY = y + newPointGap;
                point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                point2.y = m_szHeightMap[newX, newY];

                Vector3 line1 = (point1 - currentPoint);
                Vector3 line2 = (point2 - currentPoint);

                Vector3 normalSurface = Vector3.Cross(line2, line1);
                normalCube += normalSurface;
            }
            //5
            if (y + newPointGap < m_heightMapLength && x + newPointGap < m_heightMapLength)
            {
                newX = x + newPointGap;
                newY = y + newPointGap;
                point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                point1.y = m_szHeightMap[newX, newY];

                newX = x;
                newY = y + newPointGap;
                point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                point2.y = m_szHeightMap[newX, newY];

                Vector3 line1 = (point1 - currentPoint);
                Vector3 line2 = (point2 - currentPoint);

                Vector3 normalSurface = Vector3.Cross(line2, line1);
                normalCube += normalSurface;
            }
            //6
            if (y + newPointGap < m_heightMapLength && x - newPointGap >= 0)
            {
                newX = x;
                newY = y + newPointGap;
                point1.x = (newX) * m_terrainPrecision + m_minPos.x;
                point1.z = (newY) * m_terrainPrecision + m_minPos.z;
                point1.y = m_szHeightMap[newX, newY];

                newX = x - newPointGap;
                newY = y;
                point2.x = (newX) * m_terrainPrecision + m_minPos.x;
                point2.z = (newY) * m_terrainPrecision + m_minPos.z;
                point2.y = m_szHeightMap[newX, newY];

                Vector3 line1 = (point1 - currentPoint);
                Vector3 line2 = (point2 - currentPoint);

                Vector3 normalSurface = Vector3.Cross(line2, line1);
                normalCube += normalSurface;
            }

            if (normalCube == Vector3.zero)
            {
                normalCube = Vector3.up;
            }
            else
            {
                normalCube.Normalize();
            }

            return normalCube;
        }

        /// <summary>
        /// 将顶点所在区块和他外围一圈区块标记为已编辑
        /// </summary>
        /// <param name="posX">被修改顶点的X坐标</param>
        /// <param name="posZ">被修改顶点的Z坐标</param>
        private void RefreshEffectArea(int posX, int posZ)
        {
            // A vertex at index 32 k lies on the shared border of chunks k - 1 and k, which is why
            // the whole 3 by 3 block of chunks is marked. The chunk index is clamped to the last
            // chunk, so vertex 64 on a 65-wide grid (2 chunks) maps to chunk 1.
            int meshVertexLengthForOneArea = OneAreaPointCount - 1;

            int areaPosX = Mathf.Min(posX / meshVertexLengthForOneArea, m_szHighMapArea.GetLength(0) - 1);
            int areaPosZ = Mathf.Min(posZ / meshVertexLengthForOneArea, m_szHighMapArea.GetLength(0) - 1);

            //当前块
            GetCreateArea(areaPosX, areaPosZ).m_isEdited = true;

            // Neighbours that do not exist yet are created by GetCreateArea, so marking can
            // allocate chunks.
            if (areaPosX - 1 >= 0 && areaPosZ - 1 >= 0)
            {
                GetCreateArea(areaPosX - 1, areaPosZ - 1).m_isEdited = true;
            }
            if (areaPosX - 1 >= 0)
            {
                GetCreateArea(areaPosX - 1, areaPosZ).m_isEdited = true;
            }
            if (areaPosZ - 1 >= 0)
            {
                GetCreateArea(areaPosX, areaPosZ - 1).m_isEdited = true;
            }
            if (areaPosX - 1 >= 0 && areaPosZ + 1 < m_szHighMapArea.GetLength(0))
            {
                GetCreateArea(areaPosX - 1, areaPosZ + 1).m_isEdited = true;
            }
            if (areaPosZ + 1 < m_szHighMapArea.GetLength(0))
            {
                GetCreateArea(areaPosX, areaPosZ + 1).m_isEdited = true;
            }
            if (areaPosX + 1 < m_szHighMapArea.GetLength(0) && areaPosZ + 1 < m_szHighMapArea.GetLength(0))
            {
                GetCreateArea(areaPosX + 1, areaPosZ + 1).m_isEdited = true;
            }
            if (areaPosX + 1 < m_szHighMapArea.GetLength(0))
            {
                GetCreateArea(areaPosX + 1, areaPosZ).m_isEdited = true;
            }
            if (areaPosX + 1 < m_szHighMapArea.GetLength(0) && areaPosZ - 1 >= 0)
            {
                GetCreateArea(areaPosX + 1, areaPosZ - 1).m_isEdited = true;
            }
        }

        public void CalculateVerticesAndNormalInHeightMap(Vector3 worldpos, ref Vector3 worldPosInTerrain, ref Vector3 normal)
        {
            // Clamps the position into the terrain and expresses it in fractional vertex
            // coordinates; p1 is the floor corner and p2 the ceiling corner, the two ends of the
            // cell's shared diagonal.
            worldPosInTerrain = TransViewPosInRange(worldpos);

            //目标点相对高度图角点的偏移量
            float factorX = (worldPosInTerrain.x - MinPos.x) / m_terrainPrecision;
            float factorZ = (worldPosInTerrain.z - MinPos.z) / m_terrainPrecision;

            int x1 = Mathf.FloorToInt(factorX);
            int y1 = Mathf.FloorToInt(factorZ);
            float height1 = GetHeightMapValue(x1, y1);
            Vector3 p1 = new Vector3(x1 * m_terrainPrecision + m_minPos.x, height1, y1 * m_terrainPrecision + m_minPos.z);

            int x2 = Mathf.CeilToInt(factorX);
            int y2 = Mathf.CeilToInt(factorZ);
            float height2 = GetHeightMapValue(x2, y2);
            Vector3 p2 = new Vector3(x2 * m_terrainPrecision + m_minPos.x, height2, y2 * m_terrainPrecision + m_minPos.z);

            int x3 = 0;
            int y3 = 0;
            float height3 = 0;

            Vector3 p3 = Vector3.zero;

            float diffX = factorX - x1;
            float diffY = factorZ - y1;
            float angle = 2;

            if (diffX != 0)
            {
                angle = diffY / diffX;
            }

            // Picks the cell triangle holding the point: when the z fraction exceeds the x
            // fraction the third corner is (floor x, ceil z), otherwise (ceil x, floor z).
            // Fractions (0.2, 0.7) give 3.5 and the first case; a zero x fraction keeps angle 2
            // and picks the first case too.
            if (angle > 1)
            {
                x3 = Mathf.FloorToInt(factorX);
                y3 = Mathf.CeilToInt(factorZ);
            }
            else
            {
                x3 = Mathf.CeilToInt(factorX);
                y3 = Mathf.FloorToInt(factorZ);
            }

            height3 = GetHeightMapValue(x3, y3);
            p3 = new Vector3(x3 * m_terrainPrecision + m_minPos.x, height3, y3 * m_terrainPrecision + m_minPos.z);

            // On a grid line, floor and ceil coincide and corners merge, so no plane exists. The
            // height is height1 when all three coincide, otherwise it is scaled by the point's
            // distance from a corner, and the normal comes from GetCurrentNormal at the floor
            // corner.
            if (p1 == p2 || p2 == p3 || p1 == p3)
            {
                if (p1 == p2 && p2 == p3 && p1 == p3)
                {
                    worldPosInTerrain.y = height1;
                }
                else if (p1 != p2)
                {
                    float swLenth = (float)Math.Sqrt(Math.Pow(p2.x - p1.x, 2) + Math.Pow(p2.z - p1.z, 2));
                    float swLenth2 = (float)Math.Sqrt(Math.Pow(worldPosInTerrain.x - p1.x, 2) + Math.Pow(worldPosInTerrain.z - p1.z, 2));

                    float heightDiff = p3.y - p1.y;
                    float acctualHeight = (swLenth2 * heightDiff) / swLenth;

                    worldPosInTerrain.y = p1.y + acctualHeight;

                }
                else if (p2 != p3)
                {
                    float swLenth = (float)Math.Sqrt(Math.Pow(p3.x - p2.x, 2) + Math.Pow(p3.z - p2.z, 2));
                    float swLenth2 = (float)Math.Sqrt(Math.Pow(worldPosInTerrain.x - p2.x, 2) + Math.Pow(worldPosInTerrain.z - p2.z, 2));

                    float heightDiff = p3.y - p1.y;
                    float acctualHeight = (swLenth2 * heightDiff) / swLenth;

                    worldPosInTerrain.y = p2.y + acctualHeight;
                }
                else if (p1 != p3)
                {
                    float swLenth = (float)Math.Sqrt(Math.Pow(p3.x - p1.x, 2) + Math.Pow(p3.z - p1.z, 2));
                    float swLenth2 = (float)Math.Sqrt(Math.Pow(worldPosInTerrain.x - p1.x, 2) + Math.Pow(worldPosInTerrain.z - p1.z, 2));

                    float heightDiff = p3.y - p1.y;
                    float acctualHeight = (swLenth2 * heightDiff) / swLenth;

                    worldPosInTerrain.y = p1.y + acctualHeight;

                }

                normal = GetCurrentNormal(x1, y1);
            }
            else
            {

                // Otherwise the height comes from a downward ray cast from y = 10000 onto the
                // plane through the three corners, and the normal is that plane's normal; if the
                // ray misses, y keeps the input height.
                float MaxHeight = 10000;
                Plane worldPlane = new Plane(p1, p2, p3);
                Vector3 point1 = new Vector3(worldPosInTerrain.x, MaxHeight, worldPosInTerrain.z);
                Ray ray1 = new Ray(point1, Vector3.down);

                float rayPointDistance1 = 0.0f;
                if (worldPlane.Raycast(ray1, out rayPointDistance1))
                {
                    worldPosInTerrain.y = MaxHeight - rayPointDistance1;
                }

                normal = worldPlane.normal;
            }
        }


        /// <summary>
        /// 检查是否需要添加新的纹理影响数据
        /// </summary>
        private void CheckAndAddControlMap()
        {
            // Adds all-zero control maps until there is one per four slots; growing from 8 to 9
            // IDs adds a third map. Map width is the vertex count per side, recomputed from the x
            // extent and precision.
            int maxLayerDepth = Mathf.CeilToInt(m_textureList.Count / 4f);
            int currentCount = m_contorlMapArray.Count;
            float widthLen = m_maxPos.x - m_minPos.x;
            float precision = m_terrainPrecision;
            int textureWidth = Mathf.CeilToInt(widthLen / precision) + 1;
            bool isAdd = false;



            for (int i = currentCount; i < maxLayerDepth; i++)
            {
                Texture2D tex = new Texture2D(textureWidth, textureWidth, TextureFormat.ARGB32, false, true);
                for (int x = 0; x < textureWidth; x++)
                {
                    for (int y = 0; y < textureWidth; y++)
                    {
                        tex.SetPixel(x, y, new Color(0, 0, 0, 0));
                    }
                }
                tex.Apply(false);
                
                m_contorlMapArray.Add(tex);
                // Four zero sums per new map keep m_lstSumFactor aligned with the slots.
                m_lstSumFactor.AddRange(new float[4] { 0, 0, 0, 0 });

                isAdd = true;
            }

            // Materials and built chunks are refreshed only when a map was added, so the new map
            // gets bound and chunks pick it up.
            if(isAdd == true)
            {
                RefreshControlMap();
                RefreshAllArea();
            }
        }

        /// <summary>
        /// 刷新已有顶点信息
        /// </summary>
        private void RefreshAllArea()
        {
            // Only chunks already created are refreshed; empty cells stay null.
            for (int i = 0; i < m_areaLength; i++)
            {
                for (int j = 0; j < m_areaLength; j++)
                {
                    HeightMapArea area = m_szHighMapArea[i, j];

                    if (area != null)
                    {
                        area.Refresh();
                    }

                }
            }
        }

        /// <summary>
        /// 面片相接处的修整操作
        /// </summary>
        private void NormalizeControlMap(List<Texture2D> lstControlMap)
        {
            // Rescales each vertex so that all channels of all maps sum to 1: r 0.5 and g 0.5 in
            // map 0 plus r 1 in map 1 become 0.25, 0.25 and 0.5. Width and height come from the
            // first map, so all maps are taken to be the same size.
            if (lstControlMap.Count == 0)
            {
                return;
            }

            Texture2D firstTex = lstControlMap[0];
            int iWidth = firstTex.width;
            int iHeight = firstTex.height;

            for (int i = 0; i < iWidth; ++i)
            {
                for (int j = 0; j < iHeight; ++j)
                {
                    float sum = 0;
                    for (int k = 0; k < lstControlMap.Count; k++)
                    {
                        Color preColor = lstControlMap[k].GetPixel(i, j);
                        sum += preColor.r + preColor.g + preColor.b + preColor.a;
                    }

                    for (int k = 0; k < lstControlMap.Count; k++)
                    {
                        Texture2D tex = lstControlMap[k];
                        Color width = tex.GetPixel(i, j);

                        // A vertex with almost no weight (total under 0.0001) gets full weight on
                        // slot 0 of map 0; channels in the other maps are left as they were.
                        if (sum < 0.0001f)
                        {
                            if (k == 0)
                            {
                                tex.SetPixel(i, j, new Color(1, 0, 0, 0));
                            }

                            continue;
                        }

                        width.r /= sum;
                        width.g /= sum;
                        width.b /= sum;
                        width.a /= sum;
                        tex.SetPixel(i, j, width);
                    }
                }
            }

            for (int i = 0; i < lstControlMap.Count; i++)
            {
                // Uploads with mipmaps updated and the CPU copy kept readable, since later edits
                // read pixels back with GetPixel.
                lstControlMap[i].Apply(true, false);
            }
        }

        /// <summary>
        /// 导出地形为非ecs地形
        /// </summary>
        /// <returns></returns>
        public GameObject ExportStaticTerrain(ref List<Mesh> lstMesh, ref List<Material> lstMaterial, ref Texture2D defaultNormal)
        {
            // Replaces whatever lists the caller passed in with new ones.
            lstMesh = new List<Mesh>();
            lstMaterial = new List<Material>();

            defaultNormal = MaterialMgr.Instance.defaultNormal;
            List<Material> lstResultMat = new List<Material>();


            //保持之前在ECS地形中的已经生成好的数据
            for (int i = 0; i < m_mats.Count; i++)
            {
                // Materials are cloned, so the exported terrain does not share them with the live
                // terrain.
                Material newMat = new Material(m_mats[i]);
                newMat.name = "heightMapTerrain_mainMat" + i;

                lstResultMat.Add(newMat);

            }

            lstMaterial.AddRange(lstResultMat);

            List<int> mixTexIdList = null;
            List<int> tempTexIdList = new List<int>();
            // The edge material is a copy of the base-layer material built for a list holding only
            // ID 0.
            tempTexIdList.Add(0);
            Material edgeMat = new Material(MaterialMgr.Instance.GetGroundBaseLayerMaterial(tempTexIdList, out mixTexIdList));
            edgeMat.name = "heightMapTerrain_edgeMat";

            lstMaterial.Add(edgeMat);

            // The mesh builder points at the cloned materials while the export chunks are built
            // and is pointed back at m_mats at the end.
            HeightMapMeshCreator.GetInstance().Init(m_szHeightMap, m_szNormals, lstResultMat, m_minPos.x, m_minPos.y, m_minPos.z, m_terrainPrecision);

            GameObject terrainRoot = new GameObject("HeightMapTerrain");

            // Export chunks are 245 vertices per side (244 cells), all at Lod0; the count per side
            // is ceil(vertices / 244), so 257 vertices give 2, four chunks in all.
            int lenVertex = 245;

            int newAreaSiz = Mathf.CeilToInt(m_heightMapLength / ((lenVertex - 1) * 1.0f));

            for (int i = 0; i < newAreaSiz; i++)
            {
                for (int j = 0; j < newAreaSiz; j++)
                {
                    // These chunks hang under the new root and are not stored in m_szHighMapArea.
                    HeightMapArea area = new HeightMapArea(this, terrainRoot.transform, i, j, lenVertex);

                    if (area != null)
                    {
                        area.SetPreLodType(HeightMapArea.AreaType.NearArea, LodType.Lod0, 0.0f);
                        area.SetBoundLodType(LodType.Lod0, LodType.Lod0, LodType.Lod0, LodType.Lod0);
                        area.ShowArea(true);

                        lstMesh.AddRange(area.Meshes);

                        area.SetEdgeTerrainMaterial(edgeMat);
                    }


                }
            }

            // Restores the builder to the live materials so later chunk creation uses them again.
            HeightMapMeshCreator.GetInstance().Init(m_szHeightMap, m_szNormals, m_mats, m_minPos.x, m_minPos.y, m_minPos.z, m_terrainPrecision);

            return terrainRoot;
        }

        /// <summary>
        /// 根据中心点和立方体的大小 获取立方体区域内所有有限顶点
        /// </summary>
        /// <param name="centerPos"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public List<Vector3> GetVerticesForCube(Vector3 centerPos, int size)
        {
            List<Vector3> allvertex = new List<Vector3>();

            // Collects the vertices of a square of grid steps, 2 * size - 1 vertices wide, around
            // the vertex under centerPos; size 2 gives up to 9. Each offset (x, z) is mirrored
            // into four quadrants, and the x == 0 and z == 0 skips stop vertices on the axes from
            // being added twice.
            Vector3i heightMapPos = TransWorldPosToHeightMapCoordinate(centerPos);
            for (int x = 0; x < size; x++)
            {
                for (int z = 0; z < size; z++)
                {

                    for (int i = 0; i < 4; i++)
                    {
                        int posX = 0;
                        int posZ = 0;

                        if (i == 0)
                        {
                            posX = heightMapPos.x - x;
                            posZ = heightMapPos.z - z;
                        }
                        else if (i == 1)
                        {
                            if (x == 0)
                            {
                                continue;
                            }

                            posX = heightMapPos.x + x;
                            posZ = heightMapPos.z - z;
                        }
                        else if (i == 2)
                        {
                            if (z == 0)
                            {
                                continue;
                            }

                            posX = heightMapPos.x - x;
                            posZ = heightMapPos.z + z;
                        }
                        else if (i == 3)
                        {
                            if (x == 0 || z == 0)
                            {
                                continue;
                            }

                            posX = heightMapPos.x + x;
                            posZ = heightMapPos.z + z;
                        }
                        else
                        {
                            Debug.LogError("参数错误");
                            break;
                        }

                        if (CheckHeightMapInRange(posX, posZ))
                        {
                            // Positions are centerPos plus offset times precision, so they keep
                            // centerPos's position within its step instead of snapping to the
                            // grid; heights come from the grid vertex, and points outside the
                            // terrain rectangle are dropped.
                            float areaPosX = (posX - heightMapPos.x) * m_terrainPrecision + centerPos.x;
                            float areaHeight = GetHeightMapValue(posX, posZ);
                            float areaPosZ = (posZ - heightMapPos.z) * m_terrainPrecision + centerPos.z;

                            Vector3 ajustVertex = new Vector3(areaPosX, areaHeight, areaPosZ);

                            if ((ajustVertex.x < MinPos.x) || (ajustVertex.x > MaxPos.x)
                            || (ajustVertex.z < MinPos.z) || (ajustVertex.z > MaxPos.z))
                            {
                                continue;
                            }

                            allvertex.Add(ajustVertex);
                        }
                    }
                }
            }

            return allvertex;
        }

        /// <summary>
        /// 根据中心点和球面的半径  获取球体的所有有限顶点
        /// </summary>
        /// <param name="centerPos"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public List<Vector3> GetVerticesForSphere(Vector3 centerPos, int size)
        {
            List<Vector3> allvertex = new List<Vector3>();

            Vector3i heightMapPos = TransWorldPosToHeightMapCoordinate(centerPos);
            for (int x = 0; x < size; x++)
            {
                for (int z = 0; z < size; z++)
                {
                    // Same quadrant walk as GetVerticesForCube, minus offsets whose grid distance
                    // exceeds size; only x and z are tested, so the region is a disc on the grid.
                    // Since offsets stay below size, only corners drop out, e.g. size 4 drops (3,
                    // 3) at distance 4.24.
                    if (Mathf.Sqrt(x * x + z * z) > size)
                    {
                        continue;
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        int posX = 0;
                        int posZ = 0;

                        if (i == 0)
                        {
                            posX = heightMapPos.x - x;
                            posZ = heightMapPos.z - z;
                        }
                        else if (i == 1)
                        {
                            if (x == 0)
                            {
                                continue;
                            }

                            posX = heightMapPos.x + x;
                            posZ = heightMapPos.z - z;
                        }
                        else if (i == 2)
                        {
                            if (z == 0)
                            {
                                continue;
                            }

                            posX = heightMapPos.x - x;
                            posZ = heightMapPos.z + z;
                        }
                        else if (i == 3)
                        {
                            if (x == 0 || z == 0)
                            {
                                continue;
                            }

                            posX = heightMapPos.x + x;
                            posZ = heightMapPos.z + z;
                        }
                        else
                        {
                            Debug.LogError("参数错误");
                            break;
                        }

                        if (CheckHeightMapInRange(posX, posZ))
                        {
                            // Same positioning and terrain-rectangle filter as the cube variant.
                            float areaPosX = (posX - heightMapPos.x) * m_terrainPrecision + centerPos.x;
                            float areaHeight = GetHeightMapValue(posX, posZ);
                            float areaPosZ = (posZ - heightMapPos.z) * m_terrainPrecision + centerPos.z;

                            Vector3 ajustVertex = new Vector3(areaPosX, areaHeight, areaPosZ);

                            if ((ajustVertex.x < MinPos.x) || (ajustVertex.x > MaxPos.x)
                            || (ajustVertex.z < MinPos.z) || (ajustVertex.z > MaxPos.z))
                            {
                                continue;
                            }

                            allvertex.Add(ajustVertex);
                        }
                    }
                }
            }
            return allvertex;
        }
    }
}
