// Stands in for the telnoVik road builder's RoadNetworkLayout: the graph of road nodes of one road object.
using System.Collections.Generic;
using UnityEngine;

namespace telnoVik
{
    public class RoadNetworkLayout : MonoBehaviour
    {
        private int _nodeCount;

        /// <summary>
        /// Creates the first node of a new road and returns its object.
        /// </summary>
        public GameObject StartNewRoad()
        {
            return CreateNode(transform.position);
        }

        /// <summary>
        /// Removes every node at once, so that new ones can be laid out in the same frame.
        /// </summary>
        public void RemoveAllNodes()
        {
            var nodes = new List<GameObject>();
            for (int i = 0; i < transform.childCount; i++)
            {
                GameObject child = transform.GetChild(i).gameObject;
                if (child.GetComponent<RoadNetworkNode>() != null)
                    nodes.Add(child);
            }
            foreach (GameObject node in nodes)
                Object.DestroyImmediate(node);
            _nodeCount = 0;
        }

        /// <summary>
        /// Links road to node, as one of node's roads.
        /// </summary>
        public static void AddRoadToNode(RoadNetworkNode node, RoadNetworkNode road)
        {
            if (node != road && !node.Details.Roads.Contains(road))
                node.Details.Roads.Add(road);
        }

        /// <summary>
        /// A new node object under the layout, named uniquely within it.
        /// </summary>
        internal GameObject CreateNode(Vector3 position)
        {
            var node = new GameObject("RoadNode" + _nodeCount++);
            node.transform.SetParent(transform, false);
            node.transform.position = position;
            node.AddComponent<RoadNetworkNode>();
            return node;
        }

        /// <summary>
        /// The nodes laid out, in order.
        /// </summary>
        internal List<RoadNetworkNode> GetNodes()
        {
            var nodes = new List<RoadNetworkNode>();
            for (int i = 0; i < transform.childCount; i++)
            {
                RoadNetworkNode node = transform.GetChild(i).GetComponent<RoadNetworkNode>();
                if (node != null)
                    nodes.Add(node);
            }
            return nodes;
        }
    }
}
