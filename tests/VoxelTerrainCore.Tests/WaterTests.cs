/*
 * Drives the ocean and area-water code through a stepped engine loop and checks what it leaves in
 * the scene, in the shore masks and in a saved map. Many tests start from VoxelWithBasin, which
 * empties a 6 by 4 block basin four layers deep in a 32 m voxel map, and then FloodBasin, which
 * fills it from Seed and fails the test unless the fill succeeds. Frames are advanced with
 * RunFrames or RunUntil, and most scene tests end by requiring that no frame threw. Each test
 * instance resets the loop when made and when disposed, and on disposal also restores the platform
 * and calls the terrain manager's Destory, so one test's state does not reach the next. The last
 * tests call the mask generators and the water mesher directly on small hand-made height arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OceanToolkit;
using UnityEngine;
using VoxelTerrainCore.Ceto;
using VoxelTerrainCore.Ceto.Common.Containers.Interpolation;
using VoxelTerrainCore.Water;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // The ocean and the area waters on a terrain: TerrainMap's ocean calls, area water flooded in a basin (AreaWaterHelper)
    // and re-levelled, the camera going into and out of a water (AreaWaterManager.Update), water saved and loaded, the
    // mobile paths, the light-camera helpers; then the rules they rest on.
    public class WaterTests : IDisposable
    {
        // Voxel terrain: blocks of 0.5, block 0 the top solid one, the ground surface at 0.25. Dig empties blocks -3..0 of
        // the basin, so its floor is the top of block -4, at (-4 + 0.5) * 0.5.
        const float BlockSize = 0.5f;
        /// <summary>
        /// Works out to (-3.5) * 0.5 = -1.75, below a water level of 0, so the ocean test expects
        /// the shore mask at the seed to read 1 - 1.75 / heightSpread.
        /// </summary>
        const float BasinFloor = (-4 + 0.5f) * BlockSize;
        // The basin's blocks: x 5..10 straddles chunk columns 0 and 1, z 2..5; the seed on layer 0 is in chunk (0, 0, 0).
        const int X0 = 5, X1 = 10, Z0 = 2, Z1 = 5;
        /// <summary>
        /// Lies inside x 5..10, z 2..5 and on layer 0, which the dig empties (layers -3..0), so a
        /// fill started here has room on its own layer.
        /// </summary>
        static readonly Vector3i Seed = new Vector3i(7, 0, 4);

        /// <summary>
        /// xUnit makes a new instance for each test, so this reset runs before every test.
        /// </summary>
        public WaterTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            // The mobile test switches the platform to Android; putting it back here keeps every
            // later test on the desktop paths, even when that test fails part way.
            Application.platform = RuntimePlatform.LinuxPlayer;
            EngineLoop.Reset();
            TerrainMgr.Instance.Destory();
        }

        /// <summary>
        /// The camera sits 36 m up over the map's centre, so the whole 32 m map is around it when
        /// it streams in.
        /// </summary>
        static Transform StartWithCamera()
        {
            return TestWorld.StartWithCamera(new Vector3(0, 36, 0)).transform;
        }

        static TerrainMap Create(TerrainType type)
        {
            // Every water test uses the same 32 by 16 by 32 size, so block and height-map cell
            // coordinates mean the same thing across tests.
            return TestWorld.Create(type, new Vector3(32, 16, 32), 3);
        }

        /// <summary>
        /// Setting iso value 1 empties a block, where -1 makes it solid; 6 x 4 x 4 = 96 blocks are
        /// emptied, then UpdateVoxelMap applies the edits and two frames run before the map is
        /// handed to the caller.
        /// </summary>
        static VoxelTerrain VoxelWithBasin()
        {
            StartWithCamera();
            var map = (VoxelTerrain)Create(TerrainType.Voxel_Terrain);
            for (int x = X0; x <= X1; x++)
                for (int z = Z0; z <= Z1; z++)
                    for (int y = -3; y <= 0; y++)
                    {
                        var b = new Vector3i(x, y, z);
                        // SetBlockIsoValue takes the chunk and the block within it, so each world
                        // block is split in two here; the basin's x range crosses a chunk border,
                        // so both chunks are edited.
                        map.SetBlockIsoValue(VoxelMap.BlockPosToChunkPos(b), VoxelMap.BlockPosToLocalBlockPos(b), 1f);
                    }
            map.UpdateVoxelMap();
            EngineLoop.RunFrames(2);
            return map;
        }

        static AreaWater FloodBasin(TerrainMap map)
        {
            var water = new AreaWater();
            // The 0.5 passed here matches BlockSize; the assertion makes any caller fail at once
            // if the fill is refused instead of working on an empty water.
            Assert.Equal(AreaWaterHelper.GenerateAreaWaterResult.SUCCESS, new AreaWaterHelper().TryCreateAreaWater(map, Seed, 0.5f, water));
            return water;
        }

        // The basin's cells on the seed's layer and the ring of solid cells the fill stops at (under the ground, above
        // the water).
        static List<Vector3i> BasinAndShore(int y)
        {
            // x 4..11 by z 1..6 gives 8 x 6 = 48 cells: the 6 x 4 = 24 dug ones and a ring of 24
            // around them. Voxel fills are expected to include that ring; the height-map tests
            // expect only the dug cells.
            var cells = new List<Vector3i>();
            for (int x = X0 - 1; x <= X1 + 1; x++)
                for (int z = Z0 - 1; z <= Z1 + 1; z++)
                    cells.Add(new Vector3i(x, y, z));
            return cells;
        }

        // The map file and its config, as TerrainMgr.SaveToFile writes them (less the brush settings it keeps under Assets).
        static string Save(TerrainMap map, string dir)
        {
            // The same prefix is given for the map and its config; the map file's name is that
            // prefix plus ConfigSerializer's extension, which is the path the loading tests pass
            // back in.
            map.SaveToFile(dir + "water", dir + "water", dir);
            return dir + "water" + ConfigSerializer.m_strMapFileExtension;
        }

        // Built once the terrain's Update has gone through the chunks' shore heights, a time budget a frame.
        static Texture2D ShoreMask(TerrainMap map)
        {
            // Waits up to 100 frames for the mask; if it never appears, the assertion fails the
            // test rather than returning null.
            Assert.True(EngineLoop.RunUntil(() => map.AutoShoreMask.Mask != null, 100));
            return map.AutoShoreMask.Mask;
        }

        static List<Vector3i> Sorted(IEnumerable<Vector3i> cells)
        {
            // Orders by x, then y, then z, so cell lists from different searches compare equal
            // whatever order each search visited them in.
            return cells.OrderBy(c => c.x).ThenBy(c => c.y).ThenBy(c => c.z).ToList();
        }

        static Vector3 Cell(int x, float y, int z)
        {
            // Turns a block's x and z into metres and keeps y as a world height, e.g. Cell(8, -1,
            // 3) is (4, -1, 1.5).
            return new Vector3(x * BlockSize, y, z * BlockSize);
        }

        [Fact]
        public void Ocean_ShownWithAShoreMaskFromTheTerrain_LevelledHiddenAndShownAgain()
        {
            VoxelTerrain map = VoxelWithBasin();
            map.ShowOcean(null);

            // ShowOcean registers its Ocean with the water manager; the next asserts check it is
            // the same component on the map's OceanSystem, parented to the map.
            Ocean ocean = CetoWaterMannager.Instance.oceanInstance;
            Assert.Same(map.OceanSystem.GetComponent<Ocean>(), ocean);
            Assert.Same(map.transform, map.OceanSystem.transform.parent);
            Assert.True(UnderWaterPostEffect.Instance.isEnableCaustics);
            Assert.True(map.Bubble.activeSelf);
            // One mask pixel a block, centred on the map; r = 1 - (level - ground) / heightSpread, from the shore heights
            // the terrain's Update collected: the basin floor below the level 0, the ground's top block at it.
            Texture2D mask = ShoreMask(map);
            Assert.Same(mask, ocean.shoreMask);
            // 32 m of map over blocks of 0.5 m gives 64 pixels a side.
            Assert.Equal(64, mask.width);
            float spread = map.AutoShoreMask.heightSpread;
            // Centred on the map, block (7, 4) is pixel (7 + 32, 4 + 32). With level 0 and floor
            // -1.75, r = 1 - 1.75 / spread, two decimals allowed.
            Assert.Equal(1f - (0f - BasinFloor) / spread, mask.GetPixel(7 + 32, 4 + 32).r, 2);
            // Block (20, 20) was not dug, so its top block is at the level and r is 1.
            Assert.Equal(1f, mask.GetPixel(20 + 32, 20 + 32).r, 2);

            // A level set while the ocean is shown returns true; once hidden the call returns
            // false, and the ocean shown again is the same instance still at 2.
            Assert.True(map.SetOceanLevel(2f));
            Assert.Equal(2f, ocean.level);
            map.HideOcean();
            Assert.False(map.OceanSystem.activeSelf);
            Assert.Null(CetoWaterMannager.Instance.oceanInstance);
            Assert.False(UnderWaterPostEffect.Instance.isEnableCaustics);
            Assert.False(map.SetOceanLevel(3f));
            map.ShowOcean(null);
            Assert.True(map.OceanSystem.activeSelf);
            Assert.Same(ocean, CetoWaterMannager.Instance.oceanInstance);
            Assert.Equal(2f, ocean.level);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void InitCalls_GoToTheWatersToCome_SetCalls_ToTheWatersThere()
        {
            VoxelTerrain map = VoxelWithBasin();
            var mapLayer = new HashSet<TerrainLayer> { TerrainLayer.VoxelTerrain_Map };
            var decorationLayer = new HashSet<TerrainLayer> { TerrainLayer.VoxelTerrain_Decoration };
            // A Set call needs an ocean to act on and returns false here; the Init calls below are
            // accepted before any water exists and are expected to reach the waters made after
            // them.
            Assert.False(map.SetOceanFourierSize(FOURIER_SIZE.LOW_32_CPU));      // no ocean yet
            Assert.True(map.InitOceanRefectionLayerMask(mapLayer));
            Assert.True(map.InitOceanDisplacements(true));
            Assert.True(map.InitOceanFourierSize(FOURIER_SIZE.HIGH_128_CPU));
            Assert.True(map.InitOceanNumberOfGrids(2));
            Assert.True(map.InitAreaWaterRefectionLayerMask(mapLayer));
            Assert.True(map.InitAreaWaterDisplacements(true));
            Assert.True(map.InitAreaWaterFourierSize(FOURIER_SIZE.MEDIUM_64_CPU));
            Assert.True(map.InitAreaWaterNumberOfGrids(3));
            map.ShowOcean(null);
            AreaWater water = FloodBasin(map);

            // The ocean is expected to take the ocean values (2 grids, 128) and the area water the
            // area values (3 grids, 64), so the two sets of Init calls must not cross.
            foreach (var (obj, grids, fourier) in new[] { (map.OceanSystem, 2, FOURIER_SIZE.HIGH_128_CPU), (water._obj, 3, FOURIER_SIZE.MEDIUM_64_CPU) })
            {
                // The mask for one layer is the single bit 1 << layer; the Set checks below build
                // the same expected value with GetMask.
                Assert.Equal(1 << LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_Map), obj.GetComponent<PlanarReflection>().reflectionMask);
                // The flag passed to the Init call lands unchanged in disableDisplacements, true
                // here and false after the Set call below.
                Assert.True(obj.GetComponent<WaveSpectrum>().disableDisplacements);
                Assert.Equal(fourier, obj.GetComponent<WaveSpectrum>().fourierSize);
                Assert.Equal(grids, obj.GetComponent<WaveSpectrum>().numberOfGrids);
            }

            Assert.True(map.SetOceanRefectionLayerMask(decorationLayer));
            Assert.True(map.SetOceanDisplacements(false));
            Assert.True(map.SetOceanFourierSize(FOURIER_SIZE.LOW_32_CPU));
            // Despite its name, this call is expected to set numberOfGrids, as the loop below
            // checks.
            Assert.True(map.SetOceanNumberOfGuid(4));
            Assert.True(map.SetAreaWaterReflectionLayerMask(decorationLayer));
            Assert.True(map.SetWaterDisplacements(false));
            Assert.True(map.SetAreaWaterFourierSize(FOURIER_SIZE.LOW_32_CPU));
            Assert.True(map.SetAreaWaterNumberOfGrids(4));
            foreach (GameObject obj in new[] { map.OceanSystem, water._obj })
            {
                Assert.Equal(LayerManager.Instance.GetMask(TerrainLayer.VoxelTerrain_Decoration), obj.GetComponent<PlanarReflection>().reflectionMask);
                Assert.False(obj.GetComponent<WaveSpectrum>().disableDisplacements);
                Assert.Equal(FOURIER_SIZE.LOW_32_CPU, obj.GetComponent<WaveSpectrum>().fourierSize);
                Assert.Equal(4, obj.GetComponent<WaveSpectrum>().numberOfGrids);
            }
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AreaWater_FloodedInADugBasin_CoversItUpToItsShore_AndNoMore()
        {
            VoxelTerrain map = VoxelWithBasin();
            var helper = new AreaWaterHelper();
            Vector3i seed = Seed;
            // The world point (3.5, 0, 2) is the seed's cell, and the seed is passed by ref so the
            // check may adjust it.
            Assert.True(helper.CanCreateAreaWater(map, Cell(Seed.x, 0, Seed.z), ref seed));
            AreaWater water = FloodBasin(map);

            // The 48 cells of the basin and its ring on layer 0.
            Assert.Equal(Sorted(BasinAndShore(0)), Sorted(water._area));
            Assert.Equal(0f, water.WaterLevel);
            Assert.Same(water, AreaWaterManager._Instance.GetAreaWaterByObj(water._obj));
            Assert.Equal(0f, water._obj.GetComponent<Ocean>().level);
            // The surface: one quad a cell, at the cell's height, over exactly these cells.
            List<Mesh> meshes = ((ProjectedGrid)water._obj.GetComponent<Ocean>().Grid).WaterMeshes;
            Vector3[] vertices = meshes.SelectMany(m => m.vertices).ToArray();
            Assert.Equal(water._area.Count * 4, vertices.Length);
            Assert.All(vertices, v => Assert.Equal(0f, v.y));
            // Vertices 0 and 3 of each quad are taken as opposite corners, so their mean is the
            // quad's centre; flooring that back to a block gives the cell each quad covers.
            Assert.Equal(Sorted(water._area), Sorted(Enumerable.Range(0, vertices.Length / 4)
                .Select(q => VoxelMap.WorldPosToBlockPosFloor((vertices[q * 4] + vertices[q * 4 + 3]) / 2 + new Vector3(0.01f, 0, 0.01f)))));
            // (4, -1, 1.5) is inside dug cell (8, 3) and under level 0; x 13 lies beyond the ring
            // at 11, so the second point is outside.
            Assert.True(water.IsInWater(Cell(8, -1, 3)));
            Assert.False(water.IsInWater(Cell(X1 + 3, -1, 3)));
            Assert.False(helper.CanCreateAreaWater(map, Cell(8, 0, 3), ref seed));   // already water

            // Starting from NaN shows whether the call wrote a height at all.
            float height = float.NaN;
            helper.GetAreaWaterHeight(map, 4, 2, 0.5f, ref height);                    // cell (8, 4)
            Assert.Equal(0f, height);
            height = float.NaN;
            // By the same mapping as the call above, this is cell (20, 4), outside the basin, and
            // NaN is left as it was.
            helper.GetAreaWaterHeight(map, 10, 2, 0.5f, ref height);
            Assert.True(float.IsNaN(height));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AreaWaterLevel_ChangedByANewAnchor_KeepsItsObjectAndCells_OrIsRefusedWhenItWouldOverflow()
        {
            VoxelTerrain map = VoxelWithBasin();
            AreaWater water = FloodBasin(map);
            GameObject obj = water._obj;

            // A search starting from another block of the same basin, after one that ended in chunk column 1.
            Assert.True(map.SetAreaWaterLevel(obj, Cell(6, 0.4f, 4), 0.5f));
            // The level change is expected to reuse the water's GameObject and keep its 48 cells,
            // moving only the level, on the water and on its Ocean.
            Assert.Same(obj, water._obj);
            Assert.Equal(0.4f, water.WaterLevel);
            Assert.Equal(0.4f, obj.GetComponent<Ocean>().level);
            Assert.Equal(Sorted(BasinAndShore(0)), Sorted(water._area));

            // Above the ground (0.25) the water would cover the whole map: more than half of it is refused.
            Assert.False(map.SetAreaWaterLevel(obj, Cell(6, 0.6f, 4), 0.5f));
            // A refused change leaves the water as it was, level 0.4 and the same 48 cells.
            Assert.Equal(0.4f, water.WaterLevel);
            Assert.Equal(Sorted(BasinAndShore(0)), Sorted(water._area));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AreaWaterAndShoreMask_OnHeightMapTerrain_FollowTheDugCells()
        {
            StartWithCamera();
            var map = (HeightMapTerrain)Create(TerrainType.HeightMap_Terrain);   // flat at 16, cells of 1 m from -16
            // Read from cell (0, 0) of the flat map, so every undug cell has this height.
            float ground = map.GetHeightValue(0, 0);
            map.ShowOcean(null);
            // The ocean sits 2 m below the ground, level with the water made below.
            map.SetOceanLevel(ground - 2);
            var dug = new List<Vector3i>();
            // Cells x 18..21 by z 18..20, 4 x 3 = 12 of them, sink to 3 m below the ground, a
            // metre under the water level.
            for (int x = 18; x <= 21; x++)
                for (int z = 18; z <= 20; z++)
                {
                    map.SetHeightMapValue(x, z, ground - 3);
                    // Expected cells are the height-map cells shifted by 16 toward the origin, on
                    // the water's layer: cell x 18 becomes 2.
                    dug.Add(new Vector3i(x - 16, (int)ground - 2, z - 16));
                }

            var water = new AreaWater();
            // World (3, ground - 2, 3) is dug cell (19, 19), the basin's inside.
            Vector3i seed = VoxelMap.WorldPosToBlockPosFloor(new Vector3(3, ground - 2, 3));
            Assert.Equal(AreaWaterHelper.GenerateAreaWaterResult.SUCCESS, new AreaWaterHelper().TryCreateAreaWater(map, seed, 0.5f, water));
            Assert.Equal(ground - 2, water.WaterLevel);
            Assert.Equal(Sorted(dug), Sorted(water._area));

            // The mask, one pixel a height-map cell, rebuilt from the heights the edits changed.
            Texture2D mask = ShoreMask(map);
            float spread = map.AutoShoreMask.heightSpread;
            // Dug cell (19, 19) is 1 m below the level: r = 1 - 1 / spread, within one 8-bit step.
            // Cell (5, 5) was not dug and sits above the level, so r is 1.
            Assert.Equal(1f - 1f / spread, mask.GetPixel(19, 19).r, 1f / 255);
            Assert.Equal(1f, mask.GetPixel(5, 5).r, 1f / 255);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AreaWaterLevel_OnHeightMapTerrain_RaisedToAHalfMetre_FloodsOnlyTheGroundBelowIt()
        {
            StartWithCamera();
            var map = (HeightMapTerrain)Create(TerrainType.HeightMap_Terrain);   // flat at 16
            // Cells 14..18 from -16 cover world x and z -2..2; lowered to 13, they are 3 m under
            // the ground at 16.
            for (int x = 14; x <= 18; x++)
                for (int z = 14; z <= 18; z++)
                    map.SetHeightMapValue(x, z, 13);                            // a 5 x 5 basin around the origin
            // Applies the height edits before the fill reads them.
            map.ProcessImmediately();
            var water = new AreaWater();
            // y 15 is between the basin floor at 13 and the ground at 16.
            Vector3i seed = VoxelMap.WorldPosToBlockPosFloor(new Vector3(0, 15, 0));
            Assert.Equal(AreaWaterHelper.GenerateAreaWaterResult.SUCCESS, new AreaWaterHelper().TryCreateAreaWater(map, seed, 0.5f, water));
            Assert.Equal(25, water._area.Count);

            // 15.5 is still below the 16 m ground, so the water rises but stays on the same 25
            // cells.
            Assert.True(map.SetAreaWaterLevel(water._obj, new Vector3(0, 15.5f, 0), 0.5f));
            Assert.Equal(15.5f, water.WaterLevel);
            Assert.Equal(25, water._area.Count);
        }

        [Fact]
        public void CameraIntoAndOutOfAnAreaWater_SwitchesTheActiveWaterAndTheUnderwaterEffect()
        {
            VoxelTerrain map = VoxelWithBasin();
            map.ShowOcean(null);
            // The ocean at -5 lies under the basin's floor at -1.75, so at the basin the area
            // water is the one above.
            map.SetOceanLevel(-5f);
            AreaWater water = FloodBasin(map);
            // The listener has to be added for the camera's position to drive the active water and
            // the underwater effect checked below.
            map.AddUnderWaterListener();
            Transform camera = map.MainCamera.transform;
            UnderWaterPostEffect effect = UnderWaterPostEffect.Instance;

            // (4, -0.3, 2) is in the basin, just under level 0: the area water's Ocean becomes the
            // active water and the fog uses its level.
            camera.position = Cell(8, -0.3f, 4);
            EngineLoop.RunFrames(3);
            Assert.Same(water._obj.GetComponent<Ocean>(), CetoWaterMannager.Instance.waterInstance);
            Assert.Same(water, AreaWaterManager._Instance.IntoAreaWater);
            Assert.Equal(water.WaterLevel, effect.WaterLevel);
            Assert.True(effect.isEnableFog);

            camera.position = Cell(8, 3f, 4);                                       // above the water
            EngineLoop.RunFrames(3);
            Assert.Same(CetoWaterMannager.Instance.oceanInstance, CetoWaterMannager.Instance.waterInstance);
            Assert.Null(AreaWaterManager._Instance.IntoAreaWater);
            Assert.Equal(-5f, effect.WaterLevel);
            Assert.False(effect.isEnableFog);

            // Inside the basin's x and z but below the ocean's level: the ocean is expected to win
            // over the area water.
            camera.position = Cell(8, -6f, 4);                                      // in the water, under the ocean
            EngineLoop.RunFrames(3);
            Assert.Same(CetoWaterMannager.Instance.oceanInstance, CetoWaterMannager.Instance.waterInstance);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void OceanCausticsAndAreaWater_SurviveASaveAndALoad_InEditAndPlayMode()
        {
            VoxelTerrain map = VoxelWithBasin();
            map.ShowOcean(null);
            // The ocean level and the caustic intensity set here differ from what a fresh terrain
            // has, so after loading they show the file was read.
            map.SetOceanLevel(-3f);
            EngineLoop.RunFrames(2);
            AreaWater water = FloodBasin(map);
            water.SetSkyColor(new Color(0.1f, 0.2f, 0.3f));
            water.SetWindSpeed(7f);
            water.SetAboveInsModMode(INSCATTER_MODE.LINEAR);
            CausticsMgr._Instance._CausticIntensity = 42f;
            // Taken before saving, to compare with the mask rebuilt after each load.
            Color[] mask = ShoreMask(map).GetPixels();
            // A fresh folder each run, with a trailing slash as Save joins names to it by plain
            // concatenation.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";
            Directory.CreateDirectory(dir);
            try
            {
                string file = Save(map, dir);
                // The same file is loaded twice: in edit mode, then in play mode.
                foreach (RuntimeMode mode in new[] { RuntimeMode.Edit, RuntimeMode.Play })
                {
                    // The first pass destroys the terrain the test built, the second the one just
                    // loaded; after a frame there must be no area water and the caustic intensity
                    // back at 100, so the checks that follow see only what the load restored.
                    TerrainMgr.Instance.DestroyTerrain(null, false);
                    EngineLoop.RunFrame();
                    Assert.Empty(AreaWaterManager._Instance._AreaWaters);
                    Assert.Equal(100f, CausticsMgr._Instance._CausticIntensity);

                    bool loaded = false;
                    // The callback sets the flag, so the assertion after three frames proves the
                    // load reported success.
                    TerrainMgr.Instance.Load(file, "", mode, ok => loaded = ok);
                    EngineLoop.RunFrames(3);
                    Assert.True(loaded);
                    TerrainMap back = TerrainMap.GetInstance();
                    Assert.Equal(-3f, CetoWaterMannager.Instance.oceanInstance.level);
                    Assert.Equal(42f, CausticsMgr._Instance._CausticIntensity);
                    AreaWater w = AreaWaterManager._Instance._AreaWaters.Values.Single();
                    Assert.Equal(Sorted(water._area), Sorted(w._area));
                    Assert.Equal(water.WaterLevel, w.WaterLevel);
                    Assert.Equal(water.WaterLevel, w._obj.GetComponent<Ocean>().level);
                    Assert.Equal(new Color(0.1f, 0.2f, 0.3f), w.GetSkyColor());
                    Assert.Equal(7f, w.GetWindSpeed());
                    Assert.Equal(INSCATTER_MODE.LINEAR, w.GetAboveInsModMode());
                    Assert.True(w.IsInWater(Cell(8, -1, 3)));
                    Assert.Equal(mask, ShoreMask(back).GetPixels());   // play mode: from the heights saved
                }
            }
            finally
            {
                // Runs even when an assertion fails, so no temporary folder is left behind.
                Directory.Delete(dir, true);
            }
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void OnMobile_ALoadedMapGetsTheToolkitOceanAndMeshedWaters_AndTheCamerasCausticsFollowTheWater()
        {
            VoxelTerrain map = VoxelWithBasin();
            map.ShowOcean(null);
            map.SetOceanLevel(-3f);
            AreaWater water = FloodBasin(map);
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";
            Directory.CreateDirectory(dir);
            try
            {
                string file = Save(map, dir);
                TerrainMgr.Instance.DestroyTerrain(null, false);
                EngineLoop.RunFrame();

                // Only the load runs as Android; the file was written on the desktop path, so this
                // checks a mobile load of an ordinary save.
                Application.platform = RuntimePlatform.Android;
                // The assertion runs inside the callback when the load reports.
                TerrainMgr.Instance.Load(file, "", RuntimeMode.Play, ok => Assert.True(ok));
                EngineLoop.RunFrames(3);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
            TerrainMap mobile = TerrainMap.GetInstance();
            // The ocean's level is expected both on its grid and as its object's local height.
            Assert.Equal(-3f, mobile._OceanSystemGrid.Level);
            Assert.Equal(-3f, mobile.OceanSystem.transform.localPosition.y);
            CausticsImageEffect caustics = mobile._CausticsImageEffect;
            Assert.Same(caustics, mobile.MainCamera.GetComponent<CausticsImageEffect>());
            Assert.Equal("StandardCaustics", caustics.CausticsMaterial.name);

            // The single mobile water: its root object and the component carrying level, material
            // and fog colour.
            var (root, component) = AreaWaterManager._Instance._MobileWaters.Single();
            Assert.Equal(water.WaterLevel, component.Level);
            Assert.Equal("Ocean Toolkit/AreaWaterShader", component.OceanMaterial.shader.name);
            MeshFilter surface = root.GetComponentInChildren<MeshFilter>();
            Assert.Equal(LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_Water), surface.gameObject.layer);
            // 48 cells, ring included, at four vertices each: 192.
            Assert.Equal(water._area.Count * 4, surface.sharedMesh.vertexCount);
            // The ring spans 8 x 6 cells of 0.5 m, a 4 m by 3 m rectangle; its centre is halfway
            // between blocks 5 and 10 and 2 and 5, at (3.75, 0, 1.75).
            Assert.Equal(new Bounds(new Vector3(X0 + X1, 0, Z0 + Z1) * BlockSize / 2, new Vector3(X1 - X0 + 3, 0, Z1 - Z0 + 3) * BlockSize),
                surface.sharedMesh.bounds);

            mobile.MainCamera.transform.position = Cell(8, -1f, 4);                // in the water
            EngineLoop.RunFrames(2);
            Assert.True(caustics.enabled);
            // In the water the caustics take the water's level plus 2; out of it, the ocean's -3
            // plus 2, so -1.
            Assert.Equal(component.Level + 2, caustics.WaterLevel);
            Assert.Equal(component.FogColor, caustics.FogColor);
            mobile.MainCamera.transform.position = Cell(8, 3f, 4);                 // out: the ocean's
            EngineLoop.RunFrames(2);
            Assert.Equal(-3f + 2, caustics.WaterLevel);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void MobileOcean_ACubeOverTheAreaItIsMadeFor()
        {
            VoxelTerrain map = VoxelWithBasin();
            AreaWater water = FloodBasin(map);
            // Built straight from the flood's own data, with no save or load in between.
            GameObject root = new WaterSystem().CreateWater("Mobile_Ocean", water, water._createPos);
            Assert.Equal(water._bounds, root.GetComponentInChildren<MeshRenderer>().bounds);   // cells of 0.5, off the origin
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void LightCameraHelpers_FitAnOrthographicLightCameraAndPassItsProjection()
        {
            // The light is rotated 90 degrees about x to look straight down.
            var light = new GameObject("Sun");
            light.transform.rotation = Quaternion.Euler(90, 0, 0);                   // looking down: light x = x, y = z, z = -y
            var lightCamera = new GameObject("LightCamera").AddComponent<Camera>();
            lightCamera.orthographic = true;
            lightCamera.aspect = 1f;                                                 // a square light texture
            lightCamera.transform.SetParent(light.transform, false);
            // In light space the three points are (-4, -2, 0), (6, 2, -1) and (0, 0, 3): x spans
            // -4..6, y -2..2 and z -1..3.
            var scene = new List<Vector3> { new Vector3(-4, 0, -2), new Vector3(6, 1, 2), new Vector3(0, -3, 0) };

            SetLightCameraFrustum.SetFitToScene(lightCamera, light, scene);
            // Half of the x span, 10 / 2, is larger than half of the y span, 2, so with aspect 1
            // the size is 5, centred at x 1 and y 0.
            Assert.Equal(5f, lightCamera.orthographicSize, 4);                    // x from -4 to 6
            Assert.Equal(1f, lightCamera.transform.localPosition.x, 4);
            Assert.Equal(0f, lightCamera.transform.localPosition.y, 4);
            // The camera is drawn back 0.1 behind the nearest point, z -1, which gives near 0.1
            // and far 3 - (-1.1) = 4.1.
            Assert.Equal(-1.1f, lightCamera.transform.localPosition.z, 4);
            Assert.Equal(0.1f, lightCamera.nearClipPlane, 4);
            Assert.Equal(4.1f, lightCamera.farClipPlane, 4);

            // A scene point under the camera's centre lands in the middle of the light texture, one at its right edge at u = 1.
            SetProjectionMatrix.Execute(lightCamera);
            // SetProjectionMatrix.Execute is expected to publish the light camera's projection as
            // this global shader matrix.
            Matrix4x4 projection = Shader.GetGlobalMatrix("_LightProjection");
            // World (1, -1, 0) is light (1, 0, 1), the camera's centre, so it maps to (0.5, 0.5);
            // world x 6 is 1 + 5, the right edge, u = 1.
            Vector3 centre = projection.MultiplyPoint(new Vector3(1, -1, 0));
            Assert.Equal(0.5f, centre.x, 4);
            Assert.Equal(0.5f, centre.y, 4);
            Assert.Equal(1f, projection.MultiplyPoint(new Vector3(6, -1, 0)).x, 4);
        }

        // ---- the rules ----

        [Fact]
        public void ShoreMask_EveryPixelFromItsOwnCell_WhenMadeAndWhenUpdated_OnAMapLongerThanItIsDeep()
        {
            TerrainMgr.Instance.Init();                                           // the "ClipBlur" texture, white
            const int width = 4, depth = 2;
            float[] heights = { -4, -2, 0, 2, -1, -3, 1, 3 };                     // row z = 0, then z = 1
            var heightMap = new InterpolatedArray2f(heights, width, depth, 1);
            // Level 0, a threshold of 1 for blue, and spreads of 8 for red and 4 for green: height
            // -4 gives r = 1 - 4 / 8 = 0.5, g = 1 - 4 / 4 = 0, b = 0.
            ShoreMaskGenerator.CreateMask(heightMap, width, depth, 0f, 1f, 8f, 4f, TextureFormat.RGBA32);
            heights[3 + 1 * width] = -6;                                          // an edit, then only its cell redone
            Texture2D mask = ShoreMaskGenerator.UpdateMask(heightMap, width, depth, 0f, 1f, 8f, 4f,
                new Texture2D(width, depth), new List<Vector3i> { new Vector3i(3, 0, 1) }, 1);
            for (int z = 0; z < depth; z++)
                for (int x = 0; x < width; x++)
                {
                    float h = heights[x + z * width];
                    Color c = mask.GetPixel(x, z);
                    // For the edited cell (3, 1), h = -6 gives r = 1 - 6 / 8 = 0.25 and g = 0
                    // (clamped at 4).
                    Assert.Equal(1f - Mathf.Clamp(0f - h, 0f, 8f) / 8f, c.r, 1f / 255);  // 8 bits a channel
                    Assert.Equal(1f - Mathf.Clamp(0f - h, 0f, 4f) / 4f, c.g, 1f / 255);
                    Assert.Equal(h > 1f ? 1f : 0f, c.b, 1f / 255);
                }
        }

        [Fact]
        public void HeightClipAndFoamMasks_EveryPixelFromItsOwnCell_OnAMapLongerThanItIsDeep()
        {
            TerrainMgr.Instance.Init();                                           // the "ClipBlur" texture, white
            const int width = 4, depth = 2;
            float[] heights = { -4, -2, 0, 2, -1, -3, 1, 3 };                     // row z = 0, then z = 1
            var heightMap = new InterpolatedArray2f(heights, width, depth, 1);
            // The clip mask cuts at the level itself, so h = 0 gives 0, where the combined mask's
            // blue needs more than 1.
            Func<float, float> height = h => 1f - Mathf.Clamp(0f - h, 0f, 8f) / 8f, clip = h => h > 0f ? 1f : 0f,
                foam = h => 1f - Mathf.Clamp(0f - h, 0f, 4f) / 4f;
            void Check(Texture2D mask, Func<float, float> expected)
            {
                for (int z = 0; z < depth; z++)
                    for (int x = 0; x < width; x++)
                        Assert.Equal(expected(heights[x + z * width]), mask.GetPixel(x, z).r, 1f / 255);
            }
            Check(ShoreMaskGenerator.CreateHeightMask(heightMap, width, depth, 0f, 8f, TextureFormat.RGBA32), height);
            Check(ShoreMaskGenerator.CreateClipMask(heightMap, width, depth, 0f, TextureFormat.RGBA32), clip);
            Check(ShoreMaskGenerator.CreateFoamMask(heightMap, width, depth, 0f, 4f, TextureFormat.RGBA32), foam);
            heights[3 + 1 * width] = -6;                                          // an edit, then only its cell redone
            var edited = new List<Vector3i> { new Vector3i(3, 0, 1) };
            Check(ShoreMaskGenerator.UpdateHeightMask(heightMap, width, depth, 0f, 8f, new Texture2D(width, depth), edited, 1), height);
            Check(ShoreMaskGenerator.UpdateClipMask(heightMap, width, depth, 0f, new Texture2D(width, depth), edited, 1), clip);
            Check(ShoreMaskGenerator.UpdateFoamMask(heightMap, width, depth, 0f, 4f, new Texture2D(width, depth), edited, 1), foam);
            heights[2 + 1 * width] = -5;                                          // another, then every cell redone
            // Cell (2, 1), now -5, expects height 1 - 5 / 8 = 0.375, clip 0 and foam 0; whole-map
            // updates must show it without being told which cell changed.
            Check(ShoreMaskGenerator.UpdateAllHeightMask(heightMap, width, depth, 0f, 8f, new Texture2D(width, depth), 1), height);
            Check(ShoreMaskGenerator.UpdateAllClipMask(heightMap, width, depth, 0f, new Texture2D(width, depth), 1), clip);
            Check(ShoreMaskGenerator.UpdateAllFoamMask(heightMap, width, depth, 0f, 4f, new Texture2D(width, depth), 1), foam);
        }

        [Fact]
        public void ShoreMasks_UpdatedInBlocksOfTwoCells_UpToTheLastRowAndColumn()
        {
            TerrainMgr.Instance.Init();                                           // the "ClipBlur" texture, white
            const int size = 4, unit = 2;
            // Heights run -8..7 row by row, so each cell's value differs and a pixel read from the
            // wrong cell would show.
            float[] heights = Enumerable.Range(0, size * size).Select(i => i - 8f).ToArray();
            var heightMap = new InterpolatedArray2f(heights, size, size, 1);
            ShoreMaskGenerator.CreateHeightMask(heightMap, size, size, 0f, 8f, TextureFormat.RGBA32);
            ShoreMaskGenerator.CreateClipMask(heightMap, size, size, 0f, TextureFormat.RGBA32);
            ShoreMaskGenerator.CreateFoamMask(heightMap, size, size, 0f, 4f, TextureFormat.RGBA32);
            // Cell (3, 3) drops from 7 to -6; with a unit of 2 it sits in the last 2 x 2 block,
            // covering rows and columns 2..3.
            heights[3 + 3 * size] = -6;                                           // an edit in the last cell
            var edited = new List<Vector3i> { new Vector3i(3, 0, 3) };
            var masks = new (Texture2D, Func<float, float>)[]
            {
                (ShoreMaskGenerator.UpdateAllHeightMask(heightMap, size, size, 0f, 8f, new Texture2D(size, size), unit), h => 1f - Mathf.Clamp(0f - h, 0f, 8f) / 8f),
                (ShoreMaskGenerator.UpdateHeightMask(heightMap, size, size, 0f, 8f, new Texture2D(size, size), edited, unit), h => 1f - Mathf.Clamp(0f - h, 0f, 8f) / 8f),
                (ShoreMaskGenerator.UpdateAllClipMask(heightMap, size, size, 0f, new Texture2D(size, size), unit), h => h > 0f ? 1f : 0f),
                (ShoreMaskGenerator.UpdateClipMask(heightMap, size, size, 0f, new Texture2D(size, size), edited, unit), h => h > 0f ? 1f : 0f),
                (ShoreMaskGenerator.UpdateAllFoamMask(heightMap, size, size, 0f, 4f, new Texture2D(size, size), unit), h => 1f - Mathf.Clamp(0f - h, 0f, 4f) / 4f),
                (ShoreMaskGenerator.UpdateFoamMask(heightMap, size, size, 0f, 4f, new Texture2D(size, size), edited, unit), h => 1f - Mathf.Clamp(0f - h, 0f, 4f) / 4f),
            };
            // Each update, on a fresh texture, must match every pixel, the last row and column
            // included.
            foreach (var (mask, expected) in masks)
                for (int z = 0; z < size; z++)
                    for (int x = 0; x < size; x++)
                        Assert.Equal(expected(heights[x + z * size]), mask.GetPixel(x, z).r, 1f / 255);
        }

        [Fact]
        public void ANewWater_ReplacesTheLowerOneItOverlaps_ButNotAHigherOne()
        {
            VoxelTerrain map = VoxelWithBasin();
            var low = new AreaWater();
            Assert.Equal(AreaWaterHelper.GenerateAreaWaterResult.SUCCESS,
                new AreaWaterHelper().TryCreateAreaWater(map, new Vector3i(7, -2, 4), 0.5f, low));
            GameObject lowObj = low._obj;

            AreaWater high = FloodBasin(map);
            // The replaced water's object is expected to be gone only once a frame has run.
            EngineLoop.RunFrame();
            // Unity's overloaded equality makes a destroyed object compare equal to null, which
            // Assert.Null would not see.
            Assert.True(lowObj == null);
            Assert.Same(high, AreaWaterManager._Instance._AreaWaters.Values.Single());

            // Seeded lower in the basin, now under the higher water, the new one is refused with
            // EMPTY and the higher one stays the only water.
            Assert.Equal(AreaWaterHelper.GenerateAreaWaterResult.EMPTY,
                new AreaWaterHelper().TryCreateAreaWater(map, new Vector3i(7, -2, 4), 0.5f, new AreaWater()));
            Assert.Same(high, AreaWaterManager._Instance._AreaWaters.Values.Single());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ANewWater_RefusedByAHigherOne_LeavesTheLowerOneItOverlaps()
        {
            StartWithCamera();
            var map = (VoxelTerrain)Create(TerrainType.Voxel_Terrain);
            // Two basins three blocks apart, x 5..7 and 11..13, and a trench along both beyond a one-block wall at z 6.
            foreach (var (x0, x1, z0, z1) in new[] { (5, 7, 2, 5), (11, 13, 2, 5), (5, 13, 7, 9) })
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                        for (int y = -3; y <= 0; y++)
                        {
                            var b = new Vector3i(x, y, z);
                            map.SetBlockIsoValue(VoxelMap.BlockPosToChunkPos(b), VoxelMap.BlockPosToLocalBlockPos(b), 1f);
                        }
            map.UpdateVoxelMap();
            EngineLoop.RunFrames(2);
            var high = new AreaWater();
            var low = new AreaWater();
            // The higher water fills the first basin on layer 0; the lower one fills the second
            // from layer -2.
            Assert.Equal(AreaWaterHelper.GenerateAreaWaterResult.SUCCESS,
                new AreaWaterHelper().TryCreateAreaWater(map, new Vector3i(6, 0, 4), 0.5f, high));
            Assert.Equal(AreaWaterHelper.GenerateAreaWaterResult.SUCCESS,
                new AreaWaterHelper().TryCreateAreaWater(map, new Vector3i(12, -2, 4), 0.5f, low));

            // The trench's water between them shares the wall's cells with both: refused by the higher one.
            Assert.Equal(AreaWaterHelper.GenerateAreaWaterResult.EMPTY,
                new AreaWaterHelper().TryCreateAreaWater(map, new Vector3i(8, -1, 8), 0.5f, new AreaWater()));
            // Lets any destroy asked for during the refused fill take effect before the objects
            // are checked.
            EngineLoop.RunFrame();
            // Unity's equality: true only while the lower water's object has not been destroyed.
            Assert.True(low._obj != null);
            Assert.Equal(new[] { high, low }.ToHashSet(), AreaWaterManager._Instance._AreaWaters.Values.ToHashSet());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void WaterMeshes_SplitBelowTheSixteenBitVertexLimit()
        {
            StartWithCamera();
            Create(TerrainType.Voxel_Terrain);
            // 200 by 100 cells; at four vertices a cell, 80000 vertices are more than one mesh
            // with 16-bit indices can hold.
            var cells = Enumerable.Range(0, 20000).Select(i => new Vector3i(i % 200, 1, i / 200)).ToList();
            List<Mesh> meshes = new MeshGenerator().SplitMesh(cells);
            // Two meshes of at most 65000 vertices each, with two triangles a cell, 40000 in all,
            // every normal straight up.
            Assert.Equal(2, meshes.Count);
            Assert.All(meshes, m => Assert.True(m.vertexCount <= 65000));
            Assert.Equal(cells.Count * 2, meshes.Sum(m => m.triangles.Length / 3));
            Assert.All(meshes, m => Assert.All(m.normals, n => Assert.Equal(Vector3.up, n)));
        }
    }
}
