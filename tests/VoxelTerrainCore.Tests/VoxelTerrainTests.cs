using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // A new voxel terrain built, streamed and queried; then the chunk store and mesher rules it rests on.
    public class VoxelTerrainTests : IDisposable
    {
        // TerrainMgr.CreateVoxelTerrain: blocks of 0.5, 8 solid blocks centred on block -4, so block 0 is the top
        // solid one; the surface lies where the iso value crosses 0, half way (-1 to 1) to the empty block above.
        const float BlockSize = 0.5f;
        static readonly float Ground = (-4 + 8 / 2 + 0.5f) * BlockSize;

        public VoxelTerrainTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            TerrainMgr.Instance.Destory();
        }

        static Transform StartWithCamera(Vector3 position)
        {
            return TestWorld.StartWithCamera(position).transform;
        }

        static TerrainMap CreateVoxel(int size)
        {
            return TestWorld.Create(TerrainType.Voxel_Terrain, new Vector3(size, 16, size), 0);
        }

        [Fact]
        public void NewTerrain_GroundIsAtTheHeightItWasCreatedWith_InEditAndPlayMode()
        {
            StartWithCamera(new Vector3(0, 36, 0));
            TerrainMap map = CreateVoxel(32);                       // 32 m centred on 0
            EngineLoop.RunFrames(5);

            Assert.True(TerrainMgr.Instance.TryGetHeight(new Vector2(0, 0), out float h));
            Assert.Equal(Ground, h, 3);
            Assert.True(TerrainMgr.Instance.TryGetHeight(new Vector2(-9.3f, 6.1f), out h));
            Assert.Equal(Ground, h, 3);
            Assert.False(TerrainMgr.Instance.TryGetHeight(new Vector2(20, 0), out _));
            Assert.False(TerrainMgr.Instance.TryGetMaxHeight(out _));          // edit mode has no answer

            map.SetMapRunTimeMode(RuntimeMode.Play);                           // from the chunk mesh data now
            Assert.True(TerrainMgr.Instance.TryGetHeight(new Vector2(3, 3), out h));
            Assert.Equal(Ground, h, 3);
            Assert.True(TerrainMgr.Instance.TryGetMaxHeight(out Vector3 top));
            Assert.Equal(Ground, top.y, 3);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void StreamedTerrain_ChunksAroundTheCamera_FarMeshesBeyond()
        {
            Transform camera = StartWithCamera(new Vector3(0, 36, 0));
            // 264 m > the 256 m shown in edit mode: chunk columns -33..32, those in [-32, 32) shown
            TerrainMap map = CreateVoxel(264);
            EngineLoop.RunFrames(3);
            Transform far = map.transform.Find("FarMesh");
            Assert.NotNull(far);
            // 16 m rectangles -9..8 per axis, less the 16 x 16 wholly inside the shown area
            Assert.Equal(18 * 18 - 16 * 16, far.childCount);

            var outside = new Vector2(130, 0);                                 // column 32
            Assert.False(TerrainMgr.Instance.TryGetHeight(outside, out _));    // far meshes have no colliders
            TerrainMgr.Instance.SetUseAllCollider(true);
            Assert.True(TerrainMgr.Instance.TryGetHeight(outside, out float h));
            Assert.Equal(Ground, h, 3);
            TerrainMgr.Instance.SetUseAllCollider(false);
            EngineLoop.RunFrame();                                             // the old ones go at the frame's end
            Assert.False(TerrainMgr.Instance.TryGetHeight(outside, out _));

            camera.position = new Vector3(40, 36, 0);                          // the shown area follows
            Assert.True(EngineLoop.RunUntil(() => TerrainMgr.Instance.TryGetHeight(outside, out h), 600));
            Assert.Equal(Ground, h, 3);
            Assert.False(TerrainMgr.Instance.TryGetHeight(new Vector2(-125, 0), out _));
            Assert.Empty(EngineLoop.Exceptions);
        }

        // The merged meshes of area (0, 0), chunk columns 0..15: merged again only once its shown chunks are built.
        static int AreaTriangles(TerrainMap map)
        {
            Transform area = map.transform.Find("VoxelMap/Combined Object: + (0, 0)");
            return area == null ? 0 : area.GetComponentsInChildren<MeshFilter>().Sum(f => f.sharedMesh.triangles.Length / 3);
        }

        [Fact]
        public void StreamedTerrain_ColumnsThatComeBack_ShowWhatTheyShowedAtCreation()
        {
            Transform camera = StartWithCamera(new Vector3(0, 30, 0));
            TerrainMap map = CreateVoxel(264);
            Assert.True(EngineLoop.RunUntil(() => AreaTriangles(map) > 0, 100));
            int created = AreaTriangles(map);

            camera.position = new Vector3(300, 30, 300);                       // off the map: every column leaves
            Assert.True(EngineLoop.RunUntil(() => AreaTriangles(map) == 0, 100));
            camera.position = new Vector3(0, 30, 0);                           // and comes back, built by the queue
            Assert.True(EngineLoop.RunUntil(() => AreaTriangles(map) > 0, 600));
            Assert.Equal(created, AreaTriangles(map));
            Assert.Null(map.transform.Find("VoxelMap/Chunk: (2, -1, 2)"));     // nothing under the ground
            Assert.Empty(EngineLoop.Exceptions);
        }

        // A hand-made map: chunk columns -2..1, ground from block -8 to block 0.
        static VoxelMap Map(bool fullSurface)
        {
            TerrainMgr.Instance.Init();
            Data.GetInstance().Clear();
            ChunkBuilder.GetInstance().Clear();
            VoxelMap.InitByBlockSize(BlockSize);
            var map = new VoxelMap(new GameObject("map").transform);
            map.SetDefalutRange(new Vector3i(-2, -1, -2), new Vector3i(1, 0, 1), new Vector3i(-16, -8, -16), new Vector3i(15, 0, 15), fullSurface);
            return map;
        }

        static List<Vector3> Sorted(IEnumerable<Vector3> vertices)
        {
            return vertices.OrderBy(v => v.x).ThenBy(v => v.y).ThenBy(v => v.z).ToList();
        }

        [Fact]
        public void FlatFill_GivesAFlatSurfaceFacingUp_AndAChunkWithoutSurfaceBuildsNothing()
        {
            VoxelMap map = Map(true);
            Chunk chunk = map.GetCreate(new Vector3i(0, 0, 0), true);
            ChunkMesh mesh = chunk.bulidAndOutMeshData();
            Assert.Equal(81, mesh.vertices.Count);                            // cells 0..8 per axis on one layer
            Assert.All(mesh.vertices, v => Assert.Equal(Ground, v.y, 4));
            Assert.All(mesh.unsmoothedNormals, n => Assert.Equal(1f, n.y, 4));
            Assert.Equal(new[] { 0 }, mesh.textureIndexList);
            Assert.All(mesh.blendFactors, f => Assert.Equal(new[] { 1f }, f));
            Assert.Equal(1, mesh.needMatNumber);
            Assert.True(chunk.isHasVertex);

            Chunk air = map.GetCreate(new Vector3i(0, 1, 0), true);
            Assert.Null(air.bulidAndOutMeshData());
            Assert.False(air.isHasVertex);
            Assert.Null(map.GetCreate(new Vector3i(3, 0, 0), true).bulidAndOutMeshData());   // outside the map
        }

        [Fact]
        public void FlatBuild_OnlyBesideABuiltBoundary_AndGivesTheDualContouringSurface()
        {
            VoxelMap map = Map(true);
            ChunkBuilder builder = ChunkBuilder.GetInstance();
            Chunk chunk = map.GetCreate(new Vector3i(0, 0, 0), true);
            Assert.False(builder.IsCanUseFlatBuild(chunk));

            map.GetCreate(new Vector3i(-1, 0, 0), true).bulidAndOutMeshData();
            Assert.True(builder.IsCanUseFlatBuild(chunk));
            var flat = new ChunkMesh();
            builder.FlatBuild(chunk, flat);
            var dual = new ChunkMesh();
            builder.Build(chunk, dual);
            Assert.Equal(81, flat.vertices.Count);
            Assert.Equal(Sorted(dual.vertices), Sorted(flat.vertices));
            Assert.Equal(dual.indices.Count, flat.indices.Count);
        }

        [Fact]
        public void PaintedTextures_AreCompactedToThoseUsed_FourPerDraw()
        {
            VoxelMap map = Map(true);
            Chunk chunk = map.GetCreate(new Vector3i(0, 0, 0), true);
            chunk.chunkData.AddBlendFactor(new Vector3i(3, 0, 3), 5, 1f);
            ChunkMesh mesh = chunk.bulidAndOutMeshData();
            Assert.Equal(new[] { 0, 5 }, mesh.textureIndexList);
            Assert.Equal(1, mesh.needMatNumber);
            Assert.All(mesh.blendFactors, f => Assert.Equal(1f, f.Sum(), 3));
            // the second slot is texture 5: weighted only at the four cells that have the painted block as a corner
            var painted = mesh.block2VerticeIndex.Where(p => mesh.blendFactors[p.Value][1] > 0).Select(p => p.Key);
            Assert.Equal(new[] { new Vector3i(2, 0, 2), new Vector3i(2, 0, 3), new Vector3i(3, 0, 2), new Vector3i(3, 0, 3) },
                painted.OrderBy(b => b.x).ThenBy(b => b.z));

            for (int t = 1; t <= 4; t++)
                chunk.chunkData.AddBlendFactor(new Vector3i(t, 0, 6), t, 1f);
            mesh = chunk.bulidAndOutMeshData();
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, mesh.textureIndexList);
            Assert.All(mesh.blendFactors, f => Assert.Equal(6, f.Length));
            Assert.Equal(2, mesh.needMatNumber);
        }

        [Fact]
        public void PaintedBlocksUnderUnpaintedOnes_ShareTheWeightWhereTheSurfaceCrosses()
        {
            VoxelMap map = Map(true);
            Chunk chunk = map.GetCreate(new Vector3i(0, 0, 0), true);
            for (int x = 3; x <= 4; x++)
                for (int z = 3; z <= 4; z++)
                    chunk.chunkData.AddBlendFactor(new Vector3i(x, 0, z), 5, 1f);
            ChunkMesh mesh = chunk.bulidAndOutMeshData();
            // the cell's four corners below are texture 5 in full, the unpainted blocks above texture 0 in full
            float[] f = mesh.blendFactors[mesh.block2VerticeIndex[new Vector3i(3, 0, 3)]];
            Assert.Equal(0.5f, f[0], 3);
            Assert.Equal(0.5f, f[1], 3);
        }

        [Fact]
        public void TwinVerticesOnAChunkBorder_GetOneNormal()
        {
            VoxelMap map = Map(true);
            Chunk left = map.GetCreate(new Vector3i(-1, 0, 0), true);
            Chunk right = map.GetCreate(new Vector3i(0, 0, 0), true);
            for (int z = 0; z < VoxelMap.BlockNumPerAxisInAChunk; z++)      // a step up along the border
                right.chunkData.SetBlock(new Vector3i(0, 1, z), -1f, 0);
            ChunkMesh leftMesh = left.bulidAndOutMeshData();
            ChunkMesh rightMesh = right.bulidAndOutMeshData();

            int twins = 0;
            foreach (int i in rightMesh.boundarySurfaceIndices[Vector3i.left])
            {
                Vector3i block = rightMesh.vertice2BlockIndex[i] + new Vector3i(VoxelMap.BlockNumPerAxisInAChunk, 0, 0);
                int j = leftMesh.block2VerticeIndex[block];
                Assert.Equal(rightMesh.vertices[i], leftMesh.vertices[j]);
                Assert.Equal(rightMesh.unsmoothedNormals[i], leftMesh.unsmoothedNormals[j]);
                if (rightMesh.unsmoothedNormals[i].y < 0.99f)
                    twins++;
            }
            Assert.True(twins > 0);                                          // the step tilts them
        }

        [Fact]
        public void SurfaceOnlyMap_EdgeChunksDoNotShapeTheLayerTheInnerChunksCopy()
        {
            VoxelMap map = Map(false);                   // large maps: one sheet, open at the map's edges
            Chunk corner = map.GetCreate(new Vector3i(-2, 0, -2), true);     // first of its layer
            Assert.Equal(1f, corner.chunkData.GetIsoValue(new Vector3i(0, 0, 0)));
            Chunk inner = map.GetCreate(new Vector3i(0, 0, 0), true);
            Assert.All(inner.bulidAndOutMeshData().vertices, v => Assert.Equal(Ground, v.y, 4));
            Chunk farCorner = map.GetCreate(new Vector3i(1, 0, 1), true);    // solid but for its last column
            Assert.True(farCorner.isHasVertex);
            Assert.Equal(-1f, farCorner.chunkData.GetIsoValue(new Vector3i(0, 0, 0)));
        }

        [Fact]
        public void FloatingParticle_ComesBackAsOneGroup_ThoughABlockIsVisitedBeforeItsNeighbours()
        {
            StartWithCamera(new Vector3(0, 36, 0));
            VoxelTerrain map = (VoxelTerrain)CreateVoxel(32);
            EngineLoop.RunFrames(5);
            // a U above the ground in chunk (0, 0, 0): its arms (4, 4, 4) and (4, 4, 6) come before the base joining them
            var blocks = new[] { new Vector3i(4, 4, 4), new Vector3i(4, 4, 6), new Vector3i(5, 4, 4), new Vector3i(5, 4, 5), new Vector3i(5, 4, 6) };
            foreach (Vector3i b in blocks)
                map.SetBlockIsoValue(Vector3i.zero, b, -1f);
            var shape = new HashSet<Vector3>(blocks.Select(b => new Vector3(b.x, b.y, b.z) * BlockSize));

            var groups = map.GetAllChunk(3).Where(g => g.Overlaps(shape)).ToList();
            Assert.Single(groups);
            Assert.True(groups[0].SetEquals(shape));
        }
    }
}
