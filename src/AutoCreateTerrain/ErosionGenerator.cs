/*
 * The erosion runs on a private copy of the heights while two more grids keep, per cell, the total
 * ground removed and the total sediment deposited over all iterations. Each iteration runs four
 * steps in order: water flow, erosion, sediment flow and deposition. Flow visits cells from
 * highest to lowest, and the erosion step needs that flow's totals. Only at the end is the input
 * touched: each cell gets its original height minus the scaled removal plus the scaled deposit.
 * With both opacities at 1, that equals the working copy up to rounding.
 */
using UnityEngine;

namespace VoxelTerrainCore.AutoCreateTerrain
{
    /// <summary>
    /// 侵蚀生成器（水力侵蚀）
    /// 每次迭代：每格降下一份雨水，按高度从高到低顺坡汇成水流；水流越大冲刷越多，
    /// 冲刷量按 erosionAmount * (1 - terrainDurability)，且不超过到最低邻格落差的一半；
    /// 冲下的泥沙顺坡流动 fluidityIterations 次，再按 sedimentAmount 沉积，其余被水带走。
    /// 泥沙只流向更低处，所以 cliffOpacity、sedimentOpacity 为 1 时不会产生比原来更高的地面、也不会增加总量。
    /// ruffle 给水流分配加入随机扰动；cliffOpacity、sedimentOpacity 为冲刷、沉积计入结果的比例。
    /// </summary>
    public class ErosionGenerator : Generator
    {
        /// <summary>
        /// Each iteration recomputes flow from the heights left by the one before. With zero
        /// iterations, both totals stay zero and the map is written back unchanged.
        /// </summary>
        public int iterations;
        public float terrainDurability;
        public float erosionAmount;
        public float sedimentAmount;
        public int fluidityIterations;
        public float ruffle;
        public float cliffOpacity;
        public float sedimentOpacity;

        //8 个邻格
        static readonly int[] neighbourX = { -1, 0, 1, -1, 1, -1, 0, 1 };
        /// <summary>
        /// Entry n of both tables gives one neighbour offset. The centre offset (0, 0) is absent,
        /// so no cell is ever its own neighbour.
        /// </summary>
        static readonly int[] neighbourZ = { -1, -1, -1, 0, 0, 1, 1, 1 };

        public ErosionGenerator()
        {
            genType = GeneratorType.Erosion;
        }

