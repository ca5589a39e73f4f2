/*
 * Keeps a registry of the water bodies created in the scene, keyed by their surface GameObjects:
 * Ceto-based AreaWater entries on PC and MobileWaterComponent entries on mobile. Each frame,
 * Update finds the lowest-level water that holds the camera. On mobile it uses that water, or the
 * ocean, to configure the caustics image effect. On PC a change sets stateChanged, and the next
 * Update applies it through CameraInSomeAreaWater, which swaps CetoWaterMannager's active water
 * and raises the into/out events. GetChunkBorder also caches a current chunk, which
 * TryGetCurrentRealPos and TryGetIsoValue read afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/*
 * 该类主要管理所有已经开始创建的水体和它的操纵状态
 * */

namespace VoxelTerrainCore
{
    public class AreaWaterManager
    {
        /// <summary>
        /// Of these values, this class itself raises only CreateComplete, always with the AreaWater
        /// and false as the extra arguments.
        /// </summary>
        public enum CallBackType
        {
            OverflowSurface,
            OverflowVolume,
            ShowLoading,
            EndLoading,
            UpdateLoading,
            CreateComplete
        }
        public delegate void CameraIntoAreaWaterHandler(AreaWater areaWater);
        public delegate void CameraOutAreaWaterHandler();
        public delegate void CreateAreaWaterCallBackHandler(CallBackType text, params object[] objs);
        public delegate void UpdateAreaWaterHeightHandler(float height);
        /// <summary>
        /// PC water bodies, keyed by the surface GameObject that CetoWaterMannager or WaterSystem
        /// created for them; Update, CullingWaters and the lookup methods all search this map.
        /// </summary>
        public readonly Dictionary<GameObject, AreaWater> _AreaWaters = new Dictionary<GameObject, AreaWater>();
        /// <summary>
        /// Mobile water bodies, filled only by CreateAreaWaterByFileData on mobile; HasAreaWater
        /// and DelAllAreaWater also count them.
        /// </summary>
        public readonly Dictionary<GameObject, Water.MobileWaterComponent> _MobileWaters = new Dictionary<GameObject, Water.MobileWaterComponent>();
        public List<GameObject> UponWater = new List<GameObject>();
        public List<GameObject> InToWater = new List<GameObject>();
        public GameObject UponSomeWater;
        public GameObject IntoSomeWater;

        public AreaWater IntoAreaWater;
        public AreaWater LastAreaWater;

        /// <summary>
        /// Chunk coordinate of the block most recently passed to GetChunkBorder.
        /// </summary>
        private Vector3i cPos = new Vector3i(0, 0, 0);
        private Vector3i locPos = new Vector3i(0, 0, 0);
        //水体坐标记录
        private List<Vector3i> underOceanPos = new List<Vector3i>();
        /// <summary>
        /// Kept in step with underOceanPos by AddUnderOceanPos and RemoveUnderOceanPos, so each
        /// recorded position has one parameter entry.
        /// </summary>
        private Dictionary<Vector3i, AreaWaterParam> underOceanWaterParam = new Dictionary<Vector3i, AreaWaterParam>();

        private HashSet<Vector3i> _border = new HashSet<Vector3i>();
        /// <summary>
        /// Chunk cache for GetChunkBorder, so each chunk is fetched from the terrain only once
        /// until ResetCollectedList runs.
        /// </summary>
        private Dictionary<Vector3i, Chunk> _collectedChunks = new Dictionary<Vector3i, Chunk>();
        public Dictionary<Vector3i, bool[,,]> _collectedBlocks = new Dictionary<Vector3i, bool[,,]>();
        /// <summary>
        /// Empties both caches but leaves currentChunk as it is, so TryGetIsoValue keeps reading
        /// the last chunk until GetChunkBorder runs again.
        /// </summary>
        public void ResetCollectedList()
        {
            _collectedChunks.Clear();
            _collectedBlocks.Clear();
        }

        public bool _IsEditMode = false;

        public bool _IsInWater = false;

        public bool _IsNeedReBindScript = false;

        private static AreaWaterManager _instance;

