using System;
using System.IO;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VoxelTerrainCore
{
    public class AssetBundleLoader
    {
        /// <summary>
        /// Holds a key of the form type full name, a bar, then file path for each bundle an iOS
        /// coroutine is loading right now. Keys are removed in finally blocks, so waiting
        /// coroutines are released even when the load throws.
        /// </summary>
        private readonly HashSet<string> assetBundleCreateRequestCache = new HashSet<string>();

        private static AssetBundleLoader s_Instance = null;
        /// <summary>
        /// Created on the first read and reused after that.
        /// </summary>
        public static AssetBundleLoader Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new AssetBundleLoader();
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// DecorationTemplateMgr reaches this through GetDownLoadResource and calls its loading
        /// methods directly, so it has to be set before any decoration load runs.
        /// </summary>
        private DownLoadResourceFromNDR m_IDownLoadResource = null;
        /// <summary>
        /// 设置本地下载
        /// </summary>
        public void SetDownLoadResource(DownLoadResourceFromNDR download)
        {
            m_IDownLoadResource = download;
        }

        public DownLoadResourceFromNDR GetDownLoadResource()
        {
            return m_IDownLoadResource;
        }

        /// <summary>
        /// DecorationTemplateMgr uses this for local-path decoration and distant-view loads, so it
        /// has to be set before those run.
        /// </summary>
        private LoadLocalResource m_ILoadLocalResource = null;
        /// <summary>
        /// 设置读取本地资源
        /// </summary>
        public void SetLoadLocalResource(LoadLocalResource download)
        {
            m_ILoadLocalResource = download;
        }

        public LoadLocalResource GetLoadLocalResource()
        {
            return m_ILoadLocalResource;
        }

        /// <summary>
        /// Waits for the WWW request, then passes default(T) to the callback when no bundle came
        /// back. Otherwise it loads all assets of type T and passes the first one, or default when
        /// the bundle holds none of that type. The callback runs before Unload(false), which frees
        /// the bundle data but keeps the loaded objects alive.
        /// </summary>
        public IEnumerator LoadFirstObjectFromAssetBundle<T>(string filePath, Action<T> callback) where T : UnityEngine.Object
        {
            using (WWW www = WWW.LoadFromCacheOrDownload(filePath, 0))
            {
                yield return www;
                T t = default(T);
                if (www.assetBundle == null)
                {
                    callback(t);
                    yield break;
                }
                var assetBundleRequest = www.assetBundle.LoadAllAssetsAsync<T>();
                yield return assetBundleRequest;
                UnityEngine.Object[] allObjects = assetBundleRequest.allAssets;
                t = allObjects.Length > 0 ? (T)allObjects[0] : default(T);
                callback(t);
                www.assetBundle.Unload(false);
            }
        }

        /// <summary>
        /// Loads the bundles one after another in list order, so the result list lines up index by
        /// index with the input. A path with no bundle, or with no asset of type T, adds a default
        /// entry instead of being skipped. The callback runs once after the last path, and gets an
        /// empty list for an empty input.
        /// </summary>
        public IEnumerator LoadObjectsFromAssetBundles<T>(List<string> localAssetBundlePathList, Action<List<T>> callback) where T : UnityEngine.Object
        {
            List<T> objectList = new List<T>(localAssetBundlePathList.Count);

            for (int i = 0; i < localAssetBundlePathList.Count; i++)
            {
                string localAssetBundlePath = localAssetBundlePathList[i];

                using (WWW www = WWW.LoadFromCacheOrDownload(localAssetBundlePath, 0))
                {
                    yield return www;
                    T t = default(T);
                    if (www.assetBundle == null)
                    {
                        objectList.Add(t);
                        // Continue inside the using block still disposes the WWW before the next
                        // path is fetched.
                        continue;
                    }
                    var assetBundleRequest = www.assetBundle.LoadAllAssetsAsync<T>();
               
                    yield return assetBundleRequest;
                    UnityEngine.Object[] allObjects = assetBundleRequest.allAssets;
                    t = allObjects.Length > 0 ? (T)allObjects[0] : default(T);
                    objectList.Add(t);
                    www.assetBundle.Unload(false);
                }
            }

            callback(objectList);
        }

        /// <summary>
        /// Handles three cases. A cached result is returned at once. If another coroutine already
        /// holds the request key, this one waits until the result shows up in the cache or the key
        /// is dropped, then reads whatever is cached, which is default if that load threw.
        /// Otherwise it claims the key and loads the file itself.
        /// </summary>
        public IEnumerator LoadFirstObjectFromAssetBundleForIOS<T>(string filePath, Action<T> callback) where T : UnityEngine.Object
        {
            if (AssetBundleObjectCache<T>.Cache.ContainsKey(filePath))
            {
                callback(AssetBundleObjectCache<T>.Cache[filePath]);
                yield break;
            }

            T t = default(T);
            // The key includes the type because the result cache is separate per T while the
            // in-flight set is shared. Loads of one path for two different types therefore do not
            // block each other.
            string requestKey = typeof(T).FullName + "|" + filePath;
            if (assetBundleCreateRequestCache.Contains(requestKey))
            {
                yield return new WaitUntil(() => AssetBundleObjectCache<T>.Cache.ContainsKey(filePath) || !assetBundleCreateRequestCache.Contains(requestKey));
                AssetBundleObjectCache<T>.Cache.TryGetValue(filePath, out t);
            }
            else
            {
                assetBundleCreateRequestCache.Add(requestKey);
                try
                {
                    yield return new WaitForSeconds(0);
                    // The stream sits in a using block around the whole asynchronous bundle load
                    // and asset read, so it stays open until the bundle is unloaded.
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        AssetBundleCreateRequest assetBundleCreateRequest = AssetBundle.LoadFromStreamAsync(fileStream);
                        yield return assetBundleCreateRequest;
                        T[] allObjects = assetBundleCreateRequest.assetBundle.LoadAllAssets<T>();
                        t = allObjects.Length > 0 ? allObjects[0] : default(T);
                        assetBundleCreateRequest.assetBundle.Unload(false);

                        // A default result is cached too, so later calls for this path and type
                        // return it without reopening the file.
                        AssetBundleObjectCache<T>.Cache.Add(filePath, t);
                    }
                }
                finally
                {
                    // Runs whether the load succeeds or throws, which lets any coroutine blocked
                    // in WaitUntil resume.
                    assetBundleCreateRequestCache.Remove(requestKey);
                }
            }
            callback(t);
        }

        /// <summary>
        /// Applies the same three cases as the single-file iOS loader to each path in turn. Results
        /// are added in input order, so their indexes match the path list. The callback runs once
        /// at the end.
        /// </summary>
        public IEnumerator LoadObjectsFromAssetBundlesForIOS<T>(List<string> localAssetBundlePathList, Action<List<T>> callback) where T : UnityEngine.Object
        {
            int assetBundleCount = localAssetBundlePathList.Count;
            List<T> objectList = new List<T>(assetBundleCount);
            for (int i = 0; i < assetBundleCount; i++)
            {
                string localAssetBundlePath = localAssetBundlePathList[i];
                if (AssetBundleObjectCache<T>.Cache.ContainsKey(localAssetBundlePath))
                {
                    T t1 = AssetBundleObjectCache<T>.Cache[localAssetBundlePath];
                    objectList.Add(t1);
                }
                else
                {
                    T t2 = default(T);
                    string requestKey = typeof(T).FullName + "|" + localAssetBundlePath;
                    if (assetBundleCreateRequestCache.Contains(requestKey))
                    {
                        // Resumes when the other coroutine caches a result or drops its key. A
                        // dropped key with nothing cached leaves t2 at default.
                        yield return new WaitUntil(() => AssetBundleObjectCache<T>.Cache.ContainsKey(localAssetBundlePath) || !assetBundleCreateRequestCache.Contains(requestKey));
                        AssetBundleObjectCache<T>.Cache.TryGetValue(localAssetBundlePath, out t2);
                    }
                    else
                    {
                        assetBundleCreateRequestCache.Add(requestKey);
                        try
                        {
                            yield return new WaitForSeconds(0);
                            using (FileStream fileStream = new FileStream(localAssetBundlePath, FileMode.Open, FileAccess.Read))
                            {
                                AssetBundleCreateRequest assetBundleCreateRequest = AssetBundle.LoadFromStreamAsync(fileStream);
                                yield return assetBundleCreateRequest;
                                T[] allObjects = assetBundleCreateRequest.assetBundle.LoadAllAssets<T>();

                                t2 = allObjects.Length > 0 ? allObjects[0] : default(T);
                                assetBundleCreateRequest.assetBundle.Unload(false);
                                AssetBundleObjectCache<T>.Cache.Add(localAssetBundlePath, t2);
                            }
                        }
                        finally
                        {
                            assetBundleCreateRequestCache.Remove(requestKey);
                        }
                    }
                    objectList.Add(t2);
                }
            }

            callback(objectList);
        }

        /// <summary>
        /// Gives one static dictionary per asset type T, keyed by file path, and it lives for the
        /// whole process.
        /// </summary>
        class AssetBundleObjectCache<T> where T : UnityEngine.Object
        {
            internal static readonly Dictionary<string, T> Cache = new Dictionary<string, T>();
        }
    }
}
