using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 地形材质集合：按每次绘制的贴图索引（最多MaterialMgr.TexturePerDraw张）从MatInfo模板生成并缓存材质
    /// </summary>
    public class ChunkRenderObjectMaterialSet
    {
        private MatInfo _matInfo;

        public ChunkRenderObjectMaterialSet(MatInfo matInfo)
        {
            _matInfo = matInfo;
        }

        /// <summary>
        /// 基础层材质；mapListWithOld[k]为着色器第k通道对应textureIndexList中的位置，没有为-1
        /// </summary>
        public Material GetBaseLayerMaterial(List<int> textureIndexList, out List<int> mapListWithOld)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public Material GetAddLayerMaterial(List<int> textureIndexList, out List<int> mapListWithOld)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public Material GetFarMeshMaterial(List<int> textureIndexList, out List<int> mapListWithOld)
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }

        public void UpdateHeightMapMeterial(List<int> textureIndexList, ref List<Material> mats, bool isUpdate)
        {
            throw new System.NotImplementedException("Height-map terrain: create, stream, query, change precision, export, colliders");
        }

        public void UpdateMaterialTexture(int textureIndex, TextureInfo textureInfo)
        {
            throw new System.NotImplementedException("Textures and materials: the texture registry, loading textures into the ground, replacing and painting them");
        }

        public void Clear()
        {
            throw new System.NotImplementedException("The start: TerrainMgr.Init, and a new voxel terrain built, streamed, queried and destroyed");
        }
    }
}
