/*
 * Builds and post-processes one chunk's mesh through a single shared instance. That instance
 * creates a dual-contouring generator and a flat-surface generator when first needed.
 * IsCanUseFlatBuild asks the flat generator whether it can build, and FlatBuild or Build then
 * fills the ChunkMesh. Afterwards, ComputeUnSmoothedNormals gives each vertex a normal, and
 * HarmonizeTwinVertices makes the normals and positions on each chunk face match the neighbouring
 * meshes. The blend steps read those normals to weight textures per vertex, then shrink each
 * weight array to the textures actually used. Clear drops both generators, so the next call
 * creates fresh ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 区块网格构建：双轮廓或平坦地形生成，以及生成后的法线、接缝和混合权值处理
    /// </summary>
    internal class ChunkBuilder
    {
        /// <summary>
        /// Created by the first GetInstance call and kept afterwards; Clear resets only the
        /// generators, not this instance.
        /// </summary>
        private static ChunkBuilder _instance;

        /// <summary>
        /// 双轮廓生成器和平坦地形生成器（按当前区块格子数创建，Clear后重建）
        /// </summary>
        private DualContouring _dualContouring;
        /// <summary>
        /// Null until first read through the FlatSurface property and again after Clear.
        /// </summary>
        private FlatSurface _flatSurface;

        /// <summary>
        /// 区块六个面的方向
        /// </summary>
        private static readonly Vector3i[] _boundaryDirections = { Vector3i.left, Vector3i.right, Vector3i.down, Vector3i.up, Vector3i.back, Vector3i.forward };

        /// <summary>
        /// Reused across calls; RemoveUnuseBlendFactor clears it first, so nothing carries over
        /// from one mesh to the next.
        /// </summary>
        private HashSet<int> _usedTextureIndices = new HashSet<int>();

        public static ChunkBuilder GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ChunkBuilder();
            }
            return _instance;
        }

        /// <summary>
        /// Lazy getter: the first read after construction or Clear creates the generator, and later
        /// reads return that same object.
        /// </summary>
        private DualContouring DualContouring
        {
            get
            {
                if (_dualContouring == null)
                {
                    _dualContouring = new DualContouring();
                }
                return _dualContouring;
            }
        }

        private FlatSurface FlatSurface
        {
            get
            {
                if (_flatSurface == null)
                {
                    _flatSurface = new FlatSurface();
                }
                return _flatSurface;
            }
        }

        /// <summary>
        /// 相邻区块的边界上有顶点时，可以从边界出发只生成表面
        /// </summary>
        public bool IsCanUseFlatBuild(Chunk chunk)
        {
            // PreBuild and the later FlatBuild run on the same FlatSurface object, unless Clear
            // runs between them and a new one is created.
            return FlatSurface.PreBuild(chunk);
        }

        public void FlatBuild(Chunk chunk, ChunkMesh chunkMesh)
        {
            FlatSurface.Build(chunk, chunkMesh);
        }

        public void Build(Chunk chunk, ChunkMesh chunkMesh)
        {
            DualContouring.Build(chunk, chunkMesh);
        }

        /// <summary>
        /// 每个顶点的法线：相邻三角面法线（按面积加权）之和
        /// </summary>
        public void ComputeUnSmoothedNormals(ChunkMesh chunkMesh)
        {
            List<Vector3> vertices = chunkMesh.vertices;
            List<Vector3> normals = chunkMesh.unsmoothedNormals;
            // Rebuilt as one zero vector per vertex, so normals[i] always belongs to vertices[i].
            normals.Clear();
            for (int i = 0; i < vertices.Count; i++)
            {
                normals.Add(Vector3.zero);
            }
            List<int> indices = chunkMesh.indices;
            // Reads indices three at a time, and a trailing group of fewer than three is ignored.
            // The cross product's length is twice the triangle's area, so bigger faces count more:
            // edges (2,0,0) and (0,3,0) give (0,0,6). Its direction follows the winding order.
            for (int i = 0; i + 2 < indices.Count; i += 3)
            {
                int a = indices[i];
                int b = indices[i + 1];
                int c = indices[i + 2];
                Vector3 faceNormal = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                normals[a] += faceNormal;
                normals[b] += faceNormal;
                normals[c] += faceNormal;
            }
            // Unity's normalized returns a zero vector for a near-zero input, so a vertex used by
            // no triangle keeps a zero normal.
            for (int i = 0; i < normals.Count; i++)
            {
                normals[i] = normals[i].normalized;
            }
        }

        /// <summary>
        /// 与相邻区块的边界顶点和法线保持一致
        /// </summary>
        public void HarmonizeTwinVertices(ChunkMesh chunkMesh, Chunk chunk)
        {
            foreach (Vector3i dir in _boundaryDirections)
            {
                // The dictionary indexer throws on a missing key, so boundarySurfaceIndices must
                // hold a list for all six directions.
                List<int> boundary = chunkMesh.boundarySurfaceIndices[dir];
                if (boundary.Count == 0)
                {
                    continue;
                }
                Chunk neighbour = chunk.GetNeighbour(dir);
                // Skipped when there is no neighbour, when the neighbour has no mesh yet, or when
                // both chunks share this same mesh object.
                if (neighbour == null || neighbour.Mesh == null || neighbour.Mesh == chunkMesh)
                {
                    continue;
                }
                ChunkMesh neighbourMesh = neighbour.Mesh;
                // The neighbour's normals are not computed yet, so twinIndex could not index both
                // of its lists.
                if (neighbourMesh.unsmoothedNormals.Count != neighbourMesh.vertices.Count)
                {
                    continue;
                }
                // 本区块边界上的格子在邻居里的局部坐标
                Vector3i offset = dir * VoxelMap.BlockNumPerAxisInAChunk;
                foreach (int index in boundary)
                {
                    Vector3i blockPos;
                    int twinIndex;
                    // Vertices with no block entry, or whose block has no vertex in the neighbour,
                    // are left as they are.
                    if (!chunkMesh.vertice2BlockIndex.TryGetValue(index, out blockPos)
                        || !neighbourMesh.block2VerticeIndex.TryGetValue(blockPos - offset, out twinIndex))
                    {
                        continue;
                    }
                    // Both inputs are unit length or zero, so their normalized sum weights the two
                    // sides equally. Both meshes get the result, so shading matches across the
                    // seam.
                    Vector3 normal = (chunkMesh.unsmoothedNormals[index] + neighbourMesh.unsmoothedNormals[twinIndex]).normalized;
                    chunkMesh.unsmoothedNormals[index] = normal;
                    neighbourMesh.unsmoothedNormals[twinIndex] = normal;
                    // Position flows one way only: the neighbour's twin vertex takes this chunk's
                    // position, and the neighbour's mesh data is changed in place.
                    neighbourMesh.vertices[twinIndex] = chunkMesh.vertices[index];
                }
            }
        }

        public bool IsBoundaryHasVertex(ChunkMesh chunkMesh)
        {
            // Returns true as soon as any face has a boundary vertex, and false when every list is
            // empty or there are none.
            foreach (var boundary in chunkMesh.boundarySurfaceIndices.Values)
            {
                if (boundary.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 混合贴图（表面/侧面）按顶点法线分配权值
        /// </summary>
        public void ComputeCustomBlendMaterialBlendFactors(ChunkMesh chunkMesh)
        {
            // Stops at the shorter list, so vertices without a computed normal keep their old
            // factors.
            for (int i = 0; i < chunkMesh.blendFactors.Count && i < chunkMesh.unsmoothedNormals.Count; i++)
            {
                float[] blendFactors = chunkMesh.blendFactors[i];
                // The array is passed by ref and may be replaced, so it is stored back afterwards.
                MaterialMgr.Instance.ComputeBlendFactors(chunkMesh.unsmoothedNormals[i], ref blendFactors);
                chunkMesh.blendFactors[i] = blendFactors;
            }
        }

        /// <summary>
        /// 只保留用到的贴图：textureIndexList为用到的贴图索引（升序，每MaterialMgr.TexturePerDraw张一次绘制），
        /// 每个顶点的权值数组与之一一对应
        /// </summary>
        public void RemoveUnuseBlendFactor(ChunkMesh chunkMesh)
        {
            _usedTextureIndices.Clear();
            // Collects every texture index that has a positive weight at any vertex.
            foreach (float[] blendFactors in chunkMesh.blendFactors)
            {
                for (int i = 0; i < blendFactors.Length; i++)
                {
                    if (blendFactors[i] > 0f)
                    {
                        _usedTextureIndices.Add(i);
                    }
                }
            }
            // When no weight is positive, or there are no vertices, index 0 is kept so
            // textureIndexList is never empty.
            if (_usedTextureIndices.Count == 0)
            {
                _usedTextureIndices.Add(0);
            }

            List<int> textureIndexList = chunkMesh.textureIndexList;
            textureIndexList.Clear();
            textureIndexList.AddRange(_usedTextureIndices);
            // HashSet enumeration order is undefined, so the list is sorted to keep it ascending.
            textureIndexList.Sort();

            for (int v = 0; v < chunkMesh.blendFactors.Count; v++)
            {
                float[] blendFactors = chunkMesh.blendFactors[v];
                // Compacts each vertex to the used indices. With used {1,3}, factors [0,0.7,0,0.3]
                // become [0.7,0.3]. An index past a shorter array stays 0.
                float[] usedFactors = new float[textureIndexList.Count];
                for (int i = 0; i < textureIndexList.Count; i++)
                {
                    if (textureIndexList[i] < blendFactors.Length)
                    {
                        usedFactors[i] = blendFactors[textureIndexList[i]];
                    }
                }
                chunkMesh.blendFactors[v] = usedFactors;
            }
        }

        public void Clear()
        {
            _dualContouring = null;
            _flatSurface = null;
        }
    }
}