        public sealed override void Generate(HeightMap input)
        {
            int width = input.Width();
            int depth = input.Depth();
            // This is a working copy, so input keeps its original heights for the final blend.
            float[,] height = new float[width, depth];
            for (int x = 0; x < width; x++)
            {
                for (int z = 0; z < depth; z++)
                {
                    height[x, z] = input.GetHeight(x, z);
                }
            }
            //累计冲刷量、累计沉积量
            float[,] cliff = new float[width, depth];
            float[,] sediment = new float[width, depth];
            // For example, erosionAmount 0.5 and terrainDurability 0.2 give 0.4. The clamp turns a
            // durability above 1 into no erosion instead of a negative rate.
            float erosionRate = Mathf.Clamp01(erosionAmount * (1 - terrainDurability));
            float depositRate = Mathf.Clamp01(sedimentAmount);
            InstanceRandom random = new InstanceRandom(Generator.GlobalSeed + 23456, 100);
            // These buffers are reused in every iteration. A flat index i stands for x = i / depth
            // and z = i % depth, so with depth 4, i = 9 is cell (2, 1).
            int[] order = new int[width * depth];
            float[] keys = new float[width * depth];
            float[] drops = new float[8];

            for (int iteration = 0; iteration < iterations; iteration++)
            {
                //水流：从高到低，每格的水按落差分给更低的邻格
                float[,] torrent = new float[width, depth];
                for (int i = 0; i < order.Length; i++)
                {
                    order[i] = i;
                    // The keys are negated so the ascending Array.Sort(keys, order) lists the
                    // highest cells first. Each cell therefore passes on all the water it has
                    // received before any lower cell distributes its own. Every cell also starts
                    // with 1 unit of rain.
                    keys[i] = -height[i / depth, i % depth];
                    torrent[i / depth, i % depth] = 1;
                }
                System.Array.Sort(keys, order);
                foreach (int i in order)
                {
                    int x = i / depth;
                    int z = i % depth;
                    random.CoordinateRandom(x, z);
                    float sum = 0;
                    for (int n = 0; n < 8; n++)
                    {
                        int nx = x + neighbourX[n];
                        int nz = z + neighbourZ[n];
                        float drop = 0;
                        if (nx >= 0 && nx < width && nz >= 0 && nz < depth)
                        {
                            drop = height[x, z] - height[nx, nz];
                        }
                        // Only lower neighbours inside the map get a weight. Cells of equal height
                        // exchange no water. Mathf.Max keeps a large ruffle from turning a weight
                        // negative.
                        drops[n] = drop > 0 ? drop * Mathf.Max(0, 1 + ruffle * (random.NextCoordinateRandom() - 0.5f)) : 0;
                        sum += drops[n];
                    }
                    // A pit or a flat cell has no lower neighbour, so its water stays where it is.
                    if (sum <= 0)
                    {
                        continue;
                    }
                    for (int n = 0; n < 8; n++)
                    {
                        if (drops[n] > 0)
                        {
                            // The water is split in proportion to the weights. For example,
                            // torrent 3 with weights 2 and 1 sends 2 and 1. The receiving cells
                            // are lower, so they come later in the order and pass the water on.
                            torrent[x + neighbourX[n], z + neighbourZ[n]] += torrent[x, z] * drops[n] / sum;
                        }
                    }
                }

                //冲刷：只汇集了自身雨水的格子不冲刷，不低于自身与最低邻格的中点
                float[,] carried = new float[width, depth];
                for (int x = 0; x < width; x++)
                {
                    for (int z = 0; z < depth; z++)
                    {
                        float lowest = height[x, z];
                        for (int n = 0; n < 8; n++)
                        {
                            int nx = x + neighbourX[n];
                            int nz = z + neighbourZ[n];
                            if (nx >= 0 && nx < width && nz >= 0 && nz < depth)
                            {
                                lowest = Mathf.Min(lowest, height[nx, nz]);
                            }
                        }
                        // Torrent is never below 1, so the factor (1 - 1/torrent) lies in [0, 1)
                        // and is 0 for a cell with only its own rain. Worked case: height 10,
                        // lowest neighbour 6, rate 0.4, torrent 4 gives 4 / 2 * 0.4 * 0.75 = 0.6.
                        carried[x, z] = (height[x, z] - lowest) / 2 * erosionRate * (1 - 1 / torrent[x, z]);
                    }
                }
                // The removal is applied only after every amount is known, so all cells are
                // measured against the same heights.
                for (int x = 0; x < width; x++)
                {
                    for (int z = 0; z < depth; z++)
                    {
                        height[x, z] -= carried[x, z];
                        cliff[x, z] += carried[x, z];
                    }
                }

                //泥沙流动：流向水面（地面加泥沙）最低的邻格，每次最多落差的 1/9，多个格子同时流入也不会高过来源
                for (int fluidity = 0; fluidity < fluidityIterations; fluidity++)
                {
                    // Reads come from carried and writes go to the copy, so the result of one step
                    // does not depend on the visiting order.
                    float[,] moved = (float[,])carried.Clone();
                    for (int x = 0; x < width; x++)
                    {
                        for (int z = 0; z < depth; z++)
                        {
                            if (carried[x, z] <= 0)
                            {
                                continue;
                            }
                            float surface = height[x, z] + carried[x, z];
                            int lowestX = x;
                            int lowestZ = z;
                            float lowest = surface;
                            for (int n = 0; n < 8; n++)
                            {
                                int nx = x + neighbourX[n];
                                int nz = z + neighbourZ[n];
                                if (nx >= 0 && nx < width && nz >= 0 && nz < depth && height[nx, nz] + carried[nx, nz] < lowest)
                                {
                                    lowest = height[nx, nz] + carried[nx, nz];
                                    lowestX = nx;
                                    lowestZ = nz;
                                }
                            }
                            // For example, surface 5, lowest 2.3 and carried 1 give min(1, 0.3) =
                            // 0.3. If no neighbour is lower, the lowest cell is the cell itself,
                            // so nothing moves.
                            float amount = Mathf.Min(carried[x, z], (surface - lowest) / 9);
                            moved[x, z] -= amount;
                            moved[lowestX, lowestZ] += amount;
                        }
                    }
                    carried = moved;
                }

                //沉积，其余被水带走
                for (int x = 0; x < width; x++)
                {
                    for (int z = 0; z < depth; z++)
                    {
                        // Sediment settles where it ended up. The rest is dropped, because carried
                        // is rebuilt from zero in the next iteration.
                        float deposit = carried[x, z] * depositRate;
                        height[x, z] += deposit;
                        sediment[x, z] += deposit;
                    }
                }
            }

            for (int x = 0; x < width; x++)
            {
                for (int z = 0; z < depth; z++)
                {
                    // Height is read again from input, not from the working copy, so only the two
                    // opacity-scaled totals change the map.
                    input.SetHeight(x, z, input.GetHeight(x, z) - cliff[x, z] * cliffOpacity + sediment[x, z] * sedimentOpacity);
                }
            }
            input.Apply();
        }
    }
}
