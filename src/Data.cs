/*
 * Keeps every chunk's voxel data in a map keyed by XZ column, then by chunk Y, behind one shared
 * instance. It also holds a default block copy per Y layer and the mesh-data manager.
 * CreateChunkData registers data, GetChunkData returns it or null, and ReleaseChunkData removes
 * it, dropping a column's inner map when its last chunk goes. Default layers are stored as copies,
 * so CopyDefaultChunkData fills a chunk's own blocks without sharing storage. Clear empties all
 * three stores.
 */
using System.Collections.Generic;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 体素数据：所有区块的格子数据、按Y层缓存的默认区块数据，以及区块网格数据管理
    /// </summary>
    internal class Data
    {
        /// <summary>
        /// Created by the first GetInstance call; Clear empties its contents but keeps the
        /// instance.
        /// </summary>
        private static Data _instance;

        /// <summary>
        /// 区块网格数据管理
        /// </summary>
        public CChunkMashDataManager chunkHighResMeshDataMeanager = new CChunkMashDataManager();

        /// <summary>
        /// x-z -> chunkPos.y -> 区块数据
        /// </summary>
        private Dictionary<Vector2i, Dictionary<int, ChunkData>> _dictChunkDatas = new Dictionary<Vector2i, Dictionary<int, ChunkData>>();

        /// <summary>
        /// 每个Y层的默认区块数据（拷贝）及其是否有顶点
        /// </summary>
        private Dictionary<int, KeyValuePair<ChunkData, bool>> _dictDefaultChunkDatas = new Dictionary<int, KeyValuePair<ChunkData, bool>>();

        public static Data GetInstance()
        {
            if (_instance == null)
            {
                _instance = new Data();
            }
            return _instance;
        }

        public void Clear()
        {
            _dictChunkDatas.Clear();
            _dictDefaultChunkDatas.Clear();
            chunkHighResMeshDataMeanager.Clear();
        }

        /// <summary>
        /// 获得区块数据，没有返回null
        /// </summary>
        public ChunkData GetChunkData(Vector3i chunkPos)
        {
            Dictionary<int, ChunkData> yDic;
            ChunkData chunkData;
            // Both levels must hit; a missing column or a missing Y both give null.
            if (_dictChunkDatas.TryGetValue(new Vector2i(chunkPos.x, chunkPos.z), out yDic) && yDic.TryGetValue(chunkPos.y, out chunkData))
            {
                return chunkData;
            }
            return null;
        }

        /// <summary>
        /// 创建并登记区块数据
        /// </summary>
        public ChunkData CreateChunkData(Vector3i chunkPos)
        {
            Vector2i xz = new Vector2i(chunkPos.x, chunkPos.z);
            Dictionary<int, ChunkData> yDic;
            if (!_dictChunkDatas.TryGetValue(xz, out yDic))
            {
                yDic = new Dictionary<int, ChunkData>();
                _dictChunkDatas.Add(xz, yDic);
            }
            ChunkData chunkData = new ChunkData();
            // The indexer replaces any chunk already at this position, and the old object is
            // dropped from the map.
            yDic[chunkPos.y] = chunkData;
            return chunkData;
        }

        public void ReleaseChunkData(Vector3i chunkPos)
        {
            Vector2i xz = new Vector2i(chunkPos.x, chunkPos.z);
            Dictionary<int, ChunkData> yDic;
            if (_dictChunkDatas.TryGetValue(xz, out yDic))
            {
                yDic.Remove(chunkPos.y);
                // An empty column is removed, so lookups and GetAllChunkData never see a column
                // with no chunks.
                if (yDic.Count == 0)
                {
                    _dictChunkDatas.Remove(xz);
                }
            }
        }

        public void GetAllChunkData(out List<ChunkData> chunkDataList, out List<Vector3i> chunkPosList)
        {
            // The two lists are new on each call and line up by index: chunkPosList[i] is where
            // chunkDataList[i] lives.
            chunkDataList = new List<ChunkData>();
            chunkPosList = new List<Vector3i>();
            foreach (var xzPair in _dictChunkDatas)
            {
                foreach (var yPair in xzPair.Value)
                {
                    chunkDataList.Add(yPair.Value);
                    // The Vector2i key's y field holds the chunk's z coordinate.
                    chunkPosList.Add(new Vector3i(xzPair.Key.x, yPair.Key, xzPair.Key.y));
                }
            }
        }

        /// <summary>
        /// 某一XZ列上所有有数据的区块的Y坐标
        /// </summary>
        public List<int> GetChunkDataYPosByXZ(int x, int z)
        {
            Dictionary<int, ChunkData> yDic;
            if (_dictChunkDatas.TryGetValue(new Vector2i(x, z), out yDic))
            {
                // Returns a copy of the keys in no defined order, or null when the column has no
                // data.
                return new List<int>(yDic.Keys);
            }
            return null;
        }

        public float GetBlockIsoValue(Vector3i chunkPos, Vector3i localBlockPos)
        {
            ChunkData chunkData = GetChunkData(chunkPos);
            if (chunkData == null)
            {
                // A chunk with no data reads as the default iso value everywhere.
                return ChunkData.DEFAULT_ISO_VALUE;
            }
            return chunkData.GetIsoValue(localBlockPos);
        }

        public void SetBlock(ChunkData chunkData, Vector3i localBlockPos, float isoValue, int textureIndex)
        {
            chunkData.InitBlock(localBlockPos, isoValue, textureIndex);
        }

        /// <summary>
        /// 把该Y层缓存的默认区块数据拷给区块，没有缓存返回false
        /// </summary>
        public bool CopyDefaultChunkData(int chunkY, Chunk chunk)
        {
            KeyValuePair<ChunkData, bool> defaultData;
            if (!_dictDefaultChunkDatas.TryGetValue(chunkY, out defaultData))
            {
                return false;
            }
            CopyBlocks(defaultData.Key, chunk.chunkData);
            // The cached flag is reused, so the chunk does not need its mesh checked to know
            // whether it has vertices.
            chunk.isHasVertex = defaultData.Value;
            return true;
        }

        public void AddDefaultChunkData(int chunkY, ChunkData chunkData, bool isHasVertex)
        {
            // 存一份拷贝，区块自己的数据之后还会被编辑
            ChunkData defaultData = new ChunkData();
            CopyBlocks(chunkData, defaultData);
            // Replaces any earlier default for this Y.
            _dictDefaultChunkDatas[chunkY] = new KeyValuePair<ChunkData, bool>(defaultData, isHasVertex);
        }

        /// <summary>
        /// 逐格拷贝isovalue和贴图索引（默认区块数据只有这两项）
        /// </summary>
        private void CopyBlocks(ChunkData src, ChunkData dst)
        {
            Vector3i pos = Vector3i.zero;
            // Copies every block of a chunk, for example 4096 when there are 16 per axis, reusing
            // one position value.
            for (int x = 0; x < VoxelMap.BlockNumPerAxisInAChunk; x++)
            {
                for (int y = 0; y < VoxelMap.BlockNumPerAxisInAChunk; y++)
                {
                    for (int z = 0; z < VoxelMap.BlockNumPerAxisInAChunk; z++)
                    {
                        pos.Set(x, y, z);
                        dst.InitBlock(pos, src.GetIsoValue(pos), src.GetTextureIndex(pos));
                    }
                }
            }
        }
    }
}
