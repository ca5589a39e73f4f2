/*
 * Adds Voronoi noise onto an existing height map. Generate builds one square grid sized to the
 * larger of the map's width and depth, so every map cell has a value. It adds each value to the
 * current height, then calls Apply once after all writes. A null map is left untouched.
 */
namespace VoxelTerrainCore
{
    using UnityEngine;

    public class VoronoiGenerator : Generator
    {
        public float uniformity;
        public float cellCount = 0x10;
        public float intensity = 1f;
        public BlendType blendType = BlendType.organic;

        public VoronoiGenerator()
        {
            base.genType = GeneratorType.Voronoi;
        }

        public sealed override void Generate(HeightMap input)
        {
            if (input != null)
            {
                int num = input.Width();
                int num2 = input.Depth();
                float[,] numArray = new Voronoi(Mathf.Max(num, num2), this.cellCount, this.uniformity, this.intensity, this.blendType).Evaluate();
                for (int i = 0; i < num; i++)
                {
                    for (int j = 0; j < num2; j++)
                    {
                        input.SetHeight(i, j, input.GetHeight(i, j) + numArray[i, j]);
                    }
                }
                input.Apply();
            }
        }
    }
}
