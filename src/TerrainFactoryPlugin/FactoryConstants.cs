/*
 * Shared string constants for the terrain factory plugin: relative locations of its JSON config
 * and cache files and its asset bundles, a resource id prefix, and a material count. Every path
 * begins with a slash, so joining it to a base directory without a trailing slash gives exactly
 * one separator.
 */
namespace TerrainFactoryPlugin
{
    public class FactoryConstants
    {
        public static readonly string FACTORY_CONFIG_FILE = "/TerrainModulePlugin/TerrainFactoryConfig.json";
        public static readonly string DECORATION_RESOURCE_ID_TO_JSON_RESOURCE_ID_MAP = "/TerrainModulePlugin/JsonGuidConfig.json";
        public static readonly string TERRAIN_REP_NODE_NODE_DATA = "/TerrainModulePlugin/TerrainRepNodeData.json";
        public static readonly string TERRAIN_REP_GRASS_NODE_NODE_DATA = "/TerrainModulePlugin/TerrainGrassLandRepNodeData.json";
        public static readonly string TEXTURE_CACHE_DATA = "/TerrainModulePlugin/TextureCacheData.json";

        public static readonly string DECORATION_JSON_RESOURCE_ID_PREFIX = "json_";

        public static readonly string TERRAIN_ASSET_PATH = "/TerrainModulePlugin/terrainmoduleplugin_terrain.assetbundle";
        public static readonly string WATER_ASSET_PATH = "/TerrainModulePlugin/terrainmoduleplugin_water.assetbundle";
        public static readonly string ROAD_ASSET_PATH = "/TerrainModulePlugin/terrainmoduleplugin_road.assetbundle";
        public static readonly string Light_ASSET_PATH = "/TerrainModulePlugin/terrainmoduleplugin_light.assetbundle";

        /// <summary>
        /// Unlike the static readonly strings above, this is a const, so its value is compiled into
        /// each caller, and changing it means rebuilding those callers.
        /// </summary>
        public const int nMaxMaterialCount_c = 8;
    }
}
