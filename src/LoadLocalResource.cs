/*
 * Loads decorations and textures from the local resource folders (see LocalResFolderStandard),
 * answering through callbacks. Each path is an asset bundle file; its first object of the asked
 * type is handed on. AssetBundleLoader's coroutines do the loading (the iOS player reads the files
 * directly and keeps what it loaded), run by CoroutineSingleton, so the callbacks come in a later
 * frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore.Utils;

namespace VoxelTerrainCore
{
    public class LoadLocalResource
    {
        private static bool IsIOS()
        {
            return Application.platform == RuntimePlatform.IPhonePlayer;
        }

        public void LoadLocalGameObject(string path, Action<GameObject> callback)
        {
            if (IsIOS())
            {
                CoroutineSingleton.Instance.StartCoroutine(AssetBundleLoader.Instance.LoadFirstObjectFromAssetBundleForIOS(path, callback));
                return;
            }
            CoroutineSingleton.Instance.StartCoroutine(AssetBundleLoader.Instance.LoadFirstObjectFromAssetBundle("file://" + path, callback));
        }

        /// <summary>
        /// The textures in the order of paths, null where a bundle holds none.
        /// </summary>
        public void LoadLocalTextures(List<string> paths, Action<List<Texture2D>> callback)
        {
            if (IsIOS())
            {
                CoroutineSingleton.Instance.StartCoroutine(AssetBundleLoader.Instance.LoadObjectsFromAssetBundlesForIOS(paths, callback));
                return;
            }
            List<string> urls = paths.ConvertAll((path) => "file://" + path);
            CoroutineSingleton.Instance.StartCoroutine(AssetBundleLoader.Instance.LoadObjectsFromAssetBundles(urls, callback));
        }
    }
}
