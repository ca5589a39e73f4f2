// Stands in for the telnoVik road builder's RoadNetworkNode: one node of the road graph and its roads.
using System.Collections.Generic;
using UnityEngine;

namespace telnoVik
{
    public class RoadNetworkNode : MonoBehaviour
    {
        public enum UNION_TYPE
        {
            CORNER,
            END,
            JUNCTION,
            CROSSROADS
        }

        public RoadNetworkNodeDetails Details = new RoadNetworkNodeDetails();

        /// <summary>
        /// Creates a new node joined to this one by a road and returns its object.
        /// </summary>
        public GameObject ExtrudeRoad()
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        /// <summary>
        /// Sorts Details.Roads around this node.
        /// </summary>
        public void OrderRoads()
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        /// <summary>
        /// The point at the given distance from position along the road towards this node.
        /// </summary>
        public Vector3 GetOffSetDownRoad(Vector3 position, float distance)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }
    }

    public class RoadNetworkNodeDetails
    {
        public List<RoadNetworkNode> Roads = new List<RoadNetworkNode>();
        public int Sections;
        public RoadNetworkNode.UNION_TYPE Union;
    }
}
