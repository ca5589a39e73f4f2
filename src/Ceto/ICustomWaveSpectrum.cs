using UnityEngine;

namespace VoxelTerrainCore.Ceto
{
    /// <summary>
    /// Main interface to create custom generated ISpectrum objects.
    /// 
    /// 创建自定义生成的 ISpectrum 对象的主接口。
    /// </summary>
    public interface ICustomWaveSpectrum
    {
        /// <summary>
        /// Indicate that this spectrum should be created in a background task and not in the main thread.
        /// 
        /// 指示此波谱应在后台任务中创建，而不是在主线程中创建。
        /// </summary>
        bool MultiThreadTask { get; }

        /// <summary>
        /// Create a condition key for this type of spectrum from the generation input.
        /// 
        /// 根据生成输入为此类波谱创建一个条件键。
        /// </summary>
        WaveSpectrumConditionKey CreateKey(int size, float windDir, SPECTRUM_TYPE spectrumType, int numGrids);

        /// <summary>
        /// Create the spectrum described by the given key.
        /// 
        /// 根据给定的键创建波谱。
        /// </summary>
        ISpectrum CreateSpectrum(WaveSpectrumConditionKey key);

        /// <summary>
        /// The size of the waves for each grid.
        /// 
        /// 每个网格的波浪大小。
        /// </summary>
        Vector4 GetGridSizes(int numGrids);

        /// <summary>
        /// The choppyness for each of the grids.
        /// 
        /// 每个网格的波浪尖锐度。
        /// </summary>
        Vector4 GetChoppyness(int numGrids);

        /// <summary>
        /// The wave amplitude for each of the grids.
        /// 
        /// 每个网格的波振幅。
        /// </summary>
        Vector4 GetWaveAmps(int numGrids);
    }
}
