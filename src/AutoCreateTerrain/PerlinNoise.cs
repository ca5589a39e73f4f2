/*
 * Produces smooth height noise by summing several layers of Unity's Perlin noise. The constructor
 * derives a fixed sample offset from the seed. Calculate shifts and scales a grid coordinate by
 * that offset, and OctavePerlin sums the layers and normalizes the total.
 */
using UnityEngine;

namespace VoxelTerrainCore.AutoCreateTerrain
{
    public class PerlinNoise
    {
        const float relief = 15f;

        int seed;
        float offsetX;
        float offsetY;
        int octaves;            //  八度，噪声层次
        float persistence;      //  持续性，噪声幅文衰减速度
        float lacunarity;       //  空隙性，噪声频率衰减速度

        /// <summary>
        /// 初始化噪声类
        /// </summary>
        /// <param name="seed"> 种子 </param>
        /// <param name="octaves"> 层数 </param>
        /// <param name="persistence"> 持续性 </param>
        /// <param name="lacunarity"> 空隙性 </param>
        public PerlinNoise(int seed, int octaves, float persistence, float lacunarity)
        {
            this.seed = seed;
            // The global random state is saved and restored around seeding, so these offsets
            // neither disturb other users of UnityEngine.Random nor depend on them; one seed
            // always gives the same offsets, each from 0 to 100.
            Random.State state = Random.state;
            Random.InitState(seed);
            offsetX = Random.value * 100;
            offsetY = Random.value * 100;
            Random.state = state;
            this.octaves = octaves;
            this.persistence = persistence;
            this.lacunarity = lacunarity;
        }

        /// <summary>
        /// 通过输入坐标返回噪点级数 ，xy通常为int型，为方块坐标
        /// </summary>
        public float Calculate(float x, float y)
        {
            // Dividing by relief puts adjacent integer coordinates 1/15 apart in noise space, so
            // heights change gradually from cell to cell.
            float sampleX = (x + offsetX) / relief;
            float sampleY = (y + offsetY) / relief;

            return OctavePerlin(sampleX, sampleY, octaves, persistence, lacunarity);
        }

        /// <summary>
        /// 返回多层噪声值  
        /// </summary>
        /// <param name="x"> 坐标X值</param>
        /// <param name="y"> 坐标Y值</param>
        /// <param name="octaves"> 噪声层数 </param>
        /// <param name="persistence"> 噪声持续性 </param>
        /// <param name="lacunarity"> 噪声空隙性 </param>
        /// <returns> 噪点深度</returns>
        public static float OctavePerlin(float x, float y, int octaves, float persistence, float lacunarity)
        {
            float total = 0;
            float frequency = 1;
            float amplitude = 1;
            float maxValue = 0;

            for (int i = 0; i < octaves; i++)
            {
                total += Mathf.PerlinNoise(x * frequency, y * frequency) * amplitude;
                maxValue += amplitude;
                amplitude *= persistence;
                frequency *= lacunarity;
            }
            // Dividing by the summed amplitudes keeps the result in a single layer's range: three
            // octaves at persistence 0.5 are weighted 1, 0.5 and 0.25, so maxValue is 1.75.
            return total / maxValue;
        }
    }
}
