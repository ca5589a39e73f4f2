using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using OceanToolkit;
using VoxelTerrainCore.Ceto;
using VoxelTerrainCore.Water;
using VoxelTerrainCore.Script.Road;
using VoxelTerrainCore;
using VoxelTerrainCore.AutoCreateTerrain;
using GPUInstancer;
using TerrainCommon;

namespace VoxelTerrainCore
{
    /// <summary>
    /// Stored in _MapRunTimeMode through SetMapRunTimeMode. In this class only Play and Edit are
    /// tested: Play makes LoadOceanInfo hand shore height data to the shore mask, and Edit is
    /// passed as a flag when area water is created from file data.
    /// </summary>
    public enum RuntimeMode
    {
        Play = 0,   		// 玩家模式
        Edit = 1,   		// 编辑器模式 
        FightOptEditor = 2	// 战斗编辑器模式
    };

    /// <summary>
    /// Abstract, so each map format supplies the abstract members below while the shared
    /// decoration, water, light, road and export handling stays here. Awake runs Init, which must
    /// finish before the decoration wrappers are used, because most of them dereference
    /// _decorationObjectMgr without a null check.
    /// </summary>
    public abstract class TerrainMap : MonoBehaviour
    {
        #region -----------常量定义------------

        /// <summary>
        /// AddDecoration and AddDecorationByAutoCreate append every decoration that was added while
        /// the count was over nMaxDecoration and bNoLimit was false. This class only appends to the
        /// list; it never reads from it or clears it.
        /// </summary>
        public List<DecorationObject> m_listTodoDecObj = new List<DecorationObject>();// 需要处理的饰品
        /// <summary>
        /// Compared with a strict greater-than after the new decoration is already registered. With
        /// the default 500, the add that brings the count to 501 is the first one that starts the
        /// over-limit prompt. Adds that bring the count to 500 or fewer do not.
        /// </summary>
        public int nMaxDecoration = 500;	

    	/// <summary>
    	/// When false, UpdateDecorations skips the manager's per-update work entirely, including
    	/// the immediate update requested after auto-creation.
    	/// </summary>
    	public bool _isShowDecorations = true;

        /// <summary>
        /// Defaults to Play until SetMapRunTimeMode is called. That method is virtual, so derived
        /// classes can react to mode changes.
        /// </summary>
        protected RuntimeMode _MapRunTimeMode = RuntimeMode.Play;

        // 每帧队列处理允许暂用的最大时间
        protected float _AllQueueProcessTime = 0.01f;

        //地图大小
        protected Vector3i _mapSize = Vector3i.zero;
        //地图像素点的世界大小
        protected Vector3 _mapWorldSize = Vector3.zero;
        //地图实际世界大小
        protected Vector3 _realMapWorldSize = Vector3.zero;
        //地图中心
        protected Vector3 _mapCenter = new Vector3(0, -2, 0);
        public  string sDecorationParentName = "Decorations"; //顶级饰品节点名
        public string sDecorationConbinateName = "区域饰品"; //合并的饰品不存在顶级节点下

        /// <summary>
        /// Created in Init together with the two transform nodes it is given. ViewLength,
        /// IsShowAllDecorations, ForceUpdateDecorationView, OnEnableDecorationView,
        /// UpdateDecorations and IsHasUseLocalDecoration check it for null; the other decoration
        /// calls assume it exists.
        /// </summary>
        internal DecorationObjectMgr _decorationObjectMgr;
        private Transform decorationParent; // 顶级饰品节点
        private Transform decorationTemp;   // 装饰临时节点，主要用于把合并的节点放到此节点下，以免碰撞体在cook时间一起影响镜头穿帮
        /// <summary>
        /// Kept in world space as passed to the ViewPos setter. The getter converts it to
        /// terrain-local space on each read.
        /// </summary>
        private Vector3 m_viewPos = Vector3.zero; // 最近一次的视野位置
        /// <summary>
        /// Moves only when the view position leaves a 16-unit window on x or z around it, so small
        /// camera moves do not shift the centre.
        /// </summary>
        private Vector3 m_terrainCenterPos = Vector3.zero;//地形中心位置

        public Action onDecorationExceedMax;
        public bool bNoLimit;
        /// <summary>
        /// Handshake state read by IEonDecorationExceedMax: 0 means a prompt is pending, 1 (set by
        /// ContinueToAddDecoration) keeps the over-limit decoration, and -1 (set by
        /// StopAddDecoration) removes it. Every waiting coroutine reads this one field, so a single
        /// answer settles all pending decorations at once.
        /// </summary>
        public int nWaitingAddDecrotion = 0;

        public GameObject lightParent;

        protected TerrainType m_terrainType;

        public GameObject SkyReflectionProbe;

        public Texture DefaultTexture;

        public List<MatInfo> materialInfo;

        protected List<ActQueue> _lstActQueue = new List<ActQueue>();

        public Material simpleMaterial;

        // 贴图加载器
        internal TextureLoader textureLoader = new TextureLoader();

        #endregion

        #region --------水体相关------------
        /// <summary>
        /// Set by ShowOcean, HideOcean and LoadOceanInfo. LoadCausticsInfo does nothing while it is
        /// false, and SetOceanLevel refuses to act while it is false.
        /// </summary>
        public bool _IsShowOcean = false;

        /// <summary>
        /// 锁定地形上的当前材质，建筑师联调工具编辑器里面需要一直显示相同内容，容易凌乱，通过Lock保存每个材质的内容
        /// </summary>
        public bool _IsLockMaterial = false;

        public string _curAnimGuid;

        public Light directionLight;

        public bool IsShowDebug;


        GameObject _causticsProjector;

        GameObject _bubble;
        #endregion

        #region ---------水面实现------
        /// <summary>
        /// Assigned only through SetMainCamera. Water image effects are attached to this camera,
        /// and the mobile ocean and caustics paths dereference it, so it must be set before
        /// ShowOcean or LoadOceanInfo runs on mobile.
        /// </summary>
        protected Camera _MainCamera;
        [HideInInspector]
        public GameObject m_textureTemplate;

        /// <summary>
        /// On mobile this holds an instance of the "Ocean" prefab carrying OceanGrid; on desktop it
        /// holds the object returned by CetoWaterMannager.CreateAOcean. A null value is how
        /// ShowOcean and LoadOceanInfo decide to create a new ocean, and Clear destroys the object
        /// and sets the field back to null.
        /// </summary>
        protected GameObject _OceanSystem;
        public OceanGrid _OceanSystemGrid;
        public CausticsImageEffect _CausticsImageEffect;

        /// <summary>
        /// When set, TerrainCenterPos returns this delegate's result unchanged instead of the
        /// tracked centre, which bypasses the 16-unit update window in ViewPos.
        /// </summary>
        public Func<Vector3> CalculateNearAreaCenterPositionDelegate;
        #endregion

        #region ---------lighting-------
        public delegate void UpdateDirectionalLight();
        /// <summary>
        /// Invoked without arguments by UpdateDirLight after a new light has been wired to the
        /// water, and by ShowOcean on desktop when directionLight is set.
        /// </summary>
        public UpdateDirectionalLight _UpdateDirectionalLightEvent;

        #endregion

        /// <summary>
        /// 添加水自动掩码;
        /// </summary>
        protected AddAutoShoreMask _autoShoreMask;

        /// <summary>
        /// 创建地图回调
        /// </summary>
        public delegate void ChangeFromHeightMapFinsih();

        #region -------数据管理类--------
        /// <summary>
        /// Created in Init; this class only constructs it.
        /// </summary>
        internal VoxelUpdateManager _updateMgr;

        protected bool _needProcessMap = false;

        private int m_Orientation;              //战前迷雾方位，浮动工作组新增
        private int m_GrooveAngle = 10;         //地形凹槽角度，浮动工作组新增

        /// <summary>
        /// Notified with progress 0.3 once a downloaded map stream arrives in
        /// LoadConfigAndNDRMapData, just before the configs are built and the map is parsed.
        /// </summary>
        internal LoadTerrainEvent LoadTerrainEvent;     // 异步加载回调

        internal bool IsUseAllCollider = false; 

        /// <summary>
        /// Protected, so only derived classes can construct a TerrainMap. All setup happens in
        /// Init, which Awake calls, and not here.
        /// </summary>
        protected TerrainMap()
        {
        }

        #endregion

        #region ---------------地形接口---------------
        public abstract Vector3? GetFireTarget_ByDecorationPos(Vector3 pos);

        public abstract int GetCountAllTexId();

        /// <summary>
        /// Called by the path overload and by the download flow. onMeshCreated receives a
        /// continuation from the implementation; the lambdas in this class pass that continuation
        /// to textureLoader.LoadMaterialConfigInfo, which receives it as the callback for the
        /// remaining texture list. oceanConfig and listAreaConfig may be null when the config file
        /// has no such section.
        /// </summary>
        internal abstract bool LoadMapFile(Stream stream, string extension, RuntimeMode mode, Action<Action> onMeshCreated = null, OceanConfig oceanConfig = null, List<AreaWaterConfig> listAreaConfig = null);

        public abstract void SaveToFile(string strMapFileName, string strConfigFileName, string strRootPath);

        public abstract int GetMaxCY();

        public abstract List<int> GetAllTexList();

        public abstract float GetBlendUpperLimit();

        public abstract void SetBlendUpperLimit(float upperLimit);

        public abstract void SetConfigFileMapFileGuid(string strConfigFile, string strMapFileGuid, string strRootPath);

        public abstract bool CheckIsGroove(Vector3 hitPos, ref Vector3i pos);

        public abstract int CompareXRangeWith(int x);

        public abstract int CompareZRangeWith(int z);

        public abstract bool IsOutOfXZRange(Vector3i pos);

        public abstract float GetUnit();

        public abstract float GetCurPrecison();

        public abstract bool CalculateVertices(ref Vector3 Vertices);

        public abstract bool GetTextureIdByWorldPos(Vector3 worldPos, ref int texId);

        public abstract bool GetTextureIdListByWorldPos(Vector3 worldPos, ref List<int> texIdList, ref int texId);

        /// <summary>
        /// Returns false when no height is available at the given x/z.
        /// </summary>
        public abstract bool TryGetHeight(Vector2 xz, out float height);

        public abstract bool TryGetMaxHeight(out Vector3 worldPos);

        public abstract void ChangeFromHeightMap(AutoCreatedTerrainData autoCreatedTerrainData, bool resetUnusedBlocks = false, ChangeFromHeightMapFinsih FinsihCallBack = null);

        public abstract void CreateTerraMapByFillMap(int longSize, int wideSize, int heightSize, List<FillAreaInfo> m_list, uint uTerraTextureID);

        public abstract Vector3i GetAutoCreateDataSize();

        public abstract Vector3 TransPosInTerrain(Vector3 worldPos);

        public abstract Vector2 TryGetUVInHeightMap(Vector3 worldPos);

        public abstract void SetUseAllCollider(bool flag);

        public abstract bool ChangePrecision(int precison);

        /// <summary>
        /// Reached only from the public ReplaceTexture, after both material indices have been
        /// resolved, neither is -1, and the two differ.
        /// </summary>
        protected abstract void ReplaceTexture(int oldTextureIndex, int newTextureIndex);

        public abstract bool CheckBoundXZInTerrain(Bounds bound);
        #endregion

        #region ---------------饰品管理---------------       

        /// <summary>
        /// Proxies the manager's view distance. Reading returns 0 and writing does nothing when no
        /// manager exists yet, for example before Awake.
        /// </summary>
        public int ViewLength
        {
            get
            {
                if (_decorationObjectMgr != null)
                {
                    return _decorationObjectMgr._ViewLength;
                }
                return 0;
            }
            set
            {
                if (_decorationObjectMgr != null)
                {
                    _decorationObjectMgr._ViewLength = value;
                }
            }
        }

        public bool IsShowAllDecorations()
        {
            // Reports false rather than throwing when the manager has not been created.
            return _decorationObjectMgr != null && _decorationObjectMgr._IsShowAllDecorations;
        }

