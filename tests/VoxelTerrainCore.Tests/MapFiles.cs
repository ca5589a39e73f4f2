using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace VoxelTerrainCore.Tests
{
    // The current map saved by TerrainMgr.SaveToFile and loaded back by TerrainMgr.Load from its config, as
    // SaveLoadTests does: the terrain destroyed in between (the manager kept), so what the new one holds comes from
    // the files. They go under <project>/Temp/ and are deleted after, with the brush settings the save writes.
    static class MapFiles
    {
        const string Name = "map-files-test";

        public static TerrainMap SaveAndLoad(RuntimeMode mode = RuntimeMode.Edit)
        {
            string root = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/'));
            string folder = root + "/Temp/MapFiles-" + Guid.NewGuid().ToString("N") + "/";
            Directory.CreateDirectory(folder);
            try
            {
                List<string> paths = null;
                TerrainMgr.Instance.SaveToFile(folder, folder, Name, p => paths = p);
                TerrainMgr.Instance.DestroyTerrain(null, false);
                EngineLoop.RunFrame();
                bool? loaded = null;
                TerrainMgr.Instance.Load(paths[1], root, mode, ok => loaded = ok);
                Assert.True(loaded);
                EngineLoop.RunFrames(5);        // a voxel map loads its other objects 0.1 s after its chunks
                return TerrainMap.GetInstance();
            }
            finally
            {
                TestWorld.DeleteSaved(folder, Name);
            }
        }
    }
}
