// Stands in for the ocean renderer's InterpolatedArray2f: a 2-D float grid read with interpolation.
using UnityEngine;

namespace VoxelTerrainCore.Ceto.Common.Containers.Interpolation
{
    public class InterpolatedArray2f
    {
        public int SX { get; private set; }
        public int SY { get; private set; }
        /// <summary>
        /// Channels per cell.
        /// </summary>
        public int C { get; private set; }
        /// <summary>
        /// The cells row by row: cell (x, y), channel c at (x + y * SX) * C + c.
        /// </summary>
        public float[] Data { get; private set; }

        public InterpolatedArray2f(float[] data, int sx, int sy, int c)
        {
            Data = data;
            SX = sx;
            SY = sy;
            C = c;
        }

        /// <summary>
        /// Value of channel ch at the normalized position (u, v), bilinear between the nearest cells;
        /// positions outside [0, 1] take the border cells.
        /// </summary>
        public float Get(float u, float v, int ch)
        {
            float x = Mathf.Clamp01(u) * (SX - 1);
            float y = Mathf.Clamp01(v) * (SY - 1);
            int x0 = Mathf.FloorToInt(x);
            int y0 = Mathf.FloorToInt(y);
            int x1 = Mathf.Min(x0 + 1, SX - 1);
            int y1 = Mathf.Min(y0 + 1, SY - 1);
            float fx = x - x0;
            float fy = y - y0;

            float bottom = Mathf.Lerp(Data[(x0 + y0 * SX) * C + ch], Data[(x1 + y0 * SX) * C + ch], fx);
            float top = Mathf.Lerp(Data[(x0 + y1 * SX) * C + ch], Data[(x1 + y1 * SX) * C + ch], fx);
            return Mathf.Lerp(bottom, top, fy);
        }
    }
}
