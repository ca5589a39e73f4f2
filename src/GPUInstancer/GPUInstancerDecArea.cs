/*
 * One area of GPU-instanced plants (OneAreaPointCount - 1 points on a side): a density map per
 * plant kind, edited by the manager and drawn as instanced meshes. GPUInstancerDecInstancing is
 * one plant kind of one area.
 */
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore;

namespace GPUInstancer
{
    public class GPUInstancerDecArea
    {
        protected Vector2i m_areaPos;
        protected int m_index;
        protected Dictionary<string, GPUInstancerDecInstancing> m_dicGuid2DecInfo = new Dictionary<string, GPUInstancerDecInstancing>();

        public Dictionary<string, GPUInstancerDecInstancing> Guid2DecInfo
        {
            get { return m_dicGuid2DecInfo; }
        }

        public GPUInstancerDecArea(Vector2i areaPos, int index)
        {
            m_areaPos = areaPos;
            m_index = index;
        }

        public void Show(Bounds bounds, Camera camera, bool isShow)
        {
            throw new System.NotImplementedException("GPU grass: plant density, editing, wind and colours, saving, loading and export");
        }

        public int GetInstanceCount()
        {
            throw new System.NotImplementedException("GPU grass: plant density, editing, wind and colours, saving, loading and export");
        }

        public void AddDecoration(string resGuid, List<Vector2i> lstDensityPos, FRange scale, byte addDensity, ref List<GPUInstancerDecDataInfo> lstBefore, ref List<GPUInstancerDecDataInfo> lstAfter)
        {
            throw new System.NotImplementedException("GPU grass: plant density, editing, wind and colours, saving, loading and export");
        }

        public void RemoveDecoration(string resGuid, List<Vector2i> lstDensityPos, ref List<GPUInstancerDecDataInfo> lstBefore, ref List<GPUInstancerDecDataInfo> lstAfter)
        {
            throw new System.NotImplementedException("GPU grass: plant density, editing, wind and colours, saving, loading and export");
        }

        public void RemoveDecoration(List<Vector2i> lstDensityPos, ref List<GPUInstancerDecDataInfo> lstBefore, ref List<GPUInstancerDecDataInfo> lstAfter)
        {
            throw new System.NotImplementedException("GPU grass: plant density, editing, wind and colours, saving, loading and export");
        }

        public void ReplaceDecoration(string sourceResGuid, string targetResGuid, ref List<GPUInstancerDecDataInfo> lstBefore, ref List<GPUInstancerDecDataInfo> lstAfter)
        {
            throw new System.NotImplementedException("GPU grass: plant density, editing, wind and colours, saving, loading and export");
        }

        public void ModifyDecoration(string resGuid)
        {
            throw new System.NotImplementedException("GPU grass: plant density, editing, wind and colours, saving, loading and export");
        }

        public void ModifyDecoration()
        {
            throw new System.NotImplementedException("GPU grass: plant density, editing, wind and colours, saving, loading and export");
        }

        public List<string> GetUseDec()
        {
            throw new System.NotImplementedException("GPU grass: plant density, editing, wind and colours, saving, loading and export");
        }

        public List<GPUInstancerDecDataInfo> CollectDecDataInfoInUse()
        {
            throw new System.NotImplementedException("GPU grass: plant density, editing, wind and colours, saving, loading and export");
        }

        public void AddDecorationInfo(GPUInstancerDecDataInfo dataInfo)
        {
            throw new System.NotImplementedException("GPU grass: plant density, editing, wind and colours, saving, loading and export");
        }

        public bool CheckExitDec(string resGuid)
        {
            throw new System.NotImplementedException("GPU grass: plant density, editing, wind and colours, saving, loading and export");
        }

        public void Clear()
        {
            throw new System.NotImplementedException("GPU grass: plant density, editing, wind and colours, saving, loading and export");
        }
    }

    public class GPUInstancerDecInstancing
    {
        public int InstanceCount { get; set; }
        public Mesh InstanceMesh { get; set; }
        public Material InstanceMaterial { get; set; }

        public GPUInstancerDecDataInfo GetGPUInstancerDecDataInfo()
        {
            throw new System.NotImplementedException("GPU grass: plant density, editing, wind and colours, saving, loading and export");
        }
    }
}
