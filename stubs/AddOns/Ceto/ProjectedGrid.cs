// Stands in for the ocean renderer's ProjectedGrid: the grid that holds a water surface's meshes.
using System.Collections.Generic;

namespace VoxelTerrainCore.Ceto
{
    public class ProjectedGrid : OceanGridBase
    {
        public bool IsUnderWater { get; set; }

        public void UpdateWaterMeshes(List<Vector3i> area)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }
    }
}
