/*
 * The ocean's shore mask, a component of the terrain object: the height, foam and clip mask of the
 * ocean along the terrain (see ShoreMaskGenerator), rebuilt where the terrain changes. In play mode
 * it uses the terrain heights saved with the map.
 */
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore.Ceto.Common.Containers.Interpolation;

namespace VoxelTerrainCore.Ceto
{
    public class AddAutoShoreMask : MonoBehaviour
    {
        /// <summary>
        /// Awake sets this to the most recently awakened instance. OnDestroy clears it only if it
        /// still points to that same instance, so destroying an older one leaves a newer one in
        /// place.
        /// </summary>
        public static AddAutoShoreMask _Instance { get; private set; }

        public bool useEdgeFoam;
        public bool UseEdgeFoam
        {
            get { return useEdgeFoam; }
            set { useEdgeFoam = value; }
        }

        public float edgeFoamAlpha;
        public bool isPlayMode;

        // 遮罩参数，世界单位：高出海面clipOffset以上的地形裁掉海水，海面以下heightSpread/foamSpread内渐变
        public float clipOffset = 4f;
        public float heightSpread = 10f;
        public float foamSpread = 10f;

        /// <summary>
        /// This component owns the texture: it is destroyed when UpdateDataAll replaces it and in
        /// OnDestroy.
        /// </summary>
        private Texture2D _mask;
        // 高度图地形的高度（体素地形用 VoxelTerrain.data）
        private float[] _heights;

        /// <summary>
        /// The mask, one pixel a terrain cell: r height, g and a foam, b clip; null until built.
        /// </summary>
        public Texture2D Mask
        {
            get { return _mask; }
        }

        void Awake()
        {
            _Instance = this;
        }

        void OnDestroy()
        {
            if (_Instance == this)
            {
                _Instance = null;
            }
            if (_mask != null)
            {
                Destroy(_mask);
            }
        }

        /// <summary>
        /// Gives the terrain heights saved with the map, or null.
        /// </summary>
        public void SetHeightData(float[] heightData)
        {
            // Only a voxel terrain with non-null data takes the saved heights. For a height-map
            // terrain nothing happens, since the mask reads that terrain's own heights.
            VoxelTerrain voxelTerrain = GetComponent<TerrainMap>() as VoxelTerrain;
            if (voxelTerrain != null && heightData != null)
            {
                voxelTerrain.SetOceanShoreMask(heightData);
                UpdateDataAll();
            }
        }

        /// <summary>
        /// The terrain heights the mask is built from, to be saved with the map.
        /// </summary>
        public float[] GetHeightData()
        {
            int width, depth;
            // The array returned is the live one, voxelTerrain.data or the cached _heights, not a
            // copy.
            return GetHeights(out width, out depth, false);
        }

        /// <summary>
        /// Rebuilds the mask where the given chunks lie.
        /// </summary>
        public void UpdateData(List<Vector3i> chunks)
        {
            Ocean ocean = GetOcean();
            int width, depth;
            float[] heights = GetHeights(out width, out depth, false);
            if (ocean == null || heights == null)
            {
                return;
            }
            // A partial update needs a texture of the current grid size. With no mask yet, or
            // after the grid size has changed, the whole mask is rebuilt instead.
            if (_mask == null || _mask.width != width || _mask.height != depth)
            {
                UpdateDataAll();
                return;
            }

            List<Vector3i> cells;
            int unit;
            TerrainMap terrain = GetComponent<TerrainMap>();
            if (terrain is VoxelTerrain)
            {
                // chunk坐标转为高度数据中的格子
                unit = VoxelMap.BlockNumPerAxisInAChunk;
                // Chunk coordinates count from the map centre and array indices from its corner,
                // hence the half-size offset. For example, with width 64, chunk x = 1 maps to cell
                // x = unit + 32.
                cells = chunks.ConvertAll(c => new Vector3i(c.x * unit + width / 2, 0, c.z * unit + depth / 2));
            }
            else
            {
                unit = 1;
                cells = chunks;
                HeightMapTerrain heightMapTerrain = (HeightMapTerrain)terrain;
                foreach (var p in chunks)
                {
                    if (p.x >= 0 && p.x < width && p.z >= 0 && p.z < depth)
                    {
                        // The entries are already cells. Because reread is false, this refreshes
                        // the cached array in place, so the partial rebuild sees the new heights.
                        heights[p.z * width + p.x] = heightMapTerrain.GetHeightValue(p.x, p.z);
                    }
                }
            }
            ShoreMaskGenerator.UpdateMask(new InterpolatedArray2f(heights, width, depth, 1), width, depth,
                ocean.level, clipOffset, heightSpread, foamSpread, _mask, cells, unit);
            ocean.shoreMask = _mask;
        }

