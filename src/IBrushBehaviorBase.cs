/*
 * Declares an internal class with no state and an empty constructor.
 */
namespace VoxelTerrainCore
{
    internal class IBrushBehaviorBase
    {
        public IBrushBehaviorBase()
        {
        }
    }
}
