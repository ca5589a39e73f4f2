/*
 * Base of the brushes that edit a height map terrain. A subclass changes heights in DoBrush, then
 * calls DealEffctDecoration, which finds the decorations inside the brush's box, lets the terrain
 * re-seat them and hands the affected, deleted and unfitting ones to the action recorder.
 */
using System.Collections.Generic;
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
            //笔刷位置以0.5米为单位，半径为size.x个高度点；高度方向取整个地图高度
            Vector3 brushCenter = this.position * 0.5f;
            // Width of the box in world units: 2 * size.x height points, each GetCurPrecison units
            // wide; for example, size.x 3 at precision 0.5 gives 3 units.
            float brushSize = 2 * size.x * heightMapTerrain.GetCurPrecison();
            Bounds brushBound = new Bounds(brushCenter, new Vector3(brushSize, 2 * heightMapTerrain.MapWorldSize.y, brushSize));

            List<DecorationObject> effectDecArray = new List<DecorationObject>(heightMapTerrain.GetInside(brushBound));
            // The whole list is recorded before UpdateDecorationPos changes any of these
            // decorations.
            actionRecorder.AddDragActionEffectedDecObjs(effectDecArray);

            List<DecorationObject> unFitDecs = new List<DecorationObject>();
            // UpdateDecorationPos returns the decorations recorded as deleted and fills unFitDecs,
            // which is recorded again as affected.
            List<DecorationObject> effectDecArray1 = heightMapTerrain.UpdateDecorationPos(effectDecArray, ref unFitDecs);

            if (effectDecArray1.Count > 0)
                actionRecorder.AddDeleteDecorationDragActionArea(effectDecArray1);

            actionRecorder.AddDragActionEffectedDecObjs(unFitDecs);
        }
    }
}
