/*
 * Shared base for height-map brushes. It holds the brush shape and normal, the per-stroke height
 * delta, a size vector written by subclasses, and the lists of affected height samples,
 * control-map colours and texture ids. DoBrush here only stores the delta. GaussFalloff gives a
 * steep smooth curve for edge blending. GetEffectPos turns the stored height samples into the
 * world-space block positions under them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class HeightMapTerrainNormalBaseImpl : HeightMapTerrainBrushImpl
    {
        protected BrushShape brushShape;
        protected Vector3 brushNormal = Vector3.up;
        protected bool fn;
        protected Vector3 realsize;
        protected List<Vector3> m_effectHeightMap;
        protected List<List<Color>> m_effectControlMap;
        protected List<int> m_effectTextureId;
        protected float isovalueToAdd;
        protected HeightMapTerrainNormalBaseImpl(Vector3i positionFloor, Vector3 size) : base(positionFloor, size)
        {
        }

        public HeightMapTerrainNormalBaseImpl(Vector3i position, Vector3 size,BrushShape brushShape) : base(position, size)
        {
            this.brushShape = brushShape;
        }

        public override void DoBrush(HeightMapTerrain heightMapTerrain, IActionRecorder actionRecorder, float raise)
        {
            // Subclasses call this first; isovalueToAdd is their per-stroke step size.
            isovalueToAdd = raise;
    



        } 

        public float GaussFalloff(float distance, float inRadius)
        {
            // Computes 360^-((d/r)^2.5 + 0.01), clamped to 0..1; d=0 gives about 0.943, and d=r
            // gives about 0.0026, so the curve is nearly flat near zero and drops sharply toward
            // r.
            return Mathf.Clamp01(Mathf.Pow(360.0f, -Mathf.Pow(distance / inRadius, 2.5f) - 0.01f));
        }

        //获取笔刷范围内的height
        public List<Vector3i> GetEffectPos(HeightMapTerrain heightMapTerrain)
        {
            // Reads m_effectHeightMap, so a query must have filled it first. Each sample is scaled
            // by the terrain precision, offset by MinPos, and expanded into a
            // precision-by-precision grid of points starting at minus half the precision. For
            // precision 4, the offsets are -2 to 1. Each point is passed through CalculateVertices
            // before it is converted to a block position.
            List<Vector3i> effectBlockList = new List<Vector3i>();
            int curPrecison = (int)heightMapTerrain.GetCurPrecison();
            float minX = heightMapTerrain.HMData.MinPos.x;
            float minZ = heightMapTerrain.HMData.MinPos.z;

            for (int i = 0; i < m_effectHeightMap.Count; i++)
            {
                Vector3 tempPos = m_effectHeightMap[i];
                Vector3 pos = Vector3.zero;
                pos.x = tempPos.x * curPrecison + minX;
                pos.z= tempPos.z * curPrecison + minZ;
                int precison = curPrecison / 2;
                float startX = -precison;
                float startZ = -precison;

                for (int x = 0; x < curPrecison; x++)
                {
                    for (int z = 0; z < curPrecison; z++)
                    {
                        Vector3 center = Vector3.zero;
                        center.x = x + startX + pos.x;
                        center.z = z + startZ + pos.z;
                        heightMapTerrain.CalculateVertices(ref center);
                        Vector3i hp = new Vector3i(center);
                        effectBlockList.Add(hp);
                    }
                }
                
            }
            return effectBlockList;
        }
    }
}
