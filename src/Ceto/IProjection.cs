using UnityEngine;

namespace VoxelTerrainCore.Ceto
{
    /// <summary>
    /// Computes the ocean projection matrix for a given camera.
    /// 
    /// 计算给定相机的海洋投影矩阵。
    /// </summary>
    public interface IProjection
    {
        /// <summary>
        /// Calculate the ocean projection matrix for the given camera.
        /// 
        /// 计算给定相机的海洋投影矩阵。
        /// </summary>
        void UpdateProjection(Camera cam, CameraData data, bool projectSceneView);

        /// <summary>
        /// Indicates if this method requires an additional projection pass to calculate the final projection.
        /// 
        /// 指示此方法是否需要额外的投影通道来计算最终投影。
        /// </summary>
        bool IsDouble { get; }
    }
}