        /// <summary>
        /// Deactivates only the root decoration node. The combined-decoration node decorationTemp
        /// is a separate child of the terrain, so objects placed under it stay visible.
        /// </summary>
        public void HideAllDecorations()
        {
            decorationParent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Reactivates the root decoration node; it does not affect decorationTemp, mirroring
        /// HideAllDecorations.
        /// </summary>
        public void ShowAllDecorations()
        {
            decorationParent.gameObject.SetActive(true);
        }

        /// <summary>
        /// 获取用于装饰物临时容器
        /// </summary>
        public Transform GetDecorationTemp()
        {
            return decorationTemp;
        }

        /// <summary>
        /// 初始化装饰临时节点的变换，以免影响 UGUI
        /// </summary>
        public void InitDecorationTempTransForm()
        {
            // Both nodes are direct children of the terrain, so copying position, rotation and the
            // local scale leaves them in the same frame. Init copies only the position, which
            // makes this call the only place where the rotation and scale are synchronised.
            this.decorationTemp.position = decorationParent.position;
            this.decorationTemp.rotation = decorationParent.rotation;
            this.decorationTemp.localScale = decorationParent.localScale;
        }

        /// <summary>
        /// 获取装饰物根节点
        /// </summary>
        public Transform GetDecorationParent()
        {
            return decorationParent;
        }

        /// <summary>
        /// 增加饰品对象超出最大限制的回调
        /// </summary>
        /// <param name="cb"></param>
        public void SetDecorationExceedMaxCb(Action cb)
        {
            // Replaces any earlier callback rather than adding to it; passing null disables the
            // prompt step in IEonDecorationExceedMax.
            onDecorationExceedMax = cb;
        }

        /// <summary>
        /// 每一帧处理饰品数发生改变
        /// </summary>
        /// <returns></returns>
        IEnumerator IEonDecorationExceedMax(DecorationObject obj)
        {
            if (onDecorationExceedMax != null)
            {
                onDecorationExceedMax();
                nWaitingAddDecrotion = 0;
            }
            // Polls every 0.01 s of scaled time until ContinueToAddDecoration or StopAddDecoration
            // sets the flag to a nonzero value. Any other nonzero value also ends the wait but
            // leads to neither branch below.
            while (nWaitingAddDecrotion == 0)
            {
                yield return new WaitForSeconds(0.01f);
            }

            // A value of 1 keeps the already-added decoration and ends the coroutine one frame
            // later. A value of -1 removes it from the manager by its ID.
            if (nWaitingAddDecrotion == 1)
            {
                yield return null;
            }
            else if (nWaitingAddDecrotion == -1)
            {
                RemoveDecoration(obj);
            }
        }

        /// <summary>
        /// 增加饰品
        /// </summary>
        /// <param name="placeInfo">饰品摆放的信息(包含饰品的候选模板guid)</param>
        /// <param name="decorationGuid">饰品guid(模板guid)</param>
        /// <param name="decorationRenderObj">饰品对应的渲染对象</param>
        /// <param name="id">饰品的id</param>
        /// <returns>饰品对象</returns>
        public DecorationObject AddDecorationById(DecorationPlaceInfo placeInfo, string decorationGuid,
            GameObject decorationRenderObj, int id)
        {
            // decorationRenderObj only serves as this null guard and is not passed to the manager.
            // The same pattern is used in the other Add* wrappers.
            if (decorationRenderObj == null)
            {
                return null;
            }

            // Goes straight to the manager with a caller-chosen id, and performs no nMaxDecoration
            // check and no list bookkeeping.
            return _decorationObjectMgr.AddDecoration(placeInfo, decorationGuid, id);
        }

        /// <summary>
        /// 增加饰品
        /// </summary>
        /// <param name="placeInfo">饰品摆放的信息(包含饰品的候选模板guid)</param>
        /// <param name="decorationGuid">饰品guid(模板guid)</param>
        /// <param name="decorationRenderObj">饰品对应的渲染对象</param>
        /// <returns>饰品对象</returns>
        public DecorationObject AddDecorationNoLimit(DecorationPlaceInfo placeInfo,
        string decorationGuid, GameObject decorationRenderObj)
        {
            if (decorationRenderObj == null)
            {
                return null;
            }

            // Passes false for the main-material flag and true as the final manager argument. It
            // skips the limit check, so it never starts the over-limit prompt.
            return _decorationObjectMgr.AddDecoration(placeInfo, decorationGuid, false, true);
        }

        /// <summary>
        /// 增加饰品
        /// </summary>
        /// <param name="placeInfo">饰品摆放的信息(包含饰品的候选模板guid)</param>
        /// <param name="decorationGuid">饰品guid(模板guid)</param>
        /// <param name="decorationRenderObj">饰品对应的渲染对象</param>
        /// <param name="isMainMaterial">是否是主材质,默认为false,用来决定是否执行静态多材质批处理</param>
        /// <param name="isDecoration">是否是饰品，自动创建需要false，饰品对象容器需要true</param>
        /// <returns>返回饰品对象</returns>
        public DecorationObject AddDecoration(DecorationPlaceInfo placeInfo,
            string decorationGuid, GameObject decorationRenderObj, bool isMainMaterial = false,bool isDecoration = true)
        {
            if (decorationRenderObj == null)
            {
                return null;
            }

            // The final manager argument is true here and false in AddDecorationByAutoCreate;
            // apart from that argument the two methods are identical.
            DecorationObject obj = _decorationObjectMgr.AddDecoration(placeInfo, decorationGuid, isMainMaterial, true);
	        if (_decorationObjectMgr.GetDecorationCount() > nMaxDecoration&& !bNoLimit)
	        {
		        // The decoration stays registered while the prompt is pending, and the caller
		        // receives it either way. A later StopAddDecoration removes it from the manager,
		        // but the reference returned here and the entry in m_listTodoDecObj remain.
		        StartCoroutine(IEonDecorationExceedMax(obj));
                m_listTodoDecObj.Add(obj);
	        }

            return obj;
        }

        /// <summary>
        /// 拿到包围盒内的饰品
        /// </summary>
        /// <returns></returns>
        public DecorationObject[] GetInside(Bounds bounds)
        {
            // The bounds value is a copy of the argument, so the manager receiving it by ref
            // cannot change the caller's Bounds.
            return _decorationObjectMgr.GetInside(ref bounds);
        }

        public void ContinueToAddDecoration()
        {
			nWaitingAddDecrotion = 1;
        }

        public void StopAddDecoration()
        {
			nWaitingAddDecrotion = -1;
        }
        /// <summary>
        /// 增加饰品
        /// </summary>
        /// <param name="placeInfo">饰品摆放的信息(包含饰品的候选模板guid)</param>
        /// <param name="decorationGuid">饰品guid(模板guid)</param>
        /// <param name="decorationRenderObj">饰品对应的渲染对象</param>
        /// <param name="isMainMaterial">是否是主材质,默认为false,用来决定是否执行静态多材质批处理</param>
        /// <param name="isDecoration">是否是饰品，自动创建需要false，饰品对象容器需要true</param>
        /// <returns>返回饰品对象</returns>
        public DecorationObject AddDecorationByAutoCreate(DecorationPlaceInfo placeInfo,
            string decorationGuid, GameObject decorationRenderObj, bool isMainMaterial = false, bool isDecoration = true)
        {
            if (decorationRenderObj == null)
            {
                return null;
            }

            DecorationObject obj = _decorationObjectMgr.AddDecoration(placeInfo, decorationGuid, isMainMaterial, false);
            if (_decorationObjectMgr.GetDecorationCount() > nMaxDecoration && !bNoLimit)
            {
                StartCoroutine(IEonDecorationExceedMax(obj));
                m_listTodoDecObj.Add(obj);
            }

            return obj;
        }
        /// <summary>
        /// 删除饰品
        /// </summary>
        /// <param name="decorationObj"></param>
        public void RemoveDecoration(DecorationObject decorationObj)
        {
            // Removes by decorationObj.ID, so the argument must not be null.
            _decorationObjectMgr.RemoveDecoration(decorationObj.ID);
        }
        /// <summary>
        /// 删除 一个饰品对象
        /// </summary>
        /// <param name="gameObject"></param>
        public bool RemoveDecoration(GameObject gameObject)
        {
            return _decorationObjectMgr.RemoveDecoration(gameObject);
        }

        /// <summary>
        /// 根据id拿到对象 dec 为null 有可能拿的是一个合并的饰品
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DecorationObject GetDecorationObjById(int id)
        {
            return _decorationObjectMgr.GetDecoration(id);
        }

        /// <summary>
        /// 通过guid 拿所有相同guid的饰品
        /// </summary>
        /// <param name="guid"></param>
        public List<GameObject> GetDecorationObjectByGuid(string guid)
        {
            return _decorationObjectMgr.GetDecorationByGuid(guid);
        }
        /// <summary>
        /// 更新饰品管理器中该饰品的信息
        /// </summary>
        /// <param name="Obj"></param>
        public void UpdateDecorationObjMgrInfo(GameObject Obj)
        {
            // Looks up the id registered for the object, then refreshes the manager's stored data
            // from the object's current transform. Call it after moving, rotating or scaling the
            // object directly.
            int decId = _decorationObjectMgr.GetIDbyObject(Obj);
            _decorationObjectMgr.UpdateDecorationInfoByid(decId, Obj.transform);
        }
        public void RemoveDecoration(int id)
        {
            _decorationObjectMgr.RemoveDecoration(id);
        }

        /// <summary>
        /// 拿到饰品的id
        /// </summary>
        /// <param name="ob"></param>
        /// <returns></returns>
        public int GetIdByObject(GameObject ob)
        {
            return _decorationObjectMgr.GetIDbyObject(ob);
        }

        public string GetDecGuidByObject(GameObject ob)
        {

            return _decorationObjectMgr.GetGuidbyObject(ob);
        }

        public GameObject GetDecorationRootByChild(Transform child)
        {
            return _decorationObjectMgr.GetDecorationRootByChild(child);
        }

        /// <summary>
        /// 拿到饰品的摆放数据
        /// </summary>
        /// <param name="ob"></param>
        /// <returns></returns>
        public DecorationPlaceInfo? GetPlaceInfoByObject(GameObject ob)
        {

            return _decorationObjectMgr.GetPlaceInfobyObject(ob);
        }

        public GameObject GetDecorationObj(int id)
        {
            return _decorationObjectMgr.GetDecorationObj(id);
        }

        public Dictionary<string, List<DecorationObject>> GetAllDecortions()
        {

            return _decorationObjectMgr.GetAllDecoration();
        }

        public int GetDecorationCount()
        {
            return _decorationObjectMgr.GetDecorationCount();
        }

        public void ModifyDecorationPositionByID(int id, Vector3 pos)
        {
            _decorationObjectMgr.ModifyDecorationPositionById(id, pos);
        }

        public void ModifyDecorationPosition(DecorationObject decorationObj, Vector3 pos)
        {
            _decorationObjectMgr.ModifyDecorationPosition(decorationObj, pos);
        }

        public List<DecorationObject> UpdateDecorationPosition(Vector3i center, Vector3 size, ref List<DecorationObject> m_existDec)
        {
            // center is in voxel block coordinates; VoxelMap.BlockPosToWorldPos turns it into the
            // world point that becomes the centre of the box. size is the full extent of the
            // Bounds, not half of it.
            Vector3 pos = VoxelMap.BlockPosToWorldPos(center);
            Bounds m_Bounds = new Bounds(pos, size);

            return _decorationObjectMgr.UpdateDecorationPos(m_Bounds, ref m_existDec);
        }
    
        public List<DecorationObject> UpdateDecorationPos(List<DecorationObject> Objs, ref List<DecorationObject> m_existDec)
        {
            return _decorationObjectMgr.UpdateDecorationPos(Objs, ref m_existDec);
        }
        public void UpdateAllDecorationPos()
        {      
            _decorationObjectMgr.UpateAllDecorationPos();
        }

        /// <summary>
        /// Must be started with StartCoroutine. It waits 0.1 s of scaled time and then runs the
        /// full update, which gives other work started in the same frame time to finish first.
        /// </summary>
        public  IEnumerator UpdateAllDecorationPosAsyn()
        {
            yield return new WaitForSeconds(0.1f);
            UpdateAllDecorationPos();
        }

        public Dictionary<string, List<DecorationObject>> GetAllDecoration()
        {

            // Reads the manager's AllDecorationObject property directly, while GetAllDecortions
            // above goes through the manager's GetAllDecoration method.
            return _decorationObjectMgr.AllDecorationObject;
        }

        public Dictionary<string, List<GameObject>> GetAreaDecorations()
        {
            return _decorationObjectMgr.GetAreaDecorations();
        }
        public Dictionary<int, List<DecorationObject>> GetAllCombateDecoration()
        {
            return _decorationObjectMgr.AllCombinateDecorationObject;
        }
        
       
        public List<DecInfo> GetAllUsedDecorationObject()
        {
            return _decorationObjectMgr.AllUsedDecorationObject;
        }

        public bool IsAllreadyInUsed(string guid)
        {
            return _decorationObjectMgr.IsAllreadyInUsed(guid);
        }

        public void AddUsedDecoration(string guid, string jsonGuid, string name, string type, bool isLocal = false, string logoPath = null)
        {
            _decorationObjectMgr.AddUsedDecoration(guid, jsonGuid, name, type, isLocal, logoPath);
        }

        public void RemoveUsedDecorationByGuid(string guid)
        {
           _decorationObjectMgr.RemoveUsedDecorationByGuid(guid);
        }

        public bool StickUsedDecorationByGuid(string guid)
        {
           return _decorationObjectMgr.StickUsedDecorationByGuid(guid);
        }
        /// <summary>
        /// 加载地形文件之后加载饰品
        /// </summary>
        /// <param name="decorationInfo"></param>
        /// <param name="terrainMap"></param>
        protected void LoadDecorations(DecorationInfo decorationInfo, TerrainMap terrainMap)
        {
            // The shared pool is emptied before the null check, so even decoration data with
            // missing lists clears the pool.
            DecorationObjectPool.GetInstance().Clear();
            
            if (decorationInfo.decorationGuidList == null || decorationInfo.templateInfoList == null)
            {
                return;
            }

            // The manager receives both the parsed info and the terrain to place decorations on;
            // loading proceeds there.
            _decorationObjectMgr.StartLoadDecoration(decorationInfo, terrainMap);
        }

        /// <summary>
        /// 强制修改饰品可见区域,viewlength单位：Unity米
        /// </summary>
        public void ForceUpdateDecorationView(int viewLength)
        {
            // Goes through the ViewLength setter, which is ignored when no manager exists. The
            // forced refresh is also skipped in that case.
            ViewLength = viewLength;
            if (_decorationObjectMgr != null)
            {
                _decorationObjectMgr.ForceUpdateView();
            }
        }

        public void OnEnableDecorationView(bool enable)
        {
            if (_decorationObjectMgr != null)
            {
                if (enable)
                {
                    _decorationObjectMgr.OnEnableViewLength();
                }
                else
                {
                    _decorationObjectMgr.OnDisableViewLength();
                }
            }
        }
        public int AddCombateDecoration(List<GameObject> m_lObjs)
        {
            // A group needs at least two objects. Lists of zero or one return -1 without calling
            // the manager, and callers can treat -1 as "no group created".
            if (m_lObjs.Count <= 1)
            {
                return -1;
            }
            return _decorationObjectMgr.AddCombateDecoration(m_lObjs);
        }

        public List<DecorationObject> GetCombateDecorations(GameObject obj, ref int idex)
        {
            return _decorationObjectMgr.GetCombateDecorations(obj,ref idex);
        }

        public int GetCombateDecorationsId(DecorationObject decoObj)
        {
            return _decorationObjectMgr.GetCombateDecorationsId(decoObj);
        }

        public void CancelCombate(int iDex)
        {
             _decorationObjectMgr.CancelCombate(iDex);
        }

        public void AddCombateDecorationByIdex(DecorationObject DeObj, int idex)
        {
            _decorationObjectMgr.AddCombateDecorationByIdex(DeObj, idex);
        }

        public void WithNoDecorationLimit(Action addDecorations)
        {
            // The previous value is saved and restored afterwards, so nested calls leave bNoLimit
            // as it was before the outermost one. Every AddDecoration made inside addDecorations
            // skips the limit check and the prompt.
            bool noLimit = bNoLimit;
            bNoLimit = true;
            addDecorations();
            bNoLimit = noLimit;
        }

        public void SetForceCombineDecorations(bool forceCombineDecorations)
        {
            _decorationObjectMgr.SetForceCombineDecorations(forceCombineDecorations);
        }

        internal void UpdateDecorationsAfterAutoCreate()
        {
            // Passes immediately = true so the manager applies its update at once after terrain
            // auto-creation.
            UpdateDecorations(true);
        }

        internal void UpdateDecorations(bool immediately = false)
        {
            if (_isShowDecorations && _decorationObjectMgr != null)
            {
                _decorationObjectMgr._Update(immediately);
            }
        }

        /// <summary>
        /// Shared async pipeline for decoration and material replacement. It calls callback(true)
        /// without changes when the JSON ids match, when the old decoration has no loaded template,
        /// or when both ids resolve to the same resource. It calls callback(false) when either id
        /// cannot be resolved or the new template fails to load. Otherwise it makes sure the new
        /// template is loaded and hands both resource ids and the template object to replacer,
        /// which then owns the final callback call.
        /// </summary>
        private void ReplaceDecoration(string oldJsonResourceId, string newJsonResourceId, Action<bool> callback, Action<string, string, GameObject> replacer)
        {
            if (oldJsonResourceId == newJsonResourceId)
            {
                callback(true);
                return;
            }

            DecorationTemplateMgr.GetInstance().GetResourceIdByJsonResourceId(oldJsonResourceId, (string oldDecorationResourceId) =>
            {
                // A null resource id means the JSON id could not be resolved, which is treated as
                // a failure.
                if (oldDecorationResourceId == null)
                {
                    Debug.LogErrorFormat("错误的饰品 GUID {0}", oldJsonResourceId);
                    callback(false);
                    return;
                }

                // If the old decoration has no loaded template, no placed decorations of that type
                // are in use, so the replacement counts as done.
                if (!DecorationTemplateMgr.GetInstance().IsExistTemplate(oldDecorationResourceId))
                {
                    Debug.LogFormat("饰品 {0} 未被使用", oldJsonResourceId);
                    callback(true);
                    return;
                }

                DecorationTemplateMgr.GetInstance().GetResourceIdByJsonResourceId(newJsonResourceId, (string newDecorationResourceId) =>
                {
                    if (newDecorationResourceId == null)
                    {
                        Debug.LogErrorFormat("错误的饰品 GUID: {0}", newJsonResourceId);
                        callback(false);
                        return;
                    }

                    if (oldDecorationResourceId == newDecorationResourceId)
                    {
                        Debug.LogFormat("{0} 和 {1} 是同一个饰品", oldJsonResourceId, newJsonResourceId);
                        callback(true);
                        return;
                    }

                    // The new template is not loaded yet, so it is requested asynchronously and
                    // the replacer runs from inside that load callback. The early return keeps the
                    // synchronous path below from also running.
                    if (!DecorationTemplateMgr.GetInstance().IsExistTemplate(newDecorationResourceId))
                    {
                        DecorationTemplateMgr.GetInstance().AddTemplateByJsonResourceId(newJsonResourceId, (GameObject newDecorationGameObject, string _) =>
                        {
                            if (newDecorationGameObject == null)
                            {
                                Debug.LogErrorFormat("加载饰品 {0} 失败", newJsonResourceId);
                                callback(false);
                                return;
                            }

                            replacer(oldDecorationResourceId, newDecorationResourceId, newDecorationGameObject);
                        });
                        return;
                    }

                    // The template is already loaded, so the replacer runs synchronously with the
                    // cached template object.
                    var newDecorationGameObject = DecorationTemplateMgr.GetInstance().GetTemplate(newDecorationResourceId);
                    replacer(oldDecorationResourceId, newDecorationResourceId, newDecorationGameObject);
                });
            });
        }

        public void ReplaceDecoration(string oldJsonResourceId, string newJsonResourceId, Action<bool> callback)
        {
            ReplaceDecoration(oldJsonResourceId, newJsonResourceId, callback, (string oldDecorationResourceId, string newDecorationResourceId, GameObject newDecorationGameObject) =>
            {
                if (oldDecorationResourceId == newDecorationResourceId)
                {
                    callback(true);
                    return;
                }

                // Hands the swap of every placed decoration from the old resource to the new one
                // to the manager, then reports success.
                _decorationObjectMgr.ReplaceDecoration(oldDecorationResourceId, newDecorationResourceId);
                callback(true);
            });
        }

        public void ReplaceDecorationMaterials(string oldJsonResourceId, string newJsonResourceId, Action<bool> callback)
        {
            ReplaceDecoration(oldJsonResourceId, newJsonResourceId, callback, (string oldDecorationResourceId, string newDecorationResourceId, GameObject newDecorationGameObject) =>
            {
                // Keeps the placed objects and their meshes and only swaps materials, using the
                // template resolved by the shared pipeline.
                ReplaceDecorationMaterials(oldDecorationResourceId, newDecorationResourceId, newDecorationGameObject);
                callback(true);
            });
        }

        /// <summary>
        /// Builds a name-to-material map from every renderer of the new template; when two
        /// materials share a name, the later one wins. Each placed instance of the old resource
        /// then gets a new material array where a slot whose material name appears in the map takes
        /// the new material, other slots keep their current material, and null slots stay null.
        /// Instances whose Object is null are skipped.
        /// </summary>
        private void ReplaceDecorationMaterials(string oldDecorationResourceId, string newDecorationResourceId, GameObject newDecorationGameObject)
        {
            var newDecorationMatNameMap = new Dictionary<string, Material>();
            var renderers = newDecorationGameObject.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                for (var i = 0; i < renderer.sharedMaterials.Length; i++)
                {
                    if (renderer.sharedMaterials[i] != null)
                        newDecorationMatNameMap[renderer.sharedMaterials[i].name] = renderer.sharedMaterials[i];
                }
            }
            
            var decorations = _decorationObjectMgr.AllDecorationObject;
            // If no placed decorations are registered under the old resource id, nothing is
            // changed.
            if (decorations.ContainsKey(oldDecorationResourceId))
            {
                foreach (var decorationObject in decorations[oldDecorationResourceId])
                {
                    if (decorationObject.Object != null)
                    {
                        var _renderers = decorationObject.Object.GetComponentsInChildren<Renderer>();
                        foreach (var renderer in _renderers)
                        {
                            // A fresh array the same length as sharedMaterials keeps the slot
                            // count, so each slot still maps to the same submesh.
                            var materials = new Material[renderer.sharedMaterials.Length];
                            for (var i = 0; i < materials.Length; i++)
                            {
                                if (renderer.sharedMaterials[i] != null)
                                {
                                    string matName = renderer.sharedMaterials[i].name;
                                    if (newDecorationMatNameMap.ContainsKey(matName))
                                    {
                                        materials[i] = newDecorationMatNameMap[matName];
                                    }
                                    else
                                    {
                                        materials[i] = renderer.sharedMaterials[i];
                                    }
                                }
                                else
                                {
                                    materials[i] = null;
                                }
                            }
                            
                            // update material
                            renderer.materials = materials;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the target count and the scale range to the manager and returns its result;
        /// both scale bounds default to 1, which keeps the scale fixed.
        /// </summary>
        public bool ChangeDecoraionTotal(string decGuid, int total, float fMaxScale = 1.0f, float fMinScale = 1.0f)
        {
            return _decorationObjectMgr.ChangeDecoraionTotal(decGuid, total, fMaxScale, fMinScale);
        }

        public void SetDecorationInEditing(GameObject obj, bool isInEditing)
        {
            _decorationObjectMgr.SetDecorationInEditing(obj, isInEditing);
        }

        /// <summary>
        /// Sets the flag on the DecorationObject itself without a manager lookup, unlike
        /// SetDecorationInEditing, which goes through the manager with a GameObject. A null
        /// argument is ignored.
        /// </summary>
        public void SetDecorationInEditingNew(DecorationObject obj, bool isInEditing)
        {
            if (obj == null)
            {
                return;
            }
            obj.InEditing = isInEditing;
        }

        #endregion        

        #region ---------Properties------------
        public TerrainType terrainType
        {
            get
            {
                return m_terrainType;
            }
        }
        public Action PostDestroyed { get; set; }

        public GameObject CausticsProjector
        {
            get { return _causticsProjector; }
        }
        public GameObject Bubble
        {
            get { return _bubble; }
        }

        /// <summary>
        /// 外部设置主摄像机
        /// </summary>
        public void SetMainCamera(Camera camera)
        {
            _MainCamera = camera;
        }

        /// <summary>
        /// Mobile uses CausticsImageEffect and desktop uses UnderWaterPostEffect on the main
        /// camera. Each is added only when missing, so repeated calls do not stack components.
        /// _MainCamera must be set.
        /// </summary>
        private void AddWaterComponentOnTerrainCamera()
        {
            if (PlatformUtils.IsMobile())
            {
                if (_MainCamera.gameObject.GetComponent<CausticsImageEffect>() == null)
                {
                    _MainCamera.gameObject.AddComponent<CausticsImageEffect>();
                }
            }
            else
            {
                if (_MainCamera.gameObject.GetComponent<UnderWaterPostEffect>() == null)
                {
                _MainCamera.gameObject.AddComponent<UnderWaterPostEffect>();
                }
            }
        }

        protected void RemoveWaterComponentFromTerrainCamera()
        {
            // Does nothing when no camera was set or the camera object has been destroyed. Both
            // water effects are removed if present, whatever the platform.
            if (_MainCamera != null && _MainCamera)
            {
                CausticsImageEffect ca = _MainCamera.GetComponent<CausticsImageEffect>();
                if (ca != null && ca)
                {
                    // Unity defers Destroy to the end of the frame, so the components still exist
                    // for the rest of this frame.
                    GameObject.Destroy(ca);
                }
                UnderWaterPostEffect under = _MainCamera.GetComponent<UnderWaterPostEffect>();
                if (under != null && under)
                {
                    GameObject.Destroy(under);
                }
            }
        }

        /// <summary>
        /// 获取主摄像机
        /// </summary>
        public Camera MainCamera
        {
            // Logs and returns null when no camera has been set through SetMainCamera.
            get
            {
                if (_MainCamera != null)
                {
                    return _MainCamera;
                }
                else
                {
                    Debug.Log("MainCamera is not exist!");
                    return null;
                }
            }
        }

        public GameObject OceanSystem
        {
            get { return _OceanSystem; }
        }

        /// <summary>
        /// 获取地图世界范围
        /// </summary>
        public Vector3 MapWorldSize
        {
            get { return _mapWorldSize; }
        }

        /// <summary>
        /// 获取地图大小
        /// </summary>
        public Vector3i MapSize
        {
            get { return _mapSize; }
        }

        public AddAutoShoreMask AutoShoreMask
        {
            get { return _autoShoreMask; }
        }

        public Vector3 ViewPos
        {
            // Converts the stored world-space value into terrain-local space. Init resets the
            // terrain transform to identity, so the two match unless the terrain is moved
            // afterwards.
            get { return transform.InverseTransformPoint(m_viewPos); }

            set
            {
                m_viewPos = value;

                // 视角位置发生了变化，并且变化的距离超过地形中心的一个block，重新选取地形中心
                int blockSize = 16;
                if (Mathf.Abs(m_terrainCenterPos.x - value.x) > blockSize
                    || Mathf.Abs(m_terrainCenterPos.z - value.z) > blockSize)
                {
                    m_terrainCenterPos = value; 
                }
            }
        }

        /// <summary>
        /// 世界坐标的地形中心
        /// </summary>
        public Vector3 TerrainCenterPos
        {
            get 
            {
                // The delegate's result is returned as given, without the world-to-local
                // conversion that the fallback branch applies.
                if (CalculateNearAreaCenterPositionDelegate != null)
                    return CalculateNearAreaCenterPositionDelegate();
                else
                    return this.transform.InverseTransformPoint(m_terrainCenterPos); 
            }
        }

        /// <summary>
        /// 方位 浮动工作组新增
        /// </summary>
        public int Orientation
        {
            get { return m_Orientation; }
            set { m_Orientation = value; }
        }

        /// <summary>
        /// 地形凹槽角度 浮动工作组新增
        /// </summary>
        public int GrooveAngle
        {
            get { return m_GrooveAngle; }
            set { m_GrooveAngle = value; }
        }

        public EntryPointInfo EntryPoint { get; set; }
        #endregion

        #region ----------初始化-----------

        /// <summary>
        /// Unity calls Awake once per component. Init is virtual, so a derived class that overrides
        /// it without calling the base version skips singleton registration, node creation and
        /// manager setup.
        /// </summary>
        void Awake()
        {
            Init();
        }

        protected virtual void Init()
        {
            // The most recently initialised TerrainMap becomes the static instance that
            // GetInstance, IsHasUseLocalTexture and InstanceGPUGrass rely on.
            _instance = this;

            // Forcing an identity transform makes terrain-local and world coordinates the same,
            // which keeps the InverseTransformPoint conversions in ViewPos and TerrainCenterPos
            // neutral.
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;

            MaterialMgr.Instance.InitMatInfo(materialInfo, DefaultTexture);

            // 创建比如饰品的项级节点
            GameObject goDecorations = new GameObject(sDecorationParentName);
            // SetParent with worldPositionStays false keeps the new node at a zero local offset
            // under the terrain.
            goDecorations.transform.SetParent(this.transform, false);
            this.decorationParent = goDecorations.transform;    // 放置绘制的查所有的饰品项级节点

            //init update component
            _updateMgr = new VoxelUpdateManager();

            GameObject go = new GameObject(sDecorationConbinateName);
            go.transform.SetParent(this.transform, false);
            this.decorationTemp = go.transform; // 放置装饰临时节点，主要用于把合并的节点放到此节点下，以免碰撞体在cook时间一起影响镜头穿帮
            // Only the position is copied here; InitDecorationTempTransForm also copies the
            // rotation and scale.
            this.decorationTemp.position = decorationParent.position;
            //初始化饰品管理类
            _decorationObjectMgr = new DecorationObjectMgr(this.decorationParent, this.decorationTemp);

            //create lights
            InitLightParent();
            // Captures the scene's current custom reflection cubemap; ShowOcean falls back to it
            // when it is called with null.
            m_curCubMap = RenderSettings.customReflection;
        }

        private void InitLightParent()
        {
            // Creates a "lights" child under the terrain and replaces the global
            // LightBaseManager.Instance with a new LightPlayManager, which discards any manager
            // left by a previous map.
            lightParent = new GameObject();
            lightParent.name = "lights";
            lightParent.transform.parent = this.transform;
            LightBaseManager.Instance = new LightPlayManager();
        }

        public virtual void SetMapRunTimeMode(RuntimeMode mode)
        {
            _MapRunTimeMode = mode;
        }

        public RuntimeMode GetMapRunTimeMode()
        {
            return _MapRunTimeMode;

        }
        #endregion

        #region -------------单例---------
        static TerrainMap _instance = null;

        public static TerrainMap GetInstance()
        {
            return _instance;

        }

        /// <summary>
        /// Uses an as-cast, so it returns null when no instance exists or the current instance is
        /// not of type T.
        /// </summary>
        public static T GetInstance<T> () where T : TerrainMap
        {
            return _instance as T;
        }
        #endregion

        #region ------------销毁--------
        /// <summary>
        /// Resets shared state for this map without destroying the terrain object: caustics, the
        /// decoration pool, materials, decorations, area water, lights (cleared and given fresh
        /// parameters), the ocean and shore mask, and both VR views. CausticsMgr._Instance and
        /// DistanceViewManager._Instance are dereferenced without checks, so they must exist. The
        /// shore mask is destroyed only when an ocean exists, and the bubble effect object is left
        /// in place.
        /// </summary>
        public virtual void Clear()
        {
            CausticsMgr._Instance.Reset();

            DecorationObjectPool.GetInstance().Clear();

            MaterialMgr.Instance.Clear();

            this._decorationObjectMgr.Clear();

            //清除区域水体
            if (AreaWaterManager._Instance != null)
            {
                AreaWaterManager._Instance.DelAllAreaWater();
            }

            if (LightBaseManager.Instance != null)
            {
                LightBaseManager.Instance.Clear();
                LightBaseManager.Instance.InitLightParam();
            }

            if (_OceanSystem != null)
            {
                GameObject.Destroy(_OceanSystem);
                _OceanSystem = null;
                GameObject.Destroy(_autoShoreMask);
                _autoShoreMask = null;
            }
            // 卸载VR表演
            DistanceViewManager._Instance.DeleteVRView(true);
            // DeleteVRView is called with true and with false, so both variants are unloaded.
            DistanceViewManager._Instance.DeleteVRView(false);
        }

        

        /// <summary>
        /// A lighter reset than Clear: it empties the decoration pool, decorations, GPU-instanced
        /// decorations and lights, but leaves water and materials alone and does not reinitialise
        /// light parameters.
        /// </summary>
        public void ResetDecorationt()
        {
            DecorationObjectPool.GetInstance().Clear();

            _decorationObjectMgr.Clear();

            GPUInstancer.GPUInstancerDecManager.GetInstance().Clear();

            if (LightBaseManager.Instance != null)
            {
                LightBaseManager.Instance.Clear();
            }
        }
        #endregion

        #region -------------水面逻辑--------
        private Cubemap m_curCubMap;


        /// <summary>
        /// Mobile reactivates an existing ocean, enables its caustics effect and reapplies the
        /// cubemap, or creates the ocean through InitOceanForAndroid. Desktop refreshes the shore
        /// overlay, reactivates or creates the ocean, links it into CetoWaterMannager when nothing
        /// is linked, enables post-effect caustics, shows the bubble and fires the light event. A
        /// null cubMap keeps the cubemap stored earlier.
        /// </summary>
        public void ShowOcean(Cubemap cubMap)
        {

            if (cubMap != null)
            {
                m_curCubMap = cubMap;
            }

            AddWaterComponentOnTerrainCamera();
            if (PlatformUtils.IsMobile())
            {

                if (_OceanSystem != null)
                {
                    _OceanSystem.SetActive(true);
                    // _CausticsImageEffect is assigned only by AddCausticsImageEffect, which
                    // InitOceanForAndroid runs only when a camera exists, so the mobile ocean must
                    // have been created with a camera set.
                    _CausticsImageEffect.enabled = true;

                    if (_OceanSystemGrid != null)
                    {
                        _OceanSystemGrid.SetSkyBoxTexture(m_curCubMap);
                    }
                }
                else
                {
                    InitOceanForAndroid(m_curCubMap);
                }

            }
            else
            {
                if (_autoShoreMask != null)
                {
                    _autoShoreMask.UpdateOverlay_Ex();
                }

                if (_OceanSystem != null)
                {
                    _OceanSystem.SetActive(true);
                }
                else
                {
                    InitOceanSystem(true);
                }

                if (_OceanSystem != null)
                {
                    if (CetoWaterMannager.Instance != null)
                    {
                        // HideOcean clears oceanInstance on desktop, so this relinks the manager
                        // to the Ocean component when the ocean is shown again.
                        if(CetoWaterMannager.Instance.oceanInstance == null)
                            CetoWaterMannager.Instance.oceanInstance = _OceanSystem.GetComponent<Ocean>();
                    }
                }
                if (UnderWaterPostEffect.Instance != null)
                {
                    UnderWaterPostEffect.Instance.isEnableCaustics = true;
                }

                if (_bubble != null)
                {
                    _bubble.SetActive(true);
                }

                if (directionLight != null && _UpdateDirectionalLightEvent != null)
                {
                    _UpdateDirectionalLightEvent();

                }
            }
            _IsShowOcean = true;
        }

        /// <summary>
        /// Deactivates objects instead of destroying them, so a later ShowOcean reuses them. On
        /// desktop the manager's oceanInstance link is also cleared while the ocean is hidden.
        /// </summary>
        public void HideOcean()
        {
            if (PlatformUtils.IsMobile())
            {
                if (_OceanSystem != null)
                {
                    _OceanSystem.SetActive(false);
                    _CausticsImageEffect.enabled = false;
                }
            }
            else
            {
                if (_OceanSystem != null)
                {
                    _OceanSystem.SetActive(false);
                    if (CetoWaterMannager.Instance != null)
                    {
                        if (CetoWaterMannager.Instance.oceanInstance != null)
                            CetoWaterMannager.Instance.oceanInstance = null;
                    }
                }

                if (UnderWaterPostEffect.Instance != null)
                {
                    UnderWaterPostEffect.Instance.isEnableCaustics = false;
                }

                if (_bubble != null)
                {
                    _bubble.SetActive(false);
                }
            }

            _IsShowOcean = false;
        }

        #endregion

        #region -------------公用方法---------
        /// <summary>
        /// Writes nothing to this object; it passes the stream, file path and entry name to
        /// ZipUtils.Zip.
        /// </summary>
        public void SetMemoryStream(MemoryStream ms, string filePath, string strEntryName)
        {
            ZipUtils.Zip(ms, filePath, strEntryName);
        }

        public MemoryStream GetMemoryStream(string filePath, string strEntryName)
        {
            // Returns whatever ZipUtils.ExtractZip produces for the named entry in the archive at
            // filePath.
            return ZipUtils.ExtractZip(filePath, strEntryName);
        }

        /// <summary>
        /// Returns the world-space size (_mapWorldSize), not the voxel dimensions held in _mapSize.
        /// </summary>
        public Vector3 GetMapSize()
        {
            return _mapWorldSize;
        }
        #endregion

        #region ---------水面实现函数--------

        public void AddUnderWaterListener()
        {
            // Registers the listener only when both the area-water manager and the post effect
            // exist; otherwise the call does nothing.
            if (AreaWaterManager._Instance != null && UnderWaterPostEffect.Instance != null)
            {
                UnderWaterPostEffect.Instance.AddListener();
            }
        }

        /// <summary>
        /// 设置海洋参数  提供给动态加载地形的API
        /// 只有在海洋存在是调用
        /// </summary>
        void InitOceanConfig(OceanInfo oceanInfo, OceanConfig oceanConfig)
        {
            if (oceanConfig != null)
            {
                //排除角色镜头进入水下效果
                if (!oceanConfig.isRefraction)
                {

                    oceanInfo.refractionDistortion = 0.0f;
                }
                //安卓移动设备，使用自己的底层Ocean Assets资源  ps端正常
                if (PlatformUtils.IsMobile())
                {

                    // The mobile branch needs _OceanSystem to carry OceanGrid and _MainCamera to
                    // carry CausticsImageEffect, which InitOceanForAndroid sets up when a camera
                    // exists.
                    OceanGrid oceanGrid = _OceanSystem.GetComponent<OceanGrid>();
                    oceanGrid.isEnableFog = oceanConfig.isBelowInscatter;
                    oceanGrid.isEnableCaustics = oceanConfig.isCausticsRay;
                    if (!oceanConfig.isLoadFoam)
                    {
                        oceanInfo.edgeFoamAlpha = 0.0f;
                    }
                    //安卓焦散剔除海底地形层
                    _MainCamera.GetComponent<CausticsImageEffect>().isEnableFog = oceanConfig.isUnderOcean;
                    _MainCamera.GetComponent<CausticsImageEffect>().isEnableCaustics = oceanConfig.isCausticsRay;

                    //走遍历加载waterLayers时，会调用此方法，造成深海区域颜色每次闪烁
                    if (!oceanConfig.isUnderOcean)
                    {
                        // With the underwater view off, the deep colour takes the default ocean
                        // colour; with it on, it takes the above-inscatter modifier colour.
                        oceanGrid.DeepWaterColor = new Color(oceanInfo.defaultOceanColR, oceanInfo.defaultOceanColG, oceanInfo.defaultOceanColB);
                    }
                    else
                    {
                        oceanGrid.DeepWaterColor = new Color(oceanInfo.aboveInscatterModifierColorR, oceanInfo.aboveInscatterModifierColorG, oceanInfo.aboveInscatterModifierColorB);
                    }
                    //高所低雾程度
                    if (!oceanConfig.isBelowInscatter)
                    {

                        oceanInfo.belowInscatterModifierIntensity = 0.0f;
                    }

                    //禁止海浪
                    if (!oceanConfig.isWave)
                    {
                        oceanGrid.OceanMinWave();
                    }

                    if (!oceanConfig.isReflection)
                    {
                        oceanGrid.SetRelectionTypeOff();
                    }
                }
                else
                {
                    //安卓未修复
                    AutoShoreMask.UseEdgeFoam = oceanConfig.isLoadFoam;
                    //激活水下效果
                    CetoWaterMannager.Instance.oceanInstance.gameObject.GetComponent<UnderWater>().enabled
                        = oceanConfig.isUnderOcean;
                    //激活水下迷雾高度影响
                    CetoWaterMannager.Instance.oceanInstance.isEnableFog
                        = oceanConfig.isBelowInscatter;
                    //激活焦散效果
                    CetoWaterMannager.Instance.oceanInstance.isEnableCaustics
                        = oceanConfig.isUnderOcean && oceanConfig.isCausticsRay;


                    if (UnderWaterPostEffect.Instance != null)
                    {

                        UnderWaterPostEffect.Instance.isEnableCaustics
                            = oceanConfig.isUnderOcean && oceanConfig.isCausticsRay;
                        UnderWaterPostEffect.Instance.isEnableFog = oceanConfig.isUnderOcean;
                    }
                    // The bubble effect is shown only for underwater oceans; Bubble returns
                    // _bubble, which InitOceanSystem creates.
                    Bubble.gameObject.SetActive(oceanConfig.isUnderOcean);
                    //激活波浪量
                    CetoWaterMannager.Instance.oceanInstance.GetComponent<WaveSpectrum>().disableDisplacements
                        = !oceanConfig.isWave;
                    //激活水体反射
                    CetoWaterMannager.Instance.oceanInstance.GetComponent<PlanarReflection>().enabled
                        = oceanConfig.isReflection;
                }
            }
        }

        /// <summary>
        /// 加载海洋信息
        /// </summary>
        protected void LoadOceanInfo(OceanInfo oceanInfo, OceanConfig oceanConfig = null)
        {
            // Returns before changing _IsShowOcean when oceanInfo is null or marks the ocean as
            // hidden, so the flag keeps its previous value in those cases. Otherwise the ocean is
            // created if missing, the config flags are applied, and then the platform-specific
            // parameters are copied from oceanInfo.
            if (oceanInfo == null)
            {
                return;
            }
            if(!oceanInfo.isShowOcean)
            {
                return;
            }

            if (_OceanSystem == null)
            {
                if (PlatformUtils.IsMobile())
                {
                    InitOceanForAndroid(m_curCubMap);
                }
                else
                {
                    InitOceanSystem(true);
                }
            }

            InitOceanConfig(oceanInfo, oceanConfig);
            if (PlatformUtils.IsMobile())
            {
                // Adds waterLevel to the current local position instead of assigning it. A new
                // ocean at local y 0 with waterLevel 5 ends at y 5, and each further call on the
                // same object adds another 5.
                _OceanSystem.transform.localPosition += Vector3.up * oceanInfo.waterLevel;

                //设置安卓下海洋参数
                OceanGrid oceanGrid = _OceanSystem.GetComponent<OceanGrid>();
                // Only Level and FoamStrength come from oceanInfo; the other mobile parameters are
                // fixed values. FoamStrength reads edgeFoamAlpha after InitOceanConfig may have
                // set it to zero.
                oceanGrid.Level = oceanInfo.waterLevel;
                oceanGrid.WindAngle = 0.0f;
                oceanGrid.SpecularIntensity = 0.0004f;
                oceanGrid.SpecularRoughness = 0.004f;
                oceanGrid.FoamFalloff = 1.5f;
                oceanGrid.FoamStrength = oceanInfo.edgeFoamAlpha;
                oceanGrid.RelectionStrength = 1.0f;
                oceanGrid.RelectionNormalOffset = 0.05f;
                oceanGrid.skyColor = new Color32(96, 147, 210, 255);
                oceanGrid.reflectionColor = new Color32(255, 255, 255, 255);
                oceanGrid.FogColor = new Color32(7, 51, 77, 255);
                oceanGrid.FogEnd = 75.0f;
                oceanGrid.FogDensity = 0.94f;

                // The caustics water level sits 2 units above the ocean level, and its fog values
                // match those just given to the grid.
                _CausticsImageEffect.WaterLevel = oceanInfo.waterLevel + 2;
                _CausticsImageEffect.FogColor = new Color32(7, 51, 77, 255);
                _CausticsImageEffect.FogEnd = 75.0f;
                _CausticsImageEffect.FogDensity = 0.94f;
            }
            else
            {
                // The Ocean component is read from _OceanSystem, while the spectrum, reflection
                // and underwater components are read from
                // CetoWaterMannager.Instance.oceanInstance, so both must refer to the ocean
                // currently being set up.
                Ocean ocean = _OceanSystem.GetComponent<Ocean>();
                ocean.defaultSkyColor = new Color(oceanInfo.defaultSkyColR, oceanInfo.defaultSkyColG, oceanInfo.defaultSkyColB);
                ocean.defaultOceanColor = new Color(oceanInfo.defaultOceanColR, oceanInfo.defaultOceanColG, oceanInfo.defaultOceanColB);
                ocean.windDir = oceanInfo.windDir;
                ocean.specularRoughness = oceanInfo.specularRoughness;
                ocean.specularIntensity = oceanInfo.specularIntensity;
                ocean.foamIntensity = oceanInfo.foamIntensity;

                WaveSpectrum waveSpectrum = CetoWaterMannager.Instance.oceanInstance.GetComponent<WaveSpectrum>();
                waveSpectrum.foamAmount = oceanInfo.foamAmount;
                waveSpectrum.windSpeed = oceanInfo.windSpeed;
                waveSpectrum.waveAge = oceanInfo.waveAge;
                waveSpectrum.gridScale = oceanInfo.gridScale;

                PlanarReflection planaReflection = CetoWaterMannager.Instance.oceanInstance.GetComponent<PlanarReflection>();
                // When reflection is enabled, only the parameters are written and enabled is not
                // touched. InitOceanConfig already set enabled from the config, so with a config
                // the component ends up on only when both config.isReflection and reflectEnable
                // are true.
                if (oceanInfo.reflectEnable)
                {
                planaReflection.blurIterations = oceanInfo.blurIterations;
                planaReflection.reflectionTint = new Color(oceanInfo.reflectionTintR, oceanInfo.reflectionTintG, oceanInfo.reflectionTintB);
                planaReflection.reflectionIntensity = oceanInfo.reflectionIntensity;
                planaReflection.reflectionDistortion = oceanInfo.reflectionDistortion;
                }
                else
                {
                    planaReflection.enabled = false;
                }

                UnderWater underWater = CetoWaterMannager.Instance.oceanInstance.gameObject.GetComponent<UnderWater>();
                // Same pattern as reflection: InitOceanConfig enables the component from
                // isUnderOcean, and a false underWaterEnable switches it off here without copying
                // any parameters.
                if (oceanInfo.underWaterEnable)
                {
                underWater.absorptionR = oceanInfo.absorptionR;
                underWater.absorptionG = oceanInfo.absorptionG;
                underWater.absorptionB = oceanInfo.absorptionB;

                underWater.aboveAbsorptionModifier.scale = oceanInfo.aboveAbsorptionModifierScale;
                underWater.aboveAbsorptionModifier.intensity = oceanInfo.aboveAbsorptionModifierIntensity;
                underWater.aboveAbsorptionModifier.tint = new Color(oceanInfo.aboveAbsorptionModifierTintR, oceanInfo.aboveAbsorptionModifierTintG, oceanInfo.aboveAbsorptionModifierTintB);
                underWater.belowAbsorptionModifier.scale = oceanInfo.belowAbsorptionModifierScale;
                underWater.belowAbsorptionModifier.intensity = oceanInfo.belowAbsorptionModifierIntensity;
                underWater.belowAbsorptionModifier.tint = new Color(oceanInfo.belowAbsorptionModifierTintR, oceanInfo.belowAbsorptionModifierTintG, oceanInfo.belowAbsorptionModifierTintB);

                underWater.aboveInscatterModifier.scale = oceanInfo.aboveInscatterModifierScale;
                underWater.aboveInscatterModifier.intensity = oceanInfo.aboveInscatterModifierIntensity;
                underWater.aboveInscatterModifier.mode = oceanInfo.aboveInscatterModifierMode;
                underWater.aboveInscatterModifier.color = new Color(oceanInfo.aboveInscatterModifierColorR, oceanInfo.aboveInscatterModifierColorG, oceanInfo.aboveInscatterModifierColorB);
                underWater.belowInscatterModifier.scale = oceanInfo.belowInscatterModifierScale;
                underWater.belowInscatterModifier.intensity = oceanInfo.belowInscatterModifierIntensity;
                underWater.belowInscatterModifier.mode = oceanInfo.belowInscatterModifierMode;
                underWater.belowInscatterModifier.color = new Color(oceanInfo.belowInscatterModifierColorR, oceanInfo.belowInscatterModifierColorG, oceanInfo.belowInscatterModifierColorB);

                underWater.refractionIntensity = oceanInfo.refractionIntensity;

            }
                else
                {
                    underWater.enabled = false;
                }
                CetoWaterMannager.Instance.oceanInstance.level = oceanInfo.waterLevel;
                // Applied whether underwater is enabled or not. The value may already have been
                // set to zero by InitOceanConfig when refraction is off.
                underWater.refractionDistortion = oceanInfo.refractionDistortion;

                if (UnderWaterPostEffect.Instance != null)
                {
                    UnderWaterPostEffect.Instance.WaterLevel = oceanInfo.waterLevel;
                }
                if (oceanConfig != null && UnderWaterPostEffect.Instance != null)
                {
                    // Fog needs both the underwater view and below-inscatter. This replaces the
                    // value InitOceanConfig set, which depended on isUnderOcean alone.
                    if (!oceanConfig.isUnderOcean || !oceanConfig.isBelowInscatter)
                    {
                        UnderWaterPostEffect.Instance.isEnableFog = false;
                    }
                    else
                    {
                        UnderWaterPostEffect.Instance.isEnableFog = true;
                    }
                }

                // Reuses a shore mask already on the terrain or adds one. edgeFoamAlpha is copied
                // only when the field was already set before this call.
                if (_autoShoreMask == null)
                {
                    _autoShoreMask = this.gameObject.GetComponent<AddAutoShoreMask>();
                    if (_autoShoreMask == null)
                    {
                         _autoShoreMask = this.gameObject.AddComponent<AddAutoShoreMask>();
                    }                  
                }
                else
                {
                    _autoShoreMask.edgeFoamAlpha = oceanInfo.edgeFoamAlpha;
                }

                // Only Play mode marks the shore mask for play and gives it height data; passing
                // null when the data is missing replaces any earlier height data.
                if (_MapRunTimeMode == RuntimeMode.Play)
                {
                    _autoShoreMask.isPlayMode = true;
                    if (oceanInfo.oceanHeightData != null && oceanInfo.oceanHeightData.heightData != null)
                    {
                        _autoShoreMask.SetHeightData(oceanInfo.oceanHeightData.heightData);
                    }
                    else
                    {
                        _autoShoreMask.SetHeightData(null);
                    }
                }


            }
            _IsShowOcean = oceanInfo.isShowOcean;
            if (!_IsShowOcean)
            {
                HideOcean();
            }

        }
        /// <summary>
        /// Activates the probe only when it exists and is currently inactive; called before the
        /// mobile ocean is built.
        /// </summary>
        public void EnableSkyReflectionProbe()
        {
            if (SkyReflectionProbe != null && !SkyReflectionProbe.activeSelf)
            {
                SkyReflectionProbe.SetActive(true);
            }
        }

        public void DisableSkyReflectionProbe()
        {
            if (SkyReflectionProbe != null && SkyReflectionProbe.activeSelf)
            {
                SkyReflectionProbe.SetActive(false);
            }
        }

        /// <summary>
        /// 安卓海洋系统脚本
        /// 安卓海洋赋值为，Ocean 物体
        /// 不考虑路径
        /// </summary>
        public GameObject InitOceanForAndroid(Cubemap cubMap)
        {
            EnableSkyReflectionProbe();

            //随地形显隐的节点
            GameObject ocean = GameObject.Instantiate(TerrainMgr.Instance.GetResLoader(ResLoaderType.Water).LoadPrefab("Ocean")) as GameObject;
            ocean.transform.SetParent(this.transform, false);
            _OceanSystem = ocean;

            if (_MainCamera != null)
            {
                _OceanSystemGrid = ocean.GetComponent<OceanGrid>();
                ocean.GetComponent<OceanGrid>().SetSkyBoxTexture(cubMap);

                AddCausticsImageEffect();
            }

            return ocean;
        }

        /// <summary>
        /// Reuses the camera's CausticsImageEffect if present, but reloads the "StandardCaustics"
        /// material on each call. The sun light is assigned only when directionLight is set.
        /// </summary>
        public void AddCausticsImageEffect()
        {
            CausticsImageEffect ca = _MainCamera.gameObject.GetComponent<CausticsImageEffect>();
            if (ca == null)
            {
                ca = _MainCamera.gameObject.AddComponent<CausticsImageEffect>();
            }
            ca.CausticsMaterial = TerrainMgr.Instance.GetResLoader(ResLoaderType.Water).LoadMaterial("StandardCaustics");
            _CausticsImageEffect = ca;
            if (directionLight != null)
            {
                ca.SunLight = directionLight;
            }
        }

        /// <summary>
        /// With false the method does nothing. With true it creates the bubble only once, but asks
        /// CetoWaterMannager for a new ocean on every call, so callers check _OceanSystem for null
        /// first.
        /// </summary>
        protected void InitOceanSystem(bool isCreatOcean)
        {
            if (isCreatOcean)
            {
                if (UnderWaterPostEffect.Instance != null && directionLight != null)
                {
                    UnderWaterPostEffect.Instance.SunLight = directionLight;
                }
                if (_bubble == null)
                {
                    _bubble = GameObject.Instantiate(TerrainMgr.Instance.GetResLoader(ResLoaderType.Water).LoadPrefab("VFX_Bubble")) as GameObject;
                    _bubble.transform.SetParent(this.transform, false);
                }
                InitCetoWaterManager();
                _OceanSystem = CetoWaterMannager.Instance.CreateAOcean();
                // Assigning transform.parent keeps the ocean's world position, unlike the
                // SetParent(..., false) calls used elsewhere in this class.
                _OceanSystem.transform.parent = this.transform;
                _autoShoreMask = this.gameObject.GetComponent<AddAutoShoreMask>();
                if (_autoShoreMask == null)
                {
                    _autoShoreMask = this.gameObject.AddComponent<AddAutoShoreMask>();
                }
                if (directionLight != null)
                {
                    CetoWaterMannager.Instance.oceanInstance.m_sun = directionLight.gameObject;
                }
            }
        }

        /// <summary>
        /// Instantiates the "CetoWaterSystem" prefab and adds the camera water effect only when no
        /// manager instance exists. Callers read CetoWaterMannager.Instance right after this call.
        /// </summary>
        public void InitCetoWaterManager()
        {
            if (CetoWaterMannager.Instance == null)
            {

                AddWaterComponentOnTerrainCamera();

                GameObject.Instantiate(TerrainMgr.Instance.GetResLoader(ResLoaderType.Water).LoadPrefab("CetoWaterSystem")).gameObject.transform.SetParent(this.transform, false);
            }
        }

        /// <summary>
        /// The same find-or-add step as the shore-mask block in LoadOceanInfo. edgeFoamAlpha is
        /// copied only when the field was already set.
        /// </summary>
        protected virtual void LoadAutoShoreMask(OceanInfo oceanInfo)
        {
            if (_autoShoreMask == null)
            {
                _autoShoreMask = this.gameObject.GetComponent<AddAutoShoreMask>();
                if (_autoShoreMask == null)
                {
                     _autoShoreMask = this.gameObject.AddComponent<AddAutoShoreMask>();
                }
            }
            else
            {
                _autoShoreMask.edgeFoamAlpha = oceanInfo.edgeFoamAlpha;
            }
        }
        #endregion

        #region --------光照信息实现逻辑-------
        /// <summary>
        /// 根据解析数据生成对应的灯光对象
        /// </summary>
        /// <param name="lightInfo"></param>
        protected void LoadLightInfo(LightInfo lightInfo)
        {
            if (lightInfo.pointLightList != null && lightInfo.pointLightList.Count != 0)
            {
                foreach (PointLightInfo pointInfo in lightInfo.pointLightList)
                {
                    BaseLight light = LightBaseManager.Instance.CreateLight<BaseLight>(LightType.Point);
                    light.transform.position = new Vector3(pointInfo.posX, pointInfo.posY, pointInfo.posZ);
                    light.transform.localEulerAngles = new Vector3(pointInfo.rotateX, pointInfo.rotateY, pointInfo.rotateZ);
                    light.SetColor(new Color(pointInfo.colorR, pointInfo.colorG, pointInfo.colorB, pointInfo.colorA));
                    light.SetIntensity(pointInfo.intensity);
                    light.SetRange(pointInfo.range);
                }
            }
            if (lightInfo.spotLightList != null && lightInfo.spotLightList.Count != 0)
            {
                foreach (SpotLightInfo spotInfo in lightInfo.spotLightList)
                {
                    SpotLight spot = LightBaseManager.Instance.CreateLight<SpotLight>(LightType.Spot);
                    spot.transform.position = new Vector3(spotInfo.posX, spotInfo.posY, spotInfo.posZ);
                    spot.transform.localEulerAngles = new Vector3(spotInfo.rotateX, spotInfo.rotateY, spotInfo.rotateZ);
                    spot.SetColor(new Color(spotInfo.colorR, spotInfo.colorG, spotInfo.colorB, spotInfo.colorA));
                    spot.SetIntensity(spotInfo.intensity);
                    spot.SetRange(spotInfo.range);
                    spot.SetSpotAngle(spotInfo.SpotAngle);
                }
            }
        }
        #endregion

        #region ---------加载焦散--------
        protected void LoadCausticsInfo(CausticsInfo causticsInfo, OceanConfig oceanConfig = null)
        {
            // Depends on LoadOceanInfo or ShowOcean having set _IsShowOcean; without a visible
            // ocean no caustics are configured.
            if (!_IsShowOcean)
            {
                return;
            }

            if (causticsInfo != null)
            {
                // May zero causticsInfo.intensity in place before the desktop branch copies it
                // into CausticsMgr. The mobile branch uses fixed values and does not read
                // causticsInfo afterwards.
                InitCausticsConfig(causticsInfo, oceanConfig);
                if (PlatformUtils.IsMobile())
                {
                    CausticsImageEffect caustics = _MainCamera.gameObject.GetComponent<CausticsImageEffect>();
                    //安卓焦散尺寸只有一个参数
                    caustics.CausticSacle = 8.33f;
                    //安卓纹理受光照影响干扰边角，弱化cutics
                    caustics.CausticStrength = 0.4f;
                    caustics.CauseticDepth = 60.0f;
                }
                else
                {
                    CausticsMgr._Instance._CausticsSize = causticsInfo.size;
                    CausticsMgr._Instance._CausticColor = new Color(causticsInfo.colorR, causticsInfo.colorG, causticsInfo.colorB);
                    CausticsMgr._Instance._CausticIntensity = causticsInfo.intensity;
                    CausticsMgr._Instance._MipLevel = causticsInfo.mipLevel;
                    CausticsMgr._Instance._MaxDepth = causticsInfo.maxDepth;
                    CausticsMgr._Instance._BeginPos = causticsInfo.beginPos;
                }
            }
        }

        /// <summary>
        /// Writes into the CausticsInfo passed in; a null config, or one with caustics rays on,
        /// leaves it unchanged.
        /// </summary>
        void InitCausticsConfig(CausticsInfo causticsInfo, OceanConfig oceanConfig)
        {
            if (oceanConfig != null)
            {
                if (!oceanConfig.isCausticsRay)
                {
                    causticsInfo.intensity = 0.0f;
                }
            }
        }

        #endregion

        #region ---------加载草-------
        protected void LoadGPUInstancerDec(GPUInstancerDecInfo info)
        {
            // A null section is ignored; otherwise the data goes to the GPU-instanced decoration
            // manager singleton.
            if (info == null)
            {
                return;
            }
      
            GPUInstancer.GPUInstancerDecManager.GetInstance().LoadGPUInstancerInfo(info);
        }

        #endregion

        #region -----------路径信息实现------
        /// <summary>
        /// 加载路径信息
        /// </summary>
        /// <param name="roadInfo"></param>
        protected void LoadRoad(RoadInfo roadInfo)
        {
            if (roadInfo == null)
            {
                return;
            }
            if (roadInfo.index == null || roadInfo.roadPoint == null)
            {
                return;
            }

            // Makes sure a RoadManager exists before GetInstance() is dereferenced below.
            InitRoadManager();
            List<int> index = roadInfo.index;

            List<RoadPointInfo> roadPointInfo = roadInfo.roadPoint;
            List<RoadPoint> roadPointList = new List<RoadPoint>();
            for (int i = 0; i < roadPointInfo.Count; i++)
            {
                RoadPoint roadPoint = new RoadPoint();
                roadPoint.point = new Vector3(roadPointInfo[i].pointX, roadPointInfo[i].pointY, roadPointInfo[i].pointZ);
                roadPoint._iMatIdex = roadPointInfo[i].matIdex;
                // A missing link list becomes an empty one, so every road point gets a non-null
                // linkPoints list.
                roadPoint.linkPoints = LoadRoadPointInfo(roadPointInfo[i].linkPoints ?? new List<RoadPointInfo>());
                roadPointList.Add(roadPoint);
            }

            Dictionary<int, RoadPoint> roadPointDic = new Dictionary<int, RoadPoint>();
            for (int i = 0; i < index.Count; i++)
            {
                roadPointDic[index[i]] = roadPointList[i];
            }

            RoadManager.GetInstance().SetRoadPointDic(roadPointDic);

            List<int> indexArcLinePoints = roadInfo.arcLinePointsIndex;
            List<ArcLinePointsListInfo> arcLinePointsListInfo = roadInfo.arcLinePointsListInfo;
            if (indexArcLinePoints != null && arcLinePointsListInfo != null)
            {
                List<List<Vector3>> arcLinePointsList = new List<List<Vector3>>();
                for (int j = 0; j < arcLinePointsListInfo.Count; j++)
                {
                    List<ArcLinePointsInfo> vectorList = arcLinePointsListInfo[j].vectorList;
                    List<Vector3> arcLinePointFinalList = new List<Vector3>();
                    for (int k = 0; k < vectorList.Count; k++)
                    {
                        Vector3 arcLinePoint = new Vector3(vectorList[k].vectorX, vectorList[k].vectorY, vectorList[k].vectorZ);
                        arcLinePointFinalList.Add(arcLinePoint);
                    }
                    arcLinePointsList.Add(arcLinePointFinalList);
                }
                Dictionary<int, List<Vector3>> arcLinePointDic = new Dictionary<int, List<Vector3>>();
                for (int j = 0; j < indexArcLinePoints.Count; j++)
                {
                    arcLinePointDic[indexArcLinePoints[j]] = arcLinePointsList[j];
                }
                RoadManager.GetInstance().SetArcLinePointsDic(arcLinePointDic);
            }

            // Uses a null-conditional call, unlike the earlier direct calls on the same manager.
            RoadManager.GetInstance()?.UpdateRoad();
        }

        /// <summary>
        /// Builds link points depth-first, recursing into each entry's own links. A null linkPoints
        /// entry is replaced with an empty list in the input data itself, which ends the recursion
        /// at that node.
        /// </summary>
        List<RoadPoint> LoadRoadPointInfo(List<RoadPointInfo> infoList)
        {
            List<RoadPoint> linkPointList = new List<RoadPoint>();
            for (int i = 0; i < infoList.Count; i++)
            {
                RoadPoint roadPoint = new RoadPoint();
                roadPoint.point = new Vector3(infoList[i].pointX, infoList[i].pointY, infoList[i].pointZ);
                roadPoint._iMatIdex = infoList[i].matIdex;
                if (infoList[i].linkPoints == null)
                {
                    infoList[i].linkPoints = new List<RoadPointInfo>();
                }
                roadPoint.linkPoints = LoadRoadPointInfo(infoList[i].linkPoints);
                linkPointList.Add(roadPoint);
            }
            return linkPointList;
        }
        #endregion        

        #region ------------加载笔刷参数-------
        void LoadBrushArg(BrushArgInfo brushInfo)
        {            
            if (brushInfo == null)
            {
                return;
            }

            BrushData.Instance.BuildBrushShape = brushInfo.buildBrushShape;
            BrushData.Instance.BuildBrushSize = brushInfo.buildBrushSize;
            BrushData.Instance.BuildBrushStrength = brushInfo.buildBrushStrength;     
            BrushData.Instance.IsLockSurface = brushInfo.isLockSurface;

            BrushData.Instance.DigBrushShape = brushInfo.digBrushShape;
            BrushData.Instance.DigBrushSize = brushInfo.digBrushSize;
            BrushData.Instance.DigBrushStrength = brushInfo.digBrushStrength;
            BrushData.Instance.DigBrushNoPenetra = brushInfo.digBrushNoPenetra;
            
            BrushData.Instance.SmoothBrushSize = brushInfo.smoothBrushSize;
            BrushData.Instance.SmoothBrushStrength = brushInfo.smoothBrushStrength;
            
            BrushData.Instance.HorFlattenBrushShape = brushInfo.horFlattenBrushShape;
            BrushData.Instance.HorFlattenBrushSize = brushInfo.horFlattenBrushSize;
            BrushData.Instance.HorFlattenBrushStrength = brushInfo.horFlattenBrushStrength;
            BrushData.Instance.HorFlattenBrushHeight = brushInfo.horFlattenBrushHeight;
            
            BrushData.Instance.SurFlattenBrushShape = brushInfo.surFlattenBrushShape;
            BrushData.Instance.SurFlattenBrushSize = brushInfo.surFlattenBrushSize;
            BrushData.Instance.SurFlattenBrushStrength = brushInfo.surFlattenBrushStrength;
            BrushData.Instance.SurFlattenBrushHeight = brushInfo.surFlattenBrushHeight;

            BrushData.Instance.RoughenBrushSize = brushInfo.roughenBrushSize;
            BrushData.Instance.RoughenBrushStrength = brushInfo.roughenBrushStrength;       

            BrushData.Instance.EronsionBrushSize = brushInfo.eronsionBrushSize;
            BrushData.Instance.EronsionBrushStrength = brushInfo.eronsionBrushStrength;
            BrushData.Instance.EronsionBrushLock = brushInfo.eronsionBrushLock;

            BrushData.Instance.RigidityBrushSize = brushInfo.rigidityBrushSize;
            BrushData.Instance.RigidityBrushStrength = brushInfo.rigidityBrushStrength;
        }
        #endregion

        #region -----------加载区域海水体-------
        //***********************区域海水体********************
        protected void LoadAreaWaterInfo(AreaWaterInfo areaWaterInfo, List<AreaWaterConfig>listAreaConfig = null)
        {
            if(areaWaterInfo == null || areaWaterInfo.waterList == null)
            {
                return;
            }

            for (int i = 0;i < areaWaterInfo.waterList.Count;i ++)
            {
                AreaWaterManager._Instance.CreateAreaWaterByFileData(areaWaterInfo.waterList[i], this._MapRunTimeMode == RuntimeMode.Edit);
            }  
            InitAreaWaterConfig(listAreaConfig);
        }

        /// <summary>
        /// Configs are matched to waters by position: the i-th entry enumerated from the manager's
        /// dictionary receives listAreaConfig[i]. Waters beyond the end of the list, or all waters
        /// when the list is null, keep their current settings.
        /// </summary>
        void InitAreaWaterConfig(List<AreaWaterConfig>listAreaConfig = null)
        {
            
            //安卓区域海配置参数
            if (PlatformUtils.IsMobile())
            {
                Dictionary<GameObject, MobileWaterComponent> mobileWater = AreaWaterManager._Instance._MobileWaters;

                int index = 0;
                foreach (var item in mobileWater)
                {
                    if(listAreaConfig != null && index < listAreaConfig.Count)
                    {

                        AreaWaterConfig config = listAreaConfig[index];
                        item.Value.reflectionColor = new Color32(255, 255, 255, 255);
                        item.Value.skyColor = new Color32(96, 147, 210, 255);
                        item.Value.FogColor = new Color32(10, 105, 124, 255);
                        if (!config.isWave)
                        {
                            item.Value.OceanMinWave();
                        }
                        item.Value.DeepWaterColor = new Color32(0, 19, 30, 255);
                        // Mobile fog needs both below-inscatter and underwater; caustics are
                        // always turned off for mobile area water.
                        item.Value.isEnableFog = config.isBelowInscatter && config.isUnderWater;
                        item.Value.isEnableCaustics = false;
                        // Turning off either refraction or underwater sets the reflection normal
                        // offset to 0.
                        if (!config.isRefraction || !config.isUnderWater)
                        {
                         item.Value.RelectionNormalOffset = 0;
                        }
                    }
                    index++;
                }
                
            }
            else //PC端区域海配置
            {
                Dictionary<GameObject, AreaWater> areaWater = AreaWaterManager._Instance._AreaWaters;
                int index = 0;
                foreach (KeyValuePair<GameObject, AreaWater> item in areaWater)
                {
                    // Unlike the mobile branch, null config entries are skipped here, while the
                    // index still advances so later configs stay aligned.
                    if (listAreaConfig != null && index < listAreaConfig.Count && listAreaConfig[index] != null)
                    {
                      

                        AreaWaterConfig config = listAreaConfig[index];
                        item.Key.GetComponent<WaveSpectrum>().disableDisplacements = !config.isWave;
                        item.Key.GetComponent<PlanarReflection>().enabled = config.isReflection;
                        UnderWater underWater = item.Key.GetComponent<UnderWater>();
                        //杜绝改参数时，出现的波浪隆起带
                        if (!config.isUnderWater)
                        {
                            // The underwater keyword is removed from all three materials before
                            // the component is disabled, so the materials stop rendering
                            // underwater effects even though the component no longer updates them.
                            underWater.waterTopSideMat.DisableKeyword("CETO_UNDERWATER_ON");
                            underWater.waterUnderSideMat.DisableKeyword("CETO_UNDERWATER_ON");
                            underWater.m_underMaterial.DisableKeyword("CETO_UNDERWATER_ON");
                        }
                        underWater.enabled = config.isUnderWater;
                        // The post effect needs both underwater and below-inscatter; refraction
                        // below needs both underwater and refraction, and turning it off also sets
                        // refractionDistortion to zero.
                        if (!config.isUnderWater || !config.isBelowInscatter)
                        {
                            item.Value.isWaterPostEffect = false;
                        }
                        else
                        {
                            item.Value.isWaterPostEffect = true;
                        }
                        if (!config.isUnderWater || !config.isRefraction)
                        {
                            item.Value.isWaterRefraction = false;
                            underWater.refractionDistortion = 0;
                        }
                        else
                        {
                            item.Value.isWaterRefraction = true;
                        }

                    }
                    index++;
                }
            }
        }
        //***********************区域海水体********************
        #endregion

        #region ------------加载遮罩内容(弃用)------
        /// <summary>
        /// 加载曲线数据（曲面沿着曲线走）
        /// </summary>
        /// <param name="vectorLineInfo"></param>
        /// <returns></returns>
        List<Vector2> LoadCurvePoints(VectorLineInfo vectorLineInfo)
        {
            List<Vector2> points = new List<Vector2>();
            List<VectorLinePointInfo> pointList = vectorLineInfo.points;
            for (int i = 0; i < pointList.Count; i++)
            {
                Vector2 point = new Vector2(pointList[i].PosX, pointList[i].PosY);
                points.Add(point);
            }
            return points;               
        }
        #endregion

        #region ------------更新光源（临时实现，后期改为动态配置用绑定实现）
        /// <summary>
        /// 更新方向光
        /// </summary>
        /// <param name="dirLight"></param>
        public void UpdateDirLight(Light dirLight)
        {
            // A null light is ignored. Otherwise the new light is stored and wired to the mobile
            // ocean grid and caustics effect, or to the desktop ocean and post effect, and then
            // the light event fires whether or not an ocean exists.
            if(dirLight == null)
            {
                return;
            }
            directionLight = dirLight;
            if (_OceanSystem != null)
            {
                if (PlatformUtils.IsMobile())
                {
                    OceanGrid ocean = _OceanSystem.GetComponent<OceanGrid>();
                    if (ocean != null)
                    {
                        ocean.SunLight = directionLight;
                    }
                    //安卓焦散
                    CausticsImageEffect caustics = _MainCamera.GetComponent<CausticsImageEffect>();
                    if (caustics != null)
                    {
                        caustics.SunLight = directionLight;
                    }
                }              
                else
                {
                    if (directionLight != null && CetoWaterMannager.Instance.oceanInstance != null)
                    {
                        CetoWaterMannager.Instance.oceanInstance.m_sun = directionLight.gameObject;
                    }

                    if (UnderWaterPostEffect.Instance != null)
                    {
                        UnderWaterPostEffect.Instance.SunLight = directionLight;
                    }
                }
            }
            if(_UpdateDirectionalLightEvent != null)
            {
                _UpdateDirectionalLightEvent();
            }
        }

        #endregion

        #region ----------加载文件（加入了回调机制）------
        /// <summary>
        /// 从单独文件加载模型
        /// </summary>
        /// <param name="path">文件名，模型文件和配置文件均使用相同文件名加上不同后缀</param> 
        internal virtual bool LoadMapFile(string path, RuntimeMode mode, Action<Action> onMeshCreated = null, OceanConfig oceanConfig = null, List<AreaWaterConfig> listAreaConfig = null)
        {
            FileInfo file = new FileInfo(path);

            var stream = file.OpenRead();
            var extension = file.Extension;
            
            return LoadMapFile(stream, extension, mode, onMeshCreated, oceanConfig, listAreaConfig);
        }

        /// <summary>
        /// Order matters: the loader is cleared, local sprite data loads first, the ocean,
        /// area-water and entry-point configs are read, and then the map is parsed. The remaining
        /// textures load only when the derived class calls onMeshCreated. The return value is the
        /// synchronous result of the stream overload.
        /// </summary>
        internal bool LoadConfigAndLocalMapData(ConfigFileData dataConfigFile, RuntimeMode mode)
        {
            textureLoader.Clear();

            // 先读取 Sprite，同时抽离出 Texture 信息
            // remainList 是剩下的需要依次加载的
            var remainList = textureLoader.LoadMaterialConfigInfoFromLocal(dataConfigFile.m_MaterialConfigInfo);
            var oceanConfig = GetOceanConfig(dataConfigFile);
            var configAreaList = GetAreaWaterConfig(dataConfigFile);

            GetEntryPointInfo(dataConfigFile);
            var syncLoadSuccess = LoadMapFile(dataConfigFile.m_strMapFile, mode, (Action action) => {
                // LoadMapFile 毕竟是异步的，现在开始加载需要依次加载的贴图
                textureLoader.LoadMaterialConfigInfo(remainList, action);
            }, oceanConfig, configAreaList);

            return syncLoadSuccess;
        }

        /// <summary>
        /// 加载森林系统一体化编辑器和下载中心编辑器的config文件的数据和.ter文件（加入回调）
        /// </summary>
        /// <param name="dataConfigFile">点选文件的configh文件数据</param>
        /// <param name="onFinishedCallback">加载完成回调</param>
        internal void LoadConfigAndNDRMapData(ConfigFileData dataConfigFile, RuntimeMode mode, Action<bool> onFinishedCallback)
        {
            textureLoader.Clear();

            string jsonId = dataConfigFile.m_strMapFileGuid;
            if (string.IsNullOrEmpty(jsonId))
            {
                if (onFinishedCallback != null)
                {
                    onFinishedCallback(false);
                }
                return;
            }


            // 先读取 Sprite，同时抽离出 Texture 信息
            // remainList 是剩下的需要依次加载的（主要是释放残余IO流内存，设置模型纹理安所选当前ter文件，读寄生解析文件）
            List<Tuple<string, string, uint>> remainList = textureLoader.LoadMaterialConfigInfoFromLocal(dataConfigFile.m_MaterialConfigInfo);

            // The download completes asynchronously; the callback receives the stream and the
            // downloaded file name, and a null stream reports false.
            AssetBundleLoader.Instance.GetDownLoadResource().LoadTerrainFileFromNDR(jsonId, (Stream streamFileMap, string strDownFileName) =>
            {
                if (this == null)  // 可能地形销毁了但是资源下载有延迟导致该回调有问题
                {                  
                    if (onFinishedCallback != null)
                    {
                        onFinishedCallback(false);
                    }
                    return;
                }

                if (streamFileMap != null)
                {
                    int index = strDownFileName.IndexOf('.');
                    // Keeps only the text after the last dot of the file name. For example
                    // "map.v2.ter": the first dot is at index 3, the substring is ".v2.ter",
                    // splitting on '.' gives "", "v2", "ter", and the result is ".ter".
                    string t_strFileName = strDownFileName.Substring(index, strDownFileName.Length - index);

                    var tempFileExtension = t_strFileName.Split('.');
                    t_strFileName = "." + tempFileExtension[tempFileExtension.Length - 1];

                    // LoadMapFile 毕竟是异步的，现在开始加载需要依次加载的贴图
                    System.Action<System.Action> onMeshCreated = (System.Action action) => {
                        textureLoader.LoadMaterialConfigInfo(remainList, action);
                    };
                    this.LoadTerrainEvent?.OnProgress(0.3f);
                    var oceanConfig = GetOceanConfig(dataConfigFile);
                    var configAreaList = GetAreaWaterConfig(dataConfigFile);

                    GetEntryPointInfo(dataConfigFile);
                    // Runs the same sequence as LoadConfigAndLocalMapData, but with the downloaded
                    // stream and its derived extension.
                    var syncLoadSuccess = LoadMapFile(streamFileMap, t_strFileName, mode, onMeshCreated, oceanConfig, configAreaList);
                    
                    if (onFinishedCallback != null)
                    {
                        onFinishedCallback(syncLoadSuccess);
                    }
                }
                else
                {
                    if (onFinishedCallback != null)
                    {
                        onFinishedCallback(false);
                    }
                }
            });
        }

        /// <summary>
        /// Returns null when the section is missing or empty, which LoadAreaWaterInfo and
        /// InitAreaWaterConfig treat as "no config". Otherwise the five flags are copied entry by
        /// entry into new objects, in the same order.
        /// </summary>
        private List<AreaWaterConfig> GetAreaWaterConfig(ConfigFileData dataConfigFile)
        {
            List<AreaWaterConfig> configAreaList = null;
            if (dataConfigFile.m_AreaWaterConfigInfo != null && dataConfigFile.m_AreaWaterConfigInfo.listAreaWaterConfigData.Count > 0)
            {
                configAreaList = new List<AreaWaterConfig>();
                foreach (var areaConfig in dataConfigFile.m_AreaWaterConfigInfo.listAreaWaterConfigData)
                {
                    var areaWaterConfig = new AreaWaterConfig();
                    areaWaterConfig.isWave = areaConfig.isWave;
                    areaWaterConfig.isReflection = areaConfig.isReflection;
                    areaWaterConfig.isUnderWater = areaConfig.isUnderWater;
                    areaWaterConfig.isBelowInscatter = areaConfig.isBelowInscatter;
                    areaWaterConfig.isRefraction = areaConfig.isRefraction;
                    configAreaList.Add(areaWaterConfig);
                }
            }

            return configAreaList;
        }

        /// <summary>
        /// Returns null when the config has no ocean section, which makes InitOceanConfig a no-op;
        /// otherwise it copies the seven flags one by one.
        /// </summary>
        private OceanConfig GetOceanConfig(ConfigFileData dataConfigFile)
        {
            OceanConfig oceanConfig = null;
            if (dataConfigFile.m_oceanConfigData != null)
            {
                oceanConfig = new OceanConfig();
                oceanConfig.isLoadFoam = dataConfigFile.m_oceanConfigData.isLoadFoam;
                oceanConfig.isUnderOcean = dataConfigFile.m_oceanConfigData.isUnderOcean;
                oceanConfig.isBelowInscatter = dataConfigFile.m_oceanConfigData.isBelowInscatter;
                oceanConfig.isRefraction = dataConfigFile.m_oceanConfigData.isRefraction;
                oceanConfig.isCausticsRay = dataConfigFile.m_oceanConfigData.isCausticsRay;
                oceanConfig.isWave = dataConfigFile.m_oceanConfigData.isWave;
                oceanConfig.isReflection = dataConfigFile.m_oceanConfigData.isReflection;
            }

            return oceanConfig;
        }

        /// <summary>
        /// Creates EntryPoint on first use and overwrites it on each load that has entry data. A
        /// config without entry data leaves the previous EntryPoint untouched.
        /// </summary>
        private void GetEntryPointInfo(ConfigFileData dataConfigFile)
        {
            if (dataConfigFile.m_entryPointConfigInfo != null)
            {
                if (EntryPoint == null)
                {
                    EntryPoint = new EntryPointInfo();
                }

                EntryPointConfigData entryPointConfigData = dataConfigFile.m_entryPointConfigInfo;
                EntryPoint.position = new Vector3(entryPointConfigData.posX, entryPointConfigData.posY, entryPointConfigData.posZ);
                EntryPoint.rotation = new Quaternion(entryPointConfigData.rotationX, entryPointConfigData.rotationY, entryPointConfigData.rotationZ, entryPointConfigData.rotationW);
                EntryPoint.scale = new Vector3(entryPointConfigData.scaleX, entryPointConfigData.scaleY, entryPointConfigData.scaleZ);
            }
        }
        #endregion 

        #region ----------用以判断本地资源历史信息（主要用于下载中心编辑器模式下，编辑过程中是否本地化操作过地形资源）------
        /// <summary>
        /// 判断区域是否使用本地贴图
        /// </summary>
        public bool IsHasUseLocalTexture()
        {
            bool flag = false;
            List<int> list = TerrainMap.GetInstance().GetAllTexList();
            for (int i = 0; list != null && i < list.Count; i++)
            {
                uint textureId = MaterialMgr.Instance.GetTextureInfoByIndex(list[i]).uTextureID;

                if (TextureManager.Instance.IsLocalID(textureId))
                {
                    flag = true;
                    break;
                }
            }

            return flag;
        }

        /// <summary>
        /// 区域是否存在本地饰品
        /// </summary>
        public bool IsHasUseLocalDecoration()
        {
            bool flag = false;
            if (_decorationObjectMgr != null)
            {
                flag = _decorationObjectMgr.HasUseLocalDecoration;
            }

            return flag;
        }

        /// <summary>
        /// Checks only the variant selected by the argument true; the other VR view is not
        /// examined.
        /// </summary>
        public bool isHasUseLocalVRView()
        {
            bool flag = false;
            //读取VR表演
            if (DistanceViewManager._Instance != null && DistanceViewManager._Instance.IsLocalResource(true))
            {
                flag = true;
            }
            return flag;
        }
        #endregion

        /// <summary>
        /// Resolves the old texture's material index synchronously and reports success without
        /// changes when the ids match or the old texture is not in use. It then loads the new
        /// texture asynchronously and applies it to MaterialMgr before looking up its index. Only
        /// when both indices are valid and differ does it call the abstract index-based
        /// ReplaceTexture.
        /// </summary>
        public void ReplaceTexture(string oldJsonResourceId, string newJsonResourceId, Action<bool> callback)
        {
            if (oldJsonResourceId == newJsonResourceId)
            {
                callback(true);
                return;
            }

            var oldTextureID = TextureManager.Instance.GetTextureIDByJsonGuid(oldJsonResourceId);
            if (!TextureManager.Instance.IsValidID(oldTextureID))
            {
                Debug.LogFormat("贴图 {0} 未被使用", oldJsonResourceId);
                callback(true);
                return;
            }
            var oldTextureIndex = MaterialMgr.Instance.GetTextureIndexByTextureID(oldTextureID);
            if (oldTextureIndex == -1)
            {
                Debug.LogFormat("贴图 {0} 未被使用, {1}", oldJsonResourceId, oldTextureID);
                callback(true);
                return;
            }

            TextureManager.Instance.AddTextureByJsonGuid(newJsonResourceId, (bool success2, uint newTextureId) =>
            {
                if (!success2)
                {
                    Debug.LogErrorFormat("加载贴图 {0} 失败", newJsonResourceId);
                    callback(false);
                    return;
                }
                // The new texture is applied first so that it has a material index to look up; -1
                // after applying is treated as a load failure.
                MaterialMgr.Instance.ApplyTextureByID(newTextureId);
                var newTextureIndex = MaterialMgr.Instance.GetTextureIndexByTextureID(newTextureId);
                if (newTextureIndex == -1)
                {
                    Debug.LogErrorFormat("加载贴图 {0} 失败", newJsonResourceId);
                    callback(false);
                    return;
                }

                if (oldTextureIndex == newTextureIndex)
                {
                    callback(true);
                    return;
                }

                ReplaceTexture(oldTextureIndex, newTextureIndex);
                callback(true);
            });
        }

        #region ---------------高级扩展------------

        #region --------空气墙、水area移除--------

        /// <summary>
        /// 设置区域海反射层遮罩
        /// </summary>
        /// <returns>成功设置返回true，否则返回false.</returns>
        /// <param name="_waterLayers">_water layers.</param>
        public bool InitAreaWaterRefectionLayerMask(HashSet<TerrainLayer> _waterLayers)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            if (CetoWaterMannager.Instance == null)
            {
                InitCetoWaterManager();
            }

            CetoWaterMannager.Instance.InitACetoWaterLayerMask(_waterLayers);

            //设置地形中已存在水体
            this.SetAreaWaterReflectionLayerMask(_waterLayers);

            // Returns true even though the result of SetAreaWaterReflectionLayerMask is ignored.
            return true;
        }

        /// <summary>
        /// 初始化区域海的是否被地形上的波遮挡
        /// 关闭影响性能
        /// 开启布料不碰撞水体，悬浮在区域海表面
        /// </summary>
        /// <returns>成功返回true.</returns>
        /// <param name="disableDisplacement">是否屏蔽区域海被地形波盖着  默认false（相当于默认碰撞）.</param>
        public bool InitAreaWaterDisplacements(bool disableDisplacement)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            if (CetoWaterMannager.Instance == null)
            {
                InitCetoWaterManager();
            }

            CetoWaterMannager.Instance.InitACetoWaterDisplacements(disableDisplacement);

            //设置所有区域海被地形波盖着
            this.SetWaterDisplacements(disableDisplacement);

            return true;
        }

        /// <summary>
        /// 初始化区域海波浪密度
        /// </summary>
        /// <returns>The initialize water wave density.</returns>
        /// <param name="fourierSize">Fourier size.</param>
        public bool InitAreaWaterFourierSize(FOURIER_SIZE fourierSize)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            if (CetoWaterMannager.Instance == null)
            {
                InitCetoWaterManager();
            }

            CetoWaterMannager.Instance.InitACetoWaterFourierSize(fourierSize);

            //设置地形中已加载的水波纹理大小
            this.SetAreaWaterFourierSize(fourierSize);

            return true;

        }

        /// <summary>
        /// 设置地形中已存在区域水体的反射层遮罩
        /// </summary>
        /// <returns>成功返回true.</returns>
        /// <param name="_waterLayers">反射层级.</param>
        public bool SetAreaWaterReflectionLayerMask(HashSet<TerrainLayer> _waterLayers)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            foreach (KeyValuePair<GameObject, AreaWater> water in AreaWaterManager._Instance._AreaWaters)
            {
                water.Value.SetLayerMask(_waterLayers);
            }

            return true;
        }

        /// <summary>
        /// 初始化区域水体横波扭曲密度
        /// </summary>
        /// <returns>成功返回true.</returns>
        /// <param name="numberOfGrid">水波互相扭曲密度 大小从1开始取值.</param>
        public bool InitAreaWaterNumberOfGrids(int numberOfGrid)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            if (CetoWaterMannager.Instance == null)
            {
                InitCetoWaterManager();
            }

            CetoWaterMannager.Instance.InitAreaWaterNumberOfGrids(numberOfGrid);

            //设置地形中已加载的水波纹理大小
            this.SetAreaWaterNumberOfGrids(numberOfGrid);

            return true;
        }

