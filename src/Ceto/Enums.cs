/*
 * Enums that choose how the ocean gets its depth, what spectrum resolution to generate and on
 * which processor, and how many grids to use.
 */
namespace VoxelTerrainCore.Ceto
{
    /// <summary>
    /// The depth source used by the ocean
    /// 海洋使用的深度来源
    /// </summary>
    public enum DEPTH_MODE
    {
        USE_OCEAN_DEPTH_PASS = 0,
        USE_DEPTH_BUFFER
    }

    /// <summary>
    /// The spectrum resolution to generate
    /// 要生成的波谱分辨率
    /// </summary>
    public enum FOURIER_SIZE
    {
        /// <summary>
        /// Members are ordered by resolution. From 32 to 128 each size has a CPU member and a GPU
        /// member, while 256 and 512 exist only as GPU members.
        /// </summary>
        LOW_32_CPU = 0,     // a 32x32 spectrum resolution cpu computed
        LOW_32_GPU,         // a 32x32 spectrum resolution gpu computed
        MEDIUM_64_CPU,      // a 64x64 spectrum resolution cpu computed
        MEDIUM_64_GPU,      // a 64x64 spectrum resolution gpu computed
        HIGH_128_CPU,       // a 128x128 spectrum resolution cpu computed
        HIGH_128_GPU,       // a 128x128 spectrum resolution gpu computed
        ULTRA_256_GPU,      // a 256x256 spectrum resolution gpu computed
        EXTREME_512_GPU     // a 512x512 spectrum resolution gpu computed
    }

    /// <summary>
    /// The grid group to generate
    /// 要生成的网格组
    /// </summary>
    public enum GRID_GROUPS
    {
        /// <summary>
        /// SINGLE is 0 and the rest follow as 1 to 4.
        /// </summary>
        SINGLE = 0,
        LOW,
        MEDIUM,
        HIGH,
        EXTREME
    }
}
