/*
 * Tests RoadManager end to end. Each test builds a fresh 64 x 64 terrain through CreateTerrain,
 * adds roads with AddPointToDic or AddNodesToRoad, and meshes them with UpdateRoad. It then checks
 * the road graph from GetRoadPointDic or GetArcLinePointsDic, or the world-space vertices of the
 * RoadBuilder meshes under the map. The helpers turn those vertices into checks: AssertOnGround
 * compares them with ground height plus the lift, AssertAlong with the drawn line at half the
 * width, and Edges gives an order-free listing of the graph. Dispose destroys the terrain and runs
 * a frame, because TerrainMgr and EngineLoop outlive a single test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telnoVik;
using UnityEngine;
using VoxelTerrainCore.Script.Road;
using VoxelTerrainCore.Utils;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // Roads drawn through RoadManager (the prefab "RoadSystem" the road loader gives TerrainMap.InitRoadManager:
    // a width-2 road prefab and two materials), meshed by the telnoVik stand-in and draped 0.3 above the ground.
    public class RoadTests : IDisposable
    {
        const float Width = 2f;     // the road prefab's cross section
        const float Lift = 0.3f;    // RoadManager.CalculateVertices

        /// <summary>
        /// Set by CreateTerrain. MapFiles.SaveAndLoad returns a new map object, so loading tests
        /// assign it here and fetch roads again from RoadManager.GetInstance.
        /// </summary>
        TerrainMap map;
        RoadManager roads;

        /// <summary>
        /// A 64 x 64 terrain with its road manager; the height map's ground rises along x: 16 + x/4.
        /// </summary>
        void CreateTerrain(TerrainType type = TerrainType.HeightMap_Terrain)
        {
            EngineLoop.Reset();
            TerrainMgr.Instance.Init();
            map = TestWorld.Create(type, new Vector3(64, 16, 64), 0);
            // Only a height map gets the slope. A voxel map keeps the ground TestWorld.Create
            // made, which these tests reach only through TryGetHeight.
            if (map is HeightMapTerrain heightMap)
                SetGround(heightMap, x => 16f + x / 4f);
            EngineLoop.RunFrame();
            map.InitRoadManager();
            roads = RoadManager.GetInstance();
        }

        static void SetGround(HeightMapTerrain heightMap, Func<float, float> height)
        {
            // Writes 65 samples per axis, indices 0 to 64, passing each column's index less 32 to
            // height. With 16 + x/4, column 0 gets 16 - 8 = 8, column 32 gets 16 and column 64
            // gets 24. Every z in a column gets the same value, so the ground varies along x only.
            for (int x = 0; x <= 64; x++)
                for (int z = 0; z <= 64; z++)
                    heightMap.HMData.SetHeightMapValue(x, z, height(x - 32));
        }

        public void Dispose()
        {
            // The terrain is destroyed first and a frame follows, so work the loop does at frame
            // end for the destroyed objects is done before the next test builds its own.
            TerrainMgr.Instance.DestroyTerrain(null, true);
            EngineLoop.RunFrame();
        }

        List<MeshFilter> RoadMeshes()
        {
            return map.GetComponentsInChildren<RoadBuilder>().Select(b => b.GetComponent<MeshFilter>()).ToList();
        }

        static List<Vector3> WorldVertices(MeshFilter road)
        {
            // Mesh vertices are local to the road's object. TransformPoint puts them in world
            // space, where terrain heights and the drawn line are given.
            return road.sharedMesh.vertices.Select(v => road.transform.TransformPoint(v)).ToList();
        }

        static List<Vector3> Line(params float[] xz)
        {
            var points = new List<Vector3>();
            // Reads the numbers as x, z pairs at height 0: Line(0, 0, 20, 0) gives (0, 0, 0) and
            // (20, 0, 0). An odd last number is dropped by the i + 1 test.
            for (int i = 0; i + 1 < xz.Length; i += 2)
                points.Add(new Vector3(xz[i], 0f, xz[i + 1]));
            return points;
        }

        void AssertOnGround(IEnumerable<Vector3> vertices)
        {
            foreach (Vector3 v in vertices)
            {
                float ground;
                // TryGetHeight must find ground under each vertex's x, z, so a vertex off the map
                // fails here. The height check then rounds both sides to 3 decimals.
                Assert.True(map.TryGetHeight(new Vector2(v.x, v.z), out ground));
                Assert.Equal(ground + Lift, v.y, 3);
            }
        }

        /// <summary>
        /// Every vertex lies half the width beside one of the segments (mitred corners project a little past its
        /// ends), and both ends of the line are met square.
        /// </summary>
        static void AssertAlong(List<Vector3> vertices, List<Vector3> line)
        {
            foreach (Vector3 v in vertices)
            {
                // Passes if some segment gives the vertex a projection t between -0.1 and 1.1 and
                // a distance of half the width from that segment's line. For segment (20, 0) to
                // (20, 20) and a corner vertex at (21, -1): along is (0, 20), p is (1, -1), t =
                // -20 / 400 = -0.05 and the distance is |1*20 - (-1)*0| / 20 = 1, so it passes.
                // Heights play no part, since XZ drops y.
                Assert.Contains(Enumerable.Range(0, line.Count - 1), i =>
                {
                    Vector2 a = XZ(line[i]), along = XZ(line[i + 1]) - a, p = XZ(v) - a;
                    float t = Vector2.Dot(p, along) / along.sqrMagnitude;
                    return t > -0.1f && t < 1.1f && Mathf.Abs(Mathf.Abs(p.x * along.y - p.y * along.x) / along.magnitude - Width / 2) < 0.001f;
                });
            }
            foreach (Vector3 end in new[] { line[0], line[line.Count - 1] })
                Assert.Equal(2, vertices.Count(v => Mathf.Abs(Vector2.Distance(XZ(v), XZ(end)) - Width / 2) < 0.001f));
        }

        static Vector2 XZ(Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }

        static bool Near(Vector3 v, float x, float z)
        {
            return Mathf.Abs(v.x - x) < 0.001f && Mathf.Abs(v.z - z) < 0.001f;
        }

        [Theory]
        [InlineData(TerrainType.HeightMap_Terrain)]
        [InlineData(TerrainType.Voxel_Terrain)]
        public void PointsAddedMakeOneRoadAlongThemAtTheSectionWidth(TerrainType type)
        {
            CreateTerrain(type);
            // The two segments share (20, 0, 0), so they are expected to join into road 0 alone.
            roads.AddPointToDic(new Vector3(0, 0, 0), new Vector3(20, 0, 0));
            roads.AddPointToDic(new Vector3(20, 0, 0), new Vector3(20, 0, 20));
            roads.UpdateRoad();

            Assert.Equal(new[] { 0 }, roads.GetRoadPointDic().Keys);
            List<Vector3> vertices = WorldVertices(Assert.Single(RoadMeshes()));
            AssertOnGround(vertices);
            AssertAlong(vertices, Line(0, 0, 20, 0, 20, 20));
        }

        [Fact]
        public void NodesAddedMakeARoadThroughThemAndKeepTheArc()
        {
            CreateTerrain();
            List<Vector3> arc = Line(0, 0, 10, 5, 20, 5, 30, 0);
            // The list goes in as one road, and the arc dictionary must keep exactly these four
            // points.
            roads.AddNodesToRoad(arc);
            roads.UpdateRoad();

            Assert.Equal(arc, Assert.Single(roads.GetArcLinePointsDic().Values));
            List<Vector3> vertices = WorldVertices(Assert.Single(RoadMeshes()));
            AssertOnGround(vertices);
            AssertAlong(vertices, arc);
        }

        [Fact]
        public void DeletingARoadRemovesItsMesh()
        {
            CreateTerrain();
            roads.AddPointToDic(new Vector3(0, 0, 0), new Vector3(10, 0, 0));
            roads.AddPointToDic(new Vector3(10, 0, 0), new Vector3(20, 0, 0));
            roads.UpdateRoad();

            var info = new ToAddPointInfo();
            // A point 0.5 beside the second segment selects that segment into info. After deleting
            // it, the remaining mesh should end square at x 10, so its largest x is 10.
            Assert.True(roads.GetLine(new Vector3(15, 0, 0.5f), ref info));
            roads.DelRoad(info);
            roads.UpdateRoad();
            // The frame runs before meshes are read again, so removals completed at frame end are
            // seen.
            EngineLoop.RunFrame();
            Assert.Equal(10f, WorldVertices(Assert.Single(RoadMeshes())).Max(v => v.x), 3);

            // Deleting the other segment must leave no road in the graph and no mesh under the
            // map.
            Assert.True(roads.GetLine(new Vector3(5, 0, -0.5f), ref info));
            roads.DelRoad(info);
            roads.UpdateRoad();
            EngineLoop.RunFrame();
            Assert.Empty(roads.GetRoadPointDic());
            Assert.Empty(RoadMeshes());
        }

        [Fact]
        public void ConnectingToAMainRoadJoinsBothIntoOne()
        {
            CreateTerrain();
            roads.AddNodesToRoad(Line(0, 0, 10, 0, 20, 0));
            // A separate road starting 10 from road 0's end at (20, 0, 0), so UpdateRoad makes two
            // meshes.
            roads.AddPointToDic(new Vector3(20, 0, 10), new Vector3(20, 0, 30));
            roads.UpdateRoad();
            Assert.Equal(2, RoadMeshes().Count);

            // Joining road 1 to road 0 by the street from (20, 0, 0) to (20, 0, 10) is expected to
            // return 0, the id of the road that remains.
            Assert.Equal(0, roads.ConnectMainRoad(0, 1, new Vector3(20, 0, 0), new Vector3(20, 0, 10)));
            roads.UpdateRoad();
            EngineLoop.RunFrame();

            Assert.Equal(new[] { 0 }, roads.GetRoadPointDic().Keys);
            List<Vector3> vertices = WorldVertices(Assert.Single(RoadMeshes()));
            Assert.Equal(0f, vertices.Min(v => v.x), 3);
            Assert.Equal(30f, vertices.Max(v => v.z), 3);
            // Road 0's vertices lie within about 1 of z 0, and road 1 begins at z 10, so a vertex
            // with z between 2 and 8 can only belong to the joining street.
            Assert.Contains(vertices, v => v.z > 2f && v.z < 8f);    // the street joining them
        }

        [Fact]
        public void MaterialIndexPicksFromTheListAndFallsBackToTheFirst()
        {
            CreateTerrain();
            // Index 1 is within the two materials, while 7 is past the list's end, where the later
            // road must fall back to material 0.
            roads.SetCurMatIdex(1);
            roads.AddPointToDic(new Vector3(0, 0, 0), new Vector3(10, 0, 0));
            roads.SetCurMatIdex(7);
            roads.AddPointToDic(new Vector3(0, 0, 20), new Vector3(10, 0, 20));
            roads.UpdateRoad();

            // Sorting by the z of each mesh's first vertex puts the road at z 0 before the one at
            // z 20, whatever order the meshes were made in.
            List<MeshFilter> meshes = RoadMeshes().OrderBy(m => WorldVertices(m)[0].z).ToList();
            Assert.Same(roads._matList[1], Assert.Single(meshes[0].GetComponent<MeshRenderer>().sharedMaterials));
            Assert.Same(roads._matList[0], Assert.Single(meshes[1].GetComponent<MeshRenderer>().sharedMaterials));
        }

        [Fact]
        public void NewRoadsUseTheCurrentPrefab()
        {
            CreateTerrain();
            // The width is changed on a copy, not on the manager's own prefab.
            GameObject wide = UnityEngine.Object.Instantiate(roads._curRoadPrefab);
            wide.GetComponent<RoadBuilder>().CrossSection = new RoadCrossSectionDetails { RoadWidthValue = 6f };
            roads.SetCurPrefab(wide);
            roads.AddPointToDic(new Vector3(0, 0, 0), new Vector3(20, 0, 0));
            roads.UpdateRoad();

            // A road along z 0 drawn 6 wide has each vertex 3 from its centre line, the square
            // ends included, so |z| is 3 for all of them.
            Assert.All(WorldVertices(Assert.Single(RoadMeshes())), v => Assert.Equal(3f, Mathf.Abs(v.z), 3));
        }

        [Fact]
        public void UpdateRoadDrapesTheRoadOnTheChangedGround()
        {
            CreateTerrain();
            roads.AddPointToDic(new Vector3(-10, 0, 0), new Vector3(10, 0, 0));
            roads.UpdateRoad();
            // The slope is reversed: at x 10 the ground goes from 16 + 2.5 = 18.5 to 16 - 5 = 11,
            // so a vertex there must move to 11.3 for AssertOnGround to pass.
            SetGround((HeightMapTerrain)map, x => 16f - x / 2f);  // as a brush changes it, before it calls UpdateRoad
            roads.UpdateRoad();

            List<Vector3> vertices = WorldVertices(Assert.Single(RoadMeshes()));
            AssertOnGround(vertices);
        }

        [Theory]
        [InlineData(TerrainType.HeightMap_Terrain)]
        [InlineData(TerrainType.Voxel_Terrain)]
        public void RoadsSavedWithTheMapLoadBackAsTheSameGraph(TerrainType type)
        {
            CreateTerrain(type);
            roads.AddPointToDic(new Vector3(0, 0, 0), new Vector3(20, 0, 0));
            roads.AddPointToDic(new Vector3(20, 0, 0), new Vector3(20, 0, 20));
            roads.AddPointToDic(new Vector3(20, 0, 20), new Vector3(0, 0, 0));     // closes a loop
            roads.SetCurMatIdex(1);
            roads.AddNodesToRoad(Line(40, 0, 50, 5, 60, 0));
            roads.UpdateRoad();
            // Captured before saving. After loading, the links, their materials, the arc and each
            // vertex must match.
            List<string> edges = Edges(roads.GetRoadPointDic());
            List<Vector3> vertices = RoadMeshes().SelectMany(WorldVertices).ToList();

            map = MapFiles.SaveAndLoad();
            roads = RoadManager.GetInstance();

            Assert.Equal(edges, Edges(roads.GetRoadPointDic()));
            Assert.Equal(Line(40, 0, 50, 5, 60, 0), Assert.Single(roads.GetArcLinePointsDic().Values));
            // Compared as lists, so the reloaded meshes must come back in the same child order,
            // with their vertices in the same order.
            Assert.Equal(vertices, RoadMeshes().SelectMany(WorldVertices).ToList());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void RoadsOnAVoxelMapLoadedInPlayModeLieOnTheGround()
        {
            CreateTerrain(TerrainType.Voxel_Terrain);
            // The sphere brush raises a mound around the origin, so the road from x -8 to 8 runs
            // over uneven voxel ground.
            new VoxelTerrainBuildBrushImpl(VoxelMap.WorldPosToBlockPosFloor(new Vector3(0, 0.25f, 0)), new Vector3(10, 10, 10),
                BrushShape.Sphere, false).DoBrush((VoxelTerrain)map, new DummyActionRecorder(), 6f, 0);     // a mound 4.136 high
            roads.AddPointToDic(new Vector3(-8, 0, 0), new Vector3(8, 0, 0));
            roads.UpdateRoad();

            // RoadMeshes reads from the new map, so the old roads field is not needed after this
            // load.
            map = MapFiles.SaveAndLoad(RuntimeMode.Play);
            AssertOnGround(RoadMeshes().SelectMany(WorldVertices));
            Assert.Empty(EngineLoop.Exceptions);
        }

        // ---- the rules the jobs rest on ----

        [Fact]
        public void ACrossingSplitsTheRoadIntoACrossroads()
        {
            CreateTerrain();
            roads.AddPointToDic(new Vector3(0, 0, 0), new Vector3(20, 0, 0));
            roads.AddPointToDic(new Vector3(10, 0, -10), new Vector3(10, 0, 10));
            roads.UpdateRoad();

            RoadPoint center = FindPoint(roads.GetRoadPointDic()[0], new Vector3(10, 0, 0));
            Assert.NotNull(center);
            // The three linked points plus the parent give four arms, towards (0, 0), (20, 0),
            // (10, -10) and (10, 10).
            Assert.Equal(3, center.linkPoints.Count);        // and its parent: four roads
            List<Vector3> vertices = WorldVertices(Assert.Single(RoadMeshes()));
            Assert.Contains(vertices, v => Near(v, 10, 0));                      // the intersection's centre
            // With half-width 1, the arms' edges at x 9 and 11 and at z -1 and 1 meet at these
            // four points around the centre.
            foreach (Vector2 corner in new[] { new Vector2(9, -1), new Vector2(11, -1), new Vector2(9, 1), new Vector2(11, 1) })
                Assert.Contains(vertices, v => Near(v, corner.x, corner.y));    // where the arms' edges meet
        }

        [Fact]
        public void ASegmentBesideALongRoadStaysItsOwnRoad()
        {
            CreateTerrain();
            var line = new List<Vector3>();
            for (int i = 0; i <= 10; i++)
                line.Add(new Vector3(5 * i, 0, 0));
            roads.AddNodesToRoad(line);
            // 5 away: neither crossing nor within the road width, whatever the number of segments tested before.
            roads.AddPointToDic(new Vector3(27, 0, 5), new Vector3(27, 0, 20));

            Assert.Equal(new[] { 0, 1 }, roads.GetRoadPointDic().Keys);
            // Road 0's 10 segments plus the lone segment give 11 links.
            Assert.Equal(11, Edges(roads.GetRoadPointDic()).Count);
        }

        [Fact]
        public void ASegmentCrossingJustPastANodeJoinsTheRoadsNextSegment()
        {
            CreateTerrain();
            roads.AddNodesToRoad(new List<Vector3> { new Vector3(0, 5, 0), new Vector3(10, 5, 0), new Vector3(30, 5, 0) });   // along a ridge 5 high
            // From the foot on one side to the other: it crosses 0.9 past the node at x 10, within the first
            // segment's half-width lengthening but 5 below, so that segment rejects the crossing; the next one takes it.
            roads.AddPointToDic(new Vector3(10.9f, 0, -10), new Vector3(10.9f, 0, 10));

            Assert.Equal(new[] { 0 }, roads.GetRoadPointDic().Keys);
            // The ridge road is split at x 10.9 into 0 to 10, 10 to 10.9 and 10.9 to 30. The
            // crossing segment is split there into two halves, which adds 2, for 5 links in all.
            Assert.Equal(5, Edges(roads.GetRoadPointDic()).Count);
        }

        [Fact]
        public void ALineFromALongRoadToAShortOneKeepsItsPointsBeforeTheLongRoad()
        {
            CreateTerrain();
            var line = new List<Vector3>();
            for (int i = 0; i <= 10; i++)
                line.Add(new Vector3(5 * i, 0, 0));
            roads.AddNodesToRoad(line);                             // road 0, 11 nodes
            roads.AddNodesToRoad(Line(20, 20, 35, 20));             // road 1, 2 nodes
            // Crosses road 0, then road 1 last: the line is added to road 1, which then joins the longer road 0.
            roads.AddNodesToRoad(Line(27, -10, 27, 0, 27, 10, 27, 20, 27, 30));

            // The line's first point (27, 0, -10), which comes before road 0 is crossed, must
            // still be in the merged road's graph.
            Assert.Equal(new[] { 0 }, roads.GetRoadPointDic().Keys);
            Assert.NotNull(FindPoint(roads.GetRoadPointDic()[0], new Vector3(27, 0, -10)));
        }

        /// <summary>
        /// Depth-first over linkPoints from root, returning the first point whose position equals
        /// the one asked, or null when none does.
        /// </summary>
        static RoadPoint FindPoint(RoadPoint root, Vector3 point)
        {
            if (root.point == point)
                return root;
            return root.linkPoints.Select(p => FindPoint(p, point)).FirstOrDefault(p => p != null);
        }

        static List<string> Edges(Dictionary<int, RoadPoint> graph)
        {
            // The sorted set makes the listing independent of dictionary and traversal order and
            // drops repeats, so two graphs compare equal when their links match.
            var edges = new SortedSet<string>(StringComparer.Ordinal);
            foreach (var road in graph)
                AddEdges(road.Key, road.Value, edges);
            return edges.ToList();
        }

        static void AddEdges(int road, RoadPoint from, SortedSet<string> edges)
        {
            foreach (RoadPoint to in from.linkPoints)
            {
                // The material index is read from the point the link leads to, so a segment's
                // material is part of the listing. The recursion keeps no visited set, so it ends
                // only if no point links back to one above it.
                edges.Add(road + ": " + from.point + " -> " + to.point + " mat " + to._iMatIdex);
                AddEdges(road, to, edges);
            }
        }
    }
}
