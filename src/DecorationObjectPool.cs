/*
 * Keeps hidden decoration instances for reuse, keyed by the guid of their template: GetOne hands
 * one out (or makes one from the template), FreeOne takes one back, Clear drops them all.
 */
using System;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class DecorationObjectPool
    {
        private const string IssueTitle = "Decorations: templates, placing and editing, streaming by camera area, combining, groups, saving and loading";

        private static DecorationObjectPool _instance;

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

        public void Clear()
        {
            throw new NotImplementedException(IssueTitle);
        }
    }
}
