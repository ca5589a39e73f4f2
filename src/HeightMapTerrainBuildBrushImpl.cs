/*
 * Height-map build brush that passes its constructor arguments and DoBrush calls unchanged to
 * HeightMapTerrainNormalBrushImpl and adds no behaviour of its own.
 */
using UnityEngine;

namespace VoxelTerrainCore
{
    public class HeightMapTerrainBuildBrushImpl : HeightMapTerrainNormalBrushImpl
    {
        public HeightMapTerrainBuildBrushImpl(Vector3i position, Vector3 size, bool dig, BrushShape brushShape) : base(position, size,dig, brushShape)
        {
        }

        public override void DoBrush(HeightMapTerrain heightMapTerrain, IActionRecorder actionRecorder, float raise)
        {
            // Everything this brush does happens in the base class, including the handling of the
            // dig flag passed in the constructor.
            base.DoBrush(heightMapTerrain, actionRecorder,raise);
        }


    }
}
