/*
 * Declares a direction enum, a texture render enum and a small record that pairs a normal with two
 * ratio values.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace VoxelTerrainCore.AutoCreateTerrain
{
    public enum BindToward
    {
        /// <summary>
        /// 无
        /// </summary>
        None,
        /// <summary>
        /// 东
        /// </summary>
        East,
        /// <summary>
        /// 西
        /// </summary>
        West,
        /// <summary>
        /// 南
        /// </summary>
        South,
        /// <summary>
        /// 北
        /// </summary>
        North
    }

    public enum TextureRenderType
    {
        /// <summary>
        /// 混合
        /// </summary>
        Blend,
        /// <summary>
        /// 不重复
        /// </summary>
        RandomDistribute
    }

    /// <summary>
    /// Having no access modifier makes this struct internal. It bundles a normal with Ratio1 and
    /// Ratio2, the same three values the grid generator reads per cell from separate matrices.
    /// </summary>
    struct Tuple
    {
        public Vector3 Normal;
        public float Ratio1;
        public float Ratio2;
    }
}
