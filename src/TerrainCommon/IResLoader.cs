/*
 * Loads the module's own resources by name: prefabs, materials, shaders, textures and compute
 * shaders. TerrainDependsLoaderMgr keeps one loader for each ResLoaderType.
 */
using UnityEngine;

namespace TerrainCommon
{
    public interface IResLoader
    {
        GameObject LoadPrefab(string name);
        Material LoadMaterial(string name);
        Shader FindShader(string name);
        Texture LoadTexture(string name);
        ComputeShader LoadComputeShader(string name);
    }
}
