using UnityEngine.Rendering;
using UnityEngine;

namespace VoxelTerrainCore.Ceto
{
    /// <summary>
    /// Helper object to build and insert a command buffer into the given cameras
    /// to add screenspace refraction effects.
    /// 
    /// 辅助对象以构建命令缓冲区并将其插入到给定的摄像机中
    /// 以增加屏幕空间折射效果。
    /// </summary>
    public interface IRefractionCommand
    {
        /// <summary>
        /// The screenspace refraction buffer resolution.
        /// 
        /// 屏幕空间折射缓冲区分辨率。
        /// </summary>
        REFRACTION_RESOLUTION Resolution { get; set; }

        /// <summary>
        /// The CameraEvent to insert the command buffer into.
        /// 
        /// 插入命令缓冲区的 CameraEvent。
        /// </summary>
		CameraEvent Event { get; set; }

        /// <summary>
        /// Construct and insert the command buffer into the given camera.
        /// 
        /// 构造命令缓冲区并将其插入给定的相机。
        /// </summary>
		CommandBuffer Create(Camera cam);

        /// <summary>
        /// Removes the command buffer from the given camera.
        /// 
        /// 从给定相机中删除命令缓冲区。
        /// </summary>
		void Remove(Camera cam);

        /// <summary>
        /// Removes all command buffers from all cameras it has been previously added to.
        /// 
        /// 从之前添加的所有摄像机中删除所有命令缓冲区。
        /// </summary>
        void RemoveAll();

        /// <summary>
        /// Indicates if the Event and the Resolution match the command buffer of the given camera.
        /// 
        /// 指示 Event 和 Resolution 是否与给定相机的命令缓冲区相符。
        /// </summary>
		bool Matches(Camera cam);
    }
}
