using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // The setup the terrain tests share: TerrainMgr started with a main camera, a terrain of a kind made through
    // CreateTerrain, the teardown, frames run in real time, and the replacement resource server's folder and client.
    static class TestWorld
    {
        // A "Main Camera" at the position, TerrainMgr.Init and the camera handed to the manager.
        public static Camera StartWithCamera(Vector3 position)
        {
            var go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = position;
            TerrainMgr.Instance.Init();
            Camera camera = go.AddComponent<Camera>();
            TerrainMgr.Instance.InitCamera(camera);
            return camera;
        }

        // A terrain of the type and size made by TerrainMgr.CreateTerrain (with the texture id), then the frames.
        public static TerrainMap Create(TerrainType type, Vector3 size, int frames, uint textureId = 0)
        {
            TerrainMap map = TerrainMgr.Instance.CreateTerrain(new TerraSetInfo
            {
                TerraSize = size,
                m_lFillAreaList = new List<FillAreaInfo>(),
                terrainType = type,
                uTerraTextureID = textureId,
            });
            EngineLoop.RunFrames(frames);
            return map;
        }

        // A 32 x 16 x 32 terrain of the type after a new engine and TerrainMgr.Init with no camera given (the terrain
        // takes Camera.main), then a frame.
        public static TerrainMap CreateWithoutCamera(TerrainType type)
        {
            EngineLoop.Reset();
            TerrainMgr.Instance.Init();
            return Create(type, new Vector3(32, 16, 32), 1);
        }

        // The terrain destroyed with its manager (the manager alone when none is left), and the engine reset.
        public static void Destroy()
        {
            if (TerrainMgr.Instance.HasTerrain())
            {
                TerrainMgr.Instance.DestroyTerrain(null, true);
            }
            else
            {
                TerrainMgr.Instance.Destory();
            }
            EngineLoop.Reset();
        }

        // Runs frames until done, for up to 20 s (downloads finish in real time, not in frames).
        public static void RunUntil(Func<bool> done, string message)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(20))
            {
                EngineLoop.RunFrame();
                Thread.Sleep(1);
            }
            Assert.True(done(), message);
        }

        // What a save under <project>/Temp left: the map folder, and the brush settings SaveToFile writes under
        // StreamingAssets (there when the test saved); then Temp and the brush settings' folders when nothing else is in
        // them, so that no test leaves them behind or finds them made by another.
        public static void DeleteSaved(string folder, string name)
        {
            string root = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/'));
            string brushes = Application.streamingAssetsPath + "/VoxelTerrainConfig/Data/BrushData";
            Directory.Delete(folder, true);
            if (File.Exists(brushes + "/" + name + ".txt"))
                File.Delete(brushes + "/" + name + ".txt");
            DeleteEmptyFolders(root + "/Temp", root);
            DeleteEmptyFolders(brushes, Application.streamingAssetsPath);
        }

        // The folder and those above it, up to the top one left out, while they are empty.
        static void DeleteEmptyFolders(string folder, string top)
        {
            for (; folder != top && Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0; folder = Path.GetDirectoryName(folder))
                Directory.Delete(folder);
        }

        // A file the replacement resource server (serving the folder) hands out under the resource id.
        public static void Publish(string folder, string resourceId, string fileName, byte[] data)
        {
            string dir = Path.Combine(folder, "resources", resourceId);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, fileName), data);
        }

        // The NDR client for the server at the url: it reads the address from NDRConfig.json when it is made, so the
        // settings name the server for that moment and the shipped ones are put back.
        public static DownLoadResourceFromNDR NdrClient(string url)
        {
            string settings = Application.streamingAssetsPath + "/Config/NDRConfig.json";
            string shipped = File.ReadAllText(settings);
            File.WriteAllText(settings, "{\"NDRServerUrl\":\"" + url + "\"}");
            try
            {
                return new DownLoadResourceFromNDR();
            }
            finally
            {
                File.WriteAllText(settings, shipped);
            }
        }
    }
}
