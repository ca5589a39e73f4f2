/*
 * Finds the connected region that water placed at a chosen block would cover. It then fills an
 * AreaWater with that region, its bounding box and its centre, and registers the water with the
 * shared AreaWaterManager and the Ceto water manager. SearchingArea runs a breadth-first flood
 * fill, either over voxel blocks on the seed's layer with 8-way steps or over heightmap columns
 * with 4-way steps. The result is left in the instance fields _area, the bounds and exceedMaxArea.
 * GenerateAreaWater and the Try… methods read those fields, so each must follow a search on the
 * same instance with no other search in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VoxelTerrainCore.Ceto;

namespace VoxelTerrainCore
{
public class AreaWaterHelper
{

    /// <summary>
    /// Paired X and Z steps to the eight surrounding cells, read together by index in the voxel
    /// search; for example index 3 is (1, 1), a diagonal step.
    /// </summary>
    private static readonly  int[] dx = { 0, 1, 1, 1, 0, -1, -1, -1 };
    private static readonly int[] dz = { -1, -1, 0, 1, 1, 1, 0, -1 };

    /// <summary>
    /// The four offsets used by the heightmap search, which steps only along these directions.
    /// </summary>
    private static readonly Vector3i[] neightborOffset = { Vector3i.left, Vector3i.right, Vector3i.forward, Vector3i.back};

    /// <summary>
    /// Cells found by the last search, in visit order; cleared when a search starts or exceeds its
    /// cap.
    /// </summary>
    private readonly List<Vector3i> _area = new List<Vector3i>();
    private readonly Queue<Vector3i> _going = new Queue<Vector3i>();
    /// <summary>
    /// Set by the last search when the cap was hit with cells still waiting; TryCreateAreaWater
    /// reads it after IsCreateAreaWater has searched.
    /// </summary>
    private bool exceedMaxArea;

    /// <summary>
    /// Each bound keeps a running minimum in x and maximum in y. The searches start X and Z
    /// inverted (min = terrain max, max = terrain min) so the first cell that updates them
    /// overwrites both, while the Y bound is set straight to the terrain floor and the search
    /// height.
    /// </summary>
    private Vector2 _bound_x = Vector2.zero;
    private Vector2 _bound_y = Vector2.zero;
    private Vector2 _bound_z = Vector2.zero;

    #region CanCreateAreaWater
    /// <summary>
    /// 是否满足创建区域的条件
    /// </summary>
    public bool CanCreateAreaWater(TerrainMap terrain,Vector3 hitPos, ref Vector3i blockPos)
    {
       // Fails unless the terrain reports a groove at the hit point; that call also writes the
       // block position through blockPos. Then rejects any block already inside a registered
       // water's area, found by a linear scan of each list.
       if (!terrain.CheckIsGroove(hitPos, ref blockPos))
            return false;

        foreach (var item in AreaWaterManager._Instance._AreaWaters.Values)
        {
            if (item._area.Contains(blockPos))
            {
                return false;
            }
        }
        
        return true;
    }
    #endregion
    #region TryGenerateAreaWater
    /// <summary>
    /// Runs a fresh search from blockPos. If the search stays under the cap and finds cells, it
    /// fills areaWater, sets the level to the world Y of blockPos, creates the Ceto water object
    /// and registers the pair keyed by that object. Otherwise it returns EXCEED_MAX_AREA or EMPTY
    /// and creates nothing.
    /// </summary>
    public GenerateAreaWaterResult TryGenerateAreaWater(TerrainMap terrain, Vector3i blockPos,float maxAreaPercent, AreaWater areaWater)
    {

        SearchingArea( terrain, blockPos, maxAreaPercent);
        if (exceedMaxArea)
        {
            Debug.Log("重新覆盖区域水失败");
            return GenerateAreaWaterResult.EXCEED_MAX_AREA;
        }
       
        if (_area.Count > 0)
        {
            var unit = terrain.GetUnit();
            GenerateAreaWater(unit, areaWater);
            areaWater._createPos = blockPos;
            Vector3 wPos = VoxelMap.BlockPosToWorldPos(blockPos);
            areaWater.WaterLevel = wPos.y;

            terrain.InitCetoWaterManager();
            // The returned GameObject becomes the dictionary key; Dictionary.Add throws if the
            // same object is already registered.
            var go = CetoWaterMannager.Instance.CreateAndUpdateACetoWater(areaWater, blockPos);

            if (AreaWaterManager._Instance._AreaWaters != null)
            {
                AreaWaterManager._Instance._AreaWaters.Add(go, areaWater);
            }

            return GenerateAreaWaterResult.SUCCESS;
        }
        else
            return GenerateAreaWaterResult.EMPTY;
    }

    #endregion

    #region TryUpdateAreaWater
    /// <summary>
    /// Re-runs the search for an existing water and refreshes its data and Ceto object, keeping the
    /// caller's water level instead of deriving it from blockPos; no registry entry is added.
    /// </summary>
    public GenerateAreaWaterResult TryUpdateAreaWater(TerrainMap terrain, Vector3i blockPos,float waterLevel, float maxAreaPercent, AreaWater areaWater)
    {
        SearchingArea( terrain, blockPos, maxAreaPercent);
        if (exceedMaxArea)
        {
            Debug.Log("重新覆盖区域水失败");
            return GenerateAreaWaterResult.EXCEED_MAX_AREA;
        }
 
        if (_area.Count > 0)
        {
            areaWater._createPos = blockPos;
            areaWater.WaterLevel = waterLevel;
            var unit = terrain.GetUnit();
            GenerateAreaWater(unit, areaWater);

            CetoWaterMannager.Instance.CreateAndUpdateACetoWater(areaWater, blockPos);
            return GenerateAreaWaterResult.SUCCESS;
        }
        else
            return GenerateAreaWaterResult.EMPTY;
    }
    #endregion

    #region 搜索、计算可以创建区域水的面积
    /// <summary>
    /// Clears the flag first so a previous failure does not carry over.
    /// </summary>
    private void SearchingArea(TerrainMap terrain, Vector3i blockPos, float maxAreaPercent)
    {
        exceedMaxArea = false;
        if (terrain.terrainType == TerrainType.Voxel_Terrain)
        {
            SearchingAreaVoxel((VoxelTerrain)terrain, blockPos, maxAreaPercent);
        }
        else
        {
            // Every terrain type other than Voxel_Terrain is cast to HeightMapTerrain; an object
            // of another class would make the cast throw.
            SearchingAreaHeightMap((HeightMapTerrain)terrain, blockPos, maxAreaPercent);
        }
    }

    /// <summary>
    /// Flood-fills block cells on the layer y = blockPos.y, starting at blockPos. Each dequeued
    /// cell joins _area and spreads to its eight neighbours unless it counts as a wall or lies on
    /// the terrain's outer X/Z ring. Visited state lives in the manager's per-chunk arrays, set
    /// through ColloectNeibur.
    /// </summary>
    private void SearchingAreaVoxel(VoxelTerrain terrain, Vector3i blockPos, float maxAreaPercent)
    {
        float time = Time.realtimeSinceStartup;
        int minX = terrain.MinBX;
        int maxX = terrain.MaxBX;

        int minZ = terrain.MinBZ;
        int maxZ = terrain.MaxBZ;

        int minY = terrain.MinBY;
        // The Y bound's top is the seed layer; neighbours copy the current cell's y, so the search
        // never leaves it.
        int maxY = blockPos.y;

        var currentPos = new Vector3i(0, 0, 0);
        var currentRealPos = Vector3.zero;
        float currentIsoValue = 0;
        bool isContainsKey = false;
        var neibur = new Vector3i(0, 0, 0);

        // Cap in cells: maxAreaPercent 0.25 on an X range 0..99 and Z range 0..99 gives (int)(0.25
        // × 100 × 100) = 2500.
        int maxAreaCount = (int)(maxAreaPercent * (maxX - minX + 1) * (maxZ - minZ + 1));
        // A chunk position no real block maps to, so the first ColloectNeibur call takes the
        // new-chunk path.
        Vector3i cacheCPos = new Vector3i(int.MinValue, int.MinValue, int.MinValue);
        _bound_x.x = maxX;
        _bound_x.y = minX;

        _bound_z.x = maxZ;
        _bound_z.y = minZ;

        _bound_y.x = minY;
        _bound_y.y = maxY;

        _area.Clear();
        _going.Clear();
        // Clears the shared visited arrays; the seed is then marked and queued by the first
        // ColloectNeibur call.
        AreaWaterManager._Instance.ResetCollectedList();

        ColloectNeibur(blockPos, ref cacheCPos, AreaWaterManager._Instance._collectedBlocks, _going);
        int limitCount = 0;
        currentPos = blockPos;
        int x = 0, y = 0, z = 0;
        AreaWaterManager._Instance.GetChunkBorder(currentPos, out x, out y, out z);
        // World position of the seed, the reference height for the wall test below.
        var refRealPos = AreaWaterManager._Instance.TryGetCurrentRealPos(currentPos);
        while (_going.Count != 0)
        {
            limitCount++;
            isContainsKey = false;
            currentPos = _going.Dequeue();

            // Cells are added before the wall test, so walls and outer-ring cells belong to the
            // area even though they do not spread.
            _area.Add(currentPos);
            AreaWaterManager._Instance.GetChunkBorder(currentPos, out x, out y, out z);

            AreaWaterManager._Instance.TryGetIsoValue(currentPos, out currentIsoValue,out isContainsKey);
            if (isContainsKey)
            {
                currentRealPos = AreaWaterManager._Instance.TryGetCurrentRealPos(currentPos);
            }
            // A cell spreads when it is the seed, when its iso value is not negative, or when it
            // has a stored real position no higher than the seed's. A cell with a negative iso
            // value and either a higher position or no stored entry is a wall. It must also have
            // all eight neighbours inside MinBX..MaxBX and MinBZ..MaxBZ.
            if (!(currentIsoValue < 0 && (isContainsKey && currentRealPos.y - refRealPos.y > 0 || !isContainsKey) && currentPos != blockPos)
                && currentPos.x - 1 >= minX && currentPos.x + 1 <= maxX && currentPos.z - 1 >= minZ && currentPos.z + 1 <= maxZ)
            {
                for (int i = 0; i < dx.Length; i++)
                {
                    // Only spreading cells widen the X/Z bounds, so wall and ring cells in _area
                    // can lie outside them. The update repeats on each of the eight passes with
                    // the same result.
                    if (currentPos.x < _bound_x.x)
                    {
                        _bound_x.x = currentPos.x;
                    }
                    if (currentPos.x > _bound_x.y)
                    {
                        _bound_x.y = currentPos.x;
                    }
                    if (currentPos.z < _bound_z.x)
                    {
                        _bound_z.x = currentPos.z;
                    }
                    if (currentPos.z > _bound_z.y)
                    {
                        _bound_z.y = currentPos.z;
                    }

                    neibur.x = dx[i] + currentPos.x;
                    // The neighbour keeps the current layer, so every cell of the result has y
                    // equal to blockPos.y.
                    neibur.y = 0 + currentPos.y;
                    neibur.z = dz[i] + currentPos.z;
                    ColloectNeibur(neibur, ref cacheCPos, AreaWaterManager._Instance._collectedBlocks, _going);

                }
            }
            
            // Checked after each dequeue. With a cap of 2500, the fill fails on cell 2501 if any
            // cell is still queued. A fill whose queue empties on that step ends normally.
            if (_going.Count > 0 && limitCount > maxAreaCount)
            {
                Debug.Log("水面已经超过了可创建的最大面积");
                exceedMaxArea = true;

                // _area is left empty, so callers must test exceedMaxArea before the area count.
                _area.Clear();
                _going.Clear();
                AreaWaterManager._Instance.ResetCollectedList();
                break;
            }
        }
        Debug.Log($"平面已遍历：{limitCount}耗时： {Time.realtimeSinceStartup - time}");
    }

    /// <summary>
    /// Marks nextPos visited in its chunk's bool array and queues it, or does nothing if it is
    /// already marked. A chunk's array is created on first touch, sized BlockNumPerAxisInAChunk per
    /// axis and indexed by local block position. cacheCPos holds the previous call's chunk, so
    /// neighbours in the same chunk skip the creation branch.
    /// </summary>
    private void ColloectNeibur(Vector3i nextPos, ref Vector3i cacheCPos, Dictionary<Vector3i, bool[,,]> dic, Queue<Vector3i> query)
    {

        Vector3i chunkPos = VoxelMap.BlockPosToChunkPos(nextPos);
        Vector3i localBlockPos = VoxelMap.BlockPosToLocalBlockPos(nextPos);
        if (cacheCPos != chunkPos)
        {
            if (!dic.ContainsKey(chunkPos))
            {
                bool[,,] arrayAlreadySearch = new bool[VoxelMap.BlockNumPerAxisInAChunk, VoxelMap.BlockNumPerAxisInAChunk, VoxelMap.BlockNumPerAxisInAChunk];

                arrayAlreadySearch[localBlockPos.x, localBlockPos.y, localBlockPos.z] = true;
                dic.Add(chunkPos, arrayAlreadySearch);

                query.Enqueue(nextPos);
            }
            else
            {
                if (!dic[chunkPos][localBlockPos.x, localBlockPos.y, localBlockPos.z])
                {
                    dic[chunkPos][localBlockPos.x, localBlockPos.y, localBlockPos.z] = true;

                    query.Enqueue(nextPos);
                }
            }       
            // Set only after the chunk is in dic, so the branch below normally finds it.
            cacheCPos = chunkPos;
        }
        else
        {
            // If the cached chunk is missing from dic, the position is neither marked nor queued.
            if (dic.ContainsKey(cacheCPos))
            {
                if (!dic[cacheCPos][localBlockPos.x, localBlockPos.y, localBlockPos.z])
                {
                    dic[cacheCPos][localBlockPos.x, localBlockPos.y, localBlockPos.z] = true;

                    query.Enqueue(nextPos);
                }
            }
        }
    }

    /// <summary>
    /// Flood-fills heightmap columns 4-way from the column under blockPos, within
    /// HMData.MinPos..MaxPos and with a local visited array. A neighbour is queued only when its
    /// terrain height is at or below the seed's world Y. Every stored cell gets y = ceil of that Y.
    /// </summary>
    private void SearchingAreaHeightMap(HeightMapTerrain terrain, Vector3i blockPos, float maxAreaPercent)
    {
        float time = Time.realtimeSinceStartup;


        // Precision comes from the TerrainMap singleton, not from the terrain argument.
        int precision = (int)TerrainMap.GetInstance().GetCurPrecison();
        Vector3 currentRealPos = VoxelMap.BlockPosToWorldPos(blockPos);

        int minX = (int)terrain.HMData.MinPos.x;
        int maxX = (int)terrain.HMData.MaxPos.x;

        int minZ = (int)terrain.HMData.MinPos.z;
        int maxZ = (int)terrain.HMData.MaxPos.z;

        int minY = (int)terrain.HMData.MinPos.y;
        // A seed world Y of 12.3 stores 13 as every cell's y and as the AABB top, while the height
        // test still uses 12.3.
        int maxY = Mathf.CeilToInt(currentRealPos.y);

        Vector3i currentPos = new Vector3i(0, 0, 0);
        int xLength = maxX - minX + 1;
        int zLength = maxZ - minZ + 1;
        int totalAreaCount = xLength * zLength;

        _bound_x.x = maxX;
        _bound_x.y = minX;

        _bound_z.x = maxZ;
        _bound_z.y = minZ;

        _bound_y.x = minY;
        _bound_y.y = maxY;


        _area.Clear();
        _going.Clear();
        AreaWaterManager._Instance.ResetCollectedList();

        int limitCount = 0;
        currentPos.x = (int)currentRealPos.x;
        currentPos.y = maxY;
        currentPos.z = (int)currentRealPos.z;
        _going.Enqueue(currentPos);
        // Same cap rule as the voxel search, over the HMData X×Z extent.
        int maxAreaCount = (int)(maxAreaPercent * totalAreaCount);
        bool[,] arrayAlreadySearch = new bool[xLength, zLength];

        Vector3i tempHmapPos = Vector3i.zero;
        tempHmapPos.x = currentPos.x - minX;
        tempHmapPos.z = currentPos.z - minZ;
        // Marks the seed column visited; its return value is not needed because the seed is
        // already queued.
        CheckIsAlreadySearch(tempHmapPos, arrayAlreadySearch, xLength);

        while (_going.Count != 0)
        {
            limitCount++;
            currentPos = _going.Dequeue();

            // Here every dequeued cell widens the bounds, unlike the voxel search.
            if (currentPos.x < _bound_x.x)
            {
                _bound_x.x = currentPos.x;
            }
            if (currentPos.x > _bound_x.y)
            {
                _bound_x.y = currentPos.x;
            }

            if (currentPos.z < _bound_z.x)
            {
                _bound_z.x = currentPos.z;
            }
            if (currentPos.z > _bound_z.y)
            {
                _bound_z.y = currentPos.z;
            }

            _area.Add(currentPos);
            for (int i = 0; i < neightborOffset.Length; i++)
            {
                Vector3i Neighbor = currentPos + neightborOffset[i];

                if (Neighbor.x >= minX && Neighbor.x <= maxX && Neighbor.z >= minZ && Neighbor.z <= maxZ)
                {
                    Vector3 nearVertex = Vector3.zero; ;
                    Vector3i nearHeightMapPos = Vector3i.zero;
                    float nearHeight = 0;
                    // In Fine precision the height is read directly at the neighbour's heightmap
                    // index. Otherwise CalculateVertices fills the vertex through ref, and the
                    // visited index comes from the X/Z the vertex holds after that call.
                    if (precision == (int)Precision.Fine)
                    {
                        nearHeightMapPos.x = Neighbor.x - minX;
                        nearHeightMapPos.z = Neighbor.z - minZ;
                        nearHeight = terrain.GetHeightValue(nearHeightMapPos.x, nearHeightMapPos.z);
                        Neighbor.y = maxY;
                    }
                    else
                    {
                        nearVertex.x = Neighbor.x;
                        nearVertex.z = Neighbor.z;
                        terrain.CalculateVertices(ref nearVertex);
                        nearHeight = nearVertex.y;
                        Neighbor.y = maxY;
                        nearHeightMapPos.x = (int)(nearVertex.x - minX);
                        nearHeightMapPos.z = (int)(nearVertex.z - minZ);
                    }

                    // The column is marked before the height test, so a column too high to flood
                    // is never retried from another side.
                    if (!CheckIsAlreadySearch(nearHeightMapPos, arrayAlreadySearch, xLength))
                    {
                        if (nearHeight <= currentRealPos.y)
                        {
                            _going.Enqueue(Neighbor);
                        }
                    }
                }
            }


            if (_going.Count > 0 && limitCount > maxAreaCount)
            {
                Debug.Log("水面已经超过了可创建的最大面积");
                exceedMaxArea = true;
                _area.Clear();
                _going.Clear();
                AreaWaterManager._Instance.ResetCollectedList();
                break;
            }
        }
        Debug.Log($"平面已遍历：{limitCount}耗时： {Time.realtimeSinceStartup - time}");
    }

    /// <summary>
    /// Marks the column and returns false the first time it is seen, then true on later calls.
    /// Indices outside the array count as already searched, so out-of-range neighbours are never
    /// queued. X is checked against heightmapSize, Z against the array's second dimension.
    /// </summary>
    private bool CheckIsAlreadySearch(Vector3i heightMapPos, bool[,] arrayAlreadySearch, int heightmapSize)
    {
        if (heightMapPos.x >= 0 && heightMapPos.z >= 0 && heightMapPos.x < heightmapSize && heightMapPos.z < arrayAlreadySearch.GetLength(1))
        {
            if (arrayAlreadySearch[heightMapPos.x, heightMapPos.z])
            {
                return true;
            }
            else
            {
                arrayAlreadySearch[heightMapPos.x, heightMapPos.z] = true;
                return false;
            }
        }

        return true;
    }
    #endregion

    #region 填装生产AreaWater的方法
    /// <summary>
    /// Copies the last search into areaWater, so it must follow a search that left _area non-empty.
    /// The AABB lists the four bottom corners at the Y floor, then the four top corners at the
    /// search height. Each ring runs (minX,minZ), (maxX,minZ), (maxX,maxZ), (minX,maxZ). InitPool
    /// runs after every field is set.
    /// </summary>
    public void GenerateAreaWater(float unit, AreaWater areaWater)
    {
        Vector3i[] aabb_vertices = new Vector3i[]
        {
            new Vector3i((int)_bound_x.x, (int)_bound_y.x, (int)_bound_z.x),
            new Vector3i((int)_bound_x.y, (int)_bound_y.x, (int)_bound_z.x),
            new Vector3i((int)_bound_x.y, (int)_bound_y.x, (int)_bound_z.y),
            new Vector3i((int)_bound_x.x, (int)_bound_y.x, (int)_bound_z.y),
            new Vector3i((int)_bound_x.x, (int)_bound_y.y, (int)_bound_z.x),
            new Vector3i((int)_bound_x.y, (int)_bound_y.y, (int)_bound_z.x),
            new Vector3i((int)_bound_x.y, (int)_bound_y.y, (int)_bound_z.y),
            new Vector3i((int)_bound_x.x, (int)_bound_y.y, (int)_bound_z.y)
        };

        areaWater._aabb = new List<Vector3i>(aabb_vertices);
        areaWater._area = new List<Vector3i>(_area);

        // ConnectArea refers to the same list as areaWater._area. That list is a copy, so later
        // searches leave it unchanged.
        areaWater.ConnectArea = areaWater._area;

        // Size is max − min without +1, and the centre uses integer halves. X bounds 10..20 and Z
        // bounds 5..9 give size (10, 1, 4) and centre (15, top Y, 7); Bounds scales both by unit.
        Vector2i wcs = new Vector2i((int)_bound_x.y - (int)_bound_x.x, (int)_bound_z.y - (int)_bound_z.x);
        areaWater._size = new Vector3i(wcs.x, 1, wcs.y);
        areaWater._center = new Vector3i((int)_bound_x.x + wcs.x / 2, (int)_bound_y.y, (int)_bound_z.x + wcs.y / 2);
        areaWater._bounds = new Bounds(areaWater._center * unit, areaWater._size * unit);

        areaWater.InitPool();
    }
    #endregion

    #region 已经生成的区域水，是否覆盖了当前Block
    /// <summary>
    /// Raises height to the highest level among registered waters that have a cell whose X and Z,
    /// times the terrain unit, equal posX and posZ; a NaN height takes the first match. If nothing
    /// matches or no level is higher, height stays as passed.
    /// </summary>
    public void GetAreaWaterHeight(TerrainMap terrain, int posX, int posZ, float maxAreaPercent, ref float height)
    {
        if (AreaWaterManager._Instance._AreaWaters.Count > 0)
        {

                       
            foreach (var item in AreaWaterManager._Instance._AreaWaters)
            {
                foreach (var area in item.Value.ConnectArea)
                {
                    if (area.x * terrain.GetUnit() == posX && area.z * terrain.GetUnit() == posZ)
                    {
                        // The break ends only this water's cell scan; a later water can still
                        // raise height.
                        if (float.IsNaN(height) || item.Value.WaterLevel > height)
                        {
                            height = item.Value.WaterLevel;
                            break;
                        }
                    }
                }
            }
         }
    }
     #endregion

    #region 创建时检查区域
    /// <summary>
    /// 创建时是否该区域有更高的水
    /// </summary>
    public bool IsCreateAreaWater(TerrainMap terrain, Vector3i blockPos, float maxAreaPercent)
    {
        // The search here also leaves _area, the bounds and exceedMaxArea for TryCreateAreaWater.
        // Returns false if any registered water shares a column with the new area at an equal or
        // higher y; otherwise destroys and unregisters each water sharing a column at a lower y.
        // An exceeded search leaves _area empty and returns true.
        SearchingArea(terrain, blockPos, maxAreaPercent);
        bool result = true;
        List<GameObject> element = new List<GameObject>();
        if (_area.Count > 0 && AreaWaterManager._Instance._AreaWaters.Count > 0)
        {
            foreach (var item in AreaWaterManager._Instance._AreaWaters)
            {
                bool isMatchedArea = false;
                // For each water only the first cell of _area, in visit order, that lands in one
                // of its columns is compared; isMatchedArea stops the scan there.
                foreach (var sPos in _area)
                {
                    foreach (var area in item.Value.ConnectArea)
                    {
                        if (area.x == sPos.x && area.z == sPos.z)
                        {
                            isMatchedArea = true;
                            // Equal y also blocks, so water at the same level as an existing one
                            // is refused.
                            if (area.y >= sPos.y)
                            {
                                result = false;
                                break;
                            }
                            else
                            {
                                element.Add(item.Key);
                                break;
                            }
                        }
                    }

                    if (isMatchedArea) break;
                }
            }
        }

        // Removal is all or nothing: if any water blocked, result is false and nothing is
        // destroyed.
        foreach (var item in element)
        {
            if (result && AreaWaterManager._Instance._AreaWaters.Keys.Contains(item))
            {
                GameObject.Destroy(item);
                AreaWaterManager._Instance._AreaWaters.Remove(item);
            }
        }

        return result;
    }

    /// <summary>
    /// Like TryGenerateAreaWater, but first lets IsCreateAreaWater refuse overlapping water at an
    /// equal or higher level (returning EMPTY) and clear lower overlapping water. The search it ran
    /// is reused, not repeated.
    /// </summary>
    public GenerateAreaWaterResult TryCreateAreaWater(TerrainMap terrain, Vector3i blockPos, float maxAreaPercent, AreaWater areaWater)
    {
        if (!IsCreateAreaWater(terrain, blockPos, maxAreaPercent))
        {
            Debug.Log("已有高于的区域水");
            return GenerateAreaWaterResult.EMPTY;
        }

        // Reached after an exceeded search because the overlap test saw an empty area and passed.
        if (exceedMaxArea)
        {
            Debug.Log("重新覆盖区域水失败");
            return GenerateAreaWaterResult.EXCEED_MAX_AREA;
        }

        if (_area.Count > 0)
        {
            var unit = terrain.GetUnit();
            GenerateAreaWater(unit, areaWater);
            areaWater._createPos = blockPos;
            Vector3 wPos = VoxelMap.BlockPosToWorldPos(blockPos);
            areaWater.WaterLevel = wPos.y;

            terrain.InitCetoWaterManager();
            var go = CetoWaterMannager.Instance.CreateAndUpdateACetoWater(areaWater,blockPos);

            if (AreaWaterManager._Instance._AreaWaters != null)
            {
                AreaWaterManager._Instance._AreaWaters.Add(go, areaWater);
            }

            return GenerateAreaWaterResult.SUCCESS;
        }
        else
            return GenerateAreaWaterResult.EMPTY;
    }
    #endregion

    /// <summary>
    /// Outcome of the create and update methods: EXCEED_MAX_AREA when the flood passed its cap;
    /// EMPTY when the search left no cells or, from TryCreateAreaWater, when existing water blocks
    /// it.
    /// </summary>
    public enum GenerateAreaWaterResult
    {
        SUCCESS,
        EXCEED_MAX_AREA,
        EMPTY
    }
}
}
