// The host's part: what Unity and the calling game do. A camera, TerrainMgr.Instance.Init, a terrain
// created, frames run, results printed, the terrain destroyed.
using System;
using System.Collections.Generic;
using System.IO;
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

        // The ground texture: the first local texture a texture picker lists (StreamingAssets/LocalTextures/).
        uint textureId = 0;
        TextureManager.Instance.GetLocalListTextureID("Texture", ids => textureId = ids.Count > 0 ? ids[0] : 0);
        var info = new TerraSetInfo
        {
            TerraSize = new Vector3(size, height, size),
            uTerraTextureID = textureId,
            m_lFillAreaList = new List<FillAreaInfo>(),
            terrainType = kind == "heightmap" ? TerrainType.HeightMap_Terrain : TerrainType.Voxel_Terrain,
        };
        TerrainMap map = TerrainMgr.Instance.CreateTerrain(info);
        EngineLoop.RunFrames(60);
        Console.WriteLine($"{kind} terrain created, map size {map.GetMapSize()}");
        TextureInfo ground = MaterialMgr.Instance.GetTextureInfoByIndex(0);
        Console.WriteLine($"ground texture: {TextureManager.Instance.GetTextureName(textureId)}, diffuse {ground?.diffuse?.name}, loaded {ground?.bLoadSuccess}");
        int chunks = 0, triangles = 0;
        foreach (MeshFilter filter in map.GetComponentsInChildren<MeshFilter>())
        {
            // Voxel chunks draw in "Renderer" objects, height-map areas in "MeshShowObj".
            if (!(filter.gameObject.name.StartsWith("Renderer") || filter.gameObject.name == "MeshShowObj") || filter.sharedMesh == null) continue;
            chunks++;
            triangles += filter.sharedMesh.triangles.Length / 3;
        }
        Console.WriteLine($"chunk meshes: {chunks}, triangles: {triangles}");

        PrintHeights(size);
        if (map is HeightMapTerrain heightMap)
        {
            // A point every 2 m instead of every metre: the grid is resampled, the areas rebuilt.
            bool changed = heightMap.ChangePrecision(1);
            EngineLoop.RunFrames(2);
            Console.WriteLine($"precision changed: {changed}, grid step {heightMap.GetCurPrecison()} m, {heightMap.GetHeightMapLength()} points a side");
            PrintHeights(size);
        }

        PlaceDecorations(map, camera);
        SaveAndLoad(size);

        bool destroyed = false;
        TerrainMgr.Instance.DestroyTerrain(() => destroyed = true, true);
        EngineLoop.RunFrame();
        Console.WriteLine($"destroyed: {destroyed}, has terrain: {TerrainMgr.Instance.HasTerrain()}");
        return 0;
    }

    // Saved (map zip, config, brush settings) to a temporary folder under the project, since the config keeps the
    // map's path relative to the folder above Assets, then loaded back from the config in edit and in play mode.
    static void SaveAndLoad(int size)
    {
        string root = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/'));
        string folder = root + "/Temp/example-" + Guid.NewGuid().ToString("N") + "/";
        Directory.CreateDirectory(folder);
        List<string> files = null;
        TerrainMgr.Instance.SaveToFile(folder, folder, "example", paths => files = paths);
        Console.WriteLine($"saved: {string.Join(", ", files.ConvertAll(Path.GetFileName))}");
        foreach (RuntimeMode mode in new[] { RuntimeMode.Edit, RuntimeMode.Play })
        {
            bool loaded = false;
            TerrainMgr.Instance.Load(files[1], root, mode, ok => loaded = ok);
            EngineLoop.RunFrames(10);
            TextureInfo ground = MaterialMgr.Instance.GetTextureInfoByIndex(0);
            Console.WriteLine($"loaded in {mode} mode: {loaded}, ground texture {ground?.diffuse?.name}, loaded {ground?.bLoadSuccess}");
            PrintHeights(size);
        }
        Directory.Delete(folder, true);
        if (Directory.GetFileSystemEntries(root + "/Temp").Length == 0)
            Directory.Delete(root + "/Temp");
        File.Delete(Application.streamingAssetsPath + "/VoxelTerrainConfig/Data/BrushData/example.txt");
    }

    static void PrintHeights(int size)
    {
        // The map is centred on the origin.
        foreach (var xz in new[] { new Vector2(1 - size / 2f, 1 - size / 2f), Vector2.zero, new Vector2(size / 2f - 1, size / 2f - 1) })
        {
            bool found = TerrainMgr.Instance.TryGetHeight(xz, out float h);
            Console.WriteLine($"height at {xz}: {(found ? h.ToString("0.###") : "none")}");
        }
        if (TerrainMgr.Instance.TryGetMaxHeight(out Vector3 top))
            Console.WriteLine($"highest point: {top}");
    }

    // Decorations from the shipped local template (a folder 【】【name】【tags】【】 holding windows/*.assetbundle):
    // placed above the ground, seated on it, then hidden and shown again as the camera leaves and comes back.
    static void PlaceDecorations(TerrainMap map, Camera camera)
    {
        string pineId = Application.streamingAssetsPath + "/LocalDecorations/【】【Pine】【tree】【】";
        GameObject pine = null;
        DecorationTemplateMgr.GetInstance().AddTemplateForCore(pineId, (template, resourceId) => pine = template);
        for (int i = 0; i < 1000 && pine == null; i++)
        {
            EngineLoop.RunFrame();
            System.Threading.Thread.Sleep(1);
        }
        var placed = new List<DecorationObject>();
        foreach (var xz in new[] { new Vector2(-5, 3), new Vector2(4, -6) })
            placed.Add(map.AddDecoration(new DecorationPlaceInfo(new Vector3(xz.x, 100, xz.y), Vector3.one, Quaternion.identity, Vector3.down, true), pineId, pine));
        map.UpdateAllDecorationPos();
        foreach (DecorationObject d in placed)
            Console.WriteLine($"decoration {d.ID} ({d.Object.name}) seated at {d.PlaceInfo.Position}");
        map.ForceUpdateDecorationView(1);                  // areas of 32 m: the camera's and one around it
        EngineLoop.RunFrames(2);
        Vector3 home = camera.transform.position;
        foreach (Vector3 at in new[] { home + new Vector3(300, 0, 300), home })
        {
            camera.transform.position = at;
            EngineLoop.RunFrames(2);
            Console.WriteLine($"camera at {at}: {placed.FindAll(d => d.Object != null).Count} of {placed.Count} decorations shown");
        }
    }
}
