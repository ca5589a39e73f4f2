/*
 * Caches standalone copies of each submesh of a source mesh so that CombinedDecorationObject can
 * batch submeshes separately. A lazily created singleton holds a dictionary keyed by mesh
 * reference. AddDecorationMesh fills it once for each multi-submesh mesh, and TryGetSubMesh reads
 * it back.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VoxelTerrainCore
{
    public class DecorationMeshManager
    {
        private static DecorationMeshManager _instance;
        public static DecorationMeshManager _Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new DecorationMeshManager();
                }
                return _instance;
            }
        }
        
        public Dictionary<Mesh, Mesh[]> Dic_DecorationMeshs = new Dictionary<Mesh, Mesh[]>();

        public void AddDecorationMesh(Mesh mesh)
        {
            if (mesh == null)
            {
                Debug.LogError("Terrain Error : the mesh is null");
                return;
            }
            // Single-submesh meshes are not cached, and a mesh already present is not split again.
            if (mesh.subMeshCount > 1 && !Dic_DecorationMeshs.ContainsKey(mesh))
            {
                Dic_DecorationMeshs.Add(mesh, GetSubMeshs(mesh));
            }
        }

        private Mesh[] GetSubMeshs(Mesh mesh)
        {
            Mesh[] subMeshs = new Mesh[mesh.subMeshCount];
            for (int i = 0; i < mesh.subMeshCount; ++i)
            {
                subMeshs[i] = GetSubMesh(mesh, i);
            }
            return subMeshs;
        }

        /// <summary>
        /// Builds a mesh that holds only one submesh's triangles. It remaps the used vertices to a
        /// compact range in first-use order and copies positions, tangents, normals and the first
        /// UV set. Example: triangles 4,7,2,7,4,9 keep vertices 4,7,2,9 as 0..3 and become
        /// 0,1,2,1,0,3. An empty submesh yields null, which is stored in the array.
        /// </summary>
        private Mesh GetSubMesh(Mesh mesh, int subIndex)
        {
            Mesh subMesh = new Mesh();
            int[] triangles = mesh.GetTriangles(subIndex);
            if (triangles.Length == 0)
            {
                return null;
            }
            List<int> validIndex = new List<int>();
            Dictionary<int, int> validReference = new Dictionary<int, int>();
            List<Vector3> vertiles = new List<Vector3>();
            List<Vector4> tangents = new List<Vector4>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            foreach (int item in triangles)
            {
                if (!validIndex.Contains(item))
                {
                    validReference.Add(item, validIndex.Count);
                    validIndex.Add(item);
                }
            }
            foreach (int item in validIndex)
            {
                vertiles.Add(mesh.vertices[item]);
                tangents.Add(mesh.tangents[item]);
                normals.Add(mesh.normals[item]);
                uvs.Add(mesh.uv[item]);
            }
            for (int i = 0; i < triangles.Length; i++)
            {
                triangles[i] = validReference[triangles[i]];
            }
            subMesh.SetVertices(vertiles);
            subMesh.SetTangents(tangents);
            subMesh.SetNormals(normals);
            subMesh.SetUVs(0, uvs);
            subMesh.SetTriangles(triangles, 0);
            return subMesh;
        }

        /// <summary>
        /// Returns null, with a log message, when the mesh was never registered or the index lies
        /// past its cached submeshes.
        /// </summary>
        public Mesh TryGetSubMesh(Mesh mesh, int subIndex)
        {
            if (Dic_DecorationMeshs.ContainsKey(mesh) && Dic_DecorationMeshs[mesh].Length > subIndex)
            {
                return Dic_DecorationMeshs[mesh][subIndex];
            }
            else
            {
                Debug.Log("subMesh is not exist!");
                return null;
            }
        }
    }
}
