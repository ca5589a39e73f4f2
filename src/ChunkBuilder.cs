namespace VoxelTerrainCore
{
    /// <summary>
    /// 区块网格构建：双轮廓或平坦地形生成，以及生成后的法线、接缝和混合权值处理
    /// </summary>
    internal class ChunkBuilder
    {
        private static ChunkBuilder _instance;

        public static ChunkBuilder GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ChunkBuilder();
            }
            return _instance;
        }

        public bool IsCanUseFlatBuild(Chunk chunk)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public void FlatBuild(Chunk chunk, ChunkMesh chunkMesh)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public void Build(Chunk chunk, ChunkMesh chunkMesh)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public void ComputeUnSmoothedNormals(ChunkMesh chunkMesh)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        /// <summary>
        /// 与相邻区块的边界顶点和法线保持一致
        /// </summary>
        public void HarmonizeTwinVertices(ChunkMesh chunkMesh, Chunk chunk)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public bool IsBoundaryHasVertex(ChunkMesh chunkMesh)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public void ComputeCustomBlendMaterialBlendFactors(ChunkMesh chunkMesh)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public void RemoveUnuseBlendFactor(ChunkMesh chunkMesh)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public void Clear()
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }
    }
}
