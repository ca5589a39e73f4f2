/*
 * Flattens a square or circular patch of a height map toward the height sampled at the hit point,
 * and smooths a band around it up toward that level. DoBrush runs the chosen flatten routine
 * twice. The first run only queries the terrain and captures the affected heights, control-map
 * colours and texture ids for AddDragActionBefore. The second run edits the heights and then
 * re-queries, so AddDragActionAfter gets the new state. The inherited m_effect fields are shared
 * state: each query overwrites them, and GetEffectPos reads whatever the last query left there to
 * refresh the connected-area blocks. Decorations, roads and GPU-instanced decorations are
 * refreshed last.
 */
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore.Script.Road;

namespace VoxelTerrainCore
{
    public class HeightMapTerrainHorizontalBrushImpl:HeightMapTerrainNormalBaseImpl
    {
        /// <summary>
        /// Vertical component of the query position; it is cast to int, so fractional heights are
        /// truncated.
        /// </summary>
        private float m_brushHeight;
       public HeightMapTerrainHorizontalBrushImpl(Vector3i position, Vector3 size, BrushShape brushShape,float brushHeight):base(position,size)
        {
            this.brushShape = brushShape;
            m_brushHeight = brushHeight;
        }

        public override void DoBrush(HeightMapTerrain heightMapTerrain, IActionRecorder actionRecorder, float raise)
        {
            // Must run first, because the base call stores raise into isovalueToAdd, and that
            // value sets the per-stroke height step.
            base.DoBrush(heightMapTerrain, actionRecorder,raise);

            // The snapshot pass (isChange false) fills the m_effect fields without touching the
            // terrain, so the undo "before" state matches the area about to be edited.
            if (brushShape == BrushShape.Cube)
            {
                DoFlattenBuildForCube(heightMapTerrain, false);
            }
            else if (brushShape == BrushShape.Sphere)
            {

                DoFlattenBuildForSphere(heightMapTerrain, false);
            }
            // The recorder receives the lists captured by the snapshot pass; the edit pass below
            // replaces the fields with new lists.
            actionRecorder.AddDragActionBefore(m_effectHeightMap, m_effectControlMap, m_effectTextureId);

            if (brushShape == BrushShape.Cube)
            {
                DoFlattenBuildForCube(heightMapTerrain, true);
            }else if (brushShape == BrushShape.Sphere)
            {

                DoFlattenBuildForSphere(heightMapTerrain, true);
            }
            // At this point the fields hold the re-queried post-edit data.
            actionRecorder.AddDragActionAfter(m_effectHeightMap, m_effectControlMap, m_effectTextureId);

            DealEffctDecoration(heightMapTerrain, actionRecorder);
            // GetEffectPos converts the post-edit samples into world-space blocks for the
            // connected-area system.
            ConnectedArea._Instance._currentBlocks = GetEffectPos(heightMapTerrain);
            RoadManager.GetInstance()?.UpdateRoad();
            UpdateGPUInstanceDec(brushShape);
        }

