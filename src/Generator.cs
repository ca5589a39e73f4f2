/*
 * Abstract base for height map generators; GlobalSeed is one static value shared by every
 * generator instance.
 */
namespace VoxelTerrainCore
{
    /// <summary>
    /// 高度图生成器基类：Generate 处理整张高度图
    /// </summary>
    public abstract class Generator
    {
        //全局随机种子
        public static int GlobalSeed;

        public GeneratorType genType;

        public abstract void Generate(HeightMap input);
    }
}
