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
        // 16位索引网格的顶点上限
        private const int MaxVertexCount = 65000;

        /// <summary>
        /// One quad of a cell's size centred on each cell (x, y, z) * unit, facing up; uv is the
        /// world x and z.
        /// </summary>
        public List<Mesh> SplitMesh(List<Vector3i> area)
        {
            float unit = TerrainMap.GetInstance().GetUnit();
            float half = unit / 2;
            int cellsPerMesh = MaxVertexCount / 4;

            List<Mesh> meshes = new List<Mesh>();
            for (int start = 0; start < area.Count; start += cellsPerMesh)
            {
                int count = Mathf.Min(cellsPerMesh, area.Count - start);
                Vector3[] vertices = new Vector3[count * 4];
                Vector2[] uv = new Vector2[count * 4];
                int[] triangles = new int[count * 6];

                for (int i = 0; i < count; i++)
                {
                    Vector3i cell = area[start + i];
                    Vector3 center = new Vector3(cell.x * unit, cell.y * unit, cell.z * unit);
                    int v = i * 4;
                    vertices[v] = center + new Vector3(-half, 0, -half);
                    vertices[v + 1] = center + new Vector3(-half, 0, half);
                    vertices[v + 2] = center + new Vector3(half, 0, -half);
                    vertices[v + 3] = center + new Vector3(half, 0, half);
                    for (int k = 0; k < 4; k++)
                    {
                        uv[v + k] = new Vector2(vertices[v + k].x, vertices[v + k].z);
                    }

                    int t = i * 6;
                    triangles[t] = v;
                    triangles[t + 1] = v + 1;
                    triangles[t + 2] = v + 2;
                    triangles[t + 3] = v + 2;
                    triangles[t + 4] = v + 1;
                    triangles[t + 5] = v + 3;
                }

                Mesh mesh = new Mesh();
                mesh.name = "AreaWater " + meshes.Count;
                mesh.vertices = vertices;
                mesh.uv = uv;
                mesh.triangles = triangles;
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                meshes.Add(mesh);
            }
            return meshes;
        }
    }
}
