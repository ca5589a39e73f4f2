// Stands in for the ocean renderer's ProjectedGrid: the grid that holds a water surface's meshes.
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore.Water;

namespace VoxelTerrainCore.Ceto
{
    public class ProjectedGrid : OceanGridBase
    {
        public bool IsUnderWater { get; set; }

        /// <summary>
        /// The surface meshes over the water's cells, in world space.
        /// </summary>
        public List<Mesh> WaterMeshes { get; private set; } = new List<Mesh>();

        /// <summary>
        /// Rebuilds the surface meshes over the given cells.
        /// </summary>
        public void UpdateWaterMeshes(List<Vector3i> area)
        {
            foreach (Mesh mesh in WaterMeshes)
            {
                Destroy(mesh);
            }
            WaterMeshes = new MeshGenerator().SplitMesh(area);
        }
    }
}
