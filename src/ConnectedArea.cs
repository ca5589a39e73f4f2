/*
 * Tracks groups of connected voxel blocks, each held as a ConnectedAreaData block list in a shared
 * singleton. Callers fill _currentBlocks and call Updating, which reads each block's iso value
 * without creating chunks. It treats blocks above zero as excavated and finds the groups they
 * already belong to. It then merges all touched groups into one, appends to the single touched
 * group, or starts a new group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore;
using TerrainCommon;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 用于计算水体相连的体素
    /// </summary>
    public class ConnectedArea
    {
        /// <summary>
        /// Every known group. IsInConnectedArea searches it linearly, and Updating replaces or
        /// extends its entries.
        /// </summary>
        private List<ConnectedAreaData> _areas = new List<ConnectedAreaData>();

        /// <summary>
        /// Input for Updating, written by callers. Updating never clears it.
        /// </summary>
        public List<Vector3i> _currentBlocks = new List<Vector3i>();

        public List<ConnectedAreaData> maybeConnected = new List<ConnectedAreaData>();

        private static ConnectedArea _instance;

        public static ConnectedArea _Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ConnectedArea();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The caller's list is stored as is, not copied, so later edits to it change the group.
        /// </summary>
        public void AddArea(List<Vector3i> blocks)
        {
            ConnectedAreaData area=new ConnectedAreaData();
            area._blocks= blocks;
            if ((_areas != null) && (!_areas.Contains(area)))
            {
                _areas.Add(area);
            }
        }

        public List<ConnectedAreaData> GetAreas()
        {
            if (_areas != null)
            {
                return _areas;
            }
            return null;
        }

        /// <summary>
        /// 挖空时更新水体边界
        /// </summary>
        public void Updating()
        {
            // Cleared at the start of each run and left afterwards with the groups this run
            // touched.
            maybeConnected.Clear();
            if (_currentBlocks.Count != 0)
            {
                List<Vector3i> excavated = new List<Vector3i>();
                foreach (Vector3i block in _currentBlocks)
                {
                    Vector3i chunkPos = VoxelMap.BlockPosToChunkPos(block);
                    Vector3i blockPos = VoxelMap.BlockPosToLocalBlockPos(block);
                    Vector3 pos = Vector3.zero;
                    float isoValue = TerrainMap.GetInstance<VoxelTerrain>().GetBlockIsoValueNotCreate(chunkPos, blockPos);
                    TerrainMap.GetInstance<VoxelTerrain>().GetBlockVertexPos(chunkPos, blockPos, ref pos);
                    var connectedArea = new ConnectedAreaData();
                    // Only blocks with an iso value above zero count as excavated and take part in
                    // the grouping.
                    if (isoValue > 0)
                    {
                        excavated.Add(block);
                        if ((IsInConnectedArea(block, ref connectedArea)) && (!maybeConnected.Contains(connectedArea)))
                        {
                            maybeConnected.Add(connectedArea);
                        }
                    }// if (isoValue > 0)
                }// foreach
                // With two or more groups touched, they and the new blocks merge into one fresh
                // group. For example, A={a,b} and B={c} with excavated b and c become {a,b,c}.
                if (maybeConnected.Count > 1)
                {
                    ConnectedAreaData areas = new ConnectedAreaData();
                    areas._blocks = new List<Vector3i>();
                    foreach (ConnectedAreaData connected in maybeConnected)
                    {
                        areas._blocks.AddRange(connected._blocks);
                        _areas.Remove(connected);
                    }
                    foreach (Vector3i excavatedBlock in excavated)
                    {
                        if (!areas._blocks.Contains(excavatedBlock))
                            areas._blocks.Add(excavatedBlock);
                    }
                    _areas.Add(areas);
                    return;
                }
                if (maybeConnected.Count == 1)//本次挖空在同一水体上
                {
                    ConnectedAreaData sameArea = new ConnectedAreaData();
                    // This shares the stored group's list, so the new blocks are appended to that
                    // group in place.
                    sameArea._blocks = maybeConnected[0]._blocks;
                    foreach (Vector3i excavatedBlock in excavated)
                    {
                        if (!sameArea._blocks.Contains(excavatedBlock))
                            sameArea._blocks.Add(excavatedBlock);
                    }
                }
                else if (maybeConnected.Count == 0)
                {
                    // No touched group makes the excavated blocks a new group. This group is empty
                    // when no block qualified.
                    ConnectedAreaData excavatedArea = new ConnectedAreaData();
                    excavatedArea._blocks = excavated;
                    _areas.Add(excavatedArea);
                }

            }
        }

        public bool IsInConnectedArea(Vector3i block, ref ConnectedAreaData area)
        {
            // Returns the first group holding the block, so a block listed in two groups is
            // credited to the earlier one.
            foreach (ConnectedAreaData pa in _areas)
            {
                if (pa._blocks.Contains(block))
                {
                    area = pa;
                    return true;
                }
            }
            return false;
        }
    }
}
