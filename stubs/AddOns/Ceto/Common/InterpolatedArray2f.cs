// Stands in for the ocean renderer's InterpolatedArray2f: a 2-D float grid read with interpolation.
namespace VoxelTerrainCore.Ceto.Common.Containers.Interpolation
{
    public class InterpolatedArray2f
    {
        public int SX { get; private set; }
        public int SY { get; private set; }
        public float[] Data { get; private set; }

        /// <summary>
        /// Value of channel ch at the normalized position (u, v).
        /// </summary>
        public float Get(float u, float v, int ch)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }
    }
}
