/*
 * Places, edits and draws GPU-instanced decorations on a voxel terrain, grouping placements into
 * square areas of 32 world units keyed by area grid position. Edit calls turn world positions into
 * per-area cell lists through GetEffectAreaPosAndDensityPos, create areas on demand, and hand the
 * cells to each GPUInstancerDecArea, reporting before and after snapshots through a callback.
 * Decoration types must first be loaded by guid into m_dicGuid2Obj, which builds an instanced
 * material from a template prefab. Saved data goes through m_dicGuid2ObjLoadCache so stored
 * colours and scale are applied once each type finishes loading. Update draws the areas near the
 * view on every frame and totals their instance counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore;

namespace GPUInstancer
{
    public class GPUInstancerDecManager : MonoBehaviour
    {
        /// <summary>
        /// Internal tuning limits kept beside the manager.
        /// </summary>
        internal static int LimitPerAreaDensityMapLevel = 4;
        internal static byte LimitDensityMapPerPointTotal = 100;

        /// <summary>
        /// Total instance count over every area, recomputed on each Show call, including areas
        /// outside the view range.
        /// </summary>
        private int m_decCount;
        /// <summary>
        /// Points along one side of an area. Areas step by one less than this, 32 world units, so
        /// neighbouring areas meet at a shared edge.
        /// </summary>
        public static readonly int OneAreaPointCount = 33;
        /// <summary>
        /// Set in Awake, so GetInstance returns null until a manager has woken and returns the most
        /// recently woken one after that.
        /// </summary>
        private static GPUInstancerDecManager m_instance = null;

        /// <summary>
        /// On failure, before and after are null and msgError holds the reason. On success,
        /// msgError is empty and both snapshots are filled.
        /// </summary>
        public delegate void FunChangeDensityCallBack(bool isSuccess, string msgError, GPUInstancerDecInfo before, GPUInstancerDecInfo after);
        /// <summary>
        /// Parent for the inactive prefab copies made while loading. Load callbacks check it to
        /// find out whether the manager has been destroyed.
        /// </summary>
        protected GameObject gpuInstanceObj;

        public static GPUInstancerDecManager GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// Area grid position to area. Entries are created by edit and load calls and removed only
        /// by Clear.
        /// </summary>
        protected Dictionary<Vector2i, GPUInstancerDecArea> m_dicDecArea = new Dictionary<Vector2i, GPUInstancerDecArea>();
        /// <summary>
        /// Loaded decoration types by resource guid. A guid counts as loaded only once it is here.
        /// </summary>
        protected Dictionary<string, GPUInstancerDecObj> m_dicGuid2Obj = new Dictionary<string, GPUInstancerDecObj>();
        /// <summary>
        /// Saved settings from LoadGPUInstancerInfo waiting for their type to load. Each entry is
        /// consumed by LoadGPUInstanceDec.
        /// </summary>
        protected Dictionary<string, GPUInstancerDecObj> m_dicGuid2ObjLoadCache = new Dictionary<string, GPUInstancerDecObj>();
        public Dictionary<Vector2i, GPUInstancerDecArea> DicDecArea
        {
            get { return m_dicDecArea; }
        }
        public GameObject GPUInstanceObj
        {
            get { return gpuInstanceObj; }
        }

        /// <summary>
        /// Wind settings shared by every instanced material. Material rebuilds read it.
        /// </summary>
        protected WindInfo m_winInfo = new WindInfo();
        [SerializeField]
        GPUInstancerShaderBinding m_ShaderBinding = new GPUInstancerShaderBinding();

        /// <summary>
        /// Unsupported instancing is only logged here. Show then skips drawing but still counts
        /// instances.
        /// </summary>
        void Awake()
        {
            m_instance = this;
            this.gpuInstanceObj = new GameObject();
            gpuInstanceObj.name = "GPUInstanceTemplate";
            gpuInstanceObj.transform.SetParent(this.transform);
            if (!SystemInfo.supportsInstancing)
            {
                Debug.LogError("this system can not support GPUInstance");
            }
        }

        /// <summary>
        /// Lets each area clear itself before the component goes away. The loaded types stay in
        /// m_dicGuid2Obj.
        /// </summary>
        void OnDestroy()
        {
            Clear();
        }

        void Update()
        {
            Show();
        }

        public int GetDecCount()
        {
            return m_decCount;
        }


        /// <summary>
        /// An area is drawn when its grid position lies within viewLength areas of the viewer's
        /// area on both axes, a square, not a circle. The check is skipped when the map asks for
        /// all decorations to be shown.
        /// </summary>
        private void Show()
        {
            int decCountTemp = 0;
            TerrainMap mapData = TerrainMap.GetInstance();
            if (mapData == null)
            {
                return;
            }
            bool isShowAllDecorations = mapData.IsShowAllDecorations();
            int viewLength = mapData.ViewLength;
            Vector2i areaCenterPos = new Vector2i();
            Vector2i densityCenterPos = new Vector2i();
            Vector3i viewPos = new Vector3i(mapData.ViewPos);
            // Only the area part is used. For example, a view position of x=70 gives area x=2, so
            // with viewLength 1 the areas x=1..3 are drawn.
            GetAreaPosAndDensityPos(viewPos.x, viewPos.z, ref areaCenterPos, ref densityCenterPos);
            Vector3 heightInfo = mapData.GetMapSize(); heightInfo.y = mapData.GetMaxCY();
            // One bounds box, built from the map size with its height replaced by the highest CY
            // value, is passed to every area.
            Bounds bounds = new Bounds(mapData.transform.position, heightInfo * 2);
            Camera mainCamera = mapData.MainCamera;
            foreach (KeyValuePair<Vector2i, GPUInstancerDecArea> pair in m_dicDecArea)
            {
                Vector2i areaGridPos = pair.Key;
                GPUInstancerDecArea area = pair.Value;
                if (isShowAllDecorations || (areaGridPos.x <= areaCenterPos.x + viewLength
                    && areaGridPos.x >= areaCenterPos.x - viewLength
                    && areaGridPos.y <= areaCenterPos.y + viewLength
                    && areaGridPos.y >= areaCenterPos.y - viewLength))
                {
                    if (SystemInfo.supportsInstancing)
                    {
                        area.Show(bounds, mainCamera, true);
                    }
                }
                // Counted whether or not the area was drawn this frame.
                decCountTemp += area.GetInstanceCount();
            }
            this.m_decCount = decCountTemp;
        }

        /// <summary>
        /// Needs the type loaded first. On the first call for an unloaded guid, the load is only
        /// started and failure is reported, so callers retry after it finishes. The colours and
        /// scale given here replace the type's stored ones for every area, not just the edited
        /// cells.
        /// </summary>
        public void AddDecoration(string resGuid, List<Vector3> lstWorldPos, FRange scale, Color dryColor, Color healthyColor, byte addDensity, FunChangeDensityCallBack funcCallback)
        {
            if (!IsLoadGPUInstanceDec(resGuid))
            {
                // The load is started even though this call gives up, so a later call can find the
                // type ready.
                LoadGPUInstanceDec(resGuid, null);//不管是否成功,都保存资源
                if (funcCallback != null)
                {
                    funcCallback(false, "decoration is unload", null, null);
                }
                return;
            }
            GPUInstancerDecInfo decBefore = new GPUInstancerDecInfo();
            GPUInstancerDecInfo decAfter = new GPUInstancerDecInfo();
            // Clones are taken before and after the colour and scale changes so the callback can
            // restore either state.
            decBefore.lstGPUInstancerDecObj.Add(m_dicGuid2Obj[resGuid].Clone());

            SetDecDryAndHealthyColor(resGuid, dryColor, healthyColor);
            // If the scale differs from the stored one, SetDecScale rebuilds this type in every
            // area before the new cells are added.
            SetDecScale(resGuid, scale);

            Dictionary<Vector2i, List<Vector2i>> dicDecArea2DensityPos = GetEffectAreaPosAndDensityPos(lstWorldPos);

            foreach (var pair in dicDecArea2DensityPos)
            {
                GPUInstancerDecArea thisArea = null;
                Vector2i decAreaGridPos = pair.Key;
                List<Vector2i> effectDensityPos = pair.Value;
                if (this.m_dicDecArea.ContainsKey(decAreaGridPos))
                {
                    thisArea = this.m_dicDecArea[decAreaGridPos];
                }
                else
                {
                    // The new area's index is the map size before insertion. Areas are never
                    // removed except by Clear, so indices stay distinct and run 0, 1, 2 and so on.
                    int index = m_dicDecArea.Count;
                    thisArea = new GPUInstancerDecArea(decAreaGridPos, index);
                }
                // Each area appends its own per-cell records to the two lists, so one snapshot can
                // span several areas.
                thisArea.AddDecoration(resGuid, effectDensityPos, scale, addDensity, ref decBefore.lstGPUInstancerDecDataInfo, ref decAfter.lstGPUInstancerDecDataInfo);
                // Written back so a newly created area joins the map. For an existing area this is
                // a no-op reassignment.
                this.m_dicDecArea[decAreaGridPos] = thisArea;
            }
            decAfter.lstGPUInstancerDecObj.Add(m_dicGuid2Obj[resGuid].Clone());
            if (funcCallback != null)
            {
                funcCallback(true, "", decBefore, decAfter);
            }
        }
        /// <summary>
        /// Unlike AddDecoration, this does not start a load for an unloaded type. It only reports
        /// failure.
        /// </summary>
        public void RemoveDecoration(string resGuid, List<Vector3> lstWorldPos, FunChangeDensityCallBack funcCallback)
        {
            if (!IsLoadGPUInstanceDec(resGuid))
            {
                if (funcCallback != null)
                {
                    funcCallback(false, "decoration is unload", null, null);
                }
                return;
            }
            GPUInstancerDecInfo decBefore = new GPUInstancerDecInfo();
            GPUInstancerDecInfo decAfter = new GPUInstancerDecInfo();
            Dictionary<Vector2i, List<Vector2i>> dicDecArea2DensityPos = GetEffectAreaPosAndDensityPos(lstWorldPos);

            decBefore.lstGPUInstancerDecObj.Add(m_dicGuid2Obj[resGuid].Clone());
            foreach (var pair in dicDecArea2DensityPos)
            {
                GPUInstancerDecArea thisArea = null;
                Vector2i decAreaGridPos = pair.Key;
                List<Vector2i> effectDensityPos = pair.Value;
                if (this.m_dicDecArea.ContainsKey(decAreaGridPos))
                {
                    thisArea = this.m_dicDecArea[decAreaGridPos];
                }
                else
                {
                    int index = m_dicDecArea.Count;
                    // Removal over ground with no area still creates and stores an empty area for
                    // that grid position.
                    thisArea = new GPUInstancerDecArea(decAreaGridPos, index);
                }
                thisArea.RemoveDecoration(resGuid, effectDensityPos, ref decBefore.lstGPUInstancerDecDataInfo, ref decAfter.lstGPUInstancerDecDataInfo);
                this.m_dicDecArea[decAreaGridPos] = thisArea;
            }
            decAfter.lstGPUInstancerDecObj.Add(m_dicGuid2Obj[resGuid].Clone());
            if (funcCallback != null)
            {
                funcCallback(true, "", decBefore, decAfter);
            }
        }

        /// <summary>
        /// Removes every decoration type at the positions. No type snapshots are taken, and success
        /// is always reported.
        /// </summary>
        public void RemoveDecoration(List<Vector3> lstWorldPos, FunChangeDensityCallBack funcCallback)
        {
            GPUInstancerDecInfo decBefore = new GPUInstancerDecInfo();
            GPUInstancerDecInfo decAfter = new GPUInstancerDecInfo();
            Dictionary<Vector2i, List<Vector2i>> dicDecArea2DensityPos = GetEffectAreaPosAndDensityPos(lstWorldPos);
            foreach (var pair in dicDecArea2DensityPos)
            {
                GPUInstancerDecArea thisArea = null;
                Vector2i decAreaGridPos = pair.Key;
                List<Vector2i> effectDensityPos = pair.Value;
                if (this.m_dicDecArea.ContainsKey(decAreaGridPos))
                {
                    thisArea = this.m_dicDecArea[decAreaGridPos];
                }
                else
                {
                    int index = m_dicDecArea.Count;
                    thisArea = new GPUInstancerDecArea(decAreaGridPos, index);
                }

                thisArea.RemoveDecoration(effectDensityPos, ref decBefore.lstGPUInstancerDecDataInfo, ref decAfter.lstGPUInstancerDecDataInfo);
                this.m_dicDecArea[decAreaGridPos] = thisArea;
            }
            if (funcCallback != null)
            {
                funcCallback(true, "", decBefore, decAfter);
            }
        }
        //一个一个替换
        public void ReplaceAllDecoration(string sourceDecGuid, string targetDecGuid, FunChangeDensityCallBack funcCallback = null)
        {
            if (!IsLoadGPUInstanceDec(sourceDecGuid))
            {
                if (funcCallback != null)
                {
                    funcCallback(false, "sourceDecoration is unload", null, null);
                }
                return;
            }
            // If the target is already loaded, this callback runs before LoadGPUInstanceDec
            // returns. Otherwise it runs whenever the template request completes.
            LoadGPUInstanceDec(targetDecGuid, (isSuccess) =>
            {
                if (!isSuccess)
                {
                    if (funcCallback != null)
                    {
                        funcCallback(false, "targetDecoration is load error", null, null);
                    }
                }
                else
                {
                    GPUInstancerDecInfo decBefore = new GPUInstancerDecInfo();
                    GPUInstancerDecInfo decAfter = new GPUInstancerDecInfo();

                    decBefore.lstGPUInstancerDecObj.Add(m_dicGuid2Obj[sourceDecGuid].Clone());
                    // Both types are snapshotted because replacing changes the cell data of both.
                    decBefore.lstGPUInstancerDecObj.Add(m_dicGuid2Obj[targetDecGuid].Clone());
                    foreach (var pair in m_dicDecArea)
                    {
                        pair.Value.ReplaceDecoration(sourceDecGuid, targetDecGuid, ref decBefore.lstGPUInstancerDecDataInfo, ref decAfter.lstGPUInstancerDecDataInfo);
                    }
                    decAfter.lstGPUInstancerDecObj.Add(m_dicGuid2Obj[sourceDecGuid].Clone());
                    decAfter.lstGPUInstancerDecObj.Add(m_dicGuid2Obj[targetDecGuid].Clone());
                    if (funcCallback != null)
                    {
                        funcCallback(true, "", decBefore, decAfter);
                    }
                }
            });
        }
        /// <summary>
        /// After a 0.1 second wait, rebuilds every loaded type in every area, one guid at a time.
        /// </summary>
        public IEnumerator ModifyALLDecorationInCoroutine()
        {
            yield return new WaitForSeconds(0.1f);
            foreach (KeyValuePair<string, GPUInstancerDecObj> pair in m_dicGuid2Obj)
            {
                string resId = pair.Key;
                ModifyAllDecoration(resId);
            }
        }
        /// <summary>
        /// Asks each existing area to rebuild its instances of this type, for example after a scale
        /// change.
        /// </summary>
        public void ModifyAllDecoration(string resGuid)
        {
            foreach (KeyValuePair<Vector2i, GPUInstancerDecArea> pair in m_dicDecArea)
            {
                pair.Value.ModifyDecoration(resGuid);
            }
        }

        /// <summary>
        /// Same as ModifyDecoration, delayed by 0.1 seconds when run as a coroutine.
        /// </summary>
        public IEnumerator ModifyDecorationInCoroutine(List<Vector3> lstWorldPos)
        {
            yield return new WaitForSeconds(0.1f);
            ModifyDecoration(lstWorldPos);
        }
        public void ModifyDecoration(List<Vector3> lstWorldPos)
        {
            Dictionary<Vector2i, List<Vector2i>> dicDecArea2DensityPos = GetEffectAreaPosAndDensityPos(lstWorldPos);
            ModifyDecoration(dicDecArea2DensityPos);
        }
        /// <summary>
        /// Rebuilds whole areas touching the positions. The cell lists are grouped but not passed
        /// on, since area.ModifyDecoration takes no arguments.
        /// </summary>
        private void ModifyDecoration(Dictionary<Vector2i, List<Vector2i>> dicDecArea2DensityPos)
        {
            foreach (var pair in dicDecArea2DensityPos)
            {
                GPUInstancerDecArea thisArea = null;
                Vector2i decAreaGridPos = pair.Key;
                List<Vector2i> effectDensityPos = pair.Value;
                if (this.m_dicDecArea.ContainsKey(decAreaGridPos))
                {
                    thisArea = this.m_dicDecArea[decAreaGridPos];
                }
                else
                {
                    int index = m_dicDecArea.Count;
                    thisArea = new GPUInstancerDecArea(decAreaGridPos, index);
                }
                thisArea.ModifyDecoration();
                this.m_dicDecArea[decAreaGridPos] = thisArea;
            }
        }

        /// <summary>
        /// Already loaded: any cached saved settings are applied and success is reported right
        /// away. Otherwise the template is requested and the callback fires from the template
        /// manager's completion, or not at all if the manager object is gone by then.
        /// </summary>
        public void LoadGPUInstanceDec(string resGuid, Action<bool> FuncLoadSuccess = null)
        {
            if (m_dicGuid2Obj.ContainsKey(resGuid))
            {
                if (m_dicGuid2ObjLoadCache.ContainsKey(resGuid))
                {
                    GPUInstancerDecObj cacheDec = m_dicGuid2ObjLoadCache[resGuid];
                    m_dicGuid2ObjLoadCache.Remove(resGuid);
                    SetDecDryAndHealthyColor(resGuid, cacheDec.DryColor, cacheDec.HealthyColor);
                    SetDecScale(resGuid, cacheDec.scale);
                }
                if (FuncLoadSuccess != null)
                    FuncLoadSuccess(true);
            }
            else
            {
                string templateId = resGuid;
                // Plain guids get a resource prefix before the request. Other ids are passed
                // through unchanged.
                if (StringUtils.IsGuid(resGuid))
                {
                    templateId = TerrainFactoryPlugin.FactoryConstants.DECORATION_JSON_RESOURCE_ID_PREFIX + resGuid;
                }
                DecorationTemplateMgr.GetInstance().AddTemplateForCore(templateId, (GameObject obj, string resourceId) =>
                {
                    // The manager was destroyed before the template arrived. The callback is
                    // dropped without reporting.
                    if (!gpuInstanceObj)
                    {
                        Debug.Log("this gameObject already destory");
                        return;
                    }
                    // A second request for the same guid can finish after the first one loaded it.
                    // Rerunning the load takes the already-loaded branch, so the callback still
                    // gets success and any cache entry is applied.
                    if (m_dicGuid2Obj.ContainsKey(resGuid))//防止重复执行
                    {
                        LoadGPUInstanceDec(resGuid, FuncLoadSuccess);
                        return;
                    }
                    GPUInstancerDecObj gpuDec = null;
                    // A cached entry carries saved colours and scale, so the new material is built
                    // with them. Its removal happens before the checks below, so a failed load
                    // also discards the cached settings.
                    if (m_dicGuid2ObjLoadCache.ContainsKey(resGuid))
                    {
                        gpuDec = m_dicGuid2ObjLoadCache[resGuid];
                        m_dicGuid2ObjLoadCache.Remove(resGuid);
                    }
                    else
                    {
                        gpuDec = new GPUInstancerDecObj();
                    }
                    if (obj == null)
                    {
                        Debug.Log("对象为Null");
                        if (FuncLoadSuccess != null)
                            FuncLoadSuccess(false);
                        return;
                    }
                    else
                    {
                        // The copy stays inactive under the template root. It only supplies the
                        // mesh and renderer, and drawing goes through the areas.
                        GameObject gameObjLoad = GameObject.Instantiate(obj) as GameObject;
                        gameObjLoad.transform.SetParent(gpuInstanceObj.transform);
                        gameObjLoad.SetActive(false);
                        // The first MeshFilter and MeshRenderer found in the hierarchy, including
                        // inactive children, define the type's mesh and material.
                        MeshFilter mf = gameObjLoad.GetComponentInChildren<MeshFilter>(true);
                        if (mf == null)
                        {
                            Debug.Log("该对象没有meshFilter");
                            if (FuncLoadSuccess != null)
                                FuncLoadSuccess(false);
                            return;
                        }
                        else
                        {
                            MeshRenderer mr = gameObjLoad.GetComponentInChildren<MeshRenderer>(true);
                            if (mr == null)
                            {
                                Debug.Log("该对象没有meshRender");
                                if (FuncLoadSuccess != null)
                                    FuncLoadSuccess(false);
                                return;
                            }
                            else
                            {
                                gpuDec.resGuid = resGuid;
                                gpuDec.mesh = mf.sharedMesh;
                                // Reading mr.material gives the renderer its own material copy.
                                // The instanced material is built from that copy with the type's
                                // colours and the current wind settings.
                                Material newMat = m_ShaderBinding.GetInstancedMaterial(mr.material, gpuDec.DryColor, gpuDec.HealthyColor, m_winInfo);
                                gpuDec.material = newMat;
                                mr.material = newMat;
                                // Stored last, so the type counts as loaded only when mesh and
                                // material are both set.
                                m_dicGuid2Obj[resGuid] = gpuDec;
                                if (FuncLoadSuccess != null)
                                    FuncLoadSuccess(true);
                                return;
                            }
                        }
                    }
                });
            }
        }

        public bool IsLoadGPUInstanceDec(string guid)
        {
            if (m_dicGuid2Obj.ContainsKey(guid))
            {
                return true;
            }
            return false;
        }
        internal GPUInstancerDecObj GetGPUInstancerDecObj(string guid)
        {
            if (m_dicGuid2Obj.ContainsKey(guid))
            {
                return m_dicGuid2Obj[guid];
            }
            return null;
        }
        /// <summary>
        /// Union of guids placed in any area, without duplicates. The order comes from the HashSet
        /// and is not guaranteed.
        /// </summary>
        public List<string> GetDecInUse()
        {
            HashSet<string> lstDecInUse = new HashSet<string>();
            foreach (var pair in m_dicDecArea)
            {
                List<string> lstUse = pair.Value.GetUseDec();
                for (int i = 0; i < lstUse.Count; i++)
                {
                    string guid = lstUse[i];
                    if (!lstDecInUse.Contains(guid))
                    {
                        lstDecInUse.Add(guid);
                    }
                }
            }
            return new List<string>(lstDecInUse);
        }

        /// <summary>
        /// Drops all areas, so the next new area starts again at index 0. Loaded types and the load
        /// cache are kept.
        /// </summary>
        public void Clear()
        {
            foreach (var pair in m_dicDecArea)
            {
                pair.Value.Clear();
            }
            m_dicDecArea.Clear();
        }

        /// <summary>
        /// Floors world x and z by 32 to find the area, then takes the offset inside it. For
        /// example, x=-5 gives area floor(-5/32)=-1, which starts at -32, so the cell is 27. x=70
        /// gives area 2, which starts at 64, so the cell is 6. Cells computed this way run 0..31.
        /// </summary>
        private void GetAreaPosAndDensityPos(int iWorldPosX, int iWorldPosZ, ref Vector2i areaPos, ref Vector2i densityPos)
        {
            int beamCount = OneAreaPointCount - 1;
            int iAreaGridX = Mathf.FloorToInt((float)iWorldPosX / beamCount);
            int iAreaGridZ = Mathf.FloorToInt((float)iWorldPosZ / beamCount);
            areaPos = new Vector2i(iAreaGridX, iAreaGridZ);

            int areaBeginGridX = beamCount * areaPos.x;
            int areaBeginGridZ = beamCount * areaPos.y;
            densityPos = new Vector2i(iWorldPosX - areaBeginGridX, iWorldPosZ - areaBeginGridZ);
        }

        /// <summary>
        /// Groups positions by area after flooring x and z. The y value is ignored. Positions in
        /// the same cell are not merged, so a repeated cell appears more than once in its list. An
        /// empty input gives an empty map.
        /// </summary>
        private Dictionary<Vector2i, List<Vector2i>> GetEffectAreaPosAndDensityPos(List<Vector3> lstWorldPos)
        {
            Dictionary<Vector2i, List<Vector2i>> dicDecArea2DensityPos = new Dictionary<Vector2i, List<Vector2i>>();
            for (int i = 0; i < lstWorldPos.Count; i++)
            {
                List<Vector2i> effectDensityPos = null;
                Vector3 effectPos = lstWorldPos[i];
                int x = Mathf.FloorToInt(effectPos.x);
                int z = Mathf.FloorToInt(effectPos.z);
                Vector2i areaGridPos = Vector2i.zero;
                Vector2i densityGridPos = Vector2i.zero;
                GetAreaPosAndDensityPos(x, z, ref areaGridPos, ref densityGridPos);
                if (dicDecArea2DensityPos.ContainsKey(areaGridPos))
                {
                    effectDensityPos = dicDecArea2DensityPos[areaGridPos];
                }
                else
                {
                    effectDensityPos = new List<Vector2i>();
                }
                effectDensityPos.Add(densityGridPos);
                dicDecArea2DensityPos[areaGridPos] = effectDensityPos;
            }
            return dicDecArea2DensityPos;
        }

        /// <summary>
        /// Collects integer grid points in the XZ plane within size of the centre, with y set to 0.
        /// For example, centre x=10.4, z=3 and size 1 gives points (10,3) at distance 0.4 and
        /// (11,3) at 0.6, while (9,3) at 1.4 and (10,2) at about 1.08 are left out. A negative size
        /// gives no points.
        /// </summary>
        public List<Vector3> GetEffectWorldPosForSphere(Vector3 centerPos, float size)
        {
            List<Vector3> lstWorldPos = new List<Vector3>();

            float squareRadius = size * size;
            // The rounded box can reach slightly past the radius. The distance test below trims it
            // back.
            int xStart = Mathf.RoundToInt(centerPos.x - size);
            int zStart = Mathf.RoundToInt(centerPos.z - size);
            int xEnd = Mathf.RoundToInt(centerPos.x + size);
            int zEnd = Mathf.RoundToInt(centerPos.z + size);

            for (int x = xStart; x <= xEnd; ++x)
                for (int z = zStart; z <= zEnd; ++z)
                {
                    float dx = centerPos.x - x;
                    float dz = centerPos.z - z;
                    if (dx * dx + dz * dz <= squareRadius)
                    {
                        lstWorldPos.Add(new Vector3(x, 0, z));
                    }
                }
            return lstWorldPos;
        }

        /// <summary>
        /// Every integer grid point in the square from centre-size to centre+size after rounding,
        /// with y set to 0, for example 3x3 points for size 1 at an integer centre.
        /// </summary>
        public List<Vector3> GetEffectWorldPosForCube(Vector3 centerPos, float size)
        {
            List<Vector3> lstWorldPos = new List<Vector3>();
            int xStart = Mathf.RoundToInt(centerPos.x - size);
            int zStart = Mathf.RoundToInt(centerPos.z - size);
            int xEnd = Mathf.RoundToInt(centerPos.x + size);
            int zEnd = Mathf.RoundToInt(centerPos.z + size);

            for (int x = xStart; x <= xEnd; ++x)
                for (int z = zStart; z <= zEnd; ++z)
                {
                    lstWorldPos.Add(new Vector3(x, 0, z));
                }
            return lstWorldPos;
        }

        /// <summary>
        /// Saved data covers only types placed somewhere in the terrain. Loaded types with no
        /// instances are left out. The wind settings are assigned by reference, not cloned.
        /// </summary>
        public GPUInstancerDecInfo CollectGPUInstancerDecInfo()
        {
            GPUInstancerDecInfo info = new GPUInstancerDecInfo();
            info.windInfo = m_winInfo;

            HashSet<string> setDecInTerrain = new HashSet<string>(this.GetDecInUse());
            foreach (KeyValuePair<string, GPUInstancerDecObj> pair in m_dicGuid2Obj)
            {
                GPUInstancerDecObj dec = pair.Value;
                if (setDecInTerrain.Contains(dec.resGuid))
                {
                    info.lstGPUInstancerDecObj.Add(dec.Clone());
                }
            }
            foreach (var pair in m_dicDecArea)
            {
                List<GPUInstancerDecDataInfo> lstDataInfo = pair.Value.CollectDecDataInfoInUse();
                info.lstGPUInstancerDecDataInfo.AddRange(lstDataInfo);
            }

            return info;
        }

        /// <summary>
        /// Applies colours and scale only to types already loaded, since the setters return false
        /// for unknown guids. The cell data is added regardless.
        /// </summary>
        public void ChangeGPUInstancerInfo(GPUInstancerDecInfo info)
        {
            for (int i = 0; i < info.lstGPUInstancerDecObj.Count; i++)
            {
                GPUInstancerDecObj dec = info.lstGPUInstancerDecObj[i];
                SetDecDryAndHealthyColor(dec.resGuid, dec.DryColor, dec.HealthyColor);
                SetDecScale(dec.resGuid, dec.scale);
            }
            AddGPUInstanceByGPUInstanceDataInfo(info.lstGPUInstancerDecDataInfo);
        }

        /// <summary>
        /// Saved types go into the load cache first, keeping the first entry per guid. The
        /// coroutine then loads them, and the cell data and wind are applied only after the cache
        /// has drained.
        /// </summary>
        public void LoadGPUInstancerInfo(GPUInstancerDecInfo info)
        {
            if (!gpuInstanceObj)
            {
                Debug.Log("this gameObject already destory");
                return;
            }
            for (int i = 0; i < info.lstGPUInstancerDecObj.Count; i++)
            {
                GPUInstancerDecObj dec = info.lstGPUInstancerDecObj[i];
                if (!m_dicGuid2ObjLoadCache.ContainsKey(dec.resGuid))
                {
                    m_dicGuid2ObjLoadCache.Add(dec.resGuid, dec);
                }
            }
            StartCoroutine(LoadCacheDec((isSuccess) =>
            {
                AddGPUInstanceByGPUInstanceDataInfo(info.lstGPUInstancerDecDataInfo);
                SetWindParameter(info.windInfo.WindWavesOn, info.windInfo.WindVector, info.windInfo.WindRotation, info.windInfo.WindWaveColorStrength);
            }));
        }

        /// <summary>
        /// Each record carries its own area position, so records are routed to that area, creating
        /// it if it is missing, and added in list order.
        /// </summary>
        public void AddGPUInstanceByGPUInstanceDataInfo(List<GPUInstancerDecDataInfo> lstGPUInstanceDecData)
        {
            for (int i = 0; i < lstGPUInstanceDecData.Count; i++)
            {
                GPUInstancerDecDataInfo dataInfo = lstGPUInstanceDecData[i];
                Vector2i areaPos = dataInfo.areaPos;
                GPUInstancerDecArea thisArea = null;
                if (m_dicDecArea.ContainsKey(areaPos))
                {
                    thisArea = this.m_dicDecArea[areaPos];
                }
                else
                {
                    thisArea = new GPUInstancerDecArea(areaPos, m_dicDecArea.Count);
                }
                thisArea.AddDecorationInfo(dataInfo);
                m_dicDecArea[areaPos] = thisArea;
            }
        }
        /// <summary>
        /// Calls funcBack with true once the cache is empty, either right away or from whichever
        /// load callback empties it. Failed loads also remove their entry, so completion does not
        /// wait for success.
        /// </summary>
        private IEnumerator LoadCacheDec(Action<bool> funcBack)
        {
            yield return new WaitForSeconds(0.1f);
            // Keys are copied first because loads of already-loaded guids remove cache entries
            // synchronously, which would break a foreach over the dictionary itself.
            List<string> lstDecGuid = new List<string>();
            foreach (KeyValuePair<string, GPUInstancerDecObj> pair in m_dicGuid2ObjLoadCache)
            {
                lstDecGuid.Add(pair.Key);
            }
            if (lstDecGuid.Count == 0 && funcBack != null)
                funcBack(true);
            for (int i = 0; i < lstDecGuid.Count; i++)
            {
                LoadGPUInstanceDec(lstDecGuid[i], (isSuccess) =>
                {
                    if (m_dicGuid2ObjLoadCache.Count == 0)
                    {
                        if (funcBack != null)
                            funcBack(true);
                    }
                });
            }
        }

        /// <summary>
        /// Updates the shared wind settings and pushes them into every loaded material right away.
        /// Types loaded later pick them up when their material is built.
        /// </summary>
        public void SetWindParameter(bool isWindWavesOn, Vector4 WindVector, float WindRotation, float WindWaveColorStrength)
        {
            m_winInfo.WindWavesOn = isWindWavesOn;
            m_winInfo.WindVector = WindVector;
            m_winInfo.WindWaveColorStrength = WindWaveColorStrength;
            m_winInfo.WindRotation = WindRotation;

            foreach (KeyValuePair<string, GPUInstancerDecObj> pair in m_dicGuid2Obj)
            {
                GPUInstancerDecObj dsc = pair.Value;
                if (dsc.material != null)
                {
                    m_ShaderBinding.ChangeInstancedMaterial(dsc.material, dsc.DryColor, dsc.HealthyColor, m_winInfo);
                }
            }
        }
        public void GetWindParameter(Action<bool, Vector4, float, float> callback)
        {
            // The callback runs immediately, with rotation before colour strength in its argument
            // order.
            callback(m_winInfo.WindWavesOn, m_winInfo.WindVector, m_winInfo.WindRotation, m_winInfo.WindWaveColorStrength);
        }

        /// <summary>
        /// Returns false only for an unloaded guid. The colours are stored only when the type has a
        /// material, yet the call still returns true without one.
        /// </summary>
        public bool SetDecDryAndHealthyColor(string resGuid, Color dryColor, Color healthyColor)
        {
            if (!m_dicGuid2Obj.ContainsKey(resGuid))
            {
                return false;
            }
            GPUInstancerDecObj decObj = m_dicGuid2Obj[resGuid];
            if (decObj.material != null)
            {
                decObj.DryColor = dryColor;
                decObj.HealthyColor = healthyColor;
                m_ShaderBinding.ChangeInstancedMaterial(decObj.material, decObj.DryColor, decObj.HealthyColor, m_winInfo);
            }
            return true;
        }
        public bool GetDecDryAndHealthyColor(string resGuid, ref Color dryColor, ref Color healthyColor)
        {
            if (!m_dicGuid2Obj.ContainsKey(resGuid))
            {
                // Unloaded types report white for both colours.
                dryColor = Color.white;
                healthyColor = Color.white;
                return false;
            }
            GPUInstancerDecObj decObj = m_dicGuid2Obj[resGuid];
            dryColor = decObj.DryColor;
            healthyColor = decObj.HealthyColor;
            return true;
        }

        /// <summary>
        /// Areas are rebuilt only when the range actually changes, so setting the same scale again
        /// costs nothing.
        /// </summary>
        public bool SetDecScale(string resGuid, FRange scaleRange)
        {
            if (!m_dicGuid2Obj.ContainsKey(resGuid))
            {
                return false;
            }
            GPUInstancerDecObj decObj = m_dicGuid2Obj[resGuid];
            if (decObj.scale != scaleRange)
            {
                decObj.scale = scaleRange;
                ModifyAllDecoration(resGuid);
            }
            return true;
        }
        public FRange GetDecScale(string resGuid)
        {
            if (!m_dicGuid2Obj.ContainsKey(resGuid))
            {
                // Unloaded types report a fixed scale of 1 to 1.
                return new FRange(1, 1);
            }
            return m_dicGuid2Obj[resGuid].scale;
        }

        /// <summary>
        /// True as soon as any area reports the guid.
        /// </summary>
        public bool CheckExitDecInTerrain(string resGuid)
        {
            foreach (KeyValuePair<Vector2i, GPUInstancerDecArea> pair in m_dicDecArea)
            {
                if (pair.Value.CheckExitDec(resGuid))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sums InstanceCount per guid across areas. It reads the areas through GetInstance, not
        /// through this object.
        /// </summary>
        public Dictionary<string, int> GetGPUInstancerDecCountDic()
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            foreach (KeyValuePair<Vector2i, GPUInstancerDecArea> pair in GPUInstancerDecManager.GetInstance().DicDecArea)
            {
                GPUInstancerDecArea area = pair.Value;
                foreach (KeyValuePair<string, GPUInstancerDecInstancing> pairIns in area.Guid2DecInfo)
                {
                    string guid = pairIns.Key;
                    GPUInstancerDecInstancing insObj = pairIns.Value;
                    if (!dic.ContainsKey(guid))
                    {
                        dic[guid] = 0;
                    }
                    dic[guid] += insObj.InstanceCount;
                }
            }
            return dic;
        }
        /// <summary>
        /// Returns the shared mesh of a loaded type, or null when the guid is not loaded.
        /// </summary>
        public Mesh GetGetGPUInstancerDecMesh(string guid)
        {
            if (m_dicGuid2Obj.ContainsKey(guid))
            {
                return m_dicGuid2Obj[guid].mesh;
            }
            return null;
        }
    }
}
