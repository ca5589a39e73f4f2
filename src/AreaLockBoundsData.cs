/*
 * Keeps one lazily created registry of locked areas that other terrain code shares through
 * GetInatance. Locked areas are held three ways: a list of boxes for point-containment and overlap
 * tests, a map from each box to its scene Transform for lookups in both directions, and a map of
 * block data keyed by voxel coordinate. The three collections are independent, so adding a box
 * does not add its Transform or its blocks; callers must keep them in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class AreaLockBoundsData
    {
        private static AreaLockBoundsData _instance;
        /// <summary>
        /// Creates the instance on first access and returns that same object on every later access.
        /// </summary>
        public static AreaLockBoundsData GetInatance
        {
            get {
                    if (_instance == null)
                    {
                        _instance = new AreaLockBoundsData();
                    }
                    return _instance;
                }
        }

        /// <summary>
        /// May hold duplicates, since AddLockAreaBound appends without checking.
        /// </summary>
        private List<Bounds> lockAreaBoundsList = new List<Bounds>();
        private Dictionary<Vector3i, BlockData> lockAreaBlockData = new Dictionary<Vector3i, BlockData>();
        /// <summary>
        /// Bounds is a value type compared by center and extents, so a lookup matches any equal
        /// box.
        /// </summary>
        private Dictionary<Bounds, Transform> lockAreaTransformDic = new Dictionary<Bounds, Transform>();

        public void AddLockAreaBound(Bounds bound)
        {
            lockAreaBoundsList.Add(bound);
        }

        public void RemoveLockAreaBound(Bounds bound)
        {
            // List.Remove drops only the first equal entry, so a box added twice needs two
            // removals.
            if (lockAreaBoundsList.Contains(bound))
            {
                lockAreaBoundsList.Remove(bound);
            }
        }

        /// <summary>
        /// Returns the internal list itself, so changes the caller makes to it change the registry.
        /// </summary>
        public List<Bounds> GetLockAreaBounds()
        {
            return lockAreaBoundsList;
        }


        public bool IsEnterBounds(Vector3 blockWroldPos)
        {
            for (int i = 0; i < lockAreaBoundsList.Count; i++)
            {
                if (lockAreaBoundsList[i].Contains(blockWroldPos))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the given box overlaps any registered box; with no boxes registered the result
        /// is false.
        /// </summary>
        public bool HasConflictBounds(Bounds bound)
        {
            for (int i = 0; i < lockAreaBoundsList.Count; i++)
            {
                if (bound.Intersects(lockAreaBoundsList[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public void AddLockAreaTransform(Bounds bound,Transform transform)
        {
            if (lockAreaTransformDic.ContainsKey(bound))
            {
                lockAreaTransformDic[bound] = transform;
            }
            else
            {
                lockAreaTransformDic.Add(bound, transform);
            }
        }
        public Transform GetLockAreaTransform(Bounds bound)
        {
            if (lockAreaTransformDic.ContainsKey(bound))
            {
                return lockAreaTransformDic[bound];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Linear search by value; when no entry holds the Transform, it returns a zero-size box at
        /// the origin rather than failing.
        /// </summary>
        public Bounds GetLockAreaBound(Transform transform)
        {
            foreach (KeyValuePair<Bounds,Transform> keyValuePair in lockAreaTransformDic)
            {
                if (keyValuePair.Value == transform)
                {
                    return keyValuePair.Key;
                }
            }
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>
        /// Existing keys keep their first value, and incoming entries for a coordinate already
        /// stored are ignored.
        /// </summary>
        public void AddLockAreaBlockData(Dictionary<Vector3i, BlockData> data)
        {
            foreach (var kv in data)
            {
                if (!lockAreaBlockData.ContainsKey(kv.Key))
                {
                    lockAreaBlockData.Add(kv.Key,kv.Value);
                }
            }
        }
        /// <summary>
        /// Matches by coordinate only, so an entry is removed even if its stored BlockData differs
        /// from the one passed in.
        /// </summary>
        public void RemoveLockAreaBlockData(Dictionary<Vector3i, BlockData> data)
        {
            foreach (var key in data.Keys)
            {
                if (lockAreaBlockData.ContainsKey(key))
                {
                    lockAreaBlockData.Remove(key);
                }
            }
        }
        public Dictionary<Vector3i, BlockData> GetLockAreaBlockData()
        {
            return lockAreaBlockData;
        }
        /// <summary>
        /// True if any incoming coordinate is already locked; an empty dictionary gives false.
        /// </summary>
        public bool HasSameBlock(Dictionary<Vector3i, BlockData> data)
        {
            foreach (var kv in data)
            {
                if (lockAreaBlockData.ContainsKey(kv.Key))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
