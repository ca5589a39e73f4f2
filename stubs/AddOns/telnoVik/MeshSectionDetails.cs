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
        /// Meshes each intersection: a fan from the node over the edges of its cross sections, in turn around it.
        /// </summary>
        public void CreateMesh(IRoadBuildData roadBuilderObject)
        {
            for (int i = 0; i < _intersections.Count; i++)
            {
                Vector3 center = _centers[i];
                var rim = new List<Vector3>();
                foreach (RoadCrossSection section in _intersections[i].Sections)
                {
                    Vector3 leftSide, rightSide;
                    section.GetSides(Vector3.right, out leftSide, out rightSide);
                    rim.Add(leftSide);
                    rim.Add(rightSide);
                }
                rim.Sort((a, b) => telnoVikHelpers.MathsHelper.GetAngleFrom(a.x - center.x, a.z - center.z)
                    .CompareTo(telnoVikHelpers.MathsHelper.GetAngleFrom(b.x - center.x, b.z - center.z)));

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
    }
}
