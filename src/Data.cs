using System.Collections.Generic;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 体素数据：所有区块的格子数据、按Y层缓存的默认区块数据，以及区块网格数据管理
    /// </summary>
    internal class Data
    {
        private static Data _instance;

        /// <summary>
        /// 区块网格数据管理
        /// </summary>
        public CChunkMashDataManager chunkHighResMeshDataMeanager = new CChunkMashDataManager();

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
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        /// <summary>
        /// 获得区块数据，没有返回null
        /// </summary>
        public ChunkData GetChunkData(Vector3i chunkPos)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        /// <summary>
        /// 创建并登记区块数据
        /// </summary>
        public ChunkData CreateChunkData(Vector3i chunkPos)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public void ReleaseChunkData(Vector3i chunkPos)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public void GetAllChunkData(out List<ChunkData> chunkDataList, out List<Vector3i> chunkPosList)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        /// <summary>
        /// 某一XZ列上所有有数据的区块的Y坐标
        /// </summary>
        public List<int> GetChunkDataYPosByXZ(int x, int z)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public float GetBlockIsoValue(Vector3i chunkPos, Vector3i localBlockPos)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public void SetBlock(ChunkData chunkData, Vector3i localBlockPos, float isoValue, int textureIndex)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        /// <summary>
        /// 把该Y层缓存的默认区块数据拷给区块，没有缓存返回false
        /// </summary>
        public bool CopyDefaultChunkData(int chunkY, Chunk chunk)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public void AddDefaultChunkData(int chunkY, ChunkData chunkData, bool isHasVertex)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }
    }
}
