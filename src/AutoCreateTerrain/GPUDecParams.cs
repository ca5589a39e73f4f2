/*
 * Declares an empty class with no fields or methods.
 */
namespace VoxelTerrainCore.AutoCreateTerrain
{
    public class GPUDecParams
    {
    }
}
