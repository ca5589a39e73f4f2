using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 高度图：二维高度网格 [x, z]。Height 为归一化高度 (elevation - MinElevation) / realSize.y，
    /// Elevation 为世界高度；u, v 取 0..1。SetHeight 先暂存，Apply 后生效。
    /// </summary>
    public abstract class HeightMap
    {
        //真实尺寸 (x, 高度范围, z)
        protected Vector3 realSize;

        public void SetRealSize(Vector3 realSize)
        {
            this.realSize = realSize;
        }

        public Vector3 GetRealSize()
        {
            return realSize;
        }

        public abstract HeightMap Clone();
        public abstract int Width();
        public abstract int Depth();
        public abstract float MinElevation();
        public abstract float GetHeight(int x, int z);
        public abstract float GetHeightBilinear(float u, float v);
        public abstract float GetElevation(int x, int z);
        public abstract float GetElevationBilinear(float u, float v);
        public abstract void SetHeight(int x, int z, float height);
        //同步暂存的高度
        public abstract void Apply();
        public abstract float[,] GetMatrix();
    }
}
