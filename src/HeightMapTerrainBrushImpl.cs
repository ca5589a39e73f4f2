using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 高度图地形笔刷基类
    /// </summary>
    public abstract class HeightMapTerrainBrushImpl : BrushImpl
    {
        protected HeightMapTerrainBrushImpl(Vector3i position, Vector3 size) : base(position, size)
        {
        }

        public abstract void DoBrush(HeightMapTerrain heightMapTerrain, IActionRecorder actionRecorder, float raise);

        //处理笔刷范围内的装饰物
        protected void DealEffctDecoration(HeightMapTerrain heightMapTerrain, IActionRecorder actionRecorder)
        {
            throw new System.NotImplementedException("Sculpt brushes on both kinds of terrain");
        }
    }
}
