// Stands in for the telnoVik road builder's helpers: line maths and the building of a node's streets.
using System.Collections.Generic;
using UnityEngine;
using telnoVik;

namespace telnoVikHelpers
{
    public static class MathsHelper
    {
        /// <summary>
        /// The angle, in radians, of the direction (x, z).
        /// </summary>
        public static float GetAngleFrom(float x, float z)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        /// <summary>
        /// Lengthens the segment start-end by length.
        /// </summary>
        public static void ExpandLine(ref Vector3 start, ref Vector3 end, float length)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        /// <summary>
        /// True when segments a1-a2 and b1-b2 cross; intersection then holds the crossing point.
        /// </summary>
        public static bool IsTwoLineSegmentsIntersect(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, ref Vector3 intersection)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }
    }

    public static class RoadNetworkNodeHelper
    {
        public static void CreateAllStreets(RoadNetworkNode node)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public static void MeshStreets(IRoadBuildData roadBuilderObject, List<string> streetNames)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }
    }
}
