/*
 * Tests the procedural terrain pipeline on small, hand-built height maps. Generators (noise,
 * terrace, Voronoi, shore, erosion, curve) change a map in place, and their results are checked
 * against ranges, steps or formulas derived from their parameters. NormalCalculator turns heights
 * into normals and slope ratios. Configuration reads the JSON rule file, and the terrain data
 * classes use its rules to paint texture weights and plant decorations. GlobalSeed is reset before
 * the seeded generators so that repeated runs give identical maps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using VoxelTerrainCore.AutoCreateTerrain;
using VoxelTerrainCore.AutoCreatedTerrainDataNew;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // Procedural generation: the generators on a height map, the normal field and the rule pipeline's data.
    public class GenerationTests
    {
        /// <summary>
        /// The world height span of every test map; GetHeight returns elevation divided by it, so
        /// an elevation of 20 reads back as 0.2.
        /// </summary>
        const float Range = 100;
        static readonly string RulesPath = Path.Combine(AppContext.BaseDirectory, "Data", "GenerationRules.json");

        // A height map whose cells are one world unit apart (realSize.x / Width) and whose heights span Range.
        static ElevationMatrixHeightMap Map(int width, int depth, Func<int, int, float> elevation)
        {
            // Indexed [x, z]. realSize is (width, Range, depth), which puts cells one unit apart
            // horizontally.
            var m = new float[width, depth];
            for (int x = 0; x < width; x++)
                for (int z = 0; z < depth; z++)
                    m[x, z] = elevation(x, z);
            return new ElevationMatrixHeightMap(m, new Vector3(width, Range, depth));
        }

        static float[,] Heights(HeightMap map)
        {
            // Copies the map's normalised heights into an array so maps can be compared before and
            // after generation.
            var h = new float[map.Width(), map.Depth()];
            for (int x = 0; x < map.Width(); x++)
                for (int z = 0; z < map.Depth(); z++)
                    h[x, z] = map.GetHeight(x, z);
            return h;
        }

        [Fact]
        public void NoiseIsSeededAndAddsAtMostItsIntensity()
        {
            // With GlobalSeed fixed, the output depends only on param.Seed: a and b match, and c
            // (seed 4) differs.
            Generator.GlobalSeed = 0;
            var param = new NoiseParam { Seed = 3, Size = 8, Detail = 0.5f, Intensity = 0.5f, Bias = 0 };
            HeightMap a = Map(33, 33, (x, z) => 20), b = Map(33, 33, (x, z) => 20), c = Map(33, 33, (x, z) => 20);
            new NoiseGenerator(param).Generate(a);
            new NoiseGenerator(param).Generate(b);
            param.Seed = 4;
            new NoiseGenerator(param).Generate(c);

            float[,] ha = Heights(a);
            Assert.Equal(ha, Heights(b));
            Assert.NotEqual(ha, Heights(c));
            // The base height is 0.2 and the bias is 0, so every cell rises by between 0 and the
            // intensity of 0.5.
            Assert.All(ha.Cast<float>(), h => Assert.InRange(h - 0.2f, -1e-5f, 0.5f + 1e-5f));
            // Without this the noise could add a constant and still pass the range check.
            Assert.True(ha.Cast<float>().Max() - ha.Cast<float>().Min() > 0.01f);
        }

        [Fact]
        public void TerraceHeightsSnapToItsSteps()
        {
            Generator.GlobalSeed = 0;
            // Heights 0 to 0.936 along x; steepness 1 makes every step a sharp edge.
            Func<HeightMap> ramp = () => Map(40, 2, (x, z) => x * 2.4f);
            HeightMap even = ramp(), uneven1 = ramp(), uneven2 = ramp();
            new TerraceGenerator { num = 5, steepness = 1, intensity = 1, uniformity = 1 }.Generate(even);
            new TerraceGenerator { num = 5, steepness = 1, intensity = 1, uniformity = 0 }.Generate(uneven1);
            new TerraceGenerator { num = 5, steepness = 1, intensity = 1, uniformity = 0 }.Generate(uneven2);

            // Uniform terraces sit at k / (num - 1); seeded uneven ones repeat and are still at most num levels.
            float[,] h = Heights(even);
            // Rounding to quarters checks the uniform levels: 0.5 * 4 = 2 rounds to itself, while
            // a value such as 0.6 would fail.
            Assert.All(h.Cast<float>(), v => Assert.Equal(Mathf.Round(v * 4) / 4, v, 4));
            float[,] u = Heights(uneven1);
            // Two uneven runs with the same seed give identical maps.
            Assert.Equal(u, Heights(uneven2));
            // Rounded to 4 decimals, the ramp collapses to between 2 and 5 distinct levels.
            Assert.InRange(u.Cast<float>().Select(v => Math.Round(v, 4)).Distinct().Count(), 2, 5);
            for (int x = 1; x < 40; x++)
            {
                // Terracing a rising ramp never makes it fall.
                Assert.True(h[x, 0] >= h[x - 1, 0] && u[x, 0] >= u[x - 1, 0]);
            }
        }

        [Fact]
        public void VoronoiFlatBlendLiftsEachCellByOneValue()
        {
            HeightMap map = Map(32, 32, (x, z) => 0);
            new VoronoiGenerator { cellCount = 4, uniformity = 1, intensity = 1, blendType = BlendType.flat }.Generate(map);

            // Regular cells of 32 / 4 = 8; flat adds the cell's random value times intensity * cellCount / size * 26.
            float[,] h = Heights(map);
            var lifts = new List<float>();
            for (int i = 0; i < 4; i++)
                for (int k = 0; k < 4; k++)
                {
                    // The sample is the middle of cell (i, k). The upper bound is 1 * 4 / 32 * 26
                    // = 3.25, reached if the cell's random value is 1.
                    float lift = h[8 * i + 4, 8 * k + 4];
                    Assert.InRange(lift, 0, 3.25f);
                    // Each cell's first row and column are skipped, because a boundary cell can
                    // take the value of either neighbour.
                    for (int x = 8 * i + 1; x < 8 * i + 8; x++)
                        for (int z = 8 * k + 1; z < 8 * k + 8; z++)
                            Assert.Equal(lift, h[x, z], 5);
                    lifts.Add(lift);
                }
            // At least two cells received different random values.
            Assert.True(lifts.Distinct().Count() > 1);
        }

        [Fact]
        public void ShoreFlattensTheBeachAndRisesFromItAsARidge()
        {
            // The ramp x gives normalised heights x / 100. With beach level 20 and size 10, the
            // beach spans 0.2 to 0.3.
            HeightMap map = Map(100, 1, (x, z) => x);
            new ShoreGenerator { terrainHeight = 100, intensity = 1, beachLevel = 20, beachSize = 10, ridgeMinGlobal = 5, ridgeMaxGlobal = 10 }.Generate(map);

            float[,] h = Heights(map);
            for (int x = 0; x < 100; x++)
            {
                float before = x / 100f;
                // x = 20 and x = 30 are boundaries and are not checked. Inside the beach the
                // height is flat at 0.2; from 31 to 35 it lies between the beach and the original
                // slope; further out it is unchanged.
                if (x < 20 || x > 35) Assert.Equal(before, h[x, 0], 5);
                else if (x > 20 && x < 30) Assert.Equal(0.2f, h[x, 0], 5);
                else if (x > 30) Assert.InRange(h[x, 0], 0.2f, before);
            }
        }

        [Fact]
        public void ShoreAtHalfIntensityMeetsTheSourceHeightHalfwayOnTheBeach()
        {
            HeightMap map = Map(100, 1, (x, z) => x);
            new ShoreGenerator { terrainHeight = 100, intensity = 0.5f, beachLevel = 20, beachSize = 10, ridgeMinGlobal = 5, ridgeMaxGlobal = 10 }.Generate(map);

            float[,] h = Heights(map);
            for (int x = 21; x < 30; x++)
            {
                // At half intensity each beach cell is the average of the beach and the source,
                // for example x = 25 gives 0.1 + 0.125 = 0.225.
                Assert.Equal(0.5f * 0.2f + 0.5f * x / 100f, h[x, 0], 5);
            }
        }

        [Fact]
        public void RefineHeightMapMapsHeightsThroughTheBiomeCurve()
        {
            // Normalised heights 0 to 0.96; through the curve h / 2, x = 10 goes from 0.30 to
            // 0.15. Only row z = 5 is checked.
            HeightMap map = Map(33, 33, (x, z) => x * 3);
            float[,] before = Heights(map);
            var data = new AutoCreatedTerrainData(map, new Vector3i(33, 33, 33), 0);
            // Tangent 0.5 on both keys makes the curve the straight line h / 2.
            data.SetBiome(new Biome("half")
            {
                Curve = new CurveData(new AnimationCurve(new Keyframe(0, 0, 0.5f, 0.5f), new Keyframe(1, 0.5f, 0.5f, 0.5f))),
                IsCurveActive = true,
            });

            Assert.True(data.RefineHeightMap());
            float[,] after = Heights(map);
            for (int x = 0; x < 33; x++)
                Assert.Equal(before[x, 5] / 2, after[x, 5], 5);
        }

        [Fact]
        public void ErosionMovesMaterialDownhillWithoutCreatingHeight()
        {
            Generator.GlobalSeed = 0;
            // Heights from 0 to 71 rise steadily with x, and z % 3 adds a small ripple for the
            // erosion to act on.
            Func<HeightMap> slope = () => Map(24, 24, (x, z) => x * 3 + z % 3);
            HeightMap map = slope(), hard = slope();
            float[,] before = Heights(map);
            Func<float, ErosionGenerator> erosion = durability => new ErosionGenerator
            {
                iterations = 5, terrainDurability = durability, erosionAmount = 1, sedimentAmount = 1,
                fluidityIterations = 3, ruffle = 0.5f, cliffOpacity = 1, sedimentOpacity = 1,
            };
            erosion(0.2f).Generate(map);
            // Durability 1 serves as the control: the map comes out unchanged, which the last
            // assertion checks.
            erosion(1).Generate(hard);

            float[] b = before.Cast<float>().ToArray(), a = Heights(map).Cast<float>().ToArray();
            // Erosion redistributes height: the total is kept to 3 decimals, and neither the peak
            // nor the floor moves outward.
            Assert.Equal(b.Sum(), a.Sum(), 3);
            Assert.True(a.Max() <= b.Max() + 1e-5f && a.Min() >= b.Min() - 1e-5f);
            // The centre of mass along the slope (x rises uphill) moves down.
            Func<float[], float> moment = h => h.Select((v, i) => v * (i / 24)).Sum();
            Assert.True(moment(a) < moment(b) - 0.01f);
            Assert.All(Heights(hard).Cast<float>().Zip(b), p => Assert.Equal(p.Second, p.First, 5));
        }

        [Fact]
        public void NormalsOfAPlanePointUpAndOfASlopeAlongItsNormal()
        {
            // Normals for a 9 by 9 grid sampled from 17 by 17 maps; both maps are linear, so every
            // point should give the same result.
            var size = new Vector3i(9, 1, 9);
            var flat = new NormalCalculator(null, Map(17, 17, (x, z) => 30), size);
            flat.CalculateByCPU();
            // A 45 degree slope rising along x.
            var slope = new NormalCalculator(null, Map(17, 17, (x, z) => x), size);
            slope.CalculateByCPU();

            var tilted = new Vector3(-1, 1, 0).normalized;
            for (int x = 0; x < 9; x++)
                for (int z = 0; z < 9; z++)
                {
                    Assert.True((flat.NormalMatrix[x, z] - Vector3.up).magnitude < 1e-4f);
                    // Observed values: ratio 1 is 0 for the flat plane and 0.5 for the 45-degree
                    // slope, while ratio 2 stays 0.5 for both.
                    Assert.Equal(0, flat.Ratio1Matrix[x, z], 3);
                    Assert.Equal(0.5f, flat.Ratio2Matrix[x, z], 3);
                    Assert.True((slope.NormalMatrix[x, z] - tilted).magnitude < 1e-3f, $"{x},{z}: {slope.NormalMatrix[x, z]}");
                    Assert.Equal(0.5f, slope.Ratio1Matrix[x, z], 3);
                    Assert.Equal(0.5f, slope.Ratio2Matrix[x, z], 3);
                }
        }

        [Fact]
        public void ReadConfigFileIndexesEveryListByCode()
        {
            // The rule file is copied next to the test binaries. Every list is turned into a
            // dictionary keyed by its code, except rules, which stay a list.
            Configuration config = Configuration.ReadConfigFile(RulesPath);

            Assert.Equal(6, config.SoilDict.Count);
            Assert.Equal("草地", config.SoilDict["S_GRASS"].SoilName);
            Assert.Equal(-1f, config.SoilDict["S_GRASS"].MinRatio1);
            Assert.Equal(1f, config.SoilDict["S_SAND"].MaxRatio1);
            Assert.Equal(40000f, config.VegetationDict["V_TREE"].Density);
            Assert.Equal(25.5f, config.ClimateDict["C_MILD"].MaxDayTemperature);
            Assert.Equal(new[] { "V_TREE" }, config.AnimalDict["A_DEER"].RelativeVegetationCodes);
            Assert.Equal("dv-hills", config.DistantViewDict["D_HILLS"].DistantViewGuid);
            Assert.Equal("湖", config.MidShotDict["M_LAKE"].MidShotName);
            Assert.Equal(new[] { "R_MEADOW", "R_MIXED" }, config.RuleList.Select(r => r.RuleCode));
        }

        /// <summary>
        /// Maps texture ids to terrain layer indices 3 to 8; the painted slots and blend bytes are
        /// checked against these numbers.
        /// </summary>
        static readonly Dictionary<string, int> TextureIndex = new Dictionary<string, int>
        {
            { "tex-grass", 3 }, { "tex-sand", 4 }, { "tex-snow", 5 }, { "tex-mud", 6 }, { "tex-rock", 7 }, { "tex-flat", 8 },
        };
        /// <summary>
        /// The decoration's prefab is null; the tests check only the GUID recorded for each plant.
        /// </summary>
        static readonly Dictionary<string, KeyValuePair<string, GameObject>> Decorations = new Dictionary<string, KeyValuePair<string, GameObject>>
        {
            { "deco-tree", new KeyValuePair<string, GameObject>("tree-guid", null) },
        };

        /// <summary>
        /// First throws if the code is not in the file, which fails the test with a clear stack.
        /// </summary>
        static Rule RuleOf(Configuration config, string code) => config.RuleList.First(r => r.RuleCode == code);

        [Fact]
        public void HeightMapTerrainDataPaintsAndPlantsTheRule()
        {
            EngineLoop.Reset();
            Configuration config = Configuration.ReadConfigFile(RulesPath);
            var data = new AutoCreateHeightMapTerrainData(Map(33, 33, (x, z) => 50), config, RuleOf(config, "R_MEADOW"), TextureIndex, Decorations, 0);
            // Fills textureIndexList, the control maps and the plant grid; nothing is painted or
            // planted before this call.
            data.InitWeightDictAndVegetationFlagMatrix(null);

            // The meadow rule uses grass only, so slot 0 (the red channel of control map 1)
            // carries the full weight everywhere.
            Assert.Equal(new[] { 3 }, data.textureIndexList);
            for (int x = 0; x < 33; x += 4)
                for (int z = 0; z < 33; z += 4)
                {
                    Assert.Equal(0.5f, data.GetHeight(x, z), 5);
                    Assert.Equal(Vector3.up, data.GetNormal(x, z));
                    Assert.Equal(new Color(1, 0, 0, 0), data.controlMap1.GetPixel(x, z));
                    Assert.Equal(new Color(0, 0, 0, 0), data.controlMap2.GetPixel(x, z));
                    Assert.Equal("tree-guid", data.GetPlant(x, z).DecorationGuid);
                }
        }

        [Fact]
        public void MapsDeeperThanWideAreGeneratedPaintedAndPlantedToTheirLastRow()
        {
            EngineLoop.Reset();
            HeightMap map = Map(17, 25, (x, z) => 0);
            new VoronoiGenerator { cellCount = 4, uniformity = 1, intensity = 1, blendType = BlendType.flat }.Generate(map);
            // The last row z = 24 is reached: some cell there was lifted above zero.
            Assert.Contains(Enumerable.Range(0, 17), x => Heights(map)[x, 24] > 0);

            Configuration config = Configuration.ReadConfigFile(RulesPath);
            var data = new AutoCreateHeightMapTerrainData(Map(17, 25, (x, z) => 50), config, RuleOf(config, "R_MEADOW"), TextureIndex, Decorations, 0);
            data.InitWeightDictAndVegetationFlagMatrix(null);
            // The control map is as high as the map is deep, so row 24 exists and is painted.
            Assert.Equal(25, data.controlMap1.height);
            Assert.Equal(new Color(1, 0, 0, 0), data.controlMap1.GetPixel(8, 24));
            Assert.Equal("tree-guid", data.GetPlant(8, 24).DecorationGuid);
        }

        [Fact]
        public void VoxelTerrainDataBlendsByTextureIndexAndPlantsTheRule()
        {
            EngineLoop.Reset();
            Configuration config = Configuration.ReadConfigFile(RulesPath);
            // The grid is 34 units high over 17 columns of a 32-wide map: 64 world units, so elevation 50 is 50 / 64.
            var data = new AutoCreatedVoxelTerrainData(Map(32, 32, (x, z) => 50), new Vector3i(17, 34, 17), config, RuleOf(config, "R_MEADOW"), TextureIndex, Decorations, 0);
            data.InitWeightDictAndVegetationFlagMatrix(null);

            // The centre elevation is given in world units (50), not as a fraction of the grid
            // height.
            Assert.Equal(50, data.GetCenterRelativeElevation(), 4);
            for (int x = 0; x < 17; x += 4)
                for (int z = 0; z < 17; z += 4)
                {
                    Assert.Equal(50f / 64, data.GetHeight(x, z), 5);
                    // Blend bytes are indexed by texture index, so grass (index 3) puts 255 at
                    // position 3.
                    Assert.Equal(new byte[] { 0, 0, 0, 255 }, data.GetBlendFactorArray(x, z));
                    Assert.Equal("tree-guid", data.GetPlant(x, z).DecorationGuid);
                }
        }

        [Fact]
        public void RulesSkipUnusableEntriesAndKeepSoilWeightsAcrossAllSlots()
        {
            EngineLoop.Reset();
            Configuration config = Configuration.ReadConfigFile(RulesPath);
            Rule mixed = RuleOf(config, "R_MIXED");
            var heightMapData = new AutoCreateHeightMapTerrainData(Map(33, 33, (x, z) => 50), config, mixed, TextureIndex, Decorations, 0);
            heightMapData.InitWeightDictAndVegetationFlagMatrix(null);
            var voxelData = new AutoCreatedVoxelTerrainData(Map(33, 33, (x, z) => 50), new Vector3i(9, 9, 9), config, mixed, TextureIndex, Decorations, 0);
            voxelData.InitWeightDictAndVegetationFlagMatrix(null);

            // The zero-width S_FLAT and the unknown codes are skipped; grass and rock each take a slot.
            Assert.Equal(new[] { 3, 4, 5, 6, 7 }, heightMapData.textureIndexList);
            // Grass sits at the centre of its ranges (weight 1.1), rock a sixth up its elevation range
            // (1 - 2 / 3 + 0.1): slot 0 in the first control map and slot 4 in the second keep that proportion.
            float grass = 1.1f, rock = 1 - 2 / 3f + 0.1f;
            // 1.1 / (1.1 + 0.433) is about 0.717, and rock is about 0.283. Control maps hold 8-bit
            // channels, hence the 1/255 tolerance.
            Assert.Equal(grass / (grass + rock), heightMapData.controlMap1.GetPixel(16, 16).r, 1 / 255f);
            Assert.Equal(rock / (grass + rock), heightMapData.controlMap2.GetPixel(16, 16).r, 1 / 255f);
            byte[] blend = voxelData.GetBlendFactorArray(4, 4);
            Assert.Equal(8, blend.Length);
            // The voxel blend floors each share: 0.717 * 255 gives 182 and 0.283 * 255 gives 72,
            // so the bytes can sum to less than 255.
            Assert.Equal(Mathf.FloorToInt(grass / (grass + rock) * 255), blend[3]);
            Assert.Equal(Mathf.FloorToInt(rock / (grass + rock) * 255), blend[7]);
            // Sand, snow and mud keep their slots but get no weight at this cell.
            Assert.Equal(0, blend[4] + blend[5] + blend[6]);
            Assert.NotNull(heightMapData.GetPlant(16, 16));
            Assert.NotNull(voxelData.GetPlant(4, 4));
        }

        [Fact]
        public void AFailedGeneratorStepFailsTheRefinement()
        {
            var nan = new CurveData(new AnimationCurve(new Keyframe(0, float.NaN), new Keyframe(1, float.NaN)));
            var data = new AutoCreatedTerrainData(Map(9, 9, (x, z) => x), new Vector3i(9, 9, 9), 0);
            // A curve whose keys are NaN makes the single step report failure.
            Assert.False(data.ApplyGenerator(new CurveGenerator(nan)));

            // A curve step that throws, followed by a noise step that succeeds.
            data = new AutoCreatedTerrainData(Map(9, 9, (x, z) => x), new Vector3i(9, 9, 9), 0);
            data.SetBiome(new Biome("broken")
            {
                Curve = new CurveData((AnimationCurve)null), IsCurveActive = true,
                NoiseParam = new NoiseParam { Size = 4, Intensity = 0.1f }, IsNoiseActive = true,
            });
            // The later noise step succeeding does not turn the refinement's result back to true.
            Assert.False(data.RefineHeightMap());
        }
    }
}
