/*
 * Builds a dual-contouring surface mesh for one chunk by flood-filling outward from cells that
 * hold surface vertices already recorded on the faces of neighbouring chunks. PreBuild must run
 * first. It caches the neighbour chunks and fills a work stack and a visited set with seed cells
 * taken from those neighbours' boundary vertex lists. Build then drains that stack in
 * CalcuVertices, which places one vertex in each crossed cell and spreads to that cell's six
 * neighbours. BuildTriangles joins the vertices around each crossed edge into a quad, and this
 * chunk's own face vertices are then written into the mesh's boundary lists, where later neighbour
 * builds can seed from them.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// All working state lives in instance fields, so one instance builds only one chunk at a time,
    /// from PreBuild through Build.
    /// </summary>
    internal class FlatSurface
    {
        /// <summary>
        /// Per-cell result written by CalcuVertices and read by BuildTriangles; vertexIndex is -1
        /// for a cell that got no vertex in the current build.
        /// </summary>
        private struct CellInfo
        {
            /// <summary>
            /// True only for cells where a vertex was placed during this build; BuildTriangles uses
            /// it to pick the cells that emit quads.
            /// </summary>
            public bool border;
            public int vertexIndex;
            /// <summary>
            /// Own copy of the cell's edge data, because the shared _vData is overwritten for every
            /// cell visited.
            /// </summary>
            public DualContouringCell.EdgeInfo[] edgeInfo;
        }
        /// <summary>
        /// Cells run from 0 to N inclusive on each axis, where N is BlockNumPerAxisInAChunk, so the
        /// array holds N+1 per axis; the layer at N reaches into the next chunk's first blocks.
        /// </summary>
        private CellInfo[,,] _cellInfo;
        /// <summary>
        /// One reusable cell; SetCellPoints overwrites all eight corner slots before each
        /// GetVertexData call.
        /// </summary>
        private DualContouringCell cell = new DualContouringCell();
        /// <summary>
        /// Reused output of GetVertexData; its arrays are cloned before being stored anywhere.
        /// </summary>
        private DualContouringCell.VertexData _vData = new DualContouringCell.VertexData();
        // blocksize in vector3
        private Vector3 _SizeBlock = Vector3.zero;
        /// <summary>
        /// Scratch value for the world-space vertex being built in CalcuVertices.
        /// </summary>
        private Vector3 _vertexPosition = Vector3.zero;
        //local blockpos in a chunk
        private Vector3i _localPos = Vector3i.zero;

        //contains nieighbours
        private Dictionary<Vector3i, Chunk> _dictChunkNeihbour = new Dictionary<Vector3i, Chunk>();

        /// <summary>
        /// Holds every position queued in this build, seeds included, so each cell is evaluated at
        /// most once.
        /// </summary>
        private HashSet<Vector3i> _setCheck = new HashSet<Vector3i>(); //布尔检查
        /// <summary>
        /// Used as a LIFO stack: CalcuVertices pops from the end and pushes new cells onto the end.
        /// </summary>
        private List<Vector3i> _lstWaitCalculate = new List<Vector3i>(); //待计算Block

        // store vertices on the boundary,in a chunk, keep for next time calculating
        private Dictionary<Vector3i, Dictionary<Vector3i, int>> _boundarySurfaceIndices = new Dictionary<Vector3i, Dictionary<Vector3i, int>>();

        /// <summary>
        /// The six face-direction keys are created once here; ClearBoundary and CalcuVertices index
        /// them without checking.
        /// </summary>
        public FlatSurface()
        {
            // N+1 per axis matches the inclusive 0..N range that the flood fill can reach.
            _cellInfo = new CellInfo[VoxelMap.BlockNumPerAxisInAChunk + 1, VoxelMap.BlockNumPerAxisInAChunk + 1, VoxelMap.BlockNumPerAxisInAChunk + 1];
            // Scales the cell-relative vertex position from GetVertexData into world units.
            _SizeBlock.Set(VoxelMap.BlockSize, VoxelMap.BlockSize, VoxelMap.BlockSize);

            // Each inner map goes from a local block position to the vertex index placed there on
            // that face.
            _boundarySurfaceIndices.Add(Vector3i.left, new Dictionary<Vector3i, int>());
            _boundarySurfaceIndices.Add(Vector3i.right, new Dictionary<Vector3i, int>());
            _boundarySurfaceIndices.Add(Vector3i.forward, new Dictionary<Vector3i, int>());
            _boundarySurfaceIndices.Add(Vector3i.back, new Dictionary<Vector3i, int>());
            _boundarySurfaceIndices.Add(Vector3i.up, new Dictionary<Vector3i, int>());
            _boundarySurfaceIndices.Add(Vector3i.down, new Dictionary<Vector3i, int>());
        }

        /// <summary>
        /// Empties the six maps but keeps them, so the keys stay valid for the next build.
        /// </summary>
        private void ClearBoundary()
        {
            _boundarySurfaceIndices[Vector3i.left].Clear();
            _boundarySurfaceIndices[Vector3i.right].Clear();
            _boundarySurfaceIndices[Vector3i.forward].Clear();
            _boundarySurfaceIndices[Vector3i.back].Clear();
            _boundarySurfaceIndices[Vector3i.up].Clear();
            _boundarySurfaceIndices[Vector3i.down].Clear();
        }
        /// <summary>
        /// Pre Building calculate blocks in six faces, right-handed system.Right-left,up-down,forward-back
        /// </summary>
        /// <param name="chunk"></param>
        /// <returns>return false means there is no vertex at all. otherwise return true</returns>
        public bool PreBuild(Chunk chunk)
        {
            // Must run before the checks below, because they index keys that this sets.
            SetNeihbourChunk(chunk);

            //a chunk does not have vertices
            if (_dictChunkNeihbour[Vector3i.left] == null || !_dictChunkNeihbour[Vector3i.left].isBoundaryHasVertex)
            {
                // The nesting falls through to the seeding code as soon as any one of left, back,
                // down, right or forward exists and reports a boundary vertex.
                if (_dictChunkNeihbour[Vector3i.back] == null || !_dictChunkNeihbour[Vector3i.back].isBoundaryHasVertex)
                {
                    if (_dictChunkNeihbour[Vector3i.down] == null || !_dictChunkNeihbour[Vector3i.down].isBoundaryHasVertex)
                    {
                        if (_dictChunkNeihbour[Vector3i.right] == null || !_dictChunkNeihbour[Vector3i.right].isBoundaryHasVertex)
                        {
                            if (_dictChunkNeihbour[Vector3i.forward] == null || !_dictChunkNeihbour[Vector3i.forward].isBoundaryHasVertex)
                            {
                                // Reached only when each of the five checked neighbours is missing
                                // or reports no boundary vertex; the up neighbour is not consulted
                                // here.
                                return false;
                            }
                        }
                    }
                }
            }

            // Both collections are cleared before seeding so nothing from the previous chunk takes
            // part in this build.
            _lstWaitCalculate.Clear();
            _setCheck.Clear();
            // False means no neighbour face supplied a seed cell, so the flood fill would have
            // nothing to start from.
            if (!GetNeihbourBlock())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Consumes the stack and visited set that PreBuild prepared. It returns true on every
        /// path; callers see an empty result only through the chunkMesh counts. Face vertices are
        /// published only when triangles exist, so a chunk that produces vertices but no triangles
        /// leaves its boundary lists empty.
        /// </summary>
        public bool Build(Chunk chunk, ChunkMesh chunkMesh)
        {
            chunkMesh.Clear();
            // Must come before CalcuVertices, because Dictionary.Add there throws on keys left
            // over from the previous chunk.
            ClearBoundary();
            CalcuVertices(chunk, chunkMesh);
            if (chunkMesh.vertices.Count > 0)
            {
                BuildTriangles(chunk, chunkMesh);
                if (chunkMesh.indices.Count > 0)
                {
                    ApplyBoundaryToChunkMesh(Vector3i.left, chunkMesh);
                    ApplyBoundaryToChunkMesh(Vector3i.right, chunkMesh);
                    ApplyBoundaryToChunkMesh(Vector3i.up, chunkMesh);
                    ApplyBoundaryToChunkMesh(Vector3i.down, chunkMesh);
                    ApplyBoundaryToChunkMesh(Vector3i.forward, chunkMesh);
                    ApplyBoundaryToChunkMesh(Vector3i.back, chunkMesh);
                }
            }
            return true;
        }

        /// <summary>
        /// Stores ten keys: the seven positive-side offsets serve GetBlockSafeNeighbours for
        /// corners at or past N, and down, back and left serve seeding. Readers treat a null entry
        /// as no neighbour.
        /// </summary>
        private void SetNeihbourChunk(Chunk chunk)
        {
            _dictChunkNeihbour.Clear();
            _dictChunkNeihbour[Vector3i.right] = chunk.GetBuildingNeighbour(Vector3i.right);
            _dictChunkNeihbour[Vector3i.up] = chunk.GetBuildingNeighbour(Vector3i.up);
            _dictChunkNeihbour[Vector3i.up_right] = chunk.GetBuildingNeighbour(Vector3i.up_right);
            _dictChunkNeihbour[Vector3i.forward] = chunk.GetBuildingNeighbour(Vector3i.forward);
            _dictChunkNeihbour[Vector3i.forward_right] = chunk.GetBuildingNeighbour(Vector3i.forward_right);
            _dictChunkNeihbour[Vector3i.forward_up] = chunk.GetBuildingNeighbour(Vector3i.forward_up);
            _dictChunkNeihbour[Vector3i.forward_right_up] = chunk.GetBuildingNeighbour(Vector3i.forward_right_up);
            _dictChunkNeihbour[Vector3i.down] = chunk.GetBuildingNeighbour(Vector3i.down);
            _dictChunkNeihbour[Vector3i.back] = chunk.GetBuildingNeighbour(Vector3i.back);
            _dictChunkNeihbour[Vector3i.left] = chunk.GetBuildingNeighbour(Vector3i.left);
        }

        /// <summary>
        /// DC algorithm, set DC cell's eight corners.
        /// </summary>
        /// <param name="blockPos"></param>
        /// <param name="chunk"></param>
        private void SetCellPoints(Vector3i blockPos, Chunk chunk)
        {
            // Corner order: 0 is the base, 1 is +x, 2 is +x+z and 3 is +z; corners 4 to 7 repeat
            // the same four one step up in y. For base (2,0,5), corner 6 is (3,1,6).
            GetBlockSafeNeighbours(0, chunk, blockPos);

            blockPos.x++;
            GetBlockSafeNeighbours(1, chunk, blockPos);

            blockPos.z++;
            GetBlockSafeNeighbours(2, chunk, blockPos);

            blockPos.x--;
            GetBlockSafeNeighbours(3, chunk, blockPos);
            // Returns to the base x and z before stepping up, so corners 4 to 7 mirror corners 0
            // to 3.
            blockPos.z--;
            blockPos.y++;
            GetBlockSafeNeighbours(4, chunk, blockPos);

            blockPos.x++;
            GetBlockSafeNeighbours(5, chunk, blockPos);

            blockPos.z++;
            GetBlockSafeNeighbours(6, chunk, blockPos);

            blockPos.x--;
            GetBlockSafeNeighbours(7, chunk, blockPos);
        }

        /// <summary>
        /// Get DC Cell's point
        /// isoValue and bool word
        /// </summary>
        /// <param name="index"></param>
        /// <param name="chunk"></param>
        /// <param name="localBlockPosition"></param>
        private void GetBlockSafeNeighbours(int index, Chunk chunk, Vector3i localBlockPosition)
        {
            // Corner coordinates range from 0 to N+1, and only values of N or more move to a
            // neighbour chunk. For example, corner (N,3,N+1) gets offset (1,0,1), so it reads the
            // chunk one step along +x and +z.
            Vector3i chunkOffset = Vector3i.zero;
            if (localBlockPosition.x >= VoxelMap.BlockNumPerAxisInAChunk)
            {
                chunkOffset.x = 1;
            }
            if (localBlockPosition.y >= VoxelMap.BlockNumPerAxisInAChunk)
            {
                chunkOffset.y = 1;
            }
            if (localBlockPosition.z >= VoxelMap.BlockNumPerAxisInAChunk)
            {
                chunkOffset.z = 1;
            }

            // The Dictionary indexer throws if the offset is not one of the keys SetNeihbourChunk
            // stored, so every combination of the three positive axes must be among them.
            if (chunkOffset != Vector3i.zero)
            {
                chunk = _dictChunkNeihbour[chunkOffset];
            }

            // A null chunk, either from a missing neighbour or from the lookup above, gives the
            // corner fixed values instead of voxel data.
            if (chunk != null)
            {
                // Converts the position into the selected chunk's own block coordinates before
                // reading its data.
                localBlockPosition = VoxelMap.BlockPosToLocalBlockPos(localBlockPosition);
                KeyValuePair<float, bool> pair = chunk.chunkData.GetIsoValueDirtyPair(localBlockPosition);
                cell.blockIsoValues[index] = pair.Key;
                cell.blockDirtyFlags[index] = pair.Value;
                // Records which chunk and local position supplied this corner, next to its iso
                // value and dirty flag.
                cell.blocks[index] = new KeyValuePair<Chunk, Vector3i>(chunk, localBlockPosition);
            }
            else
            {
                ///这样是为了 炸坑的时候 没刷新出来  有坑
                cell.blockIsoValues[index] = 1f;
                cell.blockDirtyFlags[index] = false;
                cell.blocks[index] = new KeyValuePair<Chunk, Vector3i>(null, Vector3i.zero);
            }
        }

        /// <summary>
        /// Seeds the flood fill from neighbours' face vertices. Each neighbour's vertex index is
        /// mapped back to its block position, and only the axis across the shared face is
        /// rewritten. For example, a vertex of the left neighbour at block (N,5,7) on its right
        /// face becomes seed (0,5,7) here. The up neighbour is not read.
        /// </summary>
        private bool GetNeihbourBlock()
        {

            Chunk chunk;
            Vector3i blockPos = Vector3i.zero;

            // The down neighbour's up face lies on this chunk's y = 0 layer; the other four faces
            // below follow the same pattern.
            chunk = _dictChunkNeihbour[Vector3i.down];
            if (chunk != null && chunk.Mesh != null && chunk.Mesh.boundarySurfaceIndices[Vector3i.up].Count != 0)
            {
                foreach (int chunkIndex in chunk.Mesh.boundarySurfaceIndices[Vector3i.up])
                {
                    blockPos = chunk.Mesh.vertice2BlockIndex[chunkIndex];
                    blockPos.y = 0;
                    _setCheck.Add(blockPos);
                }
            }

            chunk = _dictChunkNeihbour[Vector3i.back];
            if (chunk != null && chunk.Mesh != null && chunk.Mesh.boundarySurfaceIndices[Vector3i.forward].Count != 0)
            {
                foreach (int chunkIndex in chunk.Mesh.boundarySurfaceIndices[Vector3i.forward])
                {
                    blockPos = chunk.Mesh.vertice2BlockIndex[chunkIndex];
                    blockPos.z = 0;
                    _setCheck.Add(blockPos);
                }
            }

            chunk = _dictChunkNeihbour[Vector3i.forward];
            if (chunk != null && chunk.Mesh != null && chunk.Mesh.boundarySurfaceIndices[Vector3i.back].Count != 0)
            {
                foreach (int chunkIndex in chunk.Mesh.boundarySurfaceIndices[Vector3i.back])
                {
                    blockPos = chunk.Mesh.vertice2BlockIndex[chunkIndex];
                    // The forward neighbour's back face (z = 0 there) corresponds to this chunk's
                    // last layer, z = N.
                    blockPos.z = VoxelMap.BlockNumPerAxisInAChunk;
                    _setCheck.Add(blockPos);
                }
            }

            chunk = _dictChunkNeihbour[Vector3i.left];
            if (chunk != null && chunk.Mesh != null && chunk.Mesh.boundarySurfaceIndices[Vector3i.right].Count != 0)
            {
                foreach (int chunkIndex in chunk.Mesh.boundarySurfaceIndices[Vector3i.right])
                {
                    blockPos = chunk.Mesh.vertice2BlockIndex[chunkIndex];
                    blockPos.x = 0;
                    _setCheck.Add(blockPos);
                }
            }

            chunk = _dictChunkNeihbour[Vector3i.right];
            if (chunk != null && chunk.Mesh != null && chunk.Mesh.boundarySurfaceIndices[Vector3i.left].Count != 0)
            {
                foreach (int chunkIndex in chunk.Mesh.boundarySurfaceIndices[Vector3i.left])
                {
                    ///bug修复，通过索引查到的src chunk 上的 localBlockPos的坐标值
                    blockPos = chunk.Mesh.vertice2BlockIndex[chunkIndex];
                    // The right neighbour's left face (x = 0 there) becomes x = N here, so a seed
                    // (0,2,4) on that chunk becomes (N,2,4).
                    blockPos.x = VoxelMap.BlockNumPerAxisInAChunk;
                    _setCheck.Add(blockPos);
                }
            }

            // Seeds are already in _setCheck, so the flood fill never queues them again; their
            // stack order follows the set's enumeration.
            _lstWaitCalculate.AddRange(_setCheck);

            return _lstWaitCalculate.Count != 0;
        }

        /// <summary>
        /// Performs a depth-first flood fill over cells. Each popped cell gets its eight corners
        /// loaded; if GetVertexData finds a crossing, the cell gets one vertex and its unvisited
        /// face neighbours are pushed. Cells without a crossing do not spread, so the fill follows
        /// the surface only.
        /// </summary>
        private void CalcuVertices(Chunk chunk, ChunkMesh chunkMesh)
        {
            bool boundaryFlag = false;
            bool xL = false, xR = false, yD = false, yU = false, zB = false, zF = false;

            // Only vertexIndex and border are reset; edgeInfo keeps old data, but BuildTriangles
            // reads it only where border was set in this build.
            for (int i = 0; i <= VoxelMap.BlockNumPerAxisInAChunk; i++)
            {
                for (int j = 0; j <= VoxelMap.BlockNumPerAxisInAChunk; j++)
                {
                    for (int k = 0; k <= VoxelMap.BlockNumPerAxisInAChunk; k++)
                    {
                        _cellInfo[i, j, k].vertexIndex = -1;
                        _cellInfo[i, j, k].border = false;
                    }
                }
            }
            while (_lstWaitCalculate.Count > 0)
            {
                //Stack
                _localPos = _lstWaitCalculate[_lstWaitCalculate.Count - 1];
                _lstWaitCalculate.RemoveAt(_lstWaitCalculate.Count - 1);
                // The boundary flags describe only the cell just popped, so they are reset every
                // iteration.
                xL = xR = yD = yU = zB = zF = boundaryFlag = false;

                /*preCalculate block,depend the datablock gets from neighbour chunk ,neccesory!!*/
                SetCellPoints(_localPos, chunk);
                // True when the surface crosses this cell, in which case _vData holds its vertex
                // and edge data.
                bool flag = cell.GetVertexData(ref _vData);//is cell cross with an edge
                if (flag)
                {
                    #region isoSurface is a boundary;存储信息，用于下一次计算的condition
                    // A cell can sit on up to three faces at once; (0,0,0) sets xL, yD and zB.
                    if (_localPos.x == 0)
                    {
                        xL = boundaryFlag = true;
                    }
                    if (_localPos.x == VoxelMap.BlockNumPerAxisInAChunk)
                    {
                        xR = boundaryFlag = true;
                    }
                    if (_localPos.y == 0)
                    {
                        yD = boundaryFlag = true;
                    }
                    if (_localPos.y == VoxelMap.BlockNumPerAxisInAChunk)
                    {
                        yU = boundaryFlag = true;
                    }
                    if (_localPos.z == 0)
                    {
                        zB = boundaryFlag = true;
                    }
                    if (_localPos.z == VoxelMap.BlockNumPerAxisInAChunk)
                    {
                        zF = boundaryFlag = true;
                    }
                    #endregion

                    _cellInfo[_localPos.x, _localPos.y, _localPos.z].border = flag;
                    // The count before Add equals the index the vertex is about to receive.
                    int verticeIndex = chunkMesh.vertices.Count;
                    _cellInfo[_localPos.x, _localPos.y, _localPos.z].vertexIndex = verticeIndex;

                    // Cloned because _vData is reused for the next cell.
                    _cellInfo[_localPos.x, _localPos.y, _localPos.z].edgeInfo = (DualContouringCell.EdgeInfo[])_vData.edgeInfo.Clone();

                    // Example with BlockSize 2: position (0.5,0.5,0.5) scales to (1,1,1); adding
                    // localPos (3,0,1) times 2 gives (7,1,3), and adding a chunk origin of
                    // (64,0,0) gives (71,1,3).
                    _vertexPosition = Vector3.Scale(_vData.position, _SizeBlock);
                    _vertexPosition = _vertexPosition + _localPos * VoxelMap.BlockSize + chunk.ChunkWorldPosition;

                    // Both maps are filled; vertice2BlockIndex is what a neighbour's
                    // GetNeihbourBlock later uses to turn boundary vertex indices back into block
                    // positions.
                    chunkMesh.block2VerticeIndex[_localPos] = verticeIndex;
                    chunkMesh.vertice2BlockIndex[verticeIndex] = _localPos;
                    chunkMesh.vertices.Add(_vertexPosition);
                    chunkMesh.blendFactors.Add((float[])_vData.blendFactors.Clone());

                    //6 container
                    Vector3i checkPos = _localPos + Vector3i.right;
                    // A step is skipped when the cell lies on the face in that direction, which
                    // keeps every position within 0..N on each axis.
                    if (!xR && !_setCheck.Contains(checkPos))
                    {
                        _setCheck.Add(checkPos);
                        _lstWaitCalculate.Add(checkPos);
                    }

                    checkPos = _localPos + Vector3i.left;
                    if (!xL && !_setCheck.Contains(checkPos))
                    {
                        _setCheck.Add(checkPos);
                        _lstWaitCalculate.Add(checkPos);
                    }

                    checkPos = _localPos + Vector3i.up;
                    if (!yU && !_setCheck.Contains(checkPos))
                    {
                        _setCheck.Add(checkPos);
                        _lstWaitCalculate.Add(checkPos);
                    }

                    checkPos = _localPos + Vector3i.down;
                    if (!yD && !_setCheck.Contains(checkPos))
                    {
                        _setCheck.Add(checkPos);
                        _lstWaitCalculate.Add(checkPos);
                    }

                    checkPos = _localPos + Vector3i.back;
                    if (!zB && !_setCheck.Contains(checkPos))
                    {
                        _setCheck.Add(checkPos);
                        _lstWaitCalculate.Add(checkPos);
                    }

                    checkPos = _localPos + Vector3i.forward;
                    if (!zF && !_setCheck.Contains(checkPos))
                    {
                        _setCheck.Add(checkPos);
                        _lstWaitCalculate.Add(checkPos);
                    }


                    #region vertices of the boundary;用于下一次的condition
                    // Each position is popped only once, so Dictionary.Add never meets a duplicate
                    // key within one build.
                    if (boundaryFlag)
                    {
                        if (xL)
                        {
                            _boundarySurfaceIndices[Vector3i.left].Add(_localPos, (short)verticeIndex);
                        }
                        if (xR)
                        {
                            _boundarySurfaceIndices[Vector3i.right].Add(_localPos, (short)verticeIndex);
                        }
                        if (yU)
                        {
                            _boundarySurfaceIndices[Vector3i.up].Add(_localPos, (short)verticeIndex);
                        }
                        if (yD)
                        {
                            _boundarySurfaceIndices[Vector3i.down].Add(_localPos, (short)verticeIndex);
                        }
                        if (zF)
                        {
                            _boundarySurfaceIndices[Vector3i.forward].Add(_localPos, (short)verticeIndex);
                        }
                        if (zB)
                        {
                            _boundarySurfaceIndices[Vector3i.back].Add(_localPos, (short)verticeIndex);
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Copies one face's vertex indices into the mesh list, ordered by block position instead
        /// of by the dictionary's enumeration order.
        /// </summary>
        private void ApplyBoundaryToChunkMesh(Vector3i direction, ChunkMesh chunkMesh)
        {
            if (_boundarySurfaceIndices[direction].Count > 0)
            {
                // The keys are copied out so they can be sorted without touching the dictionary.
                List<Vector3i> lstBlock = new List<Vector3i>(_boundarySurfaceIndices[direction].Keys);
                SortBlockPos(lstBlock);

                foreach (Vector3i localPos in lstBlock)
                {
                    chunkMesh.boundarySurfaceIndices[direction].Add(_boundarySurfaceIndices[direction][localPos]);
                }
            }
        }

        /// <summary>
        /// Sorts ascending by x, then y, then z. For example, (1,5,0) comes after (1,2,9) because x
        /// ties and y differs by 3.
        /// </summary>
        private void SortBlockPos(List<Vector3i> blocks)
        {
            blocks.Sort((blockA, blockB) =>
            {
                Vector3i offset = blockA - blockB;
                if (offset.x != 0)
                {
                    return Math.Sign(offset.x);
                }
                else if (offset.y != 0)
                {
                    return Math.Sign(offset.y);
                }
                else if (offset.z != 0)
                {
                    return Math.Sign(offset.z);
                }
                return 0;
            });
        }

        /// <summary>
        /// The loops stop below N so that the +1 neighbours stay inside the N+1 array; cells in
        /// layer N are never the first cell A and appear only as B, C or D.
        /// </summary>
        private void BuildTriangles(Chunk chunk, ChunkMesh chunkMesh)
        {
            for (int i = 0; i < VoxelMap.BlockNumPerAxisInAChunk; i++)
            {
                for (int j = 0; j < VoxelMap.BlockNumPerAxisInAChunk; j++)
                {
                    for (int k = 0; k < VoxelMap.BlockNumPerAxisInAChunk; k++)
                    {
                        if (_cellInfo[i, j, k].border)
                        {
                            //iterate all directions,生成面
                            for (int dir = 0; dir < _cellInfo[i, j, k].edgeInfo.Length; dir++)
                            {
                                // Each crossed edge gives one quad, formed from the vertices of
                                // the four cells that share that edge.
                                if (_cellInfo[i, j, k].edgeInfo[dir].isCrossedEdge)
                                {
                                    CellInfo neighbourACell = _cellInfo[i, j, k];
                                    CellInfo neighbourBCell, neighbourCCell;

                                    #region detect face,caution
                                    // For dir 0 the four cells differ in y and z, so the shared
                                    // edge runs along x.
                                    if (dir == 0)
                                    {
                                        neighbourBCell = _cellInfo[i, j, k + 1];
                                        neighbourCCell = _cellInfo[i, j + 1, k];
                                        CellInfo neighbourDCell = _cellInfo[i, j + 1, k + 1];

                                        // If any of the three other cells has no vertex, the whole
                                        // quad is dropped and a message is logged.
                                        if (neighbourBCell.vertexIndex < 0 || neighbourCCell.vertexIndex < 0 || neighbourDCell.vertexIndex < 0)
                                        {
                                            Debug.Log("Bad triangle: the model will contain holes! ");
                                            continue;
                                        }

                                        // Both windings split quad A-B-D-C along the A-D diagonal;
                                        // isFlip emits A-D-B and A-C-D instead of A-B-D and A-D-C,
                                        // which reverses the facing.
                                        if (_cellInfo[i, j, k].edgeInfo[dir].isFlip)
                                        {
                                            chunkMesh.indices.Add(neighbourACell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourDCell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourBCell.vertexIndex);

                                            chunkMesh.indices.Add(neighbourACell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourCCell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourDCell.vertexIndex);
                                        }
                                        else
                                        {
                                            chunkMesh.indices.Add(neighbourACell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourBCell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourDCell.vertexIndex);

                                            chunkMesh.indices.Add(neighbourACell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourDCell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourCCell.vertexIndex);
                                        }
                                    }
                                    else if (dir == 1)
                                    {
                                        // For dir 1 the cells differ in x and z, so the shared
                                        // edge runs along y.
                                        neighbourBCell = _cellInfo[i, j, k + 1];
                                        neighbourCCell = _cellInfo[i + 1, j, k];
                                        CellInfo neighbourDCell = _cellInfo[i + 1, j, k + 1];

                                        if (neighbourBCell.vertexIndex < 0 || neighbourCCell.vertexIndex < 0 || neighbourDCell.vertexIndex < 0)
                                        {
                                            Debug.Log("Bad triangle: the model will contain holes! ");
                                            continue;
                                        }

                                        if (_cellInfo[i, j, k].edgeInfo[dir].isFlip)
                                        {
                                            chunkMesh.indices.Add(neighbourACell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourDCell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourBCell.vertexIndex);

                                            chunkMesh.indices.Add(neighbourACell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourCCell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourDCell.vertexIndex);
                                        }
                                        else
                                        {
                                            chunkMesh.indices.Add(neighbourACell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourBCell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourDCell.vertexIndex);

                                            chunkMesh.indices.Add(neighbourACell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourDCell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourCCell.vertexIndex);
                                        }
                                    }
                                    else
                                    {
                                        // Any dir other than 0 or 1 lands here; these cells differ
                                        // in x and y, so the shared edge runs along z.
                                        neighbourBCell = _cellInfo[i, j + 1, k];
                                        neighbourCCell = _cellInfo[i + 1, j, k];
                                        CellInfo neighbourDCell = _cellInfo[i + 1, j + 1, k];

                                        if (neighbourBCell.vertexIndex < 0 || neighbourCCell.vertexIndex < 0 || neighbourDCell.vertexIndex < 0)
                                        {
                                            Debug.Log("Bad triangle: the model will contain holes! ");
                                            continue;
                                        }

                                        if (_cellInfo[i, j, k].edgeInfo[dir].isFlip)
                                        {
                                            chunkMesh.indices.Add(neighbourACell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourDCell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourBCell.vertexIndex);

                                            chunkMesh.indices.Add(neighbourACell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourCCell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourDCell.vertexIndex);
                                        }
                                        else
                                        {
                                            chunkMesh.indices.Add(neighbourACell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourBCell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourDCell.vertexIndex);

                                            chunkMesh.indices.Add(neighbourACell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourDCell.vertexIndex);
                                            chunkMesh.indices.Add(neighbourCCell.vertexIndex);
                                        }
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
