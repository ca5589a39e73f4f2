/*
 * Keeps per-chunk mesh data for a voxel map in a two-level lookup, first by XZ column and then by
 * Y level, and hands out full or simplified meshes on request. Init reads the map's default chunk
 * bounds and clears all state. InitInitMeshData then builds a template mesh, plus a simplified
 * copy, for each of the 26 boundary classes that CheckPosition assigns to cells on the faces,
 * edges and corners of that box. GetMeshData and GetMeshDataByXZ return stored entries first.
 * Otherwise they fall back to GetInitMeshData, which clones the matching template, shifts its
 * vertices to the requested chunk and caches the copy. ChangeMeshData stores full-detail meshes
 * and, when LOD is on, queues them; each CreateLowMeshAction call simplifies up to three queued
 * meshes and attaches them as lowMeshData.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
namespace VoxelTerrainCore
{
    /// <summary>
    /// 负责管理网格资源创建
    /// </summary>
    internal class CChunkMashDataManager
    {
        /// <summary>
        /// Set by Init when the map is non-null and by every AddInitMeshData call; Clear does not
        /// reset it.
        /// </summary>
        private bool m_isInit;
        
        /// <summary>
        /// Chunk-index bounds copied from the map's DefaultChunkBounds by Init. CheckPosition,
        /// InitInitMeshData and GetMeshDataByXZ all read them, so changing them after templates
        /// exist makes cells be classified against a different box than the one the templates were
        /// sampled from.
        /// </summary>
        public int m_maxX = 0;
        public int m_minX = 0;

        public int m_maxY = 0;
        public int m_minY = 0;

        public int m_maxZ = 0;
        public int m_minZ = 0;

        /// <summary>
        /// Queue of full-detail meshes waiting to be simplified, keyed by chunk position. A later
        /// mesh for the same position replaces the queued one, and CreateLowMeshAction drains at
        /// most three entries per call.
        /// </summary>
        private Dictionary<Vector3i,ChunkMesh> _peripherLowMeshDatas =  new Dictionary<Vector3i, ChunkMesh>(); 
        /// <summary>
        /// Simplification amount passed to SimplifyMesh.Simplify. AddMeshData(Vector3i, ChunkMesh)
        /// skips simplifying when it is 0.01 or less, but template and queued low meshes are
        /// simplified whatever its value.
        /// </summary>
        private float m_iLodLevel = 2f;
        /// <summary>
        /// Curvature argument passed with m_iLodLevel to every Simplify call; nothing in this class
        /// changes it.
        /// </summary>
        private float m_curCurvature = 0.01f;
        //保存区块网格数据管理对象
        Dictionary<Vector2i, Dictionary<int, CMeshData>> m_ChunkMeshDataManagerObj = new Dictionary<Vector2i, Dictionary<int, CMeshData>>();
        private bool _isEnable = true;
        /// <summary>
        /// 大地图中是否更新LOW_Mesh
        /// </summary>
        private bool m_isNeedLod = true;
        /// <summary>
        /// Only the simplification level is set here. The bounds stay zero and m_isInit stays false
        /// until Init or AddInitMeshData runs.
        /// </summary>
        internal CChunkMashDataManager(float lodLevel = 2f)
        {
            this.m_iLodLevel = lodLevel;
        }

        public bool isInit
        {
            get { return m_isInit; }
        }
        /// <summary>
        /// 是否获得底图数据
        /// </summary>
        public bool IsEnable
        {
            get { return _isEnable; }
            set { _isEnable = value; }
        }

        /// <summary>
        /// When true, ChangeMeshData and CheckAndAddNeedPeripherLodMeshdata queue non-empty meshes
        /// for simplification; when false they queue nothing and no low meshes are produced for
        /// stored entries.
        /// </summary>
        public bool IsNeedLod
        {
            get { return m_isNeedLod; }
            set { m_isNeedLod = value; }
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="map"></param>
        /// <param name="isNeedLod"></param>
        internal void Init(VoxelMap map, bool isNeedLod=false)
        {
            // A null map leaves every field and dictionary as it was, including m_isInit.
            if (map == null)
            {
                Debug.Log("CChunkMeshDataManager : map is null");
                return;
            }
            m_isInit = true;
            // The isNeedLod parameter defaults to false, so calling Init without it turns queuing
            // off even though the field starts out true.
            m_isNeedLod = isNeedLod;
            m_maxX = map.DefaultChunkBounds.max.x;
            m_maxY = map.DefaultChunkBounds.max.y;
            m_maxZ = map.DefaultChunkBounds.max.z;

            m_minX = map.DefaultChunkBounds.min.x;
            m_minY = map.DefaultChunkBounds.min.y;
            m_minZ = map.DefaultChunkBounds.min.z;
            // Clear runs after the bounds are read and empties stored entries, the low-mesh queue,
            // templates and the template cache, so a second Init drops everything built for the
            // previous map. It is also what lets InitInitMeshData add templates again without
            // AddInitMeshData throwing on duplicate keys.
            Clear();
        }
        /// <summary>
        /// One template per boundary class. GetInitMeshData copies from it and reads its
        /// lowMeshData, so every template needs a non-null lowMeshData.
        /// </summary>
        Dictionary<MAPPOSITION, CMeshData> m_initMeshDataObj = new Dictionary<MAPPOSITION, CMeshData>();
        /// <summary>
        /// Cache of translated template copies keyed by exact chunk position. GetInitMeshData fills
        /// it so each boundary cell is built only once until Clear.
        /// </summary>
        Dictionary<Vector3i,CMeshData> m_alreadyCreateInitMeshData = new Dictionary<Vector3i, CMeshData>(); 
        /// <summary>
        /// Builds the 26 templates, one for every MAPPOSITION except Inside. For each class it
        /// creates a real chunk at a representative cell, builds its mesh and makes a simplified
        /// copy. Init runs first, so any earlier state is cleared.
        /// </summary>
        internal void InitInitMeshData(VoxelMap map, bool isNeedLod) {
            // Checked here as well as in Init, because Init only returns on a null map, which
            // would not stop the chunk creation below.
            if (map == null)
            {
                Debug.Log("CChunkMeshDataManager : map is null");
                return;
            }
            Init(map, isNeedLod);
            // Midpoints of each axis, rounded down: bounds 0..4 give 2, and bounds -3..4 give
            // FloorToInt(0.5) = 0. A midpoint lies strictly between min and max only when the axis
            // spans at least three indices (max - min >= 2). Otherwise the "middle" cells land on
            // a face, edge or corner instead.
            int x1 = Mathf.FloorToInt((float)(m_maxX + m_minX) / 2);
            int z1 = Mathf.FloorToInt((float)(m_maxZ + m_minZ) / 2);
            int y1 = Mathf.FloorToInt((float)(m_maxY + m_minY) / 2);
            Chunk chunk;
            CMeshData meshData = null;
            CMeshData tempMeshData = null;
            ChunkMesh mesh = null;
            ChunkMesh tempMesh = null;

            // Representative cells: each one fixes every axis at min, max or midpoint, which gives
            // one cell per face, edge and corner of the bounds box. Several variable names do not
            // match the class the cell is stored under. The MAPPOSITION passed to AddInitMeshData
            // below is the one CheckPosition returns for that coordinate; for example,
            // SurfaceUpLeft is (mid, maxY, minZ) and is stored as SurfaceDown.
            Vector3i SurfaceUpMid = new Vector3i(x1, m_maxY, z1);
            Vector3i SurfaceUpRight = new Vector3i(x1, m_maxY, m_maxZ);
            Vector3i SurfaceUpLeft = new Vector3i(x1, m_maxY, m_minZ);

            Vector3i MidLeft = new Vector3i(m_minX, y1, z1);
            Vector3i UpLeft = new Vector3i(m_minX, m_maxY, z1);
            Vector3i UpMid = new Vector3i(x1, y1, m_maxZ);
            Vector3i DownMid = new Vector3i(x1, y1, m_minZ);

            Vector3i MidRight = new Vector3i(m_maxX, y1, z1);
            Vector3i UpRight = new Vector3i(m_maxX, m_maxY, z1);
            Vector3i MidDownRight = new Vector3i(m_maxX, y1, m_maxZ);
            Vector3i MidDownLeft = new Vector3i(m_minX, y1, m_maxZ);
            Vector3i MidUpRight = new Vector3i(m_maxX, y1, m_minZ);
            Vector3i MidUpLeft = new Vector3i(m_minX, y1, m_minZ);

            Vector3i TopRight = new Vector3i(m_maxX, m_maxY, m_maxZ);
            Vector3i TopLeft = new Vector3i(m_minX, m_maxY, m_maxZ);
            Vector3i SurfaceDownRight = new Vector3i(m_maxX, m_maxY, m_minZ);
            Vector3i SurFaceDownLeft = new Vector3i(m_minX, m_maxY, m_minZ);

            //下边上面中间
            Vector3i ButtomUp = new Vector3i(x1, m_minY, z1);
            //处在底部上
            Vector3i ButtomForward = new Vector3i(x1, m_minY, m_maxZ);
            //处在底部 下
            Vector3i ButtomCenter = new Vector3i(x1, m_minY, m_minZ);

            //底部 左
            Vector3i ButtomLeft = new Vector3i(m_minX, m_minY, z1);
            //底部 右
            Vector3i ButtomRight = new Vector3i(m_maxX, m_minY, z1);

            //处于底部右上角
            Vector3i ButtomUpRight = new Vector3i(m_maxX, m_minY, m_maxZ);

            Vector3i ButtomDownLeft = new Vector3i(m_minX, m_minY, m_maxZ);

            //处于底部右下
            Vector3i ButtomDownRight = new Vector3i(m_maxX, m_minY, m_minZ);
            //处于底部左下
            Vector3i ButtomDown = new Vector3i(m_minX, m_minY, m_minZ);

            // Every block follows the same steps. It calls CreateChunk with true, builds the full
            // mesh, wraps it with the chunk's position, simplifies a copy with m_iLodLevel and
            // m_curCurvature, attaches that copy as lowMeshData and registers the template.
            // GetInitMeshData translates from the template's vect3iPosition, so the template must
            // carry the position of the chunk its vertices came from.
            chunk = map.CreateChunk(ButtomDown,true);
            mesh = chunk.bulidAndOutMeshData(); 
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            // ButtomDown holds (minX, minY, minZ), which CheckPosition classifies as
            // ButtomDownLeft.
            AddInitMeshData(MAPPOSITION.ButtomDownLeft, meshData);

            chunk = map.CreateChunk(ButtomCenter,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            // ButtomCenter is (mid, minY, minZ), which is classified as ButtomDown.
            AddInitMeshData(MAPPOSITION.ButtomDown, meshData);


            chunk = map.CreateChunk(ButtomLeft,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            AddInitMeshData(MAPPOSITION.ButtomLeft, meshData);

            chunk = map.CreateChunk(ButtomUp,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            // ButtomUp is (mid, minY, mid), the middle of the bottom face, class Buttom.
            AddInitMeshData(MAPPOSITION.Buttom, meshData);


            chunk = map.CreateChunk(ButtomDownRight,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            AddInitMeshData(MAPPOSITION.ButtomDownRight, meshData);

            chunk = map.CreateChunk(ButtomDownLeft,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            // ButtomDownLeft holds (minX, minY, maxZ), which is classified as ButtomUpLeft.
            AddInitMeshData(MAPPOSITION.ButtomUpLeft, meshData);

            chunk = map.CreateChunk(ButtomForward,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            // ButtomForward is (mid, minY, maxZ), class ButtomUp.
            AddInitMeshData(MAPPOSITION.ButtomUp, meshData);

            chunk = map.CreateChunk(ButtomUpRight,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            AddInitMeshData(MAPPOSITION.ButtomUpRight, meshData);


            chunk = map.CreateChunk(ButtomRight,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            AddInitMeshData(MAPPOSITION.ButtomRight, meshData);


            // Middle layer at y = mid: the four vertical faces and the four vertical edges.
            chunk = map.CreateChunk(MidUpLeft,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            // MidUpLeft is (minX, mid, minZ), class DownLeft. Up and Down in this enum refer to
            // maxZ and minZ, not to height.
            AddInitMeshData(MAPPOSITION.DownLeft, meshData);


            chunk = map.CreateChunk(MidLeft,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            AddInitMeshData(MAPPOSITION.Left, meshData);


            chunk = map.CreateChunk(DownMid,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            AddInitMeshData(MAPPOSITION.Down, meshData);


            chunk = map.CreateChunk(MidDownLeft,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            // MidDownLeft is (minX, mid, maxZ), class UpLeft.
            AddInitMeshData(MAPPOSITION.UpLeft, meshData);


            chunk = map.CreateChunk(MidUpRight,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            // MidUpRight is (maxX, mid, minZ), class DownRight.
            AddInitMeshData(MAPPOSITION.DownRight, meshData);


            chunk = map.CreateChunk(UpMid,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            AddInitMeshData(MAPPOSITION.Up, meshData);


            chunk = map.CreateChunk(MidRight,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            AddInitMeshData(MAPPOSITION.Right, meshData);


            chunk = map.CreateChunk(MidDownRight,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            AddInitMeshData(MAPPOSITION.UpRight, meshData);

            // Top layer at y = maxY: the top face, its four edges and its four corners, all
            // classed Surface-something.
            chunk= map.CreateChunk(SurFaceDownLeft,true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            AddInitMeshData(MAPPOSITION.SurfaceDownLeft, meshData);

            chunk = map.CreateChunk(SurfaceUpLeft, true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            // SurfaceUpLeft is (mid, maxY, minZ), class SurfaceDown.
            AddInitMeshData(MAPPOSITION.SurfaceDown, meshData);


            chunk = map.CreateChunk(UpLeft, true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            // UpLeft is (minX, maxY, mid), class SurfaceLeft.
            AddInitMeshData(MAPPOSITION.SurfaceLeft, meshData);

            chunk = map.CreateChunk(SurfaceUpMid, true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            AddInitMeshData(MAPPOSITION.Surface, meshData);


            chunk = map.CreateChunk(TopLeft, true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            // TopLeft is (minX, maxY, maxZ), class SurfaceUpLeft.
            AddInitMeshData(MAPPOSITION.SurfaceUpLeft, meshData);

            chunk = map.CreateChunk(SurfaceDownRight, true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            AddInitMeshData(MAPPOSITION.SurfaceDownRight, meshData);

            chunk = map.CreateChunk(SurfaceUpRight, true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            // SurfaceUpRight is (mid, maxY, maxZ), class SurfaceUp.
            AddInitMeshData(MAPPOSITION.SurfaceUp, meshData);


            chunk = map.CreateChunk(UpRight, true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            // UpRight is (maxX, maxY, mid), class SurfaceRight.
            AddInitMeshData(MAPPOSITION.SurfaceRight, meshData);

            chunk = map.CreateChunk(TopRight, true);
            mesh = chunk.bulidAndOutMeshData();
            meshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, mesh);
            tempMesh =
                SimplifyMesh.GetInstance().Simplify(mesh, m_iLodLevel, m_curCurvature);
            tempMeshData = CMeshDataObjectCreator.Create(chunk.ChunkPosition, tempMesh);
            meshData.lowMeshData = tempMeshData;
            AddInitMeshData(MAPPOSITION.SurfaceUpRight, meshData);
        }

    

        /// <summary>
        /// 清除所有
        /// </summary>
        internal void Clear()
        {
            // Empties all four dictionaries but leaves the bounds, m_isInit and the LOD settings
            // as they are.
            _peripherLowMeshDatas.Clear();
            m_ChunkMeshDataManagerObj.Clear();
            m_initMeshDataObj.Clear();
            m_alreadyCreateInitMeshData.Clear();
        }

     
        /// <summary>
        /// Number of meshes still waiting in the low-mesh queue; when it is zero, GetLowMeshAction
        /// returns null.
        /// </summary>
        internal int GePeripherLowMeshDataCount() {
            return _peripherLowMeshDatas.Count;
        }
        /// <summary>
        /// Stores a ready CMeshData under its XZ column and Y level, creating the column on first
        /// use. Dictionary.Add throws ArgumentException if the column already holds an entry at
        /// this Y, so replacing an entry has to go through ChangeMeshData.
        /// </summary>
        internal void AddMeshData(Vector3i chunkPos, CMeshData meshData)
        {
            Dictionary<int, CMeshData> yDic;
            Vector2i vectXZ = new Vector2i(chunkPos.x, chunkPos.z);

            yDic = GetYDic(vectXZ);
            if (yDic == null)
            {
                yDic = new Dictionary<int, CMeshData>();
                yDic.Add(chunkPos.y, meshData);
                m_ChunkMeshDataManagerObj.Add(vectXZ, yDic);

            }
            else
            {
                yDic.Add(chunkPos.y, meshData);
                m_ChunkMeshDataManagerObj[vectXZ] = yDic;
            }
        }

        /// <summary>
        /// Wraps a mesh and stores it. When m_iLodLevel is above 0.01, the simplified mesh becomes
        /// the stored entry itself rather than being attached as lowMeshData. Returns false only
        /// for a null mesh; a duplicate position throws through the overload above.
        /// </summary>
        internal bool AddMeshData(Vector3i chunkPos, ChunkMesh chunkMesh)
        {
            if (chunkMesh == null) {
                return false;
            }
            if (m_iLodLevel > 0.01) {
                chunkMesh = SimplifyMesh.GetInstance().Simplify(chunkMesh, m_iLodLevel, m_curCurvature);
            }
            CMeshData meshData = CMeshDataObjectCreator.Create(chunkPos, chunkMesh);
            AddMeshData(chunkPos, meshData);
            return true;
        }

        /// <summary>
        /// m_iLodLevel  精简度
        /// </summary>
        /// <param name="chunkPos"></param>
        /// <param name="chunkMesh"></param>
        /// <returns></returns>
        private bool AddLowMeshData(Vector3i chunkPos, ChunkMesh chunkMesh) {
            // Empty index, normal or vertex lists, or a position with no stored entry, return
            // false without simplifying anything. CreateLowMeshAction still removes such positions
            // from the queue.
            if (chunkMesh == null || chunkMesh.indices.Count == 0|| chunkMesh.unsmoothedNormals.Count == 0 || chunkMesh.vertices.Count == 0) {
                return false;
            }
            Vector2i vectXZ = new Vector2i(chunkPos.x, chunkPos.z);

            Dictionary<int, CMeshData> yDic = GetYDic(vectXZ);
            if (yDic == null || !yDic.ContainsKey(chunkPos.y)) {
                return false;
            }
            // The simplified copy is attached to the existing entry, so the full mesh remains the
            // entry and GetMeshData with isLow set picks up this copy.
            ChunkMesh simplifyChunkMesh = SimplifyMesh.GetInstance().Simplify(chunkMesh, m_iLodLevel, m_curCurvature);
            CMeshData lowMeshData = CMeshDataObjectCreator.Create(chunkPos, simplifyChunkMesh);
            CMeshData meshData = yDic[chunkPos.y];
            meshData.lowMeshData = lowMeshData;
            yDic[chunkPos.y] = meshData;
            return true;
        }

        /// <summary>
        /// 获取生成周边低模的处理方法
        /// </summary>
        public System.Action GetLowMeshAction() {
            // Returning null lets a caller skip scheduling work when nothing is queued.
            if (_peripherLowMeshDatas.Count == 0) {
                return null;
            }
            return CreateLowMeshAction;
        }

        /// <summary>
        /// Handles at most three queued meshes per call, in dictionary enumeration order, so a
        /// queue of 7 needs three calls (3, 3, then 1).
        /// </summary>
        public   void CreateLowMeshAction()
        {
           
                if (_peripherLowMeshDatas.Count == 0)
                {
                    return;
                }
                int count = 3;
                int curCount = 0;
                // Keys are collected here and removed after the loop, because removing from a
                // Dictionary during foreach throws InvalidOperationException.
                List<Vector3i> _sourceLst = new List<Vector3i>();
                foreach (KeyValuePair<Vector3i, ChunkMesh> lst in _peripherLowMeshDatas)
                {
                    Vector3i key = lst.Key;
                    ChunkMesh value = lst.Value;
                    // The return value is not checked, so a position whose mesh is empty or that
                    // has no stored entry is still dropped from the queue and gets no low mesh.
                    AddLowMeshData(key, value);
                    _sourceLst.Add(key);
                    curCount++;
                    if (curCount >= count)
                    {
                        break;
                    }
                }
                foreach (Vector3i vect in _sourceLst)
                {
                    RemoveNeedPeripherLodMeshdata(vect);
                }
            
        }
        /// <summary>
        /// 增加周边低模数据
        /// </summary>
        /// <param name="chunkPos"></param>
        /// <param name="chunkMesh"></param>
        private void AddNeedPeripherLodMeshdata(Vector3i chunkPos, ChunkMesh chunkMesh)
        {
            // A newer mesh for the same position overwrites the queued one, so only the latest
            // mesh for a chunk is simplified.
            if (!_peripherLowMeshDatas.ContainsKey(chunkPos))
            {
                _peripherLowMeshDatas.Add(chunkPos, chunkMesh);
            }
            else {
                _peripherLowMeshDatas[chunkPos] =chunkMesh;
            }
        }
        /// <summary>
        /// 删除周边低模数据
        /// </summary>
        /// <param name="chunkPos"></param>
        private void RemoveNeedPeripherLodMeshdata(Vector3i chunkPos)
        {
            // Removing a position that is not queued does nothing.
            if (_peripherLowMeshDatas.ContainsKey(chunkPos))
            {
                _peripherLowMeshDatas.Remove(chunkPos);
            }
        }

        /// <summary>
        /// Removes one Y entry only; the XZ column stays in the outer dictionary even when it
        /// becomes empty.
        /// </summary>
        private void delMeshData(Vector3i chunkPos)
        {
            Vector2i vectXZ = new Vector2i(chunkPos.x, chunkPos.z);

            Dictionary<int, CMeshData> yDic = GetYDic(vectXZ);
            if (yDic == null || !yDic.ContainsKey(chunkPos.y))
            {
                return;
            }
            yDic.Remove(chunkPos.y);
        }



        /// <summary>
        /// Inserts or replaces the full-detail entry for a chunk and returns the new wrapper. The
        /// new wrapper takes the place of the old one, including any lowMeshData the old one held.
        /// Until CreateLowMeshAction handles the queued mesh, GetMeshData with isLow set falls back
        /// to whatever usable low mesh the new wrapper has, or else to the full mesh.
        /// </summary>
        internal CMeshData ChangeMeshData(Vector3i chunkPos, ChunkMesh chunkMesh)
        {
            CMeshData meshData = CMeshDataObjectCreator.Create(chunkPos, chunkMesh);
            // Queuing before storing is harmless, because AddLowMeshData runs later from
            // CreateLowMeshAction and looks the entry up at that time.
            if (m_isNeedLod) {
                if (chunkMesh != null
                   && chunkMesh.vertices.Count != 0
                   && chunkMesh.indices.Count != 0
                   && chunkMesh.unsmoothedNormals.Count != 0) {
                    AddNeedPeripherLodMeshdata(chunkPos, chunkMesh);
                }
            }
            Vector2i vectXZ = new Vector2i(chunkPos.x, chunkPos.z);

            Dictionary<int, CMeshData> yDic = GetYDic(vectXZ);
            // Three cases: with no column, the column is created holding this entry; with a column
            // but no entry at this Y, the entry is added; otherwise the existing entry is
            // overwritten. All three return the same new wrapper.
            if (yDic == null || !yDic.ContainsKey(chunkPos.y))
            {
                if (yDic == null)
                {
                    yDic = new Dictionary<int, CMeshData>();
                    yDic.Add(chunkPos.y, meshData);
                    m_ChunkMeshDataManagerObj.Add(vectXZ, yDic);
                    return meshData;
                }
                if (!yDic.ContainsKey(chunkPos.y))
                {
                    yDic.Add(chunkPos.y, meshData);
                    return meshData;
                }
            }
            else
            {
                yDic[chunkPos.y] = meshData;
            }
            return meshData;
        }

        /// <summary>
        /// ChangeMeshData执行过了,可以用此获得低模数据
        /// </summary>
        /// <param name="chunkPos"></param>
        /// <param name="chunkMesh"></param>
        internal void CheckAndAddNeedPeripherLodMeshdata(Vector3i chunkPos, ChunkMesh chunkMesh)
        {
            if (m_isNeedLod)
            {
                if (chunkMesh != null
                   && chunkMesh.vertices.Count != 0
                   && chunkMesh.indices.Count != 0
                   && chunkMesh.unsmoothedNormals.Count != 0)
                {
                    AddNeedPeripherLodMeshdata(chunkPos, chunkMesh);
                }
            }
        }

        /// <summary>
        /// Returns true only when a stored entry at this exact position was removed. Templates are
        /// not touched, so a boundary cell resolves to its template copy again in GetMeshData. A
        /// mesh still queued for the position is later dropped, because AddLowMeshData finds no
        /// entry.
        /// </summary>
        internal bool DelMeshData(Vector3i chunkPos)
        {

            Vector2i vectXZ = new Vector2i(chunkPos.x, chunkPos.z);

            Dictionary<int, CMeshData> yDic = GetYDic(vectXZ);
            if (yDic == null)
            {
                return false;
            }
            return yDic.Remove(chunkPos.y);
        }



        /// <summary>
        /// 根据Key查找MeshData
        /// </summary>
        /// <param name="chunkPos"></param>
        internal CMeshData GetMeshData(Vector3i chunkPos,bool isLow=false)
        {
            CMeshData meshdata = null;
            Vector2i vectXZ = new Vector2i(chunkPos.x, chunkPos.z);

            Dictionary<int, CMeshData> yDic = GetYDic(vectXZ);


            // With no stored entry, the answer comes from the boundary templates. It is null for
            // Inside cells or when no template exists for the class, and a translated copy
            // otherwise.
            if (yDic == null || !yDic.ContainsKey(chunkPos.y))
            {
                meshdata =  GetInitMeshData(chunkPos,isLow);
            }
            else
            {
                meshdata = yDic[chunkPos.y];
                // The low mesh is used only when it exists and has triangles, vertices and
                // normals. Otherwise the full entry is returned even though isLow was requested.
                if (isLow)
                {
                    if (meshdata.lowMeshData != null  && meshdata.lowMeshData.meshTrianges.Count != 0 && meshdata.lowMeshData.meshVertices.Count != 0 && meshdata.lowMeshData.meshNormals.Count != 0)
                    {
                        meshdata = meshdata.lowMeshData;
                    }
                }
            }       
            return meshdata;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made by the caller change what this
        /// manager stores.
        /// </summary>
        public Dictionary<Vector2i, Dictionary<int, CMeshData>> GetAllDicMeshData()
        {
            return m_ChunkMeshDataManagerObj;
        }

        #region "内部工具方法"

        /// <summary>
        /// Null means no column exists for this XZ; callers treat that the same as a missing Y.
        /// </summary>
        private Dictionary<int, CMeshData> GetYDic(Vector2i vectXZ)
        {
            if (!m_ChunkMeshDataManagerObj.ContainsKey(vectXZ))
            {
                return null;
            }
            return m_ChunkMeshDataManagerObj[vectXZ];
        }

        #endregion

        /// <summary>
        /// 返回 x轴,z 轴 上并且指定lod的mesh数据列表
        /// </summary>
        /// <param name="vectXZ">chunk Position</param>
        /// <param name="isLod">lod</param>
        /// <returns></returns>
        internal List<CMeshData> GetMeshDataByXZ(Vector2i vectXZ, bool isLod=false)
        {
            List<CMeshData> meshData = new List<CMeshData>();
            Dictionary<Vector3i,CMeshData> result = new Dictionary<Vector3i, CMeshData>();
            //得到底图数据
            Vector3i vect3i = Vector3i.zero;
            // Template copies come first. For a column with minX < x < maxX and minZ < z < maxZ,
            // only y = minY (Buttom) and y = maxY (Surface) are boundary cells, so bounds 0..4
            // give at most two templates. A column on the x = minX face gets five: ButtomLeft,
            // three Left, and SurfaceLeft. As a side effect, these lookups fill the template
            // cache.
            for (int y = m_minY; y <= m_maxY; y++)
            {
                vect3i.Set(vectXZ.x,y,vectXZ.y);
                CMeshData tempMesh = GetInitMeshData(vect3i, isLow: isLod);
                if (tempMesh != null) {
                    result.Add(vect3i,tempMesh);
                }
            }
            //得到生成网格数据
            Dictionary<int, CMeshData> yDic = GetYDic(vectXZ);
            if (yDic != null)
            {
                foreach (KeyValuePair<int, CMeshData> yKeyvalue in yDic)
                {
                    CMeshData temp = yKeyvalue.Value;
                    if (isLod)
                    {
                        // Same usability test as in GetMeshData: a low mesh missing triangles,
                        // vertices or normals is ignored and the full entry is used.
                        if (temp.lowMeshData != null &&temp.lowMeshData.  meshTrianges.Count != 0 && temp.lowMeshData.meshVertices.Count != 0 && temp.lowMeshData.meshNormals.Count != 0)
                        {
                            temp = temp.lowMeshData;
                        }
                    }
                    if (temp != null) {
                        // Stored entries overwrite templates that have the same vect3iPosition, so
                        // a chunk with real data replaces its template copy in the result.
                        result[temp.vect3iPosition] = temp;
                    }
                }
            }

            // The list follows the dictionary's enumeration order, not ascending y.
            foreach (KeyValuePair<Vector3i, CMeshData> pair in result) {
                meshData.Add(pair.Value);
            }
            return meshData;
        }


        /// <summary>
        /// 初始化顶底数据
        /// </summary>
        /// <param name="position"></param>
        /// <param name="isLow"></param>
        /// <returns></returns>
        internal CMeshData GetInitMeshData(Vector3i position,bool isLow =false)
        {
            MAPPOSITION mapPosition = CheckPosition(position);
            // Cells strictly inside the box and cells outside it are both classed Inside, so
            // neither gets a template.
            if (mapPosition == MAPPOSITION.Inside)
            {
                return null;
            }
            if (!m_initMeshDataObj.ContainsKey(mapPosition))
            {
                return null;
            }
            // On a cache hit, the copy made earlier for this exact position is returned, or its
            // low copy, so repeated lookups share one object.
            if (m_alreadyCreateInitMeshData.ContainsKey(position)) {
                return isLow ? m_alreadyCreateInitMeshData[position].lowMeshData : m_alreadyCreateInitMeshData[position];
            }
            // Lists are copied rather than shared, so later edits to a copy do not reach the
            // template. Normals and triangle indices are copied unchanged because a pure
            // translation keeps directions and vertex order.
            CMeshData meshData = m_initMeshDataObj[mapPosition];
            CMeshData newMeshData  = new CMeshData();
            newMeshData.lstBlendFactors.AddRange(meshData.lstBlendFactors);
            newMeshData.lstTextureIndex.AddRange(meshData.lstTextureIndex);
            newMeshData.meshNormals.AddRange(meshData.meshNormals);
            newMeshData.meshTrianges.AddRange(meshData.meshTrianges);
            newMeshData.needMatNumber = meshData.needMatNumber;

            // Vertices are shifted by the world-space difference between the template's chunk and
            // the requested chunk. If those world positions were (0,0,0) and (48,0,0), a template
            // vertex at (3,5,7) becomes (51,5,7).
            Vector3 worldPos = VoxelMap.ChunkPosToWorldPos(meshData.vect3iPosition);
            Vector3 needPos = VoxelMap.ChunkPosToWorldPos(position);
            float offsetX = needPos.x - worldPos.x;
            float offsetY = needPos.y - worldPos.y;
            float offsetZ = needPos.z - worldPos.z;

            foreach (Vector3  vect3 in  meshData.meshVertices)
            {
                Vector3 vect3tempResult = new Vector3(vect3.x +offsetX, vect3.y + offsetY, vect3.z + offsetZ);
                newMeshData.meshVertices.Add(vect3tempResult);
            }

            newMeshData.vect3iPosition = position;
            // The low copy is translated the same way from its own vect3iPosition. This step needs
            // the template's lowMeshData to be non-null, which InitInitMeshData always provides.
            CMeshData newMeshDataLow = new CMeshData();
            newMeshDataLow.lstBlendFactors.AddRange(meshData.lowMeshData.lstBlendFactors);
            newMeshDataLow.lstTextureIndex.AddRange(meshData.lowMeshData.lstTextureIndex);
            newMeshDataLow.meshNormals.AddRange(meshData.lowMeshData.meshNormals);
            newMeshDataLow.meshTrianges.AddRange(meshData.lowMeshData.meshTrianges);
            newMeshDataLow.vect3iPosition = position;
            newMeshDataLow.needMatNumber = meshData.lowMeshData.needMatNumber;

            worldPos = VoxelMap.ChunkPosToWorldPos(meshData.lowMeshData.vect3iPosition);
            needPos = VoxelMap.ChunkPosToWorldPos(position);
            offsetX = needPos.x - worldPos.x;
            offsetY = needPos.y - worldPos.y;
            offsetZ = needPos.z - worldPos.z;

            foreach (Vector3 vect3 in meshData.lowMeshData.meshVertices)
            {
                Vector3 vect3tempResult = new Vector3(vect3.x + offsetX, vect3.y + offsetY, vect3.z + offsetZ);
                newMeshDataLow.meshVertices.Add(vect3tempResult);
            }
            newMeshData.lowMeshData = newMeshDataLow;
            // The copy is cached only after both versions are built, so an exception above leaves
            // no half-built cache entry.
            m_alreadyCreateInitMeshData.Add(position,newMeshData);
            return isLow ? newMeshDataLow : newMeshData;
        }

        /// <summary>
        /// Registers the template for one class and marks the manager as initialised.
        /// Dictionary.Add throws if that class already has a template, so templates can only be
        /// replaced after Clear, which also empties the cache of translated copies.
        /// </summary>
        internal void AddInitMeshData(MAPPOSITION mapPosition,CMeshData meshData)
        {
            m_isInit = true;
            m_initMeshDataObj.Add(mapPosition, meshData);
        }

        /// <summary>
        /// Returns the live template dictionary, not a copy.
        /// </summary>
        internal Dictionary<CChunkMashDataManager.MAPPOSITION, CMeshData> GetAllDicInitMeshData()
        {
            return m_initMeshDataObj;
        }



        /// <summary>
        /// Classifies a chunk index against the bounds box by testing, per axis, whether it equals
        /// min, equals max or lies strictly between them. Y picks the layer, X picks Left or Right,
        /// and Z picks Up (maxZ) or Down (minZ). With bounds 0..4 on every axis: (2,4,2) is
        /// Surface, (4,4,4) is SurfaceUpRight, (0,2,4) is UpLeft, (2,2,2) is Inside, and (5,4,2),
        /// which lies outside the box, is also Inside.
        /// </summary>
        private MAPPOSITION CheckPosition(Vector3i position)
        {
            int xIndex = position.x;
            int yIndex = position.y;
            int zIndex = position.z;


            // While min and max differ on every axis, each cell fits at most one test, so the
            // order of the tests does not matter. If they are equal on an axis, a cell can match
            // several tests and the first one listed wins.
            if (m_maxX > xIndex && m_minX < xIndex && m_maxY == yIndex && m_maxZ > zIndex && m_minZ < zIndex)
            {
                return MAPPOSITION.Surface;
            }
            if (xIndex == m_maxX && yIndex == m_maxY && zIndex == m_maxZ)
            {
                return MAPPOSITION.SurfaceUpRight;
            }
            if (xIndex == m_minX && yIndex == m_maxY && zIndex == m_maxZ)
            {
                return MAPPOSITION.SurfaceUpLeft;
            }
            if (xIndex == m_minX && yIndex == m_maxY && zIndex == m_minZ)
            {
                return MAPPOSITION.SurfaceDownLeft;
            }

            if (xIndex == m_maxX && yIndex == m_maxY && zIndex == m_minZ)
            {
                return MAPPOSITION.SurfaceDownRight;
            }
            if (m_maxX > xIndex && m_minX < xIndex && yIndex == m_maxY && zIndex == m_maxZ)
            {
                return MAPPOSITION.SurfaceUp;
            }
            if (m_maxX > xIndex && m_minX < xIndex && yIndex == m_maxY && zIndex == m_minZ)
            {
                return MAPPOSITION.SurfaceDown;
            }
            if (xIndex == m_minX && yIndex == m_maxY && m_maxZ > zIndex && m_minZ < zIndex)
            {
                return MAPPOSITION.SurfaceLeft;
            }
            if (xIndex == m_maxX && yIndex == m_maxY && m_maxZ > zIndex && m_minZ < zIndex)
            {
                return MAPPOSITION.SurfaceRight;
            }
            if (m_maxX > xIndex && m_minX < xIndex && m_maxY > yIndex && m_minY < yIndex && zIndex == m_maxZ)
            {
                return MAPPOSITION.Up;
            }
            if (m_maxX > xIndex && m_minX < xIndex && m_maxY > yIndex && m_minY < yIndex && zIndex == m_minZ)
            {
                return MAPPOSITION.Down;
            }
            if (xIndex == m_minX && m_maxY > yIndex && m_minY < yIndex && m_maxZ > zIndex && m_minZ < zIndex)
            {
                return MAPPOSITION.Left;
            }
            if (xIndex == m_maxX && m_maxY > yIndex && m_minY < yIndex && m_maxZ > zIndex && m_minZ < zIndex)
            {
                return MAPPOSITION.Right;
            }
            if (m_maxX == xIndex && m_maxY > yIndex && m_minY < yIndex && zIndex == m_maxZ)
            {
                return MAPPOSITION.UpRight;
            }
            if (m_minX == xIndex && m_maxY > yIndex && m_minY < yIndex && zIndex == m_maxZ)
            {
                return MAPPOSITION.UpLeft;
            }
            if (m_maxX == xIndex && m_maxY > yIndex && m_minY < yIndex && zIndex == m_minZ)
            {
                return MAPPOSITION.DownRight;
            }
            if (m_minX == xIndex && m_maxY > yIndex && m_minY < yIndex && zIndex == m_minZ)
            {
                return MAPPOSITION.DownLeft;
            }
            if (m_maxX > xIndex && m_minX < xIndex && m_minY == yIndex && m_maxZ > zIndex && m_minZ < zIndex)
            {
                return MAPPOSITION.Buttom;
            }
            if (m_maxX > xIndex && m_minX < xIndex && m_minY == yIndex && m_maxZ == zIndex)
            {
                return MAPPOSITION.ButtomUp;
            }
            if (m_maxX > xIndex && m_minX < xIndex && m_minY == yIndex && m_minZ == zIndex)
            {
                return MAPPOSITION.ButtomDown;
            }
            if (m_minX == xIndex && m_minY == yIndex && m_maxZ > zIndex && m_minZ < zIndex)
            {
                return MAPPOSITION.ButtomLeft;
            }
            if (m_maxX == xIndex && m_minY == yIndex && m_maxZ > zIndex && m_minZ < zIndex)
            {
                return MAPPOSITION.ButtomRight;
            }
            if (m_maxX == xIndex && m_minY == yIndex && m_maxZ == zIndex)
            {
                return MAPPOSITION.ButtomUpRight;
            }
            if (m_minX == xIndex && m_minY == yIndex && m_maxZ == zIndex)
            {
                return MAPPOSITION.ButtomUpLeft;
            }
            if (m_maxX == xIndex && m_minY == yIndex && m_minZ == zIndex)
            {
                return MAPPOSITION.ButtomDownRight;
            }
            if (m_minX == xIndex && m_minY == yIndex && m_minZ == zIndex)
            {
                return MAPPOSITION.ButtomDownLeft;
            }
            // Reached for cells strictly inside the box on all three axes and for any cell outside
            // it.
            return MAPPOSITION.Inside;

        }


        /// <summary>
        /// 底图模块所处的位置
        /// </summary>
        public enum  MAPPOSITION
        {
           //处在表面上面 中间
            Surface,

            /// <summary>
            /// z equals maxZ with x and y strictly inside: the middle of the face on the maxZ side.
            /// </summary>
            Up,

            /// <summary>
            /// z equals minZ with x and y strictly inside.
            /// </summary>
            Down,

            /// <summary>
            /// x equals minX with y and z strictly inside.
            /// </summary>
            Left,

            /// <summary>
            /// x equals maxX with y and z strictly inside.
            /// </summary>
            Right,

            /// <summary>
            /// y equals maxY, z equals maxZ, and x is strictly inside: a top edge.
            /// </summary>
            SurfaceUp,

            /// <summary>
            /// y equals maxY, z equals minZ, and x is strictly inside.
            /// </summary>
            SurfaceDown,

            /// <summary>
            /// y equals maxY, x equals minX, and z is strictly inside.
            /// </summary>
            SurfaceLeft,

            /// <summary>
            /// y equals maxY, x equals maxX, and z is strictly inside.
            /// </summary>
            SurfaceRight,

            /// <summary>
            /// x equals maxX, z equals maxZ, and y is strictly inside: a vertical edge.
            /// </summary>
            UpRight,

            /// <summary>
            /// x equals minX, z equals maxZ, and y is strictly inside.
            /// </summary>
            UpLeft,

            /// <summary>
            /// x equals maxX, z equals minZ, and y is strictly inside.
            /// </summary>
            DownRight,
             
            /// <summary>
            /// x equals minX, z equals minZ, and y is strictly inside.
            /// </summary>
            DownLeft,

            //处于Surface右前角
            SurfaceUpRight,

             //处于Surface左前角
            SurfaceUpLeft,
            
            //处于Surface右后角
            SurfaceDownRight,
 
            //处于Surface左后角
            SurfaceDownLeft,
           
            //不在以上任何之内
            Inside,

            //下边上面中间
            Buttom,

            //处在底部 上
            ButtomUp,

            //处在底部 下
            ButtomDown,

             //底部 左
            ButtomLeft,

            //底部 右
            ButtomRight,

            //处于底部右上角
            ButtomUpRight,

            //处于底部坐上
            ButtomUpLeft,

            //处于底部右下
            ButtomDownRight,
            
            //处于底部左下
            ButtomDownLeft,
        }
    }
}
