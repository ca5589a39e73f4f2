namespace VoxelTerrainCore.Ceto
{
    /// <summary>
    /// Provider of time for the water code.
    /// 
    /// 水代码使用的时间提供者。
    /// </summary>
    public interface IOceanTime
    {
        /// <summary>
        /// Represents the absolute time from the ocean clock.
        /// 
        /// 表示海洋时钟的绝对时间。
        /// </summary>
        float Now { get; }
    }
}
