/*
 * Keeps one lazily created manager that owns at most one live terrain object in
 * latestTerrainObject. Loading starts either from a resource id, where config text is fetched
 * asynchronously, or from a local path, which is handled synchronously. In both cases the config
 * is parsed into ConfigFileData and its type field picks voxel or height-map. CreateTerrainMap
 * then supplies the object, and the data goes to TerrainMap.GetInstance(). Init must run first so
 * the loaders, the download and local providers, and the material and texture managers exist.
 * Destroying the terrain can chain into Destory, which releases those managers and clears the
 * singleton, so the next Instance access builds a fresh manager that needs Init again.
 */
using TerrainCommon;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


namespace VoxelTerrainCore
{
    public class TerrainMgr
    {

        /// <summary>
        /// Backing field for Instance. Destory sets it back to null, so a later access creates a
        /// new manager.
        /// </summary>
        static TerrainMgr _instance;

        public bool IsHoldTextrue = false;
        
        /// <summary>
        /// Set by DestroyTerrain and read in OnTerrainDestroy once the terrain reports it is gone.
        /// When it is true, the whole manager tears itself down.
        /// </summary>
        bool destroySelf;
        
        public static TerrainMgr Instance
        {
            get
            {
                // Created on first access, and again after Destory has cleared _instance.
                if (_instance == null)
                {
                    _instance = new TerrainMgr();
                }
                return _instance;
            }
        }

        //资源加载器
        TerrainDependsLoaderMgr terrainDenpendsLoader = new TerrainDependsLoaderMgr();

        /// <summary>
        /// Forwards to the dependency loader set up in Init. CreateTerrainMap uses the Terrain
        /// loader to fetch its prefab.
        /// </summary>
        public IResLoader GetResLoader(ResLoaderType loaderType)
        {
            return terrainDenpendsLoader.GetResLoader(loaderType);
        }

        //地表默认贴图数量
        public int MaxTexture = 8;

        /// <summary>
        /// Private, so a manager can only be obtained through Instance.
        /// </summary>
        private TerrainMgr()
        {
            
        }

        /// <summary>
        /// Camera handed to each new terrain. It is filled by InitCamera or, if still null when a
        /// terrain is created, by Camera.main.
        /// </summary>
        private Camera terrainCamera;

        /// <summary>
        /// The one terrain object this manager owns. CreateTerrainMap reuses or replaces it,
        /// DestroyTerrain clears it, and HasTerrain, TryGetHeight and the local Load read it.
        /// </summary>
        private GameObject latestTerrainObject = null;

        public void LoadEditModeTerrain(string resourceId, Camera camera, LoadTerrainEvent loadTerrainEvent)
        {
            Load(RuntimeMode.Edit, resourceId, camera, loadTerrainEvent);
        }
        public void LoadPlayModeTerrain(string resourceId, Camera camera, LoadTerrainEvent loadTerrainEvent)
        {
            Load(RuntimeMode.Play, resourceId, camera, loadTerrainEvent);
        }
        /// <summary>
        /// Reports progress 0.05 and 0.1 before the download, 0.15 when the config text arrives and
        /// 0.2 once the terrain object exists. Later progress is left to TerrainMap. Every failure
        /// ends in OnMeshCreated(false, null), and success is only reported from the
        /// LoadConfigAndNDRMapData callback.
        /// </summary>
        public void Load(RuntimeMode runtimeMode, string resourceId, Camera camera, LoadTerrainEvent loadTerrainEvent)
        {
            loadTerrainEvent?.OnProgress(0.05f);
            InitCamera(camera);
            loadTerrainEvent?.OnProgress(0.1f);
            // The rest runs in this callback, so Load returns before any terrain exists.
            AssetBundleLoader.Instance.GetDownLoadResource().LoadTerrainConfigFileFromNDR(resourceId, (string configString) =>
            {
                loadTerrainEvent?.OnProgress(0.15f);
                if (configString == null)
                {
                    loadTerrainEvent?.OnMeshCreated(false, null);
                }
                else
                {
                    ConfigFileData configData = LoadConfigFile(configString);
                    if (configData != null)
                    {
                        TerrainType terrainType;
                        // Any type value other than type_voxel, including an unknown one, is
                        // treated as height-map.
                        if (configData.m_terrainType == ConfigFileData.type_voxel)
                        {
                            terrainType = TerrainType.Voxel_Terrain;
                        }
                        else
                        {
                            terrainType = TerrainType.HeightMap_Terrain;
                        }
                        GameObject terrainObject = RealInitResources(terrainType, runtimeMode);
                        if (terrainObject == null)
                        {
                            Debug.LogError("TerrainMap is null");
                            loadTerrainEvent?.OnMeshCreated(false, null);
                            return;
                        }

                        loadTerrainEvent?.OnProgress(0.2f);
                        // Assigned before the map data loads so TerrainMap can report further
                        // progress to the same listener.
                        TerrainMap.GetInstance().LoadTerrainEvent = loadTerrainEvent;
                        TerrainMap.GetInstance().LoadConfigAndNDRMapData(configData, runtimeMode, (bool success) =>
                        {
                            loadTerrainEvent?.OnMeshCreated(success, terrainObject);
                        });
                    }
                    else
                    {
                        loadTerrainEvent?.OnMeshCreated(false, null);
                    }

                }
            });
        }

