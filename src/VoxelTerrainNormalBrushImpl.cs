using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 体素地形的隆起/挖掘笔刷（球形或方形）
    /// </summary>
    public class VoxelTerrainNormalBrushImpl : VoxelTerrainNormalBaseImpl
    {
        protected bool dig;

        public VoxelTerrainNormalBrushImpl(Vector3i position, Vector3 size, BrushShape brushShape, bool dig) : base(position, size)
        {
            this.brushShape = brushShape;
            this.dig = dig;
        }

        public override void DoBrush(VoxelTerrain voxelTerrain, IActionRecorder actionRecorder, float fIsovalueDelta, int nTextureIndex)
        {
            throw new System.NotImplementedException("Sculpt brushes on both kinds of terrain");
        }
    }
}
