/*
 * Wraps either a point-list curve or a Unity AnimationCurve behind one evaluation call, and a type
 * tag set by the constructor picks which one is read. Cloning copies the point lists or keyframes,
 * so the copy can be edited without changing the source.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore.AutoCreateTerrain
{
    public class CurveData
    {
        public enum CurveType
        {
            bezierCurve,
            animationCurve,
        }
        /// <summary>
        /// Set only by the constructors; GetValue and Clone read just the curve field this tag
        /// names, and the constructor leaves the other field unset.
        /// </summary>
        public CurveType curveType;
        public BezierCurve bezierCurve;
        public AnimationCurve animationCurve;
        
        public CurveData(AnimationCurve curve)
        {
            curveType = CurveType.animationCurve;
            animationCurve = curve;
        }
        public CurveData(BezierCurve curve)
        {
            curveType = CurveType.bezierCurve;
            bezierCurve = curve;
        }

        public float GetValue(float time)
        {
            var ret = 0f;
            switch (curveType)
            {
                case CurveType.bezierCurve:
                    ret = bezierCurve.GetValue(time);
                    break;
                case CurveType.animationCurve:
                    ret = animationCurve.Evaluate(time);
                    break;
            }
            return ret;
        }

        public CurveData Clone()
        {
            switch (curveType)
            {
                case CurveType.bezierCurve:
                    return new CurveData(new BezierCurve
                    {
                        curveControlLinePoints = new List<Vector2>(bezierCurve.curveControlLinePoints),
                        curveLinePoints = new List<Vector2>(bezierCurve.curveLinePoints),
                    });
                case CurveType.animationCurve:
                    // AnimationCurve.keys returns a copy of the keyframes, so the new curve shares
                    // no key data with this one.
                    return new CurveData(new AnimationCurve(animationCurve.keys));
            }
            return null;
        }
    }
}
