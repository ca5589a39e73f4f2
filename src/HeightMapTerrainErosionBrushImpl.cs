/*
 * Applies a texture stencil to the heights inside a sphere of a height-map terrain. DoBrush runs
 * DigEronsionForSphere twice. The first pass, with isChange false, only gathers heights,
 * control-map colours and texture ids for the undo record. The second pass offsets each height by
 * the stencil's red and green values, processes the terrain and gathers the sphere again. The
 * m_effect fields carry each gathered set to the recorder, and after the edit they also feed
 * decoration handling, lake block marking, the road refresh and the GPU instance update.
 */
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore.Script.Road;

namespace VoxelTerrainCore
{
    public class HeightMapTerrainErosionBrushImpl : HeightMapTerrainNormalBaseImpl
    {
        private Texture2D texture;

        public HeightMapTerrainErosionBrushImpl(Vector3i position, Vector3 size, Texture2D texture) : base(position, size)
        {
            this.texture = texture;
        }

        public override void DoBrush(HeightMapTerrain heightMapTerrain, IActionRecorder actionRecorder, float fIsovalueDelta)
        {
            // Set before either pass because the edit pass scales every stencil value by
            // isovalueToAdd.
            this.isovalueToAdd = fIsovalueDelta;

            //记录前
            DigEronsionForSphere(heightMapTerrain, false);
            // The first pass returns right after gathering, so this snapshot holds the heights
            // before any change.
            actionRecorder.AddDragActionBefore(m_effectHeightMap, m_effectControlMap, m_effectTextureId);

            //实际操作
            DigEronsionForSphere(heightMapTerrain, true);
            actionRecorder.AddDragActionAfter(m_effectHeightMap, m_effectControlMap, m_effectTextureId);
            DealEffctDecoration(heightMapTerrain, actionRecorder);

            //湖标记位置
            ConnectedArea._Instance._currentBlocks = GetEffectPos(heightMapTerrain);
            RoadManager.GetInstance()?.UpdateRoad();

            this.UpdateGPUInstanceDec(BrushShape.Sphere);
        }

        private void DigEronsionForSphere(HeightMapTerrain heightMapTerrain, bool isChange)
        {
            Vector3i realpos = new Vector3i();
            // Each coordinate is halved and truncated toward zero before the terrain lookup, e.g.
            // (7, -3, 10) becomes (3, -1, 5).
            realpos.x = (int)(position.x / 2f);
            realpos.y = (int)(position.y / 2f);
            realpos.z = (int)(position.z / 2f);
            int range = (int)size.x;
            realsize = size;

            Vector3i center = Vector3i.zero;

            List<Vector3> data = new List<Vector3>();
            List<List<Color>> controlMap = new List<List<Color>>();
            List<int> textureId = new List<int>();
            heightMapTerrain.GetControlMapForSphere(realpos, range, ref data, ref center, ref controlMap, ref textureId);

            m_effectHeightMap = data;
            m_effectControlMap = controlMap;
            m_effectTextureId = textureId;

            heightMapTerrain.GetHeightValue((int)center.x, (int)center.z);
            float minX = (int)(center.x - size.x);
            float minZ = (int)(center.z - size.z);
            if (!isChange)
            {
                return;
            }
            for (int i = 0; i < data.Count; i++)
            {
                Vector3 heightMapData = data[i];
                // xRate and zRate run from 0 at centre minus range to 1 at centre plus range. For
                // example, with range 10 and center.x 50, minX is 40 and a sample at x 45 gives 5
                // / 2 / 10 = 0.25, so it reads a quarter of the way across the texture.
                float xRate = (heightMapData.x - minX) / 2 / range;
                float zRate = (heightMapData.z - minZ) / 2 / range;

                var x = Mathf.RoundToInt((float)texture.width * xRate);
                var y = Mathf.RoundToInt((float)texture.height * zRate);
                var color = texture.GetPixel(x, y);

                // Only channel values strictly between 0 and 1 act, so pure 0 or 1 leaves the
                // height alone. Red raises and green lowers by isovalueToAdd times the channel,
                // and both can apply to one sample, e.g. r 0.5 and g 0.25 with delta 4 give +2 - 1
                // = +1.
                if (color.r > 0 && color.r < 1)
                {
                    heightMapData.y = heightMapData.y + isovalueToAdd * color.r;
                }
                if (color.g > 0 && color.g < 1)
                {
                    heightMapData.y = heightMapData.y - isovalueToAdd * color.g;
                }
                // data[i] keeps its old value when the terrain rejects the write, so the list only
                // holds heights the terrain took.
                if (heightMapTerrain.SetHeightMapValue((int)heightMapData.x, (int)heightMapData.z, heightMapData.y, false))
                {
                    data[i] = heightMapData;
                }
            }
            // Processing before the second gather lets the after-record read the heights the
            // terrain actually stored rather than the values computed above.
            heightMapTerrain.ProcessImmediately(true, false);

            heightMapTerrain.GetControlMapForSphere(realpos, range, ref data, ref center, ref controlMap, ref textureId);

            m_effectHeightMap = data;
            m_effectControlMap = controlMap;
            m_effectTextureId = textureId;
        }
    }
}
