/*
 * Keeps at most one Yj view object and one Zj view object for the current TerrainMap, along with
 * the path or GUID each was loaded from. Zj views, and Yj views created through CreateViewByPath,
 * come from an asset bundle loaded in a coroutine and instantiated when the load callback fires.
 * The online Yj path works differently: it builds an empty root object and instantiates one copy
 * of a template under it for each ChildTemplate record, tracking those copies in m_lCurOnlineYj.
 * Height and Y rotation go on the root transform, and then the UI sync callback registered for
 * that slot runs. The tracked copies are read back into template records for undo/redo and for
 * saving.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 模板加载的信息类
    /// </summary>
    public class TemplateInfo
    {
        public string name;
        /// <summary>
        /// Set from the source data and not recomputed in this class, so it is not kept in step
        /// with m_lChildInfo.
        /// </summary>
        public int nCount;
        public List<ChildTemplate> m_lChildInfo = new List<ChildTemplate>();
        /// <summary>
        /// Returns a new TemplateInfo with its own list, so adding or removing entries on the copy
        /// leaves this list unchanged. ChildTemplate is a class, so both lists still refer to the
        /// same child objects.
        /// </summary>
        public TemplateInfo CopyTemplateInfo()
        {
            TemplateInfo templateInfo = new TemplateInfo();
            templateInfo.name = this.name;
            templateInfo.nCount = this.nCount;
            templateInfo.m_lChildInfo = new List<ChildTemplate>(this.m_lChildInfo);
            return templateInfo;
        }
    }
    /// <summary>
    /// 模板子节点信息(只有远景山用)
    /// </summary>
    public class ChildTemplate
    {
        public Vector3 pos;
        public Vector3 scale;
        public Quaternion rotate;
        /// <summary>
        /// Defaults to true, so records built with the three-argument constructor, such as those
        /// rebuilt from VRViewChildTemplate data, produce visible copies.
        /// </summary>
        public bool isActive = true;

        public ChildTemplate(Vector3 p, Vector3 s, Quaternion r)
        {
            pos = p;
            scale = s;
            rotate = r;
        }

        public ChildTemplate(Vector3 p, Vector3 s, Quaternion r, bool active)
        {
            pos = p;
            scale = s;
            rotate = r;
            isActive = active;
        }

    }

    public class DistanceViewManager : MonoBehaviour
    {
        //回调消息
        public delegate void LoadResFinishedCallback(bool isOK, bool isYj, string message, bool hasAction,bool YjAction, bool ZjAction);
        public delegate void OnSync();
        //声明单例指针
        public static DistanceViewManager _Instance;
        //资源
        private string _View_yj_path = ""; //路径还是存储guid 
        /// <summary>
        /// Holds either a GUID or a file path, and IsLocalResource tells them apart. An empty
        /// string means nothing is stored for the slot.
        /// </summary>
        private string _View_zj_path = "";
        private GameObject _View_yj;
        private GameObject _View_zj;
        //记录中欣景山的子节点，为了实时化保存Json
        private List<GameObject> m_lCurOnlineYj = new List<GameObject>();

        /// <summary>
        /// Replaced by a copy on each successful online Yj build and set to null when that build
        /// gets no template object. GetTemplateInfo and GetTemplateInfoFromGameObjList return null
        /// while it is null.
        /// </summary>
        public TemplateInfo _TemplateInfo;        //成功加载远景并保存在json的信息。
        //行运速飞的开关状态
        public bool YJswitch = true;
        /// <summary>
        /// Updated from the action flags in the load callbacks. CreateView_YJ_Online passes
        /// YJswitch back in, so a rebuilt Yj view keeps its last shown or hidden state.
        /// </summary>
        public bool ZJswitch = true;
        //地图指针
        public TerrainMap map;
        //记录原始地形的的高度
        public int nMapOrgHeight;
        //回调工作项
        private  OnSync SyncToUi_Yj;
        private  OnSync SyncToUi_Zj;
        //存储模板节点
        public Dictionary<string, GameObject> templateGameObjDic = new Dictionary<string, GameObject>();
        public int YJFromIndex;
        public GameObject StorageDisTantView;

        /// <summary>
        /// Only one callback per slot is kept, and a later call replaces the earlier one. Passing
        /// null stops the sync, since every caller checks for null first.
        /// </summary>
        public void SetSyncToUICallBack(OnSync cb, bool isYj)
        {
            if (isYj)
            {
                SyncToUi_Yj = cb;
            }
            else
            {
                SyncToUi_Zj = cb;
            }
        }

        void Awake()
        {
            // The last instance to wake becomes _Instance. LoadDistanceView's callback builds
            // through this field rather than through this.
            _Instance = this;
        }

        public string GetPath(bool isYj)
        {
            if (isYj)
            {
                return _View_yj_path;
            }
            else
            {
                return _View_zj_path;
            }
        }

        /// <summary>
        /// Returns false for an empty path and for anything StringUtils.IsGuid accepts, and true
        /// otherwise. For example, "DisTantView/a.bundle" counts as local.
        /// </summary>
        public bool IsLocalResource(bool isYj)
        {
            string sPath = "";
            if (isYj)
            {
                sPath = _View_yj_path;
            }
            else
            {
                sPath = _View_zj_path;
            }

            if (sPath == "")
            {
                return false;
            }

            if (StringUtils.IsGuid(sPath))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Snapshots one slot for undo/redo. The path and rotation are always filled, with rotation
        /// reading 0 for an empty slot. Position, scale and, for Yj, the child records are filled
        /// only when a view object exists. The Yj records come from the live copies, so per-copy
        /// edits and hidden states are kept.
        /// </summary>
        public VRViewData_UnRedo ToUnRedoData(bool isYj)
        {
            VRViewData_UnRedo saveData = new VRViewData_UnRedo();
            saveData.isYj = isYj;
            saveData.nRotate_y = GetAngel(isYj);
            if (isYj)
            {
                saveData.CurGuid = _View_yj_path;
                if (_View_yj != null)
                {
                    saveData.Position = _View_yj.transform.position;
                    saveData.Scale = _View_yj.transform.localScale;
                    saveData.CurTemplateInfo = GetTemplateInfoFromGameObjList();//现阶段
                }
            }
            else
            {
                saveData.CurGuid = _View_zj_path;
                if ( _View_zj != null)
                {
                    saveData.Position = _View_zj.transform.position;
                    saveData.Scale = _View_zj.transform.localScale;
                }

            }
            return saveData;
        }


        //加载模型
        public void CreateViewByPath(string sPath, bool isYj,int nH = 999, int nR = 0)
        {
            // An empty or null path clears the slot and notifies the UI instead of loading
            // anything.
            if (sPath == "" || sPath == null)
            {
                DeleteVRView(isYj);
                if (isYj && SyncToUi_Yj != null)
                {
                    SyncToUi_Yj();
                }
                else if (!isYj && SyncToUi_Zj != null)
                {
                    SyncToUi_Zj();
                }
                return;
            }

            // A request for the path already stored is ignored, so reselecting the current item
            // neither reloads it nor resets its height and rotation. The path is stored before the
            // load starts, so a repeat request while the first load is still running is ignored
            // too.
            if (isYj && _View_yj_path == sPath
                || !isYj && _View_zj_path == sPath)
            {
                return;
            }
            if (isYj)
            {
                _View_yj_path = sPath;
            }
            else
            {
                _View_zj_path = sPath;
            }
            // A 999 height passes through unchanged and CreateView replaces it later. In the
            // callback CreateView positions the object first, and OnViewCreateFinish then
            // reparents it under the map; the action flags are all false here, so visibility is
            // left alone.
            StartCoroutine(LoadAssetbundle(sPath, isYj, OnViewCreateFinish, nH, nR));
        }

        /// <summary>
        /// Destroys the slot's old object, then instantiates the loaded template. If the template
        /// is null, the slot stays empty, and the height, rotation and UI sync steps still run but
        /// find no object to change.
        /// </summary>
        private void CreateView(GameObject gameObject, bool isYj, int nH = 999, int nR = 0)
        {
            if (isYj)
            {
                //移动智能删除
                if (_View_yj != null)
                {
                    UnityEngine.Object.Destroy(_View_yj);
                    _View_yj = null;
                }
                //远景合批失败，调整为独立动态加载远景模板到内存，包括纹理，材质，模型，我们使用实例化的方式让所以远景模型共享这些资源。

                var obj = gameObject;
                if (obj != null)
                {
                    GameObject go = obj as GameObject;
                    _View_yj = Instantiate<GameObject>(go);
                }
            }
            else
            {
                //移动智能删除
                if (_View_zj != null)
                {
                    UnityEngine.Object.Destroy(_View_zj);
                    _View_zj = null;
                }
                var obj = gameObject;
                if (obj != null)
                {
                    GameObject go = obj as GameObject;
                    _View_zj = Instantiate<GameObject>(go);
                }

            }

            // 高度与标准不对，那么应期货调整到同一起跑线中。
            if (nH == 999)
            {
                // 999 stands for "no height given". For example, with nMapOrgHeight 32,
                // CreateViewByPath(path, true) places the view at y = 32.
                nH = nMapOrgHeight;
            }
            // Only the Y of the position is written; X and Z keep the values from the instantiated
            // template.
            ChangHight(nH, isYj);
            //初始化旋转角度
            SetRotate(nR, isYj);

            if (isYj && SyncToUi_Yj != null)
            {
                SyncToUi_Yj();
            }
            else if (!isYj && SyncToUi_Zj != null)
            {
                SyncToUi_Zj();
            }
        }
        //带回退的远景山的模板信息
        private void CreateViewWithInfo(GameObject gameObject, bool isYj, float fHeight, float fRotate)//有远景山模板功能
        {
            // Instantiates, then applies the saved height (cast to int, so 12.8 becomes 12) and
            // the saved rotation. No UI sync is raised here.
            if (isYj)
            {
                var obj = gameObject;
                if (obj != null)
                {
                    GameObject go = obj as GameObject;
                    _View_yj = Instantiate<GameObject>(go);
                    SetHight((int)fHeight, true);
                    SetRotate(fRotate, true);
                }
            }
            else
            {
                var obj = gameObject;
                if (obj != null)
                {
                    GameObject go = obj as GameObject;
                    _View_zj = Instantiate<GameObject>(go);
                    SetHight((int)fHeight, false);
                    SetRotate(fRotate, false);
                }
            }
        }

        /// <summary>
        /// Clears the path together with the object. If the slot holds no object, nothing changes,
        /// including the path.
        /// </summary>
        public void DeleteVRView(bool isYj)
        {
            if (isYj)
            {
                if (_View_yj != null)
                {
                    UnityEngine.Object.Destroy(_View_yj);
                    _View_yj = null;
                    _View_yj_path = "";
                }
            }
            else
            {
                if (_View_zj != null)
                {
                    UnityEngine.Object.Destroy(_View_zj);
                    _View_zj = null;
                    _View_zj_path = "";
                }
            }
        }

        public GameObject GetViewObj(bool isYj)
        {
            if (isYj)
            {
                return _View_yj;
            }
            else
            {
                return _View_zj;
            }
        }


        //模型换父亲
        public void SetParent(Transform Parent, bool isYj)
        {
            if (isYj)
            {
                if (_View_yj != null)
                {
                    // Passing false keeps the local values, so the world placement follows the
                    // parent. Once under the map, a y set earlier becomes relative to the map's
                    // transform.
                    _View_yj.transform.SetParent(Parent, false);
                }

            }
            else
            {
                if (_View_zj != null)
                {
                    _View_zj.transform.SetParent(Parent, false);
                }
            }
        }

        /// <summary>
        /// Undo/redo path: the same move as SetHight, plus the UI sync so the panel shows the
        /// restored height.
        /// </summary>
        public void SetHightByRedoUndo(int nHight, bool isYj)
        {
            SetHight(nHight, isYj);
            if (isYj && SyncToUi_Yj != null)
            {
                SyncToUi_Yj();
            }
            else if (!isYj && SyncToUi_Zj != null)
            {
                SyncToUi_Zj();
            }
        }

        public void SetHight(int nHight, bool isYj)
        {
            // GetHeight truncates to int, so a view at y = 12.7 that is asked for 12 is left at
            // 12.7.
            if (GetHeight(isYj) == nHight)
            {
                return;
            }

            if (isYj)
            {
                if (_View_yj != null)
                {
                    Vector3 v3 = _View_yj.transform.position;
                    v3.y = nHight;
                    _View_yj.transform.position = v3;
                }
            }
            else
            {
                if (_View_zj != null)
                {
                    Vector3 v3 = _View_zj.transform.position;
                    v3.y = nHight;
                    _View_zj.transform.position = v3;
                }
            }
        }

        //用户的交互，储存数据做撤销重做
        public void ChangHight(int nHight, bool isYj)
        {

            // The steps are the same as SetHight. A request equal to the current truncated height
            // writes nothing.
            if (GetHeight(isYj) == nHight)
            {
                return;
            }

            if (isYj)
            {
                if (_View_yj != null)
                {
                    Vector3 v3 = _View_yj.transform.position;
                    v3.y = nHight;
                    _View_yj.transform.position = v3;
                }
            }
            else
            {
                if (_View_zj != null)
                {
                    Vector3 v3 = _View_zj.transform.position;
                    v3.y = nHight;
                    _View_zj.transform.position = v3;
                }

            }
        }

        //用户选择不同界面
        public void SetRotateByRedoUndo(float yRotate, bool isYj)
        {
            SetRotate(yRotate, isYj);
            if (isYj && SyncToUi_Yj != null)
            {
                SyncToUi_Yj();
            }
            else if (!isYj && SyncToUi_Zj != null)
            {
                SyncToUi_Zj();
            }
        }

        public void SetRotate(float yRotate, bool isYj)
        {
            if (isYj)
            {
                if (_View_yj != null)
                {
                    // The rotation is built from Y alone, so any X or Z tilt on the instantiated
                    // root is replaced.
                    _View_yj.transform.rotation = Quaternion.Euler(0, yRotate, 0);
                }
            }
            else
            {
                if (_View_zj != null)
                {
                    _View_zj.transform.rotation = Quaternion.Euler(0, yRotate, 0);
                }
            }
        }

        public void ChangRotate(float yRotate, bool isYj)
        {

            // Skips the write when the difference is under 0.0001 degrees. eulerAngles.y reads in
            // 0..360, so a request of -90 against a stored 270 differs by 360 and is written
            // again, which gives the same orientation.
            if (GetAngel(isYj) - yRotate > -0.0001 && GetAngel(isYj) - yRotate < 0.0001)
            {
                return;
            }

            if (isYj)
            {
                if (_View_yj != null)
                {
                    _View_yj.transform.rotation = Quaternion.Euler(0, yRotate, 0);
                }
            }
            else
            {
                if (_View_zj != null)
                {
                    _View_zj.transform.rotation = Quaternion.Euler(0, yRotate, 0);
                }
            }
        }


        /// <summary>
        /// Returns the same result as GetHeight: Y cast to int, truncating toward zero (-3.6 gives
        /// -3). An empty slot also reads 0, so it cannot be told apart from y = 0.
        /// </summary>
        public int GetYpos(bool isYj)
        {
            if (isYj)
            {
                if (_View_yj != null)
                {
                    return (int)_View_yj.transform.position.y;
                }
                return 0;
            }
            else
            {
                if (_View_zj != null)
                {
                    return (int)_View_zj.transform.position.y;
                }
                return 0;
            }
        }
        public int GetHeight(bool isYj)
        {
            if (isYj)
            {
                if (_View_yj != null)
                {
                    return (int)_View_yj.transform.position.y;
                }
                return 0;
            }
            else
            {
                if (_View_zj != null)
                {
                    return (int)_View_zj.transform.position.y;
                }
                return 0;
            }
        }

        public float GetAngel(bool isYj)
        {
            if (isYj)
            {
                if (_View_yj != null)
                {
                    // Read back from the quaternion, so a value set as 370 or -10 comes back as 10
                    // or 350.
                    return _View_yj.transform.rotation.eulerAngles.y;
                }
                return 0;
            }
            else
            {
                if (_View_zj != null)
                {
                    return _View_zj.transform.rotation.eulerAngles.y;
                }
                return 0;
            }
        }

        /// <summary>
        /// Waits on AssetBundleLoader and, in its callback, builds the view and then reports
        /// success. This overload's default nH of 0 is not the 999 sentinel, but CreateViewByPath
        /// always passes its own value.
        /// </summary>
        private IEnumerator LoadAssetbundle(string filePath, bool isYj, LoadResFinishedCallback onLoadResFineshed, int nH = 0, int nR = 0)
        {
            yield return AssetBundleLoader.Instance.LoadFirstObjectFromAssetBundle(filePath, delegate (GameObject gameObject)
            {
                CreateView(gameObject, isYj, nH, nR);

                if (onLoadResFineshed != null)
                {
                    onLoadResFineshed(true, isYj, "OK", false, false, false);
                }
            });
        }

        //带模板信息的加载
        private IEnumerator LoadAssetbundleWithInfo(string filePath, bool isYj,float nHeight,float fRotate,bool hasAction, bool YjAction, bool ZjAction,
            LoadResFinishedCallback onLoadResFineshed)
        {
            // The action flags are carried through to the callback, so OnViewCreateFinish can
            // apply both slots' visibility once the Zj object exists.
            yield return AssetBundleLoader.Instance.LoadFirstObjectFromAssetBundle(filePath, delegate (GameObject gameObject)
            {
                CreateViewWithInfo(gameObject, isYj, nHeight, fRotate);
                //回调到此方法
                if (onLoadResFineshed != null)
                {
                    onLoadResFineshed(true, isYj, "OK", hasAction, YjAction, ZjAction);
                }
            });
        }

        //回调函数
        private void OnViewCreateFinish(bool isOk, bool isYj, string message, bool hasAction, bool YjAction, bool ZjAction)
        {
            if (!isOk)
            {
                Debug.LogError(message);
            }

            // Reparents under the map even when loading reported failure. SetParent does nothing
            // for an empty slot.
            SetParent(map.transform, isYj);

            // When hasAction is set, the visibility of both slots and both stored switches are
            // applied together, so an existing Yj view is shown or hidden here too.
            if (hasAction)
            {
                SetYJAction(YjAction);
                SetZJAction(ZjAction);
                YJswitch = YjAction;
                ZJswitch = ZjAction;
            }
        }

        //online 远景回调
        private void OnViewCreateYjFinish_Online(bool isOk, bool isYj, string message, bool hasAction, bool YjAction)
        {
            if (!isOk)
            {
                Debug.LogError(message);
            }

            SetParent(map.transform, isYj);

            // Only the Yj side is touched here; ZJswitch keeps its value.
            if (hasAction)
            {
                SetYJAction(YjAction);
                YJswitch = YjAction;
            }
        }


        //设置远景显隐
        public void SetVRViewActive(bool isActivie)
        {
            // Changes visibility only; YJswitch and ZJswitch keep their values.
            SetYJAction(isActivie);
            SetZJAction(isActivie);
        }

        //设置远景开关
        public void SetYJAction(bool isActivie)
        {
            if (_View_yj != null)
            {
                _View_yj.SetActive(isActivie);
            }
        }

        //设置远景开关
        public void SetZJAction(bool isActivie)
        {
            if (_View_zj != null)
            {
                _View_zj.SetActive(isActivie);
            }
        }


        //动态加载一个远景模板山到GameWorld中
        private GameObject AddYjGameObject(GameObject templateObj, DecorationPlaceInfo PlaceInfo)
        {
            if (templateObj == null)
            {
                return null;
            }
            // Each record gets a full instance of the template. Position, rotation and scale are
            // set with no parent, so they equal the local values kept when the caller reparents
            // with worldPositionStays false.
            GameObject tmpl = UnityEngine.Object.Instantiate(templateObj);
            tmpl.transform.position = PlaceInfo.Position;
            tmpl.transform.rotation = PlaceInfo.Rotate;
            tmpl.transform.localScale = PlaceInfo.Scale;
            // Inactive records become hidden copies. GetTemplateInfo skips these, while
            // GetTemplateInfoFromGameObjList keeps them with isActive false.
            tmpl.SetActive(PlaceInfo.isActive);
            AddMountainCollider(tmpl);
            return tmpl;
        }

        /// <summary>
        /// Acts only in Edit mode. It puts every transform under obj on the edit-mountain layer,
        /// and if no collider exists anywhere below obj, it adds a MeshCollider to the first child,
        /// which requires obj to have a child.
        /// </summary>
        private void AddMountainCollider(GameObject obj)
        {
            if (TerrainMap.GetInstance().GetMapRunTimeMode() == RuntimeMode.Edit && obj != null)
            {
                var trans = obj.GetComponentsInChildren<Transform>();
                foreach (Transform tran in trans)
                {
                    tran.gameObject.layer = LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_EditMountain);
                }
                Collider col = obj.GetComponentInChildren<Collider>();
                if (col == null)
                {
                    obj.transform.GetChild(0).gameObject.AddComponent<MeshCollider>();
                }
            }
        }

        //已经下载资源的远景加载
        public void CreateView_YJ_Online(string guid, TemplateInfo info, GameObject assetBundle, int nHeight = 999, int nRotate = 0)
        {
            //删除同存的地图山
            if (_View_yj != null)
            {
                // Destroying the root also destroys its child copies. This happens before the map
                // check, so a call during a map switch still empties the slot; Unity's bool check
                // on map also treats a destroyed map as missing.
                UnityEngine.Object.Destroy(_View_yj);
                _View_yj = null;
            }
            //地图切换保护
            if (!map)
            {
                return;
            }

            if (assetBundle == null)
            {

                // A null template object marks the slot empty, clears the template record and
                // notifies the UI.
                _View_yj_path = "";
                _TemplateInfo = null;
                if (SyncToUi_Yj != null)
                {
                    SyncToUi_Yj();
                }
                return;
            }

            // The previous copies were destroyed with their root above, so the list is emptied
            // before new copies are tracked.
            m_lCurOnlineYj.Clear();

            // The root is an empty object named after the template. Height and rotation go on this
            // root, while each copy keeps its own local transform.
            _View_yj = new GameObject(info.name);
            Debug.Log(_View_yj);
            _View_yj_path = guid;//存储着guid，需要考虑到当前是否有东西。
            _TemplateInfo = info.CopyTemplateInfo(); //模板信息存起来，为保存作准备,存储的是引用。gamewold中的模板可能不是这个山，甚至没有,Template管理中拷贝一份。
            // 999 again means "use nMapOrgHeight". The UI is synced before the copies are added,
            // so listeners see the root's height and angle already set.
            if (nHeight == 999)
            {
                nHeight = nMapOrgHeight;
            }
            SetHight(nHeight, true);
            //初始化旋转角度
            SetRotate(nRotate, true);
            if (SyncToUi_Yj != null)
            {
                SyncToUi_Yj();
            }

            // Copies are made in record order, so index i of m_lCurOnlineYj matches index i of
            // info.m_lChildInfo.
            foreach (ChildTemplate CTInfo in info.m_lChildInfo)
            {
                //构造一个模板信息类
                DecorationPlaceInfo tpInfo = default(DecorationPlaceInfo);
                tpInfo.Position = CTInfo.pos;
                tpInfo.Rotate = CTInfo.rotate;
                tpInfo.Scale = CTInfo.scale;
                tpInfo.isActive = CTInfo.isActive;
                //加载到GameWorld中
                GameObject tmpObj = AddYjGameObject(assetBundle, tpInfo);
                //构造出来的gameworld下的山要确立父子关系
                tmpObj.transform.SetParent(_View_yj.transform, false);
                //添加进表单
                m_lCurOnlineYj.Add(tmpObj);
            }
            // Passing YJswitch with hasAction true makes the callback reapply the current
            // visibility to the new root.
            OnViewCreateYjFinish_Online(true, true, "OK", true, YJswitch);
        }

        public void CreateView_YJ_Online_ByLoad(string guid, TemplateInfo info, GameObject assetBundle,VRViewInfo vrViewInfo)
        {
            // Unpacks the saved VRViewInfo; yPos_Yj is cast to int, dropping its fraction.
            CreateView_YJ_Online_ByLoad(guid, info, assetBundle, vrViewInfo.hasAction, vrViewInfo.YjAction, (int)vrViewInfo.yPos_Yj, vrViewInfo.yRotate_Yj);
        }

        //加载时的远景加载
        public void CreateView_YJ_Online_ByLoad(string guid, TemplateInfo info, GameObject assetBundle, bool hasAction, bool YjAction, int nHeight = 999, float nRotate = 0)
        {
            //删除同存的地图山
            if (_View_yj != null)
            {
                // Follows the same sequence as CreateView_YJ_Online, except that visibility comes
                // from the hasAction and YjAction arguments instead of YJswitch, and the rotation
                // is a float.
                UnityEngine.Object.Destroy(_View_yj);
                _View_yj = null;
            }
            //地图切换保护
            if (!map)
            {
                return;
            }

            if (assetBundle == null)
            {

                _View_yj_path = "";
                _TemplateInfo = null;
                if (SyncToUi_Yj != null)
                {
                    SyncToUi_Yj();
                }
                return;
            }

            m_lCurOnlineYj.Clear();

            _View_yj = new GameObject(info.name);
            _View_yj_path = guid;//存储着guid，需要考虑到当前是否有东西。
            _TemplateInfo = info.CopyTemplateInfo(); //模板信息存起来，为保存作准备,存储的是引用。gamewold中的模板可能不是这个山，甚至没有,Template管理中拷贝一份。
            if (nHeight == 999)
            {
                nHeight = nMapOrgHeight;
            }
            SetHight(nHeight, true);
            //初始化旋转角度
            SetRotate(nRotate, true);
            if (SyncToUi_Yj != null)
            {
                SyncToUi_Yj();
            }

            foreach (ChildTemplate CTInfo in info.m_lChildInfo)
            {
                //构造一个模板信息类
                DecorationPlaceInfo tpInfo = default(DecorationPlaceInfo);
                tpInfo.Position = CTInfo.pos;
                tpInfo.Rotate = CTInfo.rotate;
                tpInfo.Scale = CTInfo.scale;
                tpInfo.isActive = CTInfo.isActive;
                //加载到GameWorld中
                GameObject tmpObj = AddYjGameObject(assetBundle, tpInfo);
                //构造出来的gameworld下的山要确立父子关系
                tmpObj.transform.SetParent(_View_yj.transform, false);
                //添加进表单
                m_lCurOnlineYj.Add(tmpObj);
            }
            OnViewCreateYjFinish_Online(true, true, "OK", hasAction, YjAction);
        }

        #region     当前地图山的模板信息
        /// <summary>
        /// Builds the save form of the current Yj copies. Only active copies are written, each as
        /// local position, local Euler angles and local scale, and nCount is the number written.
        /// For example, five copies with one hidden give nCount 4.
        /// </summary>
        public VRViewTemplateInfo GetTemplateInfo()
        {
            if (_TemplateInfo == null)
            {
                return null;
            }

            VRViewTemplateInfo VRTmpInfo = new VRViewTemplateInfo();
            VRTmpInfo.name = _TemplateInfo.name;
            VRTmpInfo.m_lChildInfo = new List<VRViewChildTemplate>();
            foreach (GameObject iter in m_lCurOnlineYj)
            {
                //不考虑被删除的山
                if (iter.activeSelf)
                {
                    VRViewChildTemplate _tmpInfo = new VRViewChildTemplate();
                    _tmpInfo.posX = iter.transform.localPosition.x;
                    _tmpInfo.posY = iter.transform.localPosition.y;
                    _tmpInfo.posZ = iter.transform.localPosition.z;
                    _tmpInfo.rotateX = iter.transform.localEulerAngles.x;
                    _tmpInfo.rotateY = iter.transform.localEulerAngles.y;
                    _tmpInfo.rotateZ = iter.transform.localEulerAngles.z;
                    _tmpInfo.scaleX = iter.transform.localScale.x;
                    _tmpInfo.scaleY = iter.transform.localScale.y;
                    _tmpInfo.scaleZ = iter.transform.localScale.z;
                    VRTmpInfo.m_lChildInfo.Add(_tmpInfo);
                }

            }
            VRTmpInfo.nCount = VRTmpInfo.m_lChildInfo.Count;
            return VRTmpInfo;
        }

        /// <summary>
        /// Builds the undo/redo form. It keeps every copy, with hidden ones marked isActive false,
        /// and stores local rotation as a quaternion. Returns null when there are no copies or no
        /// template.
        /// </summary>
        private TemplateInfo GetTemplateInfoFromGameObjList()
        {
            if (m_lCurOnlineYj == null || m_lCurOnlineYj.Count == 0 || _TemplateInfo == null)
            {
                return null;
            }
            TemplateInfo info = new TemplateInfo();
            info.name = _TemplateInfo.name;
            info.nCount = m_lCurOnlineYj.Count;
            info.m_lChildInfo = new List<ChildTemplate>();
            ChildTemplate cInfo;
            foreach (GameObject iter in m_lCurOnlineYj)
            {
                Vector3 pos = iter.transform.localPosition;
                Vector3 scal = iter.transform.localScale;
                Quaternion relative = iter.transform.localRotation;
                cInfo = new ChildTemplate(pos, scal, relative);
                cInfo.isActive = iter.activeSelf;
                info.m_lChildInfo.Add(cInfo);
            }
            return info;
        }

        #endregion

        #region     加载vrViewInfo
        /// <summary>
        /// Restores both slots from saved data, setting nMapOrgHeight first so any 999 height
        /// resolves against the loaded map. The Yj part runs only when there is both a path and
        /// template data. A GUID path goes through the resource-id loader and any other path
        /// through the local-path loader, and both callbacks ignore a null map or a null object.
        /// The Zj load starts at once without waiting for the Yj callback.
        /// </summary>
        internal void LoadVRView(VRViewInfo vrInfo, TerrainMap terrainMap)
        {

            //先取得原始地图的高度
            nMapOrgHeight = vrInfo.nMapHeight;
            //需要进入协同体,只是需要远景部分，还需要加载地图本身。
            string sPath = vrInfo.sYjPath;
            if (!string.IsNullOrEmpty(sPath) && vrInfo.TemplateInfo != null)
            {
                //Guid
                if (StringUtils.IsGuid(sPath))
                {
                    DecorationTemplateMgr.GetInstance().AddTemplateByResourceIdWithoutBindJsonResourceId(sPath, (GameObject obj) =>
                    {
                        if (terrainMap == null)
                        {
                            return;
                        }
                        if (obj == null)
                        {
                            return;
                        }
                        // Every copy rebuilt here starts active, because the saved form holds only
                        // active copies and the three-argument constructor defaults isActive to
                        // true.
                        var TempInfo = GetTemplateInfoFromVRViewTemplateInfo(vrInfo.TemplateInfo);
                        CreateView_YJ_Online_ByLoad(sPath, TempInfo, obj, vrInfo);
                    });
                }
                else
                {
                    DecorationTemplateMgr.GetInstance().AddDisTemplateByLocalPath(sPath, (GameObject obj) =>
                   {
                       if (terrainMap == null)
                       {
                           return;
                       }
                       if (obj == null)
                       {
                           return;
                       }
                       var TempInfo = GetTemplateInfoFromVRViewTemplateInfo(vrInfo.TemplateInfo);
                       CreateView_YJ_Online_ByLoad(sPath, TempInfo, obj, vrInfo);
                   });
                }
            }

            //需要进入协同体,只是需要近景部分，不需要加总地图
            CreateView_ZjByLoad(vrInfo);
        }

        /// <summary>
        /// The saved path is cut down to the part starting at "DisTantView/" and then prefixed with
        /// the streaming assets folder. The full path is stored in _View_zj_path before the
        /// coroutine starts, and the saved height is passed as a float.
        /// </summary>
        public void CreateView_ZjByLoad(VRViewInfo vrInfo)
        {
            //相对路径变成实际路径
            string sPath = ToRelativePath(vrInfo.sZjPath);
            if (string.IsNullOrEmpty(sPath))
            {
                return;
            }

            // For example, a saved "D:\x\DisTantView\m.bundle" becomes streamingAssetsPath +
            // "/TerrainModulePlugin/DisTantView/m.bundle".
            sPath = Application.streamingAssetsPath + "/TerrainModulePlugin/" + sPath;
            _View_zj_path = sPath;
            float nHeight = vrInfo.yPos_Zj;
            float fRotate = vrInfo.yRotate_Zj;
            StartCoroutine(LoadAssetbundleWithInfo(sPath, false, nHeight, fRotate, vrInfo.hasAction, vrInfo.YjAction, vrInfo.ZjAction, OnViewCreateFinish));
        }

        private TemplateInfo GetTemplateInfoFromVRViewTemplateInfo(VRViewTemplateInfo VRViewInfo)
        {
            TemplateInfo TempInfo = new TemplateInfo();
            TempInfo.name = VRViewInfo.name;
            // nCount is copied from the saved value rather than counted from the rebuilt list.
            TempInfo.nCount = VRViewInfo.nCount;
            foreach (VRViewChildTemplate child in VRViewInfo.m_lChildInfo)
            {
                Vector3 pos = new Vector3(child.posX, child.posY, child.posZ);
                Vector3 scal = new Vector3(child.scaleX, child.scaleY, child.scaleZ);
                Quaternion relative = Quaternion.Euler(new Vector3(child.rotateX, child.rotateY, child.rotateZ));
                ChildTemplate ChildTempInfo = new ChildTemplate(pos, scal, relative);
                TempInfo.m_lChildInfo.Add(ChildTempInfo);
            }
            return TempInfo;
        }
        #endregion

        /// <summary>
        /// Backslashes become slashes first so that Windows-style saved paths match, and the result
        /// starts at the first "DisTantView/". A path without that marker logs an error and returns
        /// an empty string, which CreateView_ZjByLoad treats as nothing to load.
        /// </summary>
        public static string ToRelativePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            // 在windows存储的时候是以\的形式存储的，这里处理成/
            path = path.Replace("\\", "/");

            //假设存储路径从 "DisTantView/" 开始
            int nPos = path.IndexOf("DisTantView/");
            if (nPos == -1)
            {
                Debug.LogError("Invalid distance view path: " + path);
                return "";
            }

            return path.Substring(nPos);
        }

        /// <summary>
        /// Hides the copy rather than destroying it, so it stays in m_lCurOnlineYj. GetTemplateInfo
        /// then leaves it out, while undo data keeps it with isActive false. An object not in the
        /// list is ignored.
        /// </summary>
        public void RemoveCurMountain(GameObject obj)
        {
            foreach (GameObject iter in m_lCurOnlineYj)
            {
                if (obj == iter)
                {
                    iter.gameObject.SetActive(false);
                    break;
                }
            }
        }

        /// <summary>
        /// Matches by reference against the current copies only, so the Yj root itself returns
        /// false.
        /// </summary>
        public bool isOnEditorMoutain(GameObject obj)
        {
            foreach (GameObject iter in m_lCurOnlineYj)
            {
                if (obj == iter)
                {
                    return true;
                }
            }
            return false;
        }
        #region 云上加载山体

        /// <summary>
        /// Waits 0.2 seconds of real time, unaffected by timeScale, before requesting the template
        /// by resource id. Null template info logs an error, while a null template object is
        /// dropped without a message. The build goes through _Instance.
        /// </summary>
        private IEnumerator LoadDistanceView(string YJGuid, TemplateInfo templateInfo)
        {
            yield return new WaitForSecondsRealtime(0.2f);
            DecorationTemplateMgr.GetInstance().AddTemplateByResourceIdWithoutBindJsonResourceId(
                YJGuid, (GameObject tempObj) =>
                {
                    if (templateInfo != null)
                    {
                        if (tempObj != null)
                        {
                            _Instance.CreateView_YJ_Online(YJGuid, templateInfo, tempObj);//用新做的方法load，不受json是否存在影响
                        }
                    }
                    else
                    {
                        Debug.LogError("远景加载失败！！！");
                    }
                });
        }

        /// <summary>
        /// The coroutine runs on this component, so it stops if its GameObject is deactivated or
        /// the component is destroyed.
        /// </summary>
        public void LoadYJView(string YJGuid, TemplateInfo templateInfo)
        {
            StartCoroutine(LoadDistanceView(YJGuid, templateInfo));
        }

        #endregion
    }
}
