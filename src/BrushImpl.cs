/*
 * Base for brushes, holding a block position and a size. After a stroke it asks
 * GPUInstancerDecManager for the decoration positions the brush touches and then hands them back
 * for updating.
 */
using GPUInstancer;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class BrushImpl
    {
        protected Vector3i position;
        protected Vector3 size;

        protected BrushImpl(Vector3i position, Vector3 size)
        {
            this.position = position;
            this.size = size;
        }

        //更新美术装饰资源
        public void UpdateGPUInstanceDec(BrushShape brushShape)
        {
            // Each coordinate is halved and cast to int, which truncates toward zero, so position
            // (7, -3, 4) gives (3, -1, 2).
            Vector3i curBrushPos = new Vector3i();
            curBrushPos.x = (int)(this.position.x * 0.5f);
            curBrushPos.y = (int)(this.position.y * 0.5f);
            curBrushPos.z = (int)(this.position.z * 0.5f);

            float curPrecison = TerrainMap.GetInstance().GetCurPrecison();
            System.Collections.Generic.List<Vector3> needUpdateDecorationPosList = null;
            // Only Cube and Sphere look up positions. For any other shape the list stays null and
            // is passed on as is. The extent is size.x scaled by the current precision, so the y
            // and z of size are not used.
            if (brushShape == BrushShape.Cube)
            {
                needUpdateDecorationPosList = GPUInstancerDecManager.GetInstance().GetEffectWorldPosForCube(curBrushPos, size.x * curPrecison);
            }
            else if (brushShape == BrushShape.Sphere)
            {
                needUpdateDecorationPosList = GPUInstancerDecManager.GetInstance().GetEffectWorldPosForSphere(curBrushPos, size.x * curPrecison);
            }

            GPUInstancerDecManager.GetInstance().ModifyDecoration(needUpdateDecorationPosList);
        }

    }
}
