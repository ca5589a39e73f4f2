/*
 * Each test opens a fresh session with a camera through TestWorld, sometimes on a 32 x 16 x 32
 * terrain, and loads the pine template. It builds terrain data from the Ramp height map with
 * either the hand-made Valley biome or the first rule of ProceduralRules.json. It then runs
 * ChangeFromHeightMap and runs frames until it ends, checking ground heights against Elevation,
 * textures at sample points and where plants stand. The last two tests use AutoCreatedTerrainData
 * with no terrain to check blend lists, texture ranking and slope facing. Dispose destroys the
 * TestWorld.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GPUInstancer;
using UnityEngine;
using VoxelTerrainCore.AutoCreateTerrain;
using VoxelTerrainCore.AutoCreatedTerrainDataNew;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // Procedural terrain on a live map: the biome pipeline (AutoCreatedTerrainData + TerrainMap.ChangeFromHeightMap)
    // and the rule pipeline (HeightMapTerrain.ChangeFromHeightMap, the VoxelTerrain.ChangeFromHeightMap coroutine),
    // each turning one height map into heights, textures and plants; then the biome rules they rest on.
    public class ProceduralTerrainTests : IDisposable
    {
        /// <summary>
        /// Local decoration folders under streaming assets, loaded as an ordinary template and as
        /// GPU-instanced grass.
        /// </summary>
        static readonly string Pine = Application.streamingAssetsPath + "/LocalDecorations/【】【Pine】【tree】【】";
        static readonly string Grass = Application.streamingAssetsPath + "/LocalDecorations/【】【Grass】【grass】【】";
        /// <summary>
        /// Read from the test output folder, beside the test binaries.
        /// </summary>
        static readonly string RulesPath = Path.Combine(AppContext.BaseDirectory, "Data", "ProceduralRules.json");
        /// <summary>
        /// Half a block is the height tolerance used on voxel terrain.
        /// </summary>
        const float BlockSize = 0.5f;
        // The height map under every test: 33 x 33 points one metre apart over the 32 m map, rising 0.25 m a metre
        // along x, so world x lies at elevation (x + 16) / 4: 0 to 8. Plants and the first texture take elevations
        // 0 to 3 (x <= -4), the second texture 4 to 8 (x >= 0).
        const float PlantedUpTo = -4;

        public void Dispose()
        {
            TestWorld.Destroy();
        }

        static void Start()
        {
            // Clears earlier frames and exceptions before the session starts.
            EngineLoop.Reset();
            TestWorld.StartWithCamera(new Vector3(0, 26, 0));
        }

        static TerrainMap Create(TerrainType type)
        {
            Start();
            return TestWorld.Create(type, new Vector3(32, 16, 32), 5);
        }

        static ElevationMatrixHeightMap Ramp(float realHeight)
        {
            // Point x sits at world x - 16 with value x / 4: point 4 is world -12 at elevation 1,
            // point 32 is world 16 at 8.
            var m = new float[33, 33];
            for (int x = 0; x < 33; x++)
                for (int z = 0; z < 33; z++)
                    m[x, z] = x * 0.25f;
            // The biome and voxel pipelines pass a real height of 16; the height-map rule pipeline
            // passes 128.
            return new ElevationMatrixHeightMap(m, new Vector3(32, realHeight, 32));
        }

        /// <summary>
        /// For example, x = -12 gives 1, and x = 10 gives 6.5.
        /// </summary>
        static float Elevation(float worldX) { return (worldX + 16) / 4; }

        static GameObject PineTemplate()
        {
            GameObject pine = null;
            // The template arrives by callback, so frames run until it does, for at most 100.
            DecorationTemplateMgr.GetInstance().AddTemplateForCore(Pine, (go, id) => pine = go);
            Assert.True(EngineLoop.RunUntil(() => pine != null, 100));
            return pine;
        }

        static float Ground(float x, float z)
        {
            float h;
            Assert.True(TerrainMgr.Instance.TryGetHeight(new Vector2(x, z), out h));
            return h;
        }

        static int TextureAt(TerrainMap map, float x, float y, float z)
        {
            int id = -1;
            Assert.True(map.GetTextureIdByWorldPos(new Vector3(x, y, z), ref id));
            return id;
        }

        // The data's grid size whose height-to-width ratio is the terrain's: a 0..1 height then spans the terrain.
        static Vector3i DataSize(TerrainMap map)
        {
            var voxel = map as VoxelTerrain;
            // On a voxel terrain the size comes from its block bounds; anything else gets the
            // height map's 32 x 16 x 32.
            return voxel != null ? new Vector3i(voxel.MaxBX - voxel.MinBX + 1, voxel.MaxBY, voxel.MaxBZ - voxel.MinBZ + 1) : new Vector3i(32, 16, 32);
        }

        // Texture 1 and the pine on elevations 0 to 3, texture 2 on 4 to 8.
        static Biome Valley(GameObject pine)
        {
            var biome = new Biome("valley");
            // Indexes 1 and 2 leave texture 0 for ground that no feature covers.
            biome.TextureParamsList.Add(new TextureParams("tex-grass", "Grass", Vector2.one, Vector2.zero, 0, Color.white) { TextureIndex = 1 });
            biome.TextureParamsList.Add(new TextureParams("tex-rock", "Rock", Vector2.one, Vector2.zero, 0, Color.white) { TextureIndex = 2 });
            var tree = new DecorationParams("Pine", "deco-pine", 1, 1, false, 100, BindToward.None, 0);
            // The caller names the loaded template: the plant's Guid and prefab.
            tree.GetPlant().Guid = Pine;
            tree.GetPlant().DecorationGameObject = pine;
            biome.DecorationParamsList.Add(tree);
            // No feature covers elevations between 3 and 4, so x between -4 and 0 gets neither
            // texture.
            biome.TerrainFeaturesList.Add(Feature("low", 0, 3, 0));
            biome.TerrainFeaturesList.Add(Feature("high", 4, 8, 1));
            // Only the low feature lists the pine, which keeps plants at x <= -4.
            biome.TerrainFeaturesList[0].DecorationParamsIndexList.Add(0);
            return biome;
        }

        static TerrainFeatures Feature(string name, float minElevation, float maxElevation, int texture)
        {
            var feature = new TerrainFeatures(name, minElevation, maxElevation, 0, 1, 0, 1, null, 0.5f, 1, TextureRenderType.Blend);
            feature.AddNewIndexToTexParamsIndexList(texture);
            // A proportion of 1 gives this feature's texture all the weight.
            feature.TextureProportionValueList[0] = 1;
            return feature;
        }

        static void AssertPlantedWhereTheFlagsSay(TerrainMap map)
        {
            List<DecorationObject> placed = map.GetAllDecoration().Values.SelectMany(l => l).ToList();
            // More than 100 shows that planting covered the slope, not a few points.
            Assert.True(placed.Count > 100, placed.Count + " placed");
            // One metre of slack is allowed past the last planted elevation.
            Assert.All(placed, d => Assert.True(d.PlaceInfo.Position.x <= PlantedUpTo + 1, d.PlaceInfo.Position.ToString()));
            // On a voxel terrain plants stand at the data's height, within half a block of the surface it gives.
            float tolerance = map is VoxelTerrain ? BlockSize / 2 : 1e-3f;
            Assert.All(placed, d => Assert.Equal(Ground(d.PlaceInfo.Position.x, d.PlaceInfo.Position.z), d.PlaceInfo.Position.y, tolerance));
            // At least one plant stands far down the slope, past x = -10.
            Assert.Contains(placed, d => d.PlaceInfo.Position.x < -10);
        }

        // ---- the jobs ----

        [Theory]
        [InlineData(TerrainType.Voxel_Terrain)]
        [InlineData(TerrainType.HeightMap_Terrain)]
        public void BiomeChangeFromHeightMap_HeightsTexturesAndPlantsFollowTheData(TerrainType type)
        {
            TerrainMap map = Create(type);
            var data = new AutoCreatedTerrainData(Ramp(16), DataSize(map), 0);
            data.SetBiome(Valley(PineTemplate()));
            // Runs after SetBiome, working from the biome set just above.
            data.InitWeightDictAndVegetationFlagMatrix(0, 0);
            bool done = false;

            map.ChangeFromHeightMap(data, false, () => done = true);
            // Up to 300 frames for the job to report it is done.
            Assert.True(EngineLoop.RunUntil(() => done, 300));
            EngineLoop.RunFrames(10);                       // the height map sets its plants on the ground after 0.1 s

            // A voxel surface is exact to half a block; the height map's at its points.
            float tolerance = type == TerrainType.Voxel_Terrain ? BlockSize / 2 : 1e-3f;
            foreach (float x in new[] { -15f, -9f, -2f, 6f, 13f })
                Assert.Equal(Elevation(x), Ground(x, 3), tolerance);
            // Elevations 1 and 6.5 lie on a block, which keeps the data's blend.
            Assert.Equal(1, TextureAt(map, -12, Elevation(-12) + 0.1f, 3));
            Assert.Equal(2, TextureAt(map, 10, Elevation(10) + 0.1f, 3));
            // Elevation(-2) is 3.5, between the two features.
            Assert.Equal(0, TextureAt(map, -2, Elevation(-2) + 0.1f, 3));        // no feature: texture 0
            AssertPlantedWhereTheFlagsSay(map);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void BiomeChangeFromHeightMap_GPUPlantsBecomeGrassOnAHeightMapTerrain()
        {
            TerrainMap map = Create(TerrainType.HeightMap_Terrain);
            bool? loaded = null;
            GPUInstancerDecManager.GetInstance().LoadGPUInstanceDec(Grass, ok => loaded = ok);
            Assert.True(EngineLoop.RunUntil(() => loaded == true, 100));
            var biome = Valley(null);
            // Replaces the pine at index 0, so the low feature's plant index now points at the
            // grass.
            var grass = new DecorationParams("Grass", Grass, 1, 1, false, 2, BindToward.None, 0, 0, 6, true);
            grass.GetPlant().Guid = Grass;
            biome.DecorationParamsList[0] = grass;
            var data = new AutoCreatedTerrainData(Ramp(16), DataSize(map), 0);
            data.SetBiome(biome);
            data.InitWeightDictAndVegetationFlagMatrix(0, 0);

            map.ChangeFromHeightMap(data);
            EngineLoop.RunFrames(3);

            // No ordinary decoration objects appear; the grass went to the GPU instancer.
            Assert.Empty(map.GetAllDecoration().Values.SelectMany(l => l));
            Assert.True(GPUInstancerDecManager.GetInstance().GetGPUInstancerDecCountDic()[Grass] > 100);
            // Each instance's position is the translation column of its matrix.
            List<Vector3> placed = GPUInstancerDecManager.GetInstance().DicDecArea.Values.Where(a => a.Guid2DecInfo.ContainsKey(Grass))
                .SelectMany(a => a.Guid2DecInfo[Grass].Matrices).Select(m => (Vector3)m.GetColumn(3)).ToList();
            Assert.NotEmpty(placed);
            Assert.All(placed, p => Assert.True(p.x <= PlantedUpTo + 1 && Mathf.Abs(p.y - Ground(p.x, p.z)) < 1e-3f, p.ToString()));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Gives tex-grass and tex-rock the texture indexes 1 and 2 that Valley uses.
        /// </summary>
        static readonly Dictionary<string, int> TextureIndex = new Dictionary<string, int> { { "tex-grass", 1 }, { "tex-rock", 2 } };

        static Dictionary<string, KeyValuePair<string, GameObject>> Decorations(GameObject pine)
        {
            // Keyed by decoration id, each entry pairs the template's path with its loaded prefab.
            return new Dictionary<string, KeyValuePair<string, GameObject>> { { "deco-pine", new KeyValuePair<string, GameObject>(Pine, pine) } };
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]                                  // over a live height-map terrain made by CreateTerrain
        public void RuleChangeFromHeightMap_BuildsAHeightMapTerrainFromTheRule(bool live)
        {
            // In both cases RealInitResources makes the height-map terrain that the rule builds.
            if (live) Create(TerrainType.HeightMap_Terrain); else Start();
            GameObject pine = PineTemplate();
            Configuration config = Configuration.ReadConfigFile(RulesPath);
            // The rule pipeline's terrain is TERRAIN_HEIGHT (128) high: a real height of 128 keeps elevations as they are.
            var data = new AutoCreateHeightMapTerrainData(Ramp(128), config, config.RuleList[0], TextureIndex, Decorations(pine), 0);
            data.InitWeightDictAndVegetationFlagMatrix(null);
            var map = TerrainMgr.Instance.RealInitResources(TerrainType.HeightMap_Terrain, RuntimeMode.Edit).GetComponent<HeightMapTerrain>();

            map.ChangeFromHeightMap(data);
            EngineLoop.RunFrames(3);

            foreach (float x in new[] { -15f, -9f, -2f, 6f, 13f })
                Assert.Equal(Elevation(x), Ground(x, 3), 3);
            // No 0.1 lift here, unlike the voxel checks.
            Assert.Equal(1, TextureAt(map, -12, Elevation(-12), 3));
            Assert.Equal(2, TextureAt(map, 10, Elevation(10), 3));
            AssertPlantedWhereTheFlagsSay(map);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void RuleChangeFromHeightMap_CoroutineRebuildsAVoxelTerrainFromTheRule()
        {
            var map = (VoxelTerrain)Create(TerrainType.Voxel_Terrain);
            GameObject pine = PineTemplate();
            Configuration config = Configuration.ReadConfigFile(RulesPath);
            var data = new AutoCreatedVoxelTerrainData(Ramp(16), DataSize(map), config, config.RuleList[0], TextureIndex, Decorations(pine), 0);
            data.InitWeightDictAndVegetationFlagMatrix(null);
            bool done = false;

            // Then runs the coroutine to its end before setting done, so the test can wait for
            // completion.
            map.StartCoroutine(Then(map.ChangeFromHeightMap(data), () => done = true));
            Assert.True(EngineLoop.RunUntil(() => done, 300));
            EngineLoop.RunFrames(3);

            foreach (float x in new[] { -15f, -9f, -2f, 6f, 13f })
                Assert.Equal(Elevation(x), Ground(x, 3), BlockSize / 2);
            Assert.Equal(1, TextureAt(map, -12, Elevation(-12) + 0.1f, 3));
            Assert.Equal(2, TextureAt(map, 10, Elevation(10) + 0.1f, 3));
            AssertPlantedWhereTheFlagsSay(map);
            Assert.Empty(EngineLoop.Exceptions);
        }

        // ---- the biome rules ----

        [Fact]
        public void BlendListsAreNormalisedTrimmedOrNull_TexturesRankByTotalWeight()
        {
            // A 33 x 16 x 33 grid matches the ramp's points, so column x reads point x.
            var data = new AutoCreatedTerrainData(Ramp(16), new Vector3i(33, 16, 33), 0);
            data.SetBiome(Valley(null));
            data.InitWeightDictAndVegetationFlagMatrix(null, 0, 0);

            // Column x lies at elevation x / 4: low (texture 1) to x = 12, high (texture 2) from x = 16.
            for (int x = 0; x < 33; x++)
            {
                List<byte> blend = data.GetBlendFactorList(x / 32f, 0.5f);
                // Columns 13 to 15 lie at elevations 3.25 to 3.75, between the features; 14, for
                // example, sits at 3.5.
                if (x > 12 && x < 16)
                {
                    Assert.Null(blend);
                    continue;
                }
                int texture = x <= 12 ? 1 : 2;
                // The list ends at the highest texture with weight: length 2 for texture 1, 3 for
                // texture 2.
                Assert.Equal(texture + 1, blend.Count);
                Assert.InRange(blend[texture], 254, 255);
                // The sum equals that one entry, so every other entry is 0; 254 allows for
                // rounding.
                Assert.Equal(blend[texture], blend.Sum(b => b));
            }
            // 17 high columns outweigh 13 low ones; index 0 never has weight.
            Assert.Equal(new[] { 2, 1, 0 }, data.GetTextureIndexWeightHeightToLow());
        }

        [Fact]
        public void BoundTexturesTakeTheSlopesFacingTheirWay_TurnedByTheNorthOffset()
        {
            // The ramp rises along x: its slopes face west (270 degrees), or east once north is turned by 180.
            Func<int, List<byte>> blendAt = northOffset =>
            {
                var biome = new Biome("facing");
                biome.TextureParamsList.Add(new TextureParams("e", "East", Vector2.one, Vector2.zero, 0, Color.white, BindToward.East) { TextureIndex = 1 });
                biome.TextureParamsList.Add(new TextureParams("w", "West", Vector2.one, Vector2.zero, 0, Color.white, BindToward.West) { TextureIndex = 2 });
                TerrainFeatures all = Feature("all", 0, 8, 0);
                all.AddNewIndexToTexParamsIndexList(1);
                all.TextureProportionValueList[1] = 1;
                biome.TerrainFeaturesList.Add(all);
                // The last argument turns north by that many degrees.
                var data = new AutoCreatedTerrainData(Ramp(16), new Vector3i(33, 16, 33), northOffset);
                data.SetBiome(biome);
                data.InitWeightDictAndVegetationFlagMatrix(null, 0, 0);
                return data.GetBlendFactorList(0.5f, 0.5f);
            };

            // With no turn, the slope faces west, so the West texture (index 2) takes all the
            // weight.
            Assert.Equal(new byte[] { 0, 0, 255 }, blendAt(0));
            // Turned by 180, the East texture (index 1) takes it, and the list ends at index 1.
            Assert.Equal(new byte[] { 0, 255 }, blendAt(180));
        }

        static IEnumerator Then(IEnumerator routine, Action after)
        {
            // Yielding the inner enumerator runs it to its end inside the outer coroutine before
            // after() is called.
            yield return routine;
            after();
        }
    }
}
