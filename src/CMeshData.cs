/*
 * A data holder with no behaviour: an integer grid position, vertex, triangle-index and normal
 * lists, texture indices, blend-factor arrays, a material count starting at 1, and a nested
 * CMeshData.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    internal class CMeshData
    {
        public Vector3i vect3iPosition;
        public List<Vector3> meshVertices = new List<Vector3>();
        public List<int> meshTrianges = new List<int>();
        public List<Vector3> meshNormals = new List<Vector3>();
        public int needMatNumber = 1;
        public List<int> lstTextureIndex = new List<int>();
        public List<float[]> lstBlendFactors = new List<float[]>();
        public CMeshData lowMeshData;
    }
}
