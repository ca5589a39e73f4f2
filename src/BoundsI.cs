/*
 * Integer box of cells from min to max, both ends included. A mutable struct: callers set min and
 * max, or single components of them, directly.
 */
namespace VoxelTerrainCore
{
    public struct BoundsI
    {
        public Vector3i min;
        public Vector3i max;

        public bool Contains(Vector3i pos)
        {
            return pos.x >= min.x && pos.x <= max.x
                && pos.y >= min.y && pos.y <= max.y
                && pos.z >= min.z && pos.z <= max.z;
        }
    }
}
