namespace VoxelTerrainCore
{
    /// <summary>
    /// 由区块网格生成网格数据对象（深拷贝，区块网格会被对象池复用）
    /// </summary>
    internal static class CMeshDataObjectCreator
    {
        public static CMeshData Create(Vector3i chunkPos, ChunkMesh chunkMesh)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }
    }
}