        /// <summary>
        /// 用来初始化
        /// </summary>
        /// <param name="isLoaderFromAssetBundle">资源加载是是否从AssetBundle中获取</param>
        /// <param name="preLoader">提前加载所需资源</param>
        public void Init(bool isLoaderFromAssetBundle = false, bool preLoader = false)
        {
            // The loaders and the download and local providers must be set before any Load.
            // MaterialMgr must exist before CreateVoxelTerrain or CreateHeightMapTerrain apply
            // textures.
            terrainDenpendsLoader.Init(isLoaderFromAssetBundle, preLoader);
            //下载资源
            AssetBundleLoader.Instance.SetDownLoadResource(new DownLoadResourceFromNDR());
            AssetBundleLoader.Instance.SetLoadLocalResource(new LoadLocalResource());

            MaterialMgr.CreateInstance();
            TextureManager.Instance.Init();
            DecorationTemplateMgr.CreateInstance();
        }

        public void InitCamera(Camera mainCamera)
        {
            // A null camera is logged and ignored, which leaves any previously set camera in
            // place.
            if (mainCamera == null)
            {
                Debug.LogError("mainCamera is null !");
                return;
            }
            terrainCamera = mainCamera;
        }

        //关键！！！！
        public GameObject RealInitResources(TerrainType ty, RuntimeMode runtimeMode)
        {           
            // Yields the existing object when its type already matches, otherwise a new instance,
            // or null if the prefab fails to load.
            return CreateTerrainMap(ty);
        }

        private GameObject CreateTerrainMap(TerrainType ty)
        {
            // When TerrainMap.GetInstance() reports the same type, the owned object is returned as
            // is. A different type destroys it immediately, so old and new never coexist.
            if (latestTerrainObject != null)
            {
                if (ty == TerrainMap.GetInstance().terrainType)
                {
                    return latestTerrainObject;
                }
                else
                {
                    GameObject.DestroyImmediate(latestTerrainObject);
                    latestTerrainObject = null;
                }
            }

            // Voxel selects the prefab named TerrainMap, and every other type selects
            // TerrainHeightMap.
            string loadName = "";
            if (ty == TerrainType.Voxel_Terrain)
            {
                loadName = "TerrainMap";
            }
            else
            {
                loadName = "TerrainHeightMap";
            }
            GameObject ob = GetResLoader(ResLoaderType.Terrain).LoadPrefab(loadName);
            if (ob == null)
            {
                Debug.LogError("Resources Load TerrainMap is Fail !!!");
                return null;
            }
            latestTerrainObject = GameObject.Instantiate<GameObject>(ob, Vector3.zero, Quaternion.identity);
            // Runs before SetMainCamera so that a terrain created without a prior InitCamera still
            // gets Camera.main.
            UseMainCameraIfTerrainCameraNotInit();

            TerrainMap.GetInstance().IsUseAllCollider = IsUseAllCollider;
            TerrainMap.GetInstance().SetMainCamera(terrainCamera);
            DistanceViewManager._Instance.map = TerrainMap.GetInstance();
            // Keeps the terrain across scene loads, so it lasts until DestroyTerrain removes it.
            GameObject.DontDestroyOnLoad(latestTerrainObject);
            return latestTerrainObject;
        }

