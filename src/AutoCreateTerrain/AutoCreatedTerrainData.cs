/*
 * Turns a height map into per-cell terrain data on a dataSize.x by dataSize.z grid. The expected
 * order is: construct, SetBiome, then RefineHeightMap, which reshapes the height map in place with
 * the biome's generators. Next comes InitWeightDictAndVegetationFlagMatrix, which computes normals
 * and ratio matrices, picks texture blend weights and plants for each cell, and totals the weight
 * given to each texture index. Only after that do the (u, v) getters for normals, blend factors,
 * plants and ratios have data. GetHeight and GetElevation read the height map directly, and
 * GetTextureIndexWeightHeightToLow ranks textures by the totals the last init run left in
 * sumAllWeight.
 */
using LitJson;
using System.Collections.Generic;
using TerrainCommon;
using UnityEngine;

namespace VoxelTerrainCore.AutoCreateTerrain
{
    /// <summary>
    /// Holds the height map, the selected biome and the cell matrices filled by the init pass;
    /// every cell matrix is indexed [x, z] with x &lt; dataSize.x and z &lt; dataSize.z.
    /// </summary>
    public class AutoCreatedTerrainData
    {
        private HeightMap heightMap;
        /// <summary>
        /// Grid size in cells; x and z size every matrix, and y only enters the vertical scale
        /// computed in the constructor.
        /// </summary>
        private Vector3i dataSize;
        /// <summary>
        /// World units per height-map sample along x and z; y is left at 0 because heights are
        /// scaled by scaleY instead.
        /// </summary>
        private Vector3 ratio;
        private float scaleY;

        private Biome biome;

        /// <summary>
        /// Filled by NormalCalculator; cells whose normal came back as zero are overwritten with
        /// Vector3.up during init.
        /// </summary>
        private Vector3[,] normalMatrix;
        /// <summary>
        /// Per-cell byte weights indexed by texture index, with trailing zeros trimmed; null where
        /// no texture got any weight or no biome is set.
        /// </summary>
        private List<byte>[,] blendFactorListMatrix;

        /// <summary>
        /// Null where no decoration passed its density and noise tests.
        /// </summary>
        private Plant[,] plantMatrix;

        public float[,] ratio1Matrix;
        public float[,] ratio2Matrix;

        /// <summary>
        /// Running total of byte blend weights per texture index over every cell of the last init
        /// pass; it grows to the highest index seen.
        /// </summary>
        private List<float> sumAllWeight = new List<float>();

        private int m_OffsetAngleOfNorth;

        public AutoCreatedTerrainData(HeightMap heightMap, Vector3i dataSize, int offsetAngleOfNorth)
        {
            this.heightMap = heightMap;
            this.dataSize = dataSize;

            Vector3 realSize = heightMap.GetRealSize();

            // World-space height the voxel grid would have if a cell measured the same along y as
            // along x; e.g. dataSize (256, 128, 256) with realSize.x 1024 gives 128 / 256 * 1024 =
            // 512.
            float height = dataSize.y / (float)dataSize.x * realSize.x;

            this.ratio = new Vector3(realSize.x / heightMap.Width(), 0, realSize.z / heightMap.Depth());
            // Maps height-map heights into that grid height; with realSize.y 256 and the 512
            // above, scaleY is 0.5.
            this.scaleY = realSize.y / height;
            m_OffsetAngleOfNorth = offsetAngleOfNorth;
        }

