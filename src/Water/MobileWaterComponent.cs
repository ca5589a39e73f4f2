/*
 * The state of one mobile area water, on its root object: its cells, its material and its look
 * (level, colours, fog, caustics), which the camera's caustics effect takes over while the camera
 * is inside the water. Like AreaWater, it keeps the z range of each x column of its cells to tell
 * whether a point lies over the water.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore.Water
{
    public class MobileWaterComponent : MonoBehaviour
    {
        public Material OceanMaterial;
        public HashSet<Vector3i> _area;

        public float Level;
        public float FogEnd = 75.0f;
        public Color FogColor;
        public Color reflectionColor;
        public Color skyColor;
        public Color DeepWaterColor;
        public float RelectionNormalOffset;
        public bool isEnableFog;
        public bool isEnableCaustics;
        /// <summary>
        /// 波浪高度：1为原始高度，0为静止水面
        /// </summary>
        public float WaveScale = 1f;

        readonly Dictionary<int, Vector2i> pool = new Dictionary<int, Vector2i>();

        /// <summary>
        /// Takes the level and the look of the water from the map file's data.
        /// </summary>
        public void InitWithMobileWaterInfo(WaterInfo info)
        {
            Level = info.waterLevel;
            skyColor = new Color(info.defaultSkyColR, info.defaultSkyColG, info.defaultSkyColB);
            DeepWaterColor = new Color(info.defaultOceanColR, info.defaultOceanColG, info.defaultOceanColB);
            reflectionColor = new Color(info.reflectionTintR, info.reflectionTintG, info.reflectionTintB);
            FogColor = new Color(info.belowInscatterModifierColorR, info.belowInscatterModifierColorG, info.belowInscatterModifierColorB);
            isEnableFog = info.underWaterEnable;
        }

        /// <summary>
        /// Brings the waves down to their smallest.
        /// </summary>
        public void OceanMinWave()
        {
            WaveScale = 0f;
        }

        /// <summary>
        /// 初始化缓存：每个x列的z范围
        /// </summary>
        public void InitPool()
        {
            pool.Clear();

            foreach (var pos in _area)
            {
                int xInt = pos.x;
                int zInt = pos.z;

                if (!pool.ContainsKey(xInt))
                {
                    pool.Add(xInt, new Vector2i(zInt, zInt));
                }
                else
                {
                    int min = Mathf.Min(pool[xInt].x, zInt);
                    int max = Mathf.Max(pool[xInt].y, zInt);

                    pool[xInt] = new Vector2i(min, max);
                }
            }
        }

        /// <summary>
        /// 判定是否在这个水里
        /// </summary>
        public bool IsInWater(Vector3 worldPos)
        {
            float step = TerrainMap.GetInstance().GetUnit();

            float x = worldPos.x / step;
            float z = worldPos.z / step;

            int xInt = Mathf.FloorToInt(x);
            int xIntCeil = Mathf.CeilToInt(x);

            if (pool.ContainsKey(xInt))
            {
                if (z >= pool[xInt].x && z <= pool[xInt].y)
                {
                    return true;
                }
            }
            if (pool.ContainsKey(xIntCeil))
            {
                if (z >= pool[xIntCeil].x && z <= pool[xIntCeil].y)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
