/*
 * Maps an input through a point list whose x values rise: inputs outside the list take the nearest
 * end point's y, and inputs near a point's x take that point's y.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore.AutoCreateTerrain
{
    public class BezierCurve
    {
        private float precision = 0.01f;
        public List<Vector2> curveLinePoints;
        public List<Vector2> curveControlLinePoints;

        public void SetParam(List<Vector2> curveLinePoints, List<Vector2> curveControlLinePoints)
        {
            this.curveLinePoints = curveLinePoints;
            this.curveControlLinePoints = curveControlLinePoints;
        }
        
        public float GetValue(float time)
        {
            // A null or empty point list makes the curve return its input unchanged.
            if (curveLinePoints == null || curveLinePoints.Count == 0)
                return time;
            if (time <= curveLinePoints[0].x)
                return curveLinePoints[0].y;
            if (time >= curveLinePoints[curveLinePoints.Count - 1].x)
                return curveLinePoints[curveLinePoints.Count - 1].y;
            // An input inside the range that lies farther than precision from every point's x
            // keeps this value, the input itself, because nothing is interpolated between points.
            float result = time;
            for (int i = 0; i < curveLinePoints.Count; i++)
            {
                if (Mathf.Abs(time - curveLinePoints[i].x) < precision)
                {
                    result = curveLinePoints[i].y;
                    break;
                }
            }
            return result;
        }
    }
}
