// Stands in for the telnoVik road builder's MeshSectionDetails: the pieces of road mesh a union builds.
using System.Collections.Generic;
using UnityEngine;

namespace telnoVik
{
    public class MeshSectionDetails
    {
        private readonly List<Intersection> _intersections = new List<Intersection>();
        private readonly List<Vector3> _centers = new List<Vector3>();
        private readonly List<Material> _materials = new List<Material>();

        /// <summary>
        /// Meshes each intersection: the roads' strips from the node out to their cross sections, joined where
        /// the edges of neighbouring roads meet; a fan from the node over that outline.
        /// </summary>
        public void CreateMesh(IRoadBuildData roadBuilderObject)
        {
            for (int i = 0; i < _intersections.Count; i++)
            {
                Vector3 center = _centers[i];
                var sections = new List<RoadCrossSection>(_intersections[i].Sections);
                sections.Sort((a, b) => AngleFrom(center, a.Position).CompareTo(AngleFrom(center, b.Position)));

                var rim = new List<Vector3>();
                for (int j = 0; j < sections.Count; j++)
                {
                    RoadCrossSection section = sections[j];
                    RoadCrossSection next = sections[(j + 1) % sections.Count];
                    Vector3 sectionLeft, sectionRight, nextLeft, nextRight;
                    section.GetSides(Left(center, section.Position), out sectionLeft, out sectionRight);
                    next.GetSides(Left(center, next.Position), out nextLeft, out nextRight);
                    rim.Add(sectionRight);
                    rim.Add(sectionLeft);
                    Vector3 corner;
                    if (EdgesMeet(center, sectionLeft, section.Position, nextRight, next.Position, out corner))
                        rim.Add(corner);
                }

                var vertices = new List<Vector3> { center };
                var triangles = new List<int>();
                vertices.AddRange(rim);
                for (int j = 0; j < rim.Count; j++)
                    triangles.AddRange(new[] { 0, 1 + j, 1 + (j + 1) % rim.Count });
                roadBuilderObject.AddSurface(_materials[i], vertices, triangles);
            }
        }

        public void AddCrossRoad(Intersection intersection, RoadNetworkNode node, Material material)
        {
            _intersections.Add(intersection);
            _centers.Add(node.transform.position);
            _materials.Add(material);
        }

        static float AngleFrom(Vector3 center, Vector3 point)
        {
            return telnoVikHelpers.MathsHelper.GetAngleFrom(point.x - center.x, point.z - center.z);
        }

        /// <summary>
        /// Left of the road from center out to position (towards growing angles).
        /// </summary>
        static Vector3 Left(Vector3 center, Vector3 position)
        {
            Vector3 outward = position - center;
            return new Vector3(-outward.z, 0f, outward.x);
        }

        /// <summary>
        /// Where the edge through edge (parallel to center-position) meets the edge through nextEdge (parallel to
        /// center-nextPosition), when that lies between the node and both sections.
        /// </summary>
        static bool EdgesMeet(Vector3 center, Vector3 edge, Vector3 position, Vector3 nextEdge, Vector3 nextPosition, out Vector3 corner)
        {
            corner = center;
            Vector3 a = position - center, b = nextPosition - center;
            float denom = a.x * b.z - a.z * b.x;
            if (Mathf.Abs(denom) < 1e-4f * a.magnitude * b.magnitude)
                return false;
            // edge + a*s = nextEdge + b*t
            float dx = nextEdge.x - edge.x, dz = nextEdge.z - edge.z;
            float s = (dx * b.z - dz * b.x) / denom;
            float t = (dx * a.z - dz * a.x) / denom;
            if (s < -1f || s > 0f || t < -1f || t > 0f)
                return false;
            corner = edge + a * s;
            corner.y = center.y;
            return true;
        }
    }
}
