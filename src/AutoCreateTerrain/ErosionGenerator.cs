namespace VoxelTerrainCore.AutoCreateTerrain
{
    /// <summary>
    /// 侵蚀生成器（水力侵蚀）
    /// </summary>
    public class ErosionGenerator : Generator
    {
        public int iterations;
        public float terrainDurability;
        public float erosionAmount;
        public float sedimentAmount;
        public int fluidityIterations;
        public float ruffle;
        public float cliffOpacity;
        public float sedimentOpacity;

        public ErosionGenerator()
        {
            genType = GeneratorType.Erosion;
        }

        public sealed override void Generate(HeightMap input)
        {
            throw new System.NotImplementedException("Procedural generation: height-map generators, the biome pipeline and the rule pipeline");
        }
    }
}
