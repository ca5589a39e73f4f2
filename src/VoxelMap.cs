/*
 * Keeps voxel terrain as pooled chunks indexed by x–z column and then by y layer, with columns
 * grouped into areas (by default 16 by 16 chunks). GetCreate and CreateChunk take a pooled chunk
 * and register it with its area. They then attach either saved data from the Data singleton or
 * fresh data that InitChunk fills from the bounds given to SetDefalutRange, so that call should
 * come first. Show, hide and build methods mark areas for recombination or push work onto
 * caller-supplied queues rather than running it. GetAllChunk clusters solid blocks and filters
 * them by nearby empty space, and the static helpers convert coordinates with shifts and masks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// Instances hold the chunk and area dictionaries, the chunk pool and the default bounds; the
    /// static fields are grid sizes shared by every map and by the coordinate helpers.
    /// </summary>
    public class VoxelMap
    {
        // 区块中轴体素的个数= 1<<3(2^3)
        public const int SizeBlockBITSInAChunk = 3;
        /// <summary>
        /// Shift for chunks per area along x and z: 4 gives 16, used by the area conversions below;
        /// chunkNumInArea and AreaSize read it once when the type initialises.
        /// </summary>
        public static int SizeChunkBITSInAArea = 4;

        /// <summary>
        /// 1 &lt;&lt; 3 gives 8 blocks per chunk axis, 512 blocks per chunk. Because this is a
        /// power of two, the local-coordinate helpers can use a mask of 7 instead of a modulo.
        /// </summary>
        public static int BlockNumPerAxisInAChunk = 1 << SizeBlockBITSInAChunk;
        /// <summary>
        /// World units per block edge; InitByBlockSize can replace it, which also resizes
        /// ChunkSize.
        /// </summary>
        public static float BlockSize = 0.5f;
        /// <summary>
        /// 8 × 0.5 gives 4 world units per chunk edge with the defaults. Static initialisers run in
        /// textual order, so this line must stay below the two fields it reads.
        /// </summary>
        public static Vector3 ChunkSize = new Vector3(BlockNumPerAxisInAChunk * BlockSize, BlockNumPerAxisInAChunk * BlockSize, BlockNumPerAxisInAChunk * BlockSize);
        public static int chunkNumInArea = 1 << SizeChunkBITSInAArea;
        /// <summary>
        /// 16 × 4 gives 64 world units per area edge with the defaults.
        /// </summary>
        public static Vector3 AreaSize = chunkNumInArea * ChunkSize;
        // 对象池初始区块数量
        private static int defaultInitChunkNum = 65535;
        /// <summary>
        /// SetDefalutRange sets it to the same min and max as the default chunk bounds.
        /// </summary>
        public BoundsI RealChunkBounds;
        //地图最大chunk的bounds
        private BoundsI _defaultChunkBounds;
        //地图最大体素范围
        private BoundsI _defaultBlockBounds;
        // 地形区块全父节点
        public Transform chunkParent;
        // x-z-chunkpos.y-chunk的 存储Chunk的字典
        private Dictionary<Vector2i, Dictionary<int, Chunk>> _dictChunks = new Dictionary<Vector2i, Dictionary<int, Chunk>>();
        // 表示XZ轴地形的字典
        private Dictionary<Vector2i, VoxelArea> _dictArea = new Dictionary<Vector2i, VoxelArea>();

        //地图是否全部是表面
        private bool _isHaveFullSurface = true;

        //地图最大chunk的bounds
        internal BoundsI DefaultChunkBounds { get { return _defaultChunkBounds; } }
        //地图最大体素范围
        internal BoundsI DefaultBlockBounds { get { return _defaultBlockBounds; } }

        // 地形是否全部是表面
        internal bool IsHaveFullSurface { get { return _isHaveFullSurface; } }


        public VoxelMap(Transform parent)
        {
            // Every VoxelArea that GetArea creates is given this transform as its parent.
            chunkParent = parent;
        }

        #region 构建block的内核

        // 加载区域对象
        private SimpleObecjtPool<Chunk> _chunkPool = new SimpleObecjtPool<Chunk>(defaultInitChunkNum);

        /// <summary>
        /// 清理VoxelMap和每个区域的数据
        /// </summary>
        public void Clear()
        {
            // Every chunk goes back to the pool through ReleaseChunk, which clears it first,
            // before the column dictionary is emptied.
            foreach (var keyValue in _dictChunks)
            {
                foreach (var _dictChunk in keyValue.Value)
                {
                    Chunk chunks = _dictChunk.Value;
                    ReleaseChunk(chunks);
                }
            }
            // Emptied only after the loop, since changing a Dictionary while enumerating it throws
            // InvalidOperationException.
            _dictChunks.Clear();

            // 先清楚全部区域
            foreach (var keyValue in _dictArea)
            {
                // Each area is cleared before the dictionary drops it; the next GetArea call then
                // creates fresh areas.
                keyValue.Value.Clear();
            }
            _dictArea.Clear();
        }
        //从对象池获得新chunk
        internal Chunk GetChunk()
        {
            // The pooled instance is not set up yet; CreateChunk calls initChunk on it and assigns
            // its data.
            return _chunkPool.Get();
        }
        internal void ReleaseChunk(Chunk chunk)
        {
            // Cleared before it re-enters the pool, so GetChunk only hands out instances that have
            // been through Chunk.Clear.
            chunk.Clear();
            _chunkPool.Free(chunk);
        }
        internal int FreeChunkCount()
        {
            // Number of instances currently waiting in the pool.
            return _chunkPool.FreeObjectCount();
        }

        //不需要建模的区块集合
        private HashSet<Chunk> notVertexesChunkSet = new HashSet<Chunk>();

        /// <summary>
        /// Stores the chunk and block ranges that InitChunk uses to build default terrain; chunks
        /// already initialised keep their data.
        /// </summary>
        public void SetDefalutRange(Vector3i minChunkPos, Vector3i maxChunkPos, Vector3i minBlockPos, Vector3i maxBlockPos, bool isHaveFullSurface)
        {
            _defaultChunkBounds.max = maxChunkPos;
            _defaultChunkBounds.min = minChunkPos;
            _defaultBlockBounds.max = maxBlockPos;
            _defaultBlockBounds.min = minBlockPos;
            // Selects which of InitChunk's two branches runs for every chunk initialised
            // afterwards.
            _isHaveFullSurface = isHaveFullSurface;
            RealChunkBounds.max = maxChunkPos;
            RealChunkBounds.min = minChunkPos;
        }

        // 初始化体素chunk对象
        internal void InitChunk(Chunk chunk)
        {
            // isHasVertex starts false and the branches below set it true only for specific
            // blocks, while isInitChunkData is set at once.
            chunk.isHasVertex = false;
            chunk.isInitChunkData = true;
            chunk.chunkData.Init();

            // 如果是全部都是表面情况下
            if (_isHaveFullSurface)
            {
                // 如果不在默认内，直接进行空赋值操作
                if (!_defaultChunkBounds.Contains(chunk.ChunkPosition))
                {
                    // A chunk outside the default chunk range is filled with 1.0 (empty) and
                    // returns early, so it is never generated block by block or cached.
                    chunk.chunkData.InitBlocksByDefault(1.0f);// 空
                    return;
                }

                // 如果正好在边界上
                bool isEdgeChunk = false;
                // A chunk whose x or z lies on the min or max of the chunk range is an edge chunk;
                // y is not checked. Example: with chunk range x 0..9, chunk x 9 is an edge chunk
                // and x 8 is not.
                if (chunk.ChunkPosition.x == _defaultChunkBounds.min.x || chunk.ChunkPosition.x == _defaultChunkBounds.max.x || chunk.ChunkPosition.z == _defaultChunkBounds.min.z || chunk.ChunkPosition.z == _defaultChunkBounds.max.z)
                {
                    isEdgeChunk = true;
                }

                // 如果是边界或者没有可复制的默认数据，则重新生成数据
                if (isEdgeChunk || !Data.GetInstance().CopyDefaultChunkData(chunk.ChunkPosition.y, chunk))
                {
                    //获取Chunk的原点原点
                    Vector3i _startPos = ChunkPosToBlockPos(chunk.ChunkPosition);
                    int _xPos, _yPos, _zPos;
                    Vector3i _pos = Vector3i.zero;
                    // isEdge is recomputed for each x–z column below and then applies to every y
                    // of that column.
                    bool isEdge = false;
                    // 遍历区块内体素
                    for (int x = 0; x < BlockNumPerAxisInAChunk; x++)
                    {
                        for (int z = 0; z < BlockNumPerAxisInAChunk; z++)
                        {
                            // _pos is the local block index passed to SetBlock, while _xPos and
                            // _zPos are absolute block coordinates compared against the block
                            // range.
                            _pos.x = x;
                            _pos.z = z;
                            _xPos = x + _startPos.x;
                            _zPos = z + _startPos.z;
                            isEdge = false;
                            // Only equality counts, so a column lies on the border when its
                            // absolute x or z equals a min or max of the block range; columns
                            // beyond the range in x or z are not border columns.
                            if (_xPos == _defaultBlockBounds.max.x || _xPos == _defaultBlockBounds.min.x || _zPos == _defaultBlockBounds.max.z || _zPos == _defaultBlockBounds.min.z)
                            {
                                isEdge = true;
                            }

                            // Trace for an interior column with block range y 0..15: y 0 gets 0, y
                            // 1..15 get -1, and y 16 and above get 1; border columns get 0 at
                            // every y from 0 to 15.
                            for (int y = 0; y < BlockNumPerAxisInAChunk; y++)
                            {
                                _pos.y = y;
                                _yPos = y + _startPos.y;

                                // 设置边界
                                if (_yPos <= _defaultBlockBounds.max.y && _yPos >= _defaultBlockBounds.min.y)
                                {
                                    //正好在边界上，只建表面，底下置空
                                    if (isEdge)
                                    {
                                        // Border columns get 0 at every in-range height and mark
                                        // the chunk as having vertices.
                                        Data.GetInstance().SetBlock(chunk.chunkData, _pos, 0f, 0);// 所有的地形+表面
                                        chunk.isHasVertex = true;
                                    }
                                    else
                                    {
                                        //如果是边界层，则填充地形
                                        if (_yPos == _defaultBlockBounds.min.y)
                                        {
                                            // The bottom in-range layer also gets 0 and marks the
                                            // chunk.
                                            Data.GetInstance().SetBlock(chunk.chunkData, _pos, 0f, 0);// 所有的地形+表面
                                            chunk.isHasVertex = true;
                                        }
                                        else
                                        {
                                            // 取chunk的顶点最大值
                                            if (chunk.isHasVertex == false)
                                            {
                                                // Inner layers are -1, and the chunk is marked here
                                                // only if it contains the top layer max.y. Example:
                                                // with max.y 15, a chunk spanning y 8..15 is marked
                                                // here, while one spanning y 0..7 is marked only by
                                                // the bottom-layer rule above.
                                                if (_yPos == _defaultBlockBounds.max.y)
                                                {
                                                    chunk.isHasVertex = true;
                                                }
                                            }
                                            //除此之外均为实心
                                            Data.GetInstance().SetBlock(chunk.chunkData, _pos, -1f, 0); // 所有的表面
                                        }
                                    }
                                }
                                else
                                {
                                    // 超出边界，均为空白 
                                    Data.GetInstance().SetBlock(chunk.chunkData, _pos, 1f, 0);
                                }
                            }
                        }
                    }

                    // Only non-edge chunks are stored as the default for this y layer; later
                    // CopyDefaultChunkData calls for the same layer use that copy instead of
                    // regenerating.
                    if (!isEdgeChunk)
                    {
                        Data.GetInstance().AddDefaultChunkData(chunk.ChunkPosition.y, chunk.chunkData, chunk.isHasVertex);
                    }
                }
            }
            else
            {
                // x-z轴在范围内
                if (chunk.ChunkPosition.x >= _defaultChunkBounds.min.x && chunk.ChunkPosition.x <= _defaultChunkBounds.max.x && chunk.ChunkPosition.z >= _defaultChunkBounds.min.z && chunk.ChunkPosition.z <= _defaultChunkBounds.max.z)
                {
                    // Within the x–z chunk range, layers above the top chunk layer start as 1.0
                    // (empty) and all others as -1.0 (full); the per-block pass below may
                    // overwrite them.
                    if (chunk.ChunkPosition.y > _defaultChunkBounds.max.y)
                    {
                        chunk.chunkData.InitBlocksByDefault(1.0f);// 空
                    }
                    else
                    {
                        chunk.chunkData.InitBlocksByDefault(-1.0f);//全满
                    }
                }
                else
                {
                    // 超出边界，均为空白 
                    chunk.chunkData.InitBlocksByDefault(1.0f);// 空
                    // Columns outside the chunk range stay empty and are never cached.
                    return;
                }

                // 边界上的区块与默认数据不同，不能复制也不能缓存
                bool isEdgeChunk = chunk.ChunkPosition.x == _defaultChunkBounds.min.x || chunk.ChunkPosition.x == _defaultChunkBounds.max.x || chunk.ChunkPosition.z == _defaultChunkBounds.min.z || chunk.ChunkPosition.z == _defaultChunkBounds.max.z;
                // Data is regenerated when the chunk is an edge chunk or Data has no stored
                // default for this y layer; otherwise the copy supplies it.
                if (isEdgeChunk || !Data.GetInstance().CopyDefaultChunkData(chunk.ChunkPosition.y, chunk))
                {
                    //获取Chunk的原点原点
                    Vector3i _startPos = ChunkPosToBlockPos(chunk.ChunkPosition);
                    int _xPos, _yPos, _zPos;
                    Vector3i _pos = Vector3i.zero;
                    // 遍历区块内体素
                    for (int x = 0; x < BlockNumPerAxisInAChunk; x++)
                    {
                        for (int z = 0; z < BlockNumPerAxisInAChunk; z++)
                        {
                            _pos.x = x;
                            _pos.z = z;
                            _xPos = x + _startPos.x;
                            _zPos = z + _startPos.z;

                            for (int y = 0; y < BlockNumPerAxisInAChunk; y++)
                            {
                                _pos.y = y;
                                _yPos = y + _startPos.y;

                                // 如果chunk边界超出地形范围，置为空
                                if (_yPos > _defaultBlockBounds.max.y)
                                {
                                    // Every block above the top block layer is empty (1).
                                    Data.GetInstance().SetBlock(chunk.chunkData, _pos, 1f, 0);
                                }
                                else
                                {
                                    //如果位于chunk边界
                                    if (_yPos == _defaultBlockBounds.max.y && _xPos < _defaultBlockBounds.max.x && _xPos > _defaultBlockBounds.min.x && _zPos > _defaultBlockBounds.min.z && _zPos < _defaultBlockBounds.max.z)
                                    {
                                        // Only the top block layer, and only strictly inside the
                                        // block range in x and z, becomes -1 and marks the chunk.
                                        // Example: with block range x 0..63, z 0..63 and max.y 15,
                                        // block (10,15,10) is -1, while (0,15,10) and (10,14,10)
                                        // are 1.
                                        chunk.isHasVertex = true;
                                        Data.GetInstance().SetBlock(chunk.chunkData, _pos, -1f, 0);
                                    }
                                    else
                                    {
                                        // Everything else at or below the top layer, including the
                                        // range's border columns, is written as 1.
                                        Data.GetInstance().SetBlock(chunk.chunkData, _pos, 1f, 0);  // 所有的表面
                                    }

                                }
                            }
                        }
                    }
                    // As in the other branch, edge chunks are not stored as the layer default.
                    if (!isEdgeChunk)
                    {
                        Data.GetInstance().AddDefaultChunkData(chunk.ChunkPosition.y, chunk.chunkData, chunk.isHasVertex);
                    }
                }

            }
        }

        /// <summary>
        /// 查询 X-Z 轴地图是否存在
        /// </summary>
        /// <param name="xz"></param>
        /// <returns></returns>
        public bool ContainXZChunk(Vector2i xz)
        {
            // True once GetCreate has created any chunk in the column, until ClearChunks or Clear
            // removes it.
            return _dictChunks.ContainsKey(xz);
        }

        /// <summary>
        /// 查询 X-Z 轴地图是否存在
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public bool ContainXZChunk(int x, int z)
        {
            Vector2i xz = new Vector2i(x, z);
            return _dictChunks.ContainsKey(xz);
        }



        // 隐藏指定地图
        internal void HideChunksByXZ(int x, int z)
        {
            Vector2i xz = new Vector2i(x, z);
            // 如果该X-Z轴的数据不存在，则忽略
            if (!_dictChunks.ContainsKey(xz))
            {
                // Unknown columns are ignored rather than created.
                return;
            }
            // A chunk that was shown marks its area as not combined so the area's combined result
            // is rebuilt; chunks already hidden leave the area untouched. GetArea creates the area
            // if it is missing.
            foreach (var pairs in _dictChunks[xz])
            {
                // 如果指定区块为之前为显示开启状态，则需要更新该地图的渲染器(a.展示所有b.部分展示额)
                if (pairs.Value.IsChunkShow)
                {
                    // 重建该X-Z轴的区域数据
                    GetArea(pairs.Value.ChunkPosition).IsCombined = false;

                }
                pairs.Value.IsChunkShow = false;
            }
        }

        // 显示指定地图的渲染器
        internal void ShowChunksByXZ(int x, int z, ref bool isChunkChangeRender)
        {
            // 创建该X-Z轴的区域
            Vector2i xz = new Vector2i(x, z);
            // 如果该X-Z轴的数据不存在，则忽略
            if (!_dictChunks.ContainsKey(xz))
            {
                return;
            }
            // 遍历该区域
            foreach (var pairs in _dictChunks[xz])
            {
                // 如果该区块未显示，则显示
                if (!pairs.Value.IsChunkShow)
                {
                    // 更新chunk渲染
                    isChunkChangeRender = true;
                    // 重建该X-Z轴的区域数据
                    GetArea(pairs.Value.ChunkPosition).IsCombined = false;
                    // 展示chunk渲染
                    pairs.Value.ShowChunkRenderer();
                }

                // Chunks already shown only get the flag rewritten. isChunkChangeRender is set
                // true above but never reset, so the caller must start it false, and can reuse it
                // across columns to learn whether any chunk changed.
                pairs.Value.IsChunkShow = true;
            }
        }

        internal void ShowArea(Vector2i areaPos)
        {
            // Unlike GetArea, ShowArea and HideArea never create an area; unknown positions are
            // ignored.
            if (_dictArea.ContainsKey(areaPos))
            {
                _dictArea[areaPos].IsShow = true;
            }
        }

        internal void HideArea(Vector2i areaPos)
        {
            if (_dictArea.ContainsKey(areaPos))
            {
                _dictArea[areaPos].IsShow = false;
            }
        }

        //当地图块Y=0且没有数据的时候，填充数据
        internal void InitChunksByXZ(int x, int z, ref HashSet<Vector3i> setChunksPos)
        {

            // Creates every default layer of the column with immediate initialisation, marks each
            // chunk edited, records its position and then shows the column.
            Vector3i pos = Vector3i.zero;
            pos.x = x;
            pos.z = z;
            // 获得默认范围内各层的地图
            for (int i = _defaultChunkBounds.min.y; i <= _defaultChunkBounds.max.y; i++)
            {
                // With chunk range y -1..2, positions (x,-1,z) through (x,2,z) are created; chunks
                // that already exist are returned by GetCreate unchanged but are still marked
                // edited.
                pos.y = i;
                // 创建并获得指定区块
                GetCreate(pos, true).isEdited = true;
                // 保存该位置
                setChunksPos.Add(pos);
            }

            // The render-change flag is local here, so the result of ShowChunksByXZ is discarded.
            bool isChunkChangeRender = false;
            ShowChunksByXZ(x, z, ref isChunkChangeRender);
        }

        //根据数据创建用于显示的图块，上层图块由于数据为空，根据默认的地图最高块创建
        internal void CreateChunksByXZ(int x, int z)
        {
            // Layers that Data holds saved data for come first, then missing default layers are
            // added, all without calling InitChunk. Example: saved layers [5] and chunk range y
            // 0..2 give chunks at y 5, 0, 1 and 2.
            List<int> firstYList = Data.GetInstance().GetChunkDataYPosByXZ(x, z);
            Vector3i pos = Vector3i.zero;
            //优先读取数据
            if (firstYList != null && firstYList.Count > 0)
            {
                // A null or empty list skips straight to the default layers.
                for (int y = 0; y < firstYList.Count; y++)
                {
                    pos.Set(x, firstYList[y], z);
                    // Existing chunks are left untouched.
                    if (GetChunk(pos) == null)
                    {
                        // 根据位置 创建新的chunk（不立即构建）
                        GetCreate(new Vector3i(x, firstYList[y], z), false);
                    }
                }
            }

            //其余用默认地图表面chunk补齐
            for (int i = _defaultChunkBounds.min.y; i <= _defaultChunkBounds.max.y; i++)
            {
                pos.Set(x, i, z);
                if (GetChunk(pos) == null)
                {
                    // 根据位置 创建新的chunk
                    GetCreate(new Vector3i(x, i, z), false);
                }
            }
        }

        internal static void InitByBlockSize(float blockSize)
        {
            // Changes the grid for every map and recomputes ChunkSize, e.g. block size 1 gives 8
            // units per chunk edge. Chunks created earlier keep the world offsets computed from
            // the old size.
            BlockSize = blockSize;
            ChunkSize = new Vector3(BlockNumPerAxisInAChunk * BlockSize, BlockNumPerAxisInAChunk * BlockSize,
                BlockNumPerAxisInAChunk * BlockSize);
        }

        #endregion

        // 创建并获得指定地图块
        internal Chunk GetCreate(Vector3i chunkPos, bool isImmediately)
        {
            // X-Z轴的地图(因为是将不同Y轴的区块存储于map中)
            Vector2i xz = new Vector2i(chunkPos.x, chunkPos.z);

            // CreateChunk runs before the chunk is stored in _dictChunks, so during its
            // initialisation GetChunk for this position still returns null.
            Chunk chunk = null;
            // 如果区块数据不存在，则创建该区块数据
            if (!_dictChunks.ContainsKey(xz))
            {
                // 创建指定坐标区块
                chunk = CreateChunk(chunkPos, isImmediately);
                // 创建该X-Z轴的区域
                _dictChunks[xz] = new Dictionary<int, Chunk>();
                // 添加该分区地图
                _dictChunks[xz].Add(chunkPos.y, chunk);
            }
            // 如果该Y轴的区块数据不存在
            else if (!_dictChunks[xz].ContainsKey(chunkPos.y))
            {
                // 创建指定坐标区块
                chunk = CreateChunk(chunkPos, isImmediately);
                _dictChunks[xz].Add(chunkPos.y, chunk);
            }
            else
            {
                // An existing chunk is returned as is; isImmediately is ignored and InitChunk is
                // not called again.
                chunk = _dictChunks[xz][chunkPos.y];
            }

            return chunk;
        }

        //获得指定位置的Area
        private VoxelArea GetArea(Vector3i chunkPos)
        {
            // Areas are created lazily, so show and hide calls can create an area. Example: chunk
            // (17, 3, -1) maps to area (1, -1) because 17 >> 4 = 1 and -1 >> 4 = -1.
            Vector2i xzPos = ChunkPosToAreaPos(chunkPos);
            if (!_dictArea.ContainsKey(xzPos))
            {
                _dictArea.Add(xzPos, new VoxelArea(this, xzPos, chunkParent));
            }

            return _dictArea[xzPos];
        }
        internal void RemoveArea(Vector2i areaPos)
        {
            // Removes only the dictionary entry; unlike Clear, it does not call VoxelArea.Clear.
            if (_dictArea.ContainsKey(areaPos))
            {
                _dictArea.Remove(areaPos);
            }
        }

        // 创建指定坐标区块
        internal Chunk CreateChunk(Vector3i chunkPos, bool isImmediately)
        {
            //计算Chunk进入世界坐标的偏移量
            Vector3 offset = new Vector3(chunkPos.x * ChunkSize.x,
                chunkPos.y * ChunkSize.y,
                chunkPos.z * ChunkSize.z);

            // The offset above equals ChunkPosToWorldPos; with 4-unit chunks, (2, -1, 0) gives (8,
            // -4, 0). The chunk joins its area before its data is assigned.
            Chunk chunk = GetChunk();
            // 初始化区块实例
            chunk.initChunk(this, offset, chunkPos);
            // 添加到区域中
            GetArea(chunkPos).AddChunk(chunk);

            // Saved data from Data is attached as is and marks the chunk edited, initialised and
            // having vertices. Otherwise fresh data is created, and InitChunk fills it only when
            // isImmediately is true.
            ChunkData chunkData = Data.GetInstance().GetChunkData(chunkPos);
            if (chunkData == null)
            {
                chunk.chunkData = Data.GetInstance().CreateChunkData(chunkPos);
                if (isImmediately)
                {
                    InitChunk(chunk);
                }
            }
            else
            {
                chunk.chunkData = chunkData;
                chunk.isHasVertex = true;
                chunk.isEdited = true;
                chunk.isInitChunkData = true;
            }

            return chunk;
        }

        private static void SortChunk(List<Vector3i> chunks)
        {
            // Orders positions by x, then y, then z, ascending, using the sign of their
            // difference. Example: (1,5,0) against (1,2,9) gives difference (0,3,-9); x ties and y
            // decides, so (1,2,9) sorts first.
            chunks.Sort((chunkA, chunkB) =>
            {
                var sub = chunkA - chunkB;
                if (sub.x != 0)
                {
                    return System.Math.Sign(sub.x);
                }

                if (sub.y != 0)
                {
                    return System.Math.Sign(sub.y);
                }

                if (sub.z != 0)
                {
                    return System.Math.Sign(sub.z);
                }

                return 0;
            });
        }

        // 直接构建区块
        internal void ImmediatelyBuildChunk(List<Vector3i> chunks)
        {
            // Sorts the caller's list in place, so builds run in a fixed x, y, z order.
            SortChunk(chunks);

            foreach (var chunkPos in chunks)
            {
                var chunk = GetChunk(chunkPos);
                // Positions without a loaded chunk are skipped.
                if (chunk != null)
                {
                    chunk.BuildImmediately();

                    // 不需要建模的区块判断
                    if (chunk.Sign != 0)
                    {
                        // A chunk with a non-zero Sign is collected together with every neighbour
                        // whose Sign is also non-zero, so neighbours absent from the list are
                        // checked as well.
                        notVertexesChunkSet.Add(chunk);
                        // 取去它相邻区块是否需要建模
                        foreach (var dir in Vector3i.allDirections)
                        {
                            var c = chunk.GetNeighbour(dir);
                            if (c != null && c.Sign != 0)
                            {
                                notVertexesChunkSet.Add(c);
                            }
                        }
                    }
                }
            }

            // Runs after every chunk is built, so each Sign read here is the one left by the
            // builds, and a missing neighbour counts as Sign 1. Example: a chunk with Sign -1 and
            // one missing neighbour is kept, while a chunk with Sign 1 whose neighbours are all
            // absent or Sign 1 is reset.
            foreach (var chunk in notVertexesChunkSet)
            {
                bool isSameSign = true;
                foreach (var dir in Vector3i.allDirections)
                {
                    // 相邻区块为空/不一样 条件不成立
                    var neighbour = chunk.GetNeighbour(dir);
                    if ((neighbour == null ? 1 : neighbour.Sign) != chunk.Sign)
                    {
                        isSameSign = false;
                        break;
                    }
                }

                // 全是空 或 全不空
                if (isSameSign)
                {
                    // All neighbours match, so the whole block array is refilled with the Sign
                    // value as a uniform iso value.
                    chunk.chunkData.InitBlocksByDefault(chunk.Sign);
                }
            }

            // 清除该集合
            notVertexesChunkSet.Clear();
        }


        // 将需要建模的区块加入构建队列
        public void GetChunkBuildAction(HashSet<Vector3i> needBuildChunks, Queue<System.Action> immediateQueue)
        {
            // Only existing chunks that are not yet voxel-built add work to the caller's queue.
            // Nothing runs here, and missing positions are ignored.
            foreach (var chunkPos in needBuildChunks)
            {
                var chunk = GetChunk(chunkPos);
                // 如果区块未建模
                if (chunk != null && !chunk.IsBuildVoxeled())
                {
                    chunk.EnqueueVoxel(immediateQueue);
                }
            }
        }

        /// <summary>
        /// 检测区域是否可以回收
        /// </summary>
        /// <param name="immediateQueue"></param>
        public void GetReleaseAreaAction(Queue<System.Action> immediateQueue)
        {
            foreach (var keyValue in _dictArea)
            {
                // Each enqueued delegate is bound to its area and runs ReleaseCombine only when
                // the caller invokes it.
                if (keyValue.Value.IsCanRelease())
                {
                    immediateQueue.Enqueue(keyValue.Value.ReleaseCombine);
                }
            }
        }

        /// <summary>
        /// 获取可以合并的
        /// </summary>
        /// <param name="immediateQueue"></param>
        /// <returns></returns>
        public void GetCombineAreaAction(ref Queue<System.Action> immediateQueue)
        {
            foreach (var keyValue in _dictArea)
            {
                if (keyValue.Value.IsCanCombine())
                {
                    // The queue is allocated only when some area can combine, so a caller passing
                    // null gets null back when there is nothing to do.
                    if (immediateQueue == null)
                    {
                        immediateQueue = new Queue<System.Action>();
                    }

                    immediateQueue.Enqueue(keyValue.Value.CombineChunk);
                }
            }
        }

        /// <summary>
        /// 释放编辑器内的区域
        /// </summary>
        /// <param name="chunkPosOnXZ"> 该区域内的地图 </param>
        public void ReleaseAreaByEditor(List<Vector3i> chunkPosOnXZ)
        {
            foreach (var chunkPos in chunkPosOnXZ)
            {
                // Positions are mapped to areas one by one, so an area holding several listed
                // chunks is checked, and may be released, once per such position; unknown areas
                // are skipped.
                Vector2i areaPos = ChunkPosToAreaPos(chunkPos);
                if (_dictArea.ContainsKey(areaPos))
                {
                    // 释放该区域
                    if (_dictArea[areaPos].IsCanHideRender())
                    {
                        _dictArea[areaPos].ReleaseCombineByEditor();
                    }
                }
            }
        }

        internal void WalkThroughAllChunks(System.Action<Chunk> action)
        {
            foreach (var xzChunks in _dictChunks.Values)
            {
                foreach (var chunk in xzChunks.Values)
                {
                    // The action must not add or remove chunks, because both dictionaries are
                    // being enumerated and a change would throw.
                    action(chunk);
                }
            }
        }
        /// <summary>
        /// Scratch set of world positions of solid blocks for GetAllChunk, emptied at the end of
        /// each call.
        /// </summary>
        private HashSet<Vector3> _allWorldBlockPos = new HashSet<Vector3>();
        /// <summary>
        /// Scratch clusters keyed 1, 2, 3… in creation order, also emptied at the end of
        /// GetAllChunk.
        /// </summary>
        private Dictionary<int, HashSet<Vector3>> _areaBlockPos = new Dictionary<int, HashSet<Vector3>>();

        /// <summary>
        /// Returns clusters of 6-connected blocks with iso value below zero, taken only from chunks
        /// whose mesh has indices. A cluster is kept only when every block passes ChenkIsParticle
        /// for areaLength, and the list is empty when nothing qualifies.
        /// </summary>
        public List<HashSet<Vector3>> GetAllChunk(int areaLength)
        {
            List<HashSet<Vector3>> aferAllWorldBlockPos = new List<HashSet<Vector3>>();
            //找出所有表层的,添加到白名单
            foreach (var keyValuePair in _dictChunks)
            {
                //根据目的范围找到在区块表层的,类型相同的

                foreach (var DictChunks in keyValuePair.Value.Values)
                {
                    //找到当前区块.
                    //过滤非表层的,.将全部是空白的的区块过滤掉.

                    //仅使用有网格的区块
                    if (DictChunks.Mesh != null && DictChunks.Mesh.indices.Count > 0)
                    {
                        for (int i = 0; i < BlockNumPerAxisInAChunk; i++)
                        {
                            for (int j = 0; j < BlockNumPerAxisInAChunk; j++)
                            {
                                for (int k = 0; k < BlockNumPerAxisInAChunk; k++)
                                {
                                    Vector3i blockPos = new Vector3i(i, j, k);

                                    //挨个拿出Block,挑出小于0的值.
                                    if (DictChunks.chunkData.GetIsoValue(blockPos) < 0)
                                    {
                                        //先不归类,记录
                                        Vector3 worldPos = DictChunks.ChunkWorldPosition + BlockPosToWorldPos(blockPos);
                                        // The world position is the chunk origin plus local index
                                        // × BlockSize; with 0.5 blocks, local (3,0,1) in a chunk
                                        // at world (4,0,0) gives (5.5,0,0.5).
                                        _allWorldBlockPos.Add(worldPos);
                                    }

                                }
                            }
                        }
                    }

                }
            }

            //先分类,再剔除.
            foreach (var item in _allWorldBlockPos)
            {
                //判断该block周围是否已有集合,如果没有则作为一个新的集合
                Vector3 blockUp = item + Vector3.up * VoxelMap.BlockSize;
                // These are the six neighbours one block away along each axis. Lookups compare
                // Vector3 values exactly, so a neighbour matches only when the sum equals the
                // stored position.
                Vector3 blockDown = item + Vector3.down * VoxelMap.BlockSize;
                Vector3 blockLeft = item + Vector3.left * VoxelMap.BlockSize;
                Vector3 blockRight = item + Vector3.right * VoxelMap.BlockSize;
                Vector3 blockForward = item + Vector3.forward * VoxelMap.BlockSize;
                Vector3 blockBack = item + Vector3.back * VoxelMap.BlockSize;

                List<Vector3> Direction = new List<Vector3>();
                Direction.Add(blockUp);
                Direction.Add(blockDown);
                Direction.Add(blockLeft);
                Direction.Add(blockRight);
                Direction.Add(blockForward);
                Direction.Add(blockBack);


                // If a neighbour already sits in a cluster, CheckIsNei adds this block to it;
                // otherwise a new cluster is seeded and flood-filled, so later blocks of the same
                // group find it. Example: for blocks at (0,0,0) and (0.5,0,0), the first seeds
                // cluster 1 and fills in the second, which CheckIsNei then matches.
                if (!CheckIsNei(item, Direction))
                {
                    //创建一个新的集合
                    HashSet<Vector3> area = new HashSet<Vector3>();
                    area.Add(item);
                    //立即把相连的block都并入该集合,后面的block才能找到所在集合
                    Stack<Vector3> open = new Stack<Vector3>();
                    open.Push(item);
                    // Depth-first fill with a stack; HashSet.Add returning false keeps visited
                    // positions from being pushed again.
                    while (open.Count > 0)
                    {
                        Vector3 p = open.Pop();
                        foreach (var nei in new Vector3[] { p + Vector3.up * VoxelMap.BlockSize, p + Vector3.down * VoxelMap.BlockSize, p + Vector3.left * VoxelMap.BlockSize, p + Vector3.right * VoxelMap.BlockSize, p + Vector3.forward * VoxelMap.BlockSize, p + Vector3.back * VoxelMap.BlockSize })
                        {
                            if (_allWorldBlockPos.Contains(nei) && area.Add(nei))
                            {
                                open.Push(nei);
                            }
                        }
                    }
                    // The key is count + 1, giving 1 for the first cluster.
                    int index = _areaBlockPos.Keys.Count + 1;
                    _areaBlockPos.Add(index, area);
                }
            }


            foreach (var item in _areaBlockPos)
            {
                // Clusters that fail the check are dropped.
                if (ChenkIsParticle(areaLength, item.Value))
                {
                    aferAllWorldBlockPos.Add(item.Value);
                }
            }

            // Clearing the dictionary removes only its entries, so the returned sets stay intact
            // and belong to the caller.
            _allWorldBlockPos.Clear();
            _areaBlockPos.Clear();

            return aferAllWorldBlockPos;
        }

        private bool ChenkIsParticle(int areaLength, HashSet<Vector3> areaBlock)
        {
            // A cluster is kept only if every block passes; the first failing block returns false.
            foreach (var item in areaBlock)
            {
                // Converts the world position back to block, chunk and local indices. Example:
                // (1.5, 0, -0.5) gives block (3, 0, -1), chunk (0, 0, -1) and local (3, 0, 7).
                Vector3i blockPos = WorldPosToBlockPosFloor(item);

                Vector3i chunkPos = BlockPosToChunkPos(blockPos);
                Vector3i localBlockPos = BlockPosToLocalBlockPos(blockPos);

                Chunk curChunk = GetChunk(chunkPos);

                //这个Block在各方向很近范围内都要有空的block,否则过滤掉.
                if (!isIsoValueLessThanZero(curChunk, localBlockPos, Vector3i.allDirections, areaLength))
                {
                    //不符合,直接跳过
                    return false;
                }
            }

            //当前集合全部符合条件,则加入
            return true;
        }

        // 该位置的相邻位置是否已在某个集合中，如果是则加入该集合
        private bool CheckIsNei(Vector3 worldPos, List<Vector3> dirWroldPos)
        {
            // With no clusters yet, the answer is false at once.
            if (_areaBlockPos.Keys.Count > 0)
            {
                for (int i = 0; i < dirWroldPos.Count; i++)
                {
                    foreach (var item in _areaBlockPos)
                    {
                        if (item.Value.Contains(dirWroldPos[i]))
                        {
                            // The block joins the first cluster found holding one of its
                            // neighbours, checked in list order; returning true stops GetAllChunk
                            // from seeding a new cluster.
                            _areaBlockPos[item.Key].Add(worldPos);
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 当前block的每个方向在范围内都有大于0的值
        /// </summary>
        /// <param name="curBlockPos"></param>
        /// <param name="allDir"></param>
        /// <param name="areaLength"></param>
        /// <returns></returns>
        private bool isIsoValueLessThanZero(Chunk curChunk, Vector3i curBlockPos, Vector3i[] allDir, int areaLength)
        {
            // True only when every direction in allDir has a value above zero within areaLength
            // steps; the first direction without one ends the check.
            for (int i = 0; i < allDir.Length; i++)
            {
                if (!isDirClose(curChunk, curBlockPos, allDir[i], areaLength))
                {
                    return false;
                }
            }

            return true;
        }



        private bool isDirClose(Chunk curChunk, Vector3i curBlockPos, Vector3i dir, int areaLength)
        {
            // Steps 1 to areaLength from the block, so an areaLength of 0 or less never enters the
            // loop and the direction fails. Example: areaLength 3, direction (1,0,0) and local
            // (6,2,2) test (7,2,2), (8,2,2) and (9,2,2), the last two in the next chunk along x.
            for (int i = 1; i <= areaLength; i++)
            {
                Vector3i blockPos = curBlockPos + dir * i;


                var s = GetBlockInRealityChunk(curChunk, blockPos);
                // Only strictly positive values count; 0, which GetChunkBlockIsoValue returns for
                // missing chunks, does not.
                if (s > 0)
                {
                    return true;
                }
            }
            return false;
        }
        private float GetBlockInRealityChunk(Chunk chunk, Vector3i blockPosition)
        {
            return GetChunkBlockIsoValue(chunk, blockPosition);
        }

        #region 坐标系转换

        public static Vector3i ChunkPosToBlockPos(Vector3i chunkPos)
        {
            Vector3i pos = Vector3i.zero;

            // Shifting left by 3 multiplies by 8, so chunk (-2, 1, 0) starts at block (-16, 8, 0).
            pos.x = chunkPos.x << SizeBlockBITSInAChunk;
            pos.y = chunkPos.y << SizeBlockBITSInAChunk;
            pos.z = chunkPos.z << SizeBlockBITSInAChunk;

            return pos;
        }
        public static Vector3 ChunkPosToWorldPos(Vector3i chunkPos)
        {
            Vector3 pos = Vector3.zero;

            // Chunk index times chunk edge; with 4-unit chunks, (1, -1, 2) gives (4, -4, 8).
            pos.x = ChunkSize.x * chunkPos.x;
            pos.y = ChunkSize.y * chunkPos.y;
            pos.z = ChunkSize.z * chunkPos.z;

            return pos;
        }

        private float GetChunkBlockIsoValue(Chunk chunk, Vector3i blockPosition)
        {
            // The chunk offset on each axis stays 0 while the index is in 0..7, and is floor(index
            // / 8) otherwise. Example: x 9 gives 1, x -1 gives floor(-0.125) = -1, and x -9 gives
            // -2.
            Vector3i chunkPos = Vector3i.zero;
            // 跨多个区块进行判断
            Vector3 blockPosi = new Vector3(blockPosition.x, blockPosition.y, blockPosition.z);
            // 判断x轴层级
            if (blockPosition.x >= VoxelMap.BlockNumPerAxisInAChunk || blockPosition.x < 0)
            {
                int roundedX = Mathf.FloorToInt(blockPosi.x / VoxelMap.BlockNumPerAxisInAChunk);
                chunkPos.x = roundedX;
            }
            // 判断y轴层级
            if (blockPosition.y >= VoxelMap.BlockNumPerAxisInAChunk || blockPosition.y < 0)
            {
                int roundedY = Mathf.FloorToInt(blockPosi.y / VoxelMap.BlockNumPerAxisInAChunk);
                chunkPos.y = roundedY;
            }
            // 判断z轴层级
            if (blockPosition.z >= VoxelMap.BlockNumPerAxisInAChunk || blockPosition.z < 0)
            {
                int roundedZ = Mathf.FloorToInt(blockPosi.z / VoxelMap.BlockNumPerAxisInAChunk);
                chunkPos.z = roundedZ;
            }

            float isoValue = 0f;
            // 通过chunkPos获取相应的相邻区块
            var chunkInNeighbour = chunk.GetNeighbour(chunkPos);
            // A missing neighbour or a failed TryGetIsoValue yields 0.
            if (chunkInNeighbour != null)
            {
                // Masked back to 0..7 inside the neighbour: 9 becomes 1 and -1 becomes 7.
                blockPosition = BlockPosToLocalBlockPos(blockPosition);

                if (!chunkInNeighbour.chunkData.TryGetIsoValue(blockPosition, out isoValue))
                {
                    isoValue = 0f;
                }

            }

            return isoValue;
        }

        /// <summary>
        /// 将block position转to chunk position
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int BlockPosToChunkPos(int value)
        {
            // Arithmetic right shift floors toward negative infinity: 15 >> 3 = 1, -1 >> 3 = -1
            // and -9 >> 3 = -2.
            return value >> SizeBlockBITSInAChunk;
        }

        public static Vector3i BlockPosToChunkPos(Vector3i blockPos)
        {
            return BlockPosToChunkPos(blockPos.x, blockPos.y, blockPos.z);
        }

        public static Vector3i BlockPosToChunkPos(int blockPosX, int blockPosY, int blockPosZ)
        {
            int x = blockPosX >> SizeBlockBITSInAChunk;
            int y = blockPosY >> SizeBlockBITSInAChunk;
            int z = blockPosZ >> SizeBlockBITSInAChunk;
            return new Vector3i(x, y, z);
        }

        /// <summary>
        /// 将blockPosition转化为当前chunk的区块坐标
        /// </summary>
        /// <param name="blockPos"></param>
        public static void BlockPosToLocalBlockPos(ref Vector3i blockPos)
        {
            // Masking with 7 keeps the low three bits, which in two's complement is the
            // non-negative remainder, so -1 and -9 both become 7. This matches block = chunk × 8 +
            // local (-9 = -2 × 8 + 7). This overload changes its argument in place.
            blockPos.x = blockPos.x & (VoxelMap.BlockNumPerAxisInAChunk - 1);
            blockPos.y = blockPos.y & (VoxelMap.BlockNumPerAxisInAChunk - 1);
            blockPos.z = blockPos.z & (VoxelMap.BlockNumPerAxisInAChunk - 1);
        }

        public static Vector3i BlockPosToLocalBlockPos(int blockPosX, int blockPosY, int blockPosZ)
        {
            // Same mask as the ref overload, but returns a new value.
            int x = blockPosX & (VoxelMap.BlockNumPerAxisInAChunk - 1);
            int y = blockPosY & (VoxelMap.BlockNumPerAxisInAChunk - 1);
            int z = blockPosZ & (VoxelMap.BlockNumPerAxisInAChunk - 1);

            return new Vector3i(x, y, z);
        }

        public static Vector3i BlockPosToLocalBlockPos(Vector3i blockPos)
        {
            return BlockPosToLocalBlockPos(blockPos.x, blockPos.y, blockPos.z);
        }

        public static Vector3i WorldPosToBlockPosFloor(Vector3 worldPos)
        {
            // Floor rounds toward negative infinity: 1.2 / 0.5 = 2.4 gives 2, and -0.2 / 0.5 =
            // -0.4 gives -1.
            int x = Mathf.FloorToInt(worldPos.x / VoxelMap.BlockSize);
            int y = Mathf.FloorToInt(worldPos.y / VoxelMap.BlockSize);
            int z = Mathf.FloorToInt(worldPos.z / VoxelMap.BlockSize);

            return new Vector3i(x, y, z);
        }

        public static Vector3i WorldPosToBlockPosCeil(Vector3 worldPos)
        {

            // Uses the ceiling instead, so with 0.5 blocks 1.2 gives 3 and -0.2 gives 0; exact
            // multiples give the same result as the floor version.
            int x = Mathf.CeilToInt(worldPos.x / VoxelMap.BlockSize);
            int y = Mathf.CeilToInt(worldPos.y / VoxelMap.BlockSize);
            int z = Mathf.CeilToInt(worldPos.z / VoxelMap.BlockSize);

            return new Vector3i(x, y, z);
        }

        public static Vector3 BlockPosToWorldPos(Vector3i blockPos)
        {
            Vector3 pos = Vector3.zero;

            // Gives the block's lower corner: block (3, -1, 0) is at (1.5, -0.5, 0) with 0.5
            // blocks, and WorldPosToBlockPosFloor maps that point back to (3, -1, 0).
            pos.x = blockPos.x * BlockSize;
            pos.y = blockPos.y * BlockSize;
            pos.z = blockPos.z * BlockSize;
            return pos;
        }

        // 区块坐标转为区域坐标
        public static Vector2i ChunkPosToAreaPos(Vector3i chunkPos)
        {
            Vector2i areaPos = Vector2i.zero;
            // Chunk y is dropped and the result's y holds the area index along z; the shift
            // floors, so chunks -16..-1 share area -1.
            areaPos.x = chunkPos.x >> SizeChunkBITSInAArea;
            areaPos.y = chunkPos.z >> SizeChunkBITSInAArea;
            return areaPos;
        }

        public static Vector2i ChunkPosXZToAreaPos(int x, int z)
        {
            Vector2i areaPos = Vector2i.zero;
            areaPos.x = x >> SizeChunkBITSInAArea;
            areaPos.y = z >> SizeChunkBITSInAArea;
            return areaPos;
        }

        public static Vector2i ChunkPosXZToAreaPos(Vector2i chunkPosOnXZ)
        {
            Vector2i areaPos = Vector2i.zero;
            areaPos.x = chunkPosOnXZ.x >> SizeChunkBITSInAArea;
            areaPos.y = chunkPosOnXZ.y >> SizeChunkBITSInAArea;
            return areaPos;
        }

        public static Vector2i AreaPosToChunkXZPos(Vector2i areaPos)
        {
            Vector2i chunkXZPos = Vector2i.zero;
            // Returns the column at the area's lowest corner, e.g. area (1, -1) gives chunk column
            // (16, -16); it reverses ChunkPosToAreaPos only for that corner column.
            chunkXZPos.x = areaPos.x << SizeChunkBITSInAArea;
            chunkXZPos.y = areaPos.y << SizeChunkBITSInAArea;
            return chunkXZPos;
        }

        #endregion

        /// <summary>
        /// 得到外部坐标，用于方块对象与组成地形的近似顶点计算
        /// 按体素大小将世界坐标向零取整
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public static Vector3i ToTerraVolPositionOuter(Vector3 position)
        {
            int x = 0;
            int y = 0;
            int z = 0;

            // Rounds toward zero, using floor for positive values and ceiling for zero or negative
            // ones. Example with 0.5 blocks: 0.7 gives 1 and -0.7 gives -1, whereas
            // WorldPosToBlockPosFloor gives -2 for -0.7.
            if (position.x > 0)
            {
                x = Mathf.FloorToInt(position.x / BlockSize);
            }
            else
            {
                x = Mathf.CeilToInt(position.x / BlockSize);
            }

            if (position.y > 0)
            {
                y = Mathf.FloorToInt(position.y / BlockSize);
            }
            else
            {
                y = Mathf.CeilToInt(position.y / BlockSize);
            }

            if (position.z > 0)
            {
                z = Mathf.FloorToInt(position.z / BlockSize);
            }
            else
            {
                z = Mathf.CeilToInt(position.z / BlockSize);
            }

            return new Vector3i(x, y, z);
        }


        //获得指定位置的Chunk
        internal Chunk GetChunk(Vector3i chunkPos)
        {
            // Two-level lookup that never creates anything; it returns null when either the column
            // or the layer is missing.
            Vector2i xz = new Vector2i(chunkPos.x, chunkPos.z);
            // 如果X-Z轴的区域数据不存在，返回空
            if (!_dictChunks.ContainsKey(xz))
            {
                return null;
            }
            // 如果Y轴的区域数据不存在，返回空
            if (!_dictChunks[xz].ContainsKey(chunkPos.y))
            {
                return null;
            }
            // 反正指定Chunk 
            return _dictChunks[xz][chunkPos.y];
        }


        // 清楚指定X-Z轴的所有区域，（因为超过地图装载范围进行回收）
        internal void ClearChunks(Vector2i xzPos)
        {
            // 如果指定X-Z轴地图被创建过了
            if (_dictChunks.ContainsKey(xzPos))
            {
                // 遍历该区块添加的所有地图
                foreach (var chunk in _dictChunks[xzPos])
                {
                    // 移除Chunk区块
                    GetArea(chunk.Value.ChunkPosition).RemoveChunk(chunk.Value);
                    // 释放这些区块
                    ReleaseChunk(chunk.Value);
                }
                // 移除该X-Z轴的Chunk
                _dictChunks.Remove(xzPos);
            }
        }

        /// <summary>
        /// 获得该X-Z轴中需要构建的地图
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <param name="lstChunks"></param>
        internal void GetNeedBuildChunksByXZ(int x, int z, ref HashSet<Vector3i> lstChunks)
        {
            // 当前修改的地图X-Z轴
            Vector2i xz = new Vector2i(x, z);
            // 如果X-Z轴的地图存在
            if (_dictChunks.ContainsKey(xz))
            {
                // 遍历该X-Z轴内各Y层级的Chunk
                foreach (var key in _dictChunks[xz])
                {
                    // 如果该Chunk首次构建且有顶点
                    if (key.Value.IsFirstBuild && key.Value.isHasVertex)
                    {
                        // 存储该Y轴的地图
                        lstChunks.Add(new Vector3i(xz.x, key.Key, xz.y));
                    }
                }
            }
        }


        /// <summary>
        /// 如果x-z轴上的地形可见，并且具有mesh信息，则返回true
        /// </summary>
        /// <param name="xz"></param>
        /// <returns></returns>
        internal bool IsXZChunksHasMeshAndShow(Vector2i xz)
        {
            if (!_dictChunks.ContainsKey(xz))
            {
                return false;
            }

            foreach (var chunk in _dictChunks[xz])
            {
                // & evaluates both sides, which does no harm because both are plain bools, and &&
                // then reads indices only for a shown chunk with a mesh. The first chunk meeting
                // all three conditions returns true.
                if (chunk.Value.IsChunkShow & (chunk.Value.Mesh != null) && chunk.Value.Mesh.indices.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        // 获得该X-Z轴中的地图
        internal List<Chunk> GetChunksByXZ(Vector2i xz)
        {
            if (_dictChunks.ContainsKey(xz))
            {
                // Returns a new list, so callers may change it or the map while using it; an
                // unknown column gives null rather than an empty list.
                return new List<Chunk>(_dictChunks[xz].Values);
            }
            else
            {
                return null;
            }
        }

    }
}
