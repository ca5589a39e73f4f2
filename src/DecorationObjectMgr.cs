/*
 * Keeps every placed terrain decoration filed in three matching indexes: a list per template guid,
 * a spatial tree (a quadtree for height-map terrain, an octree otherwise) and a set per area of
 * 8×8 chunks. Merged per-area batches and user-made groups are kept beside these indexes. Loading
 * registers one callback per template, which either adds each placement as its own decoration or
 * folds same-template placements of an area into one batch. Each update works out which areas
 * enter or leave the square around the terrain center. It runs all queued hides at once, then runs
 * shows within a small time budget and leaves the rest queued. Show-all mode also keeps
 * collider-bearing decorations visible everywhere.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 装饰物Mgr
    /// </summary>
    internal class DecorationObjectMgr
    {
        #region Fields
        /// <summary>
        /// 装饰物Octree(或Quadtree，按不同的地图类型实现)，用于地图生成过程中快速检索地图范围内的装饰物数据
        /// </summary>
        private IDecorationTree _decorationOctree;
        /// <summary>
        /// 装饰物父级
        /// </summary>
        protected Transform _decorationObjectParent;
        /// <summary>
        /// Second root, besides the decoration parent, under which GetDecorationRootByChild looks
        /// for a picked object's top-level node.
        /// </summary>
        private Transform combinedDecorationObjectParent;
        /// <summary>
        /// 装饰物ID
        /// </summary>
        protected int _idSequence = 0;
        /// <summary>
        /// Shifting a chunk coordinate right by this many bits gives its area coordinate, so one
        /// area spans 8 chunks per axis; the shift floors, so chunk -1 falls in area -1 rather than
        /// 0.
        /// </summary>
        public const int SizeChunkBITSInADecorationArea = 3; // 2^3=8
        /// <summary>
        /// World-space edge of one area: 8 chunks times the blocks per chunk axis times the block
        /// size, matching the 8-chunk span of the shift above; the product is truncated to int.
        /// </summary>
        private int SizePerArea = (int)(8f * VoxelMap.BlockSize * VoxelMap.BlockNumPerAxisInAChunk);
        /// <summary>
        /// 装饰物词典<装饰物guid, 装饰物列表>
        /// </summary>
        private readonly Dictionary<string, List<DecorationObject>> _dictDecorationObject = new Dictionary<string, List<DecorationObject>>();
        /// <summary>
        /// 已使用的装饰物列表
        /// </summary>
        private readonly List<DecInfo> _usedDecorationObject = new List<DecInfo>();
        /// <summary>
        /// 组合装饰图
        /// </summary>
        private readonly Dictionary<int, List<DecorationObject>> m_ditCombinateDec = new Dictionary<int, List<DecorationObject>>();
        /// <summary>
        /// 当前展示区域
        /// </summary>
        private readonly HashSet<Vector2i> currentShowAreas = new HashSet<Vector2i>();
        /// <summary>
        /// 装饰物区域词典,用于加速在区域内的装饰物生成与删除,注意:需根据chunk的个数来增大decorationArea的大小,以减小Vector2i的数量
        /// </summary>
        private readonly Dictionary<Vector2i, HashSet<DecorationObject>> m_dicAreaObject = new Dictionary<Vector2i, HashSet<DecorationObject>>();
        /// <summary>
        /// 大装饰物词典
        /// </summary>
        private readonly Dictionary<Vector2i, HashSet<DecorationObject>> m_BigDecorationDict = new Dictionary<Vector2i, HashSet<DecorationObject>>();
        /// <summary>
        /// 大装饰物guid判断
        /// </summary>
        private readonly Dictionary<string, bool> guidToBigDecorationFlag = new Dictionary<string, bool>();
        /// <summary>
        /// 生成队列批量处理时间
        /// </summary>
        private float _AllQueueProcessTime = 0.01f;
        /// <summary>
        /// 生成队列
        /// </summary>
        private readonly  Queue<Action> _lstActQueue = new Queue<Action>();
        /// <summary>
        /// 回收Action序列
        /// </summary>
        private readonly HashSet<Action> _lstReleaseAct = new HashSet<Action>();
        /// <summary>
        /// 当前区域位置
        /// </summary>
        private Vector2i currentAreaPos = Vector2i.zero;
        /// <summary>
        /// 当前视角位置
        /// </summary>
        private Vector3 currentViewPos = Vector3.zero;
        private Vector2 viewPos = Vector2.zero;
        /// <summary>
        /// 待回收的区域
        /// </summary>
        private readonly HashSet<Vector2i> releasAreas = new HashSet<Vector2i>();
        #endregion
        #region Properties
        /// <summary>
        /// 包含本地装饰物标记
        /// </summary>
        private bool _hasUseLocalDecoration = false;
        /// <summary>
        /// 是否包含本地装饰物
        /// </summary>
        public bool HasUseLocalDecoration
        {
            // Becomes true the first time the auto-numbered AddDecoration meets a guid the
            // template manager reports as local; no shown member sets it back to false, Clear
            // included.
            get { return _hasUseLocalDecoration; }
        }
        /// <summary>
        /// 可视距离
        /// </summary>
        private int _viewLength = 1;
        /// <summary>
        /// 可视距离
        /// </summary>
        public int _ViewLength { get { return _viewLength; } set { _viewLength = value; } }
        /// <summary>
        /// 矩阵改变标记
        /// </summary>
        private bool _isMatrixChanged = false;
        /// <summary>
        /// 显示所有装饰物标记
        /// </summary>
        private bool isShowAllDecorations = false;
        /// <summary>
        /// 显示全部装饰物标记
        /// </summary>
        public bool _IsShowAllDecorations { get { return isShowAllDecorations; } }
        /// <summary>
        /// 强制刷新显示
        /// </summary>
        private bool _forceUpdateView = false;
        /// <summary>
        /// 获取所有装饰物,类型为 List<GameObject>
        /// </summary>
        public Dictionary<string, List<DecorationObject>> AllDecorationObject
        {
            // Shallow copy: callers may add or remove keys freely, but the lists inside are the
            // same list objects the manager edits.
            get { return new Dictionary<string, List<DecorationObject>>(_dictDecorationObject); }
        }
        public Vector2i ChunkPosToDecorationAreaPos(Vector3i chunkPos)
        {
            Vector2i decorationAreaPos  = Vector2i.zero;
            // Chunk x and z become area x and y, and chunk height is ignored; chunk (17, any, -3)
            // gives area (2, -1).
            decorationAreaPos.x  = chunkPos.x >> SizeChunkBITSInADecorationArea;
            decorationAreaPos.y  = chunkPos.z >> SizeChunkBITSInADecorationArea;
            return decorationAreaPos;
        }

        /// <summary>
        /// 获取所有组合化的装饰物
        /// </summary>
        public Dictionary<int, List<DecorationObject>> AllCombinateDecorationObject
        {
            get
            {
                // Key-level copy of the group table; the member lists are still the ones the
                // manager edits.
                Dictionary<int, List<DecorationObject>> gObject = new Dictionary<int, List<DecorationObject>>(m_ditCombinateDec);
                return gObject;
            }
        }
        /// <summary>
        /// 获取所有未生成的装饰物
        /// </summary>
        public List<DecInfo> AllUsedDecorationObject
        {
            // Unlike the other collection properties, this hands out the live list, so caller
            // edits change the used-decoration record directly.
            get { return _usedDecorationObject; }
        }

        /// <summary>
        /// 可合并的装饰物列表
        /// </summary>
        protected readonly Dictionary<Vector2i, List<CombinedDecorationObject>> m_dicDecCombined = new Dictionary<Vector2i, List<CombinedDecorationObject>>();
        public Dictionary<Vector2i, List<CombinedDecorationObject>> DicDecCombined
        {
            // Key-level copy of the merged batches per area; each List<CombinedDecorationObject>
            // inside is still the live one.
            get { return new Dictionary<Vector2i, List<CombinedDecorationObject>>(m_dicDecCombined); }
        }
        #endregion
        #region Initialization
        public DecorationObjectMgr(Transform decorationObjectParent, Transform combinedDecorationObjectParent)
        {
            // Only the parents are stored here; Init must run before any add, remove or bounds
            // query, since they all go through the tree that Init builds.
            _decorationObjectParent = decorationObjectParent;
            this.combinedDecorationObjectParent = combinedDecorationObjectParent;

        }
        /// <summary>
        /// 初始化装饰物八叉树
        /// </summary>
        /// <param name="mapSize">地图尺寸(边长)</param>
        /// <param name="mapCenter">地图中心</param> 
        /// <param name="terrainType">地形类型(HeightMap_Terrain为四叉树，VoxelTerrain为八叉树) </param> 
        public void Init(float mapSize, Vector3 mapCenter,   TerrainType terrainType)
        {
            // Height-map terrain gets a quadtree; every other terrain type, voxel included, gets
            // an octree, both built from the map edge length and center.
            if (terrainType == TerrainType.HeightMap_Terrain)
            {
                _decorationOctree = new DecorationQuadtree(mapSize, mapCenter);
            }
            else
            {
                _decorationOctree = new DecorationOctree(mapSize, mapCenter);
            } 
        }
        /// <summary>
        /// 开始加载装饰物。
        /// </summary>
        /// <param name="serialiableDec"></param>
        /// <param name="onStartLoadCompleted"></param>
        internal void StartLoadDecoration(DecorationInfo serialiableDec, TerrainMap terrainMap)
        {
            // The runtime mode is read once, before any callback fires, while
            // forceCombineDecorations is read when each callback runs, so a later
            // SetForceCombineDecorations still affects templates that finish loading afterwards.
            RuntimeMode runtimeMode = TerrainMap.GetInstance().GetMapRunTimeMode();
            ///装饰物加载时候的加载顺序可能与配置文件的该表一致，故定义该变量查看当前加载的装饰物是否是配置文件中的最后一个装饰物
            int decorationLoadedIndex = 0;
            {
                // Walks the guid list by index and reads templateInfoList at the same index, so
                // both lists must line up entry for entry.
                for (int i = 0; i < serialiableDec.decorationGuidList.Count; i++)
                {
                    //读取当前装饰物所在的装饰表
                    List<DecPlaceInfo> serialiableDecs = serialiableDec.templateInfoList[i].decorationPlaceInfoList;
                    //注册装饰物资源加载结束的回调
                    DecorationTemplateMgr.GetInstance().AddTemplateForCore(serialiableDec.decorationGuidList[i],
                        (obj, resourceId) =>
                        {
                            // Unity's overloaded null check: if the terrain map object is gone,
                            // the callback returns before the loaded counter moves.
                            if (!terrainMap)
                            {
                                return;
                            }
                            ///查看当前加载的装饰物是不是配置文件中的最后一个装饰物，
                            ///如果是则装饰物加载结束，开始处理之前塞入队列的装饰物，
                            ///每帧处理一定数目的装饰物，将每个装饰物注册到八叉树上，以便于查询和剔除。
                            decorationLoadedIndex++;
                            // The counter is shared by all callbacks from this call; with three
                            // guids, whichever callback arrives third triggers ForceUpdateView,
                            // even if its template came back null, because counting happens before
                            // the null check.
                            if (decorationLoadedIndex == serialiableDec.decorationGuidList.Count)
                            {
                                //所有装饰物加载完毕，强制刷新显示
                                ForceUpdateView();
                            }
                            if (null == obj || this == null)
                            {
                                return;
                            }
                            // Templates with a Tree or LODGroup anywhere in their hierarchy are
                            // never merged.
                            bool canCombine = IsCanCombine(obj);
                            // Decorations are created at once only in show-all mode and only when
                            // the template has a collider; all others wait for the view pass to
                            // show them.
                            bool show = _IsShowAllDecorations && IsBigDecoration(obj);
                            // Placements stay individual when the template can't merge, or when
                            // merging isn't forced and the map isn't in Play mode; batching
                            // happens only for combinable templates in Play mode or with forcing
                            // on.
                            if (!canCombine || (!forceCombineDecorations && runtimeMode != RuntimeMode.Play))//为true时禁止批量化
                            {
                                foreach (DecPlaceInfo decInfo in serialiableDecs)
                                {
                                    // OnDeserialized runs on each saved entry before it is wrapped
                                    // in a DecorationPlaceInfo, in both branches.
                                    decInfo.OnDeserialized();
                                    DecorationObject deco = AddDecoration(new DecorationPlaceInfo(decInfo), resourceId, decInfo.isMainMaterial, show);
                                    // Group ids 0 and -1 both mean no group; any other id
                                    // re-creates or extends that group with the new decoration,
                                    // which is how saved groups are rebuilt on load.
                                    if (decInfo.nCombateId != -1 && decInfo.nCombateId != 0)
                                    {
                                        AddCombateDecorationByIdex(deco, decInfo.nCombateId);
                                    }
                                }
                            }
                            else
                            {
                                foreach (DecPlaceInfo decInfo in serialiableDecs)
                                {
                                    decInfo.OnDeserialized();
                                    // These placements go only into the per-area merged batches,
                                    // not into the tree, the guid lists or the area index, so id
                                    // and object lookups don't see them.
                                    CollectDecorations(new DecorationPlaceInfo(decInfo), resourceId, obj);
                                }
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Groups placements by area and template: the first placement of a guid in an area seeds a
        /// new CombinedDecorationObject around a fresh DecorationObject, and later ones are
        /// appended as place infos only.
        /// </summary>
        public void CollectDecorations(DecorationPlaceInfo placeInfo, string guid, GameObject obj)
        {
            Vector3i chunkPos = VoxelMap.BlockPosToChunkPos(VoxelMap.WorldPosToBlockPosFloor(placeInfo.Position));
            Vector2i decorationAreaPos = ChunkPosToDecorationAreaPos(chunkPos);
            // The counter moves on every call, even when the placement is only appended, and the
            // seed takes the already-incremented value, so the first seed after Clear gets id 1.
            _idSequence++;
            if (!m_dicDecCombined.ContainsKey(decorationAreaPos))
            {
                DecorationObject deObj = new DecorationObject(placeInfo, guid, _decorationObjectParent, _idSequence);
                m_dicDecCombined.Add(decorationAreaPos, new List<CombinedDecorationObject>());
                m_dicDecCombined[decorationAreaPos].Add(new CombinedDecorationObject(deObj));
            }
            else
            {
                bool added = false;
                // Linear search through the area's batches for one with the same template; this
                // method creates at most one batch per guid per area.
                for (int i = 0; i < m_dicDecCombined[decorationAreaPos].Count; i++)
                {
                    if (m_dicDecCombined[decorationAreaPos][i].IsTheSameDec(guid))
                    {
                        m_dicDecCombined[decorationAreaPos][i].AddDecObj(placeInfo);
                        added = true;
                        break;
                    }
                }
                if (!added)
                {
                    DecorationObject deObj = new DecorationObject(placeInfo, guid, _decorationObjectParent, _idSequence);
                    m_dicDecCombined[decorationAreaPos].Add(new CombinedDecorationObject(deObj));
                }
            }
        }

        /// <summary>
        /// Counts only decorations held in the guid lists; placements folded into merged batches
        /// are not included.
        /// </summary>
        public int GetDecorationCount()
        {
            int count = 0;
            foreach (var item in _dictDecorationObject)
            {
                if (null != item.Value)
                {
                    count += item.Value.Count;
                }
            }
            return count;
        }

        internal DecorationObject AddDecoration(DecorationPlaceInfo placeInfo
            , string templateGUID
            , int id
            )
        {
            if (string.IsNullOrEmpty(templateGUID))
            {
                return null;
            }
            // GetDecoration is a linear scan of every list. If the id is taken, the call falls
            // back to the auto-numbered overload, which drops the requested id and creates the
            // object immediately.
            if (GetDecoration(id) != null)
            {
                Debug.LogError("饰品id已经被使用,按递增方式增加饰品");
                return AddDecoration(placeInfo, templateGUID, false, true);
            }
            else
            {
                // The caller's id is used as given and _idSequence is left unchanged.
                DecorationObject deObj = new DecorationObject(placeInfo, templateGUID, _decorationObjectParent, id);
                AddDecoration(deObj, true);
                // A group that held a member with this id is rewritten to point at this new
                // instance instead.
                UpdateCombateDic(deObj, id);
                return deObj;
            }
        }
        /// <summary>
        /// 添加装饰物
        /// </summary>
        /// <param name="placeInfo">装饰物放置信息</param>
        /// <param name="templateGUID">装饰物Guid</param>
        /// <param name="isMainMaterialDecoration">是否主材质装饰物</param>
        /// <param name="show">是否立即生成</param>
        internal DecorationObject AddDecoration(DecorationPlaceInfo placeInfo
            , string templateGUID
            , bool isMainMaterialDecoration = false
            , bool show = true
            )
        {
            if (string.IsNullOrEmpty(templateGUID))
            {
                return null;
            }

            //如果转换失败则是本地装饰物,申明不在同一个组的装饰物不被合并
            if (!_hasUseLocalDecoration && DecorationTemplateMgr.GetInstance().IsLocalGuid(templateGUID))
            {
                _hasUseLocalDecoration = true;
            }
            // Post-increment: after Clear the first auto id is 0 and the counter becomes 1,
            // whereas CollectDecorations pre-increments.
            DecorationObject deObj = new DecorationObject(placeInfo, templateGUID, _decorationObjectParent, _idSequence++);
            if (isMainMaterialDecoration)
            {
                deObj.IsMainMaterialDecoration = true;
            }
            AddDecoration(deObj, show);
            return deObj;
        }

        /// <summary>
        /// 添加装饰物
        /// </summary>
        /// <param name="decoration">装饰物</param>
        /// <param name="show">是否立即生成</param>
        private void AddDecoration(DecorationObject decoration, bool show = true)
        {
            // With show false the entry is only registered; its GameObject is made later, by
            // ShowObject from the view pass or by another caller.
            if (show)
            {
                decoration.CreateObject();
            }
            // The entry goes into all three indexes: area set, spatial tree and guid list.
            // RemoveDecoration undoes the same three, so adds and removes must go through these
            // methods to keep them matched.
            AddAreaObject(decoration);
            _decorationOctree.Add(decoration);
            // Lists are created per guid on first use and stay in the dictionary, possibly empty,
            // after removals.
            if (!_dictDecorationObject.ContainsKey(decoration.Guid))
            {
                _dictDecorationObject[decoration.Guid] = new List<DecorationObject>();
            }
            _dictDecorationObject[decoration.Guid].Add(decoration);
        }
        /// <summary>
        /// 根据id修改装饰物位置
        /// </summary>
        /// <param name="id">装饰物guid</param>
        /// <param name="pos">装饰物位置</param>
        public void ModifyDecorationPositionById(int id, Vector3 pos)
        {
            // This overload leaves decorations whose GameObject has not been created yet where
            // they are, unlike ModifyDecorationPosition, which updates their data either way.
            DecorationObject deObj = GetDecoration(id);
            ModifyAreaObject(deObj);
            if (deObj == null || deObj.Object == null)
            {
                return;
            }
            // The tree entry is taken out before the new position is written and put back after,
            // so its place in the tree follows the new position.
            _decorationOctree.Remove(deObj);
            deObj.PlaceInfo.Position = pos;
            ModifyAreaObject(deObj);
            deObj.Object.transform.position = pos;
            _decorationOctree.Add(deObj);
        }
        /// <summary>
        /// 根据装饰物实例修改装饰物位置
        /// </summary>
        /// <param name="id">装饰物guid</param>
        /// <param name="pos">装饰物位置</param>
        public void ModifyDecorationPosition(DecorationObject decoration, Vector3 pos)
        {
            if (decoration != null)
            {
                _decorationOctree.Remove(decoration);
                decoration.PlaceInfo.Position = pos;
                // The area can no longer be derived from the old position once it has been
                // overwritten, which is why RemoveAreaObject scans every area to find the entry.
                ModifyAreaObject(decoration);
                // For decorations not yet created, only the stored place info changes here.
                if (decoration.Object != null)
                {
                    decoration.Object.transform.position = pos;
                }
                _decorationOctree.Add(decoration);
            }   
        }

        #region 更新装饰物位置

        /// <summary>
        /// 更新装饰物到地表位置
        /// </summary>
        public void UpateAllDecorationPos()
        {
            // Each list is copied first because a failed update calls RemoveDecoration, which
            // removes from this same list and would break a live enumeration. Keys are never
            // removed, so the outer dictionary can be enumerated directly.
            foreach (var item in _dictDecorationObject)
            {
                var decorations = new List<DecorationObject>(item.Value);
                foreach (var decoration in decorations)
                {
                    UpdateOneDecoration(decoration);
                }
            }
        }

        private bool UpdateOneDecoration(DecorationObject obj)
        {
            Vector3 pos = obj.PlaceInfo.Position;
            bool result = false;
            //四叉树地图中所有装饰物都沿Y轴
            if (TerrainMap.GetInstance().terrainType == TerrainType.Voxel_Terrain)
            {
                // Unity's Vector3 equality is approximate, so directions that are near straight up
                // or down after normalizing take the block-column search; any other direction uses
                // a physics ray.
                if (obj.PlaceInfo.RaycastDirection.normalized == Vector3.down || obj.PlaceInfo.RaycastDirection.normalized == Vector3.up)
                {
                    result = CalculateVertices(ref pos);
                }
                else
                {
                    RaycastHit rh;
                    // The ray starts 10 units behind the stored position along the raw direction
                    // (scaled by its length) and runs up to 1000 units, hitting only the voxel map
                    // and water layers; the hit point becomes the new position.
                    if (Physics.Raycast(pos - obj.PlaceInfo.RaycastDirection * 10f, obj.PlaceInfo.RaycastDirection.normalized, out rh, 1000f, LayerManager.Instance.GetMask(TerrainLayer.VoxelTerrain_Map, TerrainLayer.VoxelTerrain_Water)))
                    {
                        pos = rh.point;
                        result = true;
                    }                    
                }
            }
            else
            {
                // Height-map terrain always uses the terrain's own height lookup, whatever the
                // stored raycast direction.
                result = CalculateVerticesInHeightMap(ref pos);
            }
            if (result)
            {
                ModifyDecorationPosition(obj, pos);
                return true;
            }

            //根据需求写在这边，如果更新位置失败，尝试删除对象。
            RemoveDecoration(obj);
            // Returning false tells the batch overloads that this decoration has been destroyed
            // and unregistered.
            return false;
        }



        /// <summary>
        /// Updates every decoration the tree reports inside the bounds. Those that could not be
        /// placed, and have been removed, are returned; those that were moved are appended to
        /// m_existDec, which the caller must pass in non-null.
        /// </summary>
        public List<DecorationObject> UpdateDecorationPos(Bounds bd, ref List<DecorationObject> m_existDec)
        {
            List<DecorationObject> decs = new List<DecorationObject>();
            DecorationObject[] decObjs = GetInside(ref bd);
            int len = decObjs.Length;
            if (len > 0)
            {
                for (int i = 0; i < len; i++)
                {
                    if (!UpdateOneDecoration(decObjs[i]))
                    {
                        decs.Add(decObjs[i]);
                    }
                    else
                    {
                        m_existDec.Add(decObjs[i]);
                    }
                }
            }
            return decs;
        }

        /// <summary>
        /// Same split as the bounds overload, but over a caller-given list; the input list itself
        /// is not altered.
        /// </summary>
        public List<DecorationObject> UpdateDecorationPos(List<DecorationObject> Objs, ref List<DecorationObject> m_existDec)
        {
            List<DecorationObject> decs = new List<DecorationObject>();
            int len = Objs.Count;
            if (len > 0)
            {
                for (int i = 0; i < len; i++)
                {
                    if (!UpdateOneDecoration(Objs[i]))
                    {
                        decs.Add(Objs[i]);
                    }
                    else
                    {
                        m_existDec.Add(Objs[i]);
                    }
                }
            }
            return decs;
        }

        private bool CalculateVerticesInHeightMap(ref Vector3 Vertices)
        {
            HeightMapTerrain terrain = TerrainMap.GetInstance<HeightMapTerrain>();
            // Reads the terrain singleton through GetInstance<HeightMapTerrain>, so this path is
            // only meant for height-map maps.
            return terrain.CalculateVertices(ref Vertices);
        }
        private bool CalculateVertices(ref Vector3 Vertices)
        {
            // Only y is ever replaced: x and z of the input are kept on every success path, and on
            // failure the referenced value stays unchanged.
            Vector3i blockIdx = VoxelMap.WorldPosToBlockPosFloor(Vertices);
            Vector3i offset = VoxelMap.BlockPosToLocalBlockPos(blockIdx);
            Vector3i chunkIdx = VoxelMap.BlockPosToChunkPos(blockIdx);
           
            Vector3 resultOfThreadCalculate = Vector3.zero;
            // First try: the block that holds the point already has a surface vertex, so its
            // height is used directly.
            if (TerrainMap.GetInstance<VoxelTerrain>().GetBlockVertexPos(chunkIdx, offset, ref resultOfThreadCalculate))
            {
                Vertices = new Vector3(Vertices.x, resultOfThreadCalculate.y, Vertices.z);
                return true;
            }
           
            float isoValue = TerrainMap.GetInstance<VoxelTerrain>().GetBlockIsoValue(chunkIdx, offset);
            int yMin = TerrainMap.GetInstance<VoxelTerrain>().MinBY;
            int yMax = TerrainMap.GetInstance<VoxelTerrain>().MaxBY;
            // Positive iso value: the walk goes down one block at a time, starting below, until a
            // block with a negative value also yields a vertex; going below MinBY fails.
            if (isoValue > 0)
            {
                int n = 1;
                while(true)
                {
                    if (blockIdx.y - n < yMin)
                    {
                        return false;
                    }
                    else
                    {
                        Vector3i tempBlockIdx = new Vector3i(blockIdx.x, blockIdx.y - n, blockIdx.z);
                        offset = VoxelMap.BlockPosToLocalBlockPos(tempBlockIdx);
                        chunkIdx = VoxelMap.BlockPosToChunkPos(tempBlockIdx);
                        if (TerrainMap.GetInstance<VoxelTerrain>().GetBlockIsoValue(chunkIdx, offset) < 0)
                        {
                            if (TerrainMap.GetInstance<VoxelTerrain>().GetBlockVertexPos(chunkIdx, offset, ref resultOfThreadCalculate))
                            {
                                Vertices = new Vector3(Vertices.x, resultOfThreadCalculate.y, Vertices.z);
                                return true;
                            }
                        }
                        n++;
                    } 
                }
            }
            else
            {
                // Otherwise the walk starts three blocks below and moves up. At the first block
                // with a non-negative value, the vertex of the block right beneath it is used.
                // From block y 10 the checks start at 7; if 12 is the first non-negative, block 11
                // supplies the height. Going above MaxBY fails.
                const int minDistance = -3;
                int n = minDistance;
                while(true)
                {
                    if (blockIdx.y + n > yMax)
                    {
                        return false;
                    }
                    else
                    {
                        Vector3i tempBlockIdx = new Vector3i(blockIdx.x, blockIdx.y + n, blockIdx.z);
                        offset = VoxelMap.BlockPosToLocalBlockPos(tempBlockIdx);
                        chunkIdx = VoxelMap.BlockPosToChunkPos(tempBlockIdx);
                        // A non-negative block whose lower neighbour has no vertex does not end
                        // the walk; it carries on upward.
                        if (TerrainMap.GetInstance<VoxelTerrain>().GetBlockIsoValue(chunkIdx, offset) >= 0)
                        {
                            Vector3i tempBlockIdx2 = new Vector3i(blockIdx.x, blockIdx.y + n - 1, blockIdx.z);
                            Vector3i offset2 = VoxelMap.BlockPosToLocalBlockPos(tempBlockIdx2);
                            Vector3i chunkIdx2 = VoxelMap.BlockPosToChunkPos(tempBlockIdx2);
                            if (TerrainMap.GetInstance<VoxelTerrain>().GetBlockVertexPos(chunkIdx2, offset2,
                                ref resultOfThreadCalculate))
                            {
                                Vertices = new Vector3(Vertices.x, resultOfThreadCalculate.y, Vertices.z);
                                return true;
                            }
                        }
                        n++;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes position, local scale and rotation from the transform into the stored place info,
        /// then re-files the position through ModifyDecorationPosition; only the position is
        /// applied to the decoration's GameObject here.
        /// </summary>
        public void UpdateDecorationInfoByid(int id, Transform tran)
        {
            DecorationObject deObj = GetDecoration(id);
            if (deObj == null)
            {
                return;
            }
            Vector3 pos = tran.position;
            Vector3 scale = tran.localScale;
            Quaternion quate = tran.rotation;
            deObj.PlaceInfo.Position = pos;
            deObj.PlaceInfo.Scale = scale;
            deObj.PlaceInfo.Rotate = quate;
            ModifyDecorationPosition(deObj, pos);
        }

        /// <summary>
        /// 获取指定类型的装饰物
        /// </summary>
        /// <param name="guid">装饰物类型</param>
        /// <returns>数组装饰物</returns>
        public List<GameObject> GetDecorationByGuid(string guid)
        {
            // Scans every list and compares each entry's Guid; decorations not yet created add a
            // null entry to the result.
            var result = new List<GameObject>();
            foreach (var item in _dictDecorationObject)
            {
                foreach (DecorationObject deObj in item.Value)
                {
                    if (deObj.Guid == guid)
                    {
                        result.Add(deObj.Object);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 移除装饰物
        /// </summary>
        /// <param name="gameObject">装饰物对象</param>
        /// <returns>是否成功</returns>
        public bool RemoveDecoration(GameObject gameObject)
        {
            // Linear search of all lists; only the first decoration whose object matches is
            // removed.
            foreach (var item in _dictDecorationObject)
            {
                foreach (DecorationObject dec in item.Value)
                {
                    if (dec.Object == gameObject)
                    {
                        RemoveDecoration(dec);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 移除装饰物
        /// </summary>
        /// <param name="decoration">装饰物</param>
        public void RemoveDecoration(DecorationObject decoration)
        {
            if (decoration == null)
            {
                return;
            }
            // Removal from the tree and the destroy happen even when the guid has no list; the
            // area index is cleared only when a list exists.
            _decorationOctree.Remove(decoration);
            if (_dictDecorationObject.ContainsKey(decoration.Guid))
            {
                _dictDecorationObject[decoration.Guid].Remove(decoration);
                RemoveAreaObject(decoration);
            }
            // Unity defers Destroy to the end of the frame, so the GameObject still exists for the
            // rest of this frame.
            UnityEngine.Object.Destroy(decoration.Object);
        }

        /// <summary>
        /// 根据ID获取装饰物
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>装饰物</returns>
        public DecorationObject GetDecoration(int id)
        {
            // Linear search over every decoration; returns the first with that ID, or null.
            foreach (var item in _dictDecorationObject)
            {
                List<DecorationObject> decorationObject = item.Value;
                for (int i = 0; i < decorationObject.Count; ++i)
                {
                    DecorationObject deObj = decorationObject[i];
                    if (deObj.ID == id)
                    {
                        return deObj;
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// 移除装饰物
        /// </summary>
        /// <param name="id">装饰物id</param>
        public void RemoveDecoration(int id)
        {
            // A missing id gives null, which the overload above ignores.
            RemoveDecoration(GetDecoration(id));
        }

        /// <summary>
        /// 根据对象获取装饰物ID
        /// </summary>
        /// <param name="obj">装饰物对象</param>
        /// <returns>装饰物ID</returns>
        public int GetIDbyObject(GameObject obj)
        {
            // -1 means not found; the group methods rely on this value to skip non-decorations.
            foreach (var item in _dictDecorationObject)
            {
                List<DecorationObject> decorationObject = item.Value;
                for (int i = 0; i < decorationObject.Count; ++i)
                {
                    DecorationObject deObj = decorationObject[i];
                    if (deObj.Object == obj)
                    {
                        return deObj.ID;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// 根据游戏对象获取指定装饰物guid
        /// </summary>
        /// <param name="obj">游戏对象</param>
        /// <returns>装饰物guid</returns>
        public string GetGuidbyObject(GameObject obj)
        {
            foreach (var item in _dictDecorationObject)
            {
                foreach (DecorationObject deObj in item.Value)
                {
                    if (deObj.Object == obj)
                    {
                        return deObj.Guid;
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// 通过节点的子节点获取节点根节点.
        /// </summary>
        /// <param name="child">节点的子节点.</param>
        /// <returns>节点的根节点</returns>
        public GameObject GetDecorationRootByChild(Transform child)
        {
            // Climbs from the picked transform to the node directly under whichever root contains
            // it, so picking any sub-mesh yields the whole decoration; objects under neither root
            // give null.
            if (child.IsChildOf(_decorationObjectParent))
            {
                while (child.parent != _decorationObjectParent)
                {
                    child = child.parent;
                }
            }
            else if (child.IsChildOf(combinedDecorationObjectParent))
            {
                while (child.parent != combinedDecorationObjectParent)
                {
                    child = child.parent;
                }
            }
            else
            {
                return null;
            }
            return child.gameObject;
        }


        /// <summary>
        /// 根据游戏对象获取装饰物的放置位置信息
        /// </summary>
        /// <param name="obj">游戏对象</param>
        /// <returns>装饰物的放置位置信息</returns>
        public DecorationPlaceInfo? GetPlaceInfobyObject(GameObject obj)
        {
            // DecorationPlaceInfo is a value type (Nullable requires one), so the caller gets a
            // copy, and changing it does not move the decoration.
            foreach (var item in _dictDecorationObject)
            {
                foreach (DecorationObject deObj in item.Value)
                {
                    if (deObj.Object == obj)
                    {
                        return deObj.PlaceInfo;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 通过ID获取装饰物对象
        /// </summary>
        /// <param name="id">装饰物ID</param>
        /// <returns>装饰物对象</returns>
        public GameObject GetDecorationObj(int id)
        {
            foreach (KeyValuePair<string, List<DecorationObject>> item in _dictDecorationObject)
            {
                foreach (DecorationObject deObj in item.Value)
                {
                    if (deObj.ID == id)
                    {
                        return deObj.Object;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 获取指定区域内的装饰物
        /// </summary>
        /// <param name="checkBound">检查区域</param>
        /// <returns>装饰物列表</returns>
        public DecorationObject[] GetInside(ref Bounds checkBound)
        {
            // Pure delegation to the spatial tree; only decorations added through AddDecoration
            // are found, not placements held in merged batches.
            return _decorationOctree.GetInside(ref checkBound);
        }

        /// <summary>
        /// 获取所有装饰物
        /// </summary>
        /// <returns>装饰物列表</returns>
        public Dictionary<string, List<DecorationObject>> GetAllDecoration()
        {
            // Returns the live dictionary, unlike AllDecorationObject, so callers see and can
            // change the manager's own lists.
            return _dictDecorationObject;
        }
        #endregion


        /// <summary>
        /// 设置装饰物的Layer
        /// </summary>
        /// <param name="obj">装饰物游戏对象</param>
        /// <param name="nLayer">层id</param>
        private void SetGameObjectLayer(GameObject obj, int nLayer)
        {
            // Only objects with no children get the layer; an object with children passes the
            // layer down and keeps its own, so intermediate nodes are never changed.
            int lenChildren = obj.transform.childCount;
            if (lenChildren <= 0)
            {
                obj.layer = nLayer;
                return;
            }

            for (int i = 0; i < lenChildren; i++)
            {
                SetGameObjectLayer(obj.transform.GetChild(i).gameObject, nLayer);
            }
        }
        #region Data
        /// <summary>
        /// 是否有相同类型的装饰物被使用了
        /// </summary>
        /// <param name="guid">装饰物guid</param>
        /// <returns>是或否</returns>
        public bool IsAllreadyInUsed(string guid)
        {
            // Linear scan comparing guids; the first match is enough.
            if (_usedDecorationObject != null)
            {
                foreach (DecInfo data in _usedDecorationObject)
                {
                    if (data.guid == guid)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 增加使用过的装饰物
        /// </summary>
        /// <param name="guid">装饰物guid</param>
        public void AddUsedDecoration(string guid, string jsonGuid, string name, string type, bool isLocal, string logoPath)
        {
            // The guid is the dedupe key: a second call with the same guid but a different name or
            // logo leaves the first entry as it is.
            if (IsAllreadyInUsed(guid))
            {
                return;
            }
            DecInfo data = new DecInfo();
            data.guid = guid;
            data.name = name;
            data.type = type;
            data.jsonGuid = jsonGuid;
            data.isLocal = isLocal;
            data.logoPath = logoPath;
            _usedDecorationObject.Add(data);
        }

        /// <summary>
        /// 根据Guid移除一个使用过的装饰物
        /// </summary>
        /// <param name="guid">装饰物guid</param>
        public void RemoveUsedDecorationByGuid(string guid)
        {
            if (_usedDecorationObject != null) {
                // Returns right after Remove, so the foreach never advances over the changed list,
                // which would throw; only the first match is removed.
                foreach (DecInfo data in _usedDecorationObject) {
                    if (data.guid == guid) {
                        _usedDecorationObject.Remove (data);
                        return;
                    }
                }
            }
        }
        public bool StickUsedDecorationByGuid(string guid)
        {
            // Scans from the end and skips the last slot, so the last match before the end is
            // moved to the end. [a,b,c] with a gives [b,c,a] and true; with c it gives false,
            // because c is already last.
            for (int i = _usedDecorationObject.Count - 1;i>=0;i--)
            {
                if (i != _usedDecorationObject.Count - 1&&_usedDecorationObject[i].guid == guid)
                {
                    var o = _usedDecorationObject[i];
                    _usedDecorationObject.RemoveAt(i);
                    _usedDecorationObject.Add(o);
                    return true;
                }
            }
            return false;
        }
        #endregion


        #region Combater增加多个选中的装饰物合并到一起的功能
        public int AddCombateDecoration(List<GameObject> m_lObjs)
        {
            // The new key starts at the count plus one and steps up until it is free: keys {1,2,5}
            // start at 4, which is free. Keys are therefore at least 1, never the 0 or -1 that
            // loading treats as no group.
            int i = m_ditCombinateDec.Count;
            i++;
            while (m_ditCombinateDec.ContainsKey(i))
            {
                i++;
            }
            List<DecorationObject> dObjlist = new List<DecorationObject>();
            foreach (GameObject obj in m_lObjs)
            {
                int deobjid = GetIDbyObject(obj);
                // Objects that are not registered decorations are skipped.
                if (deobjid != -1)
                {
                    DecorationObject dObj = GetDecoration(deobjid);
                    if (dObj!=null)
                    {
                        dObjlist.Add(dObj);
                    }
                }           
            }
            // A group needs at least two resolved decorations; otherwise nothing is stored and -1
            // is returned.
            if (dObjlist.Count>1)
            {
                m_ditCombinateDec[i] = dObjlist;
                return i;
            }
            else
            {
                return -1;
            }
         
        }

        public List<DecorationObject> GetCombateDecorations(GameObject obj,ref int idex)
        {
            List<DecorationObject> dObj = new List<DecorationObject>();
            // Defaults are index -1 and a list holding just the object's own decoration, if it is
            // one.
            idex = -1;
            int deobjid = GetIDbyObject(obj);
            if (deobjid!=-1)
            {
                DecorationObject dObj_ = GetDecoration(deobjid);
                if (dObj_!=null)
                {
                    dObj.Add(dObj_);
                }
              
            }
            // The break leaves only the member loop, so scanning continues through later groups,
            // and the last group holding the object sets both the index and the returned members.
            foreach (var key in m_ditCombinateDec)
            {
                List<DecorationObject> dl = key.Value;
                for (int i = 0; i < dl.Count; i++)
                {
                    DecorationObject Dobj = dl[i];
                    if (Dobj.Object == obj||Dobj.ID==deobjid)
                    {
                        idex = key.Key;
                        dObj.Clear();
                        dObj.AddRange(key.Value);
                        break;
                    }
                }
            }
            // Every returned decoration is made visible, group members included, whether or not
            // its area is in view.
            foreach (DecorationObject deObj in dObj)
            {
                deObj.ShowObject();
            }
            return dObj;
        }

        /// <summary>
        /// 获取某个装饰物所在的组合体id,在该组合可中存在
        /// </summary>
        /// <param name="decoObj"></param>
        /// <returns></returns>
        public int GetCombateDecorationsId(DecorationObject decoObj)
        {
            // Matches by reference and returns the first group found; -1 when the decoration
            // belongs to none.
            foreach (var key in m_ditCombinateDec)
            {
                List<DecorationObject> dl = key.Value;
                foreach(DecorationObject deobj in dl)
                {
                    if(decoObj == deobj)
                    {
                        return key.Key;
                    }
                }
            }
            return -1;
        }
        public void CancelCombate(int iDex)
        {
            // Drops only the grouping; its decorations stay registered and visible.
            if (m_ditCombinateDec.ContainsKey(iDex))
            {
                m_ditCombinateDec.Remove(iDex);
            }
        }
        public void AddCombateDecorationByIdex(DecorationObject DeObj, int idex)
        {
            // Appends to an existing group or starts one with this single member; unlike
            // AddCombateDecoration, there is no two-member minimum.
            if (m_ditCombinateDec.ContainsKey(idex) && m_ditCombinateDec[idex] != null)
            {
                m_ditCombinateDec[idex].Add(DeObj);
            }
            else
            {
                List<DecorationObject> dObjlist = new List<DecorationObject>();
                dObjlist.Add(DeObj);
                m_ditCombinateDec[idex] = dObjlist;
            }
        }

        private void UpdateCombateDic(DecorationObject DeObj,int idex)
        {
            List<DecorationObject> dObjlist = new List<DecorationObject>();
            int curCombateIdex = -1;
            bool finded = false;
            // Finds the group holding a member with this ID and copies its members. Below, the
            // copy gets the new instance in that slot and replaces the stored list, so the
            // dictionary is written only after enumeration ends.
            foreach (var key in m_ditCombinateDec)
            {
                foreach (DecorationObject dObj in key.Value)
                {
                    if (dObj.ID == idex)
                    {
                        curCombateIdex = key.Key;
                        dObjlist.AddRange(new List<DecorationObject>(key.Value));
                        finded = true;
                        break;
                    }
                }
            }
            int count = dObjlist.Count;
            for (int i = 0; i < count;i++)
            {
                if (dObjlist[i].ID==idex)
                {
                    dObjlist[i] = DeObj;
                    break;
                }
            }
            if (finded)
            {
                m_ditCombinateDec[curCombateIdex] = dObjlist;
            }
        }
        #endregion
        public bool IsCanCombine(GameObject obj)
        {
            // A template with a Tree or LODGroup anywhere in its hierarchy is kept out of merging.
            return !FindTreeComponent(obj)
                   && !FindLODGroupComponent(obj);
        }

        private List<UnityEngine.Renderer> GetRenderer(GameObject obj)
        {
            List<UnityEngine.Renderer> rendererResult = new List<UnityEngine.Renderer>();
            // Descent stops at any object that has a MeshRenderer, so renderers on its children
            // are not collected; objects without one are searched child by child.
            if (obj.GetComponent<MeshRenderer>())
            {
                rendererResult.Add(obj.GetComponent<MeshRenderer>());
            }
            else
            {
                if (obj.transform.childCount > 0)
                {
                    for (int i = 0; i < obj.transform.childCount; i++)
                    {
                        List<UnityEngine.Renderer> temp = GetRenderer(obj.transform.GetChild(i).gameObject);
                        if (temp.Count > 0)
                        {
                            rendererResult.AddRange(temp);
                        }
                    }
                }
            }
            return rendererResult;
        }

        public bool FindTreeComponent(GameObject obj)
        {
            // Depth-first search that returns on the first Tree found.
            if (obj.GetComponent<Tree>())
            {
                return true;
            }
            else
            {
                if (obj.transform.childCount == 0)
                {
                    return false;
                }
                else
                {
                    for (int i = 0; i < obj.transform.childCount; i++)
                    {
                        if (FindTreeComponent(obj.transform.GetChild(i).gameObject))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        public bool FindLODGroupComponent(GameObject obj)
        {
            // Returns false for null; otherwise the same depth-first search, for LODGroup.
            if (obj == null)
                return false;
            if (obj.GetComponent<LODGroup>())
            {
                return true;
            }
            else
            {
                if (obj.transform.childCount == 0)
                {
                    return false;
                }
                else
                {
                    for (int i = 0; i < obj.transform.childCount; i++)
                    {
                        if (FindLODGroupComponent(obj.transform.GetChild(i).gameObject))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }


        #region ChunkMgr调用batch
        public void _Update(bool isImmediately = false)
        {
            // With isImmediately the area check is skipped and the visible set is rebuilt in full.
            ProcessGenerate(isImmediately);
        }
        /// <summary>
        /// 获取当前所有的装饰物列表(包含矩阵内的和已经合并的)
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<GameObject>> GetAreaDecorations()
        {
            // Collects, per template guid, the objects of every shown area: individual decoration
            // objects (null for ones not yet created) and each merged batch's combined object.
            // Decorations set aside in the big set in show-all mode are not in the area index, so
            // they are not listed.
            Dictionary<string, List<GameObject>> result = new Dictionary<string, List<GameObject>>();//guid,对象
            if(currentShowAreas != null && currentShowAreas.Count > 0)
            {
                foreach (var pos in currentShowAreas)
                {
                    // 常规装饰物
                    if (m_dicAreaObject.ContainsKey(pos))
                    {
                        foreach (var decObj in m_dicAreaObject[pos])
                        {
                            if (result.ContainsKey(decObj.Guid))
                            {
                                result[decObj.Guid].Add(decObj.Object);
                            }
                            else
                            {
                                result.Add(decObj.Guid, new List<GameObject>() { decObj.Object });
                            }
                        }
                    }
                    // 合并装饰物
                    if (m_dicDecCombined.ContainsKey(pos))
                    {
                        foreach (var decObj in m_dicDecCombined[pos])
                        {
                            if (result.ContainsKey(decObj.OriDecObj.Guid))
                            {
                                result[decObj.OriDecObj.Guid].Add(decObj.GetCombineObj());
                            }
                            else
                            {
                                result.Add(decObj.OriDecObj.Guid, new List<GameObject>() { decObj.GetCombineObj() });
                            }
                        }
                    }
                }
            }
            // 查看当前区域中的所有装饰物，返回引用
            return result;
        }
        #endregion

        #region 区域装饰物更新调用
        /// <summary>
        /// 增加装饰物到区域
        /// </summary>
        /// <param name="dec">装饰物</param>
        private void AddAreaObject(DecorationObject dec)
        {
            // The area key comes from the current position, so callers must set the position
            // before adding; the HashSet ignores a second add of the same decoration.
            if (dec != null && m_dicAreaObject != null)
            {
                Vector3i chunkPos = VoxelMap.BlockPosToChunkPos(VoxelMap.WorldPosToBlockPosFloor(dec.PlaceInfo.Position));
                Vector2i decorationAreaPos = ChunkPosToDecorationAreaPos(chunkPos);
                if (m_dicAreaObject.ContainsKey(decorationAreaPos))
                {
                    m_dicAreaObject[decorationAreaPos].Add(dec);
                }
                else
                {
                    m_dicAreaObject.Add(decorationAreaPos, new HashSet<DecorationObject>() { dec });
                }
            }
        }
        /// <summary>
        /// 从区域装饰物剔除装饰物对象
        /// </summary>
        /// <param name="dec"></param>
        public void RemoveAreaObject(DecorationObject dec)
        {
            // Searches every area because the position may already have changed, and stops at the
            // first set that held it.
            foreach(var item in m_dicAreaObject)
            {
                HashSet<DecorationObject> list = item.Value;
                if (list.Contains(dec))
                {
                    list.Remove(dec);
                    return;
                }
            }
        }
        /// <summary>
        /// 修改区域装饰物对象
        /// </summary>
        /// <param name="dec"></param>
        private void ModifyAreaObject(DecorationObject dec)
        {
            RemoveAreaObject(dec);
            AddAreaObject(dec);
        }
        #endregion
        #region 可用装饰物根据视野决定是否生成与清除
        /// <summary>
        /// 根据镜头生成，生成分块处理
        /// </summary>
        private void ProcessGenerate(bool isImmediately = false)
        {
            // updated is true on every path, so the collect and run steps below happen on every
            // call; matrixChanged only decides whether the visible set is rebuilt.
            bool updated = true;
            bool matrixChanged = true;
            if (!isImmediately )
            {
                // MatrixChanged also stores the new terrain-center area, so it must run before the
                // collectors read currentAreaPos; with isImmediately it is skipped and the stored
                // area stays as it was.
                matrixChanged = MatrixChanged();
            }
            if (matrixChanged)
            {
                updated = true;
                //移动矩阵标记
                _isMatrixChanged = true;
                // The forced refresh is used up by this rebuild, so one ForceUpdateView call
                // causes one rebuild.
                _forceUpdateView = false;
            }
            if (updated)
            {
                if (isShowAllDecorations)
                {
                    CollectShowAllDecorationsActions(_isMatrixChanged);
                }
                else
                {
                    CollectDynamicallyDisplayActions(_isMatrixChanged);
                }
                //处理release
                foreach (var releaseTemplateAct in _lstReleaseAct)
                {
                    // Hide actions run first and all at once, before any show action. An object
                    // shown again in this pass already had its hide removed from the set, since
                    // equal delegates with the same target and method match in the HashSet.
                    releaseTemplateAct();
                }
                _lstReleaseAct.Clear();

                float delegateStartTime = Time.realtimeSinceStartup;
                // Shows run until about 10 ms (_AllQueueProcessTime) have passed, and at least one
                // runs when the queue isn't empty. Leftovers stay queued for later calls unless
                // the next rebuild clears the queue.
                while (_lstActQueue.Count > 0)
                {
                    var act = _lstActQueue.Dequeue();
                    if(null != act)
                    {
                        act();
                    }
                    if (_AllQueueProcessTime - (Time.realtimeSinceStartup - delegateStartTime) < 0f)
                    {
                        break;
                    }
                }
                // The rebuild flag lasts only one call; later calls just drain the queue and run
                // any new hides.
                _isMatrixChanged = false;
            }
        }

        public void OnDisableViewLength()
        {
            // Switches to show-all mode and forces a rebuild on the next update.
            isShowAllDecorations = true;
            _forceUpdateView = true;
        }
        public void OnEnableViewLength()
        {
            // Back to view-limited display, again with a forced rebuild on the next update.
            isShowAllDecorations = false;
            _forceUpdateView = true;
        }
        /// <summary>
        /// 强制更新区域内的装饰物显示情况
        /// </summary>
        public void ForceUpdateView()
        {
            _forceUpdateView = true;
        }
        /// <summary>
        ///  地形中心所在的装饰物区域改变或强制刷新时返回true
        /// </summary>
        /// <returns></returns>
        private bool MatrixChanged()
        {
            bool hasDecorationAreaChanged = false;
            // Terrain center to block, to chunk, to area; the stored area changes only when the
            // center crosses an 8-chunk border.
            Vector3i chunkPos = VoxelMap.BlockPosToChunkPos(VoxelMap.WorldPosToBlockPosFloor(TerrainMap.GetInstance().TerrainCenterPos));
            Vector2i decoPos = ChunkPosToDecorationAreaPos(chunkPos);
            if (currentAreaPos != decoPos)
            {
                currentAreaPos = decoPos;
                hasDecorationAreaChanged = true;
            }
            // A forced refresh counts even when the area is unchanged.
            return _forceUpdateView || hasDecorationAreaChanged;
        }

        private void CollectShowAllDecorationsActions(bool _isMatrixChanged)
        {
            if (!_isMatrixChanged)
            {
                return;
            }
            // Pending shows from the previous view are dropped; the full set is queued again
            // below.
            _lstActQueue.Clear();
            //生成的区域列表。
            var lstArea = GetNeighborArea(currentAreaPos, _viewLength);
            //找出不需要的区域进行回收
            PrepareReleaseAreas(lstArea);
            foreach (var item in releasAreas)
            {
                #region 创建大装饰物词典
                if (!m_BigDecorationDict.ContainsKey(item))
                {
                    m_BigDecorationDict.Add(item, new HashSet<DecorationObject>());
                }
                #endregion
                if (m_dicAreaObject.ContainsKey(item))
                {
                    foreach(var decorationObject in m_dicAreaObject[item])
                    {
                        if (decorationObject.Object != null)
                        {
                            // In leaving areas, big decorations (templates with a collider) stay
                            // visible and move into the big set; the rest get a hide.
                            if(IsBigDecoration(decorationObject))
                            {
                                m_BigDecorationDict[item].Add(decorationObject);
                                _lstReleaseAct.Remove(decorationObject.HideObjectAnsy);
                            }
                            else
                            {
                                _lstReleaseAct.Add(decorationObject.HideObjectAnsy);
                            }
                        }
                    }
                    // Big decorations leave the area index while show-all mode lasts;
                    // CollectDynamicallyDisplayActions puts them back.
                    m_dicAreaObject[item].ExceptWith(m_BigDecorationDict[item]);
                }
                if (m_dicDecCombined.ContainsKey(item))
                {
                    foreach (var deobj in m_dicDecCombined[item])
                    {
                        // Merged batches of leaving areas are hidden whatever their templates.
                        _lstReleaseAct.Add(deobj.HideDecorations);
                    }
                }
            }

            currentShowAreas.Clear();
            currentShowAreas.UnionWith(lstArea);

            // Every area in the index is visited, not just those in view: big decorations are
            // shown everywhere, the others only inside the new view square.
            foreach (var area in m_dicAreaObject)
            {
                Vector2i item = area.Key;
                if (!m_BigDecorationDict.ContainsKey(item))
                {
                    m_BigDecorationDict.Add(item,new HashSet<DecorationObject>());
                }
                foreach (var decorationObject in area.Value)
                {
                    if (IsBigDecoration(decorationObject))
                    {
                        _lstActQueue.Enqueue(decorationObject.ShowObject);
                        _lstReleaseAct.Remove(decorationObject.HideObjectAnsy);
                        m_BigDecorationDict[item].Add(decorationObject);
                    }
                    else if (lstArea.Contains(item))
                    {
                        _lstActQueue.Enqueue(decorationObject.ShowObject);
                        _lstReleaseAct.Remove(decorationObject.HideObjectAnsy);
                    }
                }
                m_dicAreaObject[item].ExceptWith(m_BigDecorationDict[item]);
                if (m_dicDecCombined.ContainsKey(item))
                {
                    foreach (var deobj in m_dicDecCombined[item])
                    {
                        // Merged batches of every area present in the area index are generated, in
                        // view or not.
                        _lstActQueue.Enqueue(deobj.GenerateCombine);
                        _lstReleaseAct.Remove(deobj.HideDecorations);
                    }
                }
            }
        }
        private void CollectDynamicallyDisplayActions(bool _isMatrixChanged)
        {
            // Runs on every call: big decorations set aside by show-all mode go back into the area
            // index, and those in areas no longer shown get a hide. After the first call in this
            // mode the big set stays empty.
            foreach (var pair in m_BigDecorationDict)
            {
                if (!m_dicAreaObject.ContainsKey(pair.Key))
                {
                    m_dicAreaObject.Add(pair.Key,new HashSet<DecorationObject>());
                }
                m_dicAreaObject[pair.Key].UnionWith(m_BigDecorationDict[pair.Key]);
                foreach (var decorationObject in pair.Value)
                {
                    if (!currentShowAreas.Contains(pair.Key))
                    {
                        _lstReleaseAct.Add(decorationObject.HideObjectAnsy);
                    }
                }
            }
            m_BigDecorationDict.Clear();
            // Without an area change or a forced refresh, nothing more is collected.
            if (!_isMatrixChanged)
            {
                return;
            }


            //操作队列肯定被清空了，这里没继续入队列的。
            _lstActQueue.Clear();
            //生成的区域列表。
            var lstArea = GetNeighborArea(currentAreaPos, _viewLength);
            PrepareReleaseAreas(lstArea);
            //逐个区域排队入列
            foreach (var item in releasAreas )
            {
                // Areas that left the view have every decoration and merged batch hidden.
                if (m_dicAreaObject.ContainsKey(item))
                {
                    foreach (var decorationObject in m_dicAreaObject[item])
                    {
                        _lstReleaseAct.Add(decorationObject.HideObjectAnsy);
                    }
                }
                if (m_dicDecCombined.ContainsKey(item))
                {
                    foreach (var deobj in m_dicDecCombined[item])
                    {
                        _lstReleaseAct.Add(deobj.HideDecorations);
                    }
                }
            }

            currentShowAreas.Clear();
            //生成区域中并且没生成的放到生成区域中去。
            foreach (var item in lstArea)
            {
                // currentShowAreas becomes exactly the new square, and every decoration in it is
                // queued to show, including ones already visible from before.
                currentShowAreas.Add(item);
                if (m_dicAreaObject.ContainsKey(item))
                {
                    foreach (var decorationObject in m_dicAreaObject[item])
                    {
                        _lstActQueue.Enqueue(decorationObject.ShowObject);
                        _lstReleaseAct.Remove(decorationObject.HideObjectAnsy);

                    }
                }
                if (m_dicDecCombined.ContainsKey(item))
                {
                    foreach (var deobj in m_dicDecCombined[item])
                    {
                        _lstActQueue.Enqueue(deobj.GenerateCombine);
                        _lstReleaseAct.Remove(deobj.HideDecorations);
                    }
                }

            }
        }


        /// <summary>
        /// Square of side 2·distance+1 around the center: distance 1 gives 9 areas and 2 gives 25;
        /// distance 0 or less gives only the center.
        /// </summary>
        private HashSet<Vector2i> GetNeighborArea(Vector2i center, int distance)
        {
            HashSet<Vector2i> areaResult = new HashSet<Vector2i>();
            areaResult.Add(center);
            for (int i = center.x - distance; i <= center.x + distance; i++)
            {
                for (int j = center.y - distance; j <= center.y + distance; j++)
                {
                    Vector2i area = new Vector2i(i, j);
                    if (!areaResult.Contains(area))
                    {
                        areaResult.Add(area);
                    }
                }
            }
            return areaResult;
        }

        /// <summary>
        /// 根据当前装饰物区域，计算需要删除的装饰物
        /// 一：区域还在，不需要更新
        /// 二：新增区域，加入队列
        /// 三：不再显示的区域，从上次显示的区域中剔除，传入待隐藏队列
        /// </summary>
        /// <param name="lstArea"></param>
        private void PrepareReleaseAreas(HashSet<Vector2i> lstArea)
        {
            // Areas shown last time but not in the new square. With distance 1 and the center
            // moving from (0,0) to (1,0), the column x = -1, three areas, is released.
            releasAreas.Clear();
            releasAreas.UnionWith(currentShowAreas);
            releasAreas.ExceptWith(lstArea);
        }
        #endregion

        private bool IsBigDecoration(DecorationObject decorationObject)
        {
            // The result is cached per guid. A template the pool can't supply returns false
            // without caching, so later calls try again.
            if (guidToBigDecorationFlag.ContainsKey(decorationObject.Guid))
            {
                return guidToBigDecorationFlag[decorationObject.Guid];
            }
            // Takes a pooled instance just to inspect it and gives it straight back.
            GameObject fromDecorationPool = DecorationObjectPool.GetInstance().GetOne(decorationObject.Guid);
            if (fromDecorationPool != null)
            {
                bool isBigDecoration = IsBigDecoration(fromDecorationPool);
                DecorationObjectPool.GetInstance().FreeOne(decorationObject.Guid, fromDecorationPool);
                guidToBigDecorationFlag.Add(decorationObject.Guid, isBigDecoration);
                return isBigDecoration;
            }
            else
            {
                return false;
            }
        }

        public bool IsBigDecoration(GameObject gameObject)
        {
            // Big means there is a Collider on the object or any of its children.
            return null != gameObject.GetComponentInChildren<Collider>();
        }

        /// <summary>
        /// 清空可合并的装饰物
        /// </summary>
        public void ClearCombineAreaDecorations()
        {
            // Clears each batch's content but leaves the per-area lists in place; Clear empties
            // the dictionary afterwards.
            foreach (var item in m_dicDecCombined)
            {
                foreach (var deobj in item.Value)
                {
                    deobj.Clear();
                }
            }
        }

        /// <summary>
        /// Read by the load callbacks: when set, merging also happens outside Play mode.
        /// </summary>
        bool forceCombineDecorations;
        internal void SetForceCombineDecorations(bool forceCombineDecorations)
        {
            // Existing decorations are converted only outside Play mode; in Play mode the flag is
            // just stored for later loads.
            if (TerrainMap.GetInstance().GetMapRunTimeMode() != RuntimeMode.Play)
            {
                if (forceCombineDecorations)
                {
                    // 实例化装饰物是否可以合并的字典
                    Dictionary<string, bool> canCombine = new Dictionary<string, bool>();
                    // 遍历分区装饰物字典
                    foreach (var item in m_dicAreaObject)
                    {
                        Vector2i pos = item.Key;
                        // 某个区域已合并装饰物列表
                        Dictionary<string, CombinedDecorationObject> dicCombinedDecoration = new Dictionary<string, CombinedDecorationObject>();
                        // 区域内不可合并的装饰物
                        List<DecorationObject> uncombinableDeco = new List<DecorationObject>();
                        // 遍历某区域装饰物
                        foreach (var deObj in item.Value)
                        {
                            // 保证遍历的装饰物是生成出来的
                            bool b;
                            if (canCombine.ContainsKey(deObj.Guid))
                            {
                                b = canCombine[deObj.Guid];
                            }
                            else
                            {
                                // The first decoration of each guid is created so that its object
                                // can be checked; the result is reused for every later decoration
                                // with that guid, across all areas.
                                deObj.ShowObject();
                                b = IsCanCombine(deObj.Object);
                                canCombine.Add(deObj.Guid, b);
                            }
                            if (b)
                            {
                                // 隐藏该装饰物，合并后只留在合并体中(取消合并时按放置信息重新添加)
                                deObj.HideObject();
                                // Merged decorations leave the tree and the guid list, and only
                                // their place info survives in the batch. Turning forcing off
                                // re-adds them as new decorations with new ids.
                                _decorationOctree.Remove(deObj);
                                _dictDecorationObject[deObj.Guid].Remove(deObj);
                                // 如果可合并，则加入可合并装饰物列表中，否则加入不可合并列表（将被移除合并字典）
                                if (dicCombinedDecoration.ContainsKey(deObj.Guid))
                                {
                                    dicCombinedDecoration[deObj.Guid].AddDecObj(deObj.PlaceInfo);
                                }
                                else
                                {
                                    dicCombinedDecoration.Add(deObj.Guid, new CombinedDecorationObject(deObj));
                                }
                            }
                            else
                            {
                                // 不可合并装饰物列表
                                uncombinableDeco.Add(deObj);
                            }
                        }
                        // 将不可合并装饰物移到新列表中
                        item.Value.IntersectWith(uncombinableDeco);
                        // 合并装饰物列表添加进字典
                        if (dicCombinedDecoration.Count>0)
                        {
                            // Each new batch builds its combined object, is shown or hidden
                            // depending on whether its area is in view, and is appended to any
                            // batches the area already has.
                            foreach (var decoration in dicCombinedDecoration.Values)
                            {
                                decoration.GenerateCombine();
                            }
                            if (currentShowAreas.Contains(pos))
                            {
                                foreach (var decoration in dicCombinedDecoration.Values)
                                {
                                    decoration.ShowDecorations();
                                }
                            }
                            else
                            {
                                foreach (var decoration in dicCombinedDecoration.Values)
                                {
                                    decoration.HideDecorations();
                                }
                            }
                            if (m_dicDecCombined.ContainsKey(pos))
                            {
                                m_dicDecCombined[pos].AddRange(dicCombinedDecoration.Values);
                            }
                            else
                            {
                                m_dicDecCombined.Add(pos, new List<CombinedDecorationObject>(dicCombinedDecoration.Values));
                            }
                        }
                    }
                }
                else
                {
                    // 从字典中拿出所有的合并化的装饰物，实例化出来添加进区域列表中
                    // 遍历分区装饰物字典
                    foreach (var item in m_dicDecCombined)
                    {
                        Vector2i pos = item.Key;
                        // Batches are turned back into single decorations with new auto ids,
                        // created right away only where the area is in view.
                        bool areaShow = currentShowAreas.Contains(pos);
                        // 遍历某区域装饰物
                        foreach (var deCombine in item.Value)
                        {
                            string guid = deCombine.OriDecObj.Guid;
                            bool isMainMaterialDecoration = deCombine.OriDecObj.IsMainMaterialDecoration;
                            foreach (var placeInfo in deCombine.ListDecPlaceInfo)
                            {                               
                                AddDecoration(placeInfo, guid, isMainMaterialDecoration, areaShow);    
                            }
                            // Each batch is cleared once its placements are re-added; the whole
                            // table is emptied after the loop.
                            deCombine.Clear();
                        }
                    }
                    m_dicDecCombined.Clear();
                }

            }
            // Stored in both modes, so later loads see it.
            this.forceCombineDecorations = forceCombineDecorations;
        }

        public void Clear()
        {
            // Merged content goes first, then the indexes and the counter, so the next auto id is
            // 0. The used-decoration list, the big-flag cache and the local flag are kept.
            ClearCombineAreaDecorations();
            m_dicDecCombined.Clear();
            m_ditCombinateDec.Clear();
            currentShowAreas.Clear();
            m_dicAreaObject.Clear();
            m_BigDecorationDict.Clear();
            _idSequence = 0;

            foreach (var item in _dictDecorationObject)
            {
                foreach (DecorationObject decoObject in item.Value)
                {
                    // Each individual decoration leaves the tree and loses its object; the lists
                    // are dropped afterwards in one step.
                    _decorationOctree.Remove(decoObject);
                    UnityEngine.Object.Destroy(decoObject.Object);
                }
            }
            
            _dictDecorationObject.Clear();
            // Template callbacks and cached templates are dropped too, when that manager exists.
            if (null != DecorationTemplateMgr.GetInstance())
            {
                DecorationTemplateMgr.GetInstance().Clear();
            }
        }

        public void ReplaceDecoration(string oldDecorationResourceId,string newDecorationResourceId)
        {
            // Only decorations filed under the old key are changed; merged batches keep the old
            // guid.
            if (_dictDecorationObject.ContainsKey(oldDecorationResourceId))
            {
                List<DecorationObject> decorationObjects = _dictDecorationObject[oldDecorationResourceId];
                foreach (var decorationObject in decorationObjects)
                {
                    if (decorationObject.Object == null)
                    {
                        decorationObject.Guid = newDecorationResourceId;
                    }
                    else
                    {
                        // Decorations that already have an object are rebuilt from the new
                        // template; those not yet created only change their guid.
                        decorationObject.HideObject();
                        decorationObject.Guid = newDecorationResourceId;
                        decorationObject.CreateObject();    
                    }
                    
                }
                // The whole list moves under the new key, merged into any existing list; the area
                // index and tree need no change because positions stay the same.
                if (!_dictDecorationObject.Remove(oldDecorationResourceId))
                {
                    Debug.LogErrorFormat("_dictDecorationObject.Remove(\"{0}\") failed.", oldDecorationResourceId);
                }
                if (_dictDecorationObject.ContainsKey(newDecorationResourceId))
                {
                    _dictDecorationObject[newDecorationResourceId].AddRange(decorationObjects);
                }
                else
                {
                    _dictDecorationObject.Add(newDecorationResourceId,decorationObjects);
                }
            }
        }
        /// <summary>
        ///  根据模型ID删除一定数目的装饰物,并随机生成相同类型的装饰物
        /// </summary>
        public bool ChangeDecoraionTotal(string decGuid, int total,float fMaxScale=1,float fMinScale=1)
        {
            // Fails with a log if the guid has no list or the scale range is inverted; equal min
            // and max give a fixed scale.
            if (!_dictDecorationObject.ContainsKey(decGuid))
            {
                Debug.LogError("guid : "+decGuid+" 不存在");
                return false;
            }
            if (fMaxScale<fMinScale)
            {
                Debug.LogError("传参错误，最大值不得小于最小值");
                return false;
            }
            // 由于可能要使用guidToBigDecorationFlag字典，要避免modify尚未弹指前同时有对guidToBigDecorationFlag的rehash操作，故要把所有删除操作放到前边进行
            List<DecorationObject> existedList = new List<DecorationObject>(_dictDecorationObject[decGuid]);
            // Works over a copy because RemoveDecoration edits the live list for this guid.
            for (int i = 0; i < existedList.Count; ++i)
            {
                RemoveDecoration(existedList[i]);
            }

            // total is the number of tries, not a guaranteed count: spots where TryGetHeight fails
            // are skipped. A total of 0 or less just clears this template's decorations and
            // returns true.
            for (int i = 0; i < total; i++)
            {
                DecorationPlaceInfo decInfo = new DecorationPlaceInfo();               
                Vector3 mapSize = TerrainMap.GetInstance().MapWorldSize;
                Vector2 pos = new Vector2();
                // Positions fall in a square centered on the origin, with side mapSize.x used for
                // both axes: a 512-wide map gives x and z in -256..256.
                float sCale = mapSize.x / 2;
                pos.x = UnityEngine.Random.Range(-sCale, sCale);
                pos.y = UnityEngine.Random.Range(-sCale, sCale);
                float y = 0;
                if (TerrainMap.GetInstance().TryGetHeight(pos, out y))
                {
                    Vector3 newposition = new Vector3(pos.x, y, pos.y);
                    decInfo.Position = newposition;
                    decInfo.Rotate = Quaternion.identity;
                    float ramdomSacle = UnityEngine.Random.Range(fMinScale, fMaxScale);
                    decInfo.Scale = new Vector3(ramdomSacle, ramdomSacle, ramdomSacle);
                    decInfo.RaycastDirection = PlaceInfoHelper.GetDirection(newposition, PlaceDirection.ParallelToAxisY);
                    // New decorations get auto ids, identity rotation, a uniform random scale and
                    // a direction parallel to the Y axis, and are created immediately.
                    AddDecoration(decInfo, decGuid, false, true);
                }                
            }
            return true;
        }

        /// <summary>
        /// 设置装饰物是否为编辑状态
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="isInEditing"></param>
        public void SetDecorationInEditing(GameObject obj,bool isInEditing)
        {
            if (obj == null)
                return;
            // Scans all lists; the break ends only the loop over the current list.
            foreach(var value in _dictDecorationObject)
            {
                foreach(var deObj in value.Value)
                {
                    if (deObj.Object == obj)
                    {
                        deObj.InEditing = isInEditing;
                        break;
                    }
                }
            }
        }
    }
}
