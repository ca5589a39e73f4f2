// Stands in for the telnoVik road builder's RoadBuilder: makes the mesh of one road object.
using System.Collections.Generic;
using UnityEngine;

namespace telnoVik
{
    public class RoadBuilder : MonoBehaviour
    {
        /// <summary>
        /// The vertices of the road mesh last built.
        /// </summary>
        public List<Vector3> MeshVertices { get; private set; }

        public void RemoveRoadMesh()
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        /// <summary>
        /// Builds the road mesh, computing its vertices.
        /// </summary>
        public void CreateMesh_calculteVer(bool value)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public void SetMeshVertices(List<Vector3> vertices)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        /// <summary>
        /// Builds the road mesh from the vertices given to SetMeshVertices.
        /// </summary>
        public void CreateMeshNoReCalVer(bool value)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }
    }
}
