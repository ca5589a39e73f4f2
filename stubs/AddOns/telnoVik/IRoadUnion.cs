// Stands in for the telnoVik road builder's IRoadUnion and IRoadBuildData: a node's union of roads and the data a mesh is built into.
using System.Collections.Generic;
using UnityEngine;

namespace telnoVik
{
    public interface IRoadBuildData
    {
        /// <summary>
        /// Adds a piece of road surface (positions in world space) drawn with material.
        /// </summary>
        void AddSurface(Material material, List<Vector3> vertices, List<int> triangles);
    }

    public interface IRoadUnion
    {
        int ConnectionSetIndex { get; }
        void CreateLayout(RoadBuilder roadBuilderObject);
        void CreateStreetLayout(RoadBuilder roadBuilderObject);
        void CreateMesh(IRoadBuildData roadBuilderObject);
        void AddStreetList(string streetFullName);
    }
}
