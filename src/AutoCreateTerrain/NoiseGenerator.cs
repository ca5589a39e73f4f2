/*
 * Adds fractal noise to every cell of a height map. The nested Noise class blends layers of Unity
 * Perlin noise from coarse to fine. Generate builds one Noise from the generator's size and seeds,
 * rescales each sample by intensity and bias, clamps it to 0 to 1, adds it to the existing height
 * and then applies the map.
 */
using UnityEngine;

namespace VoxelTerrainCore.AutoCreateTerrain
{
    public class NoiseGenerator : Generator
    {
        class Noise
        {
            int iterations;
            int seedX;
            int seedZ;
            int resolution;
            float size;

            internal Noise(float size, int resolution, int seedX, int seedZ)
            {
                this.size = size;
                this.resolution = resolution;

                this.seedX = seedX % 77777;
                this.seedZ = seedZ % 73333;
                iterations = 1;
                float i = size;
                // Counts how many times size can be halved while it stays at least 1: size 8
                // halves to 4, 2 and 1, so iterations ends at 4.
                for (int num = 0; num < 100; num++)
                {
                    i /= 2f;
                    if (i < 1)
                    {
                        break;
                    }

                    iterations++;
                }
            }

            internal float Fractal(int x, int z, float detail = .5f)
            {
                float ret = .5f;
                float s = size;
                float hg = 1f;
                // Rescales coordinates so the whole grid spans 0 to 512 at any resolution, which
                // keeps the pattern independent of map size.
                float px = 1f * x / resolution * 512;
                float pz = 1f * z / resolution * 512;
                for (int l = 0; l < iterations; l++)
                {
                    // As s halves each layer, scale grows, so each later layer samples finer
                    // detail; the layer-dependent offsets below keep the layers from repeating one
                    // another.
                    float scale = 8f / (s * 10 + 1);
                    float h = Mathf.PerlinNoise((px + seedX + 1000 * (l + 1)) * scale, (pz + seedZ + 100 * l) * scale);
                    // Each layer's deviation from 0.5 is weighted by hg, which shrinks by detail
                    // per layer, so fine layers add less contrast.
                    h = (h - .5f) * hg + .5f;
                    // Overlay-style blend: a layer value of exactly 0.5 leaves ret unchanged (2 *
                    // 0.5 * ret = ret), higher values lighten it and lower values darken it.
                    if (h > .5f)
                    {
                        ret = 1 - 2 * (1 - ret) * (1 - h);
                    }
                    else
                    {
                        ret = 2 * h * ret;
                    }

                    s *= .5f;
                    hg *= detail;
                }

                ret = Mathf.Clamp(ret, 0, 1);

                return ret;
            }
        }

        float bias;
        int seed;
        float size;
        float detail;
        float intensity;
        Vector2 offset;

        public NoiseGenerator(NoiseParam noiseParam)
        {
            genType = GeneratorType.Noise;

            bias = noiseParam.Bias;
            seed = noiseParam.Seed;
            size = noiseParam.Size;
            detail = noiseParam.Detail;
            intensity = noiseParam.Intensity * 1;
            offset = new Vector2(0, 0);
        }

        public sealed override void Generate(HeightMap input)
        {
            int size0 = input.Width();
            int size1 = input.Depth();
            Noise noise = new Noise(size, size0, Generator.GlobalSeed + seed * 7, Generator.GlobalSeed + seed * 3);
            for (int x = 0; x < size0; ++x)
            {
                for (int z = 0; z < size1; ++z)
                {
                    float a = noise.Fractal(x + (int) offset.x, z + (int) offset.y, detail);
                    a *= intensity;
                    // Subtracts (intensity - 1) times bias: with intensity 2 and bias 0.5, a
                    // sample of 0.6 becomes 1.2 - 0.5 = 0.7.
                    a = a - (0 * (1 - bias) + (intensity - 1) * bias);
                    a = Mathf.Clamp(a, 0, 1);
                    // Heights accumulate, so this generator adds to whatever was already in the
                    // map.
                    input.SetHeight(x, z, input.GetHeight(x, z) + a);
                }
            }

            input.Apply();
        }
    }
}
