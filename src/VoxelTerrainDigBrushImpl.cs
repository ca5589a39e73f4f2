/*
 * Voxel dig brush: it applies the base normal-brush stroke, then sets the connected-area blocks to
 * the cells covered by a Dig footprint and asks the road manager, if any, to update.
 */
using UnityEngine;
using VoxelTerrainCore.Script.Road;

namespace VoxelTerrainCore
{
    public class VoxelTerrainDigBrushImpl : VoxelTerrainNormalBrushImpl
    {
        public VoxelTerrainDigBrushImpl(Vector3i position, Vector3 size, BrushShape brushShape, bool dig) : base(position, size, brushShape, dig)
        {
        }

        public override void DoBrush(VoxelTerrain voxelTerrain, IActionRecorder actionRecorder, float fIsovalueDelta,int nTextureIndex)
        {
            base.DoBrush(voxelTerrain, actionRecorder, fIsovalueDelta, nTextureIndex);
            // A Dig footprint extends downward from the brush position by the full brush height.
            ConnectedArea._Instance._currentBlocks = GetEffectBlock(brushNormal, ActionDataType.Dig);
            RoadManager.GetInstance()?.UpdateRoad();
        }

    }
}
