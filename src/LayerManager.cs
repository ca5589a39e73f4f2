/*
 * Maps the terrain's layers to Unity layer numbers and masks. Each TerrainLayer takes the user
 * layer at its enum value after the eight built-in layers: VoxelTerrain_Map is layer 8, and
 * Terrain_EditObj, the last, is layer 18.
 */
namespace VoxelTerrainCore
{
    public class LayerManager
    {
        private const int FirstUserLayer = 8;

        private static LayerManager _instance;

        public static LayerManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LayerManager();
                }
                return _instance;
            }
        }

        public int GetLayer(TerrainLayer layer)
        {
            return FirstUserLayer + (int)layer;
        }

        public int GetMask(params TerrainLayer[] layers)
        {
            int mask = 0;
            foreach (TerrainLayer layer in layers)
            {
                mask |= 1 << GetLayer(layer);
            }
            return mask;
        }
    }
}
