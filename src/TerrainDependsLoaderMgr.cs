/*
 * Owns the resource loaders of the module, one for each ResLoaderType (water, terrain, road,
 * light). Init picks where they read from, Resources or the module's asset bundles under
 * StreamingAssets (FactoryConstants' *_ASSET_PATH), and whether everything is loaded up front.
 */
using System;
using TerrainCommon;

namespace VoxelTerrainCore
{
    public class TerrainDependsLoaderMgr
    {
        private const string IssueTitle = "The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed";

        /// <param name="isLoaderFromAssetBundle">资源加载是是否从AssetBundle中获取</param>
        /// <param name="preLoader">提前加载所需资源</param>
        public void Init(bool isLoaderFromAssetBundle, bool preLoader)
        {
            throw new NotImplementedException(IssueTitle);
        }

        public IResLoader GetResLoader(ResLoaderType loaderType)
        {
            throw new NotImplementedException(IssueTitle);
        }

        public void DestoryLoaders()
        {
            throw new NotImplementedException(IssueTitle);
        }
    }
}