        /// <summary>
        /// Created on first access and logged each time; the instance lives until the process ends,
        /// because DelAllAreaWater only empties it.
        /// </summary>
        public static AreaWaterManager _Instance
        {
            get
            {
                if (_instance == null)
                {
                    Debug.Log("重新实例化AreaWaterManager");
                    _instance = new AreaWaterManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// True if either the PC or the mobile registry holds at least one water.
        /// </summary>
        public bool HasAreaWater()
        {
            return _AreaWaters.Count != 0 || _MobileWaters.Count != 0;
        }

        /// <summary>
        /// 获取chunk边界值
        /// </summary>
        /// <param name="currentBlock"></param>
        /// <param name="xMax"></param>
        /// <param name="yMax"></param>
        /// <param name="zMax"></param>
        public void GetChunkBorder(Vector3i currentBlock, out int xMax, out int yMax, out int zMax)
        {
            // Sets currentChunk, the shared state that TryGetCurrentRealPos and TryGetIsoValue
            // read, so call this first for the block being examined. The outputs are the chunk
            // coordinate times the blocks per axis, which is the chunk's lowest block corner. For
            // example, with 16 blocks per axis, chunk (2,0,-1) gives (32,0,-16).
            cPos = VoxelMap.BlockPosToChunkPos(currentBlock);
            if (!_collectedChunks.TryGetValue(cPos, out currentChunk))
            {
                currentChunk = TerrainMap.GetInstance<VoxelTerrain>().GetChunkEx(cPos); //W： 获取当前点所在的chunk
                _collectedChunks.Add(cPos, currentChunk);
            }
            // 设置边界
            xMax = cPos.x * VoxelMap.BlockNumPerAxisInAChunk;
            yMax = cPos.y * VoxelMap.BlockNumPerAxisInAChunk;
            zMax = cPos.z * VoxelMap.BlockNumPerAxisInAChunk;
        }

        /// <summary>
        /// Asks the chunk from the last GetChunkBorder call. With no chunk, it scales the block
        /// position by BlockSize instead.
        /// </summary>
        public Vector3 TryGetCurrentRealPos(Vector3i blockPos)
        {
            if (currentChunk != null)
            {
                return currentChunk.TryGetRealPos(blockPos);
            }
            return blockPos * VoxelMap.BlockSize;
        }

        /// <summary>
        /// With no current chunk, it reports an iso value of 1 and no vertex.
        /// </summary>
        public void TryGetIsoValue(Vector3i blockPos, out float isoValue, out bool isVert)
        {
            if (currentChunk != null)
            {
                currentChunk.TryGetIsoValue(blockPos, out isoValue, out isVert);
            }
            else
            {
                isoValue = 1;
                isVert = false;
            }
        }

        /// <summary>
        /// Set only by GetChunkBorder. It can be null when the terrain returns no chunk, and the
        /// two TryGet methods handle that case.
        /// </summary>
        private Chunk currentChunk;



        /// <summary>
        /// Destroys every registered water GameObject on both platforms, clears both maps and drops
        /// the camera and height listeners. Unity destroys the objects at the end of the frame, but
        /// the maps are emptied at once.
        /// </summary>
        public void DelAllAreaWater()
        {
            if (_AreaWaters != null && _AreaWaters.Count > 0)
            {
                foreach (KeyValuePair<GameObject, AreaWater> perWater in _AreaWaters)
                {
                    Object.Destroy(perWater.Key);
                }
            }
            _AreaWaters.Clear();
            if (_MobileWaters != null && _MobileWaters.Count > 0)
            {
                foreach (var p in _MobileWaters)
                {
                    Object.Destroy(p.Key);
                }
            }
            _MobileWaters.Clear();
            // The create callback and the highlight rebind handler are not cleared here, so their
            // subscribers survive a reset.
            _CameraIntoAreaWaterEvent = null;
            _CameraOutAreaWaterEvent = null;
            _UpdateAreaWaterHeightEvent = null;
        }

        /// <summary>
        /// 流程回调
        /// </summary>
        public CameraIntoAreaWaterHandler _CameraIntoAreaWaterEvent;
        public CameraOutAreaWaterHandler _CameraOutAreaWaterEvent;
        public System.Action<AreaWater> _ReBindHighlightingEvent;
        public UpdateAreaWaterHeightHandler _UpdateAreaWaterHeightEvent;
        public CreateAreaWaterCallBackHandler _CreateAreaWaterCallBackEvent;

        /// <summary>
        /// 创建水面
        /// </summary>
        /// <param name="data"></param>
        public void CreateAreaWaterByData(ref AreaWater data)
        {
            // An existing surface only has its projected-grid meshes rebuilt from the area data,
            // and no callback is raised for it.
            if (data._obj != null)
            {
                data._obj.GetComponent<Ceto.ProjectedGrid>().UpdateWaterMeshes(data._area);
            }
            else
            {
                // A new surface is created by CetoWaterMannager and registered under its
                // GameObject. Dictionary.Add throws if that GameObject is already a key.
                var info = data;
                Vector3i upper = info._createPos;

                GameObject waterSurface = Ceto.CetoWaterMannager.Instance.CreateAndUpdateACetoWater(info, upper); //创建空的CetoWater对象
                if (_AreaWaters != null)
                {
                    _AreaWaters.Add(waterSurface, info);
                }
                if (_CreateAreaWaterCallBackEvent != null)
                {
                    Debug.Log("历史操作回调");
                    _CreateAreaWaterCallBackEvent(CallBackType.CreateComplete, info, false);
                }
            }
        }

        /// <summary>
        /// Builds the water from saved data. On mobile it creates a MobileWaterComponent with the
        /// reflection probe and caustics effect; on PC it creates a Ceto area water. Both paths
        /// raise CreateComplete.
        /// </summary>
        public void CreateAreaWaterByFileData(WaterInfo info, bool _IsNeedReBindScript = false)
        {
            AreaWater areaWater = new AreaWater(info);
            Vector3i createpos = info.createPos;
            // The Ceto manager is set up before WaterSystem creates the surface on either
            // platform.
            TerrainMap.GetInstance().InitCetoWaterManager();
            GameObject waterSurface;
            Water.WaterSystem waterSystem = new Water.WaterSystem();
            // On mobile the AreaWater is only passed to the factory and the callback. The saved
            // info is applied to the MobileWaterComponent, and only the component is stored.
            if (TerrainCommon.PlatformUtils.IsMobile())
            {
                TerrainMap.GetInstance().EnableSkyReflectionProbe();
                Debug.LogWarning("Mobile_AreaWater");
                waterSurface = waterSystem.CreateWater("Mobile_AreaWater", new object[] { areaWater, createpos });

                var mwc = waterSurface.GetComponent<Water.MobileWaterComponent>();
                mwc.InitWithMobileWaterInfo(info);
                TerrainMap.GetInstance().AddCausticsImageEffect();
                _MobileWaters.Add(waterSurface, mwc);
                _CreateAreaWaterCallBackEvent?.Invoke(CallBackType.CreateComplete, areaWater, false);
            }
            else
            {
                // On PC the info is applied to the AreaWater itself, which then becomes the
                // registry value.
                Debug.LogWarning("PC_AreaWater");
                waterSurface = waterSystem.CreateWater("PC_AreaWater", new object[] { areaWater, createpos });
                areaWater.InitWithWaterInfo(info);
                if (_AreaWaters != null)
                {
                    _AreaWaters.Add(waterSurface, areaWater);
                }
                _CreateAreaWaterCallBackEvent?.Invoke(CallBackType.CreateComplete, areaWater, false);
            }

            //注入脚本
            this._IsNeedReBindScript = _IsNeedReBindScript;
        }

        /// <summary>
        /// Builds four corners of a square with a half-width of 0.25 at the block's height,
        /// relative to the center block, in the order (-x,-z), (-x,+z), (+x,-z), (+x,+z). With
        /// BlockSize 1, pos (3,1,2) and center (1,0,1), corner 0 is (1.75,1,0.75).
        /// </summary>
        private void CreateGridMesh(Vector3i center, Vector3i pos, out Vector3[] vertecie)
        {
            vertecie = new Vector3[4];// ，各自坐下角为原点向外，         
            vertecie[0] = new Vector3(pos.x * VoxelMap.BlockSize - 0.25f, pos.y * VoxelMap.BlockSize, pos.z * VoxelMap.BlockSize - 0.25f) - center * VoxelMap.BlockSize;
            vertecie[1] = new Vector3(pos.x * VoxelMap.BlockSize - 0.25f, pos.y * VoxelMap.BlockSize, pos.z * VoxelMap.BlockSize + 0.25f) - center * VoxelMap.BlockSize;
            vertecie[2] = new Vector3(pos.x * VoxelMap.BlockSize + 0.25f, pos.y * VoxelMap.BlockSize, pos.z * VoxelMap.BlockSize - 0.25f) - center * VoxelMap.BlockSize;
            vertecie[3] = new Vector3(pos.x * VoxelMap.BlockSize + 0.25f, pos.y * VoxelMap.BlockSize, pos.z * VoxelMap.BlockSize + 0.25f) - center * VoxelMap.BlockSize;
        }

        /// <summary>
        /// Reused by SavePicture, so its size is fixed by the first call.
        /// </summary>
        private Texture2D image;

        /// <summary>
        /// Writes colors as a PNG under streamingAssetsPath, replacing any existing file. Width and
        /// height matter only on the first call, so later colors arrays must match that first size.
        /// The path is appended directly, so it needs a leading separator.
        /// </summary>
        private void SavePicture(int width, int height, Color[] colors, string path)
        {
            if (image == null)
            {
                image = new Texture2D(width, height, TextureFormat.RGBA32, false);//创建纹理。 
            }
            image.SetPixels(colors);//改变纹理像素 
            image.Apply();//确认改变纹理像素

            if (System.IO.File.Exists(Application.streamingAssetsPath + path))
            {
                System.IO.File.Delete(Application.streamingAssetsPath + path);
            }
            byte[] imgTemp = image.EncodeToPNG();
            System.IO.File.WriteAllBytes(Application.streamingAssetsPath + path, imgTemp);
        }

        /// <summary>
        /// GameObject of the water the camera last entered, as seen by CameraInSomeAreaWater. It
        /// decides whether the out event and the highlight rebinds fire.
        /// </summary>
        private GameObject lastIntoWater;
        public bool control = false;
        public bool isIntoSomeWater = false;
        /// <summary>
        /// Intended to run once per frame. On mobile it drives the caustics effect directly. On PC
        /// it detects a change of water in one call and applies it in the next.
        /// </summary>
        public void Update()
        {
            if (TerrainCommon.PlatformUtils.IsMobile())
            {
                Water.MobileWaterComponent mobileInstance = null;
                List<Water.MobileWaterComponent> inside = new List<Water.MobileWaterComponent>();
                foreach (var perWater in _MobileWaters)
                {
                    // A water counts only when its level is above the camera and its area contains
                    // the camera position. Of those, the lowest level wins: with the camera at y=3
                    // inside waters at levels 5 and 8, level 5 is used.
                    if ((perWater.Value.Level > TerrainMap.GetInstance().ViewPos.y) && (perWater.Value.IsInWater(TerrainMap.GetInstance().ViewPos)))
                    {
                        inside.Add(perWater.Value);
                    }
                }
                if (inside.Count > 0)
                {
                    inside.Sort(delegate (Water.MobileWaterComponent a, Water.MobileWaterComponent b)
                    {
                        return a.Level.CompareTo(b.Level);
                    });
                    mobileInstance = inside[0];
                }
                if (mobileInstance != null)
                {
                    if (!TerrainMap.GetInstance()._CausticsImageEffect.enabled)
                    {
                        TerrainMap.GetInstance()._CausticsImageEffect.enabled = true;
                    }
                    // The water's fog and caustics settings go to the effect, with its level
                    // raised by 2.
                    TerrainMap.GetInstance()._CausticsImageEffect.SetParams(
                    mobileInstance.Level + 2,
                    mobileInstance.FogColor,
                    mobileInstance.FogEnd,
                    mobileInstance.isEnableCaustics,
                    mobileInstance.isEnableFog
                    );
                }
                else
                {
                    // Out of every area water, the shown ocean grid drives the effect. With the
                    // ocean hidden, the effect is switched off.
                    if (TerrainMap.GetInstance()._IsShowOcean)
                    {
                        var mobileOceanInstance = TerrainMap.GetInstance()._OceanSystemGrid;
                        if (mobileOceanInstance != null)
                        {
                            if (!TerrainMap.GetInstance()._CausticsImageEffect.enabled)
                            {
                                TerrainMap.GetInstance()._CausticsImageEffect.enabled = true;
                            }
                            TerrainMap.GetInstance()._CausticsImageEffect.SetParams(
                            mobileOceanInstance.Level + 2,
                            mobileOceanInstance.FogColor,
                            mobileOceanInstance.FogEnd,
                            mobileOceanInstance.isEnableCaustics,
                            mobileOceanInstance.isEnableFog
                            );
                        }
                    }
                    else
                    {
                        TerrainMap.GetInstance()._CausticsImageEffect.enabled = false;
                    }
                }
            }
            else
            {
                // Applies the change flagged in the previous call, so the into/out events lag
                // detection by one frame.
                if (stateChanged)
                {
                    CameraInSomeAreaWater();
                    stateChanged = false;
                }
                //自动识别摄像机跟所有水面位置
                IntoAreaWater = CheckInWater();

                // Underwater fog follows the current area water's own post-effect flag.
                if (IntoAreaWater != null && Ceto.UnderWaterPostEffect.Instance != null)
                {
                    Ceto.UnderWaterPostEffect.Instance.isEnableFog = IntoAreaWater.isWaterPostEffect;
                }

                // Only a switch to a different water is flagged. Staying in the same water leaves
                // stateChanged untouched.
                if ((IntoAreaWater != null) && (LastAreaWater != IntoAreaWater))
                {
                    IntoSomeWater = IntoAreaWater._obj;
                    LastAreaWater = IntoAreaWater;
                    stateChanged = true;

                }
                else if (IntoAreaWater == null)
                {
                    // Out of all area water, the ocean becomes the active Ceto water again and its
                    // fog setting is applied. stateChanged is set every such frame, so
                    // CameraInSomeAreaWater keeps running while the camera stays outside.
                    if (Ceto.CetoWaterMannager.Instance.oceanInstance != null)
                    {
                        Ceto.CetoWaterMannager.Instance.waterInstance = Ceto.CetoWaterMannager.Instance.oceanInstance;
                        Ceto.UnderWaterPostEffect.Instance.isEnableFog = Ceto.CetoWaterMannager.Instance.oceanInstance.isEnableFog;
                    }
                    stateChanged = true;
                    LastAreaWater = null;
                    IntoSomeWater = null;
                }

                // Inside an area water but below the active ocean's level, the ocean takes over
                // and the area water state is cleared.
                if ((IntoAreaWater != null) && (Ceto.CetoWaterMannager.Instance.oceanInstance != null) && Ceto.CetoWaterMannager.Instance.oceanInstance.gameObject.activeSelf && TerrainMap.GetInstance().ViewPos.y < Ceto.CetoWaterMannager.Instance.oceanInstance.level)
                {
                    Ceto.CetoWaterMannager.Instance.waterInstance = Ceto.CetoWaterMannager.Instance.oceanInstance;
                    Ceto.UnderWaterPostEffect.Instance.isEnableFog = Ceto.CetoWaterMannager.Instance.oceanInstance.isEnableFog;
                    stateChanged = true;
                    LastAreaWater = null;
                    IntoSomeWater = null;
                }
            }
        }

        /// <summary>
        /// Set by Update when the active water must change, and consumed at the start of the next
        /// Update.
        /// </summary>
        public bool stateChanged = false;

        /// <summary>
        /// Same rule as the mobile branch: the lowest-level area water above the camera whose area
        /// contains it, or null.
        /// </summary>
        private AreaWater CheckInWater()
        {
            List<AreaWater> aws = new List<AreaWater>();
            foreach (KeyValuePair<GameObject, AreaWater> perWater in _AreaWaters)
            {
                if ((perWater.Value.WaterLevel > TerrainMap.GetInstance().ViewPos.y) && perWater.Value.IsInWater(TerrainMap.GetInstance().ViewPos))
                {
                    aws.Add(perWater.Value);
                }
            }
            if (aws.Count > 0)
            {
                aws.Sort(delegate (AreaWater a, AreaWater b)
                {
                    return a.WaterLevel.CompareTo(b.WaterLevel);
                });
                return aws[0];
            }
            return null;
        }

        /// <summary>
        /// 除去不在水体范围内的waterHit
        /// </summary>
        /// <param name="waterHits"></param>
        public void CullingWaters(ref RaycastHit[] waterHits)
        {
            // Keeps at most one hit per water object: the first hit, in array order, whose point
            // lies inside that water's area. The parent of each hit's transform must be a key in
            // _AreaWaters, or the indexer throws. The HashSet does not guarantee the result order.
            HashSet<RaycastHit> temp = new HashSet<RaycastHit>();
            HashSet<GameObject> waters = new HashSet<GameObject>();
            for (int i = 0; i < waterHits.Length; i++)
            {
                if (!waters.Contains(waterHits[i].transform.parent.gameObject))
                {
                    var aw = _AreaWaters[waterHits[i].transform.parent.gameObject];
                    if (!temp.Contains(waterHits[i]) && aw.IsInWater(waterHits[i].point))
                    {
                        waters.Add(waterHits[i].transform.parent.gameObject);
                        temp.Add(waterHits[i]);
                    }
                }
            }
            waterHits = temp.ToArray();
        }

        /// <summary>
        /// Makes the Ceto water manager and the listeners match IntoSomeWater: no water restores
        /// the ocean, and a water makes that water active.
        /// </summary>
        private void CameraInSomeAreaWater()
        {
            // Every area water is set to its out-of-water state. The highlight rebinds run only
            // when a water had been entered before.
            if (IntoSomeWater == null)
            {
                foreach (KeyValuePair<GameObject, AreaWater> perWater in _AreaWaters)
                {
                    perWater.Value.SetOutOfWater();
                    if ((_ReBindHighlightingEvent != null) && (lastIntoWater != null))
                    {
                        _ReBindHighlightingEvent(perWater.Value);
                    }
                }
                // Only when an area water is still active: the ocean becomes the active water, or
                // nothing if there is no ocean.
                if ((Ceto.CetoWaterMannager.Instance.waterInstance != null) && (Ceto.CetoWaterMannager.Instance.waterInstance != Ceto.CetoWaterMannager.Instance.oceanInstance))
                {
                    if ((_ReBindHighlightingEvent != null) && (lastIntoWater != null))
                    {
                        _ReBindHighlightingEvent(_AreaWaters[lastIntoWater]);
                    }
                    if (Ceto.CetoWaterMannager.Instance.oceanInstance != null)
                    {
                        Ceto.CetoWaterMannager.Instance.waterInstance = Ceto.CetoWaterMannager.Instance.oceanInstance;
                    }
                    else
                    {
                        Ceto.CetoWaterMannager.Instance.waterInstance = null;
                    }

                }
                // The out event fires only on an actual exit, not on every frame spent outside
                // water.
                if (lastIntoWater != null)
                {
                    _CameraOutAreaWaterEvent?.Invoke();
                }
                lastIntoWater = null;
            }
            else if (IntoSomeWater != null)
            {
                // When the water being left lies below the new one, its grid and underwater mode
                // are switched to above-water rendering before the swap.
                if ((Ceto.CetoWaterMannager.Instance.waterInstance != null) && (Ceto.CetoWaterMannager.Instance.waterInstance.level < _AreaWaters[IntoSomeWater]._obj.GetComponent<Ceto.Ocean>().level))
                {
                    (Ceto.CetoWaterMannager.Instance.waterInstance.Grid as Ceto.ProjectedGrid).IsUnderWater = false;
                    (Ceto.CetoWaterMannager.Instance.waterInstance.UnderWater as Ceto.UnderWater).underwaterMode = Ceto.UNDERWATER_MODE.ABOVE_ONLY;
                    if ((_ReBindHighlightingEvent != null) && (lastIntoWater != null))
                    {
                        _ReBindHighlightingEvent(_AreaWaters[lastIntoWater]);
                    }
                }
                // The entered water's Ocean becomes the global active water before the into event,
                // so listeners see it already active.
                Ceto.CetoWaterMannager.Instance.waterInstance = _AreaWaters[IntoSomeWater]._obj.GetComponent<Ceto.Ocean>(); // 全局水面管理设置为进入区域指向的水面
                lastIntoWater = IntoSomeWater;
                _CameraIntoAreaWaterEvent?.Invoke(_AreaWaters[IntoSomeWater]);
            }
        }

        /// <summary>
        /// 根据物体对象获取所属AreaWater
        /// </summary>
        public AreaWater GetAreaWaterByObj(GameObject hitObj)
        {
            // Returns null for an unregistered object. A null hitObj throws from ContainsKey.
            if (_AreaWaters != null && _AreaWaters.Count > 0 && _AreaWaters.ContainsKey(hitObj))
            {
                return _AreaWaters[hitObj];
            }
            return null;
        }

        /// <summary>
        /// 遍历查找该AreaWater
        /// </summary>
        /// <param name="creatPos"></param>
        /// <returns></returns>
        public GameObject GetObjByCreatPos(Vector3i creatPos)
        {
            // Linear scan that returns the object of the first water created at that block, in
            // dictionary order, or null.
            if (_AreaWaters != null)
            {
                foreach (var aw in _AreaWaters.Values)
                {
                    if (aw._createPos == creatPos)
                    {
                        return aw._obj;

                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 纪录海底水体坐标
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="areaWater"></param>
        public void AddUnderOceanPos(Vector3i pos, AreaWater areaWater)
        {
            // A position added twice throws from the dictionary add, after the list already holds
            // the extra copy.
            underOceanPos.Add(pos);
            underOceanWaterParam.Add(pos, areaWater.GetAreaWaterParam());
        }

        /// <summary>
        /// 移除海底水体坐标
        /// </summary>
        /// <param name="pos"></param>
        public void RemoveUnderOceanPos(Vector3i pos)
        {
            // Removes the position from both the list and the parameter map; an unknown position
            // changes nothing.
            underOceanPos.Remove(pos);
            underOceanWaterParam.Remove(pos);
        }

        /// <summary>
        /// 获取海底水体坐标队列
        /// </summary>
        /// <returns></returns>
        public List<Vector3i> GetUnderOceanPos()
        {
            // Returns the live list, so changes made by callers also change what this manager
            // holds.
            return underOceanPos;
        }

        /// <summary>
        /// Null when no parameters were recorded for the position.
        /// </summary>
        public AreaWaterParam GetUnderOceanWaterParam(Vector3i pos)
        {
            if (underOceanWaterParam.ContainsKey(pos))
            {
                return underOceanWaterParam[pos];
            }
            return null;
        }

        /// <summary>
        /// 获取范围内的水体
        /// </summary>
        /// <param name="checkBound"></param>
        /// <returns></returns>
        public AreaWater[] GetInside(ref Bounds checkBound)
        {
            // A water is included once as soon as any block of its ConnectArea falls inside the
            // bound, and the scan of that water stops there.
            List<AreaWater> lstInside = new List<AreaWater>();
            if (_AreaWaters.Count > 0)
            {
                foreach (AreaWater p in _AreaWaters.Values)
                {
                    foreach (Vector3i block in p.ConnectArea)
                    {
                        if (checkBound.Contains(block) && !lstInside.Contains(p))
                        {
                            lstInside.Add(p);
                            break;
                        }
                    }
                }
            }
            return lstInside.ToArray();
        }


        /// <summary>
        /// 编辑器修改
        /// </summary>
        /// <param name="areaWaterObj">水体</param>
        /// <param name="waterAnchorPoint">锚点位置</param>
        /// <param name="maxAreaPercent">总量,是当前Priority优先级最大值的百分比大小.阈值:0~1</param>
        public bool SetAreaWaterLevel(GameObject areaWaterObj, Vector3 waterAnchorPoint, float maxAreaPercent)
        {
            // The anchor is floored to a block, and its world y is used as the target level on
            // both platforms.
            Vector3i blockPos = VoxelMap.WorldPosToBlockPosFloor(waterAnchorPoint);
            if (TerrainCommon.PlatformUtils.IsMobile())
            {
                return RaiseMobileWater(areaWaterObj, blockPos, maxAreaPercent, waterAnchorPoint.y);
            }
            else
            {
                return RaisePCWater(areaWaterObj, blockPos, maxAreaPercent, waterAnchorPoint.y);
            }
        }

        /// <summary>
        /// Always reports failure; mobile waters cannot be raised through this path.
        /// </summary>
        bool RaiseMobileWater(GameObject areaWaterObj, Vector3i blockPos, float maxAreaPercent, float waterlevel)
        {
            return false;
        }

        bool RaisePCWater(GameObject areaWaterObj, Vector3i blockPos, float maxAreaPercent, float waterlevel)
        {
            if (_AreaWaters.ContainsKey(areaWaterObj))
            {
                var areaWater = _AreaWaters[areaWaterObj];
                var areaWaterHelper = new AreaWaterHelper();
                // The helper rebuilds the existing AreaWater in place. Only a SUCCESS result
                // counts as success.
                var error = areaWaterHelper.TryUpdateAreaWater(TerrainMap.GetInstance(), blockPos, waterlevel, maxAreaPercent, areaWater);
                if (error == AreaWaterHelper.GenerateAreaWaterResult.SUCCESS)
                {
                    return true;// true:操作成功;false:操作失败
                }
                else
                {
                    return false;
                }
            }
            Debug.Log("水体不存在");
            return false;
        }
    }
}
