// Stands in for the telnoVik road builder's RoadBuilder: makes the mesh of one road object.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace telnoVik
{
    /// <summary>
    /// Builds one mesh over the nodes of the RoadNetworkLayout beside it: a union at every node (end, corner,
    /// junction or crossroads by its number of roads), a strip along every street between them, one submesh per
    /// material.
    /// </summary>
    public class RoadBuilder : MonoBehaviour, IRoadBuildData
    {
        /// <summary>
        /// The cross section of this object's roads (set on the prefab).
        /// </summary>
        public RoadCrossSectionDetails CrossSection = new RoadCrossSectionDetails();

        private List<Vector3> _vertices = new List<Vector3>();
        private List<Material> _materials = new List<Material>();
        private List<List<int>> _triangles = new List<List<int>>();

        /// <summary>
        /// The vertices of the road mesh last built, in world space.
        /// </summary>
        public List<Vector3> MeshVertices { get { return _vertices; } }

        public void RemoveRoadMesh()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                Object.Destroy(filter.sharedMesh);
                filter.sharedMesh = null;
            }
            _vertices = new List<Vector3>();
            _materials.Clear();
            _triangles.Clear();
        }

        /// <summary>
        /// Builds the road mesh, computing its vertices from the nodes.
        /// </summary>
        public void CreateMesh_calculteVer(bool value)
        {
            RemoveRoadMesh();
            RoadConstructorHelper.CrossSectionDetails = CrossSection;
            StreetManager.Instance.Clear();

            var nodes = new List<RoadNetworkNode>();
            var unions = new List<IRoadUnion>();
            foreach (RoadNetworkNode node in GetComponent<RoadNetworkLayout>().GetNodes())
            {
                int roads = node.Details.Roads.Count;
                if (roads == 0)
                    continue;
                node.Details.Union = roads == 1 ? RoadNetworkNode.UNION_TYPE.END
                    : roads == 2 ? RoadNetworkNode.UNION_TYPE.CORNER
                    : roads == 3 ? RoadNetworkNode.UNION_TYPE.JUNCTION
                    : RoadNetworkNode.UNION_TYPE.CROSSROADS;
                IRoadUnion union = RoadUnionHelper.Creator(node);
                if (union == null)
                    continue;
                union.CreateLayout(this);
                nodes.Add(node);
                unions.Add(union);
            }
            for (int i = 0; i < unions.Count; i++)
            {
                unions[i].CreateStreetLayout(this);
                foreach (string street in StreetManager.Instance.GetStreetsOf(nodes[i].name))
                    unions[i].AddStreetList(street);
            }
            foreach (IRoadUnion union in unions)
                union.CreateMesh(this);
            ApplyMesh();
        }

        public void SetMeshVertices(List<Vector3> vertices)
        {
            _vertices = new List<Vector3>(vertices);
        }

        /// <summary>
        /// Builds the road mesh from the vertices given to SetMeshVertices, with the triangles last computed.
        /// </summary>
        public void CreateMeshNoReCalVer(bool value)
        {
            ApplyMesh();
        }

        /// <summary>
        /// Adds the piece, each triangle turned to face up.
        /// </summary>
        public void AddSurface(Material material, List<Vector3> vertices, List<int> triangles)
        {
            int sub = _materials.IndexOf(material);
            if (sub < 0)
            {
                sub = _materials.Count;
                _materials.Add(material);
                _triangles.Add(new List<int>());
            }
            int first = _vertices.Count;
            _vertices.AddRange(vertices);
            for (int i = 0; i + 2 < triangles.Count; i += 3)
            {
                Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
                bool up = Vector3.Cross(b - a, c - a).y >= 0f;
                _triangles[sub].Add(first + triangles[i]);
                _triangles[sub].Add(first + triangles[up ? i + 1 : i + 2]);
                _triangles[sub].Add(first + triangles[up ? i + 2 : i + 1]);
            }
        }

        void ApplyMesh()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null)
                filter = gameObject.AddComponent<MeshFilter>();
            MeshRenderer renderer = GetComponent<MeshRenderer>();
            if (renderer == null)
                renderer = gameObject.AddComponent<MeshRenderer>();
            if (filter.sharedMesh != null)
                Object.Destroy(filter.sharedMesh);

            var mesh = new Mesh();
            mesh.name = name;
            if (_vertices.Count > 65535)
                mesh.indexFormat = IndexFormat.UInt32;
            var local = new List<Vector3>(_vertices.Count);
            foreach (Vector3 v in _vertices)
                local.Add(transform.InverseTransformPoint(v));
            mesh.SetVertices(local);
            mesh.subMeshCount = _triangles.Count;
            for (int i = 0; i < _triangles.Count; i++)
                mesh.SetTriangles(_triangles[i], i);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            filter.sharedMesh = mesh;
            renderer.sharedMaterials = _materials.ToArray();
        }
    }
}
