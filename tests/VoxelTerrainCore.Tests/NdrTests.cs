/*
 * Each test gets its own folder under Temp, where the constructor publishes four resources and
 * writes two JSON records, then serves that folder with a ResourceServer and installs a client on
 * AssetBundleLoader. Some tests call the client directly and run frames until their callbacks
 * fire. Others open a session with Start, build a terrain, save and republish it with
 * SaveAndPublish, then load it back by id. Those loads report through Listener into the shared
 * fields m_Progress, m_Created, m_Terrain and m_Attachments, which AssertLoaded reads. Dispose
 * stops the server, clears the engine loop, destroys the session and deletes what SaveToFile
 * wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LitJson;
using NdrServer;
using TerrainFactoryPlugin;
using UnityEngine;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // The resource server client against the replacement server on a free port, and the local bundle loader.
    // The answers come from coroutines once the downloads are in, so each test runs frames until its callback came.
    // Then maps saved by TerrainMgr.SaveToFile, published as the resource server keeps them (the config under one id,
    // the map under the id the config names), loaded by id through TerrainMgr.
    public class NdrTests : IDisposable
    {
        /// <summary>
        /// Fixed ids let the config text and the JSON records written below point at one another;
        /// UnknownId is never published, so every request for it finds nothing.
        /// </summary>
        const string ConfigId = "5b0d3c1e-0000-4000-8000-000000000001";
        const string MapId = "5b0d3c1e-0000-4000-8000-000000000002";
        const string DecorationId = "5b0d3c1e-0000-4000-8000-000000000003";
        const string TextureId = "5b0d3c1e-0000-4000-8000-000000000004";
        const string DecorationJsonGuid = "5b0d3c1e-0000-4000-8000-000000000005";
        const string TextureJsonGuid = "5b0d3c1e-0000-4000-8000-000000000006";
        const string UnknownId = "5b0d3c1e-0000-4000-8000-0000000000ff";
        const string SavedConfigId = "5b0d3c1e-0000-4000-8000-000000000007";
        const string SavedMapId = "5b0d3c1e-0000-4000-8000-000000000008";
        const string SavedName = "ndr-load-test";
        /// <summary>
        /// The config names MapId as its map file, which is how a config leads to its map on the
        /// server.
        /// </summary>
        const string ConfigText = "{\"body\":{\"VoxelTerrainConfig\":{\"strMapFileGuid\":\"" + MapId + "\"}}}";
        const string MapName = "山谷.NewVoxelTerra";
        /// <summary>
        /// The tests only compare these bytes with the downloaded stream, one for one.
        /// </summary>
        static readonly byte[] MapBytes = { 0x50, 0x4b, 3, 4, 0, 1, 2, 255 };

        // Under <project>/Temp: SaveToFile stores the map's path relative to the folder above Assets.
        static readonly string Root = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/'));
        /// <summary>
        /// A new Guid per instance keeps each test's files apart; xUnit builds a new instance of
        /// the class for every test.
        /// </summary>
        readonly string m_Folder = Root + "/Temp/NdrTests-" + Guid.NewGuid().ToString("N");
        readonly List<float> m_Progress = new List<float>();
        /// <summary>
        /// Stays null until a load's end callback reports success or failure, so RunUntil can wait
        /// on HasValue.
        /// </summary>
        bool? m_Created;
        GameObject m_Terrain;
        GameObject m_Attachments;
        readonly ResourceServer m_Server;
        readonly DownLoadResourceFromNDR m_Client;

        public NdrTests()
        {
            // Clears frames and recorded exceptions left by an earlier test before anything is
            // published.
            EngineLoop.Reset();
            Publish(ConfigId, "山谷.assetbundle.config", System.Text.Encoding.UTF8.GetBytes(ConfigText));
            Publish(MapId, MapName, MapBytes);
            // Each bundle is a zip with one entry: a prefab record for the decoration, and a 4 x 2
            // PNG for the texture, whose size the texture tests check.
            Publish(DecorationId, "pine.assetbundle", Bundle("Pine.prefab.json", System.Text.Encoding.UTF8.GetBytes("{\"name\":\"Pine\"}")));
            Publish(TextureId, "rock.assetbundle", Bundle("rock.png", new Texture2D(4, 2).EncodeToPNG()));
            Directory.CreateDirectory(Path.Combine(m_Folder, "json"));
            // Records sit in json/<guid>.json; the decoration record's uid is DecorationId, so the
            // client can go from the record to the bundle.
            File.WriteAllText(Path.Combine(m_Folder, "json", DecorationJsonGuid + ".json"),
                "{\"TerraDecoration\":{\"data\":{\"name\":\"Pine\",\"uid\":\"" + DecorationId + "\",\"placeType\":\"ground\"}}}");
            File.WriteAllText(Path.Combine(m_Folder, "json", TextureJsonGuid + ".json"),
                "{\"TerraTexture\":{\"data\":{\"name\":\"Rock\",\"uid\":\"" + TextureId + "\"}}}");

            // Publishing happens before the server starts, so the server sees every resource from
            // its first request.
            m_Server = new ResourceServer(m_Folder);
            // Registered on AssetBundleLoader as well, so loads that go through TerrainMgr use
            // this same client.
            m_Client = TestWorld.NdrClient(m_Server.Url);
            // Local bundles are read by a fresh LoadLocalResource, used by the last two tests.
            AssetBundleLoader.Instance.SetDownLoadResource(m_Client);
            AssetBundleLoader.Instance.SetLoadLocalResource(new LoadLocalResource());
        }

        public void Dispose()
        {
            // The server stops first, then the loop and session are cleared; DeleteSaved removes
            // the files SaveToFile wrote under SavedName.
            m_Server.Dispose();
            EngineLoop.Reset();
            TerrainMgr.Instance.Destory();
            TestWorld.DeleteSaved(m_Folder, SavedName);
        }

        // A session as the program starts one; the client TerrainMgr.Init makes from the shipped settings is
        // replaced by this test's.
        void Start()
        {
            // The tag lets Camera.main find this camera, which later tests pass to the loads.
            var go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0, 36, 0);
            // Init comes before InitCamera and before the client is set again below, since Init
            // installs a client of its own.
            TerrainMgr.Instance.Init();
            TerrainMgr.Instance.InitCamera(go.AddComponent<Camera>());
            AssetBundleLoader.Instance.SetDownLoadResource(m_Client);
        }

        // Saves the terrain, publishes its config under SavedConfigId and its map under SavedMapId, and starts a new
        // session: what loads next comes from the server only.
        void SaveAndPublish()
        {
            List<string> paths = null;
            // The callback hands back the written paths: paths[0] is the map file and paths[1] the
            // config, as the next lines use them.
            TerrainMgr.Instance.SaveToFile(m_Folder + "/", m_Folder + "/", SavedName, p => paths = p);
            // Rewrites the saved config to name SavedMapId, the id its map is published under
            // next; otherwise the config would name a map the server does not hold.
            TerrainMap.GetInstance().SetConfigFileMapFileGuid(paths[1], SavedMapId, Root);
            Publish(SavedConfigId, Path.GetFileName(paths[1]), File.ReadAllBytes(paths[1]));
            Publish(SavedMapId, Path.GetFileName(paths[0]), File.ReadAllBytes(paths[0]));
            // Exceptions from the save are checked before EngineLoop.Reset clears them.
            Assert.Empty(EngineLoop.Exceptions);
            EngineLoop.Reset();
            // Destroying the session drops the local terrain, so the loads that follow can only
            // get it from the server.
            TerrainMgr.Instance.Destory();
            Start();
        }

        // A listener that records what reaches the caller.
        LoadTerrainEvent Listener()
        {
            // Cleared on every call, so each load is judged only on its own callbacks.
            m_Progress.Clear();
            m_Created = null;
            m_Terrain = m_Attachments = null;
            // The three delegates record the end result with its object, each progress value, and
            // the object the third callback receives, which AssertLoaded expects to be the terrain
            // too.
            return new DefaultLoadTerrainEvent((success, go) => { m_Created = success; m_Terrain = go; }, m_Progress.Add, go => m_Attachments = go);
        }

        // Runs frames until the load reported its end, then checks the terrain came in the mode asked, with the
        // progress rising from 0.05 through TerrainMap's 0.3 to 1 and the callbacks naming the terrain object.
        void AssertLoaded(RuntimeMode mode)
        {
            // Waiting for both the end callback and a progress of 1 means the whole progress list
            // is in before it is checked.
            RunUntil(() => m_Created.HasValue && m_Progress.Contains(1f));
            Assert.True(m_Created.Value);
            TerrainMap map = TerrainMap.GetInstance();
            Assert.Same(map.gameObject, m_Terrain);
            Assert.Same(map.gameObject, m_Attachments);
            Assert.Equal(mode, map.GetMapRunTimeMode());
            // Equal to its own sorted copy means the progress never went down, for example 0.05,
            // 0.1, 0.3, 1.
            Assert.Equal(m_Progress.OrderBy(p => p), m_Progress);
            Assert.Equal(0.05f, m_Progress[0]);
            Assert.Contains(0.3f, m_Progress);
            Assert.Equal(1f, m_Progress.Last());
        }

        static float Height(float x, float z)
        {
            // A false answer means no ground at that point; the message names the coordinates that
            // failed.
            Assert.True(TerrainMgr.Instance.TryGetHeight(new Vector2(x, z), out float h), "no ground at " + x + ", " + z);
            return h;
        }

        void Publish(string resourceId, string fileName, byte[] data)
        {
            TestWorld.Publish(m_Folder, resourceId, fileName, data);
        }

        static byte[] Bundle(string entry, byte[] data)
        {
            // The archive is disposed before ToArray, because in Create mode ZipArchive writes its
            // directory on dispose; leaveOpen keeps the MemoryStream usable afterwards.
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            using (Stream s = zip.CreateEntry(entry).Open())
                s.Write(data, 0, data.Length);
            return ms.ToArray();
        }

        // Runs frames until the callback came (the downloads finish in real time, not in frames).
        static void RunUntil(Func<bool> done)
        {
            // Fails with the message if the callback never arrives, then checks that no frame
            // threw while waiting.
            TestWorld.RunUntil(done, "no answer from the resource server");
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ConfigTextAndMapFileComeByResourceId()
        {
            string config = null;
            Stream map = null;
            string mapName = null;
            m_Client.LoadTerrainConfigFileFromNDR(ConfigId, text => config = text);
            m_Client.LoadTerrainFileFromNDR(MapId, (stream, name) => { map = stream; mapName = name; });
            // Still null right after the call, which shows the answer comes in a later frame.
            Assert.Null(config);   // answered in a later frame
            RunUntil(() => config != null && map != null);

            Assert.Equal(ConfigText, config);
            Assert.Equal(MapName, mapName);
            var bytes = new MemoryStream();
            map.CopyTo(bytes);
            Assert.Equal(MapBytes, bytes.ToArray());
        }

        [Fact]
        public void DecorationComesThroughItsJsonRecord()
        {
            TerraDecorationWrapper wrapper = null;
            GameObject decoration = null;
            // Chained: the record names the decoration's resource id, and only then is the bundle
            // requested, so the test waits on the last answer.
            m_Client.LoadObjectByJsonResourceId<TerraDecorationWrapper>(DecorationJsonGuid, w =>
            {
                wrapper = w;
                m_Client.LoadDecorationFromNDR(w.TerraDecoration.ResourceId, go => decoration = go);
            });
            RunUntil(() => decoration != null);

            Assert.Equal("Pine", wrapper.TerraDecoration.Name);
            Assert.Equal("ground", wrapper.TerraDecoration.PlaceType);
            Assert.Equal("Pine", decoration.name);
        }

        [Fact]
        public void JsonRecordsComeByGuidInRequestOrder()
        {
            JsonData one = null;
            List<JsonData> list = null;
            Dictionary<string, JsonData> map = null;
            m_Client.LoadJsonDataByJsonGuid(TextureJsonGuid, json => one = json);
            // The list form answers in request order with a null slot for the unknown id; the set
            // form answers with a dictionary keyed by guid.
            m_Client.LoadJsonDatasByJsonGuids(new List<string> { TextureJsonGuid, UnknownId, DecorationJsonGuid }, jsons => list = jsons);
            m_Client.LoadJsonDatasByJsonGuids(new HashSet<string> { DecorationJsonGuid, TextureJsonGuid }, jsons => map = jsons);
            RunUntil(() => one != null && list != null && map != null);

            Assert.Equal("Rock", (string)one["TerraTexture"]["data"]["name"]);
            Assert.Equal(3, list.Count);
            Assert.Equal("Rock", (string)list[0]["TerraTexture"]["data"]["name"]);
            // The unknown id keeps its slot as null, so the other records keep their indexes.
            Assert.Null(list[1]);
            Assert.Equal(DecorationId, (string)list[2]["TerraDecoration"]["data"]["uid"]);
            Assert.Equal(2, map.Count);
            Assert.Equal(DecorationId, (string)map[DecorationJsonGuid]["TerraDecoration"]["data"]["uid"]);
            Assert.True(map[TextureJsonGuid].ContainsKey("TerraTexture"));
        }

        [Fact]
        public void TexturesComeFromTheirBundlesInRequestOrder()
        {
            Texture2D one = null;
            List<Texture2D> list = null;
            m_Client.LoadTextureFromNDR(TextureId, texture => one = texture);
            // Unknown id first: its slot is null, and the texture still lands at index 1.
            m_Client.LoadTexturesFromNDR(new List<string> { UnknownId, TextureId }, textures => list = textures);
            RunUntil(() => one != null && list != null);

            Assert.Equal(4, one.width);
            Assert.Equal(2, one.height);
            Assert.Null(list[0]);
            Assert.Equal(4, list[1].width);
        }

        [Fact]
        public void UnknownIdsAnswerNull()
        {
            int answers = 0;
            // Each variable starts non-null, so the null checks prove the callbacks set null
            // rather than never ran; answers counts all six replies.
            string config = "";
            Stream map = Stream.Null;
            string mapName = "";
            GameObject decoration = new GameObject("x");
            TerraDecorationWrapper wrapper = new TerraDecorationWrapper();
            JsonData json = new JsonData();
            Texture2D texture = new Texture2D(1, 1);
            m_Client.LoadTerrainConfigFileFromNDR(UnknownId, text => { config = text; answers++; });
            m_Client.LoadTerrainFileFromNDR(UnknownId, (stream, name) => { map = stream; mapName = name; answers++; });
            m_Client.LoadDecorationFromNDR(UnknownId, go => { decoration = go; answers++; });
            m_Client.LoadObjectByJsonResourceId<TerraDecorationWrapper>(UnknownId, w => { wrapper = w; answers++; });
            m_Client.LoadJsonDataByJsonGuid(UnknownId, j => { json = j; answers++; });
            m_Client.LoadTextureFromNDR(UnknownId, t => { texture = t; answers++; });
            RunUntil(() => answers == 6);

            Assert.Null(config);
            Assert.Null(map);
            Assert.Null(mapName);
            Assert.Null(decoration);
            Assert.Null(wrapper);
            Assert.Null(json);
            Assert.Null(texture);
        }

        [Fact]
        public void LoadOfAnUnknownIdEndsInTheFailureCallback()
        {
            var progress = new List<float>();
            bool? created = null;
            GameObject terrain = new GameObject("x");
            bool? ndrLoaded = null;
            bool? mapLoaded = null;
            Start();
            // Loads by an id the server lacks, while the two LoadNDRTerrain calls below try it as
            // a config name and as a map name.
            TerrainMgr.Instance.Load(RuntimeMode.Edit, UnknownId, new GameObject("camera").AddComponent<Camera>(),
                new DefaultLoadTerrainEvent((success, go) => { created = success; terrain = go; }, progress.Add));
            TerrainMgr.Instance.LoadNDRTerrain(UnknownId, "山谷.assetbundle.config", RuntimeMode.Play, (success, go) => ndrLoaded = success);
            TerrainMgr.Instance.LoadNDRTerrain(UnknownId, MapName, RuntimeMode.Edit, (success, go) => mapLoaded = success);
            RunUntil(() => created.HasValue && ndrLoaded.HasValue && mapLoaded.HasValue);

            Assert.False(created.Value);
            Assert.Null(terrain);
            // The load reports its first three steps and stops; nothing past 0.15 arrives.
            Assert.Equal(new[] { 0.05f, 0.1f, 0.15f }, progress);
            Assert.False(ndrLoaded.Value);
            Assert.False(mapLoaded.Value);
        }

        [Fact]
        public void ConfigWithoutItsMapOnTheServer_EndsInTheFailureCallback()
        {
            Start();
            // Both configs parse, but the first has no map guid and the second names UnknownId, so
            // neither map can be found.
            const string Head = "{\"body\":{\"VoxelTerrainConfig\":{\"Version\":1.0,\"strTerrainType\":\"voxel\",\"Material\":{\"MaterialConfigData\":[]}";
            var configs = new[] { Head + "}}}", Head + ",\"strMapFileGuid\":\"" + UnknownId + "\"}}}" };
            for (int i = 0; i < configs.Length; i++)
            {
                // Gives ids ending in 10 and 11, clear of the fixed ids above.
                string id = "5b0d3c1e-0000-4000-8000-00000000001" + i;
                Publish(id, "broken.assetbundle.config", System.Text.Encoding.UTF8.GetBytes(configs[i]));
                TerrainMgr.Instance.LoadEditModeTerrain(id, Camera.main, Listener());
                RunUntil(() => m_Created.HasValue);
                Assert.False(m_Created.Value, configs[i]);
                // The attachments callback never runs when the load fails.
                Assert.Null(m_Attachments);
            }
        }

        [Fact]
        public void VoxelMap_PublishedUnderAConfigId_LoadsByIdInEditAndThenPlayMode_WithItsServerTexture()
        {
            Start();
            // Builds a 32-wide voxel terrain and raises the hill whose heights SaveLoadTests.Hill
            // and Ground hold.
            SaveLoadTests.Raise((VoxelTerrain)SaveLoadTests.Create(TerrainType.Voxel_Terrain, 32));
            uint rock = 0;
            // The texture comes from its JSON record through the client; a non-zero id marks
            // success, and applying it makes the save include it.
            TextureManager.Instance.AddTextureByJsonGuid(TextureJsonGuid, (success, id) => rock = id);
            RunUntil(() => rock != 0);
            MaterialMgr.Instance.ApplyTextureByID(rock);
            SaveAndPublish();
            var camera = Camera.main;

            TerrainMgr.Instance.LoadEditModeTerrain(SavedConfigId, camera, Listener());
            AssertLoaded(RuntimeMode.Edit);
            Assert.IsType<VoxelTerrain>(TerrainMap.GetInstance());
            Assert.Equal(SaveLoadTests.Hill, Height(0.6f, -0.7f), 3);
            Assert.Equal(SaveLoadTests.Ground, Height(-10, 7), 3);
            TextureInfo texture = MaterialMgr.Instance.GetTextureInfoByIndex(MaterialMgr.Instance.GetTextureIndexByTextureID(rock));
            // The texture loads after the terrain; its 4 x 2 size shows it came from the server's
            // bundle.
            RunUntil(() => texture.bLoadSuccess);
            Assert.Equal((4, 2), (texture.diffuse.width, texture.diffuse.height));

            // The same config again, now in Play mode, replaces the terrain just loaded.
            TerrainMgr.Instance.LoadPlayModeTerrain(SavedConfigId, camera, Listener());
            AssertLoaded(RuntimeMode.Play);
            Assert.Equal(SaveLoadTests.Hill, Height(0.6f, -0.7f), 3);
            Assert.Equal(SaveLoadTests.Ground, Height(-10, 7), 3);
        }

        [Fact]
        public void HeightMap_PublishedUnderAConfigId_LoadsByIdInEditMode_AndThroughLoadNDRTerrainInPlayMode()
        {
            Start();
            SaveLoadTests.ApplyTextures(TerrainType.HeightMap_Terrain);
            var map = (HeightMapTerrain)TerrainMgr.Instance.CreateTerrain(new TerraSetInfo
            {
                TerraSize = new Vector3(32, 2, 32),
                uTerraTextureID = 11,
                terrainType = TerrainType.HeightMap_Terrain,
            });
            // Other points keep the height checked at (8, 8) below, which is 2.
            map.SetHeightMapValue(10, 20, 4);                            // world (-6, 4)
            // One frame lets the change take effect before the save.
            EngineLoop.RunFrame();
            SaveAndPublish();

            TerrainMgr.Instance.Load(RuntimeMode.Edit, SavedConfigId, Camera.main, Listener());
            AssertLoaded(RuntimeMode.Edit);
            Assert.IsType<HeightMapTerrain>(TerrainMap.GetInstance());
            Assert.Equal(4f, Height(-6, 4), 3);
            Assert.Equal(2f, Height(8, 8), 3);

            bool? loaded = null;
            GameObject terrain = null;
            // Loads by config id given the config's file name, and reports through a plain success
            // callback.
            TerrainMgr.Instance.LoadNDRTerrain(SavedConfigId, SavedName + ".assetbundle.config", RuntimeMode.Play, (success, go) => { loaded = success; terrain = go; });
            RunUntil(() => loaded.HasValue);
            Assert.True(loaded.Value);
            Assert.Same(TerrainMap.GetInstance().gameObject, terrain);
            Assert.Equal(RuntimeMode.Play, TerrainMap.GetInstance().GetMapRunTimeMode());
            Assert.Equal(4f, Height(-6, 4), 3);
            Assert.Equal(2f, Height(8, 8), 3);
        }

        [Fact]
        public void VoxelMap_PublishedUnderItsOwnId_LoadsThroughLoadNDRTerrainInBothModes()
        {
            Start();
            SaveLoadTests.Raise((VoxelTerrain)SaveLoadTests.Create(TerrainType.Voxel_Terrain, 32));
            SaveAndPublish();

            foreach (RuntimeMode mode in new[] { RuntimeMode.Edit, RuntimeMode.Play })
            {
                bool? loaded = null;
                GameObject terrain = null;
                // The map id with the map's file name loads the map itself, with no config.
                TerrainMgr.Instance.LoadNDRTerrain(SavedMapId, SavedName + ".NewVoxelTerra", mode, (success, go) => { loaded = success; terrain = go; });
                RunUntil(() => loaded.HasValue);
                // A few more frames before the checks, in both modes.
                EngineLoop.RunFrames(3);
                Assert.True(loaded.Value);
                Assert.Same(TerrainMap.GetInstance().gameObject, terrain);
                Assert.Equal(mode, TerrainMap.GetInstance().GetMapRunTimeMode());
                Assert.Equal(SaveLoadTests.Hill, Height(0.6f, -0.7f), 3);
                Assert.Equal(SaveLoadTests.Ground, Height(-10, 7), 3);
            }
        }

        [Fact]
        public void LocalBundlesLoadThroughLoadLocalResource()
        {
            // The bundle sits in a windows subfolder; GetLocalResPath builds its path from the
            // folder above for the PC platform.
            string dir = Path.Combine(m_Folder, "【】【Pine】【tree】【】", "windows");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "pine.assetbundle"), Bundle("Pine.prefab.json", System.Text.Encoding.UTF8.GetBytes("{\"name\":\"Pine\"}")));
            File.WriteAllBytes(Path.Combine(m_Folder, "rock.assetbundle"), Bundle("rock.png", new Texture2D(4, 2).EncodeToPNG()));
            // A bundle holding no texture answers null in its slot, as the last check shows.
            File.WriteAllBytes(Path.Combine(m_Folder, "empty.assetbundle"), Bundle("readme.txt", new byte[] { 1 }));

            GameObject decoration = null;
            List<Texture2D> textures = null;
            string bundlePath = LocalResFolderStandard.GetLocalResPath(Path.GetDirectoryName(dir), LocalResFolderStandard.ResPlatform.PC);
            AssetBundleLoader.Instance.GetLoadLocalResource().LoadLocalGameObject(bundlePath, go => decoration = go);
            AssetBundleLoader.Instance.GetLoadLocalResource().LoadLocalTextures(
                new List<string> { Path.Combine(m_Folder, "rock.assetbundle"), Path.Combine(m_Folder, "empty.assetbundle") }, list => textures = list);
            RunUntil(() => decoration != null && textures != null);

            Assert.Equal("Pine", decoration.name);
            Assert.Equal(2, textures.Count);
            Assert.Equal(2, textures[0].height);
            Assert.Null(textures[1]);
        }

        [Fact]
        public void ALocalBundleAskedForTwiceInAFrameAnswersBothCallers()
        {
            string path = Path.Combine(m_Folder, "pine.assetbundle");
            File.WriteAllBytes(path, Bundle("Pine.prefab.json", System.Text.Encoding.UTF8.GetBytes("{\"name\":\"Pine\"}")));

            var answers = new List<GameObject>();
            // Two requests for the same path in one frame; both callers must be answered, and at
            // least one gets the pine.
            AssetBundleLoader.Instance.GetLoadLocalResource().LoadLocalGameObject(path, answers.Add);
            AssetBundleLoader.Instance.GetLoadLocalResource().LoadLocalGameObject(path, answers.Add);
            RunUntil(() => answers.Count == 2);

            Assert.Contains(answers, go => go != null && go.name == "Pine");
        }
    }
}
