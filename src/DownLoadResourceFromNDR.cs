/*
 * The client of the resource server ("NDR"): map config text and map files by resource id,
 * decoration and texture bundles, and JSON records by json guid. Every call answers through its
 * callback, with null for what could not be loaded.
 * The server's address is read from StreamingAssets/Config/NDRConfig.json ({"NDRServerUrl":...});
 * it answers GET <url>/resources/<resourceId> with the resource's one file (its name in
 * Content-Disposition) and GET <url>/json/<jsonGuid> with the JSON record.
 * The downloads run as coroutines, so the callbacks come in a later frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http.Headers;
using LitJson;
using TerrainCommon;
using UnityEngine;
using UnityEngine.Networking;
using VoxelTerrainCore.Utils;

namespace VoxelTerrainCore
{
    public class DownLoadResourceFromNDR
    {
        private const string ConfigPath = "/Config/NDRConfig.json";

        private readonly string m_strServerUrl;

        public DownLoadResourceFromNDR()
        {
            JsonData config = JsonMapper.ToObject(WWWUtils.LoadStreamingTextSync(ConfigPath));
            m_strServerUrl = ((string)config["NDRServerUrl"]).TrimEnd('/');
        }

        /// <summary>
        /// The config file's text; null on failure.
        /// </summary>
        public void LoadTerrainConfigFileFromNDR(string resourceId, Action<string> callback)
        {
            Download(ResourceUrl(resourceId), (request) =>
            {
                callback(request == null ? null : request.downloadHandler.text);
            });
        }

        /// <summary>
        /// The map file's content and its downloaded file name, whose extension tells the format;
        /// a null stream on failure.
        /// </summary>
        public void LoadTerrainFileFromNDR(string resourceId, Action<Stream, string> callback)
        {
            Download(ResourceUrl(resourceId), (request) =>
            {
                if (request == null)
                {
                    callback(null, null);
                    return;
                }
                ContentDispositionHeaderValue disposition = ContentDispositionHeaderValue.Parse(request.GetResponseHeader("Content-Disposition"));
                string fileName = disposition.FileNameStar ?? disposition.FileName.Trim('"');
                callback(new MemoryStream(request.downloadHandler.data), fileName);
            });
        }

        /// <summary>
        /// The JSON record of jsonResourceId mapped onto a new T.
        /// </summary>
        public void LoadObjectByJsonResourceId<T>(string jsonResourceId, Action<T> callback)
        {
            Download(JsonUrl(jsonResourceId), (request) =>
            {
                callback(request == null ? default(T) : JsonMapper.ToObject<T>(request.downloadHandler.text));
            });
        }

        public void LoadDecorationFromNDR(string resourceId, Action<GameObject> callback)
        {
            DownloadFirstAsset(resourceId, callback);
        }

        public void LoadJsonDataByJsonGuid(string jsonGuid, Action<JsonData> callback)
        {
            Download(JsonUrl(jsonGuid), (request) =>
            {
                callback(ToJsonData(request));
            });
        }

        /// <summary>
        /// The records keyed by json guid.
        /// </summary>
        public void LoadJsonDatasByJsonGuids(HashSet<string> jsonGuids, Action<Dictionary<string, JsonData>> callback)
        {
            List<string> listJsonGuid = new List<string>(jsonGuids);
            LoadJsonDatasByJsonGuids(listJsonGuid, (listJsonData) =>
            {
                Dictionary<string, JsonData> dicJsonData = new Dictionary<string, JsonData>();
                for (int i = 0; i < listJsonGuid.Count; i++)
                {
                    dicJsonData[listJsonGuid[i]] = listJsonData[i];
                }
                callback(dicJsonData);
            });
        }

        /// <summary>
        /// The records in the order of jsonGuids.
        /// </summary>
        public void LoadJsonDatasByJsonGuids(List<string> jsonGuids, Action<List<JsonData>> callback)
        {
            List<string> urls = jsonGuids.ConvertAll(JsonUrl);
            CoroutineSingleton.Instance.StartCoroutine(DownloadAll(urls, UnityWebRequest.Get, (requests) =>
            {
                callback(requests.ConvertAll(ToJsonData));
            }));
        }

        public void LoadTextureFromNDR(string resourceId, Action<Texture2D> callback)
        {
            DownloadFirstAsset(resourceId, callback);
        }

        /// <summary>
        /// The textures in the order of resourceIds, null where one failed.
        /// </summary>
        public void LoadTexturesFromNDR(List<string> resourceIds, Action<List<Texture2D>> callback)
        {
            List<string> urls = resourceIds.ConvertAll(ResourceUrl);
            CoroutineSingleton.Instance.StartCoroutine(DownloadAll(urls, UnityWebRequestAssetBundle.GetAssetBundle, (requests) =>
            {
                callback(requests.ConvertAll(FirstAsset<Texture2D>));
            }));
        }

        private string ResourceUrl(string resourceId)
        {
            return m_strServerUrl + "/resources/" + UnityWebRequest.EscapeURL(resourceId);
        }

        private string JsonUrl(string jsonGuid)
        {
            return m_strServerUrl + "/json/" + UnityWebRequest.EscapeURL(jsonGuid);
        }

        private static JsonData ToJsonData(UnityWebRequest request)
        {
            return request == null ? null : JsonMapper.ToObject(request.downloadHandler.text);
        }

        /// <summary>
        /// The first asset of type T in the downloaded bundle; the bundle is unloaded, the asset kept.
        /// </summary>
        private static T FirstAsset<T>(UnityWebRequest request) where T : UnityEngine.Object
        {
            AssetBundle assetBundle = request == null ? null : DownloadHandlerAssetBundle.GetContent(request);
            if (assetBundle == null)
            {
                return null;
            }
            T[] allObjects = assetBundle.LoadAllAssets<T>();
            assetBundle.Unload(false);
            return allObjects.Length > 0 ? allObjects[0] : null;
        }

        private void DownloadFirstAsset<T>(string resourceId, Action<T> callback) where T : UnityEngine.Object
        {
            List<string> urls = new List<string> { ResourceUrl(resourceId) };
            CoroutineSingleton.Instance.StartCoroutine(DownloadAll(urls, UnityWebRequestAssetBundle.GetAssetBundle, (requests) =>
            {
                callback(FirstAsset<T>(requests[0]));
            }));
        }

        private void Download(string url, Action<UnityWebRequest> callback)
        {
            CoroutineSingleton.Instance.StartCoroutine(DownloadAll(new List<string> { url }, UnityWebRequest.Get, (requests) =>
            {
                callback(requests[0]);
            }));
        }

        /// <summary>
        /// Sends all requests at once and, when all have answered, hands them on in the order of urls,
        /// null where one failed.
        /// </summary>
        private static IEnumerator DownloadAll(List<string> urls, Func<string, UnityWebRequest> createRequest, Action<List<UnityWebRequest>> callback)
        {
            List<UnityWebRequest> requests = urls.ConvertAll((url) => createRequest(url));
            List<UnityWebRequestAsyncOperation> operations = requests.ConvertAll((request) => request.SendWebRequest());
            foreach (UnityWebRequestAsyncOperation operation in operations)
            {
                yield return operation;
            }
            List<UnityWebRequest> results = new List<UnityWebRequest>(requests.Count);
            foreach (UnityWebRequest request in requests)
            {
                if (request.isNetworkError || request.isHttpError)
                {
                    Debug.LogErrorFormat("NDR download failed: {0} ({1})", request.url, request.error);
                    results.Add(null);
                }
                else
                {
                    results.Add(request);
                }
            }
            try
            {
                callback(results);
            }
            finally
            {
                requests.ForEach((request) => request.Dispose());
            }
        }
    }
}
