/*
 * Keeps hidden decoration instances for reuse, keyed by the guid of their template: GetOne hands
 * one out (or makes one from the template), FreeOne takes one back, Clear drops them all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class DecorationObjectPool
    {
        private const string IssueTitle = "Decorations: templates, placing and editing, streaming by camera area, combining, groups, saving and loading";

        private static DecorationObjectPool _instance;

        // 模板guid -> 闲置的饰品实例
        private readonly Dictionary<string, List<GameObject>> _freeObjects = new Dictionary<string, List<GameObject>>();

        public static DecorationObjectPool GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DecorationObjectPool();
            }
            return _instance;
        }

        public GameObject GetOne(string guid)
        {
            throw new NotImplementedException(IssueTitle);
        }

        public void FreeOne(string guid, GameObject obj)
        {
            throw new NotImplementedException(IssueTitle);
        }

        /// <summary>
        /// Destroys the hidden instances; the ones handed out are the caller's.
        /// </summary>
        public void Clear()
        {
            foreach (List<GameObject> objs in _freeObjects.Values)
            {
                foreach (GameObject obj in objs)
                {
                    if (obj != null)
                    {
                        UnityEngine.Object.Destroy(obj);
                    }
                }
            }
            _freeObjects.Clear();
        }
    }
}
