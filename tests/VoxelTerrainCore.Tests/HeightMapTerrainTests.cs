/*
 * Drives a height-map terrain end to end through the test helpers. Each test places a camera and
 * creates the terrain through the manager. It then edits heights or settings and runs engine
 * frames so that edited or newly visible areas are rebuilt. Finally it reads back heights, area
 * meshes, colliders and texture ids. The constructor and Dispose reset the shared engine loop.
 * Dispose also puts back the static LOD area sizes that some tests shrink and destroys the
 * manager's terrain, so nothing a test sets carries into the next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NdrServer;
using UnityEngine;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // A new height-map terrain: created, streamed by LOD areas around the camera, queried, its grid precision changed,
    // exported, colliders switched; then the mesh and query rules they rest on.
    // CreateHeightMap(size, height): a flat (size+1)² grid, one point a metre, centred on the origin, at `height`.
    public class HeightMapTerrainTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so this reset runs before each one.
        /// </summary>
        public HeightMapTerrainTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            // The area sizes are static fields, so a test that shrinks them would otherwise change
            // the area layout for every later test; they are set back to their constant defaults
            // here.
            HeightMapTerrain.NearAreaSizeByBlock = HeightMapTerrain.NEAR_AREA_SIZE_BY_BLOCK;
            HeightMapTerrain.MidAreaSizeByBlock = HeightMapTerrain.MIDDLE_AREA_SIZE_BY_BLOCK;
            HeightMapTerrain.FarAreaSizeByBlock = HeightMapTerrain.FAR_AREA_SIZE_BY_BLOCK;
            HeightMapTerrain.NoAreaSizeByBlock = HeightMapTerrain.CLIP_AREA_SIZE_BY_BLOCK;
            EngineLoop.Reset();
            // The terrain has to be destroyed, because the manager reuses a live terrain object on
            // the next create, as the second test shows.
            TerrainMgr.Instance.Destory();
        }

        static Transform StartWithCamera(Vector3 position)
        {
            // The transform is returned so that tests can move the camera and stream areas in by
            // running frames.
            return TestWorld.StartWithCamera(position).transform;
        }

        static HeightMapTerrain Create(int size, int height)
        {
            // The vector holds the grid size in x and z and the flat starting height in y; the
            // cast holds because a height-map terrain is asked for.
            return (HeightMapTerrain)TestWorld.Create(TerrainType.HeightMap_Terrain, new Vector3(size, height, size), 2);
        }

        // Every grid point set from its indices, then the edited areas rebuilt by a frame.
        static void Shape(HeightMapTerrain map, Func<int, int, float> height)
        {
            // Indices run over the full grid length, so for a 64 m terrain x and z go from 0 to
            // 64, and index 0 sits at world -32.
            for (int x = 0; x < map.GetHeightMapLength(); x++)
                for (int z = 0; z < map.GetHeightMapLength(); z++)
                    map.SetHeightMapValue(x, z, height(x, z));
            // The edits land in the grid straight away, and meshes are read only after this frame
            // has rebuilt the edited areas.
            EngineLoop.RunFrame();
        }

        // The areas' surface objects by their first grid point ("HeightMapTerrain : x,z").
        static Dictionary<(int, int), GameObject> Areas(TerrainMap map)
        {
            // Keys are area indices, not metres.
            var areas = new Dictionary<(int, int), GameObject>();
            foreach (MeshFilter filter in map.GetComponentsInChildren<MeshFilter>())
            {
                // Only the MeshShowObj children are surface meshes, so skirts and other objects
                // are skipped.
                if (filter.name != "MeshShowObj") continue;
                // The text after the colon in the parent's name is the area's first grid point as
                // "x,z". Dividing it by the 32-step area width gives the key; for example,
                // "320,256" gives (10,8).
                int[] start = filter.transform.parent.name.Split(':')[1].Split(',').Select(int.Parse).ToArray();
                // An object with the same key overwrites an earlier one, so the count is of
                // distinct areas.
                areas[(start[0] / 32, start[1] / 32)] = filter.gameObject;
            }
            return areas;
        }

        static Mesh MeshOf(GameObject go) { return go.GetComponent<MeshFilter>().sharedMesh; }

        /// <summary>
        /// Adds up each triangle's area as projected onto the xz plane. For example, a 32 × 32 m
        /// area gives 1024 whatever its heights or triangle count, so a gap or a missing strip
        /// shows up as a smaller sum.
        /// </summary>
        static float ProjectedArea(Mesh mesh)
        {
            Vector3[] v = mesh.vertices;
            int[] t = mesh.triangles;
            float sum = 0;
            for (int i = 0; i < t.Length; i += 3)
            {
                Vector3 a = v[t[i + 1]] - v[t[i]], b = v[t[i + 2]] - v[t[i]];
                // a.x*b.z - a.z*b.x is the y component of a × b, and half of its absolute value is
                // the projected triangle area whichever way the triangle winds.
                sum += Mathf.Abs(a.x * b.z - a.z * b.x) / 2;
            }
            return sum;
        }

        /// <summary>
        /// A 64 m terrain has 65 points from -32 to 32. Heights are checked at both corners, at the
        /// centre, and at a point between grid points.
        /// </summary>
        [Fact]
        public void CreateTerrain_FlatAtItsHeight_AreasMeshedAndQueried()
        {
            StartWithCamera(new Vector3(0, 40, 0));
            HeightMapTerrain map = Create(64, 20);

            Assert.Same(map, TerrainMap.GetInstance());
            Assert.Equal(65, map.GetHeightMapLength());
            foreach (var xz in new[] { new Vector2(-32, -32), new Vector2(0, 0), new Vector2(13.4f, -7.9f), new Vector2(32, 32) })
            {
                Assert.True(TerrainMgr.Instance.TryGetHeight(xz, out float h));
                Assert.Equal(20f, h, 4);
            }
            // x = 33 lies past the +32 edge, so the query fails and its out value is NaN.
            Assert.False(TerrainMgr.Instance.TryGetHeight(new Vector2(33, 0), out float outside));
            Assert.True(float.IsNaN(outside));
            Assert.True(TerrainMgr.Instance.TryGetMaxHeight(out Vector3 top));
            Assert.Equal(20f, top.y);

            var areas = Areas(map);
            Assert.Equal(4, areas.Count);                               // 64 m in areas of 32 grid steps
            foreach (GameObject area in areas.Values)
            {
                Assert.All(MeshOf(area).vertices, v => Assert.Equal(20f, v.y));
                // Each area spans 32 one-metre steps, so 32 × 32 m projected.
                Assert.Equal(32f * 32f, ProjectedArea(MeshOf(area)), 2);
            }
            // Any exception the engine loop caught during the frames fails the test.
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A second create on the live terrain resizes that same object, and the peak set earlier
        /// does not survive.
        /// </summary>
        [Fact]
        public void CreateTerrain_AgainOnTheLiveTerrain_TakesTheNewSizeAndHeight()
        {
            StartWithCamera(new Vector3(0, 40, 0));
            HeightMapTerrain map = Create(64, 20);
            map.SetHeightMapValue(32, 32, 28);                          // a peak at the origin

            Assert.Same(map, Create(32, 5));                            // the manager reuses the live object
            // 32 m at 1 m gives 33 points.
            Assert.Equal(33, map.GetHeightMapLength());
            Assert.True(TerrainMgr.Instance.TryGetHeight(Vector2.zero, out float h));
            Assert.Equal(5f, h);
            // A 32 m terrain spans -16 to 16, so (20,20) is outside it.
            Assert.False(TerrainMgr.Instance.TryGetHeight(new Vector2(20, 20), out h));
            // 33 points fit in one area, and every vertex takes the new height of 5.
            Assert.All(MeshOf(Areas(map).Values.Single()).vertices, v => Assert.Equal(5f, v.y));
        }

        [Fact]
        public void CreateSimpleTerrainMap_FillAreasPaintTheirHeightBands()
        {
            StartWithCamera(new Vector3(0, 60, 0));
            TerrainMgr.Instance.RealInitResources(TerrainType.HeightMap_Terrain, RuntimeMode.Edit);   // its materials take the textures
            MaterialMgr.Instance.ApplyTextureUnCheckLoaded(11, Vector2.one, Vector2.zero, 0, Color.white);
            MaterialMgr.Instance.ApplyTextureUnCheckLoaded(12, Vector2.one, Vector2.zero, 0, Color.white);
            // The test compares against these indices, not the texture ids 11 and 12, because
            // GetTextureIdByWorldPos returns indices.
            int low = MaterialMgr.Instance.GetTextureIndexByTextureID(11), high = MaterialMgr.Instance.GetTextureIndexByTextureID(12);

            // The fill areas split TerraSize.y into bands by nEndPercent: 50% of 40 m closes the
            // first band at 20 m, and 100% closes the second at 40 m.
            var map = (HeightMapTerrain)TerrainMgr.Instance.CreateSimpleTerrainMap(new TerraSetInfo
            {
                TerraSize = new Vector3(64, 40, 64),
                terrainType = TerrainType.HeightMap_Terrain,
                m_lFillAreaList = new List<FillAreaInfo>
                {
                    new FillAreaInfo { uTexId = 11, nEndPercent = 50 },     // 0..20 m
                    new FillAreaInfo { uTexId = 12, nEndPercent = 100 },    // 20..40 m
                },
            });
            EngineLoop.RunFrame();

            Assert.True(map.TryGetHeight(new Vector2(5, 5), out float h));
            // The simple map starts flat at TerraSize.y, which is 40 m.
            Assert.Equal(40f, h);
            int texId = -1;
            Assert.True(map.GetTextureIdByWorldPos(new Vector3(5, 0, 5), ref texId));
            Assert.Equal(high, texId);                                  // flat at the top band's height

            map.SetHeightMapValue(10, 10, 8);                           // world (-22, -22)
            // Grid (20,20) is world (-12,-12), raised to 30 m, inside the upper band.
            map.SetHeightMapValue(20, 20, 30);
            map.GetTextureIdByWorldPos(new Vector3(-22, 0, -22), ref texId);
            // 8 m lies in the 0–20 m band, so the point is painted with the lower texture.
            Assert.Equal(low, texId);
            map.GetTextureIdByWorldPos(new Vector3(-12, 0, -12), ref texId);
            Assert.Equal(high, texId);
        }

        [Fact]
        public void Update_StreamsAreasAroundTheCamera_AtTheirLodSteps_Stitched_WithSkirtsAndNearColliders()
        {
            HeightMapTerrain.NearAreaSizeByBlock = 64;                  // ±1 area near, ±2 mid, ±3 far, cleared at ±4
            HeightMapTerrain.MidAreaSizeByBlock = 128;
            HeightMapTerrain.FarAreaSizeByBlock = 192;
            HeightMapTerrain.NoAreaSizeByBlock = 256;
            Transform camera = StartWithCamera(new Vector3(0, 40, 0));
            // Grid index 256 at the origin divided by 32 gives area 8 on each axis.
            HeightMapTerrain map = Create(512, 20);                    // 16 × 16 areas, camera over area (8,8)

            var areas = Areas(map);
            // Areas within ±3 of (8,8) are made, a 7 × 7 block, and nothing past the far size.
            Assert.Equal(49, areas.Count);
            Assert.All(areas.Keys, a => Assert.True(a.Item1 >= 5 && a.Item1 <= 11 && a.Item2 >= 5 && a.Item2 <= 11));
            // Area (9,8) is one area from the camera (near), (10,8) two (mid) and (11,8) three
            // (far), and each coarser LOD step must leave fewer vertices.
            int near = MeshOf(areas[(9, 8)]).vertexCount, mid = MeshOf(areas[(10, 8)]).vertexCount, far = MeshOf(areas[(11, 8)]).vertexCount;
            Assert.True(near > mid && mid > far, $"{near} {mid} {far}");
            // Only near areas get a MeshCollider; the mid one has none at all.
            Assert.NotNull(areas[(9, 8)].GetComponent<MeshCollider>().sharedMesh);
            Assert.Null(areas[(10, 8)].GetComponent<MeshCollider>());

            // A shared border has the same points on both sides, whatever the two LODs.
            foreach (var (a, b, x) in new[] { ((9, 8), (10, 8), 64f), ((10, 8), (11, 8), 96f) })
            {
                // Area (10,8) starts at grid 320, which is world 64, and (11,8) at world 96. The z
                // values on that shared x line must match on both sides, so a finer mesh adds no
                // border points that its coarser neighbour lacks.
                var zsA = MeshOf(areas[a]).vertices.Where(v => v.x == x).Select(v => v.z).Distinct().OrderBy(z => z);
                var zsB = MeshOf(areas[b]).vertices.Where(v => v.x == x).Select(v => v.z).Distinct().OrderBy(z => z);
                Assert.Equal(zsA, zsB);
            }
            // Area 11 is not on the terrain's outer edge, so it has no skirt.
            Assert.Null(areas[(11, 8)].transform.parent.Find("EdgeTerrain"));

            for (int step = 1; step <= 7; step++)                      // fly to the edge, an area a frame
            {
                // Each frame moves the camera 32 m, one area. After seven frames it is at x = 224,
                // over area 15, the last column.
                camera.position = new Vector3(step * 32, 40, 0);
                EngineLoop.RunFrame();
            }
            areas = Areas(map);
            // Around area 15 the ±3 window holds x areas 12 to 15, four columns by the same seven
            // rows in z.
            Assert.Equal(4 * 7, areas.Count);
            Assert.All(areas.Keys, a => Assert.True(a.Item1 >= 12 && a.Item2 >= 5 && a.Item2 <= 11));
            // Skirts hang from the terrain's outer edges, half a metre below its lowest point.
            Transform skirt = areas[(15, 8)].transform.parent.Find("EdgeTerrain");
            Assert.Equal(-0.5f, skirt.GetComponent<MeshFilter>().sharedMesh.vertices.Min(v => v.y));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ChangePrecision_ResamplesTheGrid_HeightsKept()
        {
            StartWithCamera(new Vector3(0, 60, 0));
            HeightMapTerrain map = Create(64, 20);
            Shape(map, (x, z) => 20 + 0.5f * x);                       // a slope of 0.5 along x
            // At 1 m spacing the grid index x is world x + 32, so this is the same slope in world
            // terms, running from 20 at -32 to 52 at 32.
            Func<float, float> expected = worldX => 20 + 0.5f * (worldX + 32);
            var points = new[] { new Vector2(-32, 0), new Vector2(-3.3f, 7.1f), new Vector2(10f, -20.5f), new Vector2(32, 32) };
            // Control index (10,12) is world (-22,-20) on the 1 m grid, and the texture painted
            // there must survive resampling.
            map.SetControlValue(10, 12, 5, 1);                          // texture 5 painted at (-22, -20)

            Assert.True(map.ChangePrecision(1));                       // level 1: a point every 2 m
            // Two frames are run before any area mesh is read.
            EngineLoop.RunFrames(2);
            Assert.Equal(2f, map.GetCurPrecison());
            // 64 m at 2 m spacing is 32 steps, so 33 points.
            Assert.Equal(33, map.GetHeightMapLength());
            int texId = -1;
            map.GetTextureIdByWorldPos(new Vector3(-22, 0, -20), ref texId);
            Assert.Equal(5, texId);
            foreach (Vector2 p in points)
            {
                Assert.True(TerrainMgr.Instance.TryGetHeight(p, out float h));
                // A linear slope resamples exactly, so heights between the new grid points still
                // match the plane to two decimals.
                Assert.Equal(expected(p.x), h, 2);
            }
            Mesh mesh = MeshOf(Areas(map).Values.Single());             // 33 points: one area
            // The x values must be exactly -32, -30, …, 32, 33 of them, on the 2 m spacing.
            Assert.Equal(Enumerable.Range(0, 33).Select(i => -32f + 2 * i), mesh.vertices.Select(v => v.x).Distinct().OrderBy(x => x));
            Assert.All(mesh.vertices, v => Assert.Equal(expected(v.x), v.y, 3));
            Assert.True(TerrainMgr.Instance.TryGetMaxHeight(out Vector3 top));
            // The slope rises along x, so the highest point is on the x = 32 edge, at 20 + 0.5 ×
            // 64 = 52.
            Assert.Equal(32f, top.x);
            Assert.Equal(expected(32), top.y);

            Assert.True(map.ChangePrecision(0));                       // back to the 1 m grid it was made with
            EngineLoop.RunFrame();
            // Going back to level 0 restores 65 points and four areas, and the slope is still read
            // back between grid points.
            Assert.Equal(65, map.GetHeightMapLength());
            Assert.Equal(4, Areas(map).Count);
            TerrainMgr.Instance.TryGetHeight(new Vector2(-3.3f, 7.1f), out float back);
            Assert.Equal(expected(-3.3f), back, 2);
            // Level 4 is refused and the call returns false.
            Assert.False(map.ChangePrecision(4));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ExportStaticTerrain_GivesMeshesWithCollidersAndCopiedMaterials()
        {
            StartWithCamera(new Vector3(0, 40, 0));
            HeightMapTerrain map = Create(64, 20);
            List<Mesh> meshes = null;
            List<Material> materials = null;
            Texture2D normal = null;

            // All three out values start null and are filled by the call.
            GameObject root = map.ExportStaticTerrain(ref meshes, ref materials, ref normal);

            Assert.Equal("HeightMapTerrain", root.name);
            Assert.Same(MaterialMgr.Instance.defaultNormal, normal);
            // The export gives its own materials: one for the main surface and one for the edge.
            Assert.Equal(new[] { "heightMapTerrain_mainMat0", "heightMapTerrain_edgeMat" }, materials.Select(m => m.name));
            Mesh surface = meshes[0];                                   // one area of up to 245 points covers 65
            // A single mesh covers the whole 64 × 64 m, which is four areas' worth of 1024 each.
            Assert.Equal(32f * 32f * 4, ProjectedArea(surface), 1);
            Assert.All(surface.vertices, v => Assert.Equal(20f, v.y));
            Assert.Contains(meshes, m => m.name.StartsWith("edgeMesh_"));
            MeshCollider collider = root.GetComponentsInChildren<MeshCollider>().First(c => c.name == "MeshShowObj");
            // The exported surface collider uses the same mesh object that is returned in the
            // list.
            Assert.Same(surface, collider.sharedMesh);
            Assert.Equal(4, Areas(map).Count);                          // the live terrain keeps its own areas
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void SetUseAllCollider_ReachesTheAreasThatExist()
        {
            HeightMapTerrain.NearAreaSizeByBlock = 64;
            HeightMapTerrain.MidAreaSizeByBlock = 128;
            HeightMapTerrain.FarAreaSizeByBlock = 192;
            HeightMapTerrain.NoAreaSizeByBlock = 256;
            StartWithCamera(new Vector3(0, 40, 0));
            HeightMapTerrain map = Create(256, 20);                    // 8 × 8 areas, camera over area (4,4)
            Func<int> withCollider = () => Areas(map).Values.Count(a => a.GetComponent<MeshCollider>() != null);
            Assert.Equal(49, Areas(map).Count);
            Assert.Equal(9, withCollider());                           // the near ones

            // Switching it on gives every existing area a collider with a mesh at once, before any
            // frame is run.
            TerrainMgr.Instance.SetUseAllCollider(true);
            Assert.Equal(49, withCollider());
            Assert.All(Areas(map).Values, a => Assert.NotNull(a.GetComponent<MeshCollider>().sharedMesh));

            // Switching it off needs a frame before only the 3 × 3 near areas keep their
            // colliders.
            TerrainMgr.Instance.SetUseAllCollider(false);
            EngineLoop.RunFrame();
            Assert.Equal(9, withCollider());
        }

        [Fact]
        public void SetHeightMapValue_WhereNoAreaIsMadeYet_OrOnTheOuterRow_IsShown()
        {
            HeightMapTerrain.NearAreaSizeByBlock = 64;
            HeightMapTerrain.MidAreaSizeByBlock = 128;
            HeightMapTerrain.FarAreaSizeByBlock = 192;
            HeightMapTerrain.NoAreaSizeByBlock = 256;
            Transform camera = StartWithCamera(new Vector3(0, 40, 0));
            HeightMapTerrain map = Create(512, 20);                    // areas (5..11)² made around the camera's (8,8)

            Assert.True(map.SetHeightMapValue(10, 10, 30));           // in area (0,0), not made yet
            Assert.True(map.SetHeightMapValue(512, 260, 35));         // the outer row, in area (15,8)
            // Grid (10,10) is world (-246,-246). With the camera at (-240,-240), over area (0,0),
            // one frame makes that area with the stored edit already in it.
            camera.position = new Vector3(-240, 40, -240);
            EngineLoop.RunFrame();
            Assert.Contains(MeshOf(Areas(map)[(0, 0)]).vertices, v => v.x == -246 && v.z == -246 && v.y == 30);
            camera.position = new Vector3(240, 40, 0);
            EngineLoop.RunFrame();
            // Grid (512,260) is world (256,4), on the +x edge. 260 / 32 gives area 8 in z, and 512
            // is the last row of area 15.
            Assert.Contains(MeshOf(Areas(map)[(15, 8)]).vertices, v => v.x == 256 && v.z == 4 && v.y == 35);
            map.SetHeightMapValue(512, 260, 25);                      // the area is shown now
            EngineLoop.RunFrame();
            Assert.Contains(MeshOf(Areas(map)[(15, 8)]).vertices, v => v.x == 256 && v.z == 4 && v.y == 25);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void SetUseAllCollider_OrReplaceTexture_BeforeAnyHeightMap_DoNothing()
        {
            StartWithCamera(new Vector3(0, 40, 0));
            // The resources are made without any height map, so neither call below has an area to
            // act on.
            GameObject terrain = TerrainMgr.Instance.RealInitResources(TerrainType.HeightMap_Terrain, RuntimeMode.Edit);
            HeightMapTerrain map = terrain.GetComponent<HeightMapTerrain>();

            TerrainMgr.Instance.SetUseAllCollider(true);
            // The flag is still recorded even though there is no grid yet.
            Assert.True(map.IsUseAllCollider);

            // Grass, in use, replaced by a texture the resource server names.
            string folder = Path.Combine(Path.GetTempPath(), "hmap-tests-" + Guid.NewGuid().ToString("N"));
            const string sand = "7d2f4e3b-0000-4000-8000-000000000001";
            Directory.CreateDirectory(Path.Combine(folder, "json"));
            // The server reads a texture's description from json/<guid>.json in its folder.
            File.WriteAllText(Path.Combine(folder, "json", sand + ".json"), "{\"TerraTexture\":{\"data\":{\"name\":\"Sand\",\"uid\":\"" + sand + "\"}}}");
            using (var server = new ResourceServer(folder))
            {
                AssetBundleLoader.Instance.SetDownLoadResource(TestWorld.NdrClient(server.Url));
                List<uint> grass = null;
                // grass[0] is read on the very next line, so this callback has to have run by the
                // time the call returns.
                TextureManager.Instance.GetLocalListTextureID("Ground", ids => grass = ids);
                MaterialMgr.Instance.ApplyTextureByID(grass[0]);
                bool? replaced = null;
                map.ReplaceTexture(TextureManager.Instance.GetTextureJsonGuid(grass[0]), sand, ok => replaced = ok);
                // Frames are run until the replace callback fires; the message is the failure text
                // if it never does.
                TestWorld.RunUntil(() => replaced.HasValue, "not replaced");
                Assert.True(replaced.Value);
            }
            // The folder is removed only after the server has been disposed.
            Directory.Delete(folder, true);
            Assert.Empty(Areas(map));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void Queries_OnASlope_FollowItsPlane()
        {
            StartWithCamera(new Vector3(0, 60, 0));
            HeightMapTerrain map = Create(64, 20);
            Shape(map, (x, z) => 20 + 0.25f * x + 0.5f * z);
            // Grid indices converted to world coordinates, as in the slope of the precision test.
            Func<float, float, float> plane = (x, z) => 20 + 0.25f * (x + 32) + 0.5f * (z + 32);

            foreach (var p in new[] { new Vector3(-31.5f, 0, 12.25f), new Vector3(7.3f, 0, -2.9f), new Vector3(0, 0, 0) })
            {
                Vector3 v = p;
                // CalculateVertices sets v.y from the surface at v's x and z, and returns false
                // outside the terrain, as at x = 40.
                Assert.True(map.CalculateVertices(ref v));
                Assert.Equal(plane(p.x, p.z), v.y, 3);
            }
            Vector3 outside = new Vector3(40, 0, 0);
            Assert.False(map.CalculateVertices(ref outside));
            Assert.True(TerrainMgr.Instance.TryGetMaxHeight(out Vector3 top));
            // Both slopes are positive, so the top is the (32,32) corner at 20 + 16 + 32 = 68.
            Assert.Equal(new Vector3(32, plane(32, 32), 32), top);

            // x and z are clamped to the ±32 square while y passes through unchanged.
            Assert.Equal(new Vector3(32, 5, -32), map.TransPosInTerrain(new Vector3(100, 5, -100)));
            // UV is ((x + 32) / 64, (z + 32) / 64), so x = 0 gives 0.5 and z = -16 gives 0.25.
            Assert.Equal(new Vector2(0.5f, 0.25f), map.TryGetUVInHeightMap(new Vector3(0, 0, -16)));
            Assert.True(map.CheckBoundXZInTerrain(new Bounds(Vector3.zero, new Vector3(64, 1, 64))));
            // A 64 m box fits exactly, while 66 m in x reaches 1 m past each side.
            Assert.False(map.CheckBoundXZInTerrain(new Bounds(Vector3.zero, new Vector3(66, 1, 10))));
            Assert.True(map.IsOutOfXZRange(new Vector3i(33, 0, 0)));
            Assert.Equal(-1, map.CompareXRangeWith(-32));
            Assert.Equal(0, map.CompareZRangeWith(31));
            int texId = -2;
            Assert.True(map.GetTextureIdByWorldPos(new Vector3(3, 0, 3), ref texId));
            // An unpainted map reports the first texture in its list.
            Assert.Equal(map.GetAllTexList()[0], texId);

            Vector3i hit = new Vector3i(14, 0, -6);                    // in blocks of 0.5 m: a grid point
            map.GrooveAngle = 35;                                       // the slope is 29.2°
            // (14,-6) in 0.5 m blocks is world (7,-3). The gradient is √(0.25² + 0.5²) ≈ 0.559,
            // whose arctangent is 29.2°, so only the 25° limit flags a groove.
            Assert.False(map.CheckIsGroove(Vector3.zero, ref hit));
            map.GrooveAngle = 25;
            Assert.True(map.CheckIsGroove(Vector3.zero, ref hit));
        }

        // ---- The rules they rest on ----

        [Fact]
        public void AreaMesh_CoversItsWholeArea_WhenTheLodStepDoesNotDivideIt()
        {
            StartWithCamera(new Vector3(0, 40, 0));
            Create(38, 20);                                             // 39 points: the second area is 7 points wide
            var heights = new float[39, 39];
            var normals = new Vector3[39, 39];
            for (int i = 0; i < 39; i++) for (int j = 0; j < 39; j++) normals[i, j] = Vector3.up;
            // The creator is used on its own, on a flat zero grid with upward normals and one
            // material.
            HeightMapMeshCreator creator = HeightMapMeshCreator.GetInstance();
            creator.Init(heights, normals, new List<Material> { new Material(Shader.Find("Standard")) }, 0, 0, 0, 1);

            foreach (LodType lod in new[] { LodType.Lod0, LodType.Lod1, LodType.Lod2 })
            {
                var meshes = new List<Mesh>();
                float complex = 0;
                // At every LOD the mesh must still span 6 × 32 m, even when the LOD step does not
                // divide the 6 steps that are left.
                creator.Create(32, 0, 33, false, lod, ref meshes, ref complex, lod, lod, lod, lod);
                Assert.Equal(6f * 32f, ProjectedArea(meshes[0]), 2);
            }
        }

        [Fact]
        public void HighestPoint_FollowsLoweringAndPrecisionChanges()
        {
            StartWithCamera(new Vector3(0, 60, 0));
            HeightMapTerrain map = Create(64, 20);
            map.SetHeightMapValue(40, 40, 50);
            map.SetHeightMapValue(11, 21, 35);
            // Lowering the peak must move the maximum to the next highest point rather than keep
            // the old one.
            map.SetHeightMapValue(40, 40, 10);                          // the peak dug below the second one
            Assert.True(map.TryGetMaxHeight(out Vector3 top));
            // Grid (11,21) is world (-21,-11).
            Assert.Equal(new Vector3(11 - 32, 35, 21 - 32), top);

            Assert.True(map.ChangePrecision(1));                       // the odd point is not on the 2 m grid
            map.TryGetMaxHeight(out top);
            // With the odd point gone, only the flat 20 m is left as the top.
            Assert.Equal(20f, top.y);
            // The reported top still lies within the terrain.
            Assert.True(map.CheckBoundXZInTerrain(new Bounds(top, Vector3.zero)));
        }

        [Fact]
        public void AfterAPrecisionChange_NormalsAndBrushVerticesUseTheNewGridSpacing()
        {
            StartWithCamera(new Vector3(0, 60, 0));
            HeightMapTerrain map = Create(64, 20);
            Shape(map, (x, z) => 20 + 0.5f * x);                       // 26.6°
            Assert.True(map.ChangePrecision(1));

            Vector3i hit = new Vector3i(8, 0, 8);                      // (4, 4) m: a point of the 2 m grid
            map.GrooveAngle = 35;
            // Points 2 m apart differ by 1 m, giving 26.6°. Dividing by the old 1 m spacing would
            // give 45°, above 35, so these two limits test which spacing is used.
            Assert.False(map.CheckIsGroove(Vector3.zero, ref hit));
            map.GrooveAngle = 20;
            Assert.True(map.CheckIsGroove(Vector3.zero, ref hit));

            // A cube of size 2 around (4,4) must return vertices on the 2 m grid only, at x = 2, 4
            // and 6.
            List<Vector3> vertices = map.GetVertices(BrushShape.Cube, new Vector3(4, 0, 4), new Vector3(2, 2, 2));
            Assert.Equal(new[] { 2f, 4f, 6f }, vertices.Select(v => v.x).Distinct().OrderBy(x => x));
            Assert.All(vertices, v => Assert.Equal(20 + 0.5f * (v.x + 32), v.y, 3));
        }

        [Fact]
        public void LinearHeights_WithTheLevelCheckAndALevelBelowTheTerrain_AreTheHeights()
        {
            StartWithCamera(new Vector3(0, 60, 0));
            HeightMapTerrain map = Create(64, 20);
            Shape(map, (x, z) => 10 + x);
            // With the level check on and a level of -5 below the terrain, the heights must come
            // back as stored, with nothing offset.
            float[] heights = map.GetHeightMapDataToLinearArray(true, -5);   // the terrain starts at y 0
            int n = map.GetHeightMapLength();
            Assert.Equal(n * n, heights.Length);
            for (int i = 0; i < heights.Length; i++)
                Assert.Equal(10 + i % n, heights[i]);                         // x-row first, not -5 - 10
        }
    }
}
