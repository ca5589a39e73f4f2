/*
 * Raises or digs a height map terrain under a cube or sphere brush. DoBrush runs DoNormalBuild
 * twice. The first run only gathers the heights, control map colours and texture ids of the
 * affected points, and these are recorded as the before state. The second run applies the offset
 * and gathers the same data again as the after state. It then re-seats decorations, hands the
 * affected positions to ConnectedArea, updates roads when a RoadManager instance exists and
 * refreshes the GPU-instanced plants.
 */
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore.Script.Road;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 高度图地形抬高/挖低笔刷
    /// </summary>
    public class HeightMapTerrainNormalBrushImpl : HeightMapTerrainNormalBaseImpl
    {
        /// <summary>
        /// True lowers the terrain and false raises it; it only flips the sign of isovalueToAdd.
        /// </summary>
        protected bool dig;

        public HeightMapTerrainNormalBrushImpl(Vector3i position, Vector3 size, bool dig, BrushShape brushShape) : base(position, size, brushShape)
        {
            this.dig = dig;
        }

        public override void DoBrush(HeightMapTerrain heightMapTerrain, IActionRecorder actionRecorder, float raise)
        {
            base.DoBrush(heightMapTerrain, actionRecorder, raise);

            //记录前
            DoNormalBuild(heightMapTerrain, false);
            // This must be recorded before the second DoNormalBuild, because that run replaces the
            // m_effect fields with new lists.
            actionRecorder.AddDragActionBefore(m_effectHeightMap, m_effectControlMap, m_effectTextureId);

            //实际操作
            DoNormalBuild(heightMapTerrain, true);
            actionRecorder.AddDragActionAfter(m_effectHeightMap, m_effectControlMap, m_effectTextureId);
            DealEffctDecoration(heightMapTerrain, actionRecorder);

            //湖标记位置
            ConnectedArea._Instance._currentBlocks = GetEffectPos(heightMapTerrain);
            RoadManager.GetInstance()?.UpdateRoad();
            UpdateGPUInstanceDec(brushShape);
        }

        //方形整体抬高/挖低，球形由中心向外高斯衰减
        private void DoNormalBuild(HeightMapTerrain heightMapTerrain, bool isChange)
        {
            Vector3i realpos = new Vector3i();
            // Halving turns the half-metre brush position into height map points; the int cast
            // truncates, so 6 and 7 both give 3.
            realpos.x = (int)(position.x / 2f);
            realpos.y = (int)(position.y / 2f);
            realpos.z = (int)(position.z / 2f);
            // The range rounds size.x up, so 2.3 covers 3 points.
            int range = Mathf.CeilToInt(size.x);
            realsize = size;

            Vector3i center = Vector3i.zero;
            List<Vector3> data = new List<Vector3>();
            List<List<Color>> controlMap = new List<List<Color>>();
            List<int> textureId = new List<int>();
            GetControlMap(heightMapTerrain, realpos, range, ref data, ref center, ref controlMap, ref textureId);

            m_effectHeightMap = data;
            m_effectControlMap = controlMap;
            m_effectTextureId = textureId;

            // On the first run, only the current state is left in the m_effect fields.
            if (!isChange)
            {
                return;
            }

            // isovalueToAdd is applied once per call, so a single DoBrush moves each point by at
            // most this much.
            float offsetHeight = dig ? -isovalueToAdd : isovalueToAdd;
            for (int i = 0; i < data.Count; i++)
            {
                Vector3 heightMapData = data[i];
                float falloff = 1f;
                // Cube points keep a falloff of 1, so every point in the cube moves by the full
                // offset.
                if (brushShape == BrushShape.Sphere)
                {
                    float disX = heightMapData.x - center.x;
                    float disZ = heightMapData.z - center.z;
                    // The falloff depends on the flat x and z distance from the brush centre in
                    // height points and on range; height plays no part.
                    falloff = GaussFalloff(Mathf.Sqrt(disX * disX + disZ * disZ), range);
                }
                heightMapData.y += offsetHeight * falloff;

                // When SetHeightMapValue returns false, data[i] keeps its old height.
                if (heightMapTerrain.SetHeightMapValue((int)heightMapData.x, (int)heightMapData.z, heightMapData.y, false))
                {
                    data[i] = heightMapData;
                }
            }
            // The second GetControlMap runs after ProcessImmediately, so it gathers the after
            // state that DoBrush passes to AddDragActionAfter.
            heightMapTerrain.ProcessImmediately(true, false);
            GetControlMap(heightMapTerrain, realpos, range, ref data, ref center, ref controlMap, ref textureId);

            m_effectHeightMap = data;
            m_effectControlMap = controlMap;
            m_effectTextureId = textureId;
        }

        /// <summary>
        /// Any shape other than Cube takes the sphere path.
        /// </summary>
        private void GetControlMap(HeightMapTerrain heightMapTerrain, Vector3i realpos, int range, ref List<Vector3> data, ref Vector3i center, ref List<List<Color>> controlMap, ref List<int> textureId)
        {
            if (brushShape == BrushShape.Cube)
            {
                heightMapTerrain.GetControlMapForCube(realpos, range, ref data, ref center, ref controlMap, ref textureId);
            }
            else
            {
                heightMapTerrain.GetControlMapForSphere(realpos, range, ref data, ref center, ref controlMap, ref textureId);
            }
        }
    }
}
