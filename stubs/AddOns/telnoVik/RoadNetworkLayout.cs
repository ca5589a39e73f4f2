// Stands in for the telnoVik road builder's RoadNetworkLayout: the graph of road nodes of one road object.
using UnityEngine;

namespace telnoVik
{
    public class RoadNetworkLayout : MonoBehaviour
    {
        /// <summary>
        /// Creates the first node of a new road and returns its object.
        /// </summary>
        public GameObject StartNewRoad()
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public void RemoveAllNodes()
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        /// <summary>
        /// Links road to node, as one of node's roads.
        /// </summary>
        public static void AddRoadToNode(RoadNetworkNode node, RoadNetworkNode road)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }
    }
}