        /// <summary>
        /// With isChange false this only captures the affected area. With isChange true it moves
        /// each sample at most one step toward a target height: the hit height inside the square,
        /// or a falloff curve in the band outside it.
        /// </summary>
        private void DoFlattenBuildForCube(HeightMapTerrain heightMapTerrain,bool isChange)
        {
         
            Vector3i pos = new Vector3i();
            // The x and z of position are halved and truncated to get the query coordinate; for
            // example, position.x 13 gives 6.
            pos.x = (int)(position.x*0.5f);
            pos.y = (int)this.m_brushHeight;
            pos.z = (int)(position.z*0.5f);

            // realRange is the flattened half-width and range adds an 8-cell falloff band; for
            // example, size.x 4.2 gives realRange 5 and range 13.
            int realRange = Mathf.CeilToInt(size.x);
            int range = realRange + 8;
            // The maximum height change per sample per stroke; raise 0.5 gives a step of 1.
            float offsetHight = this.isovalueToAdd * 2;

            this.realsize.x = range;
            this.realsize.y = range;
            this.realsize.z = range;

            Vector3i hitPos = Vector3i.zero;
            List<Vector3> effectHeightMap = new List<Vector3>();
            List<List<Color>> effectControlMap = new List<List<Color>>();
            List<int> effectTextureId = new List<int>();

            // Fills the three lists and hitPos through ref parameters; hitPos is the cell whose
            // height becomes the flatten target.
            heightMapTerrain.GetControlMapForCube(pos, range, ref effectHeightMap, ref hitPos, ref effectControlMap, ref effectTextureId);
            this.m_effectHeightMap = effectHeightMap;
            this.m_effectControlMap = effectControlMap;
            this.m_effectTextureId = effectTextureId;

            if (!isChange)
            {
                return;
            }

            float hitHeight = heightMapTerrain.GetHeightValue((int)hitPos.x,(int)hitPos.z);
            // Lowest sampled height, the floor of the falloff curve; with an empty sample list it
            // stays 9999, but then no loop body runs.
            float minHeight = 9999f;
            for (int i = 0; i < effectHeightMap.Count; i++)
            {
                Vector3 tempPos = effectHeightMap[i];
                if (minHeight > tempPos.y)
                {
                    minHeight = tempPos.y;
                }
            }

            // Falloff value at distance 0, used to normalise the curve so that the target at the
            // square's edge equals hitHeight exactly.
            float edgeY = GaussFalloff(0,8);
            for (int i= 0; i < effectHeightMap.Count; i++)
            {
                Vector3 tempPos = effectHeightMap[i];

                int disX = Mathf.Abs((int)(hitPos.x - tempPos.x));
                int disZ = Mathf.Abs((int)(hitPos.z - tempPos.z));
                // Sample lies outside the inner square, so its distance is measured from the
                // square's edge rather than from the hit point.
                if (disX >= realRange || disZ >= realRange)
                {
                    float distance = 0.0f;
                    // Only x is beyond the edge, so the distance is straight along x; for example,
                    // disX 7, disZ 3 and realRange 5 give distance 2.
                    if (disX >= realRange && disZ < realRange)
                    {
                        distance = Mathf.Abs(disX - realRange);

                    }else if (disX < realRange && disZ >= realRange)
                    {
                        distance = Mathf.Abs(disZ - realRange);
                    }
                    else
                    {
                        // Both axes are beyond the edge, so the distance is Euclidean to the
                        // corner; disX 8, disZ 9 and realRange 5 give sqrt(9+16)=5.
                        distance = Mathf.Sqrt((disX - realRange) * (disX - realRange) + (disZ - realRange) * (disZ - realRange));

                    }

                    float newY = GaussFalloff(distance, 8);
                    // gY interpolates from hitHeight at the edge down toward minHeight as the
                    // normalised falloff drops; at distance 8 the falloff is near zero, so gY is
                    // close to minHeight.
                    float gY = minHeight + (newY / edgeY * (hitHeight - minHeight));
                    // In the band, samples are only raised, never lowered, and only within 7 cells
                    // of the edge; the clamp keeps them from passing gY.
                    if (tempPos.y < gY  && distance < 7)
                    {
                        tempPos.y += offsetHight;
                        if (tempPos.y > gY)
                        {
                            tempPos.y = gY;
                        }
                    }
                }
                else
                {
                    // Inside the square, a sample steps toward hitHeight from either side and is
                    // clamped so it cannot overshoot; y 10, hitHeight 7 and step 1 give 9.
                    if (tempPos.y > hitHeight)
                    {
                        tempPos.y -= offsetHight;
                        if (tempPos.y < hitHeight)
                        {
                            tempPos.y = hitHeight;
                        }

                    }else if (tempPos.y < hitHeight)
                    {
                        tempPos.y += offsetHight;
                        if (tempPos.y > hitHeight)
                        {
                            tempPos.y = hitHeight;
                        }
                    }
                }

                // The local list is updated only when the terrain accepts the value, so the list
                // does not drift from the actual heights.
                if (heightMapTerrain.SetHeightMapValue((int)tempPos.x, (int)tempPos.z, tempPos.y, false))
                {
                    effectHeightMap[i] = tempPos;
                }

            }

            // The edits are applied first so that the re-query below reads the new heights and
            // control maps for the "after" record.
            heightMapTerrain.ProcessImmediately();
            heightMapTerrain.GetControlMapForCube(pos, range, ref effectHeightMap, ref hitPos, ref effectControlMap, ref effectTextureId);
            this.m_effectHeightMap = effectHeightMap;
            this.m_effectControlMap = effectControlMap;
            this.m_effectTextureId = effectTextureId;
        }