        public bool ApplyGenerator(Generator generator)
        {
            try
            {
                // Runs the generator against heightMap; any exception it throws makes the method
                // report failure instead of propagating.
                generator.Generate(heightMap);
            }
            catch (System.Exception)
            {
                return false;
            }

            // Scans every sample afterwards, and a single infinite or NaN height makes the result
            // false.
            for (int i = 0; i < heightMap.Width(); i++)
            {
                for (int j = 0; j < heightMap.Depth(); j++)
                {
                    float height = heightMap.GetHeight(i, j);
                    if (float.IsNegativeInfinity(height) || float.IsPositiveInfinity(height) || float.IsNaN(height))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public float GetHeight(float u, float v)
        {
            // Bilinear height converted to grid units by scaleY; GetElevation below returns the
            // same sample unscaled.
            return heightMap.GetHeightBilinear(u, v) * scaleY;
        }

        public float GetElevation(float u, float v)
        {
            return heightMap.GetElevationBilinear(u, v);
        }

        int CalculateWidthDiff(float realWidthDiff)
        {
            // Converts a world distance to a whole number of height-map samples, rounding down;
            // with ratio.x 2, a distance of 5 gives 2.
            return Mathf.FloorToInt(realWidthDiff / ratio.x);
        }

        int CalculateDepthDiff(float realDepthDiff)
        {
            return Mathf.FloorToInt(realDepthDiff / ratio.z);
        }

        public Biome GetBiome()
        {
            return biome;
        }

        public void SetBiome(Biome biome)
        {
            this.biome = biome;
        }

        public bool RefineHeightMap()
        {
            // With no biome there is nothing to apply, which counts as success.
            if (biome == null)
            {
                return true;
            }

            // Combined with &= so every enabled stage still runs after an earlier one fails, while
            // the result turns false if any stage failed.
            bool flag = true;

            // Stages run in a fixed order: curve, then noise, erosion and shore, each only when
            // its parameters exist and its active flag is set.
            if (biome.Curve != null && biome.IsCurveActive)
            {
                CurveGenerator curveGen = new CurveGenerator(biome.Curve);
                flag &= ApplyGenerator(curveGen);
            }

            if (biome.NoiseParam != null && biome.IsNoiseActive)
            {
                NoiseGenerator noiseGen = new NoiseGenerator(biome.NoiseParam);
                flag &= ApplyGenerator(noiseGen);
            }

            if (biome.ErosionParam != null && biome.IsErosionActive)
            {
                ErosionGenerator erosionGen = new ErosionGenerator();
                erosionGen.iterations = biome.ErosionParam.Iterations;
                erosionGen.terrainDurability = biome.ErosionParam.TerrainDurability;
                erosionGen.erosionAmount = biome.ErosionParam.ErosionAmount;
                erosionGen.sedimentAmount = biome.ErosionParam.SedimentAmount;
                erosionGen.fluidityIterations = biome.ErosionParam.FluidityIterations;
                erosionGen.ruffle = biome.ErosionParam.Ruffle;
                erosionGen.cliffOpacity = biome.ErosionParam.CliffOpacity;
                erosionGen.sedimentOpacity = biome.ErosionParam.SedimentOpacity;

                flag &= ApplyGenerator(erosionGen);
            }

            if (biome.ShoreParam != null && biome.IsShoreActive)
            {
                ShoreGenerator shoreGen = new ShoreGenerator();
                shoreGen.intensity = biome.ShoreParam.Intensity;
                shoreGen.beachLevel = biome.ShoreParam.BeachLevel;
                shoreGen.beachSize = biome.ShoreParam.BeachSize;
                shoreGen.ridgeMinGlobal = biome.ShoreParam.RidgeMinGlobal;
                shoreGen.ridgeMaxGlobal = biome.ShoreParam.RidgeMaxGlobal;
                shoreGen.terrainHeight = biome.ShoreParam.TerrainHeight;

                flag &= ApplyGenerator(shoreGen);
            }

            return flag;
        }

        public void InitWeightDictAndVegetationFlagMatrix(float realWidthDiff, float realDepthDiff)
        {
            // Loads the CalculateNormal compute shader through the terrain resource loader and
            // passes the two distances on unchanged.
            ComputeShader computeShader = TerrainMgr.Instance.GetResLoader(ResLoaderType.Terrain).LoadComputeShader("CalculateNormal");
            InitWeightDictAndVegetationFlagMatrix(computeShader, realWidthDiff, realDepthDiff);
        }

        public void InitWeightDictAndVegetationFlagMatrix(ComputeShader computeShader, float realWidthDiff, float realDepthDiff)
        {
            // Cleared so the per-texture totals reflect only this pass.
            sumAllWeight.Clear();

            NormalCalculator normalCal = new NormalCalculator(computeShader, heightMap, dataSize);
            // Falls back to the CPU path on platforms without compute shader support; both paths
            // fill the same matrices read below.
            if (SystemInfo.supportsComputeShaders)
            {
                normalCal.CalculateByGPU();
            }
            else
            {
                normalCal.CalculateByCPU();
            }

            normalMatrix = normalCal.NormalMatrix;
            ratio1Matrix = normalCal.Ratio1Matrix;
            ratio2Matrix = normalCal.Ratio2Matrix;

            // Allocated before the biome check, so with no biome every blend list and plant stays
            // null.
            blendFactorListMatrix = new List<byte>[dataSize.x, dataSize.z];
            plantMatrix = new Plant[dataSize.x, dataSize.z];

            int xLength = blendFactorListMatrix.GetLength(0);
            int zLength = blendFactorListMatrix.GetLength(1);

            if (biome == null)
            {
                return;
            }

            Dictionary<DecorationParams, PerlinNoise> perlinDict = new Dictionary<DecorationParams, PerlinNoise>();
            Vector3 realSize = heightMap.GetRealSize();
            // Four times the world area of one cell; e.g. realSize 1024 by 1024 on a 256 by 256
            // grid gives a cell area of 16 and unitArea 64.
            float unitArea = 4 * realSize.x * realSize.z / (dataSize.x * dataSize.z);

            for (int x = 0; x < xLength; x++)
            {
                for (int z = 0; z < zLength; z++)
                {
                    // Maps the first and last cell to 0 and 1 so bilinear sampling covers the
                    // whole height map.
                    float u = (float)x / (xLength - 1);
                    float v = (float)z / (zLength - 1);

                    float elevation = heightMap.GetElevationBilinear(u, v);
                    var normal = normalMatrix[x, z];
                    var ratio1 = ratio1Matrix[x, z];
                    var ratio2 = ratio2Matrix[x, z];

                    // Texture index to weight; it starts with one zero entry and is padded with
                    // zeros whenever a higher texture index is written.
                    var fpWeightList = new List<float> { 0 };

                    // A zero normal skips texturing and planting for the cell; its weight list
                    // keeps only its zero and ends as a null blend list.
                    if (normal != Vector3.zero)
                    {
                        Vector2 normalPos = new Vector2(normal.x, normal.z);

                        // Compass angle of the normal's horizontal part, shifted by the north
                        // offset; the result may be negative, which the weight functions correct
                        // by adding 360 once.
                        int orientation = GetOrientation(normalPos) - m_OffsetAngleOfNorth;

                        for (int idx = 0; idx < biome.TerrainFeaturesList.Count; idx++)
                        {
                            TerrainFeatures terrainFeature = biome.TerrainFeaturesList[idx];

                            // Each feature whose elevation, ratio1 and ratio2 ranges all include
                            // the cell (bounds inclusive) adds to the cell, so several features
                            // can contribute.
                            if (elevation >= terrainFeature.MinElevation && elevation <= terrainFeature.MaxElevation
                                && ratio1 >= terrainFeature.MinRatio1 && ratio1 <= terrainFeature.MaxRatio1
                                && ratio2 >= terrainFeature.MinRatio2 && ratio2 <= terrainFeature.MaxRatio2)
                            {
                                var texParamsIndexList = terrainFeature.TextureParamsIndexList;
                                // RandomDistribute picks exactly one texture per feature; the
                                // other mode blends every listed texture by how central the cell
                                // sits in the feature's ranges.
                                if (terrainFeature.TerrainFeatType == TextureRenderType.RandomDistribute)
                                {
                                    float prob = 0;
                                    if (terrainFeature.NoiseName == null)//means use PerlinNoise
                                    {
                                        prob = PerlinNoise.OctavePerlin(u, v, terrainFeature.Octave, terrainFeature.Persistence, 2);
                                    }
                                    else
                                    {
                                        // Named noise comes from the red channel of the mapped
                                        // texture, sampled bilinearly at the cell's (u, v).
                                        prob = terrainFeature.noiseNameTexture2DMap[terrainFeature.NoiseName].GetPixelBilinear(u, v).r;
                                    }
                                    float total_proportion = 0;
                                    List<float> proportionList = new List<float>();
                                    foreach (float proportion in terrainFeature.TextureProportionValueList)
                                    {
                                        proportionList.Add(proportion);
                                    }
                                    // Proportions are scaled by each texture's facing weight and
                                    // then normalised to sum to 1; if every weight is zero the
                                    // division yields NaN, no comparison below succeeds and no
                                    // texture is chosen.
                                    for (int i = 0; i < proportionList.Count; i++)
                                    {
                                        TextureParams temp = biome.TextureParamsList[texParamsIndexList[i]];
                                        float weight = GetTextureWeight(orientation, temp.TextureBindToward);
                                        proportionList[i] *= weight;
                                        total_proportion += proportionList[i];
                                    }
                                    for (int i = 0; i < proportionList.Count; i++)
                                    {
                                        proportionList[i] /= total_proportion;
                                    }
                                    float total_value = 0;
                                    TextureParams texParams_random = null;
                                    // Walks the cumulative proportions until they reach the noise
                                    // value; e.g. [0.25, 0.75] with prob 0.4 skips the first
                                    // (0.25) and picks the second (1.0).
                                    for (int i = 0; i < proportionList.Count; i++)
                                    {
                                        total_value += proportionList[i];

                                        if (total_value >= prob)
                                        {
                                            texParams_random = biome.TextureParamsList[texParamsIndexList[i]];
                                            break;
                                        }
                                    }
                                    if (texParams_random != null && texParams_random.TextureIndex >= 0)
                                    {
                                        if (fpWeightList.Count <= texParams_random.TextureIndex)
                                        {
                                            for (int i = fpWeightList.Count; i <= texParams_random.TextureIndex; i++)
                                            {
                                                fpWeightList.Add(0);
                                            }
                                        }

                                        // The chosen texture gets full weight 1, replacing any
                                        // smaller value an earlier feature left at that index.
                                        fpWeightList[texParams_random.TextureIndex] = 1;
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < texParamsIndexList.Count; i++)
                                    {
                                        TextureParams texParams = biome.TextureParamsList[texParamsIndexList[i]];
                                        if (texParams.TextureIndex >= 0)
                                        {
                                            // Each value is the cell's position inside its range,
                                            // 0 at the minimum and 1 at the maximum.
                                            float value1 = (elevation - terrainFeature.MinElevation) / (terrainFeature.MaxElevation - terrainFeature.MinElevation);
                                            float value2 = (ratio1 - terrainFeature.MinRatio1) / (terrainFeature.MaxRatio1 - terrainFeature.MinRatio1);
                                            float value3 = (ratio2 - terrainFeature.MinRatio2) / (terrainFeature.MaxRatio2 - terrainFeature.MinRatio2);

                                            // Scores 1.1 at the centre of all three ranges and 0.1
                                            // at any edge, taking the worst axis; e.g. positions
                                            // 0.5, 0.25 and 0.5 give (0.5 - 0.25) / 0.5 + 0.1 =
                                            // 0.6.
                                            float value = (0.5f - Mathf.Max(Mathf.Abs(value1 - 0.5f), Mathf.Abs(value2 - 0.5f), Mathf.Abs(value3 - 0.5f))) / 0.5f + 0.1f;
                                            value *= terrainFeature.TextureProportionValueList[i];

                                            if (value >= 0)
                                            {
                                                if (fpWeightList.Count <= texParams.TextureIndex)
                                                {
                                                    for (int j = fpWeightList.Count; j <= texParams.TextureIndex; j++)
                                                    {
                                                        fpWeightList.Add(0);
                                                    }
                                                }

                                                float weight = 1;
                                                if (texParams.TextureBindToward != BindToward.None)
                                                {
                                                    weight = GetTextureWeight(orientation, texParams.TextureBindToward);
                                                }
                                                // Keeps the strongest contribution any matching
                                                // feature has given this texture index.
                                                fpWeightList[texParams.TextureIndex] = Mathf.Max(value * weight, fpWeightList[texParams.TextureIndex]);
                                            }
                                        }
                                    }
                                }                                

                                // Only the first feature that yields a plant decides the cell;
                                // later matching features are not tried for plants.
                                if (plantMatrix[x, z] == null)
                                {
                                    var decoParamsIndexList = terrainFeature.DecorationParamsIndexList;
                                    for (int index = 0; index < decoParamsIndexList.Count; index++)
                                    {
                                        DecorationParams decorationParams = biome.DecorationParamsList[decoParamsIndexList[index]];
                                        var plant = decorationParams.MakePlant();

                                        PerlinNoise perlinNoise;
                                        // One noise field per DecorationParams is cached for the
                                        // whole grid, so every cell using the same parameters
                                        // samples the same field.
                                        if (!perlinDict.TryGetValue(decorationParams, out perlinNoise))
                                        {
                                            perlinNoise = decorationParams.MakePerlinNoise();
                                            perlinDict.Add(decorationParams, perlinNoise);
                                        }                                        

                                        float weight = 1;
                                        if (plant.DecorationBindToward != BindToward.None)
                                        {
                                            weight = GetDecorationWeight(orientation, plant.DecorationBindToward);
                                        }

                                        // Used as a probability: the density times unitArea,
                                        // scaled by facing; e.g. 0.005 * 64 * 0.5 = 0.16, roughly
                                        // a 16% chance, and values of 1 or more always pass the
                                        // random test.
                                        float vegeInQuaterArea = plant.QuaterDensity * unitArea * weight;

                                        float threshold = decorationParams.Threshold;
                                        // Noise is sampled at integer grid coordinates, not at (u,
                                        // v).
                                        float val = perlinNoise.Calculate(x, z);

                                        // Both the random draw from Unity's shared generator and
                                        // the noise threshold must pass; the first decoration that
                                        // passes wins.
                                        if (vegeInQuaterArea >= UnityEngine.Random.value && val >= threshold)
                                        {
                                            plantMatrix[x, z] = plant;
                                            break;
                                        }
                                    }
                                }                                
                            }
                        }
                    }
                    else
                    {
                        normalMatrix[x, z] = Vector3.up;
                    }

                    List<byte> blendFactorArray = null;

                    float total_fpWeight = 0;
                    foreach (float fpWeight in fpWeightList)
                    {
                        total_fpWeight += fpWeight;
                    }

                    // Weights are rescaled to bytes summing to at most 255; e.g. [0, 1.1, 0.55]
                    // with total 1.65 gives [0, 170, 85].
                    if (total_fpWeight >= Mathf.Epsilon)
                    {
                        int maxTexIndex = -1;
                        blendFactorArray = new List<byte>(fpWeightList.Count);
                        for (int i = 0; i < fpWeightList.Count; i++)
                        {
                            byte weight = (byte)Mathf.FloorToInt(fpWeightList[i] * 255 / total_fpWeight);
                            blendFactorArray.Add(weight);

                            // Extends the totals list the first time a texture index appears.
                            if (sumAllWeight.Count <= i)
                            {
                                sumAllWeight.Add(weight);
                            }
                            else
                            {
                                sumAllWeight[i] += weight;
                            }

                            if (blendFactorArray[i] != 0)
                            {
                                // Ends up one past the last non-zero byte, so trailing zeros can
                                // be cut off.
                                maxTexIndex = i + 1;
                            }
                        }
                        if (maxTexIndex != -1 && maxTexIndex < blendFactorArray.Count)
                        {
                            // E.g. [0, 170, 0, 0] gives maxTexIndex 2 and is trimmed to [0, 170];
                            // a leading zero stays because indices are positional.
                            blendFactorArray.RemoveRange(maxTexIndex, blendFactorArray.Count - maxTexIndex);
                        }
                    }

                    blendFactorListMatrix[x, z] = blendFactorArray;
                }
            }
        }

        public Vector3 GetNormal(float u, float v)
        {
            int x, z;
            // All grid getters use nearest-cell lookup and need the init pass to have run first; u
            // or v outside 0..1 gives indices outside the matrices.
            UV2XZ(u, v, out x, out z);

            return normalMatrix[x, z];
        }

        public List<byte> GetBlendFactorList(float u, float v)
        {
            int x, z;
            UV2XZ(u, v, out x, out z);

            return blendFactorListMatrix[x, z];
        }

        public Plant GetPlant(float u, float v)
        {
            int x, z;
            UV2XZ(u, v, out x, out z);

            return plantMatrix[x, z];
        }

        public float GetRatio1(float u, float v)
        {
            int x, z;
            UV2XZ(u, v, out x, out z);

            return ratio1Matrix[x, z];
        }

        public float GetRatio2(float u, float v)
        {
            int x, z;
            UV2XZ(u, v, out x, out z);

            return ratio2Matrix[x, z];
        }

        void UV2XZ(float u, float v, out int x, out int z)
        {
            // Rounds to the nearest cell; e.g. dataSize.x 257 and u 0.5 give x 128.
            x = Mathf.RoundToInt((dataSize.x - 1) * u);
            z = Mathf.RoundToInt((dataSize.z - 1) * v);
        }

        int GetOrientation(Vector2 normalPos)
        {
            // Vector2.Angle gives the unsigned angle, 0 to 180 degrees, from +z to the horizontal
            // normal.
            float angle = Vector2.Angle(new Vector2(0, 1), normalPos);

            int angleInt = GetOriFromAngle(angle);

            // Negative x mirrors the angle, so the result runs clockwise from +z through +x and
            // spans 0 to 360; e.g. (-1, 0) gives 90, returned as 270.
            if (normalPos.x >= 0)
            {
                return angleInt;
            }
            else
            {
                return 360 - angleInt;
            }
        }

        int GetOriFromAngle(float angle)
        {
            // Rounds half up for non-negative angles: 44.5 becomes 45 and 44.4 becomes 44.
            if ((angle - ((int)angle)) < 0.5f)
            {
                return Mathf.FloorToInt(angle);
            }
            else
            {
                return Mathf.CeilToInt(angle);
            }
        }

        float GetDecorationWeight(int orientation, BindToward toward)
        {
            float weight = 0;

            // Brings one wrap of negative angles back into 0..360.
            if (orientation < 0)
            {
                orientation += 360;
            }

            // Sectors are 120 degrees wide: East 30 to 150, South 120 to 240, West 210 to 330, and
            // North 300 to 60 wrapping through 0; a value with no case leaves the weight at 0.
            switch (toward)
            {
                case BindToward.East:
                    weight = GetDecorationWeightByToward(orientation, 30, 150);
                    break;
                case BindToward.West:
                    weight = GetDecorationWeightByToward(orientation, 210, 330);
                    break;
                case BindToward.North:
                    weight = GetDecorationWeightByToward(orientation, 300, 60);
                    break;
                case BindToward.South:
                    weight = GetDecorationWeightByToward(orientation, 120, 240);
                    break;
                case BindToward.None:
                    weight = 1;
                    break;
            }

            return weight;
        }

        float GetDecorationWeightByToward(int orientation, int MinOrientation, int MaxOrientation)
        {
            // True only for the North sector, whose interior wraps past 360.
            bool isMaxLessThanMin = MinOrientation > MaxOrientation;

            // Stepped falloff in 10 degree bands at each edge: 0.25, 0.5, then 0.75 moving inward,
            // and 1 beyond 30 degrees in; for East, 35 gives 0.25, 45 gives 0.5, 55 gives 0.75 and
            // 60 to 119 gives 1.
            if ((orientation >= MinOrientation && orientation < MinOrientation + 10) || (orientation >= MaxOrientation - 10 && orientation < MaxOrientation))
            {
                return 0.25f;
            }
            else if ((orientation >= MinOrientation + 10 && orientation < MinOrientation + 20) || (orientation >= MaxOrientation - 20 && orientation < MaxOrientation - 10))
            {
                return 0.5f;
            }
            else if ((orientation >= MinOrientation + 20 && orientation < MinOrientation + 30) || (orientation >= MaxOrientation - 30 && orientation < MaxOrientation - 20))
            {
                return 0.75f;
            }
            else
            {
                if (isMaxLessThanMin)
                {
                    // For North, 330 and above or below 30 is interior; anything from 60 up to 300
                    // falls through to 0.
                    if (orientation >= MinOrientation + 30 || orientation < MaxOrientation - 30)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    if (orientation >= MinOrientation + 30 && orientation < MaxOrientation - 30)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        float GetTextureWeight(int orientation, BindToward toward)
        {
            float weight = 0;

            if (orientation < 0)
            {
                orientation += 360;
            }

            switch (toward)
            {
                case BindToward.East:
                    weight = GetTextureWeightByToward(orientation, 30, 150);
                    break;
                case BindToward.West:
                    weight = GetTextureWeightByToward(orientation, 210, 330);
                    break;
                case BindToward.North:
                    weight = GetTextureWeightByToward(orientation, 300, 60);
                    break;
                case BindToward.South:
                    weight = GetTextureWeightByToward(orientation, 120, 240);
                    break;
                case BindToward.None:
                    weight = 1;
                    break;
            }

            return weight;
        }

        float GetTextureWeightByToward(int orientation, int MinOrientation, int MaxOrientation)
        {
            bool isMaxLessThanMin = MinOrientation > MaxOrientation;

            // Linear ramps over the outer 30 degrees instead of steps; for East, 45 gives (45 -
            // 30) / 30 = 0.5 and 140 gives (150 - 140) / 30 ≈ 0.33.
            if (orientation >= MinOrientation && orientation < MinOrientation + 30)
            {
                return (float)(orientation - MinOrientation) / 30;
            }
            else if (orientation >= MaxOrientation - 30 && orientation < MaxOrientation)
            {
                return (float)(MaxOrientation - orientation) / 30;
            }
            else
            {
                // Same wrap handling as the decoration version; for North, 0 is below 60 - 30 and
                // so scores 1.
                if (isMaxLessThanMin)
                {
                    if (orientation >= MinOrientation + 30 || orientation < MaxOrientation - 30)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    if (orientation >= MinOrientation + 30 && orientation < MaxOrientation - 30)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns texture indices ordered from largest to smallest total blend weight from the
        /// last init pass; e.g. totals [100, 500, 300] give [1, 2, 0], and it returns an empty list
        /// before any pass.
        /// </summary>
        public List<int> GetTextureIndexWeightHeightToLow()
        {
            List<int> returnList = new List<int>();
            for (int i = 0; i < sumAllWeight.Count; i++)
            {
                returnList.Add(i);
            }

            // Sorting a copy leaves sumAllWeight itself unchanged.
            List<float> tempList = new List<float>(sumAllWeight);

            int n = tempList.Count;

            for (int i = 0; i < n - 1; i++)
            {
                for (int j = 0; j < n - 1 - i; j++)
                {
                    // Swaps only on a strict less-than, so indices with equal totals keep
                    // ascending order.
                    if (tempList[j] < tempList[j + 1])
                    {
                        float temp1 = tempList[j];
                        tempList[j] = tempList[j + 1];
                        tempList[j + 1] = temp1;

                        int temp2 = returnList[j];
                        returnList[j] = returnList[j + 1];
                        returnList[j + 1] = temp2;
                    }
                }
            }

            return returnList;
        }
    }
}