        private void UseMainCameraIfTerrainCameraNotInit()
        {
            if(terrainCamera == null)
            {
                InitCamera(Camera.main);
            }
        }

        /// <summary>
        /// Builds an Edit-mode terrain filled from the given fill areas and texture id.
        /// </summary>
        public TerrainMap CreateSimpleTerrainMap(TerraSetInfo terraInfo)
        {
            GameObject terrainObject = null;

            if(terraInfo.terrainType == TerrainType.Voxel_Terrain)
            {
                terrainObject = RealInitResources(TerrainType.Voxel_Terrain, RuntimeMode.Edit);
            }
            else
            {
                terrainObject = RealInitResources(TerrainType.HeightMap_Terrain, RuntimeMode.Edit);
            }
            if (terrainObject == null)
            {
                return null;
            }
            //获取TerrainMap,调用生成地图的方法
            TerrainMap terrainMap = terrainObject.GetComponent<TerrainMap>();
            // Fractions are truncated and the order is x, z, y. For a TerraSize of (64.7, 10, 32)
            // the arguments are 64, 32, 10.
            terrainMap.CreateTerraMapByFillMap((int)terraInfo.TerraSize.x, (int)terraInfo.TerraSize.z, (int)terraInfo.TerraSize.y, terraInfo.m_lFillAreaList, terraInfo.uTerraTextureID);

            return terrainMap;
        }

        public TerrainMap CreateTerrain(TerraSetInfo terraInfo)
        {

            // Anything that is not voxel goes to the height-map path.
            if (terraInfo.terrainType == TerrainType.Voxel_Terrain)
            {
                return CreateVoxelTerrain(terraInfo);
            }
            else
            {
                return CreateHeightMapTerrain(terraInfo);
            }
        }

        public TerrainMap CreateVoxelTerrain(TerraSetInfo terraInfo)
        {
            GameObject ob = RealInitResources(TerrainType.Voxel_Terrain, RuntimeMode.Edit);
            if (ob == null)
            {
                return null;
            }
            // The texture is applied before the map is built, which relies on MaterialMgr having
            // been created in Init.
            MaterialMgr.Instance.ApplyTextureByID(terraInfo.uTerraTextureID);

            VoxelTerrain terrainMap = ob.GetComponent<VoxelTerrain>();
            // Uses TerraSize x and y as the two dimensions, and the 0.5f, 8 and -4 arguments are
            // fixed. The map is built without an update, then UpdateVoxelMap runs once as the
            // initial update, which also builds the far meshes of a streamed map.
            terrainMap.CreateVoxelMapNoUpdate((int)terraInfo.TerraSize.x, (int)terraInfo.TerraSize.y, 0.5f, 8, -4);

            terrainMap.UpdateVoxelMap(false, true);

            return terrainMap;
        }

        public TerrainMap CreateHeightMapTerrain(TerraSetInfo terraInfo)
        {
            GameObject ob = RealInitResources(TerrainType.HeightMap_Terrain, RuntimeMode.Edit);
            if (ob == null)
            {
                return null;
            }
            MaterialMgr.Instance.ApplyTextureByID(terraInfo.uTerraTextureID);
            // CreateHeightMap takes a texture index rather than the id, so the id is converted
            // first.
            int TextureIndex = MaterialMgr.Instance.GetTextureIndexByTextureID(terraInfo.uTerraTextureID);

            HeightMapTerrain terrainMap = ob.GetComponent<HeightMapTerrain>();
            terrainMap.CreateHeightMap((int)terraInfo.TerraSize.x, (int)terraInfo.TerraSize.y,TextureIndex);

            return terrainMap;
           
        }

        public void DestroyTerrain(Action onTerrainDestroyAction,bool destroySelf)
        {
            // When no terrain exists nothing happens, and the caller's action is never run.
            if(latestTerrainObject != null)
            {
                this.destroySelf = destroySelf;
                TerrainMap terrainMap = latestTerrainObject.GetComponent<TerrainMap>();
                // Handlers run in the order added, so the caller's action fires before
                // OnTerrainDestroy can tear down the manager.
                terrainMap.PostDestroyed += onTerrainDestroyAction;
                terrainMap.PostDestroyed += OnTerrainDestroy;
                // Unity defers Destroy to the end of the frame, but the field is cleared at once,
                // so HasTerrain returns false immediately.
                GameObject.Destroy(latestTerrainObject);
                latestTerrainObject = null;
            }
        }