        /// <summary>
        /// Same two-pass flow as the cube version, but the shape is a circle. Distance is the
        /// Euclidean distance from hitPos minus realRange, so zero or below means inside the
        /// flattened disc and positive values fall in the falloff band.
        /// </summary>
        private void DoFlattenBuildForSphere(HeightMapTerrain heightMapTerrain, bool isChange)
        {

            Vector3i pos = new Vector3i();
            pos.x = (int)(position.x * 0.5f);
            pos.y = (int)this.m_brushHeight;
            pos.z = (int)(position.z * 0.5f);

            int realRange = Mathf.CeilToInt(size.x);
            int range = realRange + 8;
            float offsetHight = this.isovalueToAdd * 2;

            this.realsize.x = range;
            this.realsize.y = range;
            this.realsize.z = range;

            Vector3i hitPos = Vector3i.zero;
            List<Vector3> effectHeightMap = new List<Vector3>();
            List<List<Color>> effectControlMap = new List<List<Color>>();
            List<int> effectTextureId = new List<int>();

            // The sphere query fills the same lists and hitPos as the cube query, using a circular
            // footprint.
            heightMapTerrain.GetControlMapForSphere(pos, range, ref effectHeightMap, ref hitPos, ref effectControlMap, ref effectTextureId);
            this.m_effectHeightMap = effectHeightMap;
            this.m_effectControlMap = effectControlMap;
            this.m_effectTextureId = effectTextureId;

            if (!isChange)
            {
                return;
            }

            float hitHeight = heightMapTerrain.GetHeightValue((int)hitPos.x, (int)hitPos.z);
            float minHeight = 9999f;
            for (int i = 0; i < effectHeightMap.Count; i++)
            {
                Vector3 tempPos = effectHeightMap[i];
                if (minHeight > tempPos.y)
                {
                    minHeight = tempPos.y;
                }
            }

            float edgeY = GaussFalloff(0, 8);
            for (int i = 0; i < effectHeightMap.Count; i++)
            {
                Vector3 tempPos = effectHeightMap[i];

                int disX = Mathf.Abs((int)(hitPos.x - tempPos.x));
                int disZ = Mathf.Abs((int)(hitPos.z - tempPos.z));
                // disX and disZ are integers, so with realRange 5 a sample at offset (3,4) gives
                // distance 0 and counts as inside the disc.
                float distance = Mathf.Sqrt(disX * disX + disZ * disZ) - realRange;
              
                if (distance<=0)
                {
                    if (tempPos.y > hitHeight)
                    {
                        tempPos.y -= offsetHight;
                        if (tempPos.y < hitHeight)
                        {
                            tempPos.y = hitHeight;
                        }

                    }
                    else if (tempPos.y < hitHeight)
                    {
                        tempPos.y += offsetHight;
                        if (tempPos.y > hitHeight)
                        {
                            tempPos.y = hitHeight;
                        }
                    }
                }
                else
                {
                    float gY = 0f;
                    float newY = GaussFalloff(distance, 8);
                    // The same normalised curve as the cube version: gY equals hitHeight at the
                    // disc edge and falls toward minHeight further out.
                    gY = minHeight + (newY / edgeY * (hitHeight - minHeight));

                    if (tempPos.y < gY && distance < 7)
                    {
                        tempPos.y += offsetHight;
                        if (tempPos.y > gY)
                        {
                            tempPos.y = gY;
                        }
                    }
                }

                if (heightMapTerrain.SetHeightMapValue((int)tempPos.x, (int)tempPos.z, tempPos.y, false))
                {
                    effectHeightMap[i] = tempPos;
                }

            }

            // Applies the edits, then re-queries so the fields hold post-edit data for
            // AddDragActionAfter and GetEffectPos.
            heightMapTerrain.ProcessImmediately();
            heightMapTerrain.GetControlMapForSphere(pos, range, ref effectHeightMap, ref hitPos, ref effectControlMap, ref effectTextureId);
            this.m_effectHeightMap = effectHeightMap;
            this.m_effectControlMap = effectControlMap;
            this.m_effectTextureId = effectTextureId;
        }
    }
}
