/*
 * Owns the resource loaders of the module, one for each ResLoaderType (water, terrain, road,
 * light). Init picks where they read from, Resources or the module's asset bundles under
 * StreamingAssets (FactoryConstants' *_ASSET_PATH), and whether everything is loaded up front.
 */
using System;
using System.Collections.Generic;
using TerrainCommon;
using TerrainFactoryPlugin;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class TerrainDependsLoaderMgr
    {
        private readonly Dictionary<ResLoaderType, ResLoader> _loaders = new Dictionary<ResLoaderType, ResLoader>();

        /// <param name="isLoaderFromAssetBundle">资源加载是是否从AssetBundle中获取</param>
        /// <param name="preLoader">提前加载所需资源</param>
        public void Init(bool isLoaderFromAssetBundle, bool preLoader)
        {
            DestoryLoaders();
            foreach (ResLoaderType loaderType in Enum.GetValues(typeof(ResLoaderType)))
            {
                ResLoader loader = new ResLoader(isLoaderFromAssetBundle ? Application.streamingAssetsPath + GetAssetPath(loaderType) : null);
                if (preLoader)
                {
                    loader.PreLoad();
                }
                _loaders[loaderType] = loader;
            }
        }

        /// <summary>
        /// null before Init and after DestoryLoaders.
        /// </summary>
        public IResLoader GetResLoader(ResLoaderType loaderType)
        {
            ResLoader loader;
            _loaders.TryGetValue(loaderType, out loader);
            return loader;
        }

        public void DestoryLoaders()
        {
            foreach (ResLoader loader in _loaders.Values)
            {
                loader.Unload();
            }
            _loaders.Clear();
        }

        private static string GetAssetPath(ResLoaderType loaderType)
        {
            switch (loaderType)
            {
                case ResLoaderType.Water:
                    return FactoryConstants.WATER_ASSET_PATH;
                case ResLoaderType.Road:
                    return FactoryConstants.ROAD_ASSET_PATH;
                case ResLoaderType.Light:
                    return FactoryConstants.Light_ASSET_PATH;
                default:
                    return FactoryConstants.TERRAIN_ASSET_PATH;
            }
        }
    }
}
