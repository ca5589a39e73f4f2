using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 显示区域以外的远处地形网格
    /// </summary>
    internal class FarMeshRectangleMgr
    {
        private static FarMeshRectangleMgr _instance;

        public bool IsUseAllCollider;

        public static FarMeshRectangleMgr GetInstance()
        {
            if (_instance == null)
            {
                _instance = new FarMeshRectangleMgr();
            }
            return _instance;
        }

        public void Init(Transform terrainRoot, Vector3 terrainCenter, int displayAreaXZSize, int realMapWorldSize, int chunkSize, int rectangleSize)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public void UpdateFarMesh()
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public void UpdateFarMeshImmediately()
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public void Clear()
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }
    }
}
