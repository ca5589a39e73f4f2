/*
 * Copies a chunk mesh's vertices, indices, unsmoothed normals, texture indices and material count
 * into a new CMeshData tagged with the chunk position. Every blend-factor array is cloned, because
 * adding the arrays themselves would share them with the pooled mesh.
 */
namespace VoxelTerrainCore
{
    /// <summary>
    /// 由区块网格生成网格数据对象（深拷贝，区块网格会被对象池复用）
    /// </summary>
    internal static class CMeshDataObjectCreator
    {
        /// <summary>
        /// chunkMesh为null（区块没有表面）时返回只有坐标的空网格数据
        /// </summary>
        public static CMeshData Create(Vector3i chunkPos, ChunkMesh chunkMesh)
        {
            CMeshData meshData = new CMeshData();
            meshData.vect3iPosition = chunkPos;
            if (chunkMesh == null)
            {
                return meshData;
            }
            meshData.meshVertices.AddRange(chunkMesh.vertices);
            meshData.meshTrianges.AddRange(chunkMesh.indices);
            meshData.meshNormals.AddRange(chunkMesh.unsmoothedNormals);
            meshData.needMatNumber = chunkMesh.needMatNumber;
            meshData.lstTextureIndex.AddRange(chunkMesh.textureIndexList);
            foreach (float[] blendFactors in chunkMesh.blendFactors)
            {
                meshData.lstBlendFactors.Add((float[])blendFactors.Clone());
            }
            return meshData;
        }
    }
}
