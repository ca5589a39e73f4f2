// The host's part: what Unity and the calling game do. A camera, TerrainMgr.Instance.Init, a terrain
// created, frames run, results printed, the terrain destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore;

static class Program
{
    // dotnet run --project example -- [voxel|heightmap] [size] [height]
    static int Main(string[] args)
    {
        string kind = args.Length > 0 ? args[0] : "voxel";
        int size = args.Length > 1 ? int.Parse(args[1]) : 64;
        int height = args.Length > 2 ? int.Parse(args[2]) : 32;

        var cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        Camera camera = cameraObject.AddComponent<Camera>();
        cameraObject.transform.position = new Vector3(0f, height + 20f, 0f);

        TerrainMgr.Instance.Init();
        TerrainMgr.Instance.InitCamera(camera);
        Console.WriteLine("Init done");

        var info = new TerraSetInfo
        {
            TerraSize = new Vector3(size, height, size),
            uTerraTextureID = 0,
            m_lFillAreaList = new List<FillAreaInfo>(),
            terrainType = kind == "heightmap" ? TerrainType.HeightMap_Terrain : TerrainType.Voxel_Terrain,
        };
        TerrainMap map = TerrainMgr.Instance.CreateTerrain(info);
        EngineLoop.RunFrames(60);
        Console.WriteLine($"{kind} terrain created, map size {map.GetMapSize()}");
        int chunks = 0, triangles = 0;
        foreach (MeshFilter filter in map.GetComponentsInChildren<MeshFilter>())
        {
            if (!filter.gameObject.name.StartsWith("Renderer") || filter.sharedMesh == null) continue;
            chunks++;
            triangles += filter.sharedMesh.triangles.Length / 3;
        }
        Console.WriteLine($"chunk meshes: {chunks}, triangles: {triangles}");

        // The map is centred on the origin.
        foreach (var xz in new[] { new Vector2(1 - size / 2f, 1 - size / 2f), Vector2.zero, new Vector2(size / 2f - 1, size / 2f - 1) })
        {
            bool found = TerrainMgr.Instance.TryGetHeight(xz, out float h);
            Console.WriteLine($"height at {xz}: {(found ? h.ToString("0.###") : "none")}");
        }
        if (TerrainMgr.Instance.TryGetMaxHeight(out Vector3 top))
            Console.WriteLine($"highest point: {top}");

        bool destroyed = false;
        TerrainMgr.Instance.DestroyTerrain(() => destroyed = true, true);
        EngineLoop.RunFrame();
        Console.WriteLine($"destroyed: {destroyed}, has terrain: {TerrainMgr.Instance.HasTerrain()}");
        return 0;
    }
}