        /// <summary>
        /// 设置地形中已存在区域水体横波扭曲密度
        /// </summary>
        /// <returns>成功返回true.</returns>
        /// <param name="numberOfGrid">水波互相扭曲密度 大小从1开始取值.</param>
        public bool SetAreaWaterNumberOfGrids(int numberOfGrid)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            foreach (KeyValuePair<GameObject, AreaWater> water in AreaWaterManager._Instance._AreaWaters)
            {
                water.Value.SetNumberOfGrids(numberOfGrid);
            }

            return true;
        }

        /// <summary>
        /// 设置地形中已存在水体是否受地形的波影响
        /// </summary>
        /// <returns>成功返回true.</returns>
        /// <param name="disableDisplacement">是否开启区域海被地形波盖着 默认false（相当于默认碰撞）.</param>
        public bool SetWaterDisplacements(bool disableDisplacement)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            foreach (KeyValuePair<GameObject, AreaWater> water in AreaWaterManager._Instance._AreaWaters)
            {
                water.Value.SetDisplacements(disableDisplacement);
            }

            return true;
        }

        /// <summary>
        /// 设置地形中已存在区域水体波浪密度
        /// </summary>
        /// <returns>成功返回true.</returns>
        /// <param name="fourierSize">Fourier size.</param>
        public bool SetAreaWaterFourierSize(FOURIER_SIZE fourierSize)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            foreach (KeyValuePair<GameObject, AreaWater> water in AreaWaterManager._Instance._AreaWaters)
            {
                water.Value.SetFourierSize(fourierSize);
            }

            return true;
        }

        /// <summary>
        /// 设置所有水无论是区域海还是海洋，统一开启地形反遮罩海水位
        /// </summary>
        /// <param name="_oceanLayers"></param>
        public bool InitOceanRefectionLayerMask(HashSet<TerrainLayer> _oceanLayers)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            if (CetoWaterMannager.Instance == null)
            {
                InitCetoWaterManager();
            }

            CetoWaterMannager.Instance.InitACetoOceanLayerMask(_oceanLayers);

            this.SetOceanRefectionLayerMask(_oceanLayers);

            return true;
        }

        /// <summary>
        /// 初始化海洋被地形波遮挡
        /// 关闭影响性能
        /// 开启布料不碰撞水体，悬浮在区域海表面
        /// </summary>
        /// <returns>成功返回true.</returns>
        /// <param name="disableDisplacement">是否（disable选项）屏蔽区域海被地形波盖着  默认false（相当于默认碰撞）.</param>
        public bool InitOceanDisplacements(bool disableDisplacement)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            if (CetoWaterMannager.Instance == null)
            {
                InitCetoWaterManager();
            }
            CetoWaterMannager.Instance.InitACetoOceanDisplacements(disableDisplacement);
            this.SetOceanDisplacements(disableDisplacement);

            return true;
        }

        /// <summary>
        /// 初始化海洋系统波浪密度
        /// </summary>
        /// <returns>The initialize water wave density.</returns>
        /// <param name="fourierSize">Fourier size.</param>
        public bool InitOceanFourierSize(FOURIER_SIZE fourierSize)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            if (CetoWaterMannager.Instance == null)
            {
                InitCetoWaterManager();
            }

            CetoWaterMannager.Instance.InitACetoOceanFourierSize(fourierSize);

            this.SetOceanFourierSize(fourierSize);

            return true;
        }

        /// <summary>
        /// 初始化海洋系统水横波扭曲密度
        /// </summary>
        /// <returns>成功返回true.</returns>
        /// <param name="numberOfGuid">水波互相扭曲密度 大小从1开始取值.</param>
        public bool InitOceanNumberOfGrids(int numberOfGuid)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            if (CetoWaterMannager.Instance == null)
            {
                InitCetoWaterManager();
            }

            CetoWaterMannager.Instance.InitACetoOceanNumberOfGrids(numberOfGuid);

            this.SetOceanNumberOfGuid(numberOfGuid);

            return true;
        }

        /// <summary>
        /// 设置海洋扭曲的波浪密度
        /// </summary>
        /// <returns>成功返回true.</returns>
        /// <param name="numberOfGuid">水波互相扭曲密度 大小从1开始取值.</param>
        public bool SetOceanNumberOfGuid(int numberOfGuid)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            if (CetoWaterMannager.Instance == null || CetoWaterMannager.Instance.oceanInstance == null)
            {
                UnityEngine.Debug.LogWarning("该地形没有水体");
                return false;
            }
            CetoWaterMannager.Instance.SetOceanNumberOfGrids(numberOfGuid);
            return true;
        }

        /// <summary>
        /// 设置地形中已存在海洋是否受地形的波影响
        /// </summary>
        /// <returns>成功返回true.</returns>
        /// <param name="disableDisplacement">是否开启海洋被地形波盖着 默认false（相当于默认碰撞）.</param>
        public bool SetOceanDisplacements(bool disableDisplacement)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            if (CetoWaterMannager.Instance == null || CetoWaterMannager.Instance.oceanInstance == null)
            {
                UnityEngine.Debug.LogWarning("该地形没有水体");
                return false;
            }

            CetoWaterMannager.Instance.SetOceanDisplacements(disableDisplacement);

            return true;
        }

        /// <summary>
        /// 设置地形中已存在海洋波浪密度
        /// </summary>
        /// <returns>成功返回true.</returns>
        /// <param name="fourierSize">Fourier size.</param>
        public bool SetOceanFourierSize(FOURIER_SIZE fourierSize)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            if (CetoWaterMannager.Instance == null || CetoWaterMannager.Instance.oceanInstance == null)
            {
                UnityEngine.Debug.LogWarning("该地形没有水体");
                return false;
            }

            CetoWaterMannager.Instance.SetOceanFourierSize(fourierSize);

            return true;
        }


        /// <summary>
        /// 设置海水反射层级遮罩
        /// </summary>
        /// <returns>成功返回true.</returns>
        /// <param name="_oceanLayers">  反射层级字典.</param>
        public bool SetOceanRefectionLayerMask(HashSet<TerrainLayer> _oceanLayers)
        {
            if (PlatformUtils.IsMobile())
            {
                UnityEngine.Debug.LogWarning("该接口在移动平台无效");
                return false;
            }
            if (CetoWaterMannager.Instance == null || CetoWaterMannager.Instance.oceanInstance == null)
            {
                UnityEngine.Debug.LogWarning("该地形没有水体");
                return false;
            }

            CetoWaterMannager.Instance.SetOceanReflectionLayerMask(_oceanLayers);

            return true;
        }


        #endregion
        #region ----------------路方法-------------
        public void InitRoadManager()
        {
            // Instantiates the "RoadSystem" prefab under the terrain only when no RoadManager
            // exists; LoadRoad relies on GetInstance() being non-null right after this call.
            if (RoadManager.GetInstance() == null)
            {
                GameObject.Instantiate(TerrainMgr.Instance.GetResLoader(ResLoaderType.Road).LoadPrefab("RoadSystem")).gameObject.transform.SetParent(this.transform, false);
            }
        }
        #endregion

        #region ----------地形数据导出接口
        /// <summary>
        /// 导出海洋系统静态地形, 地形网格实例
        /// </summary>
        /// <param name="lstMesh"></param>
        /// <param name="lstMaterial"></param>
        /// <param name="defaultNormal"></param>
        /// <returns></returns>
        public virtual GameObject ExportStaticTerrain(ref List<Mesh> lstMesh, ref List<Material> lstMaterial, ref Texture2D defaultNormal)
        {
            return new GameObject("TerrainMap");
        }

        /// <summary>
        /// Builds a new "Decorations" root (the local variable hides the field of the same name).
        /// Every decoration is shown first; combinable ones are collected into the manager's
        /// combine buckets, and the rest are re-created as new objects with id -1 under the export
        /// root. Combined groups are then generated under combineDecObjParent, and the original
        /// decorations stay in place.
        /// </summary>
        public GameObject ExportAllDecorations(ref GameObject combineDecObjParent)
        {
            GameObject decorationParent = new GameObject("Decorations");

            foreach (KeyValuePair<string, List<DecorationObject>> kv in _decorationObjectMgr.GetAllDecoration())
            {
                List<DecorationObject> decs = kv.Value;
                for (int i = 0; i < decs.Count; ++i)
                {
                    DecorationObject deObj = decs[i];
                    if (deObj != null)
                    {
                        deObj.ShowObject();
                        if (_decorationObjectMgr.IsCanCombine(deObj.Object))
                        {
                            _decorationObjectMgr.CollectDecorations(deObj.PlaceInfo, deObj.Guid, deObj.Object);
                        }
                        else
                        {
                            // The id -1 marks an export copy built from the same placement data
                            // and guid as the live decoration.
                            DecorationObject decObject = new DecorationObject(deObj.PlaceInfo, deObj.Guid, decorationParent.transform, -1);
                            decObject.ShowObject();
                        }
                    }
                }
            }

            // DicDecCombined also holds any groups collected before this call, so all of them are
            // generated into combineDecObjParent.
            if (_decorationObjectMgr.DicDecCombined.Count > 0)
            {
                foreach (var item in _decorationObjectMgr.DicDecCombined)
                {
                    foreach (var item_1 in item.Value)
                    {
                        //combineDecObjParent: 专门存放合批饰品的最终目标容器 注意：由于系统一体化编辑器生成MapData场景是背后直接赋值的 故对应饰品可能远远晚于地形加载 函数写成这样的意义是为了防止万一以后要随时动态调用刷新饰品
                        item_1.GenerateCombine(combineDecObjParent.transform);
                    }
                }
            }

            return decorationParent;
        }

        /// <summary>
        /// Returns a new "GPUInstanceTemplate" root that receives the combined grass meshes built
        /// by InstanceGPUGrass.
        /// </summary>
        public GameObject ExportAllGPUGrass()
        {
            GameObject grassParent = new GameObject("GPUInstanceTemplate");
            InstanceGPUGrass(grassParent.transform);

            return grassParent;
        }

        /// <summary>
        /// Turns GPU-instanced grass into ordinary mesh objects under a temporary parent, collects
        /// them for combining, generates the combined meshes under grassParent and then destroys
        /// the temporary parent. Unity's Destroy is deferred to the end of the frame, so the
        /// temporary objects still exist while the combined meshes are built.
        /// </summary>
        private void InstanceGPUGrass(Transform grassParent)
        {
            GameObject newGrassParent = new GameObject("GPUInstanceTemplateParent");
            newGrassParent.transform.SetParent(GetInstance().transform);

            GPUInstancerGrassObjectMgr gPUInstancerGrassObjectMgr = new GPUInstancerGrassObjectMgr(newGrassParent.transform, decorationTemp);

            // 草分片
            foreach (var item in GPUInstancerDecManager.GetInstance().DicDecArea)
            {
                foreach (var item1 in item.Value.Guid2DecInfo)
                {
                    var info = item1.Value.GetGPUInstancerDecDataInfo();

                    // Each area covers one fewer cell than OneAreaPointCount. If OneAreaPointCount
                    // were 65, an area would have 64 cells and area (2, 1) would start at (128,
                    // 64).
                    int decAreaPointCount = GPUInstancerDecManager.OneAreaPointCount - 1;

                    Vector2 t_baseAreaPos = new Vector2();
                    t_baseAreaPos.x = info.areaPos.x * decAreaPointCount;
                    t_baseAreaPos.y = info.areaPos.y * decAreaPointCount;

                    float halfStep = 1.0f / 2.0f;

                    FRange scaleRange = GPUInstancerDecManager.GetInstance().GetDecScale(info.strResGuid);

                    //去掉摇晃材质
                    Material exportMaterial = new Material(item1.Value.InstanceMaterial);
                    // One copy of the instance material, with the wind keyword turned off, is
                    // shared by every exported blade of this guid within the area.
                    exportMaterial.DisableKeyword("_WindWaves_ON");
                    //根据分片种下单个草
                    for (int i = 0; i < decAreaPointCount; ++i)
                    {
                        for (int j = 0; j < decAreaPointCount; ++j)
                        {
                            // The density map is indexed [j, i], with j on x and i on z, and its
                            // byte value is the number of blades in that cell.
                            byte perDareaTreeCount = info.densityMapData[j, i];
                            for (int k = 0; k < perDareaTreeCount; ++k)
                            {
                                // The seed depends only on the area seed and the cell and blade
                                // indices, so repeated exports place each blade identically. For
                                // example areaSeed 0, j = 2, i = 3, k = 1 gives 203001.
                                UnityEngine.Random.InitState((int)(info.areaSeed * 100 * 100 * 1000 + j * 100 * 1000 + i * 1000 + k));
                                // Offsets stay within half a unit, so each blade lands within half
                                // a cell of (base + j, base + i).
                                float offsetX = UnityEngine.Random.Range(-halfStep, halfStep);
                                float offsetY = UnityEngine.Random.Range(-halfStep, halfStep);

                                Vector2 sampleOffSet = new Vector3();
                                sampleOffSet.x = (float)(t_baseAreaPos.x + j + offsetX);
                                sampleOffSet.y = (float)(t_baseAreaPos.y + i + offsetY);
                                // 处理偏移

                                float height = 0;
                                // Blades whose position has no terrain height are skipped.
                                if (TerrainMgr.Instance.TryGetHeight(sampleOffSet, out height))
                                {

                                    //位置
                                    Vector3 pos = new Vector3(sampleOffSet.x, height, sampleOffSet.y);//实例化使用这句
                                    //缩放
                                    float scale = UnityEngine.Random.Range(scaleRange.minValue, scaleRange.maxValue);

                                    //旋转
                                    Quaternion rot = Quaternion.identity;
                                    // Both arguments are int literals, so the int overload is used
                                    // and yields whole degrees from 0 to 359.
                                    float fRand = UnityEngine.Random.Range(0, 360);
                                    rot.eulerAngles = new Vector3(0f, fRand, 0f);

                                    GameObject deco = new GameObject();
                                    deco.transform.position = pos;
                                    deco.transform.rotation = rot;
                                    deco.transform.localScale = new Vector3(scale, scale, scale);
                                    //MeshFilter
                                    deco.AddComponent<MeshFilter>().sharedMesh = item1.Value.InstanceMesh;

                                    //MeshRenderer
                                    deco.AddComponent<MeshRenderer>().sharedMaterial = exportMaterial;

                                    deco.transform.SetParent(newGrassParent.transform);
                                    deco.name = item1.Value.InstanceMesh.name;
                                    // Placement data is recorded in local space under the
                                    // temporary parent, with an up normal, and tagged with the
                                    // area key so combining can group blades per area.
                                    gPUInstancerGrassObjectMgr.CollectDecorations(new DecorationPlaceInfo(deco.transform.localPosition, deco.transform.localScale, deco.transform.rotation, new Vector3(0, 1, 0), true), info.strResGuid, deco, item.Key);
                                }
                            }

                        }
                    }
                }
            }

            //处理合批
            if (gPUInstancerGrassObjectMgr.DicDecCombined.Count > 0)
            {
                foreach (var item in gPUInstancerGrassObjectMgr.DicDecCombined)
                {
                    foreach (var item_1 in item.Value)
                    {
                        item_1.GenerateCombine(grassParent);
                    }
                }
            }

            GameObject.Destroy(newGrassParent);
        }
        
        /// <summary>
        /// 导出VR表演数据
        /// </summary>
        public GameObject ExportVRView()
        {
            // Clones each VR view that exists (the true variant and the false variant) under a new
            // "VRView" root; the live views are not modified.
            GameObject viewParent = new GameObject("VRView");

            GameObject globalObj = DistanceViewManager._Instance.GetViewObj(true);
            if (globalObj != null)
            {
                var tmpObj = GameObject.Instantiate(globalObj);
                tmpObj.transform.SetParent(viewParent.transform);
            } 
            
            GameObject playerObj = DistanceViewManager._Instance.GetViewObj(false);
            if(playerObj != null)
            {
                var tmpObj = GameObject.Instantiate(playerObj);
                tmpObj.transform.SetParent(viewParent.transform);
            }

            return viewParent;
        }
        #endregion

        #region --------Ocean海平面--------
        /// <summary>
        /// 设置地形中已存在海洋高度(只有开启海洋时，设置当前海平面高度)
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public bool SetOceanLevel(float level)
        {
            // Succeeds only while the ocean is shown and linked. CetoWaterMannager.Instance is
            // dereferenced whenever _IsShowOcean is true, so it must exist in that state.
            if (_IsShowOcean && CetoWaterMannager.Instance.oceanInstance != null)
            {
                CetoWaterMannager.Instance.oceanInstance.ChangeOceanLevel(level);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 设置地形中已存在区域水体高度
        /// </summary>
        /// <param name="areaWaterObj"></param>
        /// <param name="waterAnchorPoint"></param>
        /// <param name="maxAreaPercent"></param>        
        /// <returns></returns>
        public bool SetAreaWaterLevel(GameObject areaWaterObj, Vector3 waterAnchorPoint, float maxAreaPercent)
        {
            if (areaWaterObj == null)
            {
                UnityEngine.Debug.LogWarning("水体对象不存在");
                return false;
            }
            if (AreaWaterManager._Instance == null)
            {
                UnityEngine.Debug.LogWarning("AreaWaterManager 未初始化");
                return false;
            }
            return AreaWaterManager._Instance.SetAreaWaterLevel(areaWaterObj, waterAnchorPoint, maxAreaPercent);
        }

        #endregion
        #endregion
    }
}
