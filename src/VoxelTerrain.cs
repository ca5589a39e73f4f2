/*
 * Runs a chunked voxel terrain as a Unity component on top of TerrainMap. Loading sets the map
 * extents in chunk and block units from serialized data, fills chunk data or prebuilt mesh data,
 * and then loads materials, decorations and water in a coroutine. For maps larger than the display
 * area, a window of chunk columns follows TerrainCenterPos. Chunks in the inner display part are
 * built first, and the outer ring is built a few at a time through action queues handed to
 * _updateMgr each frame. Block edits mark chunks and some neighbours dirty in
 * _immediatelyBuildChunks, which UpdateVoxelMap builds at once. Edited columns also feed a shore
 * height array that Update refreshes within a time budget for the ocean shore mask.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VoxelTerrainCore;
using VoxelTerrainCore.AutoCreateTerrain;
using VoxelTerrainCore.AutoCreatedTerrainDataNew;

namespace VoxelTerrainCore
{
    using VoxelTerrainCore.Ceto;

	/// <summary>
	/// Inherited members such as _needProcessMap, _MapRunTimeMode, TerrainCenterPos, _mapSize and
	/// _updateMgr come from TerrainMap and are read and written throughout this class.
	/// </summary>
	public class VoxelTerrain : TerrainMap
	{
		/// <summary>
		/// Null until CreateFarMesh takes the FarMeshRectangleMgr singleton and initializes it, and
		/// set back to null by CreateVoxelMapNoUpdate. CollectFarMeshAct and UpdateVoxelMap call
		/// it, but only on the _needProcessMap path, where CreateFarMesh has run.
		/// </summary>
		private FarMeshRectangleMgr _farMeshRectMgr ;
		/// <summary>
		/// Chunk XZ range of the display window, written by ProcessChunkMatrix as the centre chunk
		/// plus or minus half the display size. The y component holds z. Every test treats the
		/// minimum as inclusive and the maximum as exclusive.
		/// </summary>
		public  Vector2i displayimmediatelyChunkRangeMin = Vector2i.zero;
		public  Vector2i displayimmediatelyChunkRangeMax = Vector2i.zero;

		/// <summary>
		/// Set by UpdateVoxelMap. Update then skips ProcessMap for one frame and clears it, so an
		/// immediate build and a queued build never run in the same frame.
		/// </summary>
		private bool _isBuildChunk = false;
		/// <summary>
		/// Passed by ref to ShowChunksByXZ. When it is true, the next queue collection adds a
		/// release-area action and resets it.
		/// </summary>
		private bool _isChunkChangeRender = false;
		/// <summary>
		/// Set by ProcessMap after the window is rebuilt. It stays true across a frame whose time
		/// budget ran out, so the next collection still treats the window as changed.
		/// </summary>
		private bool _isMatrixChanged = false;
		/// <summary>
		/// Child transform named VoxelMap, created in Init. It is handed to every VoxelMap instance
		/// as the parent of chunk objects.
		/// </summary>
		private Transform voxelParent;
		private VoxelMap _voxelMap;
		/// <summary>
		/// Inclusive chunk-index extents on each axis, set by InitBigWorldVoxelMapSize so that they
		/// sit about evenly on both sides of zero.
		/// </summary>
		private int _minCX;
		private int _maxCX;
		private int _minCY;
		private int _maxCY;
		private int _minCZ;
		private int _maxCZ;
        /// <summary>
        /// 上表面Y值
        /// </summary>
		private	int _upperSurfaceY;
		/// <summary>
        /// 下表面Y值
        /// </summary>
        private int _underSurfaceY;
		/// <summary>
		/// Neighbour chunks of _cacheChunk, keyed by direction. GetChunk empties it on every cache
		/// miss, so its entries always belong to the chunk currently cached.
		/// </summary>
		private Dictionary<Vector3i, Chunk> _cacheChunkNeighbour = new Dictionary<Vector3i, Chunk>();
		private Chunk _cacheChunk;
		private Vector3i _cacheChunkPos;
		/// <summary>
		/// Covers the whole peripheral window of chunk columns, with offsetX and offsetZ as the
		/// chunk coordinates of its first cell. A null cell means that column's chunks have not
		/// been created yet.
		/// </summary>
		private Matrix2<XZPlane> _displayChunks = new Matrix2<XZPlane>(0, 0);

		/// <summary>
		/// Shore height per block column, stored row by row as z times width plus x after shifting
		/// the block coordinates to start at zero. The single-chunk shore update and
		/// SetOceanShoreMask write it.
		/// </summary>
		public float[] data;

		/// <summary>
		/// Set by the synchronous ChangeFromHeightMap. CollectQueueForEditMode invokes it once,
		/// when no peripheral low mesh data is left, and then clears it.
		/// </summary>
		private event ChangeFromHeightMapFinsih ChangeFromHeightMapFinsihDo;
		
		public int MinCX { get { return _minCX; } }
		public int MinCY { get { return _minCY; } }
		public int MinCZ { get { return _minCZ; } }
		public int MaxCX { get { return _maxCX; } }
		public int MaxCY { get { return _maxCY; } }
		public int MaxCZ { get { return _maxCZ; } }
		/// <summary>
		/// Block extents are chunk extents times BlockNumPerAxisInAChunk, and the maxima reach the
		/// last block of the last chunk. Example with 8 blocks per chunk, _minCX -4 and _maxCX 3:
		/// MinBX is -32 and MaxBX is (3+1)*8-1 = 31.
		/// </summary>
		public int MinBX { get { return _minCX * VoxelMap.BlockNumPerAxisInAChunk; } }
		public int MinBY { get { return _minCY * VoxelMap.BlockNumPerAxisInAChunk; } }
		public int MinBZ { get { return _minCZ * VoxelMap.BlockNumPerAxisInAChunk; } }
		public int MaxBX { get { return (_maxCX + 1) * VoxelMap.BlockNumPerAxisInAChunk - 1; } }
		public int MaxBY { get { return (_maxCY + 1) * VoxelMap.BlockNumPerAxisInAChunk - 1; } }
		public int MaxBZ { get { return (_maxCZ + 1) * VoxelMap.BlockNumPerAxisInAChunk - 1; } }

		/// <summary>
		/// Set in InitBigWorldVoxelMapSize to initHeightCenter plus or minus half of initHeight,
		/// with the upper value capped at MaxBY.
		/// </summary>
		public int UpperSurfaceY { get { return _upperSurfaceY; } }
        public int UnderSurfaceY { get { return _underSurfaceY; } }
        
		/// <summary>
		/// Chunks built synchronously by the next UpdateVoxelMap call. Block edits, chunk loading
		/// and texture replacement all add to it.
		/// </summary>
		private HashSet<Vector3i> _immediatelyBuildChunks = new HashSet<Vector3i>();
		/// <summary>
		/// Chunks inside the display window still waiting to be built, refilled by
		/// ProcessChunkMatrix and pruned once built.
		/// </summary>
		private HashSet<Vector3i> _syncBuildChunks = new HashSet<Vector3i>();
		/// <summary>
		/// Chunks of the outer ring waiting to be built. GetLittlePos hands them out in small
		/// batches after the display set is empty.
		/// </summary>
		private HashSet<Vector3i> _peripherBuildChunks = new HashSet<Vector3i>();
		
		internal VoxelMap voxelMap { get { return _voxelMap; } }

		void Awake()
		{
			// Init creates the VoxelMap child transform, which every later map creation needs as
			// its chunk parent.
			Init();
		}

		void OnDestroy()
		{
            // Water components are removed before Clear tears down the singletons and chunk data,
            // and PostDestroyed fires last.
            RemoveWaterComponentFromTerrainCamera();
            Clear();
            PostDestroyed?.Invoke();
		}

        /// <summary>
        /// Sizes are in world units and are later divided by chunk size. Edit mode uses a 256
        /// display area and a 280 peripheral area; play mode uses 64 and 96. Any other mode keeps
        /// the current sizes but still records the mode.
        /// </summary>
        public override void SetMapRunTimeMode(RuntimeMode mode)
        {
            if (mode == RuntimeMode.Edit)
            {
                _displayAreaXZSize = 256;
                _periphertAreaXZSize = 280;
            }
            else if (mode == RuntimeMode.Play)
            {
                _displayAreaXZSize = 64;
                _periphertAreaXZSize = _displayAreaXZSize + 32;
            }
            
            _MapRunTimeMode = mode;
        }
        /// <summary>
        /// These defaults apply until SetMapRunTimeMode runs. InitBigWorldVoxelMapSize compares the
        /// map size against _displayAreaXZSize to decide whether windowing is needed.
        /// </summary>
        private int _displayAreaXZSize = 256; // 保留上下各一圈格子来用于后期的算法处理 将精度高的mesh的范围显示在中心
		private int _periphertAreaXZSize = 288;

        /// <summary>
        /// Work set of chunk columns, each stored with y = 0, that Update drains one at a time into
        /// the shore array. The list next to it accumulates the same columns and is passed to
        /// _autoShoreMask.UpdateData only once the set is empty.
        /// </summary>
        private HashSet<Vector3i> needUpdateShoreChunks = new HashSet<Vector3i>();
        List<Vector3i> lstNeedUpdateShoreChunks = new List<Vector3i>();
        /// <summary>
        /// Both properties return the same field.
        /// </summary>
        public int DisplayAreaXZSize
        {
            get
            {
                return _displayAreaXZSize;
            }
        }

        public  int displayAreaXZSize
        {
            get { return _displayAreaXZSize; }
        }
        protected override void Init()
        {
        	// The terrain type is set before base.Init runs, and the VoxelMap child is created
        	// afterwards under this transform without changing its local pose.
        	m_terrainType = TerrainType.Voxel_Terrain;
            base.Init();
          
            var tempGo = new GameObject("VoxelMap");
            tempGo.transform.SetParent(transform, false);
            voxelParent = tempGo.transform;
        }

        public void GetTerrainExtension(ref Vector3i voxelMin, ref Vector3i voxelMax)
        {
            // Returns the same inclusive block extents as MinBX..MaxBZ.
            voxelMin.x = _minCX * VoxelMap.BlockNumPerAxisInAChunk;
            voxelMin.y = _minCY * VoxelMap.BlockNumPerAxisInAChunk;
            voxelMin.z = _minCZ * VoxelMap.BlockNumPerAxisInAChunk;
            voxelMax.x = (_maxCX + 1) * VoxelMap.BlockNumPerAxisInAChunk - 1;
            voxelMax.y = (_maxCY + 1) * VoxelMap.BlockNumPerAxisInAChunk - 1;
            voxelMax.z = (_maxCZ + 1) * VoxelMap.BlockNumPerAxisInAChunk - 1;
        }
		public override void Clear()
		{
			// Order: base state, the Data singleton, the far-mesh singleton, the cached chunk,
			// which must not survive into a new map, the voxel map, and finally the chunk builder.
			base.Clear();
		    Data.GetInstance().Clear();
		    FarMeshRectangleMgr.GetInstance().Clear();
			_cacheChunk = null;
        
			if(_voxelMap != null)
			{
				_voxelMap.Clear();
			}

        	ChunkBuilder.GetInstance().Clear();
		}

        public override void SetConfigFileMapFileGuid(string strConfigFile, string strMapFileGuid, string strRootPath)
        {
            // Reads the config file and writes it back with the map file GUID added. An unreadable
            // config is logged and nothing is written.
            VoxelMapSerializer mapSerializer = new VoxelMapSerializer();
            ConfigFileData configFileData = mapSerializer.UnSerializeConfig(strConfigFile, strRootPath);
            if (configFileData == null)
            {
                Debug.LogError("SetConfigFileMapFileGuid is failed! path = " + strConfigFile);
                return;
            }
           
            mapSerializer.SerializeConfigFile(strConfigFile, configFileData, strMapFileGuid, strRootPath);
        }

        public void LoadFile(Stream stream, string extension)
        {
            // Picks the serialization type from the current mode: Play reads play data, Edit reads
            // edit data, and any other mode reads all data. Data that fails to load returns
            // without touching the terrain.
            var serializer = new VoxelMapSerializer();

            SerializType serType = SerializType.All;
            if (_MapRunTimeMode == RuntimeMode.Play)
            {
                serType = SerializType.PlayMode;
            }
            else if (_MapRunTimeMode == RuntimeMode.Edit)
            {
                serType = SerializType.EditMode;
            }
            var fileData = serializer.UnSerialize(stream, extension, serType);
            if (fileData == null)
            {
                return;
            }
            
            LoadMapData(fileData, _MapRunTimeMode);
        }

        /// <summary>
        /// 加载材质id列表
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="extension"></param>
        public List<string> LoadTextureIDList(Stream stream, string extension)
        {
            // Reads edit-mode data unless the terrain is in play mode. Only the material list is
            // used, and null is returned when the stream cannot be read; terrain state is not
            // changed.
            var serializer = new VoxelMapSerializer();

            SerializType serType = SerializType.EditMode; //此步骤只是读取编辑模式下的数据
            if (_MapRunTimeMode == RuntimeMode.Play)
            {
                serType = SerializType.PlayMode;
            }


            var fileData = serializer.UnSerialize(stream, extension, serType);
            if (fileData == null)
            {
                return null;
            }
            return textureLoader.LoadMaterialListIDInfo(fileData.normalData.materialInfo);
        }

        public List<HashSet<Vector3>> GetAllChunk(int particleLength)
        {
            // Delegates to the voxel map, so a map must have been created or loaded first.
            return _voxelMap.GetAllChunk(particleLength);
        }

        public VoxelMapFileData GetCurMapFileData()
        {
            // Uses a fresh serializer. SetMapFileData feeds such data back through the edit-mode
            // load path.
            var serializer = new VoxelMapSerializer();
            return serializer.SerializeBeforePadding();
        }

        public void SetMapFileData(VoxelMapFileData voxMapFileData)
        {
            LoadMapData(voxMapFileData, RuntimeMode.Edit);
        }


        /// <summary>
        /// Main load path. The mode is set first because Clear, LoadVoxelMapInfo and
        /// InitBigWorldVoxelMapSize read the display size and mode to choose LOD and windowing.
        /// Progress goes 0.45, 0.50, 0.60, 0.90, and the attachments report 1 later.
        /// </summary>
        private void LoadMapData(VoxelMapFileData fileData, RuntimeMode runTimeMode, Action<Action> onMeshCreated = null, OceanConfig oceanConfig = null, List<AreaWaterConfig> listAreaConfig = null)
        {
            SetMapRunTimeMode(runTimeMode);
            Clear();
            LoadVoxelMapInfo(fileData.normalData.voxMapInfo);

            LoadTerrainEvent?.OnProgress(0.45f);
            
            var newTextureInfoList = textureLoader.LoadMaterialInfo(fileData.normalData.materialInfo);

            LoadTerrainEvent?.OnProgress(0.50f);

            // The high-res mesh manager is enabled by default. Only the play path for maps marked
            // copyFromOld switches it off, and TryGetHeight and TryGetMaxHeight check this flag to
            // fall back to raycasts or chunk meshes.
            Data.GetInstance().chunkHighResMeshDataMeanager.IsEnable = true;

            if (runTimeMode == RuntimeMode.Play)
            {
                if (fileData.copyFromOld)
                {
                    // For copied maps in play mode, windowing is turned off and edit-mode chunk
                    // data is loaded, so every loaded chunk is marked shown and queued for the
                    // immediate build.
                    _needProcessMap = false;
                    LoadChunkDataForEditMode(fileData.editModeData.GetChunksInfo());
                    Data.GetInstance().chunkHighResMeshDataMeanager.IsEnable = false;
                }
                else
                {
                    LoadALLMeshDataForPlayMode(fileData.playModeData);
                }
                
            }
            else
            {
                // Edit mode always loads chunk data and adds the initial mesh data only for maps
                // not marked copyFromOld.
                LoadChunkDataForEditMode(fileData.editModeData.GetChunksInfo());
                if (!fileData.copyFromOld)
                {
                    loadInitMeshDataForPlayMode(fileData.playModeData);
                }	
            }
            LoadTerrainEvent?.OnProgress(0.60f);
            _MapRunTimeMode = runTimeMode;

            // On windowed maps, ProcessChunkMatrix fills _syncBuildChunks. For non-copied maps,
            // that set then replaces the immediate set, so the first build covers just the display
            // window and the outer ring is left to the queues.
            if (_needProcessMap)
            {
                ProcessChunkMatrix();
                if (!fileData.copyFromOld)
                {
                    _immediatelyBuildChunks = new HashSet<Vector3i>(_syncBuildChunks);
                }
            }

            // The init update creates the far mesh, builds the queued chunks, skips the editor
            // area release and refreshes the far mesh.
            UpdateVoxelMap(false, true);
            
            LoadTerrainEvent?.OnProgress(0.90f);

            // Without a callback, the attachment coroutine starts at once. Otherwise the callback
            // receives a continuation and decides when to start it.
            if (onMeshCreated == null)
            {
                StartCoroutine(LoadOtherObjects(fileData, newTextureInfoList, oceanConfig, listAreaConfig));
                return;
            }

            onMeshCreated(delegate ()
            {
                StartCoroutine(LoadOtherObjects(fileData, newTextureInfoList, oceanConfig, listAreaConfig));
            });
        }

        /// <summary>
        /// Applies textures first and then waits 0.1 s of unscaled time before loading decorations,
        /// instancer decorations, light, the optional VR view, road, ocean, caustics, simple water,
        /// area water and the underwater listener. The attachment event and progress 1 come last.
        /// </summary>
        private System.Collections.IEnumerator LoadOtherObjects(VoxelMapFileData fileData, List<TextureInfo> newTextureInfoList, OceanConfig oceanConfig = null, List<AreaWaterConfig> listAreaConfig = null)
        {
           
            MaterialMgr.Instance.ApplyTextureInfoListByMultiLoad(newTextureInfoList,this);

            yield return new WaitForSecondsRealtime(0.1f);
      
            LoadDecorations(fileData.normalData.decoInfo, this); //放在材质之后是因为优先加载更有用的资源，耗时资源最后做
            LoadGPUInstancerDec(fileData.normalData.GPUDecInfo);
            LoadLightInfo(fileData.normalData.lightInfo);
            
            if (fileData.normalData.vrViewInfo != null)
                DistanceViewManager._Instance.LoadVRView(fileData.normalData.vrViewInfo,this);  //放在材质之后是因为优先加载更有用的资源，耗时资源最后做

            LoadRoad(fileData.normalData.roadInfo);//放在材质之后是因为优先加载更有用的资源，耗时资源最后做
            LoadOceanInfo(fileData.normalData.oceanInfo, oceanConfig); //放在材质之后是因为优先加载更有用的资源，耗时资源最后做
            LoadCausticsInfo(fileData.normalData.causticsInfo, oceanConfig); //放在材质之后是因为优先加载更有用的资源，耗时资源最后做
            LoadSimpleWaterInfo(fileData.normalData.simpleWaterInfo); //放在材质之后是因为优先加载更有用的资源，耗时资源最后做
            LoadAreaWaterInfo(fileData.normalData.GetAreaWaterInfo(), listAreaConfig);//放在材质之后是因为优先加载更有用的资源，耗时资源最后做
            AddUnderWaterListener();

            LoadTerrainEvent?.OnAttachmentLoaded(gameObject);

            LoadTerrainEvent?.OnProgress(1f);
        }


        // 加载地形时改造或自动创建时调用
        public System.Collections.IEnumerator ChangeFromHeightMap(AutoCreatedVoxelTerrainData autoCreatedTerrainData, bool resetUnusedBlocks = false)
        {
            //造高低模数据将不会触发
            Data.GetInstance().chunkHighResMeshDataMeanager.IsNeedLod = false;
            // The decoration limit flag is saved and lifted while plants are placed, then restored
            // after the loop.
            bool limitDecorationNumber = bNoLimit;
            bNoLimit = true;
			
            int index = 0;
			// Chunk columns are visited in diagonals of constant x+z, from the minimum corner to
			// the maximum. Example with x and z both in -2..1: for sum -1, minCX is max(-1-1,-2) =
			// -2 and maxCX is min(-1+2,1) = 1, giving columns (-2,1), (-1,0), (0,-1), (1,-2).
			int minChunkSum = _minCX + _minCZ; // x + z == minChunkSum
			int maxChunkSum = _maxCX + _maxCZ; // x + z == maxChunkSum
			for(int sumOfChunkXZ = minChunkSum; sumOfChunkXZ <= maxChunkSum; sumOfChunkXZ++)
			{
				int minCX = Mathf.Max(sumOfChunkXZ - _maxCZ, _minCX);
				int maxCX = Mathf.Min(sumOfChunkXZ - _minCZ, _maxCX);
				for(int chunkPosX = minCX; chunkPosX <= maxCX; chunkPosX++)
				{
					int chunkPosZ = sumOfChunkXZ - chunkPosX;
					for(int localBlockPosX = 0; localBlockPosX < VoxelMap.BlockNumPerAxisInAChunk; localBlockPosX++)
					{
						for(int localBlockPosZ = 0; localBlockPosZ < VoxelMap.BlockNumPerAxisInAChunk; localBlockPosZ++)
						{
                            int blockPosX = chunkPosX * VoxelMap.BlockNumPerAxisInAChunk + localBlockPosX;
							int blockPosZ = chunkPosZ * VoxelMap.BlockNumPerAxisInAChunk + localBlockPosZ;
                            // Zero-based indices into the height data: block MinBX maps to index
                            // 0.
                            int blockIndexX = blockPosX - MinBX;
                            int blockIndexZ = blockPosZ - MinBZ;

                            //Height传入控制函数的参数为0~1
                            //通过x、z值对应找到高度图的高度值（并将其限制在0~1之间）
                            float voxelHeight = Mathf.Clamp(autoCreatedTerrainData.GetHeight(blockIndexX, blockIndexZ), 0, 1);

                            //获取该x、z对应的纹理id列表
                            byte[] blendFactorArray = autoCreatedTerrainData.GetBlendFactorArray(blockIndexX, blockIndexZ);
                            // Chooses the highest texture slot with a positive weight, or 0 when
                            // the array is null, empty or all zero. Example: weights [5,0,3,0]
                            // give 2.
                            int textureIndex = 0;
                            if (blendFactorArray != null && blendFactorArray.Length > 0) {
                                //在纹理id列表中找到最大纹理权重的索引
                                textureIndex = blendFactorArray.Length - 1;
                                for (; textureIndex > 0; textureIndex--) {
                                    if (blendFactorArray[textureIndex] > 0) break;
                                }
                            }
                            //设置该x、z上沿 y 轴一列的点的高度值（同时mrp值通过索引找到一并设置）
                            SetBlockAlongYAxis(blockPosX, blockPosZ, voxelHeight, textureIndex, blendFactorArray, resetUnusedBlocks);

                            //对x, z在领域内的才执行下面的操作
                            if (blockPosX <= MinBX + 1 || blockPosX >= MaxBX - 1 || blockPosZ <= MinBZ + 1 || blockPosZ >= MaxBZ - 1) continue;

                            //返回的是xz位置的数据
                            var plant = autoCreatedTerrainData.GetPlant(blockIndexX, blockIndexZ);
                            if (plant != null)
                            {
                                // The number of plants is NumPerBlock rounded up, so 0.3 gives one
                                // plant and 2.1 gives three. Each plant gets its own random XZ
                                // offset inside the block.
                                for (int num = Mathf.CeilToInt(plant.NumPerBlock), i = 0; i < num; i++)
                                {
                                    Vector3 offset = new Vector3(UnityEngine.Random.value, 0, UnityEngine.Random.value);
                                    //得到当前位置的y值 即高度
                                    float blockHeight = Mathf.Clamp(autoCreatedTerrainData.GetHeight(blockIndexX + offset.x, blockIndexZ + offset.z), 0, 1);
                                    //得到y值的具体 数值
                                    int blockPosY = Mathf.FloorToInt(blockHeight * MaxBY);
                                    // The fractional block height becomes the vertical offset.
                                    // Example: height 0.5 with MaxBY 63 gives 31.5, so blockPosY
                                    // is 31 and offset.y is 0.5 before scaling by BlockSize.
                                    offset.y = blockHeight * MaxBY - blockPosY;
                                    var info = new DecorationPlaceInfo();
                                    //确定位置坐标
                                    info.Position = VoxelMap.BlockPosToWorldPos(new Vector3i(blockPosX, blockPosY, blockPosZ)) + offset * VoxelMap.BlockSize;
                                    //vegetation.xml里面配置的实体属性
                                    float scale = Mathf.Lerp(plant.Vegetation.MinScale, plant.Vegetation.MaxScale, UnityEngine.Random.value);
                                    info.Scale = new Vector3(scale, scale, scale);

                                    //得到一个随机 角度 作为 y轴的偏转
                                    float angle = UnityEngine.Random.value * 720f - 360f;
                                    // Only yaw is randomized here, between -360 and 360 degrees.
                                    Quaternion rotate = Quaternion.identity;
                                    rotate.eulerAngles = new Vector3(0f, angle, 0f);
                                    // Plants that follow the slope are tilted from up to the
                                    // height-map normal and raycast against that normal; all
                                    // others are raycast straight down.
                                    if (plant.Vegetation.ParallelToHitNormal)
                                    {
                                        Vector3 normal = autoCreatedTerrainData.GetNormal(blockIndexX, blockIndexZ);
                                        info.Rotate = Quaternion.FromToRotation(Vector3.up, normal) * rotate;
                                        info.RaycastDirection = -normal;
                                    }
                                    else
                                    {
                                        info.Rotate = rotate;
                                        info.RaycastDirection = -Vector3.up;
                                    }
                                      
                                    AddDecorationByAutoCreate(info, plant.DecorationGuid, plant.DecorationGameObject, false, true);
                                }
                            }
                        }
                    }
					// index counts chunk columns, so every 16th column the queued chunks are built
					// and the coroutine waits 0.1 s, which spreads generation across frames.
					if(++index % 16 == 0)
					{
						UpdateVoxelMap();
						yield return new WaitForSeconds(0.1f);
					}
				}
			}
			
			// Final flush for the columns left over after the last multiple of 16.
			UpdateVoxelMap();
			yield return new WaitForSeconds(0.1f);

			bNoLimit = limitDecorationNumber;
			UpdateDecorationsAfterAutoCreate();

			//造高低模数据将不会触发 先调用UpdateVoxelMap把创建出来的数据均填入简易文件 再改这个属性来生成
            Data.GetInstance().chunkHighResMeshDataMeanager.IsNeedLod = true;
            
            //先遍历每一个chunk 这样做主要是渲染和非渲染的mesh可以分开建
            _voxelMap.WalkThroughAllChunks(
	            delegate(Chunk chunk)
	            {
		            // With LOD switched back on, every chunk that has vertices is registered for
		            // peripheral low mesh data, which CollectQueueForEditMode later turns into
		            // low-mesh actions.
		            if (chunk.isHasVertex)
                        Data.GetInstance().chunkHighResMeshDataMeanager.CheckAndAddNeedPeripherLodMeshdata(chunk.ChunkPosition, chunk.Mesh);
	            });
        }

        /// <summary>
        /// Builds a WaterInfo spanning the full XZ block extent from MinBY up to the stored height.
        /// The eight aabb corners are listed as the bottom four followed by the top four.
        /// </summary>
        private void LoadSimpleWaterInfo(SimpleWaterInfo simpleWaterInfo)
        {
            if (simpleWaterInfo == null) return;
            if (simpleWaterInfo == null) return;

            WaterInfo info = new WaterInfo();
            Vector3i[] aabb = new Vector3i[8];
            aabb[0] = new Vector3i(MinBX, MinBY, MinBZ);
            aabb[1] = new Vector3i(MaxBX, MinBY, MinBZ);
            aabb[2] = new Vector3i(MaxBX, MinBY, MaxBZ);
            aabb[3] = new Vector3i(MinBX, MinBY, MaxBZ);
            aabb[4] = new Vector3i(MinBX, (int)simpleWaterInfo.height, MinBZ);
            aabb[5] = new Vector3i(MaxBX, (int)simpleWaterInfo.height, MinBZ);
            aabb[6] = new Vector3i(MaxBX, (int)simpleWaterInfo.height, MaxBZ);
            aabb[7] = new Vector3i(MinBX, (int)simpleWaterInfo.height, MaxBZ);
            info.aabb = new List<Vector3i>(aabb);
            List<Vector3i> areas = new List<Vector3i>();
            for (int z = MinBZ; z < MaxBZ; z++)
            {
                for (int x = MinBX; x < MaxBX; x++)
                {
                    areas.Add(new Vector3i(x, (int)(simpleWaterInfo.height / VoxelMap.BlockSize), z));
                }
            }
            info.area = areas;
            info.connectArea = null;
            // Size and centre use integer arithmetic, so an odd sum rounds toward zero. Example:
            // MinBX -32 and MaxBX 31 give centre x = -1/2 = 0.
            info.size = new Vector3i(MaxBX - MinBX, (int)simpleWaterInfo.height - MinBY, MaxBZ - MinBZ);
            info.center = new Vector3i((MaxBX + MinBX) / 2, ((int)simpleWaterInfo.height + MinBY) / 2, (MaxBZ + MinBZ) / 2);
            info.createPos = new Vector3i(MinBX, (int)simpleWaterInfo.height, MinBZ);

            // The area water is created as editable only in edit mode.
            AreaWaterManager._Instance.CreateAreaWaterByFileData(info, _MapRunTimeMode == RuntimeMode.Edit);
        }
        /// <summary>
        /// 水域
        /// </summary>
        /// <param name="oceanInfo"></param>
        protected override void LoadAutoShoreMask(OceanInfo oceanInfo)
        {
            // The base class loads the mask first. In play mode, the stored ocean height data is
            // passed on, or null when there is none.
            base.LoadAutoShoreMask(oceanInfo);
            if (_MapRunTimeMode == RuntimeMode.Play)
            {
	            _autoShoreMask.isPlayMode = true;
	            if(oceanInfo.oceanHeightData != null && oceanInfo.oceanHeightData.heightData != null)
		            _autoShoreMask.SetHeightData(oceanInfo.oceanHeightData.heightData);
	            else
		            _autoShoreMask.SetHeightData(null);
            }
        }
        private void LoadVoxelMapInfo(VoxelMapInfo mapInfo)
        {
	        // An existing VoxelMap is reused after clearing and re-parenting. Otherwise a new one
	        // is created under voxelParent.
	        if(_voxelMap != null)
	        {
		        _voxelMap.Clear();
		        _voxelMap.chunkParent  =  voxelParent ;
	        }
	        else
	        {
		        _voxelMap = new VoxelMap(voxelParent);
	        }
	        int initHeight = mapInfo.initHeight;
	        int initHeightCenter = mapInfo.initHeightCenter;

            Orientation = mapInfo.m_Orientation;
            // A stored view length of 0 keeps the current ViewLength.
            if (mapInfo.m_ViewLength != 0)
            {
                ViewLength = mapInfo.m_ViewLength;
            }

	        // Blocks per chunk must be set before InitBigWorldVoxelMapSize, because every chunk
	        // extent is divided by it. The map size is stored in blocks and converted to world
	        // units here. Example: 512 blocks at 0.5 gives 256, which InitBigWorldVoxelMapSize
	        // divides back to 512 blocks.
	        VoxelMap.BlockNumPerAxisInAChunk = mapInfo.blockNumPerAxisInAChunk;
	        InitBigWorldVoxelMapSize((int)(mapInfo.mapSize.x * mapInfo.blockSize), (int)(mapInfo.mapSize.y * mapInfo.blockSize), mapInfo.blockSize,
				initHeight, initHeightCenter);
            
	        // LOD data is built only in edit mode. Initial mesh data is not generated here (false)
	        // because the loaders fill it from the file.
	        bool isNeedLod = false;
				if(_MapRunTimeMode == RuntimeMode.Edit)
				{
					isNeedLod = true;
				}
				else
					isNeedLod = false;
            
	        ResetMeshManager(_voxelMap, false, isNeedLod);
        }

        /// <summary>
        /// Creates an empty edit-mode map of the given world size. It resets singletons and the
        /// display matrix, builds a new VoxelMap, and either processes the window or initializes
        /// every chunk column. It does not build meshes; chunks stay in _immediatelyBuildChunks
        /// until the caller runs UpdateVoxelMap.
        /// </summary>
        public void CreateVoxelMapNoUpdate(int mapXZSize, int mapHeightSize, float blockSize, int initHeight, int initHeightCenter)
        {
            DecorationObjectPool.GetInstance().Clear();
            Data.GetInstance().Clear();
            Data.GetInstance().chunkHighResMeshDataMeanager.IsEnable = true;
            SetMapRunTimeMode(RuntimeMode.Edit);
            if (_voxelMap != null)
            {
                _voxelMap.Clear();
                _displayChunks = new Matrix2<XZPlane>(0, 0);
                FarMeshRectangleMgr.GetInstance().Clear();
                _farMeshRectMgr = null;
            }
            _voxelMap = new VoxelMap(voxelParent);           
            _cacheChunk = null;
            // _mapCenter.y is set before InitBigWorldVoxelMapSize because that method passes
            // _mapCenter to the decoration manager's Init.
            _mapCenter.y = initHeightCenter * blockSize;
            
            InitBigWorldVoxelMapSize(mapXZSize, mapHeightSize, blockSize, initHeight, initHeightCenter);
            ResetMeshManager(_voxelMap, true, true);
            // Windowed maps queue only the display window for the immediate build; smaller maps
            // initialize all chunk columns.
            if (_needProcessMap)
            {
                ProcessChunkMatrix();
                _immediatelyBuildChunks = new HashSet<Vector3i>(_syncBuildChunks);
            }
            else
            {
                InitVoxelChunkData();
            }
            
            if (_needProcessMap)
            {
                CreateFarMesh();
            }
       
            InitOceanSystem(_IsShowOcean);
            AddUnderWaterListener();
     
            // The directional light event fires only when a light exists and a handler is
            // registered.
            if (directionLight != null)
            {
                if (_UpdateDirectionalLightEvent != null)
                {
                    _UpdateDirectionalLightEvent();
                }
            }
        }
        private void CreateFarMesh()
        {
            // Runs only once per _farMeshRectMgr lifetime. The arguments are the display size, the
            // real world size, the chunk size and four times the chunk size.
            if (_farMeshRectMgr == null)
            {
	            _farMeshRectMgr = FarMeshRectangleMgr.GetInstance();
	            _farMeshRectMgr.IsUseAllCollider = IsUseAllCollider;
                _farMeshRectMgr.Init(transform, TerrainCenterPos, _displayAreaXZSize, (int)_realMapWorldSize.x, (int)VoxelMap.ChunkSize.x,  (int)VoxelMap.ChunkSize.x * 4);
            }
        }

        private void CalculteEditableChunkRange()
		{
			float displayHalfSize = _displayAreaXZSize / 2;
			Vector3 centerPos = Vector3.zero;
			centerPos.x = Mathf.FloorToInt(TerrainCenterPos.x / VoxelMap.ChunkSize.x) * VoxelMap.ChunkSize.x;
			centerPos.z = Mathf.FloorToInt(TerrainCenterPos.z / VoxelMap.ChunkSize.z) * VoxelMap.ChunkSize.z;
		    float minBlockX = (centerPos.x - displayHalfSize) / VoxelMap.BlockSize;
		    float maxBlockX = (centerPos.x + displayHalfSize) / VoxelMap.BlockSize;
			float minBlockZ = (centerPos.z - displayHalfSize) / VoxelMap.BlockSize;
			float maxBlockZ = (centerPos.z + displayHalfSize) / VoxelMap.BlockSize;
		}

		public override List<int> GetAllTexList()
		{
			// Walks every chunk in the extents and collects the union of their texture indices in
			// first-seen order. It returns null, not an empty list, when no chunk has a mesh
			// texture list.
			List<int> allTextureList = null;
			for(int chunkPosX = MinCX; chunkPosX <= MaxCX; chunkPosX ++)
			{
				for(int chunkPosY = MinCY; chunkPosY <= MaxCY; chunkPosY ++)
				{
					for(int chunkPosZ = MinCZ; chunkPosZ <= MaxCZ; chunkPosZ ++)
					{
						Vector3i chunkPos = new Vector3i(chunkPosX, chunkPosY, chunkPosZ);
						List<int> textureIndexList = GetTextureIndexListInChunk(chunkPos);
						if(textureIndexList != null)
						{
							if(allTextureList == null)
							{
								allTextureList = new List<int>(textureIndexList);
							}
							else
							{
								foreach(var textureIndex in textureIndexList)
								{
									if(allTextureList.Contains(textureIndex) == false)
										allTextureList.Add(textureIndex);
								}
							}
						}
					}
				}
			}

			return allTextureList;
		}

		

		public  List<int> GetAllChunkTexList()
		{
			// Same union walk as GetAllTexList; GetCountAllTexId counts its result.
			List<int> allTextureList = null;
			for(int chunkPosX = MinCX; chunkPosX <= MaxCX; chunkPosX ++)
			{
				for(int chunkPosY = MinCY; chunkPosY <= MaxCY; chunkPosY ++)
				{
					for(int chunkPosZ = MinCZ; chunkPosZ <= MaxCZ; chunkPosZ ++)
					{
						Vector3i chunkPos = new Vector3i(chunkPosX, chunkPosY, chunkPosZ);
						List<int> textureIndexList = GetTextureIndexListInChunk(chunkPos);
						if(textureIndexList != null)
						{
							if(allTextureList == null)
							{
								allTextureList = new List<int>(textureIndexList);
							}
							else
							{
								foreach(var textureIndex in textureIndexList)
								{
									if(allTextureList.Contains(textureIndex) == false)
										allTextureList.Add(textureIndex);
								}
							}
						}
					}
				}
			}

			return allTextureList;
		}




		public override int GetCountAllTexId()
		{
            // A null list, meaning no chunk has mesh textures, counts as 0.
            List<int> totalTexIdList = GetAllChunkTexList();
            if (totalTexIdList == null)
            {
                return 0;
            }

            return totalTexIdList.Count;
		}

		public bool GetBlockData(Vector3i chunkPos, Vector3i blockPos, ref BlockData blockData, bool isCreateChunk = true)
		{
			// The chunk is created unless isCreateChunk is false. The block is cloned into the
			// caller's struct, and false is returned only when no chunk is available.
			Chunk chunk = GetChunk(chunkPos, isCreateChunk);
			if(chunk == null)
				return false;
			
			chunk.chunkData.CloneBlock(blockPos, ref blockData);
			return true;
		}

		public void SetBlockData(Vector3i chunkPos, Vector3i blockPos, BlockData blockData)
		{
			// Setters create the chunk on demand and mark it dirty only when the chunk data
			// reports a change. Nothing is rebuilt until UpdateVoxelMap flushes
			// _immediatelyBuildChunks.
			Chunk chunk = GetChunk(chunkPos);
			if(chunk == null)
				return;

			bool isEdited = chunk.chunkData.SetBlock(blockPos, blockData);
			if(isEdited == true)
			{
				SetDirtyChunkByLocalBlockPos(chunk, blockPos);
			}
		}

		public void SetBlockIsoValue(Vector3i chunkPos, Vector3i blockPos, float isoValue, int nTextureIndex = -1)
		{
			Chunk chunk = GetChunk(chunkPos);
			if(chunk == null)
				return;

			bool isEdited = chunk.chunkData.SetBlock(blockPos, isoValue, nTextureIndex);
			if(isEdited == true)
			{
				SetDirtyChunkByLocalBlockPos(chunk, blockPos);
			}
		}
		public void AddBlockIsoValue(Vector3i chunkPos, Vector3i blockPos, float addValue, int nTextureIndex = -1)
		{
			// A zero delta returns before any chunk is looked up or created.
			if(addValue == 0) return;
			Chunk chunk = GetChunk(chunkPos);
			if(chunk == null)
				return;

			bool isEdited = chunk.chunkData.AddIsoValue(blockPos, addValue, nTextureIndex);
			if(isEdited == true)
			{
				SetDirtyChunkByLocalBlockPos(chunk, blockPos);	
			}
		}

        public float GetBlockBendFactorStrength(Vector3i chunkPos, Vector3i blockPos, int textuerIndex)
        {
            // GetChunk creates the chunk here too. 0 is returned only if that yields null.
            Chunk chunk = GetChunk(chunkPos);
            if (chunk == null)
                return 0;

            return chunk.chunkData.GetBlendFactor(blockPos, textuerIndex);
        }

        public void AddBlockBlendFactor(Vector3i chunkPos, Vector3i blockPos, int textuerIndex, float strength)
        {
            // A zero strength returns before any chunk is looked up or created.
            if (strength == 0) return;
            Chunk chunk = GetChunk(chunkPos);
            if (chunk == null)
                return;

            bool isEdited = chunk.chunkData.AddBlendFactor(blockPos, textuerIndex, strength);
            if (isEdited == true)
            {
                SetDirtyChunkByLocalBlockPos(chunk, blockPos);
            }
        }

		public float GetBlockIsoValue(Vector3i chunkPos, Vector3i blockPos)
		{
			// A missing chunk reads as 1, a positive iso value. Positive values are treated as
			// outside the terrain by CalculateVertices and the shore scans.
			Chunk chunk = GetChunk(chunkPos);
			if(chunk == null)
				return 1f;

			return chunk.chunkData.GetIsoValue(blockPos);
		}

		public float GetBlockIsoValueNotCreate(Vector3i chunkPos, Vector3i blockPos)
		{
			// Same as GetBlockIsoValue without creating the chunk, but the lookup still replaces
			// the GetChunk cache.
			Chunk chunk = GetChunk(chunkPos, false);
			if(chunk == null)
				return 1f;

			return chunk.chunkData.GetIsoValue(blockPos);
		}

		public void SetBlockMaterialMat(Vector3i chunkPos, Vector3i blockPos, int nTextureIndex, bool isCreateChunk = true)
		{
			// Only the texture index is written. The chunk is not marked dirty, so a rebuild has
			// to come from another edit or an explicit queue.
			Chunk chunk = GetChunk(chunkPos, isCreateChunk);
			if(chunk == null)
				return;

			chunk.chunkData.SetTextureIndex(blockPos, nTextureIndex);
		}


		public override float GetBlendUpperLimit()
		{
			// Block.BlendUpperLimit is static, so the getter and setter share one limit across
			// every voxel terrain.
			return Block.BlendUpperLimit;
		}

		public override void SetBlendUpperLimit(float upperLimit)
		{
            Block.BlendUpperLimit = upperLimit;
		}

		public int GetTexIdex(Vector3i chunkPos, Vector3i blockPos)
		{
			// -1 is returned when the chunk cannot be created.
			Chunk chunk = GetChunk(chunkPos);
			if(chunk == null)
				return -1;

			return chunk.chunkData.GetTextureIndex(blockPos);
		}

		public void ResetMeshManager(VoxelMap voxelmap, bool isNeedInitMeshData, bool isNeedLod)
		{
			// The maximum blend count is recalculated before the mesh manager is cleared. New maps
			// then get InitInitMeshData, and loaded maps get Init, which the file loaders fill
			// afterwards.
			MaterialMgr.Instance.CalculateMaxBlendCount();
            Data.GetInstance().chunkHighResMeshDataMeanager.Clear();
            if (isNeedInitMeshData)
            {
                Data.GetInstance().chunkHighResMeshDataMeanager.InitInitMeshData(_voxelMap, isNeedLod);
            }
            else
            {
                Data.GetInstance().chunkHighResMeshDataMeanager.Init(_voxelMap, isNeedLod);
            }
        }

		// 分割为显示和加载要处理的数组
		public void ProcessChunkMatrix()
		{
			// Half the peripheral window in chunks; the first division is integer division.
			// Example: a 280 size with a chunk size of 4 gives 140/4 = 35, so the matrix is 70 by
			// 70 chunks, offset 35 below the centre chunk.
			int halfUnitXSize = Mathf.FloorToInt(_periphertAreaXZSize / 2 / VoxelMap.ChunkSize.x);
		
			// 分割为显示和加载要处理的数组
			int centerPosX = Mathf.FloorToInt(TerrainCenterPos.x / VoxelMap.ChunkSize.x);
			// The z centre is divided by ChunkSize.x as well. MatrixChanged and OnDrawGizmos use
			// the same arithmetic.
			int centerPosZ = Mathf.FloorToInt(TerrainCenterPos.z / VoxelMap.ChunkSize.x);
			Vector2i centerPos = new Vector2i(centerPosX, centerPosZ);
			Vector2i minPosOfMatrix = Vector2i.zero;
			Vector2i maxPosOfMatrix = Vector2i.zero;
			minPosOfMatrix = centerPos - halfUnitXSize;
			maxPosOfMatrix = centerPos + halfUnitXSize;

            // plane 范围是表现层的范围
			int halfDisplayUnitXSize = Mathf.FloorToInt(_displayAreaXZSize / 2 / VoxelMap.ChunkSize.x);
			displayimmediatelyChunkRangeMin = centerPos - halfDisplayUnitXSize;
			displayimmediatelyChunkRangeMax = centerPos + halfDisplayUnitXSize;

			// The new matrix is filled from the old one. The planes Refill reports in removeList
			// have their chunk columns cleared below.
			Matrix2<XZPlane> newDisplayChunks = new Matrix2<XZPlane>(maxPosOfMatrix.x - minPosOfMatrix.x, maxPosOfMatrix.y - minPosOfMatrix.y);
			newDisplayChunks.offsetX = centerPos.x - halfUnitXSize;
			newDisplayChunks.offsetZ = centerPos.y - halfUnitXSize;

			List<XZPlane> removeList = new List<XZPlane>();
			newDisplayChunks.Refill(_displayChunks, removeList);

			HashSet<Vector2i> addAreaContainer = new HashSet<Vector2i>();
			HashSet<Vector2i> removeAreaContainer = new HashSet<Vector2i>();
			// Both build sets are recomputed from scratch every time the window moves.
			_syncBuildChunks.Clear();
			_peripherBuildChunks.Clear();
			// 移除旧的显示对象
			for(int i = 0; i < removeList.Count; i++)
			{
				Vector2i chunkPosXZ = new Vector2i(removeList[i].x, removeList[i].z);
				_voxelMap.ClearChunks(chunkPosXZ);
				// The cached chunk is dropped because it may belong to a column that was just
				// cleared.
				_cacheChunk = null;
				removeAreaContainer.Add(VoxelMap.ChunkPosXZToAreaPos(chunkPosXZ));
			}
			// 创建新的显示对象
			_displayChunks = newDisplayChunks;
			for(int chunkPosX = _displayChunks.offsetX; chunkPosX < _displayChunks.offsetX + _displayChunks.sizeX; chunkPosX++)
			{
				for(int chunkPosZ = _displayChunks.offsetZ; chunkPosZ < _displayChunks.offsetZ + _displayChunks.sizeZ; chunkPosZ++)
				{
					// A null cell means the column is new to the window, so its chunks are created
					// and a plane is recorded.
					if(_displayChunks[chunkPosX, chunkPosZ] == null)
                    {
						_voxelMap.CreateChunksByXZ(chunkPosX, chunkPosZ);
						_displayChunks[chunkPosX, chunkPosZ] = new XZPlane(chunkPosX, chunkPosZ);
					}
						
					// Columns in the display range that also lie within RealChunkBounds are queued
					// for the sync build and shown. Columns in the display range outside those
					// bounds are neither queued nor hidden.
					if( (chunkPosX >= displayimmediatelyChunkRangeMin.x && chunkPosX < displayimmediatelyChunkRangeMax.x && 
						chunkPosZ >= displayimmediatelyChunkRangeMin.y && chunkPosZ < displayimmediatelyChunkRangeMax.y))
					{
						if(chunkPosX >= voxelMap.RealChunkBounds.min.x && chunkPosX <= voxelMap.RealChunkBounds.max.x && chunkPosZ >= voxelMap.RealChunkBounds.min.z && chunkPosZ <= voxelMap.RealChunkBounds.max.z )
						{
							//表现层chunks
							_voxelMap.GetNeedBuildChunksByXZ(chunkPosX, chunkPosZ, ref _syncBuildChunks);
							_voxelMap.ShowChunksByXZ(chunkPosX, chunkPosZ, ref _isChunkChangeRender);
							addAreaContainer.Add(VoxelMap.ChunkPosXZToAreaPos(chunkPosX, chunkPosZ));
						}
						
					}
					else
					{
						//外围的
						_voxelMap.GetNeedBuildChunksByXZ(chunkPosX, chunkPosZ, ref _peripherBuildChunks);
						// Outer-ring columns are queued for the peripheral build and hidden.
						_voxelMap.HideChunksByXZ(chunkPosX, chunkPosZ);
						removeAreaContainer.Add(VoxelMap.ChunkPosXZToAreaPos(chunkPosX, chunkPosZ));
					}
				}

            }

			// Areas with any displayed column are shown.
			foreach(var item in addAreaContainer)
			{
				_voxelMap.ShowArea(item);
			}
			// An area is hidden only if no displayed column added it, so an area holding both
			// displayed and outer-ring columns stays visible.
			foreach(var item in removeAreaContainer)
			{
				if(addAreaContainer.Contains(item) == false)
					_voxelMap.HideArea(item);
			}
			
        }

        // 判断格子阵列是否有变化
        public bool MatrixChanged()
		{
			// Repeats ProcessChunkMatrix's window arithmetic and compares size and offset with
			// _displayChunks. Both must change together, or ProcessMap will rebuild the window
			// every frame or miss real moves.
			bool isMatrixChanged = false;

			int halfUnitXSize = Mathf.FloorToInt(_periphertAreaXZSize / 2 / VoxelMap.ChunkSize.x);
			int centerPosX = Mathf.FloorToInt(TerrainCenterPos.x / VoxelMap.ChunkSize.x);
			int centerPosZ = Mathf.FloorToInt(TerrainCenterPos.z / VoxelMap.ChunkSize.x);
			Vector2i centerPos = new Vector2i(centerPosX, centerPosZ);
			Vector2i minPosOfMatrix = Vector2i.zero;
			Vector2i maxPosOfMatrix = Vector2i.zero;
			minPosOfMatrix = centerPos - halfUnitXSize;
			maxPosOfMatrix = centerPos + halfUnitXSize;

			// 长宽变化
			if(_displayChunks.sizeX != (maxPosOfMatrix.x - minPosOfMatrix.x) || _displayChunks.sizeZ != (maxPosOfMatrix.y - minPosOfMatrix.y))
				isMatrixChanged = true;
			// 偏移变化
			if(_displayChunks.offsetX != centerPos.x - halfUnitXSize || _displayChunks.offsetZ != centerPos.y - halfUnitXSize)
				isMatrixChanged = true;

            return isMatrixChanged;
		}

        /// <summary>
        /// Assembles this frame's action queues for play mode: prune finished chunks, build the
        /// display set, release areas, update the far mesh, and only then combine areas and build
        /// part of the outer ring.
        /// </summary>
        private List<ActQueue> CollectQueueForPlayMode(bool isMatrixChanged)
        {
	        _lstActQueue.Clear();

	        bool isBuilded = false;
			// When the window is unchanged, built display chunks are removed. A copy of the set is
			// iterated so removal is allowed.
			if(isMatrixChanged == false && _syncBuildChunks.Count > 0)
			{
				foreach (var chunkPos in new HashSet<Vector3i>(_syncBuildChunks))
				{
					if(_voxelMap.GetChunk(chunkPos).IsBuildVoxeled() == true)
						_syncBuildChunks.Remove(chunkPos);
				}
			}

			// Only the small batch from GetLittlePos is checked, so finished outer-ring chunks are
			// pruned a batch at a time.
			if(isMatrixChanged == false && _peripherBuildChunks.Count > 0)
			{
				foreach (var chunkPos in GetLittlePos(10))
				{
					Chunk chunk = _voxelMap.GetChunk(chunkPos);
					if(chunk == null || chunk.IsBuildVoxeled() == true)
						_peripherBuildChunks.Remove(chunkPos);
				}
			}
			
			if(_syncBuildChunks.Count > 0)
			{
				_lstActQueue.Add(CollectVoxelAct(_syncBuildChunks));
				isBuilded = true;
			}

			// A release action is added when something was built, the window moved, or a show
			// changed rendering; the render flag is reset only here.
			if(isBuilded || isMatrixChanged || _isChunkChangeRender == true)
			{
				ActQueue releaseActQueue = CollectReleaseAreaAct();
				if(releaseActQueue.queue.Count > 0)
					_lstActQueue.Add(releaseActQueue);
				_isChunkChangeRender = false;
			}

			// The far mesh is refreshed only on windowed maps, where CreateFarMesh has set
			// _farMeshRectMgr.
			if((isBuilded || isMatrixChanged) && _needProcessMap)
			{
				_lstActQueue.Add(CollectFarMeshAct());
			}

			// Area combining and the outer-ring build wait until the display set is empty, so the
			// visible window always takes priority.
			if(_syncBuildChunks.Count == 0)
			{
				// 优先处理显示相关的合并
				_lstActQueue.Add(CollectCombineAreaAct());
				// 然后是外围相关的
				if(_peripherBuildChunks.Count > 0)
				{
					HashSet<Vector3i> needBuildChunksLittle = GetLittlePos(10);
					_lstActQueue.Add(CollectPeripheryBuildAct(needBuildChunksLittle));
				}
			}

			return _lstActQueue;
		}



		/// <summary>
		/// Same pipeline as play mode, followed by the low mesh step.
		/// </summary>
		private List<ActQueue> CollectQueueForEditMode(bool isMatrixChanged)
        {
	        _lstActQueue.Clear();

			if(isMatrixChanged == false && _syncBuildChunks.Count > 0)
			{
				foreach (var chunkPos in new HashSet<Vector3i>(_syncBuildChunks))
				{
					if(_voxelMap.GetChunk(chunkPos).IsBuildVoxeled() == true)
						_syncBuildChunks.Remove(chunkPos);
				}
			}

			if(isMatrixChanged == false && _peripherBuildChunks.Count > 0)
			{
				foreach (var chunkPos in GetLittlePos(10))
				{
					Chunk chunk = _voxelMap.GetChunk(chunkPos);
					if(chunk == null || chunk.IsBuildVoxeled() == true)
						_peripherBuildChunks.Remove(chunkPos);
				}
			}

			bool isBuilded = false;
			if(_syncBuildChunks.Count > 0)
			{
				_lstActQueue.Add(CollectVoxelAct(_syncBuildChunks));
				isBuilded = true;
			}

			if(isBuilded || isMatrixChanged || _isChunkChangeRender == true)
			{
				ActQueue releaseActQueue = CollectReleaseAreaAct();
				if(releaseActQueue.queue.Count > 0)
					_lstActQueue.Add(releaseActQueue);
				_isChunkChangeRender = false;
			}

			if((isBuilded || isMatrixChanged) && _needProcessMap)
			{
				_lstActQueue.Add(CollectFarMeshAct());
			}

			if(_syncBuildChunks.Count == 0)
			{
				// 优先处理显示相关的合并
				_lstActQueue.Add(CollectCombineAreaAct());
				// 然后是外围相关的
				if(_peripherBuildChunks.Count > 0)
				{
					HashSet<Vector3i> needBuildChunksLittle = GetLittlePos(10);
					_lstActQueue.Add(CollectPeripheryBuildAct(needBuildChunksLittle));
				}
			}

			//造高低模边缘皮肤
			if(Data.GetInstance().chunkHighResMeshDataMeanager != null)
			{
				// When no peripheral low mesh data is left, the height-map completion callback
				// fires once and is cleared. Otherwise one low-mesh action is queued per frame.
				if (Data.GetInstance().chunkHighResMeshDataMeanager.GePeripherLowMeshDataCount() == 0)
				{
					if (ChangeFromHeightMapFinsihDo != null)
					{
						ChangeFromHeightMapFinsihDo();
						ChangeFromHeightMapFinsihDo = null;
					}
				}
				else
				{
                    _lstActQueue.Add(CollectLowMeshDataAct());
				}
			}

			return _lstActQueue;
        }

        /// <summary>
        /// Adds positions in set enumeration order and stops only after more than getCout are
        /// taken, so it returns up to getCout + 1 positions; 10 yields 11.
        /// </summary>
        private HashSet<Vector3i> GetLittlePos(int getCout)
		{
			HashSet<Vector3i> resultSet = new HashSet<Vector3i>();
			int count = 0;
			foreach (var chunkPos in _peripherBuildChunks)
			{
				resultSet.Add(chunkPos);
				count++;
				if(count > getCout)
					break;
			}
			return resultSet;
		}

		/// <summary>
		/// Chunk builds are tagged LimitTime with a 0.02 s handle time, unlike the NoLimitTime
		/// release, combine, far-mesh and low-mesh queues.
		/// </summary>
		private ActQueue CollectVoxelAct(HashSet<Vector3i> needBuildChunks)
		{
			Queue<Action> voxelActQueue = new Queue<Action>();
			_voxelMap.GetChunkBuildAction(needBuildChunks, voxelActQueue);

			return new ActQueue()
			{
				actType = ActQueue.ActType.LimitTime,
				handleTime = 0.02f,
				queue = voxelActQueue
			};
		}

		/// <summary>
		/// A single action updates the far mesh.
		/// </summary>
		private ActQueue CollectFarMeshAct()
		{
			Queue<Action> farmeshActQueue = new Queue<Action>();
			farmeshActQueue.Enqueue(_farMeshRectMgr.UpdateFarMesh);
			return new ActQueue()
			{
				actType = ActQueue.ActType.NoLimitTime,
				queue = farmeshActQueue
			};
		}

        /// <summary>
        /// Returns null when the mesh manager has no low-mesh action.
        /// </summary>
        private ActQueue CollectLowMeshDataAct()
        {
            Action action = Data.GetInstance().chunkHighResMeshDataMeanager.GetLowMeshAction();
			if(action == null)
                return null;
            Queue<Action> queue = new Queue<Action>();
            queue.Enqueue(action);

			return new ActQueue()
			{
				actType = ActQueue.ActType.NoLimitTime,
				queue = queue
			};
		}
		
		/// <summary>
		/// Returns null when the voxel map produces no combine queue.
		/// </summary>
		private ActQueue CollectCombineAreaAct()
		{
			Queue<Action> combineActQueue = null;
			_voxelMap.GetCombineAreaAction(ref combineActQueue);
			if(combineActQueue == null)
				return null;
		
			return new ActQueue()
			{
				actType = ActQueue.ActType.NoLimitTime,
				queue = combineActQueue
			};
		}

		private ActQueue CollectReleaseAreaAct()
		{
			Queue<Action> releaseActQueue = new Queue<Action>();
			// The voxel map fills the queue. The callers add it only when it holds at least one
			// action.
			_voxelMap.GetReleaseAreaAction(releaseActQueue);
			return new ActQueue()
			{
				actType = ActQueue.ActType.NoLimitTime,
				queue = releaseActQueue
			};
		}

		private ActQueue CollectPeripheryBuildAct(HashSet<Vector3i> needBuildChunks)
		{
			// Same building and timing as CollectVoxelAct, applied to an outer-ring batch.
			Queue<Action> buildActQueue = new Queue<Action>();
			_voxelMap.GetChunkBuildAction(needBuildChunks, buildActQueue);

			return new ActQueue()
			{
				actType = ActQueue.ActType.LimitTime,
				handleTime = 0.02f,
				queue = buildActQueue
			};
		}

        /// <summary>
        /// 立刻更新体素地形，直接建立当前显示格子
        /// </summary>
		public void UpdateVoxelMap(bool isPaint = false, bool isInitUpdate = false)
        {
			// The init update makes sure the far mesh exists before it is updated below.
			if (isInitUpdate && _needProcessMap)
			{
				CreateFarMesh();
			}
			// The flag is set even when there is nothing to build, so the next frame's ProcessMap
			// is still skipped.
			_isBuildChunk = true;
            // The set is copied and cleared before building, so edits made during the build are
            // kept for the next flush.
            List<Vector3i> dirtyChunks = new List<Vector3i>(_immediatelyBuildChunks);
			_immediatelyBuildChunks.Clear();

			if(dirtyChunks.Count == 0)
				return;

			MaterialMgr.Instance.CalculateMaxBlendCount();
			_voxelMap.ImmediatelyBuildChunk(dirtyChunks);
		    // Editor updates release areas covering the rebuilt chunks; the initial load update
		    // does not.
		    if (!isInitUpdate)
		    {
		        _voxelMap.ReleaseAreaByEditor(dirtyChunks);
		    }
            
		    if (isInitUpdate && _needProcessMap)
			{
				_farMeshRectMgr.UpdateFarMesh();
			}
            
            // Every rebuilt chunk also queues its column for a shore refresh.
            CollectNeedUpdateShoreChunks(dirtyChunks);

        }
        /// <summary>
        /// 收集需要更新水面高度数据的Chunk
        /// </summary>
        /// <param name="dirtyChunks"></param>
        private void CollectNeedUpdateShoreChunks(List<Vector3i> dirtyChunks)
        {
            // Only chunks inside the XZ extents count, and y is collapsed to 0, so stacked chunks
            // share one entry. Example: (2,-1,3) and (2,0,3) both become (2,0,3).
            foreach (var chunk in dirtyChunks)
            {
                if (chunk.x >= MinCX && chunk.z >= MinCZ &&
                    chunk.x <= MaxCX && chunk.z <= MaxCZ)
                {
                    Vector3i item = new Vector3i(chunk.x, 0, chunk.z);
                    if (!needUpdateShoreChunks.Contains(item))
                    {
                        needUpdateShoreChunks.Add(item);
                        
                    }
                    if (!lstNeedUpdateShoreChunks.Contains(item))
                    {
                        lstNeedUpdateShoreChunks.Add(item);
                    }
                }
            }
        }
        /// <summary>
        /// 修改地形后，只更新修改部分的海湾数据
        /// </summary>
        /// <param name="dirtyChunks"></param>
        private void UpdateShoreDataFromVoxelTerrain(List<Vector3i> dirtyChunks)
        {
            float waterOccupied = 4f;

            int level = (CetoWaterMannager.Instance.oceanInstance != null) ? (int)(CetoWaterMannager.Instance.oceanInstance.level / VoxelMap.BlockSize) : 0;

            if (data == null || (data.Length == 0 && CetoWaterMannager.Instance.oceanInstance != null))
            {
                ReadDataFromVoxelTerrain();
            }

            Vector3i chunkStart = new Vector3i(MinBX, MinBY, MinBZ);
            Vector3i chunkEnd = new Vector3i(MaxBX, MaxBY, MaxBZ);
            
            int localPosX = 0;
            int localPosZ = 0;
            for (int i = 0; i < dirtyChunks.Count; i++)
            {
                chunkStart = dirtyChunks[i] * 8;
                chunkEnd = (dirtyChunks[i] + Vector3i.one) * 8;
                localPosZ = 0;
                for (int z = chunkStart.z; z < chunkEnd.z; z++)
                {
                    localPosX = 0;
                    for (int x = chunkStart.x; x < chunkEnd.x; x++)
                    {
                        
                        //可以使用最低高度
                        data[localPosZ * MapSize.x + localPosX] = chunkStart.y * VoxelMap.BlockSize;
                        Mathf.Clamp(chunkStart.z * VoxelMap.BlockSize - waterOccupied, 0.0f, 1.0f);
                        Vector3i blockPos1 = new Vector3i(x, level, z);
                        Vector3i tmpChunk = VoxelMap.BlockPosToChunkPos(blockPos1);
                        Vector3i localBlockPos = VoxelMap.BlockPosToLocalBlockPos(blockPos1);
                        if (GetBlockIsoValueNotCreate(tmpChunk, localBlockPos) > 0f)
                        {
                            for (int y = level; y >= chunkStart.y; y--)
                            {
                                Vector3i blockPos = new Vector3i(x, y, z);
                                Vector3i locChunkPos = VoxelMap.BlockPosToChunkPos(blockPos);
                                Vector3i localPos = VoxelMap.BlockPosToLocalBlockPos(blockPos);
                                float voxelIsoValue = GetBlockIsoValueNotCreate(locChunkPos, localPos);
                                if (voxelIsoValue <= 0f)
                                {
                                    Vector3 vertexPos = new Vector3();
                                    if (GetBlockVertexPos(locChunkPos, localPos, ref vertexPos))
                                    {
                                        localPosX = x + MapSize.x / 2;
                                        localPosZ = z + MapSize.z / 2;
                                        data[localPosZ * MapSize.x + localPosX] = vertexPos.y;
                                        //作为边缘 临时偏移变大
                                        Mathf.Clamp(vertexPos.y - waterOccupied, 0.0f, 1.0f);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                    break;
                                }
                            }
                        }

                    }
                }

            }
          
        }
        /// <summary>
        /// 只改某块区域
        /// </summary>
        /// <param name="dirtyChunk"></param>
        private void UpdateShoreDataFromVoxelTerrain(Vector3i dirtyChunk)
        {
            // Water level in blocks, taken from the ocean instance, or MinBY when there is no
            // ocean.
            int level = (CetoWaterMannager.Instance.oceanInstance != null) ? (int)(CetoWaterMannager.Instance.oceanInstance.level / VoxelMap.BlockSize) : MinBY;

            //使用水系统的时候 需要把地形本身的起始y坐标作为 最低边界 小于该边界的 则该点无 效
            if (data == null || (data.Length == 0 && CetoWaterMannager.Instance.oceanInstance != null))
            {
                // On first use the array is allocated with default values for every column, and
                // all columns are queued for refresh.
                data = InitShoreData();
                UpdateShoreDataAll();
            }

            // The column spans eight blocks per axis from eight times the chunk coordinate.
            // Example: chunk (2,0,-1) covers x 16..23 and z -8..-1.
            Vector3i chunkStart = dirtyChunk * 8;
            Vector3i chunkEnd = (dirtyChunk + Vector3i.one) * 8;
            
            int localPosX = 0;
            int localPosZ = 0;
            bool bEmpty = false;
            localPosZ = 0;
            for (int z = chunkStart.z; z < chunkEnd.z; z++)
            {
                localPosX = 0;
                for (int x = chunkStart.x; x < chunkEnd.x; x++)
                {
                    Vector3i blockPos1 = new Vector3i(x, level, z);
                    Vector3i tmpChunk = VoxelMap.BlockPosToChunkPos(blockPos1);
                    Vector3i localBlockPos = VoxelMap.BlockPosToLocalBlockPos(blockPos1);
                    //目前使用海面高度临时放置
                    bEmpty = GetBlockIsoValueNotCreate(tmpChunk, localBlockPos) <= 0f;
                 
                    // Block coordinates are shifted by half the width and depth into array
                    // indices. Example with 64 blocks per side: x -32 becomes 0 and x 31 becomes
                    // 63.
                    localPosX = x + (MaxBX - MinBX + 1) / 2;
                    localPosZ = z + (MaxBZ - MinBZ + 1) / 2;

                    // Each cell first gets level times BlockSize minus 10. Border cells keep that
                    // value because of the continue below.
                    data[localPosZ * (MaxBX - MinBX + 1) + localPosX] = level * VoxelMap.BlockSize - 10;
                     if (localPosX == 0 || localPosX == MaxBX - MinBX || localPosZ == 0 || localPosZ == MaxBZ - MinBZ)
                     {
                            continue;
                     }
                    // When the block at water level has a non-positive iso value, the scan goes up
                    // and writes y times BlockSize for each block until the first positive one, so
                    // the last such block wins.
                    if (bEmpty) //水之上
                    {
                        for (int y = level; y <= MaxBY; y++)
                        {
                            Vector3i blockPos = new Vector3i(x, y, z);
                            Vector3i locChunkPos = VoxelMap.BlockPosToChunkPos(blockPos);
                            Vector3i localPos = VoxelMap.BlockPosToLocalBlockPos(blockPos);
                            float voxelIsoValue = GetBlockIsoValueNotCreate(locChunkPos, localPos);
                            if (voxelIsoValue > 0f)
                            {
                                break;
                            }
                            data[localPosZ * (MaxBX - MinBX + 1) + localPosX] = y * VoxelMap.BlockSize;
                        }
                       
                    }
                    else //水之下
                    {
                        // Otherwise the scan goes down to the first non-positive block and takes
                        // its mesh vertex height. If that block has no vertex, the default value
                        // stays.
                        for (int y = level; y >= MinBY; y--)
                        {
                            Vector3i blockPos = new Vector3i(x, y, z);
                            Vector3i locChunkPos = VoxelMap.BlockPosToChunkPos(blockPos);
                            Vector3i localPos = VoxelMap.BlockPosToLocalBlockPos(blockPos);
                            float voxelIsoValue = GetBlockIsoValueNotCreate(locChunkPos, localPos);
                            if (voxelIsoValue <= 0f)
                            {
                                Vector3 vertexPos = new Vector3();
                                if (GetBlockVertexPos(locChunkPos, localPos, ref vertexPos))
                                {
                                    data[localPosZ * (MaxBX - MinBX + 1) + localPosX] = vertexPos.y;
                                }
                                else
                                {
                                    break;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Allocates one cell per block column in the inclusive extents and writes the default
        /// level-minus-10 height into each; the caller stores the result in the field.
        /// </summary>
        private float[] InitShoreData()
        {
            float[] data = new float[(MaxBX - MinBX + 1) * (MaxBZ - MinBZ + 1)];
            int level = (CetoWaterMannager.Instance.oceanInstance != null) ? (int)(CetoWaterMannager.Instance.oceanInstance.level / VoxelMap.BlockSize) : MinBY;
    
                int localPosX = 0;
                int localPosZ = 0;
                for (int z = MinBZ; z <= MaxBZ; z++)
                {
                    for (int x = MinBX; x <= MaxBX; x++)
                    {
                        localPosX = x + (MaxBX - MinBX + 1) / 2;
                        localPosZ = z + (MaxBZ - MinBZ + 1) / 2;
                        data[localPosZ * (MaxBX - MinBX + 1) + localPosX] = level * VoxelMap.BlockSize - 10;
                    }

            }

            return data;
        }

        /// <summary>
        /// Queues every chunk column in the extents. Update then processes them a few at a time
        /// within its time budget.
        /// </summary>
        public void UpdateShoreDataAll()
        {
            List<Vector3i> lstChunk = new List<Vector3i>();
            for (int z = MinCZ; z <= MaxCZ; z++)
            {
                for (int x = MinCX; x <= MaxCX; x++)
                {
                    lstChunk.Add(new Vector3i(x, 0, z));
                }
            }
            CollectNeedUpdateShoreChunks(lstChunk);
        }
        /// <summary>
        /// 读取全局数据
        /// </summary>
        public void ReadDataFromVoxelTerrain()
        {
            // With no ocean, the scan level is block 0 here.
            int level = (CetoWaterMannager.Instance.oceanInstance != null) ? (int)(CetoWaterMannager.Instance.oceanInstance.level / VoxelMap.BlockSize) : 0;
            // A zero map size returns before data is replaced.
            int count = MapSize.x * MapSize.z;
            if (count == 0)
                return;

            data = new float[count];
            //确定研究范围
            Vector3i chunkStart = new Vector3i(MinBX, MinBY, MinBZ);
            Vector3i chunkEnd = new Vector3i(MaxBX, MaxBY, MaxBZ);
            Vector3 worldMin = MapWorldSize;
            
            int localPosX = 0;
            int localPosZ = 0;
            for (int z = chunkStart.z; z <= chunkEnd.z; z++)
            {
                localPosX = 0;
                for (int x = chunkStart.x; x <= chunkEnd.x; x++)
                {
                    Vector3i blockPos1 = new Vector3i(x, level, z);
                    Vector3i tmpChunk = VoxelMap.BlockPosToChunkPos(blockPos1);
                    Vector3i localBlockPos = VoxelMap.BlockPosToLocalBlockPos(blockPos1);
                    // Columns that are non-positive at the water level are scanned upward, writing
                    // each vertex height found until a positive block. Other columns are scanned
                    // downward to the first non-positive block.
                    if (GetBlockIsoValueNotCreate(tmpChunk, localBlockPos) <= 0f)
                    {
                        for (int y = level; y <= chunkEnd.y; y++)
                        {
                            Vector3i blockPos = new Vector3i(x, y, z);
                            Vector3i locChunkPos = VoxelMap.BlockPosToChunkPos(blockPos);
                            Vector3i localPos = VoxelMap.BlockPosToLocalBlockPos(blockPos);
                            float voxelIsoValue = GetBlockIsoValueNotCreate(locChunkPos, localPos);
                            if (voxelIsoValue > 0f)
                            {
                                break;
                            }
                            Vector3 vertexPos = new Vector3();
                            if (GetBlockVertexPos(locChunkPos, localPos, ref vertexPos))
                            {
                                data[localPosZ * MapSize.x + localPosX] = vertexPos.y;
                            }
                        }
                    }
                    else
                    {
                        for (int y = level; y >= chunkStart.y; y--)
                        {
                            Vector3i blockPos = new Vector3i(x, y, z);
                            Vector3i locChunkPos = VoxelMap.BlockPosToChunkPos(blockPos);
                            Vector3i localPos = VoxelMap.BlockPosToLocalBlockPos(blockPos);
                            float voxelIsoValue = GetBlockIsoValueNotCreate(locChunkPos, localPos);
                            if (voxelIsoValue <= 0f)
                            {
                                Vector3 vertexPos = new Vector3();
                                if (GetBlockVertexPos(locChunkPos, localPos, ref vertexPos))
                                {
                                    data[localPosZ * MapSize.x + localPosX] = vertexPos.y;
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                    localPosX++;
                }
                localPosZ++;
            }
        }
        
        /// <summary>
        /// The array replaces data as given. The shore updates later index it as (MaxBX-MinBX+1) by
        /// (MaxBZ-MinBZ+1).
        /// </summary>
        public void SetOceanShoreMask(float[] data)
        {
            this.data = data;
        }
        
        public bool GetBlockTextureIndexList(Vector3i chunkPos, Vector3i blockPos, ref List<int> textureIndexList, ref int textureIndex)
        {
            // Neither lookup creates chunks, and both return false when the chunk has no mesh yet.
            Chunk chunk = GetChunk(chunkPos, false);
            if(chunk == null)
                return false;

			if(chunk.Mesh == null)
				return false;

            return chunk.chunkData.GetBlendTextureIndexList(blockPos, ref textureIndexList, ref textureIndex);
        }

        public bool GetBlockTextureIndex(Vector3i chunkPos, Vector3i blockPos, ref int textureIndex)
        {
            Chunk chunk = GetChunk(chunkPos, false);
            if(chunk == null)
                return false;

			if(chunk.Mesh == null)
				return false;

			return chunk.chunkData.GetMaxBlendTextureIndex(blockPos, ref textureIndex);
        }

        public bool GetBlockVertexPos(Vector3i chunkPos, Vector3i blockPos, ref Vector3 vertexPos)
        {
            // Only blocks listed in the mesh's block-to-vertex map have a vertex. Any other block
            // returns false, and vertexPos is left unchanged.
            Chunk chunk = GetChunk(chunkPos, false);
            if(chunk == null)
                return false;

            var mesh = chunk.Mesh;
            if(mesh == null)
                return false;
            
            if(mesh.block2VerticeIndex.ContainsKey(blockPos) == true)
            {
                vertexPos = mesh.vertices[mesh.block2VerticeIndex[blockPos]];
                return true;
            }
            return false;
        }

        public bool GetBlockVetrexNormal(Vector3i chunkPos, Vector3i blockPos, ref Vector3 normal)
        {
            // An empty index list also returns false. The normal comes from the unsmoothed
            // normals.
            Chunk chunk = GetChunk(chunkPos, false);
            if(chunk == null)
                return false;

            var mesh = chunk.Mesh;
            if(mesh == null || mesh.indices.Count == 0)
                return false;
            
            if(mesh.block2VerticeIndex.ContainsKey(blockPos) == true)
            {
                normal = mesh.unsmoothedNormals[mesh.block2VerticeIndex[blockPos]];
                return true;
            }
            return false;
        }
		
		private bool IsChunkCanShow(Vector3i chunkPos)
		{
			// On non-windowed maps every chunk may show. Otherwise the test matches
			// ProcessChunkMatrix's display range.
			if(_needProcessMap == false)
				return true;
					
			if(chunkPos.x >= displayimmediatelyChunkRangeMin.x && chunkPos.x < displayimmediatelyChunkRangeMax.x && 
				chunkPos.z >= displayimmediatelyChunkRangeMin.y && chunkPos.z < displayimmediatelyChunkRangeMax.y)
			{
				return true;
			}
			return false;
		}

        private void SetDirtyChunkByLocalBlockPosList(Chunk chunk, List<Vector3i> locPosList)
        {
            if (locPosList == null || locPosList.Count == 0) return;
            // Only the component-wise minimum is passed on, so neighbours are chosen as if that
            // corner was edited. Example: (5,0,7) and (1,6,3) give (1,0,3), which dirties the
            // left, down and back neighbours and their diagonals.
            int minX = int.MaxValue, minY = int.MaxValue, minZ = int.MaxValue;
            foreach (var pos in locPosList)
            {
                if (minX > pos.x) minX = pos.x;
                if (minY > pos.y) minY = pos.y;
                if (minZ > pos.z) minZ = pos.z;
            }
            SetDirtyChunkByLocalBlockPos(chunk, new Vector3i(minX, minY, minZ));
        }

		private void SetDirtyChunkByLocalBlockPos(Chunk chunk, Vector3i locPos)
		{
			// The chunk is flagged edited, given its current show state and queued for the
			// immediate build.
			chunk.isEdited = true;
            chunk.IsChunkShow = IsChunkCanShow(chunk.ChunkPosition);
			// A local coordinate of 0 or 1 on an axis also dirties neighbours on that axis's
			// negative side, including diagonals when several axes qualify. Example: (0,5,1) adds
			// left, back and back_left; (0,0,0) adds all seven.
			_immediatelyBuildChunks.Add(chunk.ChunkPosition);
			
           	//偏移量为0时， 会用到左下后且对应的四个chunk
			if(locPos.x <= 1)
			{
				SetDirtydNeighbour(chunk, Vector3i.left);

				if(locPos.y <= 1)
				{
					SetDirtydNeighbour(chunk, Vector3i.down);
					SetDirtydNeighbour(chunk, Vector3i.down_left);
					if(locPos.z <= 1)
					{
						SetDirtydNeighbour(chunk, Vector3i.back);
						SetDirtydNeighbour(chunk, Vector3i.back_left);
						SetDirtydNeighbour(chunk, Vector3i.back_down);
						SetDirtydNeighbour(chunk, Vector3i.back_left_down);
					}
				}
				else
				{
					if(locPos.z <= 1)
					{
						SetDirtydNeighbour(chunk, Vector3i.back);
						SetDirtydNeighbour(chunk, Vector3i.back_left);
					}
				}
			}
			else
			{
				if(locPos.y <= 1)
				{
					SetDirtydNeighbour(chunk, Vector3i.down);
					if(locPos.z <= 1)
					{
						SetDirtydNeighbour(chunk, Vector3i.back);
						SetDirtydNeighbour(chunk, Vector3i.back_down);
					}
				}
				else
				{
					if(locPos.z <= 1)
					{
						SetDirtydNeighbour(chunk, Vector3i.back);
					}
				}
			}
		}

		private void SetDirtydNeighbour(Chunk chunk, Vector3i dir)
		{
			// Neighbours are marked only for the chunk held in the GetChunk cache. A chunk
			// obtained earlier, before GetChunk moved to another position, gets no neighbours
			// dirtied.
			if(chunk != _cacheChunk)
				return;

			if(!_cacheChunkNeighbour.ContainsKey(dir))
			{
				// Each direction is resolved once per cached chunk through GetCreateNeighbour. A
				// null result is cached too and simply skipped.
				_cacheChunkNeighbour[dir] = chunk.GetCreateNeighbour(dir);
			}
			if(_cacheChunkNeighbour[dir]!=null)
            {
                _immediatelyBuildChunks.Add(_cacheChunkNeighbour[dir].ChunkPosition);
                _cacheChunkNeighbour[dir].isEdited = true;
                _cacheChunkNeighbour[dir].IsChunkShow = IsChunkCanShow(_cacheChunkNeighbour[dir].ChunkPosition);
            }

		}
        
        private void InitBigWorldVoxelMapSize(int mapXZSize, int mapHeightSize, float blockSize, int initHeight, int initHeightCenter)
        {
        	// Block size is set first, because the block counts below divide by it.
        	VoxelMap.InitByBlockSize(blockSize);

            // World sizes become block counts. Example: 256 world units at 0.5 give 512 blocks
            // across.
            _mapSize.x = _mapSize.z = (int)(mapXZSize / blockSize);
        	_mapSize.y = (int)(mapHeightSize / blockSize);

			// Chunk为单位的最大地图尺寸以及坐标范围确定
			_mapWorldSize.x = _mapWorldSize.z = mapXZSize;
        	_mapWorldSize.y = mapHeightSize;
            _realMapWorldSize = _mapWorldSize;

			// Chunk extents are split evenly around zero. Example: 128 height blocks with 8 per
			// chunk give _minCY = -64/8 = -8 and _maxCY = 7.
			_maxCY = _mapSize.y/2 / VoxelMap.BlockNumPerAxisInAChunk - 1;
			_minCY = -_mapSize.y/2 / VoxelMap.BlockNumPerAxisInAChunk;
			// _maxCY is set above, so MaxBY is valid for the cap. The under surface is not
			// clamped.
			_upperSurfaceY = initHeightCenter + initHeight/2;
            if(_upperSurfaceY > MaxBY)
            {
                _upperSurfaceY = MaxBY;
            }
			_underSurfaceY = initHeightCenter - initHeight/2;

            // Windowing is used whenever the XZ world size exceeds the display area. Otherwise the
            // view position is reset to the origin and the whole map is handled at once.
            if (mapXZSize > _displayAreaXZSize ||
                _MapRunTimeMode == RuntimeMode.Play && mapXZSize > _displayAreaXZSize)
                _needProcessMap = true;
            else
            {
                ViewPos = Vector3.zero;//地图没有超大 规定自行初始化观察者坐标
                _needProcessMap = false;
            }

            // Same even split for X and Z. Example: 512 blocks with 8 per chunk give _minCX -32
            // and _maxCX 31.
            _maxCX = _mapSize.x / 2 / VoxelMap.BlockNumPerAxisInAChunk - 1;
            _minCX = -_mapSize.x / 2 / VoxelMap.BlockNumPerAxisInAChunk;
            _maxCZ = _mapSize.z / 2 / VoxelMap.BlockNumPerAxisInAChunk - 1;
            _minCZ = -_mapSize.z / 2 / VoxelMap.BlockNumPerAxisInAChunk;

			// The default chunk Y range covers only the layers between the under and upper
			// surfaces, while the block range uses the surfaces directly.
			int minChunkY = VoxelMap.BlockPosToChunkPos(_underSurfaceY);
			int maxChunkY = VoxelMap.BlockPosToChunkPos(_upperSurfaceY);

            _voxelMap.SetDefalutRange(new Vector3i(_minCX, minChunkY, _minCZ), new Vector3i(_maxCX, maxChunkY, _maxCZ),new Vector3i(MinBX, _underSurfaceY, MinBZ), new Vector3i(MaxBX, _upperSurfaceY, MaxBZ), _mapSize.x <= _displayAreaXZSize * 2);
            
            // The decoration manager is sized by the largest world dimension.
            _decorationObjectMgr.Init(Mathf.Max(Mathf.Max(_mapWorldSize.x, _mapWorldSize.y), _mapWorldSize.z), _mapCenter,TerrainType.Voxel_Terrain);
        }



        internal Chunk GetChunk(Vector3i chunkPos, bool isCreate = true)
		{
			// A one-entry cache keyed by position. Only a non-null chunk counts as a hit, so a
			// failed lookup is retried on the next call.
			if(chunkPos == _cacheChunkPos && _cacheChunk != null)
				return _cacheChunk;
			_cacheChunkPos = chunkPos;
			if(isCreate == true)
			{
				_cacheChunk = _voxelMap.GetCreate(chunkPos, true);
			}
			else
			{
				_cacheChunk = _voxelMap.GetChunk(chunkPos);
			}
            if(_cacheChunk != null)
            {
				// Chunk data is initialized on first access, except for chunks that SetChunkData
				// already filled and marked.
				if(!_cacheChunk.isInitChunkData)
				{
					_cacheChunk.InitChunkData();
				}
            }
			
			// Clearing here keeps the neighbour cache tied to the chunk just fetched.
			_cacheChunkNeighbour.Clear();
			return _cacheChunk;
		}

		internal Chunk GetChunkEx(Vector3i chunkPos)
		{
			// Bypasses the cache and does not initialize chunk data.
			return _voxelMap.GetChunk(chunkPos);
		}

		public List<int> GetTextureIndexListInChunk(Vector3i chunkPos)
		{
			Chunk chunk = _voxelMap.GetChunk(chunkPos);
			if(chunk != null && chunk.Mesh != null && chunk.Mesh.textureIndexList!=null)
			{
				// The mesh texture list is copied, and each ID is mapped to its blend surface's
				// texture index when MaterialMgr knows it.
				List<int> texIdList = new List<int>(chunk.Mesh.textureIndexList);
                if (texIdList.Count > 0)
                {
                    for (int i = 0; i < texIdList.Count; i++)
                    {
                        BlendTextureData blendData = new BlendTextureData();
                        if(MaterialMgr.Instance.GetBlendDataByTextureID(texIdList[i],ref blendData))
                        {
                            texIdList[i] = blendData.dataSurface.nTextureIndex;
                        }
                    }
                }
                else if (texIdList.Count == 0 && chunk.Mesh.dualBlendFactors != null &&
                    chunk.Mesh.dualBlendFactors.Count>0)
                {
                    // With no listed IDs, the indices come from the dual blend factors: any index
                    // with a nonzero weight in any slot. Example: slots [[0,3,0],[1,0,0]] give
                    // [1,0].
                    for (int slotIdx = 0; slotIdx < chunk.Mesh.dualBlendFactors.Count; slotIdx++)
                    {
                        if(chunk.Mesh.dualBlendFactors[slotIdx] == null || chunk.Mesh.dualBlendFactors[slotIdx].Length == 0)
                        {
                            continue;
                        }
                        for (int i = 0; i < chunk.Mesh.dualBlendFactors[slotIdx].Length; i++)
                        {
                            if(chunk.Mesh.dualBlendFactors[slotIdx][i] != 0 && !texIdList.Contains(i))
                            {
                                texIdList.Add(i);
                            }
                        }
                    }
				

                }
                return texIdList;
            }
			return null;
		}

		private void InitVoxelChunkData()
		{
			_immediatelyBuildChunks.Clear();
			HashSet<Vector2i> areaContainer = new HashSet<Vector2i>();
			// Used for non-windowed maps. Columns run from the minimum to the maximum plus one on
			// X and Z, initializing each into the immediate set and showing its area.
			for(int i = _minCX; i <= _maxCX+1; i++)
			{
				for(int j = _minCZ; j <= _maxCZ+1; j++)
				{
					_voxelMap.InitChunksByXZ(i, j, ref _immediatelyBuildChunks);
					areaContainer.Add(VoxelMap.ChunkPosXZToAreaPos(i, j));
				}
			}

			foreach(var item in areaContainer)
			{
				_voxelMap.ShowArea(item);
			}

		}



		private void LoadChunkDataForPlayMode(List<Vector3i> chunkPosList)
		{
			// Chunks are created from mesh-data positions and marked as having vertices, without
			// copying any block data.
			if(chunkPosList == null || chunkPosList.Count == 0)
				return;
			
			HashSet<Vector2i> areaContainer = new HashSet<Vector2i>();
			for(int i = 0; i < chunkPosList.Count; i ++)
			{
				SetChunkData(chunkPosList[i]);
				if(_needProcessMap == false)
					areaContainer.Add(VoxelMap.ChunkPosXZToAreaPos(chunkPosList[i].x, chunkPosList[i].z));
			}
			if(_needProcessMap == false)
			{
				foreach(var item in areaContainer)
				{
					_voxelMap.ShowArea(item);
				}
			}
		}
		private void LoadChunkDataForEditMode(ChunksInfoForEditMode chunkInfo)
		{
			// chunkPosList and chunkInfoList are parallel by index. The loop runs over the info
			// list's count.
			if(chunkInfo.chunkInfoList == null || chunkInfo.chunkPosList == null || chunkInfo.chunkInfoList.Count == 0 || chunkInfo.chunkPosList.Count == 0)
				return;

			HashSet<Vector2i> areaContainer = new HashSet<Vector2i>();
            for (int i = 0; i < chunkInfo.chunkInfoList.Count; i++)
			{
				SetChunkData(chunkInfo.chunkPosList[i], chunkInfo.chunkInfoList[i]);
				if(_needProcessMap == false)
					areaContainer.Add(VoxelMap.ChunkPosXZToAreaPos(chunkInfo.chunkPosList[i].x, chunkInfo.chunkPosList[i].z));
			}
			if(_needProcessMap == false)
			{
				foreach(var item in areaContainer)
				{
					_voxelMap.ShowArea(item);
				}
			}
		}

		private void loadInitMeshDataForPlayMode(VoxelMapPlayModeData playModeData)
		{
			// Entries come in order. An entry followed by one flagged isLodData gets that mesh as
			// its low mesh, and the flagged entry is skipped. Example: [A, B(lod), C] stores A
			// with B as its low mesh, then C alone.
			if(playModeData.initMeshDataInfo != null)
			{
				var lstMeshData = playModeData.initMeshDataInfo.lstMeshData;
				for(int i = 0, count = lstMeshData.Count; i < count; i++)
				{
					InitMeshDataInfoDetail initMeshDataInfoDetail = lstMeshData[i];
					CChunkMashDataManager.MAPPOSITION mappos = (CChunkMashDataManager.MAPPOSITION)initMeshDataInfoDetail.initMeshPositon;
					CMeshData meshData = initMeshDataInfoDetail.meshData;
					if(i + 1 < count)
					{
						InitMeshDataInfoDetail initMeshData = lstMeshData[i + 1];
						if(initMeshData.isLodData)
						{
							i ++;
							CMeshData lowMeshData = initMeshData.meshData;
							meshData.lowMeshData = lowMeshData;
						}
					}

					Data.GetInstance().chunkHighResMeshDataMeanager.AddInitMeshData(mappos, meshData);
				}
			}
		}
        /// <summary>
        /// 加载指定 PlayModeData 中的 区块和
        /// </summary>
        /// <param name="playModeData"></param>
		private void LoadALLMeshDataForPlayMode(VoxelMapPlayModeData playModeData)
		{
			// Initial mesh data is paired exactly as in loadInitMeshDataForPlayMode.
			if(playModeData.initMeshDataInfo != null)
			{
				var lstMeshData = playModeData.initMeshDataInfo.lstMeshData;
				for(int i = 0, count = lstMeshData.Count; i < count; i++)
				{
					InitMeshDataInfoDetail initMeshDataInfoDetail = lstMeshData[i];
				    CChunkMashDataManager.MAPPOSITION mappos = (CChunkMashDataManager.MAPPOSITION)initMeshDataInfoDetail.initMeshPositon;
					CMeshData meshData = initMeshDataInfoDetail.meshData;
					if(i + 1 < count)
					{
						InitMeshDataInfoDetail initMeshData = lstMeshData[i + 1];
						if(initMeshData.isLodData)
						{
							i ++;
							CMeshData lowMeshData = initMeshData.meshData;
							meshData.lowMeshData = lowMeshData;
						}
					}

					Data.GetInstance().chunkHighResMeshDataMeanager.AddInitMeshData(mappos, meshData);
				}
			}

			if(playModeData.highMeshDataInfo!=null)
            {
                // The minimum and maximum start at zero, so the resulting chunk bounds always
                // include chunk (0,0,0). Example: positions (2,1,3) and (5,1,4) give bounds
                // (0,0,0)..(5,1,4).
                Vector3i minPos = Vector3i.zero;
                Vector3i maxPos = Vector3i.zero;
                List<Vector3i> chunkPosList = new List<Vector3i>();

                foreach (CMeshData meshData in playModeData.highMeshDataInfo)
                {
                    Data.GetInstance().chunkHighResMeshDataMeanager.AddMeshData(meshData.vect3iPosition, meshData);
                    chunkPosList.Add(meshData.vect3iPosition);
                    maxPos.x = System.Math.Max(meshData.vect3iPosition.x, maxPos.x);
                    maxPos.y = System.Math.Max(meshData.vect3iPosition.y, maxPos.y);
                    maxPos.z = System.Math.Max(meshData.vect3iPosition.z, maxPos.z);

                    minPos.x = System.Math.Min(meshData.vect3iPosition.x, minPos.x);
                    minPos.y = System.Math.Min(meshData.vect3iPosition.y, minPos.y);
                    minPos.z = System.Math.Min(meshData.vect3iPosition.z, minPos.z);
                }

                // Chunks are registered from the high mesh positions, and the bounds then limit
                // which display columns ProcessChunkMatrix shows.
                LoadChunkDataForPlayMode(chunkPosList);
                _voxelMap.RealChunkBounds.max = maxPos;
                _voxelMap.RealChunkBounds.min = minPos;
                Vector3i chunkLength = maxPos - minPos + Vector3i.one;
                // The real world size counts four world units per chunk on each axis.
                _realMapWorldSize.x = chunkLength.x * 4;
                _realMapWorldSize.y = chunkLength.y * 4;
                _realMapWorldSize.z = chunkLength.z * 4;
            }
          
           // 运行模式 可以看到特别远 都是表面运行模式
			if(playModeData.lowMeshDataInfo != null)
			{
				// Low meshes are attached to the mesh data already stored at the same position.
				foreach(var item in playModeData.lowMeshDataInfo)
				{
					Data.GetInstance().chunkHighResMeshDataMeanager.GetMeshData(item.vect3iPosition, false).lowMeshData = item;
				}
			}
        }

		private void SetChunkData(Vector3i chunkPos)
		{
			// Created without data initialization; flagged, shown on non-windowed maps and queued
			// for the immediate build.
			Chunk chunk = _voxelMap.GetCreate(chunkPos, false);
			chunk.isHasVertex = true;
			chunk.isEdited = true;
			if(_needProcessMap == false)
				chunk.IsChunkShow = true;
			_immediatelyBuildChunks.Add(chunkPos);
		}

		private void SetChunkData(Vector3i chunkPos, ChunkInfo chunkInfo)
		{
			Chunk chunk = _voxelMap.GetCreate(chunkPos, false);
            if (chunk == null)
                return;
			chunk.isHasVertex = true;
			chunkInfo.CopyDataToChunkData(chunk.chunkData);
			chunk.isEdited = true;
			// Marking the data initialized stops GetChunk from reinitializing it and overwriting
			// the copied blocks.
			chunk.isInitChunkData = true;
			if(_needProcessMap == false)
				chunk.IsChunkShow = true;
			_immediatelyBuildChunks.Add(chunkPos);
		}

		void OnDrawGizmos()
		{
			// Draws three wire boxes 20 high: green for the display area around the snapped
			// centre, red for the peripheral matrix, and yellow for the whole map at the origin.
			if(IsShowDebug)
			{
				// 缓冲替换区域可能最难确定
				Gizmos.color = Color.green;
				float halfDisplaySize = _displayAreaXZSize / 2;
				Vector3 centerPos = Vector3.zero;
				centerPos.x = Mathf.FloorToInt(TerrainCenterPos.x / VoxelMap.ChunkSize.x) * VoxelMap.ChunkSize.x;
				centerPos.z = Mathf.FloorToInt(TerrainCenterPos.z / VoxelMap.ChunkSize.x) * VoxelMap.ChunkSize.x;
				Vector3 minPos = centerPos - new Vector3(halfDisplaySize, 0, halfDisplaySize);
				Vector3 maxPos = centerPos + new Vector3(halfDisplaySize, 0, halfDisplaySize);
				Vector3 center = (minPos + maxPos)/2;
				Vector3 size = maxPos - minPos;
				size.y = 20;
				Gizmos.DrawWireCube(center, size);

				Vector3i chunkPosMin = new Vector3i(_displayChunks.offsetX, 0, _displayChunks.offsetZ);
				Vector3i chunkPosMax = new Vector3i(_displayChunks.offsetX + _displayChunks.sizeX, 0, _displayChunks.offsetZ + _displayChunks.sizeZ);
				Gizmos.color = Color.red;
				minPos = VoxelMap.ChunkPosToWorldPos(chunkPosMin)  ;
				maxPos = VoxelMap.ChunkPosToWorldPos(chunkPosMax) ;
				var temPos = ( minPos + maxPos)/2 ;
				size = maxPos - minPos;
				size.y = 20;
				Gizmos.DrawWireCube(temPos, size);
				Gizmos.color = Color.yellow;
				center = Vector3.zero;
				size = _mapWorldSize;
				size.y = 20;
				Gizmos.DrawWireCube(center, size);
			}
		}

		private void ProcessMap()
		{
			if(_voxelMap != null)
			{
				bool isCanDoOtherThing = true;
				
				// The window is rebuilt only when it has moved. If that took longer than
				// _AllQueueProcessTime, queue collection is skipped this frame and
				// _isMatrixChanged carries over.
				if(_needProcessMap && MatrixChanged() == true)
				{
					CalculteEditableChunkRange();
					float startTime = Time.realtimeSinceStartup;
					ProcessChunkMatrix();
					if(_AllQueueProcessTime - (Time.realtimeSinceStartup - startTime) < 0)
					{
						isCanDoOtherThing = false;
					}
					_isMatrixChanged = true;					
				}
				if(isCanDoOtherThing)
				{
					List<ActQueue> actQueue = null;
					if(_MapRunTimeMode == RuntimeMode.Edit )
					{
						actQueue = CollectQueueForEditMode(_isMatrixChanged);
					}
					else if(_MapRunTimeMode == RuntimeMode.Play)
					{
						actQueue = CollectQueueForPlayMode(_isMatrixChanged);
					}
					
					if(actQueue != null && actQueue.Count > 0)
					{
						_updateMgr.Process(actQueue);
					}
					// Reset only after a collection has run.
					_isMatrixChanged = false;
				}
			}
		}

		void Update()
		{
			if (_MainCamera != null)
			{
				// ViewPos follows the main camera every frame, so a camera switch keeps driving
				// the terrain centre.
				ViewPos = _MainCamera.transform.position; //每帧 同步当前视角摄像机到 体素地形 这样可以支持 相机切换后 viewpos 不会 被抹掉 继续 让 viewpos 成为世界坐标的第一视角
			}
			// A frame right after an immediate build skips the queued work.
			if(_isBuildChunk == false && _voxelMap != null)
			{
				ProcessMap();
			}
			else
			{
				_isBuildChunk = false;
			}

			UpdateDecorations(false);

            // Shore updates run only in edit mode with the ocean shown. Columns are refreshed one
            // at a time until the time budget runs out.
            if (_IsShowOcean && _MapRunTimeMode == RuntimeMode.Edit)
            {
                if (_autoShoreMask != null)
                {
                    bool isNeedUpdateSahore = false;
                    float startTime = Time.realtimeSinceStartup;
                    while (needUpdateShoreChunks.Count > 0)
                    {
                        isNeedUpdateSahore = true;
                        var enumerator = needUpdateShoreChunks.GetEnumerator();
                        if (enumerator.MoveNext())
                        {
                            UpdateShoreDataFromVoxelTerrain(enumerator.Current);
                            needUpdateShoreChunks.Remove(enumerator.Current);
                        }
                        if (_AllQueueProcessTime - (Time.realtimeSinceStartup - startTime) < 0)
                        {
                            break;
                        }
                    }

                    // The accumulated columns go to the shore mask only when the work set has
                    // fully drained, and the list is then cleared.
                    if (isNeedUpdateSahore && needUpdateShoreChunks.Count == 0)
                    {
                        _autoShoreMask.UpdateData(lstNeedUpdateShoreChunks);
                        lstNeedUpdateShoreChunks.Clear();
                    }

                }
            }

            if (AreaWaterManager._Instance.HasAreaWater())
            {
                // Area water edge blending depends on depth render texture support. When
                // supported, the main camera is also asked for a depth texture.
                if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth))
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
                        Camera.main.depthTextureMode |= DepthTextureMode.Depth;
                    }
                }
                AreaWaterManager._Instance.Update();
            }
        }


        public void UpdateFarMesh()
        {
            // Does nothing before CreateFarMesh has run.
            if(_farMeshRectMgr != null)
            {
                _farMeshRectMgr.UpdateFarMeshImmediately();
            }
        }

        /// <summary>
		/// 设置自动生成地貌的相关数据
		/// </summary>
		/// <param name="blockPosX">方块坐标X</param>
		/// <param name="blockPosZ">方块坐标Z</param>
		/// <param name="voxelHeight">体素高度 地形 /方块 高度</param>
		/// <param name="textureIndex">最大权重的纹理索引</param>
		/// <param name="blendFactorArray">纹理权重数组</param>
		private void SetBlockAlongYAxis(int blockPosX, int blockPosZ, float voxelHeight, int textureIndex, byte[] blendFactorArray, bool resetUnusedBlocks)
		{
			// Fills the column from block y 0 (not MinBY) up to MaxBY with value = y/MaxBY −
			// height, clamped to ±1. Example with MaxBY 63 and height 0.5: y 20 gives -0.18, so
			// solid; y 31 gives -0.008, so near the surface; y 40 gives 0.135, so cleared.
			for(int blockPosY = 0; blockPosY <= MaxBY; blockPosY++)
			{
				Vector3i chunkPos = VoxelMap.BlockPosToChunkPos(blockPosX, blockPosY, blockPosZ);
				Vector3i localBlockPos = VoxelMap.BlockPosToLocalBlockPos(blockPosX, blockPosY, blockPosZ);
				Chunk chunk = GetChunk(chunkPos, false);
				float value = Mathf.Clamp((float)blockPosY / MaxBY - voxelHeight, -1f, 1f);
				byte[] blendfactors = blendFactorArray;
				int blockTextureIndex = textureIndex;

                // Values within 0.02 of the surface keep their fraction. Columns on the map border
                // are forced to exactly 0.
                if (Mathf.Abs(value) <= 0.02f)
                {
                    if (blockPosX == MinBX || blockPosX == MaxBX || blockPosZ == MinBZ || blockPosZ == MaxBZ)
                    {
                        value = 0f;
                    }
                }
                else
				{
					// Below the surface, border columns get 0 and inner columns get -1. Either way
					// texture 0 is used and blend factors are dropped.
					if (value < 0)
					{
						if(blockPosX == MinBX || blockPosX == MaxBX || blockPosZ == MinBZ || blockPosZ == MaxBZ)
						{
							value = 0;
                            blockTextureIndex = 0;
							blendfactors = null;
						}
						else
						{
							value = -1;
							blockTextureIndex = 0;
							blendfactors = null;
						}
					}
					else
					{
						// Above the surface, blocks in existing chunks are cleared and dirtied.
						// When the chunk does not exist and resetUnusedBlocks is false, the rest
						// of the column is left untouched.
						if(chunk != null)
						{
							bool isEdited = chunk.chunkData.SetBlockNull(localBlockPos);
							if(isEdited == true)
								SetDirtyChunkByLocalBlockPos(chunk, localBlockPos);
						}
						else
						{
							if(resetUnusedBlocks == false)
								break;
						}
						continue;
					}
				}
				
                
                // Solid and surface blocks create their chunk on demand.
                if (chunk == null)
                {
                    chunk = GetChunk(chunkPos, true);
                    if (chunk == null)
                    {
                        continue;
                    }
                }
				// The blend-factor overload is used only when the height map supplied weights.
				if(blendfactors == null)
					chunk.chunkData.UpdateBlock(localBlockPos, value, blockTextureIndex);
				else
					chunk.chunkData.UpdateBlock(localBlockPos, value, blockTextureIndex, blendfactors);

				SetDirtyChunkByLocalBlockPos(chunk, localBlockPos);
			}
		}
		
        public override Vector3? GetFireTarget_ByDecorationPos(Vector3 pos)
        {
            // Returns the position snapped to the terrain surface height, or null when no vertex
            // is found.
            if(CalculateVertices(ref pos))
                return pos;
            else
                return null;
        }

	    /// <summary>
	    /// Returns a block count rather than a chunk index.
	    /// </summary>
	    public override int GetMaxCY() { return MaxCY * VoxelMap.BlockNumPerAxisInAChunk; }

	    internal override bool LoadMapFile(Stream stream, string extension, RuntimeMode mode, Action<Action> onMeshCreated = null, OceanConfig oceanConfig = null, List<AreaWaterConfig> listAreaConfig = null)
		{
			// Same mode-to-type mapping as LoadFile, with progress reports and false on unreadable
			// data.
			var type = SerializType.All;
			if (mode == RuntimeMode.Play)
			{
				type = SerializType.PlayMode;
			}
			else if (mode == RuntimeMode.Edit)
			{
				type = SerializType.EditMode;
			}

			LoadTerrainEvent?.OnProgress(0.35f);
			var serializer = new VoxelMapSerializer();
			var fileData = serializer.UnSerialize(stream,extension, type);
			
			LoadTerrainEvent?.OnProgress(0.4f);
			if (fileData == null)
			{
				return false;
			}

			LoadMapData(fileData, mode, onMeshCreated, oceanConfig, listAreaConfig);
			return true;
		}
		public override void SaveToFile(string strMapFileName, string strConfigFileName, string strRootPath)
		{
			var serializer = new VoxelMapSerializer();
			// The serializer writes the map file and config file under the root path.
			serializer.Serialize(strMapFileName, strConfigFileName, strRootPath);
		}

        public override bool CheckIsGroove(Vector3 hitPos, ref Vector3i blockPos)
        {
            // The direction from the block toward the viewer's block is flattened to the block's
            // height and reduced to signs. Example: viewer block (10,5,3) and block (4,2,3) give
            // (6,0,0), so the side block is (5,2,3).
            Vector3i targetBlockPos1 = VoxelMap.WorldPosToBlockPosFloor(ViewPos);
            Vector3i movePos = GetNormalizedPos((Vector3)(targetBlockPos1 - Vector3i.up * (targetBlockPos1.y-blockPos.y) - blockPos));
            Vector3i sidePos = new Vector3i(blockPos.x, blockPos.y, blockPos.z) + movePos;
            var chunk = VoxelMap.BlockPosToChunkPos(sidePos);
            var localPos = VoxelMap.BlockPosToLocalBlockPos(sidePos);
            float sideBlock = GetBlockIsoValueNotCreate(chunk, localPos);
            Vector3 sideVetor = new Vector3();
            // A side block with a negative iso value, inside the terrain, means no groove.
            if (sideBlock < 0)
            {
                return false;
            }
            // With a vertex normal, a groove needs the normal to be at least GrooveAngle away from
            // both up and down. A side block without a vertex counts as a groove.
            if (GetBlockVetrexNormal(chunk, localPos, ref sideVetor))
            {
                if (Vector3.Angle(sideVetor, Vector3.up) >= GrooveAngle &&
                    Vector3.Angle(sideVetor, Vector3.up * -1f) >= GrooveAngle) return true;
                else
                {
                    return false;
                }
            }

            return true;
        }

	    /// <summary>
	    /// 根据碰撞法线 确定贴线位置
	    /// </summary>
	    /// <param name="direction"></param>
	    /// <returns></returns>
	    private Vector3i GetNormalizedPos(Vector3 direction)
	    {
		    // Only the signs of x and z are kept; y stays 0.
		    Vector3i position = Vector3i.zero;
		    if (direction.x < 0)
		    {
			    position.x = -1;
		    }
		    else  if (direction.x > 0)
		    {
			    position.x = 1;
		    }
		    if (direction.z < 0)
		    {
			    position.z = -1;
		    }
		    else if (direction.z > 0)
		    {
			    position.z = 1;
		    }
		    return position;
	    }
        /// <summary>
		/// 比较x值
		/// -1 小于
		///  0 有交集
		/// +1 大于
		/// </summary>
        public override int CompareXRangeWith(int x)
		{
			// Values equal to the boundary count as outside: x == MinBX gives -1 and x == MaxBX
			// gives 1.
			if(x <= MinBX)
				return -1;
			if(x >= MaxBX)
				return 1;
			return 0;
		}

		/// <summary>
		/// 比较z值
		/// -1 小于
		///  0 有交集
		/// +1 大于
		/// </summary>
		public override int CompareZRangeWith(int z)
		{
			if(z <= MinBZ)
				return -1;
			if(z >= MaxBZ)
				return 1;
			return 0;
		}

		public override bool IsOutOfXZRange(Vector3i pos)
		{
			// Unlike the compare methods, both boundaries count as inside here.
			if( pos.x < MinBX || pos.x > MaxBX || pos.z < MinBZ || pos.z > MaxBZ )
			{
				return true;
			}
			return false;
		}

		public override  float GetUnit()
		{
			// Unit and precision both equal the block size.
			return VoxelMap.BlockSize;
		}

		public override float GetCurPrecison()
		{
			return VoxelMap.BlockSize;
		}

		public override bool CalculateVertices(ref Vector3 Vertices)
		{
			List<Vector3> tmpVertices = new List<Vector3>();
			Vector3i pos = VoxelMap.WorldPosToBlockPosFloor(Vertices);
			Vector3i localBlockPos = VoxelMap.BlockPosToLocalBlockPos(pos);
			Vector3i chunkpos = VoxelMap.BlockPosToChunkPos(pos);
			Vector3 vertex = Vector3.zero;
			// Uses the vertex of the block containing the point when there is one, keeping the
			// point's X and Z.
			if (GetBlockVertexPos(chunkpos, localBlockPos, ref vertex))
			{
				Vertices = new Vector3(Vertices.x, vertex.y, Vertices.z);
				return true;
			}

			// This lookup, like those in the scans, creates chunks that are missing.
			float value = GetBlockIsoValue(chunkpos, localBlockPos);
			int minY = MinBY;
			int maxY = MaxBY;
			// From a positive block, the scan moves down until it finds a negative block with a
			// vertex; negative blocks without a vertex are passed over. It returns false below
			// MinBY.
			if (value > 0)
			{
                //从上往下 向下搜索
                for (int i = 1; ; i++)
				{
					if ((pos.y - i) < minY)
						return false;
                    Vector3i pos1 = new Vector3i(pos.x, pos.y - i, pos.z);
                    Vector3i localBlockPos1 = VoxelMap.BlockPosToLocalBlockPos(pos1);
					Vector3i chunkpos1 = VoxelMap.BlockPosToChunkPos(pos1);
					float pValue = GetBlockIsoValue(chunkpos1, localBlockPos1);
					//进入地形
					if (pValue < 0)
					{
						if (GetBlockVertexPos(chunkpos1, localBlockPos1, ref vertex))
						{
							Vertices = new Vector3(Vertices.x, vertex.y, Vertices.z);
							return true;
						}
					}
				}
            }
            //从下向上 向上搜索
            else
			{
				// From a non-positive block, the scan starts three blocks lower and moves up. At
				// the first non-negative block it tries the vertex of the block just below, and it
				// returns false above MaxBY.
				for (int i = -3; ; i++)
				{
					if ((pos.y + i) > maxY)
						return false;
                    Vector3i pos1 = new Vector3i(pos.x, pos.y + i, pos.z);
                    Vector3i localBlockPos1 = VoxelMap.BlockPosToLocalBlockPos(pos1);
					Vector3i chunkpos1 = VoxelMap.BlockPosToChunkPos(pos1);
					float pValue = GetBlockIsoValue(chunkpos1, localBlockPos1);
					//走出地形 向上 然后拿之前的点 碰撞得到下一个升高的点
					if (pValue >= 0)
					{
						Vector3i pos0 = new Vector3i(pos.x, pos.y + i - 1, pos.z);
						Vector3i localBlockPos0 = VoxelMap.BlockPosToLocalBlockPos(pos0);
						Vector3i chunkpos0 = VoxelMap.BlockPosToChunkPos(pos0);
						if (GetBlockVertexPos(chunkpos0, localBlockPos0, ref vertex))
						{
							Vertices = new Vector3(Vertices.x, vertex.y, Vertices.z);
							return true;
						}
					}
				}
			}
		}

        /// <summary>
        /// Always returns true. The ref values stay unchanged when the chunk or mesh is missing.
        /// </summary>
        public override bool GetTextureIdListByWorldPos(Vector3 worldPos, ref List<int> texIdList, ref int textureIndex)
        {
            Vector3i pos = VoxelMap.WorldPosToBlockPosFloor(worldPos);
            Vector3i chunkpos = VoxelMap.BlockPosToChunkPos(pos);
            Vector3i localBlockPos = VoxelMap.BlockPosToLocalBlockPos(pos);
            GetBlockTextureIndexList(chunkpos, localBlockPos, ref texIdList, ref textureIndex);

            return true;
        }

   


        public override bool GetTextureIdByWorldPos(Vector3 worldPos, ref int texId)
        {
            Vector3i pos = VoxelMap.WorldPosToBlockPosFloor(worldPos);
            Vector3i chunkpos = VoxelMap.BlockPosToChunkPos(pos);
            Vector3i localBlockPos = VoxelMap.BlockPosToLocalBlockPos(pos);
            GetBlockTextureIndex(chunkpos, localBlockPos, ref texId);
            return true;
        }



		#region autocreate terrain
		public override void ChangeFromHeightMap(AutoCreatedTerrainData autoCreatedTerrainData, bool resetUnusedBlocks = false, ChangeFromHeightMapFinsih FinsihCallBack = null)
		{
			// Stores the callback that CollectQueueForEditMode fires once the low mesh work is
			// done.
			ChangeFromHeightMapFinsihDo = FinsihCallBack;

			bool limitDecorationNumber = bNoLimit;
			bNoLimit = true;

			// Height data is sampled by normalized rates. Example: with MinBX -32 and MaxBX 31,
			// the width is 63, so block 31 gives 63/63 = 1.
			float mapBlockWidth = MaxBX - MinBX;
			float mapBlockHeight = MaxBZ - MinBZ;

			for(int chunkPosX = _minCX; chunkPosX <= _maxCX; chunkPosX++)
			{
				for(int chunkPosZ = _minCZ; chunkPosZ <= _maxCZ; chunkPosZ++)
				{
					for(int localBlockPosX = 0; localBlockPosX < VoxelMap.BlockNumPerAxisInAChunk; localBlockPosX++)
					{
						for(int localBlockPosZ = 0; localBlockPosZ < VoxelMap.BlockNumPerAxisInAChunk; localBlockPosZ++)
						{
							int blockPosX = chunkPosX * VoxelMap.BlockNumPerAxisInAChunk + localBlockPosX;
							int blockPosZ = chunkPosZ * VoxelMap.BlockNumPerAxisInAChunk + localBlockPosZ;
							int blockIndexX = blockPosX - MinBX;
							int blockIndexZ = blockPosZ - MinBZ;

							float xRate = blockIndexX / mapBlockWidth;
							float zRate = blockIndexZ / mapBlockHeight;

							float voxelHeight = Mathf.Clamp(autoCreatedTerrainData.GetHeight(xRate, zRate), 0, 1);

							byte[] blendFactorArray = null;
							var texWeights = autoCreatedTerrainData.GetBlendFactorList(xRate, zRate);
							int textureIndex = 0;
							// Same highest-positive-weight selection as the coroutine, after
							// copying the list into an array.
							if(texWeights != null && texWeights.Count > 0)
							{
								blendFactorArray = texWeights.ToArray();
								textureIndex = blendFactorArray.Length - 1;
								for(; textureIndex > 0; textureIndex--)
								{
									if(blendFactorArray[textureIndex] > 0)
										break;
								}
							}

							SetBlockAlongYAxis(blockPosX, blockPosZ, voxelHeight, textureIndex, blendFactorArray, resetUnusedBlocks);

							// 装饰物边界不保留
							if(blockPosX <= MinBX+1 || blockPosX >= MaxBX-1 || blockPosZ <= MinBZ+1 || blockPosZ >= MaxBZ-1)
								continue;

							// Unlike the coroutine, this places at most one plant per block,
							// scaled by plant.GetScale.
							var plant = autoCreatedTerrainData.GetPlant(xRate, zRate);
							if (plant != null)
							{
								Vector3 offset = new Vector3(UnityEngine.Random.value, 0, UnityEngine.Random.value);
								float blockHeight = Mathf.Clamp(autoCreatedTerrainData.GetHeight((blockIndexX + offset.x) / mapBlockWidth, (blockIndexZ + offset.z) / mapBlockHeight), 0, 1);
								int blockPosY = Mathf.FloorToInt(blockHeight * MaxBY);
								offset.y = blockHeight * MaxBY - blockPosY;
								DecorationPlaceInfo info = new DecorationPlaceInfo();
								info.Position = VoxelMap.BlockPosToWorldPos(new Vector3i(blockPosX, blockPosY, blockPosZ)) + offset * VoxelMap.BlockSize;
								float scale = plant.GetScale();
								info.Scale = new Vector3(scale, scale, scale);
								float angle = UnityEngine.Random.value * 720f - 360f;
								Quaternion rotate = Quaternion.identity;
								rotate.eulerAngles = new Vector3(0f, angle, 0f);
								if (plant.ParallelToHitNormal)
								{
									Vector3 normal = autoCreatedTerrainData.GetNormal(xRate, zRate);
									info.Rotate = Quaternion.FromToRotation(Vector3.up, normal) * rotate;
									info.RaycastDirection = -normal;
								}
								else
								{
									info.Rotate = rotate;
									info.RaycastDirection = -Vector3.up;
								}
									
								AddDecorationByAutoCreate(info, plant.Guid, plant.DecorationGameObject, false, true);
							}

							
						}
					}

				}
			}

			bNoLimit = limitDecorationNumber;

			// Builds the queued chunks and refreshes the far mesh immediately instead of spreading
			// the work over frames.
			UpdateVoxelMap();
			UpdateFarMesh();


			UpdateDecorationsAfterAutoCreate();
		}

		public override bool TryGetHeight(Vector2 xz, out float height)
		{
			// Points outside the XZ span of the block extents return false with a NaN height.
			Vector3 worldMin = VoxelMap.BlockPosToWorldPos(new Vector3i(MinBX, MinBY, MinBZ));
			Vector3 worldMax = VoxelMap.BlockPosToWorldPos(new Vector3i(MaxBX, MaxBY, MaxBZ));
			if(xz.x < worldMin.x || xz.x > worldMax.x || xz.y < worldMin.z || xz.y > worldMax.z)
			{
				height = float.NaN;
				return false;
			}

			// Edit mode, or play mode with the mesh manager disabled, raycasts down from the top
			// of the map over the full height plus 100 against the voxel terrain layer.
			if(_MapRunTimeMode == RuntimeMode.Edit || !Data.GetInstance().chunkHighResMeshDataMeanager.IsEnable)
			{
				Ray ray = new Ray(new Vector3(xz.x, worldMax.y, xz.y), Vector3.down);
				float rayRange = worldMax.y - worldMin.y + 100;
				RaycastHit rayInfo;
				if (Physics.Raycast(ray.origin, ray.direction, out rayInfo, rayRange, LayerManager.Instance.GetMask(TerrainLayer.VoxelTerrain_Map)))
				{
					height = rayInfo.point.y;
					return true;
				}
			}
			else if(_MapRunTimeMode == RuntimeMode.Play)
			{
                // Only the chunk X and Z of the point are used; Y is taken at 0.
                Vector3i voxelPos = VoxelMap.BlockPosToChunkPos(VoxelMap.WorldPosToBlockPosFloor(new Vector3(xz.x, 0, xz.y)));
				// Every triangle in the 3x3 block of chunk columns is tested, because triangles on
				// a column edge can belong to the neighbouring column.
				Vector3? highestPos = null;
				//列上所有区块的三角形都找（区块边上的三角形在相邻列），取点所在的最高三角形上的高度
				for(int x = voxelPos.x - 1; x <= voxelPos.x + 1; x++)
				{
					for(int z = voxelPos.z - 1; z <= voxelPos.z + 1; z++)
					{
						foreach(var meshData in Data.GetInstance().chunkHighResMeshDataMeanager.GetMeshDataByXZ(new Vector2i(x, z), false))
						{
							var verts = meshData.meshVertices;
							var tris = meshData.meshTrianges;
							for(int i = 0; i + 2 < tris.Count; i += 3)
							{
								Vector3 a = verts[tris[i]], b = verts[tris[i + 1]], c = verts[tris[i + 2]];
								// Barycentric weights in the XZ plane. Example: a(0,0), b(1,0),
								// c(0,1) give d = 1, and point (0.25,0.25) gives u 0.5, v 0.25 and
								// 0.25 for c.
								float d = (b.z - c.z) * (a.x - c.x) + (c.x - b.x) * (a.z - c.z);
								float u = ((b.z - c.z) * (xz.x - c.x) + (c.x - b.x) * (xz.y - c.z)) / d;
								float v = ((c.z - a.z) * (xz.x - c.x) + (a.x - c.x) * (xz.y - c.z)) / d;
								// The small tolerance counts points on an edge as inside. The
								// highest interpolated height wins.
								if(u > -0.0001f && v > -0.0001f && u + v < 1.0001f)
								{
									var pos = new Vector3(xz.x, u * a.y + v * b.y + (1 - u - v) * c.y, xz.y);
									if(!highestPos.HasValue || pos.y>highestPos.Value.y)
									{
										highestPos = pos;
									}
								}
							}
						}
					}
				}

				if(highestPos.HasValue)
				{
					// Mesh positions are local to this transform, so the result is converted to
					// world space.
					var worldPos = transform.TransformPoint(highestPos.Value);
					height = worldPos.y;
					return true;
				}

			}

			height = float.NaN;
			return false;
		}

		public override bool TryGetMaxHeight(out Vector3 worldPos)
		{
			worldPos = Vector3.zero;
			worldPos.y = -100;
			// Edit mode logs a message and returns false.
			if(_MapRunTimeMode == RuntimeMode.Edit)
			{
				Debug.Log("体素地形编辑模式暂不支持该接口");
				return false;
			}
			else
			{
                Vector3 resultPos = worldPos;
				for(int x = MinCX; x <= MaxCX; x++)
				{
					for(int z = MinCZ; z <= MaxCZ; z++)
					{
						var meshDataList = Data.GetInstance().chunkHighResMeshDataMeanager.GetMeshDataByXZ(new Vector2i(x, z), false);
						//网格数据管理关闭时（旧地图的运行模式）取区块自己的网格
						for(int y = MinCY; y <= MaxCY && !Data.GetInstance().chunkHighResMeshDataMeanager.IsEnable; y++)
						{
							Chunk chunk = GetChunk(new Vector3i(x, y, z), false);
							if(chunk != null && chunk.Mesh != null)
								meshDataList.Add(CMeshDataObjectCreator.Create(new Vector3i(x, y, z), chunk.Mesh));
						}
						// For each column, only the mesh data with the highest chunk Y is searched
						// for the highest vertex.
						CMeshData highestMeshData = null;
						foreach(var meshData in meshDataList)
						{
							if(highestMeshData == null || meshData.vect3iPosition.y > highestMeshData.vect3iPosition.y)
							{
								highestMeshData = meshData;
							}
						}
						if(highestMeshData != null)
						{
							foreach(var pos in highestMeshData.meshVertices)
							{
								if(pos.y > resultPos.y)
									resultPos = pos;
							}
						}
					}
				}
				// Returns true even when nothing was found; the result is then the transformed
				// point (0,-100,0).
				worldPos = transform.TransformPoint(resultPos);
				return true;
			}
		}
        
        public override void CreateTerraMapByFillMap(int longSize, int wideSize, int heightSize, List<FillAreaInfo> m_list, uint uTerraTextureID)
        {
            int nNum = m_list.Count;
            int nTotalBlock = 0;
            int nPercent = 0;
            int nBottomPos = 0;
            for (int i = 0; i < nNum; i++)
            {
                // nPercent is the span of the first entry, and every entry's texture is applied.
                // The last entry sets the block count and bottom position. Example:
                // [(0,30),(30,100)] at height 64 gives nPercent 30, a total of 70*64/50 = 89 and a
                // bottom of -64.
                if (i == 0) {
                    nPercent = m_list[0].nEndPercent - m_list[0].nPercent;
                }
                uint uTextureId = m_list[i].uTexId;
                MaterialMgr.Instance.ApplyTextureByID(uTextureId);
                if (i == (nNum - 1)) {
                    nTotalBlock = (m_list[i].nEndPercent - nPercent) * heightSize;
                    nTotalBlock = nTotalBlock / 50;
                    nBottomPos = GetBlockPosByPercent(m_list[i].nEndPercent, heightSize);
                }
            }

            // 89 becomes 88, so nEndBottomPos = -64 + 44 = -20, and the map is created with blocks
            // of 0.5.
            nTotalBlock = ChangeNumTo4n(nTotalBlock);
            GetBlockBottomPosByPercent(nTotalBlock, heightSize);
            int nEndBottomPos = nBottomPos + nTotalBlock / 2;
            CreateVoxelMapNoUpdate(wideSize, heightSize, 0.5f, nTotalBlock, nEndBottomPos);

            // Each entry paints its material band before a single init update builds everything.
            for (int i = 0; i < nNum; i++)
            {
                SetAreaMat(m_list[i], heightSize,longSize,wideSize,nEndBottomPos);
            }
            UpdateVoxelMap(false, true);
        }
        private int GetBlockPosByPercent(int nPer,int height)
        {
            // Converts a percentage of the height into a position relative to the middle and
            // doubles it. Example at height 64: 25% gives 2*(32-16) = 32, 75% gives -32 and 50%
            // gives 0.
            int nTotalNum = nPer * height / 100;
            int nFinalValue = -1;
            if (nTotalNum > height / 2)
            {
                nFinalValue = -(nTotalNum - height / 2);
            }
            else {
                nFinalValue = height / 2 - nTotalNum;
            }
            nFinalValue = nFinalValue * 2;
            return nFinalValue;
        }

        private int GetBlockBottomPosByPercent(int nTotalBlock,int height)
        {
            float nStep = (height / 0.5f);
            int nBottom = -(height/2);
            int nRestNum = nTotalBlock / nBottom;
            int nFinalNum = nRestNum * nBottom;
            return nFinalNum;
        }

        private int ChangeNumTo4n(int nNum)
        {
            // Remainder 1 rounds down and remainder 3 rounds up, while remainder 2 is kept.
            // Example: 89→88, 91→92, 90→90.
            int nMasterRes = nNum % 4;
            int nFinalTotal;
            switch (nMasterRes)
            {
                case 0:
                    nFinalTotal = nNum;
                    break;
                case 1:
                    nFinalTotal = nNum - 1;
                    break;
                case 2 :
                    nFinalTotal = nNum;
                    break;
                case 3:
                    nFinalTotal= nNum + 1;
                    break;
                default:
                    nFinalTotal = nNum;
                    break;
            }
            return nFinalTotal;
        }
        private void SetAreaMat(FillAreaInfo info,int heightSize, int longSize, int wideSize, int nOffer)
        {
            // The block count is the start percentage times height over 50. Example: 30% at height
            // 64 gives 38 blocks.
            int nTextureIndex = MaterialMgr.Instance.GetTextureIndexByTextureID(info.uTexId);
            int nTotalBlock = info.nPercent* heightSize / 50;
            int nEndBlock = info.nEndPercent * heightSize / 100;
            int nEndBottomPos = GetBlockPosByPercent(info.nEndPercent,heightSize);
            int nWideSize = wideSize;
            int nLongSize = longSize;
            // Fills a box from -wideSize..wideSize in x and -longSize..longSize in z, starting at
            // the end-percent position and going up by the block count.
            for (int i = -nWideSize; i <= nWideSize; i++)
            {
                for (int j = -nLongSize; j <= nLongSize; j++)
                {
                    for (int y = nEndBottomPos; y <= nEndBottomPos + nTotalBlock; y++)
                    {
                        Vector3i pos = new Vector3i(i, y, j);
                        Vector3i chunkPos = VoxelMap.BlockPosToChunkPos(pos);
                        Vector3i blockPos = VoxelMap.BlockPosToLocalBlockPos(pos);
                        // Both writes go through the global VoxelTerrain instance, and the blend
                        // write dirties the chunk for the later build.
                        TerrainMap.GetInstance<VoxelTerrain>().SetBlockMaterialMat(chunkPos, blockPos, nTextureIndex, true);
                        TerrainMap.GetInstance<VoxelTerrain>().AddBlockBlendFactor(chunkPos, blockPos, nTextureIndex, 1f);
                    }
                }
            }
        }

		public override Vector3i GetAutoCreateDataSize()
		{
			// Inclusive block counts in X and Z. Y counts blocks 0..MaxBY, the range
			// SetBlockAlongYAxis fills.
			int dataSizeX = MaxBX - MinBX + 1;
			int dataSizeZ = MaxBZ - MinBZ + 1;
			return new Vector3i(dataSizeX, MaxBY + 1, dataSizeZ);
		}

		public override Vector3 TransPosInTerrain(Vector3 worldPos)
		{
			// Clamps each axis to half the block extents using integer division. Example: MinBX
			// -32 and MaxBX 31 give -16..15.
			float x = AdjustMinMax(worldPos.x, MinBX / 2, MaxBX /2);
			float y = AdjustMinMax(worldPos.y, MinBY / 2 , MaxBY / 2  );

			float z = AdjustMinMax(worldPos.z, MinBZ/2, MaxBZ/2);
			Vector3 newPos = new Vector3(x, y, z);
			return newPos;
		}

		private float AdjustMinMax(float nCur, float nMin, float nMax)
        {
			if (nCur < nMin)
			{
				return nMin;
			}
			if (nCur > nMax)
			{
				return nMax;
			}

			return nCur;
		}

		public override Vector2 TryGetUVInHeightMap(Vector3 worldPos)
		{
			var uv = new Vector2();
			int nSizeMin = MinBX;
			int nSizeMax = MaxBX;
			int nMaxH = MaxBZ;
			int nMinMax = MinBZ;

			Vector3i pos = VoxelMap.WorldPosToBlockPosFloor(worldPos);
			int nXChange = pos.x - nSizeMin;
			int nZChange = pos.z - nMinMax;
			// Block offsets divided by the span, so MinBX maps to 0 and MaxBX to 1. Points outside
			// are not clamped.
			uv.x =(float)nXChange / (float)(nSizeMax - nSizeMin);
			uv.y = (float)nZChange / (float)(nMaxH - nMinMax);
			return uv;
			
		}
		public override void SetUseAllCollider(bool flag)
		{
			// The flag is forwarded to the far-mesh manager when it exists, and the far mesh is
			// refreshed.
			IsUseAllCollider = flag;
			if (_farMeshRectMgr != null)
				_farMeshRectMgr.IsUseAllCollider = flag;
			UpdateFarMesh();
		}
        public override bool ChangePrecision(int precison)
        {
            //现在地图没有水 而且 各个精度 有 bsp的影响  不再允许改变精度了
            return false;
        }

    
        protected override void ReplaceTexture(int oldTextureIndex, int newTextureIndex)
		{
			// Every chunk moves the old texture's blend weight onto the new one and is queued, and
			// then all chunks are rebuilt at once.
			voxelMap.WalkThroughAllChunks(
				delegate(Chunk chunk)
				{
					chunk.chunkData.MoveChunkBlend(oldTextureIndex, newTextureIndex);
					_immediatelyBuildChunks.Add(chunk.ChunkPosition);
				}
			);
			
			UpdateVoxelMap(true);
		}

        public void ReplaceTextureWithoutUpdate(Vector3i chunkPosition, List<Vector3i> localBlockPositionList, List<int> oldTextureIndexes, int newTextureIndex)
        {
	        // Existing chunks only. The change is queued for the next UpdateVoxelMap call rather
	        // than built.
	        Chunk chunk = GetChunk(chunkPosition, false);
	        if(chunk == null)
		        return;
	        bool isEdited = chunk.chunkData.MoveBlocksBlend(localBlockPositionList, oldTextureIndexes, newTextureIndex);
	        if (isEdited == true)
	        {
		        SetDirtyChunkByLocalBlockPosList(chunk, localBlockPositionList);
            }
        
        }

		public override bool CheckBoundXZInTerrain(Bounds bound)
		{
			// The bounds must fit inclusively inside the block extents scaled by 0.5.
			if (bound.min.x >= MinBX * 0.5f && bound.min.z >= MinBZ * 0.5f && bound.max.x <= MaxBX * 0.5f && bound.max.z <= MaxBZ*0.5f)
			{
				return true;
			}
				
			return false;
		}
		#endregion
	}
}
