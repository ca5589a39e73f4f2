using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 高度图地形抬高/挖低笔刷
    /// </summary>
    public class HeightMapTerrainNormalBrushImpl : HeightMapTerrainNormalBaseImpl
    {
        protected bool dig;

        public HeightMapTerrainNormalBrushImpl(Vector3i position, Vector3 size, bool dig, BrushShape brushShape) : base(position, size, brushShape)
        {
            this.dig = dig;
        }

        public override void DoBrush(HeightMapTerrain heightMapTerrain, IActionRecorder actionRecorder, float raise)
        {
            throw new System.NotImplementedException("Sculpt brushes on both kinds of terrain");
        }
    }
}
