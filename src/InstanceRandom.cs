namespace VoxelTerrainCore
{
    /// <summary>
    /// 按种子生成的随机数（梯田、Voronoi 使用）
    /// </summary>
    public class InstanceRandom
    {
        public InstanceRandom(int seed, int length)
        {
            throw new System.NotImplementedException("Procedural generation: height-map generators, the biome pipeline and the rule pipeline");
        }

        public float Random(float min, float max)
        {
            throw new System.NotImplementedException("Procedural generation: height-map generators, the biome pipeline and the rule pipeline");
        }

        //按坐标取 0..1 随机数
        public float CoordinateRandom(int x, int z)
        {
            throw new System.NotImplementedException("Procedural generation: height-map generators, the biome pipeline and the rule pipeline");
        }

        //序列中下一个 0..1 随机数
        public float NextCoordinateRandom()
        {
            throw new System.NotImplementedException("Procedural generation: height-map generators, the biome pipeline and the rule pipeline");
        }
    }
}
