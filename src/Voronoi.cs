/*
 * Builds a square grid of Voronoi (cellular) noise. Evaluate first places one jittered feature
 * point in each cell of a ring one cell wider than the grid on every side. Then, for each pixel,
 * it searches the 3x3 cells around the pixel for the nearest and second-nearest points. It turns
 * those squared distances, or the nearest point's random value, into a height chosen by the blend
 * type, scales it by intensity and returns a new size-by-size array.
 */
namespace VoxelTerrainCore
{
    using UnityEngine;

    public class Voronoi
    {
        private int size;
        /// <summary>
        /// Blend weight between a random point position (0) and the cell centre (1).
        /// </summary>
        private float uniformity;
        private float cellCount = 16;
        private float intensity = 1f;
        private BlendType blendType = BlendType.organic;

        public Voronoi(int size, float cellCount, float uniformity, float intensity, BlendType blendType)
        {
            this.size = size;
            this.cellCount = cellCount;
            this.uniformity = uniformity;
            this.intensity = intensity;
            this.blendType = blendType;
        }

        public float[,] Evaluate()
        {
            float[,] numArray = new float[this.size, this.size];
            InstanceRandom random = new InstanceRandom(1, 100);
            // Cell width in pixels; size 256 with 16 cells gives cells 16 pixels wide.
            float num = (1f * this.size) / this.cellCount;
            Vector3i i = new Vector3i(0, 0, 0);
            Vector3i worldPos = new Vector3i(0, 0, 0);
            // One point per cell for cells -1 through cellCount on both axes, so every pixel's 3x3
            // neighbourhood exists; 16 cells give 18*18 = 324 entries.
            Vector3[] c = new Vector3[(int)Mathf.Pow(this.cellCount + 2f, 2f)];
            Vector2 vector = new Vector2(-1f, -1f);
            // Output scale; intensity 1, 16 cells and size 256 give 1*16/256*26 = 1.625.
            float num2 = ((this.intensity * this.cellCount) / ((float)this.size)) * 26f;
            int num3 = -1;
            while (num3 < (this.cellCount + 1f))
            {
                int num4 = -1;
                while (num4 < (this.cellCount + 1f))
                {
                    Vector3 vector3 = new Vector3(num3 + random.CoordinateRandom(num3 + i.x, num4 + i.z), 0f, num4 + random.NextCoordinateRandom());
                    Vector3 vector4 = new Vector3(num3 + 0.5f, 0f, num4 + 0.5f);
                    // Mixes the random position with the cell centre by uniformity, then the next
                    // line converts cell units to pixels.
                    Vector3 vector2 = (vector3 * (1f - this.uniformity)) + (vector4 * this.uniformity);
                    vector2 = (vector2 * num) + new Vector3((float)worldPos.x, 0f, (float)worldPos.z);
                    // The y component carries a per-point random value used only by the flat
                    // blend.
                    vector2.y = random.NextCoordinateRandom();
                    // Shifting by the (-1,-1) origin maps cell (-1,-1) to index 0 and cell (0,0)
                    // to cellCount+3, which is 19 for 16 cells.
                    int num5 = (int)((((num4 - vector.y) * (this.cellCount + 2f)) + num3) - vector.x);
                    c[num5] = vector2;
                    num4++;
                }
                num3++;
            }
            int num6 = 0;
            while (num6 < this.size)
            {
                int num7 = 0;
                while (num7 < this.size)
                {
                    // Truncating pixel/num gives the pixel's own cell, at most cellCount-1, so the
                    // neighbours searched below stay within -1..cellCount.
                    Vector3i vector5 = new Vector3i((int)(((float)(num6 - worldPos.x)) / num), 0, (int)(((float)(num7 - worldPos.z)) / num));
                    float num8 = 200000000f;
                    float num9 = 200000000f;
                    float y = 0f;
                    for (int j = -1; j <= 1; j++)
                    {
                        for (int k = -1; k <= 1; k++)
                        {
                            Vector3i vector6 = new Vector3i(vector5.x + j, 0, vector5.z + k);
                            int num10 = (int)(((vector6.z - vector.y) * (this.cellCount + 2f)) + vector6.x - vector.x);
                            Vector3 vector7 = c[num10];
                            float num12 = ((((float)(num6 - vector7.x)) * (num6 - vector7.x)) + (((float)(num7 - vector7.z)) * (num7 - vector7.z)));
                            // Tracks the smallest and second-smallest squared distances; a new
                            // nearest pushes the old nearest down to second.
                            if (num12 < num8)
                            {
                                num9 = num8;
                                num8 = num12;
                                y = vector7.y;
                            }
                            else if (num12 < num9)
                            {
                                num9 = num12;
                            }
                        }
                    }
                    float num11 = 0f;
                    switch (this.blendType)
                    {
                        case BlendType.flat:
                            num11 = y;
                            break;
                        case BlendType.closest:
                            // Distances stay squared here and are divided by size*16 before
                            // scaling.
                            num11 = num8 / (this.size * 16);
                            break;
                        case BlendType.secondClosest:
                            num11 = num9 / (this.size * 16);
                            break;
                        case BlendType.cellular:
                            num11 = (num9 - num8) / (this.size * 16);
                            break;
                        case BlendType.organic:
                            num11 = (num9 + num8) / 2f / (this.size * 16);
                            break;
                    }
                    // The array starts at zero, so this stores the scaled value.
                    numArray[num6, num7] += num11 * num2;
                    num7++;
                }
                num6++;
            }
            return numArray;
        }
    }
}
