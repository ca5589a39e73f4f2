// Stands in for the telnoVik road builder's helpers: line maths and the building of a node's streets.
using System.Collections.Generic;
using UnityEngine;
using telnoVik;

namespace telnoVikHelpers
{
    public static class MathsHelper
    {
        /// <summary>
        /// The angle, in radians, of the direction (x, z), counted from +x towards +z.
        /// </summary>
        public static float GetAngleFrom(float x, float z)
        {
            return Mathf.Atan2(z, x);
        }

        /// <summary>
        /// Lengthens the segment start-end by length at each end.
        /// </summary>
        public static void ExpandLine(ref Vector3 start, ref Vector3 end, float length)
        {
            Vector3 dir = (end - start).normalized;
            start -= dir * length;
            end += dir * length;
        }

        /// <summary>
        /// True when segments a1-a2 and b1-b2 cross, seen from above (x and z); intersection then holds the
        /// crossing point, its height taken along a1-a2. Parallel segments do not cross.
        /// </summary>
        public static bool IsTwoLineSegmentsIntersect(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, ref Vector3 intersection)
        {
            float dax = a2.x - a1.x, daz = a2.z - a1.z;
            float dbx = b2.x - b1.x, dbz = b2.z - b1.z;
            float denom = dax * dbz - daz * dbx;
            if (Mathf.Abs(denom) < 1e-6f)
                return false;
            float t = ((b1.x - a1.x) * dbz - (b1.z - a1.z) * dbx) / denom;
            float u = ((b1.x - a1.x) * daz - (b1.z - a1.z) * dax) / denom;
            if (t < 0f || t > 1f || u < 0f || u > 1f)
                return false;
            intersection = a1 + (a2 - a1) * t;
            return true;
        }
    }

    public static class RoadNetworkNodeHelper
    {
        /// <summary>
        /// Lays out the street along each of node's roads that no other node has laid out yet; the street is
        /// listed under node, whose union meshes it.
        /// </summary>
        public static void CreateAllStreets(RoadNetworkNode node)
        {
            foreach (RoadNetworkNode road in node.Details.Roads)
                StreetManager.Instance.AddStreet(node, road);
        }

        /// <summary>
        /// Meshes the named streets: a strip between the cross sections at its two ends, cut every road width so
        /// that it can follow the ground.
        /// </summary>
        public static void MeshStreets(IRoadBuildData roadBuilderObject, List<string> streetNames)
        {
            foreach (string name in streetNames)
            {
                Street street = StreetManager.Instance.GetStreet(name);
                if (street == null)
                    continue;
                RoadCrossSection first = StreetManager.Instance.GetStreetEnd(street.From, street.To);
                RoadCrossSection last = StreetManager.Instance.GetStreetEnd(street.To, street.From);
                Vector3 along = last.Position - first.Position;
                along.y = 0f;
                if (along.sqrMagnitude < 1e-8f)
                    continue;
                Vector3 left = new Vector3(-along.z, 0f, along.x);
                Vector3 firstLeft, firstRight, lastLeft, lastRight;
                first.GetSides(left, out firstLeft, out firstRight);
                last.GetSides(left, out lastLeft, out lastRight);

                int cuts = Mathf.Max(1, Mathf.CeilToInt(along.magnitude / Mathf.Max(first.Width, 0.5f)));
                var vertices = new List<Vector3>();
                var triangles = new List<int>();
                for (int i = 0; i <= cuts; i++)
                {
                    float t = (float)i / cuts;
                    vertices.Add(Vector3.Lerp(firstLeft, lastLeft, t));
                    vertices.Add(Vector3.Lerp(firstRight, lastRight, t));
                    if (i > 0)
                        triangles.AddRange(new[] { 2 * i - 2, 2 * i, 2 * i + 1, 2 * i - 2, 2 * i + 1, 2 * i - 1 });
                }
                roadBuilderObject.AddSurface(RoadConstructorHelper.GetMainMaterial(first.Materials), vertices, triangles);
            }
        }
    }
}
