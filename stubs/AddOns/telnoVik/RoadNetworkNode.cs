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
            GameObject newNode = transform.parent.GetComponent<RoadNetworkLayout>().CreateNode(transform.position);
            RoadNetworkNode road = newNode.GetComponent<RoadNetworkNode>();
            RoadNetworkLayout.AddRoadToNode(this, road);
            RoadNetworkLayout.AddRoadToNode(road, this);
            return newNode;
        }

        /// <summary>
        /// Sorts Details.Roads around this node, by the angle of their direction from it.
        /// </summary>
        public void OrderRoads()
        {
            Vector3 center = transform.position;
            Details.Roads.Sort((a, b) => AngleTo(center, a).CompareTo(AngleTo(center, b)));
        }

        /// <summary>
        /// The point at the given distance from position along the road towards this node.
        /// </summary>
        public Vector3 GetOffSetDownRoad(Vector3 position, float distance)
        {
            return position + (transform.position - position).normalized * distance;
        }

        static float AngleTo(Vector3 center, RoadNetworkNode road)
        {
            Vector3 direction = road.transform.position - center;
            return telnoVikHelpers.MathsHelper.GetAngleFrom(direction.x, direction.z);
        }
    }

    public class RoadNetworkNodeDetails
    {
        public List<RoadNetworkNode> Roads = new List<RoadNetworkNode>();
        public int Sections;
        public RoadNetworkNode.UNION_TYPE Union;
    }
}
