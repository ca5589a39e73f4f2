/*
 * Each test builds a terrain through TestWorld and runs one voxel or height-map sculpt brush
 * through its base type's DoBrush. It then reads heights back with TerrainMgr.TryGetHeight at
 * points inside and outside the brush's reach, and checks what the brush handed to the Recorder.
 * For height maps, CreateHeightMap can reshape the grid by world coordinates before the brush
 * runs. Every test ends by requiring EngineLoop.Exceptions to be empty. EngineLoop, TerrainMgr and
 * the lock-area list are process-wide, so the constructor and Dispose reset them around each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using telnoVik;
using UnityEngine;
using VoxelTerrainCore.Script.Road;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // The sculpt brushes as the editor calls them: constructed, then DoBrush through the base type with the terrain and
    // a recorder; the heights TryGetHeight reports change in the brush's reach only. Then the rules they rest on.
    public class BrushTests : IDisposable
    {
        // Voxel: TerrainMgr.CreateVoxelTerrain's ground, blocks of 0.5 m, block 0 the top solid one (see VoxelTerrainTests).
        const float BlockSize = 0.5f;
        /// <summary>
        /// The top of the untouched voxel ground. Every voxel test expects this value again at
        /// points outside the brush's reach.
        /// </summary>
        const float Ground = 0.25f;
        // Height map: CreateHeightMap(64, Level), a grid point a metre; brush positions are in half metres.
        const int Level = 20;

        public BrushTests()
        {
            // xUnit makes a new instance for each test, so the loop is reset before each test
            // builds its world. Each test then requires EngineLoop.Exceptions to be empty.
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            // The lock list lives in a singleton and Voxel_LockedBoxesAreSkipped adds a box to it.
            // Without this Clear, that box would keep blocks unbuilt in every later voxel test.
            AreaLockBoundsData.GetInatance.GetLockAreaBounds().Clear();
            EngineLoop.Reset();
            TerrainMgr.Instance.Destory();
        }

        // Keeps what the brush hands over: voxel chunk lists with the sum of their iso values at that moment
        // (more solid is lower), height-map points as they were.
        class Recorder : IActionRecorder
        {
            /// <summary>
            /// Left null in the height-map tests. IsoSum reads it for every block, so it must be
            /// set whenever a brush hands over a non-empty chunk list.
            /// </summary>
            public VoxelTerrain Voxel;
            /// <summary>
            /// The sums are taken when the brush calls Before and After. Build must leave IsoAfter
            /// below IsoBefore, and dig must leave it above.
            /// </summary>
            public float IsoBefore, IsoAfter;
            public List<Vector3i> ChunksBefore, ChunksAfter;
            public List<Vector3> HeightsBefore, HeightsAfter;
            public List<DecorationObject> EffectedDecs = new List<DecorationObject>();

            float IsoSum(List<Vector3i> chunks)
            {
                int n = VoxelMap.BlockNumPerAxisInAChunk;
                float sum = 0;
                foreach (Vector3i c in chunks)
                    for (int x = 0; x < n; x++)
                        for (int y = 0; y < n; y++)
                            for (int z = 0; z < n; z++)
                                sum += Voxel.GetBlockIsoValue(c, new Vector3i(x, y, z));
                return sum;
            }

            /// <summary>
            /// The list is copied, so later changes to the caller's list do not alter what the
            /// assertions see.
            /// </summary>
            public void AddDragActionBefore(List<Vector3i> chunks) { ChunksBefore = new List<Vector3i>(chunks); IsoBefore = IsoSum(chunks); }
            public void AddDragActionAfter(List<Vector3i> chunks) { ChunksAfter = new List<Vector3i>(chunks); IsoAfter = IsoSum(chunks); }
            /// <summary>
            /// Only the height points are kept; the colour and texture lists are ignored.
            /// </summary>
            public void AddDragActionBefore(List<Vector3> h, List<List<Color>> c, List<int> t) { HeightsBefore = new List<Vector3>(h); }
            public void AddDragActionAfter(List<Vector3> h, List<List<Color>> c, List<int> t) { HeightsAfter = new List<Vector3>(h); }
            /// <summary>
            /// Accumulates across calls, so one decoration can appear more than once; the
            /// decoration test compares the Distinct entries.
            /// </summary>
            public void AddDragActionEffectedDecObjs(List<DecorationObject> decs) { EffectedDecs.AddRange(decs); }
            /// <summary>
            /// The remaining callbacks are no-ops: no brush test checks them.
            /// </summary>
            public void AddDragActionBefore(Vector3i chunk) { }
            public void AddDragActionAfter(Vector3i chunk) { }
            public void AddRandomDecorations(List<DecorationObject> decs) { }
            public void DelRandomDecorations(DecorationObject dec) { }
            public void Record(DecorationObject[] objects, DecorateAction action) { }
            public void AddDeleteDecorationDragActionArea(List<DecorationObject> decs) { }
        }

        static void StartWithCamera(float y)
        {
            TestWorld.StartWithCamera(new Vector3(0, y, 0));
        }

        static VoxelTerrain CreateVoxel()
        {
            StartWithCamera(36);
            return (VoxelTerrain)TestWorld.Create(TerrainType.Voxel_Terrain, new Vector3(32, 16, 32), 5);
        }

        static HeightMapTerrain CreateHeightMap(Func<int, int, float> height = null)
        {
            StartWithCamera(40);
            // The size's y is Level, so the flat map starts with every point at height Level.
            var map = (HeightMapTerrain)TestWorld.Create(TerrainType.HeightMap_Terrain, new Vector3(64, Level, 64), 2);
            if (height != null)
            {
                for (int x = 0; x < map.GetHeightMapLength(); x++)
                    for (int z = 0; z < map.GetHeightMapLength(); z++)
                        map.SetHeightMapValue(x, z, height(x - 32, z - 32));      // by world x, z
                // Called once after every point is set, before any brush runs.
                map.ProcessImmediately();
            }
            return map;
        }

        static float Height(float x, float z)
        {
            // Requiring a hit makes a point off the terrain fail the test instead of reading as
            // height 0.
            Assert.True(TerrainMgr.Instance.TryGetHeight(new Vector2(x, z), out float h));
            return h;
        }

        static Texture2D Stamp(Color left, Color right)
        {
            // Columns 0 to 3 take the left colour and columns 4 to 7 the right one.
            var tex = new Texture2D(8, 8);
            for (int x = 0; x < 8; x++)
                for (int y = 0; y < 8; y++)
                    tex.SetPixel(x, y, x < 4 ? left : right);
            tex.Apply();
            return tex;
        }

        // ---- voxel ----

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Voxel_BuildAndDig_FillOrEmptyTheCubeOverOrUnderTheBrushBlock(bool dig)
        {
            VoxelTerrain map = CreateVoxel();
            var recorder = new Recorder { Voxel = map };
            // 9 x 5 x 9 blocks from the top solid block, up (build) or down (dig); 2 fills or empties them
            VoxelTerrainBrushImpl brush = dig
                ? new VoxelTerrainDigBrushImpl(new Vector3i(0, 0, 0), new Vector3(4, 2, 4), BrushShape.Cube, true)
                : new VoxelTerrainBuildBrushImpl(new Vector3i(0, 0, 0), new Vector3(4, 2, 4), BrushShape.Cube, false);
            brush.DoBrush(map, recorder, 2f, 0);

            // Taken together, the expected values mean build raises the top by 4 blocks (2 m),
            // since block 0 was already solid. Dig removes blocks 0 to -4, 5 blocks or 2.5 m,
            // which is Ground - 2 - BlockSize.
            Assert.Equal(dig ? Ground - 2 - BlockSize : Ground + 2, Height(0.3f, -0.6f), 3);
            Assert.Equal(Ground, Height(3, 0), 3);                             // 6 blocks out
            Assert.Equal(Ground, Height(-6, 6), 3);
            // Chunk (0,0,0) holds the brush block. Both lists must be identical, so the after sum
            // covers the same blocks as the before sum.
            Assert.Contains(new Vector3i(0, 0, 0), recorder.ChunksBefore);
            Assert.Equal(recorder.ChunksBefore, recorder.ChunksAfter);
            Assert.True(dig ? recorder.IsoAfter > recorder.IsoBefore : recorder.IsoAfter < recorder.IsoBefore);
            Assert.Contains(new Vector3i(0, dig ? -1 : 1, 0), ConnectedArea._Instance._currentBlocks);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void Voxel_Erosion_RedStampRaisesTheSurfaceBlock()
        {
            VoxelTerrain map = CreateVoxel();
            var recorder = new Recorder { Voxel = map };
            Color red = new Color(0.5f, 0, 0, 1);
            VoxelTerrainBrushImpl brush = new VoxelTerrainErosionBrushImpl(new Vector3i(0, 0, 0), new Vector3(4, 4, 4), Vector3.up, Stamp(red, red));
            brush.DoBrush(map, recorder, 2f, 0);

            Assert.Equal(Ground + BlockSize, Height(0.5f, 0.5f), 3);            // the block over the ground made solid
            Assert.Equal(Ground, Height(3, 0), 3);
            Assert.True(recorder.IsoAfter < recorder.IsoBefore);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void Voxel_Horizontal_FlattensToTheHitHeightPlusTheBrushHeight()
        {
            VoxelTerrain map = CreateVoxel();
            var recorder = new Recorder { Voxel = map };
            VoxelTerrainBrushImpl brush = new VoxelTerrainHorizontalBrushImpl(new Vector3i(0, 0, 0), new Vector3(4, 4, 4), BrushShape.Cube, 1, new Vector3(0, Ground, 0));
            brush.DoBrush(map, recorder, 2f, 0);

            Assert.Equal(Ground + 1, Height(0.5f, 0.5f), 3);
            Assert.Equal(Ground, Height(3, 0), 3);
            Assert.True(recorder.IsoAfter < recorder.IsoBefore);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void Voxel_Surface_LaysTheGroundOnThePlaneThroughTheHitPoint()
        {
            VoxelTerrain map = CreateVoxel();
            var recorder = new Recorder { Voxel = map };
            // strength isoDelta / deltaTime of 10 keeps the brush's radius and height as given
            VoxelTerrainBrushImpl brush = new VoxelTerrainSurfaceBrushImpl(new Vector3i(0, 0, 0), new Vector3(4, 4, 4), BrushShape.Sphere, 1, new Vector3(0, Ground, 0), Vector3.up);
            brush.DoBrush(map, recorder, 10 * Time.deltaTime, 0);

            Assert.Equal(Ground + 1, Height(0.5f, 0.5f), 3);
            Assert.Equal(Ground, Height(3, 0), 3);
            Assert.True(recorder.IsoAfter < recorder.IsoBefore);
            Assert.Empty(EngineLoop.Exceptions);
        }

        // ---- height map ----

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HeightMap_BuildAndDig_RaiseOrLowerWithAGaussFalloff(bool dig)
        {
            HeightMapTerrain map = CreateHeightMap();
            var recorder = new Recorder();
            // Brush positions are in half metres, so y = 2·Level is the flat surface at Level
            // metres.
            HeightMapTerrainBrushImpl brush = dig
                ? new HeightMapTerrainDigBrushImpl(new Vector3i(0, 2 * Level, 0), new Vector3(4, 4, 4), true, BrushShape.Sphere)
                : new HeightMapTerrainBuildBrushImpl(new Vector3i(0, 2 * Level, 0), new Vector3(4, 4, 4), false, BrushShape.Sphere);
            brush.DoBrush(map, recorder, 2f);

            float sign = dig ? -1 : 1;
            var falloff = (HeightMapTerrainNormalBaseImpl)brush;
            // The expected values come from the brush's own GaussFalloff. At strength 2, the
            // centre moves by 2·GaussFalloff(0, 4) and the point 2 m off by 2·GaussFalloff(2, 4),
            // whatever the curve's shape.
            Assert.Equal(Level + sign * 2 * falloff.GaussFalloff(0, 4), Height(0, 0), 4);
            Assert.Equal(Level + sign * 2 * falloff.GaussFalloff(2, 4), Height(0, 2), 4);
            Assert.Equal(Level, Height(4, 0), 4);                              // radius 4 grid points
            Assert.Equal(Level, Height(-10, 3), 4);
            // Grid point (32, 32) is world (0, 0).
            Assert.Contains(new Vector3(32, Level, 32), recorder.HeightsBefore);
            Assert.Contains(new Vector3(32, Height(0, 0), 32), recorder.HeightsAfter);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void HeightMap_Erosion_StampRaisesByItsRed()
        {
            HeightMapTerrain map = CreateHeightMap();
            var recorder = new Recorder();
            // the stamp spans the brush's diameter: its left half red, under x < 0
            HeightMapTerrainBrushImpl brush = new HeightMapTerrainErosionBrushImpl(new Vector3i(0, 2 * Level, 0), new Vector3(4, 4, 4), Stamp(new Color(0.6f, 0, 0, 1), Color.black));
            brush.DoBrush(map, recorder, 2f);

            // Strength 2 times red 0.6 gives a rise of 1.2 at x = -2, in the stamp's red half. At
            // x = 2, over the black half, nothing changes.
            Assert.Equal(Level + 2 * 0.6f, Height(-2, 0), 4);
            Assert.Equal(Level, Height(2, 0), 4);
            Assert.Equal(Level, Height(-6, 0), 4);
            // Grid x 30 is world x -2.
            Assert.Contains(new Vector3(30, Level, 32), recorder.HeightsBefore);
            Assert.Contains(new Vector3(30, Level + 2 * 0.6f, 32), recorder.HeightsAfter);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void HeightMap_Horizontal_FlattensASlopeToTheCentreHeight()
        {
            // A slope of 0.5 m per metre along x, level at x = 0.
            HeightMapTerrain map = CreateHeightMap((x, z) => Level + 0.5f * x);
            var recorder = new Recorder();
            HeightMapTerrainBrushImpl brush = new HeightMapTerrainHorizontalBrushImpl(new Vector3i(0, 2 * Level, 0), new Vector3(4, 4, 4), BrushShape.Cube, Level);
            brush.DoBrush(map, recorder, 10f);

            Assert.Equal(Level, Height(3, 0), 4);                              // was Level + 1.5
            Assert.Equal(Level, Height(-3, -3), 4);
            Assert.Equal(Level + 0.5f * 20, Height(20, 0), 4);                 // beyond the 8 point rim
            // Grid 35 is world x 3, where the slope stood at 20 + 0.5·3 = 21.5.
            Assert.Contains(new Vector3(35, Level + 1.5f, 32), recorder.HeightsBefore);
            Assert.Contains(new Vector3(35, Level, 32), recorder.HeightsAfter);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void HeightMap_Surface_LaysTheGroundAtTheHitPlane()
        {
            HeightMapTerrain map = CreateHeightMap();
            var recorder = new Recorder();
            HeightMapTerrainBrushImpl brush = new HeightMapTerrainSurfaceBrushImpl(new Vector3i(0, 2 * Level, 0), new Vector3(4, 4, 4), BrushShape.Sphere, new Vector3(0, Level + 3, 0), Vector3.up);
            // With strength 0, the test still expects the full plane height at Level + 3.
            brush.DoBrush(map, recorder, 0);

            Assert.Equal(Level + 3, Height(0, 0), 4);
            // (-3, 1) lies about 3.16 m from the centre, inside the sphere's radius of 4.
            Assert.Equal(Level + 3, Height(-3, 1), 4);
            Assert.Equal(Level, Height(20, 0), 4);
            Assert.Contains(new Vector3(32, Level, 32), recorder.HeightsBefore);
            Assert.Contains(new Vector3(32, Level + 3, 32), recorder.HeightsAfter);
            Assert.Empty(EngineLoop.Exceptions);
        }

        // ---- the rules they rest on ----

        [Fact]
        public void Voxel_LockedBoxesAreSkipped_TheRestOfTheReachIsBuilt()
        {
            VoxelTerrain map = CreateVoxel();
            // The box spans x and z from -0.6 to 0.6 m and y from -1 to 3 m.
            AreaLockBoundsData.GetInatance.AddLockAreaBound(new Bounds(new Vector3(0, 1, 0), new Vector3(1.2f, 4, 1.2f)));   // blocks -2..2
            VoxelTerrainBrushImpl brush = new VoxelTerrainBuildBrushImpl(new Vector3i(0, 0, 0), new Vector3(4, 2, 4), BrushShape.Cube, false);
            brush.DoBrush(map, new Recorder { Voxel = map }, 2f, 0);

            // Inside the locked box, so this point keeps the original ground.
            Assert.Equal(Ground, Height(0.25f, 0.25f), 3);
            Assert.Equal(Ground + 2, Height(1.75f, 0.25f), 3);                 // blocks 3 and 4
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void Voxel_HorizontalCube_ReachesHalfItsHeightUpAndDown()
        {
            VoxelTerrain map = CreateVoxel();
            // the level (hit + 2 m) lies over the reach: blocks -2..2 made solid, so the top is half size.y over the brush block
            VoxelTerrainBrushImpl brush = new VoxelTerrainHorizontalBrushImpl(new Vector3i(0, 0, 0), new Vector3(4, 2, 4), BrushShape.Cube, 2, new Vector3(0, Ground, 0));
            brush.DoBrush(map, new Recorder { Voxel = map }, 2f, 0);

            Assert.Equal(Ground + 2 / 2f, Height(0.5f, 0.5f), 3);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Theory]
        [InlineData(Level)]
        [InlineData(250)]
        public void HeightMap_HorizontalRim_BlendsFromTheLowestPointAtAnyHeight(int level)
        {
            // The same slope at two base heights, so the rim blend is checked at both Level and
            // 250.
            HeightMapTerrain map = CreateHeightMap((x, z) => level + 0.5f * x);
            var brush = new HeightMapTerrainHorizontalBrushImpl(new Vector3i(0, 2 * level, 0), new Vector3(4, 4, 4), BrushShape.Cube, level);
            brush.DoBrush(map, new Recorder(), 10f);

            // reach 4 points and a rim of 8: the lowest point at x = -11; x = -6 lies 2 into the rim and rises to the blend
            float lowest = level - 0.5f * 11;
            // Dividing by GaussFalloff(0, 8) makes the weight 1 at the rim's inner edge, which
            // gives the full level there. At level 20, lowest is 14.5, and the point rises from it
            // by that weight times 5.5.
            Assert.Equal(lowest + brush.GaussFalloff(2, 8) / brush.GaussFalloff(0, 8) * (level - lowest), Height(-6, 0), 3);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void HeightMap_DecorationsInTheReachFollowTheGround()
        {
            HeightMapTerrain map = CreateHeightMap();
            string pineId = Application.streamingAssetsPath + "/LocalDecorations/【】【Pine】【tree】【】";
            GameObject pine = null;
            DecorationTemplateMgr.GetInstance().AddTemplateForCore(pineId, (go, r) => pine = go);
            // A bounded wait: the template hands the object over through the callback while frames
            // run. After 2000 frames, pine may still be null.
            for (int i = 0; i < 2000 && pine == null; i++)
            {
                EngineLoop.RunFrame();
                Thread.Sleep(1);
            }
            var down = new DecorationPlaceInfo(new Vector3(1, Level, 0), Vector3.one, Quaternion.identity, Vector3.down, true);
            DecorationObject near = map.AddDecoration(down, pineId, pine);
            // The same place info is reused with only the position moved. x = -10 lies outside the
            // brush's reach.
            down.Position = new Vector3(-10, Level, 0);
            DecorationObject far = map.AddDecoration(down, pineId, pine);
            var recorder = new Recorder();

            HeightMapTerrainBrushImpl brush = new HeightMapTerrainBuildBrushImpl(new Vector3i(0, 2 * Level, 0), new Vector3(4, 4, 4), false, BrushShape.Cube);
            // The cube brush at strength 3 lifts the whole reach by 3, so the decoration at x = 1
            // must end at Level + 3.
            brush.DoBrush(map, recorder, 3f);

            Assert.Equal(Level + 3, near.Object.transform.position.y, 4);
            Assert.Equal(Level, far.Object.transform.position.y, 4);
            // Only the decoration in the reach may be reported, however many times the brush
            // passed it.
            Assert.Equal(new[] { near }, recorder.EffectedDecs.Distinct());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void Voxel_Erosion_DrapesTheRoadOnTheChangedGround()
        {
            VoxelTerrain map = CreateVoxel();
            map.InitRoadManager();
            // A straight road from x = -4 to x = 4 along the ground.
            RoadManager.GetInstance().AddPointToDic(new Vector3(-4, 0, 0), new Vector3(4, 0, 0));
            RoadManager.GetInstance().UpdateRoad();
            MeshFilter road = map.GetComponentInChildren<RoadBuilder>().GetComponent<MeshFilter>();
            // Returns the world y of the first road vertex within 0.01 of x. First throws if no
            // vertex lies there. The lambda captures the variable road, so reassigning road
            // changes what it reads.
            Func<float, float> roadY = x => road.sharedMesh.vertices.Select(v => road.transform.TransformPoint(v)).First(v => Mathf.Abs(v.x - x) < 0.01f).y;
            // Both heights are taken before the brush runs.
            float centre = roadY(0), end = roadY(4);

            Color red = new Color(0.5f, 0, 0, 1);
            VoxelTerrainBrushImpl brush = new VoxelTerrainErosionBrushImpl(new Vector3i(0, 0, 0), new Vector3(4, 4, 4), Vector3.up, Stamp(red, red));
            brush.DoBrush(map, new Recorder { Voxel = map }, 2f, 0);

            // The builder is looked up again after the brush, and roadY reads this new value
            // through the captured variable.
            road = map.GetComponentInChildren<RoadBuilder>().GetComponent<MeshFilter>();
            Assert.Equal(centre + BlockSize, roadY(0), 3);                    // the ground there rose a block
            Assert.Equal(end, roadY(4), 3);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
