/*
 * Each test drives the terrain manager through a fake engine loop and then asserts on what the
 * manager, the map and the loop report. The class resets that loop when it is built and again when
 * it is disposed. A test first sets up its inputs, either a tagged camera or a throwaway Assets
 * tree. It then calls TerrainMgr, MaterialMgr or a TerrainDependsLoaderMgr and advances frames
 * with EngineLoop.RunFrame(s). Destruction is deferred: DestroyTerrain clears HasTerrain at once,
 * while its callback and the object's removal wait for the next frame. The loader tests point the
 * process-wide UNITY_DATA_PATH at their temporary folder for their duration and restore it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using TerrainFactoryPlugin;
using UnityEngine;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // The start: TerrainMgr.Init with its loaders, a voxel terrain made from the "TerrainMap" prefab, its ground
    // materials, and DestroyTerrain.
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Resetting here gives each test an engine loop that holds nothing an earlier test left
        /// behind.
        /// </summary>
        public StartTests()
        {
            EngineLoop.Reset();
        }

        /// <summary>
        /// xUnit calls this after every test, including failed ones, so the manager singleton is
        /// released even when an assertion stopped the test before its own teardown.
        /// </summary>
        public void Dispose()
        {
            EngineLoop.Reset();
            TerrainMgr.Instance.Destory();
        }

        /// <summary>
        /// The MainCamera tag lets a lookup by tag, such as Camera.main, find this camera. The
        /// position sits above the middle of a 16-wide terrain.
        /// </summary>
        static Camera NewCamera()
        {
            var go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = new Vector3(8, 28, 8);
            return go.AddComponent<Camera>();
        }

        /// <summary>
        /// The size is used for both x and z, with height as y, so Voxel(16, 8) asks for a 16 x 8 x
        /// 16 voxel terrain with an empty fill-area list.
        /// </summary>
        static TerraSetInfo Voxel(int size, int height)
        {
            return new TerraSetInfo
            {
                TerraSize = new Vector3(size, height, size),
                m_lFillAreaList = new List<FillAreaInfo>(),
                terrainType = TerrainType.Voxel_Terrain,
            };
        }

        /// <summary>
        /// Walks both DestroyTerrain modes. With false, the manager and its materials survive for
        /// the next CreateTerrain. With true, the next frame also drops the manager singleton,
        /// MaterialMgr and the terrain loader.
        /// </summary>
        [Fact]
        public void InitCreateAndDestroy_ActionRunsAndDestroySelfTearsTheManagerDown()
        {
            Camera camera = NewCamera();
            TerrainMgr mgr = TerrainMgr.Instance;
            mgr.Init();
            mgr.InitCamera(camera);
            TerrainMap map = mgr.CreateTerrain(Voxel(16, 8));
            Assert.IsType<VoxelTerrain>(map);
            Assert.Same(map, TerrainMap.GetInstance());
            Assert.Same(camera, map.MainCamera);
            EngineLoop.RunFrames(5);
            Assert.True(mgr.HasTerrain());

            int runs = 0;
            mgr.DestroyTerrain(() => runs++, false);
            Assert.False(mgr.HasTerrain());                 // at once; the object goes at the frame's end
            Assert.Equal(0, runs);
            // One frame is enough for the deferred destroy: the callback has run once, and the map
            // compares equal to null, which is Unity's test for a destroyed object.
            EngineLoop.RunFrame();
            Assert.Equal(1, runs);
            Assert.True(map == null);
            Assert.Same(mgr, TerrainMgr.Instance);          // kept: a new terrain needs no second Init
            Assert.NotNull(MaterialMgr.Instance);

            // The same manager is used again without a new Init, which shows that the first
            // teardown kept its loaders.
            map = mgr.CreateTerrain(Voxel(16, 8));
            EngineLoop.RunFrames(2);
            mgr.DestroyTerrain(() => runs++, true);
            EngineLoop.RunFrame();
            Assert.Equal(2, runs);
            Assert.True(map == null);
            // After a destroy with true, Instance hands out a new manager, while the old reference
            // no longer has a terrain loader.
            Assert.NotSame(mgr, TerrainMgr.Instance);
            Assert.Null(MaterialMgr.Instance);
            Assert.Null(mgr.GetResLoader(ResLoaderType.Terrain));
            // An empty list shows that no frame run above threw.
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A second CreateTerrain on a live terrain returns the same map and rebuilds under the
        /// same VoxelMap child, so the chunk count comes out equal rather than doubled.
        /// </summary>
        [Fact]
        public void SecondCreateTerrain_ReplacesTheChunksOfTheFirst()
        {
            NewCamera();
            TerrainMgr.Instance.Init();
            TerrainMap map = TerrainMgr.Instance.CreateTerrain(Voxel(16, 8));
            EngineLoop.RunFrames(5);
            Transform chunks = map.transform.Find("VoxelMap");
            int first = chunks.childCount;
            Assert.True(first > 0);

            Assert.Same(map, TerrainMgr.Instance.CreateTerrain(Voxel(16, 8)));
            EngineLoop.RunFrames(5);
            Assert.Equal(first, chunks.childCount);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void GroundMaterials_ReuseOneThatCoversTheTexturesAndMapItsChannels()
        {
            TerrainMgr.Instance.Init();
            TerrainMgr.Instance.RealInitResources(TerrainType.Voxel_Terrain, RuntimeMode.Edit);
            MaterialMgr materials = MaterialMgr.Instance;
            MatInfo info = materials.GetMatInfo();
            // 150000: a temporary blend id, which no loader answers, so the slot keeps what it was given
            materials.ApplyTextureUnCheckLoaded(150000, new Vector2(2, 3), new Vector2(0.5f, 0), 45f, Color.red);

            // Asked for {1, 0}, the slots follow the list order: slot 0 shows texture 1 and slot 1
            // shows texture 0. The map [0, 1, -1, -1] gives, for each slot, the list position it
            // serves. Slot 1's tiling, rotation and color therefore come from texture 0, the one
            // set just above, while slot 0 has the default normal.
            Material a = materials.GetGroundBaseLayerMaterial(new List<int> { 1, 0 }, out List<int> mapA);
            Assert.Equal(new[] { 0, 1, -1, -1 }, mapA);
            Assert.Equal(new Vector4(2, 3, 0.5f, 0), a.GetVector(info.tillingOffsets[1]));
            Assert.Equal(45f, a.GetFloat(info.rotations[1]));
            Assert.Equal(Color.red, a.GetColor(info.colors[1]));
            Assert.Same(info.texInfoList[0].diffuse, a.GetTexture(info.textureSlots[1]));
            Assert.Same(materials.defaultNormal, a.GetTexture(info.normalSlots[0]));

            // A request for {0} alone finds material a, which already holds texture 0 in slot 1.
            // That material is reused, so list position 0 maps to slot 1 and slot 0 stays -1.
            Material b = materials.GetGroundBaseLayerMaterial(new List<int> { 0 }, out List<int> mapB);
            Assert.Same(a, b);
            Assert.Equal(new[] { -1, 0, -1, -1 }, mapB);

            // Texture 5 is in no existing material, so a new one is built, again laid out in list
            // order.
            Material c = materials.GetGroundBaseLayerMaterial(new List<int> { 0, 5 }, out List<int> mapC);
            Assert.NotSame(a, c);
            Assert.Equal(new[] { 0, 1, -1, -1 }, mapC);

            // Add-layer materials are kept apart from base-layer ones even for the same list, and
            // they take their shader from the add-layer template.
            Material add = materials.GetGroundAddLayerMaterial(new List<int> { 1, 0 }, out _);
            Assert.NotSame(a, add);
            Assert.Same(info.addLayerTemplate.shader, add.shader);
        }

        // A throwaway Assets folder: Resources/Marker and the terrain part's bundle holding another Marker.
        static string MakeAssets()
        {
            // The Guid makes the folder unique for each call. It is named Assets because
            // WithAssets points UNITY_DATA_PATH at it.
            string assets = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"), "Assets");
            Directory.CreateDirectory(Path.Combine(assets, "Resources"));
            // The two markers differ only in their layer, 1 here and 2 in the bundle, so
            // LoadPrefab("Marker").layer tells which source answered.
            File.WriteAllText(Path.Combine(assets, "Resources", "Marker.prefab.json"), "{\"layer\":1}");
            // The bundle path is the StreamingAssets folder followed by TERRAIN_ASSET_PATH. Its
            // directory is made first because ZipFile.Open does not create folders.
            string bundle = assets + "/StreamingAssets" + FactoryConstants.TERRAIN_ASSET_PATH;
            Directory.CreateDirectory(Path.GetDirectoryName(bundle));
            // The bundle is a plain zip with one entry. The writer is disposed before the archive,
            // so the entry is flushed before the file closes.
            using (var zip = ZipFile.Open(bundle, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("Marker.prefab.json").Open()))
                writer.Write("{\"layer\":2}");
            return assets;
        }

        /// <summary>
        /// The loaders are released, the old value is put back and the whole temporary folder (the
        /// parent of Assets) is deleted in finally, whether the test passed or not.
        /// </summary>
        static void WithAssets(Action<TerrainDependsLoaderMgr> test)
        {
            string assets = MakeAssets();
            // When the variable was unset, saved is null, and restoring it with null removes the
            // variable again.
            string saved = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", assets);
            var loaders = new TerrainDependsLoaderMgr();
            try
            {
                test(loaders);
            }
            finally
            {
                // The loaders are released before the folder is deleted, so no bundle is still
                // loaded when its file goes.
                loaders.DestoryLoaders();
                Environment.SetEnvironmentVariable("UNITY_DATA_PATH", saved);
                Directory.Delete(Path.GetDirectoryName(assets), true);
            }
        }

        /// <summary>
        /// Init's first flag picks bundles over Resources, and the second loads them up front. Each
        /// call sets the loaders up again, dropping those of the call before.
        /// </summary>
        [Fact]
        public void Loaders_ReadResourcesOrEachTheirOwnBundle_AsInitAsks()
        {
            WithAssets(loaders =>
            {
                loaders.Init(false, false);
                Assert.Equal(1, loaders.GetResLoader(ResLoaderType.Terrain).LoadPrefab("Marker").layer);
                Assert.Equal(1, loaders.GetResLoader(ResLoaderType.Water).LoadPrefab("Marker").layer);

                loaders.Init(true, false);
                Assert.Equal(2, loaders.GetResLoader(ResLoaderType.Terrain).LoadPrefab("Marker").layer);
                Assert.Null(loaders.GetResLoader(ResLoaderType.Water).LoadPrefab("Marker"));   // its bundle has none

                loaders.Init(true, true);                    // the bundle was let go, so it opens again, all up front
                Assert.Equal(2, loaders.GetResLoader(ResLoaderType.Terrain).LoadPrefab("Marker").layer);

                loaders.DestoryLoaders();
                Assert.Null(loaders.GetResLoader(ResLoaderType.Terrain));
                // After DestoryLoaders no bundle stays loaded, including the one opened up front.
                Assert.Empty(AssetBundle.GetAllLoadedAssetBundles());
            });
        }

        [Fact]
        public void MissingPrefab_IsNullWithAnError()
        {
            WithAssets(loaders =>
            {
                // The loop runs once for Resources and once for the bundle, so both paths must
                // return null and write the missing name to Console.Error.
                foreach (bool fromBundle in new[] { false, true })
                {
                    loaders.Init(fromBundle, false);
                    var errors = new StringWriter();
                    TextWriter console = Console.Error;
                    Console.SetError(errors);
                    try
                    {
                        Assert.Null(loaders.GetResLoader(ResLoaderType.Terrain).LoadPrefab("NoSuchPrefab"));
                    }
                    finally
                    {
                        // Console.Error is restored in finally, so a failed assertion does not
                        // leave later output going into the StringWriter.
                        Console.SetError(console);
                    }
                    Assert.Contains("NoSuchPrefab", errors.ToString());
                }
            });
        }
    }
}
