/*
 * Builds a chunk's dual-contouring mesh in two passes over a grid of (N+1)³ cells, where N is
 * VoxelMap.BlockNumPerAxisInAChunk. The vertex pass places at most one vertex in each cell the
 * surface crosses. BuildTriangles then joins the four cells around each crossed edge into a quad
 * of two triangles. Cell corners come from the chunk or, at its positive faces, from neighbours
 * cached by SetNeihbourChunk, and are loaded into one shared DualContouringCell. The first build
 * computes every cell; later builds recompute only cells with a dirty or missing corner and reuse
 * the previous build's vertices for the rest.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// All working state lives in fields that are reused between calls, so Build calls on one
    /// instance have to run one at a time.
    /// </summary>
    class DualContouring
    {
        /*                4---------------5
         *               /|              /|
         *              / |             / |
         *             7--|------------6  |
         *             |  |            |  |
         *             |  |            |  |
         *             |  0------------|  1
         *             | /             | /
         *             |/              |/
         *             3---------------2
         *        z y
         *        |/
         *        *--x
         */
        public DualContouring()
        {
            // There is one entry per cell, including the cells at index N whose far corners fall
            // in neighbour chunks; BuildTriangles reads index x + 1 up to N.
            _cellInfo = new CellInfo[VoxelMap.BlockNumPerAxisInAChunk + 1, VoxelMap.BlockNumPerAxisInAChunk + 1, VoxelMap.BlockNumPerAxisInAChunk + 1];
            // Scales a cell-local vertex position, which lies in [0, 1] on each axis, up to world
            // units.
            _SizeBlock.Set(VoxelMap.BlockSize, VoxelMap.BlockSize, VoxelMap.BlockSize);
        }

        /// <summary>
        /// chunk.isFirstDualBuild picks the path. The same ChunkMesh has to be passed for a chunk
        /// each time, because the incremental path looks up the previous build's vertices through
        /// indices stored in chunkMesh.dualBlockDatas.
        /// </summary>
        public void Build(Chunk chunk, ChunkMesh chunkMesh)
        {
            // The previous build's positions and blend factors are copied out before
            // chunkMesh.Clear() runs, so that CalcuVerticesNew can still read them at vertexIndex
            // - 1.
            if (!chunk.isFirstDualBuild)
            {
                _cacheVertex.Clear();
                _cacheBlendFactors.Clear();
                _cacheVertex.AddRange(chunkMesh.dualVertices);
                _cacheBlendFactors.AddRange(chunkMesh.dualBlendFactors);
            }

            chunkMesh.Clear();

            // This has to run before either vertex pass, since corner lookups at index N read from
            // the neighbour dictionary.
            SetNeihbourChunk(chunk);
            if (chunk.isFirstDualBuild)
            {
                // A first build has no stored vertices to reuse, so every cell is computed.
                CalcuVertices(chunk, chunkMesh);
            }
            else
                CalcuVerticesNew(chunk, chunkMesh);

            // Snapshots this build's vertices and blend factors as the source for the next
            // incremental build. Cloning keeps the snapshot arrays apart from the arrays now held
            // in chunkMesh.blendFactors.
            chunkMesh.dualVertices.AddRange(chunkMesh.vertices);
            for (int i = 0; i < chunkMesh.blendFactors.Count; ++i)
                chunkMesh.dualBlendFactors.Add((float[])chunkMesh.blendFactors[i].Clone());
            chunk.isFirstDualBuild = false;

            // With no vertices no cell was crossed, so triangle building is skipped.
            if (chunkMesh.vertices.Count > 0)
                BuildTriangles(chunk, chunkMesh);
        }

        /// <summary>
        /// GetBlockSafeNeighbours builds its lookup key from per-axis components of 0 or 1, so each
        /// key here has to equal such an offset or that lookup throws. A null neighbour is accepted
        /// there and treated as absent.
        /// </summary>
        void SetNeihbourChunk(Chunk chunk)
        {
            _dictChunkNeihbour.Clear();
            _dictChunkNeihbour[Vector3i.right] = chunk.GetBuildingNeighbour(Vector3i.right);
            _dictChunkNeihbour[Vector3i.up] = chunk.GetBuildingNeighbour(Vector3i.up);
            _dictChunkNeihbour[Vector3i.up_right] = chunk.GetBuildingNeighbour(Vector3i.up_right);
            _dictChunkNeihbour[Vector3i.forward] = chunk.GetBuildingNeighbour(Vector3i.forward);
            _dictChunkNeihbour[Vector3i.forward_right] = chunk.GetBuildingNeighbour(Vector3i.forward_right);
            _dictChunkNeihbour[Vector3i.forward_up] = chunk.GetBuildingNeighbour(Vector3i.forward_up);
            _dictChunkNeihbour[Vector3i.forward_right_up] = chunk.GetBuildingNeighbour(Vector3i.forward_right_up);
        }

        /// <summary>
        /// Returns true when any of the eight corners has no chunk (an absent neighbour) or has a
        /// set dirty flag. Cells that touch an absent neighbour are therefore recomputed on every
        /// incremental build.
        /// </summary>
        bool IsBlockDirty()
        {
            bool isBlockDirty = false;
            for (int i = 0; i < cell.blocks.Length; ++i)
            {
                if((cell.blocks[i].Key == null) || ((cell.blocks[i].Key != null) && (cell.blockDirtyFlags[i])))
                {
                    isBlockDirty = true;
                    break;
                }
            }
            return isBlockDirty;
        }

        /// <summary>
        /// This is the incremental vertex pass. It visits cells in the same x, y, z order as
        /// CalcuVertices but runs GetVertexData only where IsBlockDirty says so; other cells copy
        /// the vertex stored for them last time, or stay empty. Indices are renumbered densely in
        /// visiting order, so a reused vertex can get a new index.
        /// </summary>
        void CalcuVerticesNew(Chunk chunk, ChunkMesh chunkMesh)
        {
            bool isBorder = false;
            bool leftBorder = false;
            bool rightBorder = false;
            bool upBorder = false;
            bool downBorder = false;
            bool forwardBorder = false;
            bool backBorder = false;
            float[] blendFactors = null;
            DualContouringCell.EdgeInfo[] edgeInfo = null;
            bool hold = false;
            for (int x = 0; x < VoxelMap.BlockNumPerAxisInAChunk + 1; ++x)
            {
                // The border flags mark cells on the chunk's six faces. A cell at x == 0 and y ==
                // 0 sets two flags, and its vertex goes into both boundary lists.
                rightBorder = leftBorder = isBorder = false;
                if (x == 0)
                    leftBorder = isBorder = true;
                else if (x == VoxelMap.BlockNumPerAxisInAChunk)
                    rightBorder = isBorder = true;
                _localPos.x = x; 
                for (int y = 0; y < VoxelMap.BlockNumPerAxisInAChunk + 1; ++y)
                {
                    upBorder = downBorder = false;
                    if (y == 0)
                        downBorder = isBorder = true;
                    else if (y == VoxelMap.BlockNumPerAxisInAChunk)
                        upBorder = isBorder = true;
                    _localPos.y = y; 
                    // The first cell of each z row loads all eight corners; later cells in the row
                    // slide along z and reuse four of them.
                    hold = false;
                    for (int z = 0; z < VoxelMap.BlockNumPerAxisInAChunk + 1; ++z)
                    {
                        forwardBorder = backBorder = false;
                        if (z == 0)
                            backBorder = isBorder = true;
                        else if (z == VoxelMap.BlockNumPerAxisInAChunk)
                            forwardBorder = isBorder = true;
                        _localPos.z = z;
                        if (!hold)
                        {
                            // hold is set after the first load, so the rest of the row takes the
                            // sliding path.
                            SetCellPoints(_localPos, chunk);
                            hold = true;
                        }
                        else
                        {
                            SetCellPointsInXYPlane(_localPos, chunk);
                        }
                        bool isRealVertex = false;
                        // This check runs before the flag is cleared below, and
                        // cell.blockDirtyFlags already holds copied values, so this cell still
                        // sees its own dirty corner.
                        bool isBlockDirty = IsBlockDirty();
                        // Block (x, y, z) is corner 0 only of cell (x, y, z). Every other cell
                        // that has it as a corner has a smaller x, y or z and was visited earlier,
                        // so clearing its flag now hides it from no later cell. Positions equal to
                        // N map into a neighbour chunk and are not cleared here.
                        if (!rightBorder && !upBorder && !forwardBorder)
                        {
                            if (cell.blocks[0].Key != null)
                                cell.blocks[0].Key.chunkData.SetDirtyFalse(cell.blocks[0].Value);
                        }
                        if(isBlockDirty)
                        {
                            bool isBoundary = cell.GetVertexData(ref _vData);
                            _cellInfo[x, y, z].border = isBoundary;
                            if (isBoundary)
                            {
                                isRealVertex = true;
                                // Example with BlockSize 2 at cell (3, 0, 1): a cell-local
                                // position (0.5, 0, 0) scales to (1, 0, 0), then (6, 0, 2) and the
                                // chunk's world position are added.
                                _vLocalPos = _localPos * VoxelMap.BlockSize;
                                _vertexPosition = _vData.position;
                                _vertexPosition = Vector3.Scale(_vertexPosition, _SizeBlock);
                                _vertexPosition = _vertexPosition + _vLocalPos + chunk.ChunkWorldPosition;
                                // _vData is overwritten for every cell, so its arrays are cloned
                                // before they are kept.
                                edgeInfo = (DualContouringCell.EdgeInfo[])_vData.edgeInfo.Clone();
                                blendFactors = (float[])_vData.blendFactors.Clone();
                            }
                        }
                        else if (chunkMesh.dualBlockDatas[x, y, z].vertexIndex != 0)
                        {
                            // A stored vertexIndex is the old index plus one, so 0 means the cell
                            // had no vertex and index - 1 addresses _cacheVertex and
                            // _cacheBlendFactors.
                            isRealVertex = true;
                            _cellInfo[x, y, z].border = true;
                            _vertexPosition = _cacheVertex[chunkMesh.dualBlockDatas[x, y, z].vertexIndex - 1];
                            edgeInfo = chunkMesh.dualBlockDatas[x, y, z].edgeInfo;
                            blendFactors = _cacheBlendFactors[chunkMesh.dualBlockDatas[x, y, z].vertexIndex - 1];
                            // Arrays from an earlier build can be shorter than
                            // MaterialMgr.Instance.MaxBlendCount. They are copied into a
                            // zero-padded array of that length, so 4 old factors become those 4
                            // values followed by zeros.
                            if (blendFactors.Length < MaterialMgr.Instance.MaxBlendCount)
                            {
                                float[] arrFactors = new float[MaterialMgr.Instance.MaxBlendCount];
                                System.Array.Copy(blendFactors, arrFactors, blendFactors.Length);
                                blendFactors = arrFactors;
                            }
                        }
                        else
                        {
                            // Clean corners and no earlier vertex mean the cell is not crossed, so
                            // BuildTriangles skips it.
                            _cellInfo[x, y, z].border = false;
                        }

                        if (isRealVertex)
                        {
                            // The new index is the current vertex count, so indices stay dense and
                            // match positions in chunkMesh.vertices and chunkMesh.blendFactors.
                            int vertexIndex = chunkMesh.vertices.Count;
                            _cellInfo[x, y, z].vertexIndex = vertexIndex;
                            _cellInfo[x, y, z].edgeInfo = edgeInfo;
                            chunkMesh.block2VerticeIndex[_localPos] = vertexIndex;
                            chunkMesh.vertice2BlockIndex[vertexIndex] = _localPos;//for test
                            chunkMesh.vertices.Add(_vertexPosition);
                            chunkMesh.blendFactors.Add(blendFactors);
                            // The index is stored plus one so that 0 can mean no vertex.
                            chunkMesh.dualBlockDatas[x, y, z].vertexIndex = vertexIndex + 1;
                            chunkMesh.dualBlockDatas[x, y, z].edgeInfo = edgeInfo;
                            if (isBorder)
                            {
                                // The short cast keeps indices up to 32767 intact; a larger index
                                // would wrap to a negative value.
                                if (leftBorder)
                                    chunkMesh.boundarySurfaceIndices[Vector3i.left].Add((short)vertexIndex);
                                if (rightBorder)
                                    chunkMesh.boundarySurfaceIndices[Vector3i.right].Add((short)vertexIndex);
                                if (upBorder)
                                    chunkMesh.boundarySurfaceIndices[Vector3i.up].Add((short)vertexIndex);
                                if (downBorder)
                                    chunkMesh.boundarySurfaceIndices[Vector3i.down].Add((short)vertexIndex);
                                if (forwardBorder)
                                    chunkMesh.boundarySurfaceIndices[Vector3i.forward].Add((short)vertexIndex);
                                if (backBorder)
                                    chunkMesh.boundarySurfaceIndices[Vector3i.back].Add((short)vertexIndex);
                            }
                        }
                        else
                        {
                            // -1 marks no vertex for the hole check in BuildTriangles.
                            // dualBlockDatas is reset so the next incremental build does not reuse
                            // a stale vertex.
                            _cellInfo[x, y, z].vertexIndex = -1;
                            chunkMesh.dualBlockDatas[x, y, z].vertexIndex = 0;
                            chunkMesh.dualBlockDatas[x, y, z].edgeInfo = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is the full vertex pass used on a chunk's first build: every cell runs
        /// GetVertexData whatever its dirty flags are.
        /// </summary>
        void CalcuVertices(Chunk chunk, ChunkMesh chunkMesh)
        {
            bool isBorder = false;
            bool leftBorder = false;
            bool rightBorder = false;
            bool upBorder = false;
            bool downBorder = false;
            bool forwardBorder = false;
            bool backBorder = false;
            // hold is never set to true in this method, so each cell loads all eight corners
            // through SetCellPoints.
            bool hold = false;
            for (int x = 0; x < VoxelMap.BlockNumPerAxisInAChunk + 1; ++x)
            {
                rightBorder = leftBorder = isBorder = false;
                if (x == 0)
                    leftBorder = isBorder = true;
                else if (x == VoxelMap.BlockNumPerAxisInAChunk)
                    rightBorder = isBorder = true;
                // _vLocalPos is the cell's origin in world units relative to the chunk, built one
                // axis per loop level.
                _vLocalPos.x = x * VoxelMap.BlockSize;
                _localPos.x = x;
                for (int y = 0; y < VoxelMap.BlockNumPerAxisInAChunk + 1; ++y)
                {
                    upBorder = downBorder = false;
                    if (y == 0)
                        downBorder = isBorder = true;
                    else if (y == VoxelMap.BlockNumPerAxisInAChunk)
                        upBorder = isBorder = true;
                    _vLocalPos.y = y * VoxelMap.BlockSize;
                    _localPos.y = y;
                    hold = false;
                    for (int z = 0; z < VoxelMap.BlockNumPerAxisInAChunk + 1; ++z)
                    {
                        forwardBorder = backBorder = false;
                        if (z == 0)
                            backBorder = isBorder = true;
                        else if (z == VoxelMap.BlockNumPerAxisInAChunk)
                            forwardBorder = isBorder = true;
                        _vLocalPos.z = z * VoxelMap.BlockSize;
                        _localPos.z = z;
                        if (!hold)
                        {
                            SetCellPoints(_localPos, chunk);
                        }
                        else
                        {
                            SetCellPointsInXYPlane(_localPos, chunk);
                        }
                        if (!rightBorder && !upBorder && !forwardBorder)
                        {
                            if (cell.blocks[0].Key != null)
                                cell.blocks[0].Key.chunkData.SetDirtyFalse(cell.blocks[0].Value);
                        }
                        bool isBoundary = cell.GetVertexData(ref _vData);
                        _cellInfo[x, y, z].border = isBoundary;
                        if (isBoundary)
                        {
                            int vertexIndex = chunkMesh.vertices.Count;
                            _cellInfo[x, y, z].vertexIndex = vertexIndex;
                            _cellInfo[x, y, z].edgeInfo = (DualContouringCell.EdgeInfo[])_vData.edgeInfo.Clone();
                            _vertexPosition = _vData.position;
                            _vertexPosition = Vector3.Scale(_vertexPosition, _SizeBlock);
                            _vertexPosition = _vertexPosition + _vLocalPos + chunk.ChunkWorldPosition;
                            chunkMesh.block2VerticeIndex[_localPos] = vertexIndex;
                            chunkMesh.vertice2BlockIndex[vertexIndex] = _localPos;//for test
                            chunkMesh.vertices.Add(_vertexPosition);
                            chunkMesh.blendFactors.Add((float[])_vData.blendFactors.Clone());
                            chunkMesh.dualBlockDatas[x, y, z].vertexIndex = vertexIndex + 1;
                            chunkMesh.dualBlockDatas[x, y, z].edgeInfo = _cellInfo[x, y, z].edgeInfo;
                            if (isBorder)
                            {
                                if (leftBorder)
                                    chunkMesh.boundarySurfaceIndices[Vector3i.left].Add((short)vertexIndex);
                                if (rightBorder)
                                    chunkMesh.boundarySurfaceIndices[Vector3i.right].Add((short)vertexIndex);
                                if (upBorder)
                                    chunkMesh.boundarySurfaceIndices[Vector3i.up].Add((short)vertexIndex);
                                if (downBorder)
                                    chunkMesh.boundarySurfaceIndices[Vector3i.down].Add((short)vertexIndex);
                                if (forwardBorder)
                                    chunkMesh.boundarySurfaceIndices[Vector3i.forward].Add((short)vertexIndex);
                                if (backBorder)
                                    chunkMesh.boundarySurfaceIndices[Vector3i.back].Add((short)vertexIndex);
                            }
                        }
                        else
                        {
                            _cellInfo[x, y, z].vertexIndex = -1;
                            chunkMesh.dualBlockDatas[x, y, z].vertexIndex = 0;
                            chunkMesh.dualBlockDatas[x, y, z].edgeInfo = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks blockPos around the cube in the diagram's corner order 0 to 7, changing one axis
        /// per step, and loads each corner into the same slot of cell.
        /// </summary>
        void SetCellPoints(Vector3i blockPos, Chunk chunk)
        {
            //0
            GetBlockSafeNeighbours(0, chunk, blockPos);

            //1
            blockPos.x += 1;
            GetBlockSafeNeighbours(1, chunk, blockPos);

            //2
            blockPos.z += 1;
            GetBlockSafeNeighbours(2, chunk, blockPos);

            //3
            blockPos.x -= 1;
            GetBlockSafeNeighbours(3, chunk, blockPos);

            //4
            blockPos.z -= 1;
            blockPos.y += 1;
            GetBlockSafeNeighbours(4, chunk, blockPos);

            //5
            blockPos.x += 1;
            GetBlockSafeNeighbours(5, chunk, blockPos);

            //6
            blockPos.z += 1;
            GetBlockSafeNeighbours(6, chunk, blockPos);

            //7
            blockPos.x -= 1;
            GetBlockSafeNeighbours(7, chunk, blockPos);
        }

        /// <summary>
        /// Requires that cell still holds the cell one step back along z. Its z + 1 face (corners
        /// 3, 2, 7, 6) becomes the new z face (0, 1, 4, 5), so only corners 2, 3, 6 and 7 are
        /// fetched. blockPos still steps at the copied corners to stay aligned for the fetched
        /// ones.
        /// </summary>
        void SetCellPointsInXYPlane(Vector3i blockPos, Chunk chunk)
        {
            //0
            cell.blockIsoValues[0] = cell.blockIsoValues[3];
            cell.blockDirtyFlags[0] = cell.blockDirtyFlags[3];
            cell.blocks[0] = cell.blocks[3];

            //1
            blockPos.x += 1;
            cell.blockIsoValues[1] = cell.blockIsoValues[2];
            cell.blockDirtyFlags[1] = cell.blockDirtyFlags[2];
            cell.blocks[1] = cell.blocks[2];

            //2
            blockPos.z += 1;
            GetBlockSafeNeighbours(2, chunk, blockPos);

            //3
            blockPos.x -= 1;
            GetBlockSafeNeighbours(3, chunk, blockPos);

            //4
            blockPos.z -= 1;
            blockPos.y += 1;
            cell.blockIsoValues[4] = cell.blockIsoValues[7];
            cell.blockDirtyFlags[4] = cell.blockDirtyFlags[7];
            cell.blocks[4] = cell.blocks[7];

            //5
            blockPos.x += 1;
            cell.blockIsoValues[5] = cell.blockIsoValues[6];
            cell.blockDirtyFlags[5] = cell.blockDirtyFlags[6];
            cell.blocks[5] = cell.blocks[6];

            //6
            blockPos.z += 1;
            GetBlockSafeNeighbours(6, chunk, blockPos);

            //7
            blockPos.x -= 1;
            GetBlockSafeNeighbours(7, chunk, blockPos);
        }

        /// <summary>
        /// A position with any component at N or above lies in a positive neighbour. For example,
        /// with N = 16 the position (16, 3, 16) gives offset (1, 0, 1) and is read from the
        /// neighbour stored under that key.
        /// </summary>
        void GetBlockSafeNeighbours(int index, Chunk chunk, Vector3i localBlockPosition)
        {
            Vector3i relativeChunkPos = Vector3i.zero;
            if (localBlockPosition.x >= VoxelMap.BlockNumPerAxisInAChunk)
                relativeChunkPos.x = 1;
            if (localBlockPosition.y >= VoxelMap.BlockNumPerAxisInAChunk)
                relativeChunkPos.y = 1;
            if (localBlockPosition.z >= VoxelMap.BlockNumPerAxisInAChunk)
                relativeChunkPos.z = 1;
            // Any non-zero offset replaces the chunk with that neighbour, which may be null.
            if (relativeChunkPos != Vector3i.zero)
                chunk = _dictChunkNeihbour[relativeChunkPos];

            if (chunk != null)
            {
                // The converted position is the one stored in blocks, so it is also the position
                // SetDirtyFalse later receives.
                localBlockPosition = VoxelMap.BlockPosToLocalBlockPos(localBlockPosition);
                var isoPair = chunk.chunkData.GetIsoValueDirtyPair(localBlockPosition);
                cell.blockIsoValues[index] = isoPair.Key;
                cell.blockDirtyFlags[index] = isoPair.Value;                
                cell.blocks[index] = new KeyValuePair<Chunk, Vector3i>(chunk, localBlockPosition);
            }
            else
            {
                // An absent chunk reads as iso value 1, so the corner falls on the non-negative
                // side in CheckEdge. Its null key makes IsBlockDirty report the cell as dirty.
                cell.blockIsoValues[index] = 1f;
                cell.blockDirtyFlags[index] = false;
                cell.blocks[index] = new KeyValuePair<Chunk, Vector3i>(null, Vector3i.zero);
            }
        }

        /// <summary>
        /// Each cell owns the three edges that meet at its corner 6, with edgeInfo index 0 along x,
        /// 1 along y and 2 along z, so no edge is visited by two cells. The four cells sharing an
        /// edge form a quad. The loops stop at N - 1 because cells up to x + 1 = N are read.
        /// </summary>
        void BuildTriangles(Chunk chunk, ChunkMesh chunkMesh)
        {
            for (int x = 0; x < VoxelMap.BlockNumPerAxisInAChunk; ++x)
            {
                for (int y = 0; y < VoxelMap.BlockNumPerAxisInAChunk; ++y)
                {
                    for (int z = 0; z < VoxelMap.BlockNumPerAxisInAChunk; ++z)
                    {
                        // border is true only for cells that have a vertex, so edgeInfo is set for
                        // every cell that passes this check.
                        if (_cellInfo[x, y, z].border)
                        {
                            for(int index = 0; index < _cellInfo[x, y, z].edgeInfo.Length; ++index)
                            {
                                if (_cellInfo[x, y, z].edgeInfo[index].isCrossedEdge)
                                {
                                    CellInfo cell0 = _cellInfo[x, y, z];
                                    CellInfo cell1;
                                    CellInfo cell2;
                                    CellInfo cell3;
                                    // Index 0 is the x edge from corner 7 to corner 6, at y + 1
                                    // and z + 1. The cells around it are (x, y, z), (x, y, z + 1),
                                    // (x, y + 1, z) and (x, y + 1, z + 1).
                                    if (index == 0)
                                    {
                                        cell1 = _cellInfo[x, y, z + 1];
                                        cell2 = _cellInfo[x, y + 1, z];
                                        cell3 = _cellInfo[x, y + 1, z + 1];
                                    }
                                    else if (index == 1)
                                    {
                                        cell1 = _cellInfo[x, y, z + 1];
                                        cell2 = _cellInfo[x + 1, y, z];
                                        cell3 = _cellInfo[x + 1, y, z + 1];
                                    }
                                    else
                                    {
                                        cell1 = _cellInfo[x, y + 1, z];
                                        cell2 = _cellInfo[x + 1, y, z];
                                        cell3 = _cellInfo[x + 1, y + 1, z];
                                    }
                                    // A crossed edge needs a vertex in all four cells; if any one
                                    // is missing, the quad is dropped and an error is logged.
                                    if ((cell1.vertexIndex < 0) || (cell2.vertexIndex < 0) || (cell3.vertexIndex < 0))
                                        Debug.LogError("Bad triangle: the model will contain holes! ");
                                    else
                                    {
                                        // Vertice's indexs have been addjusted to clockwise, so when we adjust the edge info, it also should be wised.                                        
                                        if (_cellInfo[x, y, z].edgeInfo[index].isFlip)
                                        {
                                            // isFlip reverses the winding to triangles 0-3-1 and
                                            // 0-2-3 instead of 0-1-3 and 0-3-2, so the face turns
                                            // according to which end of the edge is negative.
                                            chunkMesh.indices.Add(cell0.vertexIndex);
                                            chunkMesh.indices.Add(cell3.vertexIndex);
                                            chunkMesh.indices.Add(cell1.vertexIndex);
                                            chunkMesh.indices.Add(cell0.vertexIndex);
                                            chunkMesh.indices.Add(cell2.vertexIndex);
                                            chunkMesh.indices.Add(cell3.vertexIndex);
                                        }
                                        else
                                        {
                                            chunkMesh.indices.Add(cell0.vertexIndex);
                                            chunkMesh.indices.Add(cell1.vertexIndex);
                                            chunkMesh.indices.Add(cell3.vertexIndex);
                                            chunkMesh.indices.Add(cell0.vertexIndex);
                                            chunkMesh.indices.Add(cell3.vertexIndex);
                                            chunkMesh.indices.Add(cell2.vertexIndex);
                                        }
                                    }
                                }
                            }                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the per-cell result of the vertex pass: border is true when the cell has a vertex,
        /// vertexIndex is its index in chunkMesh.vertices or -1, and edgeInfo is the crossing data
        /// for its three owned edges.
        /// </summary>
        private struct CellInfo
        {
            public bool border;
            public int vertexIndex;
            public DualContouringCell.EdgeInfo[] edgeInfo;
        }

        /// <summary>
        /// Every cell is rewritten on each Build. edgeInfo is left as it was for cells without a
        /// vertex, and BuildTriangles ignores those cells.
        /// </summary>
        CellInfo[,,] _cellInfo;
        /// <summary>
        /// This is the single reused corner buffer, and SetCellPointsInXYPlane depends on it still
        /// holding the previous cell.
        /// </summary>
        DualContouringCell cell = new DualContouringCell();
        /// <summary>
        /// The output of GetVertexData, reused and overwritten for each cell.
        /// </summary>
        DualContouringCell.VertexData _vData = new DualContouringCell.VertexData();
        Vector3 _SizeBlock = Vector3.zero;
        Vector3 _vertexPosition = Vector3.zero;
        Vector3i _localPos = Vector3i.zero;
        Vector3 _vLocalPos = Vector3.zero;
        Dictionary<Vector3i, Chunk> _dictChunkNeihbour = new Dictionary<Vector3i, Chunk>();
        /// <summary>
        /// Holds the previous build's vertices and blend factors, filled at the start of an
        /// incremental Build.
        /// </summary>
        List<Vector3> _cacheVertex = new List<Vector3>();
        List<float[]> _cacheBlendFactors = new List<float[]>();
    }
}
