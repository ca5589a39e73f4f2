/*
 * Data container for a terrain height map: bounds, a grid of heights, control map textures,
 * texture ids, lock and blend data, and view settings. precision defaults to 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class HeightMapInfo
    {
        public float precision = 1f;
        public List<int> lstTextureId;
        public Vector3 minPos;
        public Vector3 maxPos;
        public float[,] heightMap;
        public Texture2D[] lstControlMapTexture;
        public int controlMapTextureCount;
        public float terrainSize;
        public List<TextureLockInfo> lstTextureLockInfo;
        public Dictionary<Vector2i, int> dicBlendTexture;
        public int m_Orientation;
        public int m_ViewLength;
    }
}
