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
            throw new System.NotImplementedException("Procedural generation: height-map generators, the biome pipeline and the rule pipeline");
        }
    }
}
