/*
 * Keeps a registry of decoration template GameObjects, keyed by resource id or by local path, and
 * loads missing ones through the loaders held by AssetBundleLoader.Instance. A resource id can be
 * reached directly or through a json resource id. The mapping between them is read from a
 * streaming-assets config when the singleton is created, and it grows as json wrappers are loaded.
 * A json load fetches a TerraDecorationWrapper, takes its resource id and name, and then loads the
 * template by that resource id. Every download by resource id records a Loading, Loaded or Error
 * state with a start time, which callers can read or delete.
 */
using System;
using System.IO;
using LitJson;
using UnityEngine;
using TerrainCommon;
using System.Collections.Generic;
using TerrainFactoryPlugin;

namespace VoxelTerrainCore
{
    public class DecorationTemplateMgr
    {
        /// <summary>
        /// Stays null until CreateInstance runs, so GetInstance returns null before that point.
        /// </summary>
        static DecorationTemplateMgr _instance = null;

        public static void CreateInstance()
        {
            if (null == _instance)
            {
                _instance = new DecorationTemplateMgr();
                // The config is read synchronously, once, when the instance is created.
                _instance.LoadJsonGuidConfig();
            }
        }

        public static DecorationTemplateMgr GetInstance()
        {
            return _instance;
        }

        public enum LoadStateType
        {
            None,
            Loading,
            Loaded,
            Error
        }

        /// <summary>
        /// This is a struct, so callers get a copy. A change takes effect only when the copy is
        /// written back into the dictionary, as SetLoaded and SetLoadError do.
        /// </summary>
        public struct LoadStateData
        {
            public LoadStateType nType;
            public float fStartLoadTime;
            public string guid;
        }

        /// <summary>
        /// Load state per resource id, written by SetLoadStart, SetLoaded and SetLoadError.
        /// </summary>
        private readonly Dictionary<string, LoadStateData> m_dicLoadStateData = new Dictionary<string, LoadStateData>();
        /// <summary>
        /// Maps a resource id to its json resource id without the prefix. For config entries the
        /// first one wins, while later json loads overwrite existing entries.
        /// </summary>
        private readonly Dictionary<string, string> resourceIdToJsonResourceIdMap = new Dictionary<string, string>();
        /// <summary>
        /// Templates keyed by resource id or by local path. Clear empties this map.
        /// </summary>
        private readonly Dictionary<string, GameObject> _dictTemplate = new Dictionary<string, GameObject>();
        /// <summary>
        /// Local decoration objects keyed by local path. Clear does not touch this map, so a local
        /// template can be restored from here after a Clear.
        /// </summary>
        private readonly Dictionary<string, GameObject> m_dicLocalDecObj = new Dictionary<string, GameObject>();
        /// <summary>
        /// Filled only by BindLocalPath2Guid.
        /// </summary>
        private readonly Dictionary<string, string> m_dicLocalPath2Guid = new Dictionary<string, string>();
        /// <summary>
        /// Set from the wrapper of the most recent main-template load. It keeps its earlier value
        /// when that wrapper is missing.
        /// </summary>
        private string MainResourceId = "";

