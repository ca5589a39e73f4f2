/*
 * Loads decorations and textures from the local resource folders (see LocalResFolderStandard),
 * answering through callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class LoadLocalResource
    {
        private const string IssueTitle = "Loading from the resource server: the NDR client, its replacement server, and local resources";

        public void LoadLocalGameObject(string path, Action<GameObject> callback)
        {
            throw new NotImplementedException(IssueTitle);
        }

        /// <summary>
        /// The textures in the order of paths, null where one failed.
        /// </summary>
        public void LoadLocalTextures(List<string> paths, Action<List<Texture2D>> callback)
        {
            throw new NotImplementedException(IssueTitle);
        }
    }
}
