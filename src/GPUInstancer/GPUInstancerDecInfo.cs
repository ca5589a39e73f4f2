/*
 * The data of the GPU-instanced plants: a scale range, the wind settings, one plant kind (its
 * mesh, material, colours and scale) and one area's density map of one plant kind. A
 * GPUInstancerDecInfo gathers them for saving, loading and undo (MapNormalData writes and reads
 * them field by field).
 */
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore;

namespace GPUInstancer
{
    /// <summary>
    /// A float range, min to max (the random scale of a plant).
    /// </summary>
    public struct FRange
    {
        public float minValue;
        public float maxValue;

        public FRange(float min, float max)
        {
            minValue = min;
            maxValue = max;
        }

        public static bool operator ==(FRange a, FRange b)
        {
            return a.minValue == b.minValue && a.maxValue == b.maxValue;
        }

        public static bool operator !=(FRange a, FRange b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is FRange && this == (FRange)obj;
        }

        public override int GetHashCode()
        {
            return minValue.GetHashCode() ^ (maxValue.GetHashCode() << 1);
        }
    }

    /// <summary>
    /// 风参数
    /// </summary>
    public class WindInfo
    {
        public bool WindWavesOn;
        public Vector4 WindVector;
        public float WindRotation;
        public float WindWaveColorStrength;
        public Color WindWaveColor;
        public Color BottomColor;
        public Color UpColor;
    }

    /// <summary>
    /// 一种树草: 资源guid, mesh, 材质, 颜色和缩放范围
    /// </summary>
    public class GPUInstancerDecObj
    {
        public string resGuid;
        public Mesh mesh;
        public Material material;
        public Color DryColor = Color.white;
        public Color HealthyColor = Color.white;
        public FRange scale = new FRange(1, 1);

        public GPUInstancerDecObj Clone()
        {
            return (GPUInstancerDecObj)MemberwiseClone();
        }
    }

    /// <summary>
    /// 一个区域中一种树草的密度图
    /// </summary>
    public class GPUInstancerDecDataInfo
    {
        public Vector2i areaPos;
        public string strResGuid;
        public byte[,] densityMapData;
        public float areaSeed;
    }

    /// <summary>
    /// 树草数据(保存, 加载, 撤销)
    /// </summary>
    public class GPUInstancerDecInfo
    {
        public List<GPUInstancerDecObj> lstGPUInstancerDecObj;
        public List<GPUInstancerDecDataInfo> lstGPUInstancerDecDataInfo;
        public WindInfo windInfo;

        public GPUInstancerDecInfo()
        {
            lstGPUInstancerDecObj = new List<GPUInstancerDecObj>();
            lstGPUInstancerDecDataInfo = new List<GPUInstancerDecDataInfo>();
        }
    }
}