        public void UpdateDataAll()
        {
            Ocean ocean = GetOcean();
            int width, depth;
            // Reread makes a full rebuild read every height-map height again. Voxel data does not
            // depend on the flag.
            float[] heights = GetHeights(out width, out depth, true);
            if (ocean == null || heights == null)
            {
                return;
            }
            if (_mask != null)
            {
                Destroy(_mask);
            }
            _mask = ShoreMaskGenerator.CreateMask(new InterpolatedArray2f(heights, width, depth, 1), width, depth,
                ocean.level, clipOffset, heightSpread, foamSpread, TextureFormat.RGBA32);
            ocean.shoreMask = _mask;
        }

        /// <summary>
        /// Puts the mask back on the ocean when it is shown again.
        /// </summary>
        public void UpdateOverlay_Ex()
        {
            Ocean ocean = GetOcean();
            if (ocean == null)
            {
                return;
            }
            // The mask is built on first demand if it is missing.
            if (_mask == null)
            {
                UpdateDataAll();
            }
            else
            {
                ocean.shoreMask = _mask;
            }
        }

        private Ocean GetOcean()
        {
            TerrainMap terrain = GetComponent<TerrainMap>();
            return terrain != null && terrain.OceanSystem != null ? terrain.OceanSystem.GetComponent<Ocean>() : null;
        }

        /// <summary>
        /// 遮罩所依据的高度，按行（z）排列：体素地形为其海岸高度数据（没有时为null），高度图地形为其高度
        /// （reread时重新读取）
        /// </summary>
        private float[] GetHeights(out int width, out int depth, bool reread)
        {
            TerrainMap terrain = GetComponent<TerrainMap>();
            VoxelTerrain voxelTerrain = terrain as VoxelTerrain;
            if (voxelTerrain != null)
            {
                // The bounds are inclusive, so MinBX -32 and MaxBX 31 give a width of 64.
                width = voxelTerrain.MaxBX - voxelTerrain.MinBX + 1;
                depth = voxelTerrain.MaxBZ - voxelTerrain.MinBZ + 1;
                // Voxel data of the wrong length is treated as absent, so the callers return
                // early.
                return voxelTerrain.data != null && voxelTerrain.data.Length == width * depth ? voxelTerrain.data : null;
            }
            HeightMapTerrain heightMapTerrain = terrain as HeightMapTerrain;
            if (heightMapTerrain == null || heightMapTerrain.HMData == null)
            {
                width = depth = 0;
                return null;
            }
            width = depth = heightMapTerrain.GetHeightMapLength();
            // The cache is refilled only when a reread is asked for, when it does not exist yet,
            // or when the grid size has changed.
            if (reread || _heights == null || _heights.Length != width * depth)
            {
                _heights = new float[width * depth];
                for (int z = 0; z < depth; z++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // The array is row-major: x 3, z 2 and width 64 give index 131.
                        _heights[z * width + x] = heightMapTerrain.GetHeightValue(x, z);
                    }
                }
            }
            return _heights;
        }
    }
}