        public void Destory()
        {
            // After this, calls through Instance reach a new manager whose loaders and managers
            // must be set up again by Init.
            MaterialMgr.DestroyInstance();
            TextureManager.DestroyInstance();
            terrainDenpendsLoader.DestoryLoaders();
            destroySelf = false;
            _instance = null;
        }

        /// <summary>
        /// Subscribed to PostDestroyed by DestroyTerrain, and it disposes the manager only when
        /// that call asked for it.
        /// </summary>
        internal void OnTerrainDestroy()
        {
            if (destroySelf)
            {
                Destory();
            }
        }

        //加载存储的文件，包括.voxel  .terra  .config文件
        public GameObject Load(string strFilePath, string strRootPath, RuntimeMode runtimeMode, Action<bool> onFinishedCallback)
        {
            // A .config path is parsed relative to strRootPath and may yield either type. Any
            // other file is loaded as voxel through LoadMapFile. The callback runs before
            // returning, and the returned object can be null if the prefab failed.
            TerrainType ty = TerrainType.Voxel_Terrain;
            if (strFilePath.EndsWith(".config"))
            {
                ConfigFileData configData = LoadConfigFile(strFilePath, strRootPath);
                if(configData != null)
                {
                    if (configData.m_terrainType == ConfigFileData.type_voxel)
                    {
                        ty = TerrainType.Voxel_Terrain;
                    }
                    else
                    {
                        ty = TerrainType.HeightMap_Terrain;
                    }
                    if (RealInitResources(ty, runtimeMode) == null)
                    {
                        onFinishedCallback.Invoke(false);
                        return null;
                    }
                    bool loadSucceed = TerrainMap.GetInstance().LoadConfigAndLocalMapData(configData, runtimeMode);
                    onFinishedCallback.Invoke(loadSucceed);
                }
                else
                {
                    onFinishedCallback.Invoke(false);
                }
                
            }
            else
            {
                if (RealInitResources(TerrainType.Voxel_Terrain, runtimeMode) == null)
                {
                    onFinishedCallback.Invoke(false);
                    return null;
                }
                bool loadSucceed = TerrainMap.GetInstance().LoadMapFile(strFilePath, runtimeMode, null, null, null);
                onFinishedCallback.Invoke(loadSucceed);
            }
            return latestTerrainObject;
        }

        //加载NDR中的地图配置文件
        public void LoadNDRTerrain(string resourceId, string strFileName, RuntimeMode runtimeMode, Action<bool,GameObject> onFinishedCallback)
        {          
            // Only the .config suffix decides the branch.
            if (strFileName.ToString().EndsWith(".config"))
            {               
                AssetBundleLoader.Instance.GetDownLoadResource().LoadTerrainConfigFileFromNDR(resourceId, (string configString) =>
                {
                    if (configString == null)
                    {
                        onFinishedCallback.Invoke(false, null);
                        return;
                    }
                    ConfigFileData configData = LoadConfigFile(configString);

                    if (configData != null)
                    {
                        TerrainType ty;
                        if (configData.m_terrainType == ConfigFileData.type_voxel)
                        {
                            ty = TerrainType.Voxel_Terrain;
                        }
                        else
                        {
                            ty = TerrainType.HeightMap_Terrain;
                        }
                        // Uses the same type selection as Load. The created object reaches the
                        // caller only through the LoadConfigAndNDRMapData callback.
                        GameObject terrainObject = RealInitResources(ty, runtimeMode);
                        if (terrainObject == null)
                        {
                            onFinishedCallback.Invoke(false, null);
                            return;
                        }
                        TerrainMap.GetInstance().LoadConfigAndNDRMapData(configData, runtimeMode,(bool success)=> {
                            onFinishedCallback.Invoke(success, terrainObject);
                        });
                    }
                    else
                    {
                        onFinishedCallback.Invoke(false, null);
                    }
                });
                return;
            }

            // Other names download a map stream and always build a voxel terrain, with the
            // downloaded name's extension passed to LoadMapFile alongside the stream.
            AssetBundleLoader.Instance.GetDownLoadResource().LoadTerrainFileFromNDR(resourceId, (Stream streamFileMap, string strDownFileName) =>
            {
                GameObject ob = RealInitResources(TerrainType.Voxel_Terrain, runtimeMode);
                if (ob == null)
                {
                    onFinishedCallback.Invoke(false, null);
                    return;
                }
                bool loadSucceed = TerrainMap.GetInstance().LoadMapFile(streamFileMap, Path.GetExtension(strDownFileName), runtimeMode, null, null, null);
                onFinishedCallback.Invoke(loadSucceed,ob);
            });
        }

