/*
 * The client of the resource server ("NDR"): map config text and map files by resource id,
 * decoration and texture bundles, and JSON records by json guid. Every call answers through its
 * callback, with null for what could not be loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class DownLoadResourceFromNDR
    {
        private const string IssueTitle = "Loading from the resource server: the NDR client, its replacement server, and local resources";

        /// <summary>
        /// The config file's text; null on failure.
        /// </summary>
        public void LoadTerrainConfigFileFromNDR(string resourceId, Action<string> callback)
        {
            throw new NotImplementedException(IssueTitle);
        }

        /// <summary>
        /// The map file's content and its downloaded file name, whose extension tells the format;
        /// a null stream on failure.
        /// </summary>
        public void LoadTerrainFileFromNDR(string resourceId, Action<Stream, string> callback)
        {
            throw new NotImplementedException(IssueTitle);
        }

        /// <summary>
        /// The JSON record of jsonResourceId mapped onto a new T.
        /// </summary>
        public void LoadObjectByJsonResourceId<T>(string jsonResourceId, Action<T> callback)
        {
            throw new NotImplementedException(IssueTitle);
        }

        public void LoadDecorationFromNDR(string resourceId, Action<GameObject> callback)
        {
            throw new NotImplementedException(IssueTitle);
        }

        public void LoadJsonDataByJsonGuid(string jsonGuid, Action<JsonData> callback)
        {
            throw new NotImplementedException(IssueTitle);
        }

        /// <summary>
        /// The records keyed by json guid.
        /// </summary>
        public void LoadJsonDatasByJsonGuids(HashSet<string> jsonGuids, Action<Dictionary<string, JsonData>> callback)
        {
            throw new NotImplementedException(IssueTitle);
        }

        /// <summary>
        /// The records in the order of jsonGuids.
        /// </summary>
        public void LoadJsonDatasByJsonGuids(List<string> jsonGuids, Action<List<JsonData>> callback)
        {
            throw new NotImplementedException(IssueTitle);
        }

        public void LoadTextureFromNDR(string resourceId, Action<Texture2D> callback)
        {
            throw new NotImplementedException(IssueTitle);
        }

        /// <summary>
        /// The textures in the order of resourceIds, null where one failed.
        /// </summary>
        public void LoadTexturesFromNDR(List<string> resourceIds, Action<List<Texture2D>> callback)
        {
            throw new NotImplementedException(IssueTitle);
        }
    }
}
