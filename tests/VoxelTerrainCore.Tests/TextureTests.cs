/*
 * Each test builds the texture stack from scratch. It may start a local ResourceServer over a
 * temporary folder that holds zipped PNG bundles and JSON texture records. It then starts
 * TerrainMgr, which has TextureManager register the local folders and the cached records, and
 * points AssetBundleLoader at the server. From there it drives MaterialMgr, TextureManager or a
 * terrain. Server downloads finish in real time, so tests wait through RunUntil rather than a
 * fixed frame count. Tests that change shipped files (the texture cache, the ProRock folder) put
 * them back in finally blocks, and Dispose clears the terrain, manager, loop, server and folder so
 * no registration carries over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using NdrServer;
using UnityEngine;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // Textures: the registry TextureManager.Init builds from the shipped local folders (Ground/Grass, Rock/ProRock with
    // _D and _N maps) and the cached records, textures loaded into the ground materials from the local bundles and
    // from the resource server, ReplaceTexture, creating with a texture id, painting the height map's control maps.
    public class TextureTests : IDisposable
    {
        /// <summary>
        /// These are fixed guids, one for each role. Some are JSON records the server answers:
        /// ServerJsonGuid, MudJsonGuid and BlendJsonGuid, plus CachedJsonGuid, which only the cache
        /// file names. The others are bundle resources: ServerDiffuse and ServerNormal, plus
        /// MissingDiffuse, which is never published.
        /// </summary>
        const string ServerJsonGuid = "7d2f4e3b-0000-4000-8000-000000000001";
        const string ServerDiffuse = "7d2f4e3b-0000-4000-8000-000000000002";
        const string ServerNormal = "7d2f4e3b-0000-4000-8000-000000000003";
        const string CachedJsonGuid = "7d2f4e3b-0000-4000-8000-000000000004";
        const string MudJsonGuid = "7d2f4e3b-0000-4000-8000-000000000005";
        const string MissingDiffuse = "7d2f4e3b-0000-4000-8000-000000000006";
        const string BlendJsonGuid = "7d2f4e3b-0000-4000-8000-000000000007";
        /// <summary>
        /// These are the shipped local texture folders. Init registers each folder path as the json
        /// guid of its texture, and one test moves the ProRock folder away for a while.
        /// </summary>
        static readonly string LocalTextures = Application.streamingAssetsPath + "/LocalTextures/";
        static readonly string GrassFolder = LocalTextures + "Ground/【】【Grass】【Ground】【】";
        static readonly string ProRockFolder = LocalTextures + "Rock/【】【ProRock】【Rock】【】";

        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own server
        /// folder.
        /// </summary>
        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "texture-tests-" + Guid.NewGuid().ToString("N"));
        ResourceServer m_Server;

        /// <summary>
        /// The destroy gets a frame to finish before Destory. Destory also runs when no terrain was
        /// left, and m_Server is null in tests that never started one.
        /// </summary>
        public void Dispose()
        {
            if (TerrainMgr.Instance.HasTerrain())
            {
                TerrainMgr.Instance.DestroyTerrain(null, true);
                EngineLoop.RunFrame();
            }
            TerrainMgr.Instance.Destory();
            EngineLoop.Reset();
            m_Server?.Dispose();
            if (Directory.Exists(m_Folder))
            {
                Directory.Delete(m_Folder, true);
            }
        }

        /// <summary>
        /// This relies on GetLocalListTextureID answering synchronously, since ids is read right
        /// after the call. Assert.Single fails unless the tag holds exactly one texture.
        /// </summary>
        static uint LocalId(string tag)
        {
            List<uint> ids = null;
            TextureManager.Instance.GetLocalListTextureID(tag, list => ids = list);
            Assert.Single(ids);
            return ids[0];
        }

        // A terrain created with the local Grass texture (index 0), the server's client set when one was started.
        TerrainMap CreateTerrain(TerrainType type)
        {
            // The loop is reset before TerrainMgr starts again, so whatever the test did earlier
            // leaves nothing queued in it.
            EngineLoop.Reset();
            TestWorld.StartWithCamera(new Vector3(0, 26, 0));
            // The client is set before the terrain is created, so any server texture asked for
            // afterwards downloads from this server.
            if (m_Server != null)
            {
                UseServer();
            }
            return TestWorld.Create(type, new Vector3(32, 16, 32), 10, LocalId("Ground"));
        }

        // The replacement resource server with one texture record (a white diffuse and a normal map).
        void StartServer()
        {
            // Each resource is a zipped bundle holding one PNG, published under its own resource
            // id. The Sand record names both the diffuse and the normal, while the Mud record
            // names only the diffuse, the same one Sand uses.
            Publish(ServerDiffuse, "sand.assetbundle", Bundle("Sand.png", Png(new Color32(200, 180, 120, 255))));
            Publish(ServerNormal, "sand_n.assetbundle", Bundle("Sand_N.png", Png(new Color32(128, 128, 255, 255))));
            Directory.CreateDirectory(Path.Combine(m_Folder, "json"));
            File.WriteAllText(Path.Combine(m_Folder, "json", ServerJsonGuid + ".json"),
                "{\"TerraTexture\":{\"data\":{\"name\":\"Sand\",\"uid\":\"" + ServerDiffuse + "\",\"normal\":\"" + ServerNormal + "\"}}}");
            File.WriteAllText(Path.Combine(m_Folder, "json", MudJsonGuid + ".json"),
                "{\"TerraTexture\":{\"data\":{\"name\":\"Mud\",\"uid\":\"" + ServerDiffuse + "\"}}}");
            m_Server = new ResourceServer(m_Folder);
        }

        void UseServer()
        {
            // In these tests UseServer follows each TerrainMgr.Init, before anything is fetched
            // from the server.
            AssetBundleLoader.Instance.SetDownLoadResource(TestWorld.NdrClient(m_Server.Url));
        }

        void Publish(string resourceId, string fileName, byte[] data)
        {
            TestWorld.Publish(m_Folder, resourceId, fileName, data);
        }

        /// <summary>
        /// A 2 x 2 texture of a single color is encoded to PNG bytes for a bundle entry.
        /// </summary>
        static byte[] Png(Color32 color)
        {
            var texture = new Texture2D(2, 2);
            texture.SetPixels32(new[] { color, color, color, color });
            return texture.EncodeToPNG();
        }

        /// <summary>
        /// leaveOpen is true so that ms can still be read after the archive is disposed. The entry
        /// stream closes before the archive, so its bytes are in place when the archive finishes
        /// writing.
        /// </summary>
        static byte[] Bundle(string entry, byte[] data)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            using (Stream s = zip.CreateEntry(entry).Open())
            {
                s.Write(data, 0, data.Length);
            }
            return ms.ToArray();
        }

        // The material slot k (0..3) of the voxel ground's base material or the height map's first material.
        static Texture Diffuse(TerrainMap map, int k)
        {
            // This searches inactive children too and returns the first renderer whose shared
            // material has the slot property, in hierarchy order. It returns null when no material
            // has one.
            foreach (MeshRenderer renderer in map.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (renderer.sharedMaterial != null && renderer.sharedMaterial.HasProperty("_Splat" + k))
                {
                    return renderer.sharedMaterial.GetTexture("_Splat" + k);
                }
            }
            return null;
        }

        /// <summary>
        /// Grid cell x, z becomes a world point: MinPos plus the cell times TerrainPrecision, with
        /// y set to 0. For example, MinPos (0, 0, 0) with precision 2 puts cell 5, 7 at (10, 0,
        /// 14).
        /// </summary>
        static Vector3i WorldPoint(HeightMapTerrain map, int x, int z)
        {
            Vector3 min = map.HMData.MinPos;
            int precision = map.HMData.TerrainPrecision;
            return new Vector3i((int)min.x + x * precision, 0, (int)min.z + z * precision);
        }

        // Runs frames until done (the downloads finish in real time, not in frames).
        static void RunUntil(Func<bool> done)
        {
            // Beyond the shared wait, this also checks that no frame threw while waiting.
            TestWorld.RunUntil(done, "not loaded");
            Assert.Empty(EngineLoop.Exceptions);
        }

        // ReplaceTexture from the local Grass to the server's texture, run until the new one (index 1) is loaded.
        static TextureInfo ReplaceGrassWithServerTexture(TerrainMap map)
        {
            // replaced stays null until the callback arrives, which may take several frames. Its
            // value is then the success flag.
            bool? replaced = null;
            map.ReplaceTexture(GrassFolder, ServerJsonGuid, success => replaced = success);
            RunUntil(() => replaced.HasValue);
            Assert.True(replaced.Value);
            // The index is 1 because Grass holds index 0 and the replacement is added after it.
            TextureInfo info = MaterialMgr.Instance.GetTextureInfoByIndex(1);
            RunUntil(() => info.bLoadSuccess);
            // The extra frames let the terrain take up the loaded maps before the caller inspects
            // the materials.
            EngineLoop.RunFrames(5);
            return info;
        }

        // Runs frames until the server texture's id is known (AddTextureByJsonGuid answers once its json is in).
        static uint ServerTextureId(string jsonGuid = ServerJsonGuid)
        {
            // The callback's success flag is ignored: the wait ends on any answer and returns
            // whatever id came with it.
            uint id = 0;
            bool done = false;
            TextureManager.Instance.AddTextureByJsonGuid(jsonGuid, (success, textureId) => { id = textureId; done = true; });
            RunUntil(() => done);
            return id;
        }

        [Fact]
        public void InitRegistersLocalFoldersAlongTheTagTreeAndCachedRecords()
        {
            EngineLoop.Reset();
            string cache = Application.streamingAssetsPath + "/TerrainModulePlugin/TextureCacheData.json";
            string shipped = File.ReadAllText(cache);
            // The record is written over the shipped cache file only for Init to read. The finally
            // puts the shipped file back even if Init throws.
            File.WriteAllText(cache, "{\"TextureData\":[{\"TextureID\":1000000007,\"nType\":1,\"TextureDataType\":1,\"strJsonGuid\":\""
                + CachedJsonGuid + "\",\"strName\":\"Cached\",\"uID\":1000000007,\"tilling.x\":0.1,\"tilling.y\":2,\"offset.x\":0,"
                + "\"offset.y\":0,\"rotation\":0,\"strDiffuseGuid\":\"" + ServerDiffuse + "\"}]}");
            try
            {
                TerrainMgr.Instance.Init();
            }
            finally
            {
                File.WriteAllText(cache, shipped);
            }
            TextureManager textures = TextureManager.Instance;

            uint grass = LocalId("Ground");
            uint rock = LocalId("Rock");
            List<uint> all = null;
            textures.GetLocalListTextureID("Texture", list => all = list);
            // The parent tag Texture lists the Ground texture and then the Rock texture.
            Assert.Equal(new List<uint> { grass, rock }, all);
            Assert.True(textures.IsLocalID(grass) && textures.IsLocalID(rock));
            Assert.Equal("Grass", textures.GetTextureName(grass));
            // A local texture's json guid is its folder path, so lookups work both ways between
            // the id and the folder.
            Assert.Equal(grass, textures.GetTextureIDByJsonGuid(GrassFolder));
            Assert.Equal(ProRockFolder, textures.GetTextureJsonGuid(rock));
            var detail = new TextureDataLocal();
            string tag = null;
            Assert.True(textures.GetLocalTextureDetailByUid(rock, ref detail, ref tag));
            Assert.Equal(("ProRock", "Rock"), (detail.strName, tag));
            Assert.Equal(ProRockFolder + "/ProRock.png", LocalResFolderStandard.GetLogoPath(ProRockFolder));
            // Only a "Pro" folder has a normal map, from its _N subfolder.
            Assert.Equal("", textures.GetNormalGuidByTextureID(GrassFolder));
            Assert.EndsWith("ProRock_N/windows/ProRock_N.assetbundle", textures.GetNormalGuidByTextureID(ProRockFolder));

            // The cached record gets the first NDR id; a tiling below 0.25 reads as 1.
            uint cached = textures.GetTextureIDByJsonGuid(CachedJsonGuid);
            Assert.Equal(1000000000u, cached);
            Assert.Equal("Cached", textures.GetTextureName(cached));
            Assert.Equal(ServerDiffuse, textures.GetDiffuseGuidByTextureID(CachedJsonGuid));
            Vector2 tilling = Vector2.zero, offset = Vector2.zero;
            float rotation = 0;
            Color color = Color.black;
            Assert.True(textures.GetTexProperty(cached, ref tilling, ref offset, ref rotation, ref color));
            Assert.Equal(new Vector2(1, 2), tilling);

            // The picker's list of all textures holds the local ones too (TerrainFactoryConfig.json: UseLocalTextures).
            var loaded = new List<uint>();
            textures.GetAllLoadedListTextureID(ref loaded);
            // The cached server record follows the two local textures in the list.
            Assert.Equal(new List<uint> { grass, rock, cached }, loaded);
        }

        [Fact]
        public void CreateWithALocalTextureIdPutsItsMapsIntoTheGroundMaterial()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            // Index 0 of MaterialMgr is the texture the terrain was created with. Once it is
            // loaded, its diffuse is the very object in the ground material's first slot.
            TextureInfo info = MaterialMgr.Instance.GetTextureInfoByIndex(0);
            RunUntil(() => info.bLoadSuccess);
            Assert.Equal("Grass", info.diffuse.name);
            Assert.Same(info.diffuse, Diffuse(map, 0));
        }

        [Fact]
        public void ApplyTextureByIDLoadsAServerTextureIntoItsSlot()
        {
            StartServer();
            CreateTerrain(TerrainType.Voxel_Terrain);
            uint sand = ServerTextureId();
            Assert.True(TextureManager.Instance.IsNDRID(sand));

            // The terrain holds only Grass, at index 0, so the applied server texture takes index
            // 1.
            MaterialMgr.Instance.ApplyTextureByID(sand);
            int index = MaterialMgr.Instance.GetTextureIndexByTextureID(sand);
            Assert.Equal(1, index);
            // A ground material that shows the slot before its maps are in gets them when they come.
            Material material = MaterialMgr.Instance.GetGroundBaseLayerMaterial(new List<int> { 0, index }, out _);
            // Before the download the slot shows the placeholder named DefaultTexture. The same
            // material object is checked again after the load, so the maps arrive in it rather
            // than in a new material.
            Assert.Equal("DefaultTexture", material.GetTexture("_Splat1").name);
            TextureInfo info = MaterialMgr.Instance.GetTextureInfoByIndex(index);
            RunUntil(() => info.bLoadSuccess);
            Assert.Equal("Sand", material.GetTexture("_Splat1").name);
            Assert.Equal("Sand_N", material.GetTexture("_Normal1").name);
        }

        [Fact]
        public void ReplaceTextureMovesTheVoxelGroundToTheNewTexture()
        {
            StartServer();
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            // The sample point sits a quarter unit below the surface height, so it lies inside the
            // ground, where a texture id is stored.
            Assert.True(TerrainMgr.Instance.TryGetHeight(new Vector2(8, 8), out float height));
            var ground = new Vector3(8, height - 0.25f, 8);
            int texId = -1;
            Assert.True(map.GetTextureIdByWorldPos(ground, ref texId));
            Assert.Equal(0, texId);

            TextureInfo info = ReplaceGrassWithServerTexture(map);

            // The same point now reads index 1, and index 1 is the only one in use, so the
            // replacement reached every use of Grass and not just this point.
            Assert.True(map.GetTextureIdByWorldPos(ground, ref texId));
            Assert.Equal(1, texId);
            var texIds = new List<int>();
            Assert.True(map.GetTextureIdListByWorldPos(ground, ref texIds, ref texId));
            Assert.Equal(new List<int> { 1 }, texIds);
            Assert.Equal(new List<int> { 1 }, map.GetAllTexList());
            Assert.Equal(1, map.GetCountAllTexId());
            Assert.Same(info.diffuse, Diffuse(map, 0));
        }

        [Fact]
        public void ReplaceTextureSwapsTheHeightMapTextureList()
        {
            StartServer();
            TerrainMap map = CreateTerrain(TerrainType.HeightMap_Terrain);
            Assert.Equal(new List<int> { 0 }, map.GetAllTexList());

            TextureInfo info = ReplaceGrassWithServerTexture(map);

            Assert.Equal(new List<int> { 1 }, map.GetAllTexList());
            Assert.Same(info.diffuse, Diffuse(map, 0));
        }

        [Fact]
        public void PaintingAHeightMapShowsInItsControlMap()
        {
            var map = (HeightMapTerrain)CreateTerrain(TerrainType.HeightMap_Terrain);
            MaterialMgr.Instance.ApplyTextureByID(LocalId("Rock"));
            int rock = MaterialMgr.Instance.GetTextureIndexByTextureID(LocalId("Rock"));

            // A weight of 0.75 for rock at cell 5, 7 leaves 0.25 for Grass. In control map 0,
            // channel r belongs to slot 0 and channel g to slot 1, as the asserts below read them.
            Assert.True(map.SetControlValue(5, 7, rock, 0.75f));
            // ProcessImmediately applies the queued change now, and the frames let the material
            // take up the new control map.
            map.ProcessImmediately(true);
            EngineLoop.RunFrames(5);

            Assert.Equal(new List<int> { 0, rock }, map.GetAllTexList());
            Material material = null;
            foreach (MeshRenderer renderer in map.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (renderer.sharedMaterial != null && renderer.sharedMaterial.HasProperty("_ControlMapTxt0"))
                {
                    material = renderer.sharedMaterial;
                }
            }
            // The control map is read at pixel 5, 7, so SetControlValue's x and z are pixel
            // coordinates of that map.
            Color weights = ((Texture2D)material.GetTexture("_ControlMapTxt0")).GetPixel(5, 7);
            Assert.Equal(0.25f, weights.r, 0.01f);
            Assert.Equal(0.75f, weights.g, 0.01f);
            Assert.Equal("ProRock_D", material.GetTexture("_Splat1").name);
            Assert.Equal("ProRock_N", material.GetTexture("_Normal1").name);
        }

        [Theory]
        [InlineData(TerrainType.Voxel_Terrain)]
        [InlineData(TerrainType.HeightMap_Terrain)]
        public void ALoadedMapGetsItsLocalAndServerTexturesUnderTheirCurrentIds(TerrainType type)
        {
            StartServer();
            TerrainMap map = CreateTerrain(type);
            uint savedSand = ServerTextureId();
            // Sand gets its id in this session and is applied at index 1. The wait puts its maps
            // in place before the map is saved.
            MaterialMgr.Instance.ApplyTextureByID(savedSand);
            RunUntil(() => MaterialMgr.Instance.GetTextureInfoByIndex(1).bLoadSuccess);
            string dir = Path.Combine(m_Folder, "maps") + "/";
            Directory.CreateDirectory(dir);
            map.SaveToFile(dir + "textured", dir + "textured", dir);
            TerrainMgr.Instance.DestroyTerrain(null, true);
            EngineLoop.RunFrame();

            // A new session where another server texture took the saved id first.
            TerrainMgr.Instance.Init();
            UseServer();
            // In the new session Mud is registered first and gets the id Sand had when saved. The
            // load must therefore find Sand by its json guid, not by the saved id.
            Assert.Equal(savedSand, ServerTextureId(MudJsonGuid));
            bool loaded = false;
            // Load reports through ok. Both slots are then waited on: Grass loads from its local
            // folder and Sand from the server.
            TerrainMgr.Instance.Load(dir + "textured" + ConfigSerializer.m_strConfigFileExtension, dir, RuntimeMode.Edit, ok => loaded = ok);
            TextureInfo grass = MaterialMgr.Instance.GetTextureInfoByIndex(0);
            TextureInfo sand = MaterialMgr.Instance.GetTextureInfoByIndex(1);
            RunUntil(() => grass.bLoadSuccess && sand.bLoadSuccess);
            Assert.True(loaded);

            Assert.Equal(LocalId("Ground"), grass.uTextureID);
            Assert.Equal(TextureManager.Instance.GetTextureIDByJsonGuid(ServerJsonGuid), sand.uTextureID);
            Assert.NotEqual(savedSand, sand.uTextureID);
            Assert.Equal("Sand", sand.diffuse.name);
            Assert.Same(grass.diffuse, Diffuse(TerrainMap.GetInstance(), 0));
        }

        // A map saved when the local folders were numbered otherwise: the saved id maps to the folder's current id,
        // and a folder that is gone maps to nothing.
        [Fact]
        public void ASavedLocalIdMapsToItsFoldersCurrentId()
        {
            EngineLoop.Reset();
            TerrainMgr.Instance.Init();
            uint grass = LocalId("Ground");
            // The ids grass + 7 and grass + 8 stand for an older numbering. The Grass folder still
            // exists, but the Gone folder does not.
            var saved = new List<MaterialConfigData>
            {
                new MaterialConfigData { uTextureID = grass + 7, uBaseTextureID = grass + 7, strName = "Grass", strJsonGuid = GrassFolder },
                new MaterialConfigData { uTextureID = grass + 8, uBaseTextureID = grass + 8, strName = "Gone", strJsonGuid = LocalTextures + "Ground/【】【Gone】【Ground】【】" },
            };

            // Each saved id is paired with its current one. The Gone entry does not appear in the
            // result at all.
            var pairs = TextureManager.Instance.AddLocalTextureDataByMaterialConfigDataList(saved, new List<Tuple<string, string, uint>>());

            Assert.Equal(new[] { new KeyValuePair<uint, uint>(grass + 7, grass) }, pairs);
        }

        // A saved repeat entry keeps its saved id and is in the mapping like the other kinds.
        [Fact]
        public void ASavedRepeatIdMapsToItself()
        {
            EngineLoop.Reset();
            TerrainMgr.Instance.Init();
            uint grass = LocalId("Ground");
            var saved = new List<MaterialConfigData>
            {
                new MaterialConfigData { uTextureID = 300005, uBaseTextureID = grass, strName = "Grass", strJsonGuid = GrassFolder, tillingX = 2, tillingY = 3, colorR = 1, colorG = 1, colorB = 1 },
            };

            var pairs = TextureManager.Instance.AddLocalTextureDataByMaterialConfigDataList(saved, new List<Tuple<string, string, uint>>());

            // A local entry's saved id is swapped for the folder's current id, but this repeat's
            // pair keeps 300005 on both sides.
            Assert.Equal(new[] { new KeyValuePair<uint, uint>(300005, 300005) }, pairs);
        }

        [Fact]
        public void ARepeatOfALocalTextureShowsItsBaseMapsWithItsOwnTiling()
        {
            CreateTerrain(TerrainType.Voxel_Terrain);
            string error = null;
            uint repeat = 0;
            // The callback reports an error string, empty on success, together with the new repeat
            // id.
            MaterialMgr.Instance.ApplyRepeatTexture(LocalId("Ground"), new Vector2(2, 3), Vector2.zero, 0, Color.white, (e, id) => { error = e; repeat = id; });
            Assert.Equal("", error);
            Assert.True(TextureManager.Instance.IsRepeatTexID(repeat));
            int index = MaterialMgr.Instance.GetTextureIndexByTextureID(repeat);
            TextureInfo info = MaterialMgr.Instance.GetTextureInfoByIndex(index);
            RunUntil(() => info.bLoadSuccess);

            // The repeat shares the Grass diffuse, but _Splat0_ST carries its own tiling (2, 3)
            // and a zero offset.
            Material material = MaterialMgr.Instance.GetGroundBaseLayerMaterial(new List<int> { index }, out _);
            Assert.Equal("Grass", material.GetTexture("_Splat0").name);
            Assert.Equal(new Vector4(2, 3, 0, 0), material.GetVector("_Splat0_ST"));
        }

        // A blend shows its surface texture on faces within the surface angle of up, its side texture past the
        // side angle, and a mix in between (TerrainFactoryConfig.json: 15 and 50 degrees).
        [Fact]
        public void ABlendTexturePicksItsSurfaceOrSideTextureBySlope()
        {
            CreateTerrain(TerrainType.Voxel_Terrain);
            // GrassRock is built from the local Ground and Rock textures, and its surface and side
            // parts land at different material indices.
            uint blend = MaterialMgr.Instance.ApplyBlendTextureFromTemp("GrassRock", LocalId("Ground"), LocalId("Rock"));
            var data = new BlendTextureData();
            Assert.True(MaterialMgr.Instance.GetBlendDataByID(blend, ref data));
            int surface = data.dataSurface.nTextureIndex, side = data.dataSideface.nTextureIndex;
            Assert.NotEqual(surface, side);

            // Straight up lies within the surface angle, so the surface index comes back. Sideways
            // is 90 degrees, past the side angle, so the side index comes back.
            Assert.Equal(surface, MaterialMgr.Instance.ComputeBlendTexureId(Vector3.up, data));
            Assert.Equal(side, MaterialMgr.Instance.ComputeBlendTexureId(Vector3.right, data));
            float[] factors = new float[4];
            factors[surface] = 1;
            // A normal tilted 30 degrees lies between the two angles. Starting from full surface
            // weight, the side gets (cos15 − cos30) / (cos15 − cos50) = 0.0999 / 0.3231 ≈ 0.31,
            // and the two weights still sum to 1.
            MaterialMgr.Instance.ComputeBlendFactors(Quaternion.Euler(0, 0, 30) * Vector3.up, ref factors);
            float cos15 = Mathf.Cos(15 * Mathf.Deg2Rad), cos50 = Mathf.Cos(50 * Mathf.Deg2Rad);
            Assert.Equal((cos15 - Mathf.Cos(30 * Mathf.Deg2Rad)) / (cos15 - cos50), factors[side], 3);
            Assert.Equal(1, factors[surface] + factors[side], 3);
        }

        // Height bands (AddTextureRange): a point raised into a band takes the band's texture whole.
        [Fact]
        public void AHeightBandPaintsItsTextureWhereTheGroundIsRaisedIntoIt()
        {
            var map = (HeightMapTerrain)CreateTerrain(TerrainType.HeightMap_Terrain);
            MaterialMgr.Instance.ApplyTextureByID(LocalId("Rock"));
            int rock = MaterialMgr.Instance.GetTextureIndexByTextureID(LocalId("Rock"));
            // Adding the 20..30 band puts rock into the texture list at once, before any height is
            // changed.
            map.AddTextureRange(new List<TextureLockInfo> { new TextureLockInfo { id = rock, minHeight = 20, maxHeight = 30 } });
            Assert.Equal(new List<int> { 0, rock }, map.GetAllTexList());

            // Cell 5, 7 at height 25 falls inside the band, while cell 9, 9 at height 18 falls
            // below it and keeps Grass.
            map.SetHeightMapValue(5, 7, 25);
            map.SetHeightMapValue(9, 9, 18);
            map.ProcessImmediately(true);

            var areas = new List<HashSet<Vector3i>> { new HashSet<Vector3i> { WorldPoint(map, 5, 7) }, new HashSet<Vector3i> { WorldPoint(map, 9, 9) } };
            var heights = new List<Vector3>();
            var weights = new List<List<Color>>();
            var textures = new List<int>();
            // The areas go in as world points, but heights[0] comes back as grid x, height, grid
            // z. Among the weights, (0, 1, 0, 0) is rock whole and (1, 0, 0, 0) is Grass whole.
            map.GetControlMaps(areas, ref heights, ref weights, ref textures);
            Assert.Equal(new Vector3(5, 25, 7), heights[0]);
            Assert.Equal(new Color(0, 1, 0, 0), weights[0][0]);
            Assert.Equal(new Color(1, 0, 0, 0), weights[1][0]);
        }

        // A diffuse-only texture (a bare texture guid, as old brush data holds) whose download fails is reported as
        // failed, by the single load and by the batch load.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ADiffuseOnlyTextureThatFailsToDownloadIsReportedFailed(bool batch)
        {
            StartServer();
            EngineLoop.Reset();
            TerrainMgr.Instance.Init();
            UseServer();
            // This registers the Sand record and waits for the server's answer before the texture
            // with the unpublished diffuse is asked for.
            ServerTextureId();
            uint id = TextureManager.Instance.GetTextureIDByTextureGuid(MissingDiffuse);
            // bLoadSuccess starts as true, so the final assert shows that the failed download set
            // it to false.
            var info = new TextureInfo { uTextureID = id, nTextureIndex = 3, bLoadSuccess = true };
            TextureInfo reported = null;
            MaterialMgr.LoadTextureFinishedCallback callback = (index, textureInfo) => reported = textureInfo;
            if (batch)
                TextureManager.Instance.MultiLoadTextures(new List<TextureInfo> { info }, callback);
            else
                TextureManager.Instance.LoadTexture(id, 3, info, callback);

            TestWorld.RunUntil(() => reported != null, "no callback");
            // The callback hands back the same TextureInfo object the load was given.
            Assert.Same(info, reported);
            Assert.False(reported.bLoadSuccess);
        }

        // A map saved with a local texture whose folder is put in only after the new session started: the folder is
        // registered under its saved id, which is free, and its record holds that id.
        [Fact]
        public void ALocalFolderPutInAfterStartIsRegisteredUnderItsFreeSavedId()
        {
            TerrainMap map = CreateTerrain(TerrainType.Voxel_Terrain);
            uint rock = LocalId("Rock");
            MaterialMgr.Instance.ApplyTextureByID(rock);
            RunUntil(() => MaterialMgr.Instance.GetTextureInfoByIndex(1).bLoadSuccess);
            string dir = Path.Combine(m_Folder, "maps") + "/";
            Directory.CreateDirectory(dir);
            map.SaveToFile(dir + "rock", dir + "rock", dir);
            TerrainMgr.Instance.DestroyTerrain(null, true);
            EngineLoop.RunFrame();

            string away = LocalTextures + "Rock/ProRock-away";
            // ProRock is away only while Init runs, so the session starts without it. The finally
            // puts it back even if Init throws.
            Directory.Move(ProRockFolder, away);
            try
            {
                TerrainMgr.Instance.Init();
            }
            finally
            {
                Directory.Move(away, ProRockFolder);
            }
            // Rock's saved id is unregistered at this point, so it is the load of the saved map
            // that registers the folder again.
            Assert.Null(TextureManager.Instance.GetTextureInfo(rock));
            bool loaded = false;
            TerrainMgr.Instance.Load(dir + "rock" + ConfigSerializer.m_strConfigFileExtension, dir, RuntimeMode.Edit, ok => loaded = ok);
            RunUntil(() => MaterialMgr.Instance.GetTextureInfoByIndex(1)?.bLoadSuccess == true);
            Assert.True(loaded);

            Assert.Equal(rock, MaterialMgr.Instance.GetTextureInfoByIndex(1).uTextureID);
            Assert.Equal(rock, TextureManager.Instance.GetTextureInfo(rock).uId);
        }

        // A tag's list answers once a blend texture in it is registered, also when its surface and side textures are
        // not registered yet and are fetched first.
        [Fact]
        public void ATagListHoldsABlendWhoseFacesAreFetchedFirst()
        {
            StartServer();
            // The blend record names Sand and Mud by json guid. Neither is registered in this
            // session, so both must be fetched before the blend can be.
            File.WriteAllText(Path.Combine(m_Folder, "json", BlendJsonGuid + ".json"),
                "{\"TerraTexture\":{\"CustomBlendMaterialData\":{\"SurfaceJsonGuid\":\"" + ServerJsonGuid + "\",\"SurfaceName\":\"Sand\","
                + "\"SidefaceJsonGuid\":\"" + MudJsonGuid + "\",\"SidefaceName\":\"Mud\"}}}");
            EngineLoop.Reset();
            TerrainMgr.Instance.Init();
            UseServer();

            List<uint> ids = null;
            // The third argument answers the tag query directly with a single ResourceData for the
            // blend record.
            TextureManager.Instance.GetNDRListTextureID("Blend", list => ids = new List<uint>(list),
                (tags, answer) => answer(new List<ResourceData> { new ResourceData { guid = BlendJsonGuid, name = "SandMud" } }));
            RunUntil(() => ids != null);

            // Assert.Single returns the one id, which TextureManager records as a Blend.
            uint blend = Assert.Single(ids);
            Assert.Equal(TextureDataType.Blend, TextureManager.Instance.GetTextureDataType(blend));
        }
    }
}
