/*
 * An axis-aligned double-precision rectangle with inclusive edges, used to test whether a point or
 * another rectangle lies inside it.
 */
namespace VoxelTerrainCore
{
    /// <summary>
    /// 四叉树用的二维矩形区域，(x1, y1)为最小角，(x2, y2)为最大角，边界包含在内
    /// </summary>
    class Rectangle
    {
        public double x1;
        public double y1;
        public double x2;
        public double y2;

        public Rectangle(double x1, double y1, double x2, double y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }

        public double LengthX { get { return x2 - x1; } }

        public double LengthY { get { return y2 - y1; } }

        public double CenterX { get { return (x1 + x2) / 2; } }

        public double CenterY { get { return (y1 + y2) / 2; } }

        /// <summary>
        /// Edges count as inside, so in (0, 0)-(10, 10) the point (10, 5) is contained.
        /// </summary>
        public bool Contains(float x, float y)
        {
            return x >= x1 && x <= x2 && y >= y1 && y <= y2;
        }

        /// <summary>
        /// 另一个矩形是否完全在这个矩形内
        /// </summary>
        public bool Contains(Rectangle other)
        {
            // A rectangle equal to this one, or touching its edges from within, counts as
            // contained.
            return other.x1 >= x1 && other.x2 <= x2 && other.y1 >= y1 && other.y2 <= y2;
        }
    }
}
