/*
 * Drives the grass manager end to end on a live test world. Each test builds a map with Create,
 * loads plant kinds with Load and paints density with Paint. It then reads the manager back
 * through Count, Placed and the before/after snapshots the edit callbacks hand over. The manager
 * singleton and the test world carry state between calls, so Create resets the engine loop before
 * building and Dispose destroys the world after every test. Frames advance only through
 * EngineLoop, and most tests end by asserting that no exception surfaced in those frames. The
 * later tests work on a single area or on the save path directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GPUInstancer;
using UnityEngine;
using VoxelTerrainCore.Utils;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // GPU-instanced grass through GPUInstancerDecManager on the terrain prefab: painting, removing, replacing,
    // brushes, looks, counts, the map's save (Collect/Write/ReadGPUDecInfo) and load, undo, export and the view;
    // then the density rules they rest on. The plants are the shipped local grass and pine folders.
    public class GrassTests : IDisposable
    {
        /// <summary>
        /// Folder of one plant kind under streaming assets; the whole path is the resource guid the
        /// manager is given, and the bundle test reads a file under it.
        /// </summary>
        static readonly string Grass = Application.streamingAssetsPath + "/LocalDecorations/【】【Grass】【grass】【】";
        static readonly string Pine = Application.streamingAssetsPath + "/LocalDecorations/【】【Pine】【tree】【】";
        /// <summary>
        /// Vertices each exported instance adds; the export test multiplies the instance count by
        /// this, so it must match the shipped mesh.
        /// </summary>
        const int GrassVertices = 8;                                // two crossed quads

        // The save side's grass part, reached as the serializers' CollectNormalData/AnalyzeNormalData reach it.
        class GrassData : VoxelMapNormalDataNew
        {
            /// <summary>
            /// Round-trips the collected grass info through the binary writer and reader, so a test
            /// sees what a saved map would load. Collect must run first because Write serializes
            /// what it gathered. The read fills GPUDecInfo from a copy of the stream's bytes, and
            /// that field is returned.
            /// </summary>
            public GPUInstancerDecInfo SaveAndRead()
            {
                CollectGPUInstancerDecInfo();
                var stream = new MemoryStream();
                var bw = new BinaryWriter(stream);
                WriteGPUDecInfo(ref bw);
                ReadGPUDecInfo(new ByteArrayReader(stream.ToArray()));
                return GPUDecInfo;
            }
        }

        /// <summary>
        /// xUnit makes a new instance per test and disposes it afterwards, so every test's world is
        /// torn down before the next Create.
        /// </summary>
        public void Dispose()
        {
            TestWorld.Destroy();
        }

        // A brush's footprint handed to the grass, as every sculpt brush does after its edit.
        class Brush : BrushImpl
        {
            /// <summary>
            /// The base takes the centre at twice the scale as integer coordinates, so (5, 0, 5)
            /// goes in as (10, 0, 10). The radius is used on all three axes.
            /// </summary>
            public Brush(Vector3 centre, float radius) : base(new Vector3i(centre * 2), new Vector3(radius, radius, radius)) { }
        }

        /// <summary>
        /// Fetched on every access, so each helper talks to the same manager the terrain uses.
        /// </summary>
        static GPUInstancerDecManager Grasses { get { return GPUInstancerDecManager.GetInstance(); } }

        /// <summary>
        /// With the defaults the camera starts at (0, 30, 0), ten above the top of a 64 by 20 by 64
        /// map. The last argument is passed through as is.
        /// </summary>
        static TerrainMap Create(TerrainType type, int size = 64, int height = 20)
        {
            EngineLoop.Reset();
            TestWorld.StartWithCamera(new Vector3(0, height + 10, 0));
            return TestWorld.Create(type, new Vector3(size, height, size), 5);
        }

        /// <summary>
        /// Loading is asynchronous. The nullable separates "no answer yet" from "failed", so
        /// RunUntil waits for any answer within its limit of 100, and the second assert then fails
        /// the test on a false one.
        /// </summary>
        static void Load(string resGuid)
        {
            bool? loaded = null;
            Grasses.LoadGPUInstanceDec(resGuid, ok => loaded = ok);
            Assert.True(EngineLoop.RunUntil(() => loaded.HasValue, 100));
            Assert.True(loaded.Value);
        }

        // Paints and returns the callback's (before, after).
        static (GPUInstancerDecInfo, GPUInstancerDecInfo) Paint(string resGuid, List<Vector3> points, byte density, float minScale = 1, float maxScale = 1)
        {
            // Both stay null unless the callback runs before AddDecoration returns. Paint hands
            // them back immediately, so callers rely on a loaded plant answering at once.
            GPUInstancerDecInfo before = null, after = null;
            // Yellow is passed in the dry colour's place and green in the healthy one's; the
            // material test checks _DryColor against yellow.
            Grasses.AddDecoration(resGuid, points, new FRange(minScale, maxScale), Color.yellow, Color.green, density, (ok, msg, b, a) =>
            {
                Assert.True(ok, msg);
                before = b;
                after = a;
            });
            return (before, after);
        }

        static int Count(string resGuid)
        {
            int n;
            // A kind without an entry counts as 0, which is how a fully replaced kind reads.
            return Grasses.GetGPUInstancerDecCountDic().TryGetValue(resGuid, out n) ? n : 0;
        }

        // The instances placed when the areas were last shown.
        static List<Matrix4x4> Placed(string resGuid)
        {
            // Matrices exist only for areas that have been shown. A frame must therefore run after
            // painting before this reflects new density, and areas out of view add nothing.
            return Grasses.DicDecArea.Values.Where(a => a.Guid2DecInfo.ContainsKey(resGuid))
                .SelectMany(a => a.Guid2DecInfo[resGuid].Matrices).ToList();
        }

        static float Ground(float x, float z)
        {
            float h;
            // The assert fails the test for any point where no height is found.
            Assert.True(TerrainMgr.Instance.TryGetHeight(new Vector2(x, z), out h));
            return h;
        }

        /// <summary>
        /// The fourth column of the matrix holds the instance's translation.
        /// </summary>
        static Vector3 Position(Matrix4x4 m) { return m.GetColumn(3); }

        // ---- the jobs ----

        [Theory]
        [InlineData(TerrainType.Voxel_Terrain)]
        [InlineData(TerrainType.HeightMap_Terrain)]
        public void AddDecoration_PaintsTheDensityGiven_InstancesStandOnTheGround(TerrainType type)
        {
            Create(type);
            List<Vector3> points = Grasses.GetEffectWorldPosForSphere(new Vector3(0.3f, 0, -0.2f), 3);
            bool? first = null;
            // The first paint comes before any load, so the callback reports false and the load
            // starts; the test then waits for IsLoadGPUInstanceDec.
            Grasses.AddDecoration(Grass, points, new FRange(1, 1), Color.yellow, Color.green, 5, (ok, msg, b, a) => first = ok);
            Assert.False(first.Value);                                  // not loaded yet: it starts loading
            Assert.True(EngineLoop.RunUntil(() => Grasses.IsLoadGPUInstanceDec(Grass), 100));

            // Density 5 per point, with each instance scaled between 0.5 and 1.5.
            var (before, after) = Paint(Grass, points, 5, 0.5f, 1.5f);
            EngineLoop.RunFrame();

            // Every point holds 5 instances, so a footprint of 29 points would give 145 in the
            // count, in the total and in the placed list.
            Assert.Equal(points.Count * 5, Count(Grass));
            Assert.Equal(points.Count * 5, Grasses.GetDecCount());
            Assert.True(Grasses.CheckExitDecInTerrain(Grass));
            Assert.Equal("GrassMesh", Grasses.GetGetGPUInstancerDecMesh(Grass).name);
            // Nothing was painted before this edit, so every density byte in the before snapshot
            // is zero.
            Assert.All(before.lstGPUInstancerDecDataInfo, d => Assert.All(d.densityMapData.Cast<byte>(), v => Assert.Equal(0, v)));
            Assert.Equal(points.Count * 5, after.lstGPUInstancerDecDataInfo.Sum(d => d.densityMapData.Cast<byte>().Sum(v => v)));
            List<Matrix4x4> placed = Placed(Grass);
            Assert.Equal(points.Count * 5, placed.Count);
            foreach (Matrix4x4 m in placed)
            {
                Vector3 p = Position(m);
                // Height is checked to three decimal places against the ground under the instance.
                Assert.Equal(Ground(p.x, p.z), p.y, 3);
                // Each instance must lie within half a metre on x and z of some painted point,
                // that is, inside that point's metre cell.
                Assert.True(points.Any(q => Mathf.Abs(q.x - p.x) <= 0.5f && Mathf.Abs(q.z - p.z) <= 0.5f));
                Assert.InRange(m.lossyScale.y, 0.5f, 1.5f);
            }
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void RemoveDecoration_OnePlantOrAllPlants_AtThePointsGiven()
        {
            Create(TerrainType.HeightMap_Terrain);
            Load(Grass);
            Load(Pine);
            List<Vector3> all = Grasses.GetEffectWorldPosForSphere(Vector3.zero, 3);
            List<Vector3> middle = Grasses.GetEffectWorldPosForSphere(Vector3.zero, 1);
            List<Vector3> corner = Grasses.GetEffectWorldPosForCube(new Vector3(2, 0, 2), 0.4f);     // (2, 2) only
            Paint(Grass, all, 5);
            Paint(Pine, all, 2);

            GPUInstancerDecInfo before = null, after = null;
            // Only Grass is removed at the middle points; the pine painted there keeps all its
            // density.
            Grasses.RemoveDecoration(Grass, middle, (ok, msg, b, a) => { before = b; after = a; });
            Assert.Equal((all.Count - middle.Count) * 5, Count(Grass));
            Assert.Equal(all.Count * 2, Count(Pine));
            // The snapshots' difference is the removed density: 5 for each middle point.
            Assert.Equal(middle.Count * 5, before.lstGPUInstancerDecDataInfo.Sum(Sum) - after.lstGPUInstancerDecDataInfo.Sum(Sum));

            // No kind is named, so every kind goes at the corner point. The corner lies outside
            // the radius-1 middle, which means Grass loses one more point's 5 and Pine one point's
            // 2.
            Grasses.RemoveDecoration(corner, null);
            Assert.Equal((all.Count - middle.Count - 1) * 5, Count(Grass));
            Assert.Equal((all.Count - 1) * 2, Count(Pine));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ReplaceAllDecoration_MovesEveryPlantOfOneKindToAnother()
        {
            Create(TerrainType.HeightMap_Terrain);
            Load(Grass);
            Load(Pine);
            List<Vector3> left = Grasses.GetEffectWorldPosForCube(new Vector3(-20, 0, 0), 2);
            List<Vector3> right = Grasses.GetEffectWorldPosForCube(new Vector3(20, 0, 0), 2);
            Paint(Grass, left.Concat(right).ToList(), 3);
            Paint(Pine, right, 4);

            GPUInstancerDecInfo after = null;
            // After the replace, each right point holds its 3 grass plus its 4 pine as 7 pine, and
            // each left point holds 3.
            Grasses.ReplaceAllDecoration(Grass, Pine, (ok, msg, b, a) => after = a);

            Assert.False(Grasses.CheckExitDecInTerrain(Grass));
            Assert.Equal(0, Count(Grass));
            Assert.Equal(left.Count * 3 + right.Count * 7, Count(Pine));
            Assert.Equal(Count(Pine), after.lstGPUInstancerDecDataInfo.Where(d => d.strResGuid == Pine).Sum(Sum));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AfterABrush_TheInstancesInItsFootprintStandOnTheNewGround()
        {
            // Every height starts at 20, so the painted instances stand at 20.
            var map = (HeightMapTerrain)Create(TerrainType.HeightMap_Terrain, 64, 20);
            Load(Grass);
            Paint(Grass, Grasses.GetEffectWorldPosForSphere(new Vector3(5, 0, 5), 2), 3);
            EngineLoop.RunFrame();
            // Every height-map value is raised to 26, but the grass has not been told of the
            // change yet.
            for (int x = 0; x < map.GetHeightMapLength(); x++)
                for (int z = 0; z < map.GetHeightMapLength(); z++)
                    map.SetHeightMapValue(x, z, 26);
            EngineLoop.RunFrame();
            Assert.All(Placed(Grass), m => Assert.Equal(20f, Position(m).y, 3));    // not told yet

            // The brush's footprint covers the painted sphere, so every instance in it is
            // re-placed and lands on the new ground at 26.
            new Brush(new Vector3(5, 0, 5), 2).UpdateGPUInstanceDec(BrushShape.Sphere);
            EngineLoop.RunFrame();
            Assert.NotEmpty(Placed(Grass));
            Assert.All(Placed(Grass), m => Assert.Equal(26f, Position(m).y, 3));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void WindColourAndScale_ReachTheMaterialAndTheInstances()
        {
            Create(TerrainType.HeightMap_Terrain);
            Load(Grass);
            Paint(Grass, Grasses.GetEffectWorldPosForSphere(Vector3.zero, 2), 4);
            Material material = Grasses.GetGPUInstancerDecObj(Grass).material;
            Assert.Equal("GPUInstancer/Grass", material.shader.name);
            Assert.Equal(Color.yellow, material.GetColor("_DryColor"));

            // The rotation 45 and strength 0.3 must come back unchanged through GetWindParameter
            // and reach the material's keyword and vector.
            var wind = new Vector4(1, 0, 0.5f, 2);
            Grasses.SetWindParameter(true, wind, 45, 0.3f);
            Grasses.GetWindParameter((on, vector, rotation, strength) =>
            {
                Assert.True(on);
                Assert.Equal(wind, vector);
                Assert.Equal(45f, rotation);
                Assert.Equal(0.3f, strength);
            });
            Assert.True(material.IsKeywordEnabled("_WindWaves_ON"));
            Assert.Equal(wind, material.GetVector("_WindVector"));

            // Setting looks succeeds only for a loaded plant; the unloaded Pine below gets false.
            Assert.True(Grasses.SetDecDryAndHealthyColor(Grass, Color.red, Color.blue));
            Color dry = Color.white, healthy = Color.white;
            Assert.True(Grasses.GetDecDryAndHealthyColor(Grass, ref dry, ref healthy));
            Assert.Equal((Color.red, Color.blue), (dry, healthy));
            Assert.Equal(Color.blue, material.GetColor("_HealthyColor"));

            Assert.True(Grasses.SetDecScale(Grass, new FRange(2, 3)));
            Assert.Equal(new FRange(2, 3), Grasses.GetDecScale(Grass));
            // The new scale range reaches the placed matrices only after a frame.
            EngineLoop.RunFrame();
            Assert.All(Placed(Grass), m => Assert.InRange(m.lossyScale.y, 2f, 3f));
            Assert.False(Grasses.SetDecScale(Pine, new FRange(2, 3)));                  // not loaded
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Theory]
        [InlineData(TerrainType.Voxel_Terrain)]
        [InlineData(TerrainType.HeightMap_Terrain)]
        public void SavedGrass_LoadsBackWithTheMap(TerrainType type)
        {
            Create(type);
            Load(Grass);
            List<Vector3> points = Grasses.GetEffectWorldPosForSphere(new Vector3(-3, 0, 4), 3);
            Paint(Grass, points, 6, 0.8f, 1.2f);
            Grasses.SetDecDryAndHealthyColor(Grass, Color.red, Color.blue);
            Grasses.SetWindParameter(true, new Vector4(1, 2, 3, 4), 30, 0.5f);
            // Keyed by area position with the total density of each area, so after the reload the
            // density must land in the same areas, not just add up to the same count.
            var saved = Grasses.CollectGPUInstancerDecInfo().lstGPUInstancerDecDataInfo.ToDictionary(d => d.areaPos, Sum);

            // The reload is asynchronous, so the test waits until grass is counted again.
            MapFiles.SaveAndLoad();
            Assert.True(EngineLoop.RunUntil(() => Count(Grass) > 0, 100));

            Assert.Equal(points.Count * 6, Count(Grass));
            Assert.Equal(saved, Grasses.CollectGPUInstancerDecInfo().lstGPUInstancerDecDataInfo.ToDictionary(d => d.areaPos, Sum));
            Color dry = Color.white, healthy = Color.white;
            Grasses.GetDecDryAndHealthyColor(Grass, ref dry, ref healthy);
            Assert.Equal((Color.red, Color.blue), (dry, healthy));
            Assert.Equal(new FRange(0.8f, 1.2f), Grasses.GetDecScale(Grass));
            Grasses.GetWindParameter((on, vector, rotation, strength) => Assert.Equal((true, new Vector4(1, 2, 3, 4), 30f, 0.5f), (on, vector, rotation, strength)));
            EngineLoop.RunFrame();
            Assert.Equal(points.Count * 6, Placed(Grass).Count);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ChangeGPUInstancerInfo_UndoesAndRedoesAnEdit()
        {
            Create(TerrainType.HeightMap_Terrain);
            Load(Grass);
            List<Vector3> points = Grasses.GetEffectWorldPosForSphere(Vector3.zero, 2);
            Paint(Grass, points, 2);
            Grasses.SetDecDryAndHealthyColor(Grass, Color.red, Color.red);
            // Three more per point on the same points with scale 2 give 5 per point. The before
            // snapshot holds 2 per point, the red looks and scale (1, 1).
            var (before, after) = Paint(Grass, points, 3, 2, 2);

            // Applying the before snapshot undoes the second paint. Applying the after snapshot
            // below redoes it.
            Grasses.ChangeGPUInstancerInfo(before);
            Assert.Equal(points.Count * 2, Count(Grass));
            Color dry = Color.white, healthy = Color.white;
            Grasses.GetDecDryAndHealthyColor(Grass, ref dry, ref healthy);
            Assert.Equal(Color.red, dry);
            Assert.Equal(new FRange(1, 1), Grasses.GetDecScale(Grass));

            Grasses.ChangeGPUInstancerInfo(after);
            Assert.Equal(points.Count * 5, Count(Grass));
            Assert.Equal(new FRange(2, 2), Grasses.GetDecScale(Grass));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ExportAllGPUGrass_GivesCombinedMeshesOfEveryInstance()
        {
            TerrainMap map = Create(TerrainType.HeightMap_Terrain, 64, 20);
            Load(Grass);
            List<Vector3> points = Grasses.GetEffectWorldPosForSphere(new Vector3(8, 0, 8), 2);
            Paint(Grass, points, 3);

            // Export and a frame run before the meshes are read.
            GameObject exported = map.ExportAllGPUGrass();
            EngineLoop.RunFrame();

            MeshFilter[] meshes = exported.GetComponentsInChildren<MeshFilter>();
            Assert.NotEmpty(meshes);
            // Each instance adds GrassVertices, so 3 per point times 8 gives 24 vertices per
            // painted point.
            Assert.Equal(points.Count * 3 * GrassVertices, meshes.Sum(f => f.sharedMesh.vertexCount));
            // The ground is at 20, so every vertex must lie between the ground and one metre above
            // it.
            Assert.All(meshes.SelectMany(f => f.sharedMesh.vertices), v => Assert.InRange(v.y, 20f, 21f));
            // The export leaves no template parent behind under the map.
            Assert.Null(map.transform.Find("GPUInstanceTemplateParent"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ExportAllGPUGrass_StillsOnlyTheExportedGrass()
        {
            TerrainMap map = Create(TerrainType.HeightMap_Terrain, 64, 20);
            Load(Grass);
            Paint(Grass, Grasses.GetEffectWorldPosForSphere(new Vector3(8, 0, 8), 2), 3);
            Grasses.SetWindParameter(true, new Vector4(1, 0, 0.5f, 2), 45, 0.3f);

            GameObject exported = map.ExportAllGPUGrass();
            EngineLoop.RunFrame();

            // The live material keeps its wind, while every material on the exported renderers has
            // wind turned off.
            Assert.True(Grasses.GetGPUInstancerDecObj(Grass).material.IsKeywordEnabled("_WindWaves_ON"));
            Assert.All(exported.GetComponentsInChildren<MeshRenderer>().SelectMany(r => r.sharedMaterials), m => Assert.False(m.IsKeywordEnabled("_WindWaves_ON")));
        }

        [Fact]
        public void Update_PlacesAndDrawsOnlyTheAreasWithinViewLengthOfTheCamera()
        {
            TerrainMap map = Create(TerrainType.HeightMap_Terrain, 192, 20);
            Load(Grass);
            Load(Pine);
            Paint(Grass, Grasses.GetEffectWorldPosForSphere(new Vector3(5, 0, 5), 2), 2);       // area (0, 0)
            Paint(Pine, Grasses.GetEffectWorldPosForSphere(new Vector3(80, 0, 5), 2), 2);       // area (2, 0)
            // A view length of 1 shows only the camera's area and its neighbours. The camera at x
            // 0 is in area 0, and the pine at x 80 falls in area 2 (80 / 32 = 2.5, rounded down),
            // so the pine is not placed.
            Assert.Equal(1, map.ViewLength);
            EngineLoop.RunFrame();
            Assert.NotEmpty(Placed(Grass));
            Assert.Empty(Placed(Pine));

            // At x 70 the camera is in area 2, which brings the pine's area into view.
            Camera.main.transform.position = new Vector3(70, 30, 0);                           // area (2, 0)
            // Two frames run before the pine's area is placed.
            EngineLoop.RunFrames(2);
            Assert.NotEmpty(Placed(Pine));
            // The total count holds both kinds wherever they are, not just those in view.
            Assert.Equal(Count(Grass) + Count(Pine), Grasses.GetDecCount());
            Assert.Empty(EngineLoop.Exceptions);
        }

        // ---- the rules they rest on ----

        [Fact]
        public void BrushFootprints_AreTheWholeMetresInsideTheSphereOrSquare()
        {
            Create(TerrainType.HeightMap_Terrain);
            // Radius 1 around (0.3, -0.2) keeps the metre points within 1 of the centre: (0, -1)
            // at about 0.85, (0, 0) at 0.36 and (1, 0) at about 0.73. (-1, 0) at 1.3 and (1, -1)
            // at about 1.06 fall outside.
            var sphere = Grasses.GetEffectWorldPosForSphere(new Vector3(0.3f, 0, -0.2f), 1);
            Assert.Equal(new[] { new Vector3(0, 0, -1), new Vector3(0, 0, 0), new Vector3(1, 0, 0) }, sphere.OrderBy(p => p.x).ThenBy(p => p.z));
            // The square of the same size covers nine metre points, a 3 by 3 block.
            Assert.Equal(9, Grasses.GetEffectWorldPosForCube(new Vector3(0.3f, 0, -0.2f), 1).Count);
        }

        [Fact]
        public void APointsPlantsTotalAtMost100_AnAreaHoldsAtMost4Kinds()
        {
            // The area sits at the origin; the second argument is passed through as is.
            var area = new GPUInstancerDecArea(Vector2i.zero, 0);
            var before = new List<GPUInstancerDecDataInfo>();
            var after = new List<GPUInstancerDecDataInfo>();
            // x 31 is the last column of a 32-wide area.
            var point = new List<Vector2i> { new Vector2i(31, 0) };
            // a takes 60 and b gets only the 40 left of the point's 100. Adding a again leaves it
            // at 60 because the point is already full.
            area.AddDecoration("a", point, new FRange(1, 1), 60, ref before, ref after);
            area.AddDecoration("b", point, new FRange(1, 1), 60, ref before, ref after);
            area.AddDecoration("a", point, new FRange(1, 1), 60, ref before, ref after);
            Assert.Equal(60, area.Guid2DecInfo["a"].DensityMap[31, 0]);
            Assert.Equal(40, area.Guid2DecInfo["b"].DensityMap[31, 0]);

            var other = new List<Vector2i> { new Vector2i(0, 0) };
            // Each kind gets 1 at another point, and e is refused as a fifth kind in the area.
            foreach (string kind in new[] { "c", "d", "e" })
                area.AddDecoration(kind, other, new FRange(1, 1), 1, ref before, ref after);
            Assert.Equal(new[] { "a", "b", "c", "d" }, area.GetUseDec().OrderBy(k => k));
            // With d gone the area holds three kinds, so e now fits and d no longer counts.
            area.RemoveDecoration("d", other, ref before, ref after);                         // frees a kind
            area.AddDecoration("e", other, new FRange(1, 1), 1, ref before, ref after);
            Assert.True(area.CheckExitDec("e"));
            Assert.False(area.CheckExitDec("d"));
        }

        [Fact]
        public void WorldPoints_FallIntoAreasOf32Metres_AlsoBelowZero()
        {
            Create(TerrainType.HeightMap_Terrain);
            Load(Grass);
            // Points are floored to metres first. -0.5 becomes -1, which lies in area -1 at cell
            // 31, and 31.9 becomes 31 in area 0, giving (-1, 0) at cell (31, 31). (32, -32) falls
            // at cell (0, 0) of area (1, -1).
            Paint(Grass, new List<Vector3> { new Vector3(-0.5f, 0, 31.9f), new Vector3(32, 0, -32) }, 1);
            Assert.Equal(1, Grasses.DicDecArea[new Vector2i(-1, 0)].Guid2DecInfo[Grass].DensityMap[31, 31]);
            Assert.Equal(1, Grasses.DicDecArea[new Vector2i(1, -1)].Guid2DecInfo[Grass].DensityMap[0, 0]);
        }

        // ---- slips mended ----

        [Fact]
        public void LoadingIntoAManagerThatHasThePlant_TakesTheSavedColoursAndScale()
        {
            TerrainMap map = Create(TerrainType.HeightMap_Terrain);
            Load(Grass);
            // The paint uses scale 3. The snapshot is then given a red dry colour and scale 0.5,
            // which must win over the manager's own values when loaded back.
            Paint(Grass, Grasses.GetEffectWorldPosForSphere(Vector3.zero, 1), 1, 3, 3);
            GPUInstancerDecInfo info = Grasses.CollectGPUInstancerDecInfo();
            info.lstGPUInstancerDecObj[0].DryColor = Color.red;
            info.lstGPUInstancerDecObj[0].scale = new FRange(0.5f, 0.5f);

            // The manager keeps the plant loaded across this reset, so the load below finds it
            // already in.
            map.ResetDecorationt();
            Grasses.LoadGPUInstancerInfo(info);
            Assert.True(EngineLoop.RunUntil(() => Count(Grass) > 0, 100));
            Color dry = Color.white, healthy = Color.white;
            Grasses.GetDecDryAndHealthyColor(Grass, ref dry, ref healthy);
            Assert.Equal(Color.red, dry);
            Assert.Equal(new FRange(0.5f, 0.5f), Grasses.GetDecScale(Grass));
        }

        // Two loads of a server plant in flight (as two paints before it has come); saved looks loaded after the first
        // answer must not be dropped by the second, which finds the plant in. The pause holds the saved load's wait.
        [Fact]
        public void ASecondLoadAnsweringLate_KeepsTheSavedColoursAndScaleForThePlant()
        {
            const string ServerGrass = "6c1e0d2a-0000-4000-8000-000000000011";     // the json guid the grass goes by
            const string ResourceId = "6c1e0d2a-0000-4000-8000-000000000012";
            // A unique temporary folder holds the published bundle and its json, so runs do not
            // share files.
            string folder = Path.Combine(Path.GetTempPath(), "grass-tests-" + Guid.NewGuid().ToString("N"));
            // The bundle bytes come from the shipped grass folder and are published under the
            // resource id.
            TestWorld.Publish(folder, ResourceId, "Grass.assetbundle", File.ReadAllBytes(Grass + "/windows/Grass.assetbundle"));
            Directory.CreateDirectory(Path.Combine(folder, "json"));
            // The json file named for the plant's guid points at the resource id, so asking for
            // the plant leads the loader to the published bundle.
            File.WriteAllText(Path.Combine(folder, "json", ServerGrass + ".json"),
                "{\"TerraDecoration\":{\"data\":{\"name\":\"Grass\",\"uid\":\"" + ResourceId + "\",\"placeType\":\"ground\"}}}");
            try
            {
                using (var server = new NdrServer.ResourceServer(folder))
                {
                    Create(TerrainType.HeightMap_Terrain);
                    // The loader downloads from the local server for the rest of the test.
                    AssetBundleLoader.Instance.SetDownLoadResource(TestWorld.NdrClient(server.Url));
                    GPUInstancerDecInfo info = Grasses.CollectGPUInstancerDecInfo();
                    // The saved entry gives the server plant a red dry colour and scale 0.5.
                    info.lstGPUInstancerDecObj.Add(new GPUInstancerDecObj { resGuid = ServerGrass, DryColor = Color.red, scale = new FRange(0.5f, 0.5f) });
                    int answers = 0;
                    // The first answer starts loading the saved info. The second, arriving later,
                    // finds the plant in and must leave those looks alone.
                    Action<bool> answered = ok =>
                    {
                        if (answers++ == 0)
                            Grasses.LoadGPUInstancerInfo(info);
                    };
                    Time.timeScale = 0;
                    Grasses.LoadGPUInstanceDec(ServerGrass, answered);
                    Grasses.LoadGPUInstanceDec(ServerGrass, answered);
                    // The test waits until both loads have answered and the plant counts as
                    // loaded.
                    TestWorld.RunUntil(() => answers == 2, "the plant did not load");
                    Assert.True(Grasses.IsLoadGPUInstanceDec(ServerGrass));
                    Time.timeScale = 1;
                    // Time runs again, and ten frames let the held-back load of the saved info
                    // finish.
                    EngineLoop.RunFrames(10);

                    Color dry = Color.white, healthy = Color.white;
                    Grasses.GetDecDryAndHealthyColor(ServerGrass, ref dry, ref healthy);
                    Assert.Equal(Color.red, dry);
                    Assert.Equal(new FRange(0.5f, 0.5f), Grasses.GetDecScale(ServerGrass));
                }
            }
            finally
            {
                // The folder is removed even when an assert fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AMapWithoutGrass_StillLoadsItsWind()
        {
            Create(TerrainType.HeightMap_Terrain);
            // Wind is turned on and saved with no grass painted, then turned off, so only the
            // loaded info can turn it back on.
            Grasses.SetWindParameter(true, new Vector4(1, 1, 1, 1), 90, 1);
            GPUInstancerDecInfo info = new GrassData().SaveAndRead();
            Grasses.SetWindParameter(false, Vector4.zero, 0, 0);

            Grasses.LoadGPUInstancerInfo(info);
            // The condition is never true, so exactly the limit of 20 frames runs, giving the load
            // time to finish.
            EngineLoop.RunUntil(() => false, 20);
            Grasses.GetWindParameter((on, vector, rotation, strength) => Assert.Equal((true, 90f), (on, rotation)));
        }

        /// <summary>
        /// Adds up every density byte of one area's map as ints, so the total does not wrap at 255.
        /// </summary>
        static int Sum(GPUInstancerDecDataInfo data)
        {
            return data.densityMapData.Cast<byte>().Sum(v => v);
        }
    }
}
