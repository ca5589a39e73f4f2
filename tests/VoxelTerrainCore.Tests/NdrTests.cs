using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using LitJson;
using NdrServer;
using TerrainFactoryPlugin;
using UnityEngine;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // The resource server client against the replacement server on a free port, and the local bundle loader.
    // The answers come from coroutines once the downloads are in, so each test runs frames until its callback came.
    public class NdrTests : IDisposable
    {
        const string ConfigId = "5b0d3c1e-0000-4000-8000-000000000001";
        const string MapId = "5b0d3c1e-0000-4000-8000-000000000002";
        const string DecorationId = "5b0d3c1e-0000-4000-8000-000000000003";
        const string TextureId = "5b0d3c1e-0000-4000-8000-000000000004";
        const string DecorationJsonGuid = "5b0d3c1e-0000-4000-8000-000000000005";
        const string TextureJsonGuid = "5b0d3c1e-0000-4000-8000-000000000006";
        const string UnknownId = "5b0d3c1e-0000-4000-8000-0000000000ff";
        const string ConfigText = "{\"body\":{\"VoxelTerrainConfig\":{\"strMapFileGuid\":\"" + MapId + "\"}}}";
        const string MapName = "山谷.NewVoxelTerra";
        static readonly byte[] MapBytes = { 0x50, 0x4b, 3, 4, 0, 1, 2, 255 };

        readonly string m_Folder = Path.Combine(Path.GetTempPath(), "ndr-tests-" + Guid.NewGuid().ToString("N"));
        readonly ResourceServer m_Server;
        readonly DownLoadResourceFromNDR m_Client;

        public NdrTests()
        {
            EngineLoop.Reset();
            Publish(ConfigId, "山谷.assetbundle.config", System.Text.Encoding.UTF8.GetBytes(ConfigText));
            Publish(MapId, MapName, MapBytes);
            Publish(DecorationId, "pine.assetbundle", Bundle("Pine.prefab.json", System.Text.Encoding.UTF8.GetBytes("{\"name\":\"Pine\"}")));
            Publish(TextureId, "rock.assetbundle", Bundle("rock.png", new Texture2D(4, 2).EncodeToPNG()));
            Directory.CreateDirectory(Path.Combine(m_Folder, "json"));
            File.WriteAllText(Path.Combine(m_Folder, "json", DecorationJsonGuid + ".json"),
                "{\"TerraDecoration\":{\"data\":{\"name\":\"Pine\",\"uid\":\"" + DecorationId + "\",\"placeType\":\"ground\"}}}");
            File.WriteAllText(Path.Combine(m_Folder, "json", TextureJsonGuid + ".json"), "{\"TerraTexture\":{\"data\":{\"name\":\"Rock\"}}}");

            m_Server = new ResourceServer(m_Folder);
            // The client reads the server's address from the settings when it is made (in TerrainMgr.Init):
            // point them at this server for that moment only.
            string settings = Application.streamingAssetsPath + "/Config/NDRConfig.json";
            string shipped = File.ReadAllText(settings);
            File.WriteAllText(settings, "{\"NDRServerUrl\":\"" + m_Server.Url + "\"}");
            try
            {
                m_Client = new DownLoadResourceFromNDR();
            }
            finally
            {
                File.WriteAllText(settings, shipped);
            }
            AssetBundleLoader.Instance.SetDownLoadResource(m_Client);
            AssetBundleLoader.Instance.SetLoadLocalResource(new LoadLocalResource());
        }

        public void Dispose()
        {
            m_Server.Dispose();
            EngineLoop.Reset();
            Directory.Delete(m_Folder, true);
        }

        void Publish(string resourceId, string fileName, byte[] data)
        {
            string dir = Path.Combine(m_Folder, "resources", resourceId);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, fileName), data);
        }

        static byte[] Bundle(string entry, byte[] data)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            using (Stream s = zip.CreateEntry(entry).Open())
                s.Write(data, 0, data.Length);
            return ms.ToArray();
        }

        // Runs frames until the callback came (the downloads finish in real time, not in frames).
        static void RunUntil(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(20))
            {
                EngineLoop.RunFrame();
                Thread.Sleep(1);
            }
            Assert.True(done(), "no answer from the resource server");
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
            m_Client.LoadJsonDatasByJsonGuids(new List<string> { TextureJsonGuid, UnknownId, DecorationJsonGuid }, jsons => list = jsons);
            m_Client.LoadJsonDatasByJsonGuids(new HashSet<string> { DecorationJsonGuid, TextureJsonGuid }, jsons => map = jsons);
            RunUntil(() => one != null && list != null && map != null);

            Assert.Equal("Rock", (string)one["TerraTexture"]["data"]["name"]);
            Assert.Equal(3, list.Count);
            Assert.Equal("Rock", (string)list[0]["TerraTexture"]["data"]["name"]);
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
            TerrainMgr.Instance.Load(RuntimeMode.Edit, UnknownId, new GameObject("camera").AddComponent<Camera>(),
                new DefaultLoadTerrainEvent((success, go) => { created = success; terrain = go; }, progress.Add));
            TerrainMgr.Instance.LoadNDRTerrain(UnknownId, "山谷.assetbundle.config", RuntimeMode.Play, (success, go) => ndrLoaded = success);
            RunUntil(() => created.HasValue && ndrLoaded.HasValue);

            Assert.False(created.Value);
            Assert.Null(terrain);
            Assert.Equal(new[] { 0.05f, 0.1f, 0.15f }, progress);
            Assert.False(ndrLoaded.Value);
        }

        [Fact]
        public void LocalBundlesLoadThroughLoadLocalResource()
        {
            string dir = Path.Combine(m_Folder, "【】【Pine】【tree】【】", "windows");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "pine.assetbundle"), Bundle("Pine.prefab.json", System.Text.Encoding.UTF8.GetBytes("{\"name\":\"Pine\"}")));
            File.WriteAllBytes(Path.Combine(m_Folder, "rock.assetbundle"), Bundle("rock.png", new Texture2D(4, 2).EncodeToPNG()));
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
    }
}
