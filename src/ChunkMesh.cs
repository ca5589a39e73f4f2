/*
 * Holds the mesh output for one terrain chunk: vertex positions, per-vertex blend factors,
 * unsmoothed normals, triangle indices, per-side boundary vertex indices, material indices,
 * block-to-vertex maps in both directions, and per-cell dual-contouring data. Instances come from
 * the shared static Pool. Mesher code fills them, Clone or CloneTo duplicates them, and Free
 * empties them. Lists are copied element by element. Reference-type contents, such as blend-factor
 * arrays, end up shared between a mesh and its copy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// Terrain data of a sub terrain body
    /// </summary>
    class ChunkMesh : SimpleObject
    {
        /// <summary>
        /// Pool of ChunkMesh
        /// </summary>
        public static SimpleObecjtPool<ChunkMesh> Pool = new SimpleObecjtPool<ChunkMesh>(64);

        /// <summary>
        /// Vertex data array
        /// </summary>
        public List<Vector3> vertices = new List<Vector3>();

        /// <summary>
        /// Normalized vertex blend factors
        /// </summary>
        public List<float[]> blendFactors = new List<float[]>();

        /// <summary>
        /// The triangle vertex indices array
        /// </summary>
        public List<int> indices = new List<int>();

        /// <summary>
        /// normal array of vertices
        /// </summary>
        public List<Vector3> unsmoothedNormals = new List<Vector3>();

        /// <summary>
        /// Boundary vertex indices of each side
        /// </summary>
        public Dictionary<Vector3i, List<int>> boundarySurfaceIndices = new Dictionary<Vector3i, List<int>>();

        /// <summary>
        /// Indices of materials used by all vertices.
        /// The material list is defined in the material definition file of the terrain settings.
        /// </summary>
        public List<int> textureIndexList = new List<int>();

        /// <summary>
        /// The minimum material number required for terrain mesh.
        /// The materials using the same shader are grouped to render different part of meshes.
        /// </summary>
        public int needMatNumber;//需要的材质数量

        /// <summary>
        /// Mapping from block position to vertices position index
        /// </summary>
        public Dictionary<Vector3i, int> block2VerticeIndex = new Dictionary<Vector3i, int>();

        /// <summary>
        /// Mapping from position index to block position
        /// </summary>
        public Dictionary<int, Vector3i> vertice2BlockIndex = new Dictionary<int, Vector3i>();

        /// <summary>
        /// The dual block data
        /// </summary>
        public DualBlockData[,,] dualBlockDatas = (DualBlockData[,,])DEFAULT_DUAL_BLOCK_DATAS.Clone();
        /// <summary>
        /// Shared template with BlockNumPerAxisInAChunk + 1 entries per axis, so 16 blocks per axis
        /// gives 17 × 17 × 17 cells, each left at the struct default (vertexIndex 0, edgeInfo
        /// null). Because it is static, it is initialized before the instance field initializer
        /// above clones it.
        /// </summary>
        private static readonly DualBlockData[,,] DEFAULT_DUAL_BLOCK_DATAS = new DualBlockData[VoxelMap.BlockNumPerAxisInAChunk + 1, VoxelMap.BlockNumPerAxisInAChunk + 1, VoxelMap.BlockNumPerAxisInAChunk + 1];
        /// <summary>
        /// The blend factors for splat mapping
        /// </summary>
        public List<float[]> dualBlendFactors = new List<float[]>();
        /// <summary>
        /// The triangle vertices array per block
        /// </summary>
        public List<Vector3> dualVertices = new List<Vector3>();

        /// <summary>
        /// ChunkMesh constructor
        /// </summary>
        public ChunkMesh()
        {
            // Registers one list per face of the chunk. Clear and Free only empty these lists and
            // never add or remove keys, so all six sides stay present unless Clone or CloneTo
            // replaces the dictionary with a copy.
            boundarySurfaceIndices.Add(Vector3i.left, new List<int>());
            boundarySurfaceIndices.Add(Vector3i.right, new List<int>());
            boundarySurfaceIndices.Add(Vector3i.forward, new List<int>());
            boundarySurfaceIndices.Add(Vector3i.back, new List<int>());
            boundarySurfaceIndices.Add(Vector3i.up, new List<int>());
            boundarySurfaceIndices.Add(Vector3i.down, new List<int>());
        }

        /// <summary>
        /// Clear all data
        /// </summary>
        public void Clear()
        {
            // Empties the geometry, material and mapping collections. Unlike Free, it leaves
            // needMatNumber, dualBlockDatas, uv, uv2 and color as they are.
            vertices.Clear();
            blendFactors.Clear();
            indices.Clear();
            unsmoothedNormals.Clear();
            textureIndexList.Clear();
            // Only the list contents change, not the dictionary itself, so clearing while
            // enumerating Keys does not break the enumeration.
            foreach (var key in boundarySurfaceIndices.Keys)
            {
                boundarySurfaceIndices[key].Clear();
            }
            block2VerticeIndex.Clear();
            vertice2BlockIndex.Clear();
            dualBlendFactors.Clear();
            dualVertices.Clear();
        }

        /// <summary>
        /// Clone a ChunkMesh instance
        /// </summary>
        /// <returns>The new instance of ChunkMesh</returns>
        public ChunkMesh Clone()
        {
            // AddRange appends, so the copy matches this mesh only if the instance returned by
            // Pool.Get starts empty.
            var chunkMesh = Pool.Get();
            chunkMesh.vertices.AddRange(vertices);
            // The float[] entries are copied as references, so both meshes point at the same
            // blend-factor arrays.
            chunkMesh.blendFactors.AddRange(blendFactors);
            chunkMesh.indices.AddRange(indices);
            chunkMesh.unsmoothedNormals.AddRange(unsmoothedNormals);
            // The copied dictionary holds its own List<int> copies, so clearing or appending to a
            // side's boundary list, as Free does, affects only one mesh.
            chunkMesh.boundarySurfaceIndices = boundarySurfaceIndices.ToDictionary(kv => kv.Key, kv => new List<int>(kv.Value));
            chunkMesh.textureIndexList.AddRange(textureIndexList);
            chunkMesh.needMatNumber = needMatNumber;
            chunkMesh.block2VerticeIndex = new Dictionary<Vector3i, int>(block2VerticeIndex);
            chunkMesh.vertice2BlockIndex = new Dictionary<int, Vector3i>(vertice2BlockIndex);
            // Array.Clone copies the struct values, but each edgeInfo array is still shared with
            // the source.
            chunkMesh.dualBlockDatas = (DualBlockData[,,])dualBlockDatas.Clone();
            chunkMesh.dualBlendFactors.AddRange(dualBlendFactors);
            chunkMesh.dualVertices.AddRange(dualVertices);
            return chunkMesh;
        }

        /// <summary>
        /// Copy to another ChunkMesh instance
        /// </summary>
        /// <param name="des">Destination of ChunkMesh</param>
        public void CloneTo(ChunkMesh des)
        {
            // Appends to whatever des already holds, while the three dictionaries and
            // dualBlockDatas are replaced outright, so des must start empty for an exact copy.
            des.vertices.AddRange(vertices);
            des.blendFactors.AddRange(blendFactors);
            des.indices.AddRange(indices);
            des.unsmoothedNormals.AddRange(unsmoothedNormals);
            des.boundarySurfaceIndices = boundarySurfaceIndices.ToDictionary(kv => kv.Key, kv => new List<int>(kv.Value));
            des.textureIndexList.AddRange(textureIndexList);
            des.needMatNumber = needMatNumber;
            des.block2VerticeIndex = new Dictionary<Vector3i, int>(block2VerticeIndex);
            des.vertice2BlockIndex = new Dictionary<int, Vector3i>(vertice2BlockIndex);
            des.dualBlockDatas = (DualBlockData[,,])dualBlockDatas.Clone();
            des.dualBlendFactors.AddRange(dualBlendFactors);
            des.dualVertices.AddRange(dualVertices);
        }

        /// <summary>
        /// Override the open interface of SimpleObject
        /// </summary>
        public override void Free()
        {
            // Returns the instance to its initial state, covering everything Clear does plus
            // needMatNumber, dualBlockDatas, uv, uv2 and color.
            this.vertices.Clear();
            this.blendFactors.Clear();
            this.indices.Clear();
            this.unsmoothedNormals.Clear();
            foreach (var surfaceIndices in this.boundarySurfaceIndices)
            {
                surfaceIndices.Value.Clear();
            }
            this.textureIndexList.Clear();
            this.needMatNumber = 0;
            this.block2VerticeIndex.Clear();
            this.vertice2BlockIndex.Clear();
            // Assigns a fresh copy of the template rather than the template itself, so later
            // writes into this mesh's cells never reach the shared default.
            this.dualBlockDatas = (DualBlockData[,,])DEFAULT_DUAL_BLOCK_DATAS.Clone();
            this.dualBlendFactors.Clear();
            this.dualVertices.Clear();
            uv.Clear();
            uv2.Clear();
            color.Clear();
        }

        /// <summary>
        /// These three lists are emptied only by Free. Clear, Clone and CloneTo neither reset nor
        /// copy them.
        /// </summary>
        public List<Vector2> uv = new List<Vector2>();
        public List<Vector2> uv2 = new List<Vector2>();
        public List<Color> color = new List<Color>();

        /// <summary>
        /// The dual block data
        /// </summary>
        public struct DualBlockData
        {
            /// <summary>
            /// The vertex index
            /// </summary>
            public int vertexIndex;
            /// <summary>
            /// The edge info
            /// </summary>
            public DualContouringCell.EdgeInfo[] edgeInfo;
        }
    }
}
