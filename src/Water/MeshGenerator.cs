/*
 * Builds the surface meshes of a mobile area water from its cells, in world space, one quad per
 * cell, split over several meshes so that none passes a mesh's vertex limit.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore.Water
{
    public class MeshGenerator
    {
        public List<Mesh> SplitMesh(List<Vector3i> area)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }
    }
}