        /// <summary>
        /// Reads from a path under a root folder. Callers treat a null result as a failed parse.
        /// </summary>
        public ConfigFileData LoadConfigFile(string strFilePath, string strRootPath)
        {
            ConfigSerializer serialize = new ConfigSerializer();
            return serialize.UnSerializeConfig(strFilePath, strRootPath);
        }


        /// <summary>
        /// Parses config text already in memory, using a fresh ConfigSerializer each call, and
        /// callers check the result for null.
        /// </summary>
        public ConfigFileData LoadConfigFile(string jsonString)
        {
            ConfigSerializer serialize = new ConfigSerializer();
            return serialize.UnSerializeConfig(jsonString);
        }

        public void SaveToFile(string fileFolder,string configFolder, string strFileName, Action<List<string>> onFinishedCallback)
        {
            // The root is the parent of Application.dataPath. For /Game/Assets everything before
            // the last slash is kept, giving /Game.
            string strRootPath = Application.dataPath;
            int indexs = strRootPath.LastIndexOf("/");
            strRootPath = strRootPath.Substring(0, indexs);

            // Brush data is saved under the same name before the map and config files are written.
            BrushData.Instance.SaveBrushData(strFileName);
            TerrainMap.GetInstance().SaveToFile(fileFolder + strFileName, configFolder + strFileName, strRootPath);

            // The two reported paths are built here from the folders, name and serializer
            // extensions.
            onFinishedCallback?.Invoke(new List<string>() { fileFolder + strFileName + ConfigSerializer.m_strMapFileExtension, configFolder + strFileName + ConfigSerializer.m_strConfigFileExtension });
        }

        public bool HasTerrain()
        {
            if (latestTerrainObject == null)
            {
                return false;
            }
            return true;
        }

        public bool TryGetHeight(Vector2 xz, out float height)
        {
            // With no terrain, height is NaN and the result is false. Otherwise the query goes to
            // the TerrainMap component on the owned object.
            if (latestTerrainObject == null)
            {
                height = float.NaN;
                return false;
            }
            else
            {
                return latestTerrainObject.GetComponent<TerrainMap>().TryGetHeight(xz, out height);
            }
        }

        public bool IsUseLocalResource()
        {
            // True if textures, decorations or the VR view use local resources, and all three
            // checks always run.
            bool uselosealResource = false;
            if (TerrainMap.GetInstance().IsHasUseLocalTexture())
            {
                uselosealResource = true;
            }
            if (TerrainMap.GetInstance().IsHasUseLocalDecoration())
            {
                uselosealResource = true;
            }
            if (TerrainMap.GetInstance().isHasUseLocalVRView())
            {
                uselosealResource = true;
            }
            return uselosealResource;
        }
        /// <summary>
        /// Copied into every newly created terrain by CreateTerrainMap, so it also applies to
        /// terrains made later.
        /// </summary>
        public bool IsUseAllCollider = false;

        public void SetUseAllCollider(bool flag)
        {
            // Updates the stored flag for future terrains and the current TerrainMap instance
            // together.
            IsUseAllCollider = flag;
            TerrainMap.GetInstance().SetUseAllCollider(flag);
        }

        public bool TryGetMaxHeight(out Vector3 worldPos)
        {
            // Reports false with Vector3.zero when no terrain is owned. Otherwise the answer comes
            // from TerrainMap.GetInstance().
            if (!HasTerrain())
            {
                worldPos = Vector3.zero;
                return false;
            }
            return TerrainMap.GetInstance().TryGetMaxHeight(out worldPos);
        }
    }
}
