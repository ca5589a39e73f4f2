/*
 * Passes every cell of the given height map through the curve and writes the result back into the
 * same map, then calls Apply once after the whole grid is done.
 */
namespace VoxelTerrainCore.AutoCreateTerrain
{
    /// <summary>
    /// 曲线生成器：用曲线重新映射高度
    /// </summary>
    public class CurveGenerator : Generator
    {
        CurveData curve;

        public CurveGenerator(CurveData curve)
        {
            genType = GeneratorType.Curve;
            this.curve = curve;
        }

        public sealed override void Generate(HeightMap input)
        {
            int width = input.Width();
            int depth = input.Depth();
            //每个归一化高度都经过曲线映射
            for (int x = 0; x < width; x++)
            {
                for (int z = 0; z < depth; z++)
                {
                    // Each cell's new value depends only on its own old value, so rewriting the
                    // map in place gives the same result in any order.
                    input.SetHeight(x, z, curve.GetValue(input.GetHeight(x, z)));
                }
            }
            input.Apply();
        }
    }
}
