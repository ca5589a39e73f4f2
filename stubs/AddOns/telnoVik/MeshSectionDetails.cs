// Stands in for the telnoVik road builder's MeshSectionDetails: the pieces of road mesh a union builds.
using UnityEngine;

namespace telnoVik
{
    public class MeshSectionDetails
    {
        public void CreateMesh(IRoadBuildData roadBuilderObject)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public void AddCrossRoad(Intersection intersection, RoadNetworkNode node, Material material)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }
    }
}
