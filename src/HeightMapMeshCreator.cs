/*
 * Builds Unity terrain chunks from one shared height map. Each Create call takes a square window
 * of the map and samples it into a mesh. The inner grid uses the chunk's own sampling step. Each
 * of the four border strips is stitched to the sampling step of the neighbouring chunk on that
 * side. The result is attached to a new GameObject, and chunks that touch the outer edge of the
 * map also get a vertical skirt mesh that hangs below the lowest block height. The single instance
 * keeps the map, normals, materials and offsets set by Init, so Init has to run before Create. The
 * vertex, normal, triangle and UV lists are reused between calls and emptied at the end of each
 * Create.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;


namespace VoxelTerrainCore
{
    /// <summary>
    /// All per-chunk values (start, clamped size, height range) live in fields that each Create
    /// overwrites, so chunks are built one after another on this instance.
    /// </summary>
    public class HeightMapMeshCreator
    {
        /// <summary>
        /// Names the side of the chunk a border strip is built on. XMin and XMax are the columns at
        /// the smallest and largest X of the chunk; ZMin and ZMax are the rows at the smallest and
        /// largest Z.
        /// </summary>
        public enum EM_TransitionPos
        {
            eTP_None, eTP_XMin, eTP_XMax, eTP_ZMin, eTP_ZMax
        }
        private static HeightMapMeshCreator m_Instance = null;
        /// <summary>
        /// Heights indexed [x, z]. The value becomes the vertex Y directly, with no scaling or
        /// offset.
        /// </summary>
        private float[,] m_szHeightMap;
        /// <summary>
        /// World distance between neighbouring height samples; it multiplies the grid index in both
        /// X and Z.
        /// </summary>
        private int m_precision = 1;
        /// <summary>
        /// Precomputed normals indexed like the height map. They are copied into the main mesh
        /// instead of being recalculated.
        /// </summary>
        private Vector3[,] m_szNormals;

        /// <summary>
        /// First map column and row of the chunk currently being built, set at the start of Create.
        /// </summary>
        private int m_nStartX = 0;
        private int m_nStartZ = 0;
        /// <summary>
        /// Number of map samples the current chunk covers along X and Z after clamping to the map
        /// end.
        /// </summary>
        private int m_nRealSizeX;
        private int m_nRealSizeZ;
        /// <summary>
        /// World offsets added to the scaled grid positions in X and Z. The Y offset only serves as
        /// the base of the skirt mesh.
        /// </summary>
        private float m_minXByBlock = 0;
        private float m_minYByBlock = 0;
        private float m_minZByBlock = 0;

        /// <summary>
        /// Taken from the first dimension only, yet used as the bound for both X and Z, so the
        /// height map and normals are expected to be square.
        /// </summary>
        private int m_nHeightMapLength = 0;
        /// <summary>
        /// Working buffers for the main mesh, reused across Create calls. Triangle entries are
        /// indices into m_lstVertices, and normals and UVs stay parallel to it.
        /// </summary>
        private List<Vector3> m_lstVertices = new List<Vector3>();
        private List<int> m_lstTriangles = new List<int>();
        private List<Vector3> m_lstNormals = new List<Vector3>();
        private List<Vector2> m_lstUV = new List<Vector2>();
        /// <summary>
        /// Materials for the main mesh renderer only; the skirt takes its material from
        /// MaterialMgr.
        /// </summary>
        private List<Material> m_mats = null;

        /// <summary>
        /// Running height range of the sampled vertices of the current chunk. Create resets it to
        /// these start values, and it produces complexValue.
        /// </summary>
        private float m_minHeightValue = 1000f;
        private float m_maxHeightValue = -1000f;

        /// <summary>
        /// Private, so instances come only from GetInstance.
        /// </summary>
        private HeightMapMeshCreator() { }
        /// <summary>
        /// Creates the instance on the first call and returns the same one on every later call.
        /// </summary>
        public static HeightMapMeshCreator GetInstance()
        {
            if (m_Instance == null)
            {
                m_Instance = new HeightMapMeshCreator();
            }
            return m_Instance;
        }

        /// <summary>
        /// Stores the references and settings that every later Create call reads. Arrays and the
        /// list are reference types and are kept as references, so later changes the caller makes
        /// to them show up in meshes built afterwards.
        /// </summary>
        public void Init(float[,] tHeightMap, Vector3[,] normals, List<Material> mats, float minXByBlcok, float minYByBlock, float minZByBlock, int precision)
        {
            m_szHeightMap = tHeightMap;
            m_nHeightMapLength = m_szHeightMap.GetLength(0);
            m_szNormals = normals;
            m_minXByBlock = minXByBlcok;
            m_minYByBlock = minYByBlock;
            m_minZByBlock = minZByBlock;
            m_precision = precision;
            m_mats = mats;
        }
        /// <summary>
        /// Empties the working buffers so one chunk's data does not carry into the next; List.Clear
        /// keeps the allocated capacity.
        /// </summary>
        private void ClearCache()
        {
            m_lstVertices.Clear();
            m_lstTriangles.Clear();
            m_lstNormals.Clear();
            m_lstUV.Clear();
        }

        /// <summary>
        /// 获取LodType对应抽样率
        /// </summary>
        /// <param name="lodType"></param>
        /// <returns></returns>
        private int GetSamplingByLodType(LodType lodType)
        {
            // The sampling step is the enum's numeric value. It is used as a divisor when counting
            // samples, so every LodType passed in needs a value of at least 1.
            return (int)lodType;
        }

        /// <summary>
        /// 通过传入的参数信息创建出一个高度图的mesh和Mateiral信息
        /// </summary>
        /// <param name="nStartX"></param>
        /// <param name="nStartZ"></param>
        /// <param name="nSideSize"></param>
        /// <param name="curLodType"></param>
        /// <param name="upLodType"></param>
        /// <param name="downLodType"></param>
        /// <param name="leftLodType"></param>
        /// <param name="rightLodType"></param>
        /// <param name="lstMesh"></param>
        /// <param name="complexValue"></param>

        public GameObject Create(int nStartX, int nStartZ, int nSideSize, bool isNeedCollider, LodType curLodType, ref List<Mesh> lstMesh, ref float complexValue, LodType upLodType, LodType downLodType, LodType leftLodType, LodType rightLodType)
        {
            // The caller's list is emptied, then receives the main mesh and, if one was built, the
            // skirt mesh, in that order.
            lstMesh.Clear();

            // The range is reset before any vertex is sampled, because CalculateVertexAndNormals
            // only ever widens it.
            m_minHeightValue = 1000f;
            m_maxHeightValue = -1000f;
            m_nStartX = nStartX;
            m_nStartZ = nStartZ;

            #region 获取对应抽样间隔
            // The current step drives the inner grid and the skirt. Each neighbour's step decides
            // how the matching border strip is subdivided.
            int curSampling = GetSamplingByLodType(curLodType);
            int upSampling = GetSamplingByLodType(upLodType);
            int downSampling = GetSamplingByLodType(downLodType);
            int leftSampling = GetSamplingByLodType(leftLodType);
            int rightSampling = GetSamplingByLodType(rightLodType);
            #endregion

            // Clamps the chunk to the map end. With map length 65, start 56 and side 16, 56 + 16
            // is not below 65, so the real size is 65 - 56 = 9. A chunk that fits keeps the full
            // side size.
            m_nRealSizeX = m_nStartX + nSideSize < m_nHeightMapLength ? nSideSize : (m_nHeightMapLength - m_nStartX);
            m_nRealSizeZ = m_nStartZ + nSideSize < m_nHeightMapLength ? nSideSize : (m_nHeightMapLength - m_nStartZ);
            // A start exactly at the map end gives size zero, and no object is created.
            if (m_nRealSizeX == 0 || m_nRealSizeZ == 0)
            {
                return null;
            }

            // The object name carries the chunk start so chunks can be told apart in the
            // hierarchy.
            GameObject oHeightMapTerrain = new GameObject("HeightMapTerrain : " + nStartX + "," + nStartZ);
            //Create Mesh
            Mesh mesh = CalculateAndCreateMesh(curSampling, upSampling, downSampling, leftSampling, rightSampling);
            //Create Mesh Show Obj
            CreateMeshShowObj(oHeightMapTerrain.transform, m_mats, mesh, isNeedCollider);
            lstMesh.Add(mesh);

            // Only chunks touching the map border get a skirt. For the others CreateEdgeMesh
            // returns null and nothing more is added.
            Mesh edgeMesh = CreateEdgeMesh(curSampling);
            // The skirt object is built and reported only when the mesh has vertices and at least
            // one whole triangle.
            if((edgeMesh != null) && edgeMesh.vertices.Length != 0 && edgeMesh.triangles.Length  >= 3)
            {
                CreateEdgeShowObj(oHeightMapTerrain.transform, edgeMesh, isNeedCollider);
                lstMesh.Add(edgeMesh);
            }
            

            // Height spread of the sampled vertices; for example, min 2.0 and max 7.5 give 5.5.
            // Skirt vertices are not counted. If no vertex was sampled, the start values remain
            // and the result is -1000 - 1000 = -2000.
            complexValue = m_maxHeightValue - m_minHeightValue;
            // SetVertices and the related Mesh calls have already copied the buffer contents into
            // the mesh, so clearing the buffers here leaves the returned mesh intact.
            ClearCache();
            return oHeightMapTerrain;
        }
        /// <summary>
        /// 通过当前lod类型 获取比curLodType低精度的lodType类型。
        /// </summary>
        /// <param name="curLodType"></param>
        /// <returns></returns>
        public static LodType GetLowerLodType(LodType curLodType){
            // Steps Lod0 to Lod1, Lod1 to Lod2, Lod2 to Lod3 and Lod3 to Lod4. Lod4 and any other
            // value map to Lod4, so repeated calls stop there.
            LodType lowerLodType = curLodType;
            switch (curLodType)
            {
                case LodType.Lod0:
                    lowerLodType = LodType.Lod1;
                    break;
                case LodType.Lod1:
                    lowerLodType = LodType.Lod2;
                    break;
                case LodType.Lod2:
                    lowerLodType = LodType.Lod3;
                    break;
                case LodType.Lod3:
                    lowerLodType = LodType.Lod4;
                    break;
                default:
                    lowerLodType = LodType.Lod4;
                    break;
            }
            return lowerLodType;
        }

        /// <summary>
        /// 通过当前lod类型 获取比curLodType高精度的lodType类型。
        /// </summary>
        /// <param name="curLodType"></param>
        /// <returns></returns>
        public static LodType GetUpperLodType(LodType curLodType)
        {
            // Mirror of GetLowerLodType: Lod4 to Lod3 and so on down to Lod1 to Lod0. Lod0 and any
            // other value map to Lod0, so repeated calls stop there.
            LodType upperLodType = curLodType;
            switch (curLodType)
            {
                case LodType.Lod4:
                    upperLodType = LodType.Lod3;
                    break;
                case LodType.Lod3:
                    upperLodType = LodType.Lod2;
                    break;
                case LodType.Lod2:
                    upperLodType = LodType.Lod1;
                    break;
                case LodType.Lod1:
                    upperLodType = LodType.Lod0;
                    break;
                default:
                    upperLodType = LodType.Lod0;
                    break;
            }
            return upperLodType;
        }
        /// <summary>
        /// 真正进行表面创建和显示的地方
        /// </summary>
        /// <param name="mesh"></param>
        private void CreateMeshShowObj(Transform transParent, List<Material> mats, Mesh mesh, bool isNeedCollider)
        {
            // SetParent with false keeps the child's default local transform. The vertex
            // positions, which already include the world offsets, are therefore placed relative to
            // the chunk object.
            GameObject oMeshShowObj = new GameObject("MeshShowObj");
            oMeshShowObj.transform.SetParent( transParent,false);
            // Same layer as the skirt and collider objects, so all parts of a chunk share one
            // layer.
            oMeshShowObj.layer = LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_Map);
            MeshFilter filter = oMeshShowObj.AddComponent<MeshFilter>();
            MeshRenderer meshRender = oMeshShowObj.AddComponent<MeshRenderer>();
            // sharedMesh assigns the mesh without instancing it, so this renderer shows the same
            // Mesh object the caller receives through lstMesh.
            filter.sharedMesh = mesh;                    
            // Submesh 0, the only one the main mesh has, is drawn with the first material of the
            // array.
            meshRender.sharedMaterials = mats.ToArray();


            // Shadow receiving and casting follow the global material info. The skirt, by
            // contrast, always casts shadows.
            meshRender.receiveShadows = MaterialMgr.Instance.GetMatInfo().recieveShadow;
            meshRender.shadowCastingMode = MaterialMgr.Instance.GetMatInfo().castShadow ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;

            if (isNeedCollider)
            {
                MeshCollider meshCollider = oMeshShowObj.AddComponent<MeshCollider>();
            }
        }
        /// <summary>
        /// Builds a child on the terrain layer that carries only a collider using the given mesh,
        /// with no renderer.
        /// </summary>
        private GameObject CreateColliderObj(Transform transParent, Mesh mesh)
        {
            GameObject Obj = new GameObject("ColliderObj");
            Obj.transform.SetParent(transParent, false);
            Obj.layer = LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_Map);
            MeshCollider meshCollider = Obj.AddComponent<MeshCollider>();
            meshCollider.sharedMesh = mesh;
            return Obj;
        }
        private GameObject CreateEdgeObj(Transform transParent, Mesh mesh)
        {
            GameObject Obj = new GameObject("EdgeObj");
            return Obj;
        }
        /// <summary>
        /// 创建地形 高度图的CenterMesh 事实上包括BoundMesh和EdgeMesh
        /// 通过抽样创建 大幅简化mesh信息
        /// </summary>
        /// <param name="curSampling"></param>
        /// <param name="upSampling"></param>
        /// <param name="downSampling"></param>
        /// <param name="leftSampling"></param>
        /// <param name="rightSampling"></param>
        /// <returns></returns>
        private Mesh CalculateAndCreateMesh(int curSampling, int upSampling, int downSampling, int leftSampling, int rightSampling)
        {
            //缓存池一直进行复用 不用每次都Clear掉重新申请脏区了
            m_lstVertices.Clear();
            // The center grid has to be appended first. The border strips address center vertices
            // starting at index 0, and each strip records the vertex count before adding its own
            // vertices. The four strips can therefore follow in any order, but only after the
            // center grid.
            m_lstNormals.Clear();
            m_lstTriangles.Clear();
            m_lstUV.Clear();

            //创建地形 按curLod进行对centerMesh抽样
            CalculateCenterMesh(curSampling, ref m_lstVertices,ref m_lstNormals , ref m_lstTriangles, ref m_lstUV);
            //eTP_ZMax代表上边界处的顶点创建
            CalculateBoundleMesh(EM_TransitionPos.eTP_ZMax, curSampling, upSampling,  ref m_lstVertices,ref m_lstNormals , ref m_lstTriangles, ref m_lstUV);
            //eTP_ZMin代表下边界处的顶点创建
            CalculateBoundleMesh(EM_TransitionPos.eTP_ZMin, curSampling, downSampling, ref m_lstVertices, ref m_lstNormals, ref m_lstTriangles, ref m_lstUV);
            //eTP_XMin代表左边界处的顶点创建
            CalculateBoundleMesh(EM_TransitionPos.eTP_XMin, curSampling, leftSampling,   ref m_lstVertices, ref m_lstNormals, ref m_lstTriangles, ref m_lstUV);
            //eTP_XMax代表右边界处的顶点创建
            CalculateBoundleMesh(EM_TransitionPos.eTP_XMax, curSampling, rightSampling, ref m_lstVertices, ref m_lstNormals, ref m_lstTriangles, ref m_lstUV);
            // All triangles go into submesh 0. A new Mesh uses 16-bit indices by default, which
            // caps a chunk at 65535 vertices.
            Mesh oMesh = new Mesh();
            oMesh.name = "mesh_" + m_nStartX + "_" + m_nStartZ;
            oMesh.SetVertices(m_lstVertices);
            // Normals come from the precomputed array, so RecalculateNormals is not called here;
            // only the bounds are rebuilt below.
            oMesh.SetNormals(m_lstNormals);
            oMesh.SetTriangles(m_lstTriangles, 0);
            oMesh.SetUVs(0, m_lstUV);
            oMesh.RecalculateBounds();
            return oMesh;
        }
        /// <summary>
        /// 创建测试用的centerterrain 测试地形是完整的 修改合并算法，创建抽象的
        /// </summary>
        /// <param name="nSampling"></param>
        /// <param name="lstVertices"></param>
        /// <param name="lstNormals"></param>
        /// <param name="lstTriangles"></param>
        /// <param name="lstUV"></param>
        private void CalculateCenterMesh(int nSampling, ref List<Vector3> lstVertices, ref List<Vector3> lstNormals, ref List<int> lstTriangles, ref List<Vector2> lstUV)
        {
            // Samples per axis, counting both chunk borders. With real size 9 and step 2, ceil(8 /
            // 2) + 1 = 5 samples at offsets 0, 2, 4, 6 and 8. With step 3, ceil(8 / 3) + 1 = 4
            // samples.
            int nCount = Mathf.CeilToInt((m_nRealSizeX - 1) / (float)nSampling) + 1;
            int nCount_Z = Mathf.CeilToInt((m_nRealSizeZ - 1) / (float)nSampling) + 1;
            int nIndexX;
            int nIndexZ;
            // Only the inner samples 1 to count - 2 are taken here; CalculateBoundleMesh supplies
            // the outermost ring. With 5 samples per axis this gives offsets 2, 4 and 6 on each
            // axis: a 3 by 3 grid stored row by row along X, with nCount - 2 vertices per row.
            for (int index_Z = 1; index_Z < nCount_Z - 1; index_Z++)
            {
                nIndexZ = m_nStartZ + nSampling * index_Z;
                if (index_Z == (nCount_Z - 1))
                {
                    nIndexZ = m_nStartZ + m_nRealSizeZ; ;
                }
                for (int index = 1; index < nCount - 1; index++)
                {
                    nIndexX = m_nStartX + nSampling * index;
                    if (index == nCount - 1)
                    {
                        nIndexX = m_nStartX + m_nRealSizeX;
                    }
                    // Each inner sample appends one vertex, normal and UV, so a vertex's index is
                    // row * (nCount - 2) + column.
                    CalculateVertexAndNormals(nIndexX, nIndexZ , ref lstVertices, ref lstNormals, ref lstUV, nSampling);
                }
            }
            // Fewer than 4 inner vertices cannot form a quad, so no triangles are added in that
            // case.
            if (lstVertices.Count >= 4)
            {
                int m; int n; int p = 0;
                // m walks the rows and p the columns of the inner grid. The condition below skips
                // the last row and column, so each remaining (m, p) is the lower-left corner of
                // one quad.
                for (m = 0, n = nCount_Z - 2; m < n; m++)
                {
                    for (p = 0; p < nCount - 2; p++)
                    {
                        if (m != (n - 1) && p != nCount - 3)  
                        {
                            // For the 3 by 3 grid, (m, p) = (0, 0) gives displament 0 and the
                            // triangles (0, 4, 1) and (0, 3, 4). Each is clockwise when seen from
                            // above, which Unity treats as the front face, so the surface faces
                            // up.
                            int displament = m * (nCount - 2) + p;   
                            lstTriangles.Add(displament);
                            lstTriangles.Add(displament + nCount - 1);
                            lstTriangles.Add(displament + 1);
                            lstTriangles.Add(displament);
                            lstTriangles.Add(displament + nCount - 2);
                            lstTriangles.Add(displament + nCount - 1);
                        }
                    }
                }
            }         
        }

        /// <summary>
        /// 计算边界mesh信息 方便ValueTerrain进行边界处理
        /// </summary>
        /// <param name="transitionPos"></param>
        /// <param name="nSampling"></param>
        /// <param name="boundSampling"></param>
        /// <param name="lstVertices"></param>
        /// <param name="lstNormals"></param>
        /// <param name="lstTriangles"></param>
        /// <param name="lstUV"></param>
        private void CalculateBoundleMesh(EM_TransitionPos transitionPos, int nSampling, int boundSampling,
                                                        ref List<Vector3> lstVertices, ref List<Vector3> lstNormals, ref List<int> lstTriangles, ref List<Vector2> lstUV)
        {

            // Sample counts along each axis, once for this chunk's step and once for the
            // neighbour's step, computed as in CalculateCenterMesh.
            int nCount_X = Mathf.CeilToInt((float)(m_nRealSizeX - 1) / (float)nSampling) + 1;
            int nCount_Z = Mathf.CeilToInt((float)(m_nRealSizeZ - 1) / (float)nSampling) + 1;
            int nCount_X_Boundary = Mathf.CeilToInt((m_nRealSizeX - 1) / (float)boundSampling) + 1;
            int nCount_Z_Boundary = Mathf.CeilToInt((m_nRealSizeZ - 1) / (float)boundSampling) + 1;
            // Size of the inner grid built by CalculateCenterMesh. It is used to find the inner
            // row or column that lies next to this border.
            int nRealBasedNearestVetices_X = nCount_X - 2;
            int nRealBasedNearestVetices_Z = nCount_Z - 2;
            // Index the first strip vertex will receive; strip vertex k is addressed as vertsCount
            // + k.
            int vertsCount = lstVertices.Count;

            // With fewer than 3 samples on an axis there is no inner grid to stitch to, so the
            // strip is skipped after a log message.
            if (nCount_X < 3 || nCount_Z < 3 || nCount_X_Boundary < 3 || nCount_Z_Boundary < 3)
            {
                Debug.Log("错误");
                return;
            }
            // How many strip segments span one inner step. Own step 4 and neighbour step 2 give 2;
            // equal steps give 1; a coarser neighbour also gives 1, because ceil of a value below
            // 1 is 1.
            int nMaxIndexedVetices = Mathf.CeilToInt((float)nSampling / (float)boundSampling);
            switch (transitionPos)
            {
                case EM_TransitionPos.eTP_ZMax:
                    {
                        // Index of the first vertex in the last inner row. For a 3 by 3 inner grid
                        // that is 3 * (3 - 1) = 6.
                        int startIndexZVal = nRealBasedNearestVetices_X * (nRealBasedNearestVetices_Z - 1);  //之前传过来的是正正常的数据末尾Z偏下1移3
                        int boundleDatalocalVal = 0;
                        // The strip takes the finer of the two steps. When the neighbour is equal
                        // or coarser it uses this chunk's step and count; otherwise it uses the
                        // neighbour's. Two chunks that each pass the other's type therefore sample
                        // their shared border at the same step.
                        int edgeLen = nSampling <= boundSampling ? nCount_X : nCount_X_Boundary;
                        int samling = nSampling <= boundSampling ? nSampling : boundSampling;
                        // Top row of the chunk: its last sample, start + real size - 1.
                        int zVal = m_nStartZ + m_nRealSizeZ - 1;
                        int xVal = 0;
                        for (int indexX = 0; indexX < edgeLen; indexX++)
                        {
                            xVal = m_nStartX + samling * indexX;
                            // The final strip vertex is clamped to the last column, so with real
                            // size 9 and step 3 the X offsets are 0, 3, 6 and 8.
                            if (indexX == edgeLen - 1)
                            {
                                xVal = m_nStartX + m_nRealSizeX - 1;
                            }
                            // Strip vertices are appended in order of increasing X, after all
                            // vertices already in the list.
                            CalculateVertexAndNormals(xVal, zVal, ref lstVertices, ref lstNormals, ref lstUV, samling, true); 
                        }

                        // Each inner vertex of the last row fans out to the strip. It first adds
                        // nMaxIndexedVetices triangles to consecutive strip vertices, then one
                        // triangle back to the next inner vertex.
                        for (int i = 0; i < nRealBasedNearestVetices_X; i++)
                        {
                            int indexReal = i + startIndexZVal;
                            if (i < nRealBasedNearestVetices_X - 1)
                            {
                                for (int j = 0; j < nMaxIndexedVetices; j++)
                                {
                                    // Trace with 3 inner columns r0 to r2, equal steps
                                    // (nMaxIndexedVetices 1, edgeLen 5) and strip vertices s0 to
                                    // s4. i = 0 adds (r0, s0, s1) and (r0, s1, r1); i = 1 adds
                                    // (r1, s1, s2) and (r1, s2, r2).
                                    boundleDatalocalVal++;
                                    lstTriangles.Add(indexReal);
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal - 1);
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal);
                                }
                                lstTriangles.Add(indexReal);
                                lstTriangles.Add(vertsCount + boundleDatalocalVal);
                                lstTriangles.Add(indexReal + 1);

                            }

                            else
                            {
                                // The last inner vertex also has to cover the strip up to the
                                // chunk corner, so it fans over up to twice as many segments. In
                                // the trace above it adds (r2, s2, s3) and (r2, s3, s4).
                                for (int j = 0; j < nMaxIndexedVetices * 2; j++)
                                {
                                    boundleDatalocalVal++;
                                    // Stops before indexing past the strip, whose last vertex is
                                    // vertsCount + edgeLen - 1.
                                    if (boundleDatalocalVal >= edgeLen) break;
                                    lstTriangles.Add(indexReal);
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal - 1);
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal);
                                }
                            }
                        }
                    }
                    break;
                case EM_TransitionPos.eTP_ZMin:
                    {
                        // The bottom strip stitches the first inner row, starting at index 0, to
                        // strip vertices placed on the chunk's first Z row.
                        int startIndexZVal = 0;
                        int boundleDatalocalVal = 0;
                        int edgeLen = nSampling <= boundSampling ? nCount_X : nCount_X_Boundary;
                        int samling = nSampling <= boundSampling ? nSampling : boundSampling;
                        int zVal = m_nStartZ;
                        int xVal = 0;
                        for (int indexX = 0; indexX < edgeLen; indexX++)
                        {
                            xVal = m_nStartX + samling * indexX;
                            if (indexX == edgeLen - 1)
                            {
                                xVal = m_nStartX + m_nRealSizeX - 1;
                            }
                            CalculateVertexAndNormals(xVal, zVal, ref lstVertices, ref lstNormals, ref lstUV, samling, true); 
                        }

                        for (int i = 0; i < nRealBasedNearestVetices_X; i++)
                        {
                            int indexReal = i + startIndexZVal;
                            if (i < nRealBasedNearestVetices_X - 1)
                            {
                                for (int j = 0; j < nMaxIndexedVetices; j++)
                                {
                                    boundleDatalocalVal++;
                                    // Same fans as the top strip with the last two indices
                                    // swapped. This strip lies on the other side of its inner row,
                                    // and the swap keeps the triangles clockwise from above.
                                    lstTriangles.Add(indexReal);
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal);
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal - 1);
                                }
                                lstTriangles.Add(indexReal);
                                lstTriangles.Add(indexReal + 1);
                                lstTriangles.Add(vertsCount + boundleDatalocalVal);
                            }
                            else
                            {
                                for (int j = 0; j < nMaxIndexedVetices * 2; j++)
                                {
                                    boundleDatalocalVal++;
                                    if (boundleDatalocalVal >= edgeLen) break;
                                    lstTriangles.Add(indexReal);
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal);
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal - 1);
                                }
                            }
                        }
                    }
                    break;
                case EM_TransitionPos.eTP_XMax:
                    {
                        // The right strip stitches the last vertex of each inner row, starting at
                        // index nRealBasedNearestVetices_X - 1 in the first row.
                        int startIndexXVal = nRealBasedNearestVetices_X - 1;   
                        int boundleDatalocalVal = 0;
                        int zVal = 0;
                        int xVal = m_nStartX + m_nRealSizeX - 1;
                        int edgeLen = nSampling <= boundSampling ? nCount_Z : nCount_Z_Boundary;
                        int samling = nSampling <= boundSampling ? nSampling : boundSampling;
                        for (int indexZ = 0; indexZ < edgeLen; indexZ++)
                        {
                            zVal = m_nStartZ + samling * indexZ;
                            if (indexZ == edgeLen - 1)
                            {
                                zVal = m_nStartZ + m_nRealSizeZ - 1;
                            }
                            CalculateVertexAndNormals(xVal, zVal, ref lstVertices, ref lstNormals, ref lstUV, samling, true);
                            
                        }
                        for (int i = 0; i < nRealBasedNearestVetices_Z; i++)
                        {
                            // Moving down the column adds one row width per step; for a 3 by 3
                            // inner grid the right column is indices 2, 5 and 8.
                            int indexReal = (i) * (nRealBasedNearestVetices_X) + startIndexXVal;       
                            if (i < nRealBasedNearestVetices_Z - 1)
                            {
                                for (int j = 0; j < nMaxIndexedVetices; j++)
                                {
                                    boundleDatalocalVal ++;
                                    lstTriangles.Add(indexReal);  
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal);    
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal - 1);  
                                }
                                lstTriangles.Add(indexReal);                 
                                // The bridging triangle goes to the same column in the next inner
                                // row, one row width further on.
                                lstTriangles.Add(indexReal + nRealBasedNearestVetices_X); 
                                lstTriangles.Add(vertsCount + boundleDatalocalVal);   
                                
                            }
                            else
                            {
                                for (int j = 0; j < nMaxIndexedVetices * 2; j++)
                                {
                                    boundleDatalocalVal ++;
                                    if (boundleDatalocalVal >= edgeLen) break;
                                    lstTriangles.Add(indexReal);    
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal);     
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal - 1);   
                                }
                            }                        
                        }
                    }
                    break;
                case EM_TransitionPos.eTP_XMin:
                    {
                        // The left strip uses the first inner column (indices 0, 3 and 6 for a 3
                        // by 3 grid). Its last two indices are swapped relative to the right strip
                        // so the triangles stay clockwise from above.
                        int startIndexXVal = 0;
                        int boundleDatalocalVal = 0;
                        int zVal = 0;
                        int xVal = m_nStartX;
                        int edgeLen = nSampling <= boundSampling ? nCount_Z : nCount_Z_Boundary;
                        int sampling = nSampling <= boundSampling ? nSampling : boundSampling;
                        for (int indexZ = 0; indexZ < edgeLen; indexZ++)
                        {
                            zVal = m_nStartZ + sampling * indexZ;
                            if (indexZ == edgeLen - 1)
                            {
                                zVal = m_nStartZ + m_nRealSizeZ - 1;
                            }
                            CalculateVertexAndNormals(xVal, zVal, ref lstVertices, ref lstNormals, ref lstUV, sampling, true); 
                        }
                        for (int i = 0; i < nRealBasedNearestVetices_Z; i++)
                        {
                            int indexReal = i * nRealBasedNearestVetices_X + startIndexXVal;     
                            if (i < nRealBasedNearestVetices_Z - 1)
                            {
                                for (int j = 0; j < nMaxIndexedVetices; j++)
                                {
                                    boundleDatalocalVal ++;
                                    lstTriangles.Add(indexReal);          
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal - 1); 
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal);     
                                }
                                lstTriangles.Add(indexReal);                
                                lstTriangles.Add(vertsCount + boundleDatalocalVal);     
                                lstTriangles.Add(indexReal + nRealBasedNearestVetices_X);  
                                
                            }
                            else
                            {
                                for (int j = 0; j < nMaxIndexedVetices * 2; j++)
                                {
                                    boundleDatalocalVal ++;
                                    if (boundleDatalocalVal >= edgeLen) break;
                                    lstTriangles.Add(indexReal);        
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal - 1);  
                                    lstTriangles.Add(vertsCount + boundleDatalocalVal);   
                                }
                            }                          
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// 计算顶点信息
        /// </summary>
        /// <param name="nIndexX"></param>
        /// <param name="nIndexZ"></param>
        /// <param name="lstVertex"></param>
        /// <param name="lstNormal"></param>
        /// <param name="lstUV"></param>
        /// <param name="Sampling"></param>
        /// <param name="isBound"></param>
        private void CalculateVertexAndNormals(int nIndexX, int nIndexZ, ref List<Vector3> lstVertex, ref List<Vector3> lstNormal, ref List<Vector2> lstUV, int Sampling, bool isBound = false)
        {
            // Grid index to world position: index 10 with precision 2 and offset 100 gives 120.
            // The height is used as it is, without m_minYByBlock.
            float x = (nIndexX * m_precision) + m_minXByBlock;
            float z = (nIndexZ * m_precision) + m_minZByBlock;
            float y = m_szHeightMap[nIndexX, nIndexZ];

            Vector3 vertex = new Vector3(x, y, z);

            Vector2 uv;

            // UVs span the whole map, not the chunk: index 32 on a 65-sample map gives 32 / 64 =
            // 0.5. A sample shared by two chunks therefore gets the same UV in both.
            uv.x = (float)nIndexX / (m_nHeightMapLength - 1);
            uv.y = (float)nIndexZ / (m_nHeightMapLength - 1);

            lstUV.Add(uv);

            // Widens the running height range that Create turns into complexValue.
            if (m_minHeightValue > y) m_minHeightValue = y;
            if (m_maxHeightValue < y) m_maxHeightValue = y;

            // Vertex, UV and normal are each appended once per call, which keeps the three lists
            // parallel.
            lstVertex.Add(vertex);
            Vector3 normal = m_szNormals[nIndexX, nIndexZ];
            lstNormal.Add(normal);
        }

        /// <summary>
        /// 创建本节点的edge
        /// </summary>
        /// <param name="curSampling"></param>
        /// <returns></returns>
        private Mesh CreateEdgeMesh(int curSampling){
            // Only chunks that reach a map border get a skirt; every other chunk gets null.
            if (m_nStartX == 0 || m_nStartZ == 0 || (m_nStartX + m_nRealSizeX == m_nHeightMapLength) || (m_nStartZ + m_nRealSizeZ == m_nHeightMapLength))
            {
                int nVetrtexCnt = 0;
                int nIndicsCnt = 0;
                // Samples per side at the chunk's own step, counted as in CalculateCenterMesh.
                // With size 9 and step 4 that is 3 samples at offsets 0, 4 and 8.
                int samplingCntX = Mathf.CeilToInt((float)(m_nRealSizeX - 1) / (float)curSampling) + 1;
                int samplingCntZ = Mathf.CeilToInt((float)(m_nRealSizeZ - 1) / (float)curSampling) + 1;

                // Each side that lies on the map border adds one vertex per sample and (count - 1)
                // quads of 2 triangles with 3 indices each; 3 samples give 3 vertices and 12
                // indices. These tests match the tests of the filling blocks below, so the arrays
                // are filled exactly.
                if (m_nStartZ == 0)
                {
                    nVetrtexCnt += samplingCntX;
                    nIndicsCnt += (samplingCntX - 1) * 2 * 3;  
                }
                if (m_nStartZ + m_nRealSizeZ >= m_nHeightMapLength - 1)
                {
                    nVetrtexCnt += samplingCntX;
                    nIndicsCnt += (samplingCntX - 1) * 2 * 3;  
                }
                if (m_nStartX == 0)
                {
                    nVetrtexCnt += samplingCntZ;
                    nIndicsCnt += (samplingCntZ - 1) * 2 * 3;  
                }
                if (m_nStartX + m_nRealSizeX >= m_nHeightMapLength - 1)
                {
                    nVetrtexCnt += samplingCntZ;
                    nIndicsCnt += (samplingCntZ - 1) * 2 * 3;  
                }

                int nVetrtexCntIndex = 0;
                // Each sample has a bottom vertex in the first half of the array, and its top
                // vertex sits at the same position plus nVetrtexCnt in the second half.
                int nAllVertex = nVetrtexCnt * 2;
                int nIndicsCntIndex = 0;
                Vector3[] vecVertexs = new Vector3[nAllVertex];
                int[] vecIndics = new int[nIndicsCnt];
                float x = 0f;
                float y = 0f;
                float z = 0f;
                // The skirt's bottom edge lies half a unit below the block's minimum Y.
                float fMinY = m_minYByBlock;
                // The sides are walked around the map: first Z with X rising, last X with Z
                // rising, last Z with X falling, then first X with Z falling. Combined with the
                // fixed index pattern, this makes every wall triangle clockwise when seen from
                // outside the map, so the walls face outward.
                if (m_nStartZ == 0)
                {
                    z = (m_nStartZ) * m_precision + m_minZByBlock;  
                    for (int i = 0; i < samplingCntX; i++)
                    {
                        // Clamped so the last sample lands on the chunk's last column, as in the
                        // main mesh.
                        int nValX = Mathf.Min(curSampling * (i), m_nRealSizeX - 1);   
                        x = (m_nStartX + nValX) * m_precision + m_minXByBlock;
                        vecVertexs[nVetrtexCntIndex] = new Vector3(x, fMinY - 0.5f, z);
                        y = m_szHeightMap[m_nStartX + nValX, m_nStartZ]; 
                        vecVertexs[nVetrtexCnt + nVetrtexCntIndex] = new Vector3(x, y, z);
                        // Each sample except the last opens a quad to the next sample on the same
                        // side, as triangles (bottom k, top k+1, bottom k+1) and (bottom k, top k,
                        // top k+1). Skipping the last sample keeps any quad from spanning the
                        // corner between two sides.
                        if (i != samplingCntX - 1)
                        {
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + 1 + nVetrtexCnt;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + 1;   
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + nVetrtexCnt;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + 1 + nVetrtexCnt;
                        }
                        nVetrtexCntIndex++;
                    }
                }

                if (m_nStartX + m_nRealSizeX >= m_nHeightMapLength - 1)
                {
                    // The right side reads heights and positions from the map's last column.
                    x = (m_nHeightMapLength - 1) * m_precision + m_minXByBlock;  
                    for (int i = 0; i < samplingCntZ; i++)
                    {
                        int nValZ = Mathf.Min(curSampling * (i), m_nRealSizeZ - 1);  
                        z = (m_nStartZ + nValZ) * m_precision + m_minZByBlock;   
                        vecVertexs[nVetrtexCntIndex] = new Vector3(x, fMinY - 0.5f, z);
                        y = m_szHeightMap[m_nHeightMapLength - 1, m_nStartZ + nValZ];    
                        vecVertexs[nVetrtexCnt + nVetrtexCntIndex] = new Vector3(x, y, z);
                        if (i != samplingCntZ - 1)
                        {
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + 1 + nVetrtexCnt;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + 1;   
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + nVetrtexCnt;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + 1 + nVetrtexCnt;
                        }
                        nVetrtexCntIndex++;
                    }
                }

                if (m_nStartZ + m_nRealSizeZ >= m_nHeightMapLength - 1)  
                {
                    z = (m_nHeightMapLength - 1) * m_precision + m_minZByBlock;
                    for (int i = 0; i < samplingCntX; i++)
                    {
                        // X is counted down from the last sample, so this side runs back toward
                        // the chunk's first column.
                        int nValX = Mathf.Min(curSampling * (samplingCntX - 1 - i), m_nRealSizeX - 1);   
                        x = (m_nStartX + nValX) * m_precision + m_minXByBlock;
                        vecVertexs[nVetrtexCntIndex] = new Vector3(x, fMinY - 0.5f, z);
                        y = m_szHeightMap[m_nStartX + nValX, m_nHeightMapLength - 1];                  
                        vecVertexs[nVetrtexCnt + nVetrtexCntIndex] = new Vector3(x, y, z);
                        if (i != samplingCntX - 1)
                        {
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex +1 + nVetrtexCnt;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + 1;   
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + nVetrtexCnt;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + 1 + nVetrtexCnt;
                        }
                        nVetrtexCntIndex++;
                    }
                }

                if (m_nStartX == 0)  
                {
                    x = m_nStartX * m_precision + m_minXByBlock;  
                    for (int i = 0; i < samplingCntZ; i++)
                    {
                        int nValZ = Mathf.Min(curSampling * (samplingCntZ - 1 - i), m_nRealSizeZ - 1); 
                        z = (m_nStartZ + nValZ) * m_precision + m_minZByBlock;
                        vecVertexs[nVetrtexCntIndex] = new Vector3(x, fMinY - 0.5f, z);
                        y = m_szHeightMap[m_nStartX, m_nStartZ + nValZ];    
                        vecVertexs[nVetrtexCnt + nVetrtexCntIndex] = new Vector3(x, y, z);
                        if (i != samplingCntZ - 1)
                        {
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + 1 + nVetrtexCnt;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + 1;   
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + nVetrtexCnt;
                            vecIndics[nIndicsCntIndex++] = nVetrtexCntIndex + 1 + nVetrtexCnt;                          
                        }
                        nVetrtexCntIndex++;
                    }
                }
                Mesh mesh = new Mesh();
                mesh.name = "edgeMesh_" + m_nStartX + "_" + m_nStartZ;
                // Assigning triangles checks their indices against the current vertex count, so
                // the vertices have to be set first.
                mesh.vertices = vecVertexs;
                mesh.triangles = vecIndics;

                // Every skirt vertex gets uv (1, 0) and uv2 (0, 0), one constant coordinate for
                // the whole skirt.
                Vector2[] vecUV = new Vector2[nAllVertex];
                Vector2[] vecUV2 = new Vector2[nAllVertex];

                for (int i = 0; i < nAllVertex; i++)
                {
                    vecUV[i].x = 1;
                    vecUV[i].y = 0;
                    vecUV2[i].x = 0;
                    vecUV2[i].y = 0;
                }
                mesh.uv = vecUV;
                mesh.uv2 = vecUV2;
                // Here normals are derived from the wall triangles, unlike the main mesh, since
                // the bottom vertices have no entry in m_szNormals.
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                return mesh;
            }
            else{
                return null;
            }
        }

        private void CreateEdgeShowObj(Transform transParent, Mesh mesh, bool needCollider = false)
        {
            // The skirt object goes under the same parent and onto the same layer as the main mesh
            // child.
            GameObject meshShowObj = new GameObject("EdgeTerrain");
            meshShowObj.transform.SetParent(transParent, false);
            meshShowObj.layer = LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_Map);
            MeshFilter filter = meshShowObj.AddComponent<MeshFilter>();
            MeshRenderer meshRender = meshShowObj.AddComponent<MeshRenderer>();

            filter.sharedMesh = mesh;

            List<int> subMeshIndex = null;
            List<int> vecHaveLayerIndex = new List<int>();
            vecHaveLayerIndex.Add(0);
            // Requests the base ground material for layer index 0 only.
            Material matTemp = MaterialMgr.Instance.GetGroundBaseLayerMaterial(vecHaveLayerIndex, out subMeshIndex);
            meshRender.sharedMaterial = matTemp;
            // The skirt always casts shadows, whatever the global setting used for the main mesh.
            meshRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            if (needCollider)
            {
                // The collider uses the same skirt mesh instance as the renderer.
                MeshCollider meshCollider = meshShowObj.AddComponent<MeshCollider>();
                meshCollider.sharedMesh = mesh;
            }
        }
    }
}
