/*
 * Holds a mutable pair of integer x and z coordinates.
 */
namespace VoxelTerrainCore
{
    internal class XZPlane
    {
        public int x;
        public int z;

        public XZPlane(int X, int Z)
        {
            this.x = X;
            this.z = Z;
        }
    }
}
