/*
 * Keeps hidden decoration instances for reuse, keyed by the guid of their template: GetOne hands
 * one out (or makes one from the template), FreeOne takes one back, Clear drops them all.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class DecorationObjectPool
    {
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

        /// <summary>
        /// A hidden instance of the template made active again, or a new copy of the template; null
        /// while the template is not loaded.
        /// </summary>
        public GameObject GetOne(string guid)
        {
            List<GameObject> objs;
            if (_freeObjects.TryGetValue(guid, out objs))
            {
                while (objs.Count > 0)
                {
                    GameObject obj = objs[objs.Count - 1];
                    objs.RemoveAt(objs.Count - 1);
                    if (obj != null)
                    {
                        obj.SetActive(true);
                        return obj;
                    }
                }
            }
            GameObject template = DecorationTemplateMgr.GetInstance().GetTemplate(guid);
            if (template == null)
            {
                return null;
            }
            GameObject newObj = UnityEngine.Object.Instantiate(template);
            newObj.name = template.name;
            return newObj;
        }

        /// <summary>
        /// Hides the instance and keeps it for the next GetOne of the same template.
        /// </summary>
        public void FreeOne(string guid, GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            obj.SetActive(false);
            List<GameObject> objs;
            if (!_freeObjects.TryGetValue(guid, out objs))
            {
                objs = new List<GameObject>();
                _freeObjects.Add(guid, objs);
            }
            objs.Add(obj);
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