        /// <summary>
        /// An id counts as local when it is not empty and StringUtils.IsGuid rejects it. For
        /// example, a guid string gives false and a folder-style path gives true.
        /// </summary>
        public bool IsLocalGuid(string guid)
        {
            if (guid == "")
            {
                return false;
            }
            if (StringUtils.IsGuid(guid))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Also drops the json mapping read from the config at creation, and nothing reloads that
        /// mapping. The local object map and the path-to-guid map are kept.
        /// </summary>
        public void Clear()
        {
            _dictTemplate.Clear();
            m_dicLoadStateData.Clear();
            resourceIdToJsonResourceIdMap.Clear();
        }

        public GameObject GetTemplate(string guid)
        {
            if (!_dictTemplate.ContainsKey(guid))
            {
                return null;
            }

            return _dictTemplate[guid];
        }

        public bool IsExistTemplate(string guid)
        {
            return _dictTemplate.ContainsKey(guid);
        }

        /// <summary>
        /// Copies the state into data only when an entry exists. Otherwise data is left unchanged
        /// and the method returns false.
        /// </summary>
        public bool GetLoadStateData(string guid, ref LoadStateData data)
        {
            if (!m_dicLoadStateData.ContainsKey(guid))
            {
                return false;
            }

            data = m_dicLoadStateData[guid];
            return true;
        }

        public void DelLoadStateData(string guid)
        {
            if (m_dicLoadStateData.ContainsKey(guid))
            {
                m_dicLoadStateData.Remove(guid);
            }
        }

        /// <summary>
        /// Creates a Loading entry only when none exists. An existing entry, such as an earlier
        /// Error, keeps its type and its original start time.
        /// </summary>
        void SetLoadStart(string guid)
        {
            if (!m_dicLoadStateData.ContainsKey(guid))
            {
                LoadStateData data = new LoadStateData();
                data.nType = LoadStateType.Loading;
                data.fStartLoadTime = Time.time;
                data.guid = guid;

                m_dicLoadStateData[guid] = data;
            }
        }

        /// <summary>
        /// On an existing entry only the type changes and the start time is kept. With no entry, a
        /// new one is created and stamped with the current time.
        /// </summary>
        void SetLoaded(string guid)
        {
            if (!m_dicLoadStateData.ContainsKey(guid))
            {
                LoadStateData data = new LoadStateData();
                data.nType = LoadStateType.Loaded;
                data.fStartLoadTime = Time.time;
                data.guid = guid;

                m_dicLoadStateData[guid] = data;
                return;
            }

            LoadStateData stateData = m_dicLoadStateData[guid];
            stateData.nType = LoadStateType.Loaded;
            m_dicLoadStateData[guid] = stateData;
        }

        public void SetLoadError(string guid)
        {
            if (!m_dicLoadStateData.ContainsKey(guid))
            {
                LoadStateData data = new LoadStateData();
                data.nType = LoadStateType.Error;
                data.fStartLoadTime = Time.time;
                data.guid = guid;

                m_dicLoadStateData[guid] = data;
                return;
            }

            LoadStateData sData = m_dicLoadStateData[guid];
            sData.nType = LoadStateType.Error;
            m_dicLoadStateData[guid] = sData;
        }

        /// <summary>
        /// Expects a JSON array of objects that carry both a JsonGuid and a Guid field, and skips
        /// any element missing either one. For a repeated Guid the first pair wins. For example,
        /// [{"Guid":"a","JsonGuid":"x"},{"Guid":"a","JsonGuid":"y"}] maps a to x. A root that is
        /// not an array, or is empty, leaves the map empty.
        /// </summary>
        private void LoadJsonGuidConfig()
        {
            String JsonGuidConfigStr = WWWUtils.LoadStreamingTextSync(FactoryConstants.DECORATION_RESOURCE_ID_TO_JSON_RESOURCE_ID_MAP);
            JsonData root = JsonMapper.ToObject(JsonGuidConfigStr);
            if (root != null && !root.IsEmpty() && root.IsArray)
            {
                for (int i = 0, count = root.Count; i < count; ++i)
                {
                    JsonData obj = root[i];
                    if (!obj.ContainsKey("JsonGuid") || !obj.ContainsKey("Guid"))
                    {
                        continue;
                    }
                    string jsonGuid = obj["JsonGuid"].AsString;
                    string guid = obj["Guid"].AsString;
                    if (resourceIdToJsonResourceIdMap.ContainsKey(guid))
                    {
                        continue;
                    }
                    resourceIdToJsonResourceIdMap.Add(guid, jsonGuid);
                }
            }
        }

        public string GetJsonResourceIdOrResourceId(string resourceId)
        {
            if (resourceIdToJsonResourceIdMap.ContainsKey(resourceId))
            {
                return resourceIdToJsonResourceIdMap[resourceId];
            }
            return resourceId;
        }

        /// <summary>
        /// Mapped ids come back with the json prefix, so AddTemplateForCore will route them to a
        /// json load. Unmapped ids come back unchanged.
        /// </summary>
        public string GetPrefixedJsonResourceIdOrResourceId(string resourceId)
        {
            if (resourceIdToJsonResourceIdMap.ContainsKey(resourceId))
            {
                return FactoryConstants.DECORATION_JSON_RESOURCE_ID_PREFIX + resourceIdToJsonResourceIdMap[resourceId];
            }
            return resourceId;
        }

        /// <summary>
        /// Chooses a load by the form of the id. An empty id gives (null, null). A prefixed id has
        /// its prefix stripped and is loaded by json id, and the callback then reports the
        /// wrapper's resource id. A guid is loaded by resource id, and anything else is treated as
        /// a local path. In those last two cases the callback's string is the input itself.
        /// </summary>
        public void AddTemplateForCore(string prefixedJsonResourceIdOrResourceId, Action<GameObject, string> callback)
        {
            if (string.IsNullOrEmpty(prefixedJsonResourceIdOrResourceId))
            {
                callback(null, null);
            }
            else if (prefixedJsonResourceIdOrResourceId.StartsWith(FactoryConstants.DECORATION_JSON_RESOURCE_ID_PREFIX))
            {
                string jsonResourceId = prefixedJsonResourceIdOrResourceId.Remove(0, FactoryConstants.DECORATION_JSON_RESOURCE_ID_PREFIX.Length);
                AddTemplateByJsonResourceId(jsonResourceId, callback);
            }
            else if (StringUtils.IsGuid(prefixedJsonResourceIdOrResourceId))
            {
                AddTemplateByResourceId(prefixedJsonResourceIdOrResourceId, (gameObject) =>
                {
                    callback(gameObject, prefixedJsonResourceIdOrResourceId);
                });
            }
            else
            {
                AddDecorationTemplateByLocalPath(prefixedJsonResourceIdOrResourceId, (gameObject) =>
                {
                    callback(gameObject, prefixedJsonResourceIdOrResourceId);
                });
            }
        }

        /// <summary>
        /// Without a json id, it loads by resource id and goes through the config mapping. With
        /// one, it loads by json id and logs an error when the wrapper's resource id differs from
        /// the expected one. The object is passed on in either case.
        /// </summary>
        public void AddTemplateByJsonResourceId(string jsonResourceId, string resourceId, Action<GameObject> callback)
        {
            if (string.IsNullOrEmpty(jsonResourceId))
            {
                AddTemplateByResourceIdThenBindJsonResourceId(resourceId, (gameObject) =>
                {
                    callback?.Invoke(gameObject);
                });
            }
            else
            {
                AddTemplateByJsonResourceId(jsonResourceId, (gameObject, newResourceId) =>
                {
                    if (newResourceId != resourceId)
                    {
                        Debug.LogErrorFormat("{0}(uid in json file: {1}) != {2}.", newResourceId, jsonResourceId, resourceId);
                    }
                    callback?.Invoke(gameObject);
                });
            }
        }

        /// <summary>
        /// Reports the wrapper's resource id, or null when the wrapper or its decoration is
        /// missing. Nothing is cached or loaded here.
        /// </summary>
        public void GetResourceIdByJsonResourceId( string jsonResourceId, Action<string> callback )
        {
            AssetBundleLoader.Instance.GetDownLoadResource().LoadObjectByJsonResourceId<TerraDecorationWrapper>( jsonResourceId, ( wrapper ) =>
            {
                if( wrapper != null && wrapper.TerraDecoration != null )
                {
                    string resourceId = wrapper.TerraDecoration.ResourceId;
                    callback( resourceId );
                }
                else
                {
                    callback( null );
                }
            } );
        }

        /// <summary>
        /// When no wrapper or decoration comes back, the callback gets (null, null) and no state
        /// entry is recorded.
        /// </summary>
        public void AddTemplateByJsonResourceId(string jsonResourceId, Action<GameObject, string> callback)
        {
            AssetBundleLoader.Instance.GetDownLoadResource().LoadObjectByJsonResourceId<TerraDecorationWrapper>(jsonResourceId, (wrapper) =>
            {
                if (wrapper != null && wrapper.TerraDecoration != null)
                {
                    string resourceId = wrapper.TerraDecoration.ResourceId;
                    string name = wrapper.TerraDecoration.Name;
                    // Overwrites any earlier mapping, so afterwards
                    // GetPrefixedJsonResourceIdOrResourceId returns the prefixed json id for this
                    // resource id.
                    resourceIdToJsonResourceIdMap[resourceId] = jsonResourceId;
                    AddTemplateByResourceId(resourceId, (gameObject) =>
                    {
                        callback(gameObject, resourceId);
                    }, name);
                }
                else
                {
                    callback(null, null);
                }
            });
        }


        /// <summary>
        /// The callback reports success along with MainResourceId, which the wrapper callback sets
        /// before the template load starts.
        /// </summary>
        public void AddMainTemplate(string JsonGuid, Action<bool, string> callback)
        {
            AddMainTemplateByResourceIdThenBindJsonResourceId(JsonGuid, (gameObject) =>
            {
                callback?.Invoke(gameObject != null, MainResourceId);
            });
        }

        /// <summary>
        /// When the wrapper is missing, the name stays null and MainResourceId keeps its old value,
        /// but the template load still runs with the empty id.
        /// </summary>
        private void AddMainTemplateByResourceIdThenBindJsonResourceId(string JsonGuid, Action<GameObject> callback)
        {
            AssetBundleLoader.Instance.GetDownLoadResource().LoadObjectByJsonResourceId<TerraDecorationWrapper>(JsonGuid, (wrapper) =>
            {
                string name = null;
                string resourceId = "";

                if (wrapper != null && wrapper.TerraDecoration != null)
                {
                    name = wrapper.TerraDecoration.Name;
                    resourceId = wrapper.TerraDecoration.ResourceId;
                    MainResourceId = resourceId;
                }
                AddTemplateByResourceId(resourceId, callback, name);
            });
        }

        public void AddTemplate(string resourceId, Action<bool> callback)
        {
            AddTemplateByResourceIdThenBindJsonResourceId(resourceId, (gameObject) =>
            {
                callback?.Invoke(gameObject != null);
            });
        }

        /// <summary>
        /// If this id is mapped, either by the config or by an earlier json load, it fetches the
        /// json wrapper first. That gives the template name and a check that the wrapper's resource
        /// id matches, with an error logged on a mismatch. The template is still loaded by the
        /// given id. An unmapped id is loaded directly and is not renamed.
        /// </summary>
        private void AddTemplateByResourceIdThenBindJsonResourceId(string resourceId, Action<GameObject> callback)
        {
            if (resourceIdToJsonResourceIdMap.ContainsKey(resourceId))
            {
                string jsonResourceId = resourceIdToJsonResourceIdMap[resourceId];
                AssetBundleLoader.Instance.GetDownLoadResource().LoadObjectByJsonResourceId<TerraDecorationWrapper>(jsonResourceId, (wrapper) =>
                {
                    string name = null;
                    if (wrapper != null && wrapper.TerraDecoration != null)
                    {
                        name = wrapper.TerraDecoration.Name;
                    }
                    if (wrapper != null && wrapper.TerraDecoration != null && wrapper.TerraDecoration.ResourceId != resourceId)
                    {
                        Debug.LogErrorFormat("{0}(uid in json file: {1}) != {2}.", wrapper.TerraDecoration.ResourceId, jsonResourceId, resourceId);
                    }
                    AddTemplateByResourceId(resourceId, callback, name);
                });
            }
            else
            {
                AddTemplateByResourceId(resourceId, callback);
            }
        }

        public void AddTemplateByResourceIdWithoutBindJsonResourceId(string resourceId, Action<GameObject> callback)
        {
            AddTemplateByResourceId(resourceId, callback);
        }

        /// <summary>
        /// A cached template is returned at once, with no state change and no rename. Otherwise the
        /// id is marked Loading and the download resource is asked for it. On success the object is
        /// renamed when a name was given, stored and marked Loaded. On null the id is marked Error
        /// and null is passed on.
        /// </summary>
        void AddTemplateByResourceId(string resourceId, Action<GameObject> callback, string name = null)
        {
            if (_dictTemplate.ContainsKey(resourceId))
            {
                callback(_dictTemplate[resourceId]);
                return;
            }

            SetLoadStart(resourceId);

            AssetBundleLoader.Instance.GetDownLoadResource().LoadDecorationFromNDR(resourceId, (gameObject) =>
            {
                if (gameObject != null)
                {
                    if (name != null)
                    {
                        gameObject.name = name;
                    }
                    // The indexer stores the object whether or not an entry already exists for
                    // this id.
                    _dictTemplate[resourceId] = gameObject;
                    SetLoaded(resourceId);
                    callback(gameObject);
                }
                else
                {
                    SetLoadError(resourceId);

                    callback(gameObject);
                }
            });
        }

        /// <summary>
        /// The id here is a local path. On the first request it resolves the PC asset bundle path
        /// through LocalResFolderStandard and loads through the local resource loader, then stores
        /// the object in both the template map and the local map. Later requests reuse the local
        /// map entry and put it back into the template map, which restores it after a Clear.
        /// </summary>
        public void AddDecorationTemplateByLocalPath(string resourceId, Action<GameObject> callback)
        {
            GameObject decorationObj = null;
            if (!m_dicLocalDecObj.ContainsKey(resourceId))
            {
                string str = LocalResFolderStandard.GetLocalResPath(resourceId, LocalResFolderStandard.ResPlatform.PC);
                if (str == null)
                {
                    Debug.LogError("Get AssetBundle Path Error!");
                    callback(null);
                    return;
                }

                AssetBundleLoader.Instance.GetLoadLocalResource().LoadLocalGameObject(str, (obj) => {
                    decorationObj = obj;
                    if (decorationObj == null)
                    {
                        Debug.LogError("Get DecorationObject Error!");
                        callback(null);
                        return;
                    }

                    SetDicTemplate(resourceId, decorationObj);
                    m_dicLocalDecObj.Add(resourceId, decorationObj);
                    callback(decorationObj);
                });
            }
            else
            {
                decorationObj = m_dicLocalDecObj[resourceId];
                SetDicTemplate(resourceId, decorationObj);
                callback(decorationObj);
            }
        }

        /// <summary>
        /// Distant-view templates are kept in DistanceViewManager's dictionary, not in this class,
        /// and nothing here records a load state for them. A newly loaded object is renamed to the
        /// last '/'-separated part of the id, so "a/b/c" becomes "c".
        /// </summary>
        public void AddDisTemplateByLocalPath(string resourceId, Action<GameObject>callback)
        {
            GameObject DisTantViewGameObj = null;
            if(!DistanceViewManager._Instance.templateGameObjDic.ContainsKey(resourceId))
            {
                string[] str = resourceId.Split('/');
                string distantName = str[str.Length - 1];
                string path = LocalResFolderStandard.GetLocalResPath(resourceId, LocalResFolderStandard.ResPlatform.PC);
                if (path == null)
                {
                    Debug.LogError("Get AssetBundle Path Error!");
                    callback(null);
                    return;
                }
                AssetBundleLoader.Instance.GetLoadLocalResource().LoadLocalGameObject(path, (obj) => {
                    DisTantViewGameObj = obj;
                    if (DisTantViewGameObj == null)
                    {
                        Debug.LogError("Get DisTantViewGameObject Error!");
                        callback(null);
                        return;
                    }
                    DisTantViewGameObj.name = distantName;
                    DistanceViewManager._Instance.templateGameObjDic.Add(resourceId, DisTantViewGameObj);
                    callback(DisTantViewGameObj);
                });
            }
            else
            {
                DisTantViewGameObj = DistanceViewManager._Instance.templateGameObjDic[resourceId];
                callback(DisTantViewGameObj);
            }
            
        }

        /// <summary>
        /// The first object stored under a key stays, and later calls for the same key are ignored.
        /// </summary>
        public void SetDicTemplate(string guid, GameObject decGameObject)
        {
            if (_dictTemplate.ContainsKey(guid))
                return;
            _dictTemplate.Add(guid, decGameObject);
        }

        /// <summary>
        /// A later binding for the same path replaces the earlier one.
        /// </summary>
        public void BindLocalPath2Guid(string localPath, string guid)
        {
            if (m_dicLocalPath2Guid.ContainsKey(localPath))
            {
                m_dicLocalPath2Guid[localPath] = guid;
                return;
            }
            m_dicLocalPath2Guid.Add(localPath, guid);
        }

        /// <summary>
        /// Returns the path itself when no guid is bound to it.
        /// </summary>
        public string GetGuidByLocalPath(string localPath)
        {
            string result = localPath;
            if (m_dicLocalPath2Guid.ContainsKey(localPath))
            {
                result = m_dicLocalPath2Guid[localPath];
            }
            return result;
        }
    }
}
