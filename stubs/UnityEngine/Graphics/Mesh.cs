// Stand-in for UnityEngine.Mesh and CombineInstance: vertex data, submeshes and bounds kept and computed, never drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
        public Vector4 lightmapScaleOffset { get; set; }
        public Vector4 realtimeLightmapScaleOffset { get; set; }
    }

    public sealed class Mesh : Object
    {
        sealed class SubMesh
        {
            public int[] indices = new int[0];
            public MeshTopology topology = MeshTopology.Triangles;
        }

        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Color[] m_Colors = new Color[0];
        readonly Vector4[][] m_UVs = new Vector4[8][];
        readonly int[] m_UVDims = new int[8];
        List<SubMesh> m_SubMeshes = new List<SubMesh> { new SubMesh() };
        Bounds m_Bounds;

        /// <summary>The filter that made this mesh as its instance copy (MeshFilter.mesh), if any.</summary>
        internal MeshFilter m_InstanceOwner;

        public Mesh()
        {
            for (int i = 0; i < 8; i++)
                m_UVs[i] = new Vector4[0];
        }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        /// <summary>
        /// Always true here, even after UploadMeshData(true), which in Unity makes the mesh data
        /// unreadable from scripts.
        /// </summary>
        public bool isReadable { get { return true; } }

        public int vertexCount { get { return m_Vertices.Length; } }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        // ---- vertex attributes ----

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { SetVertexArray(value); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = CheckedCopy(value, m_Normals, "normals"); }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])m_Tangents.Clone(); }
            set { m_Tangents = CheckedCopy(value, m_Tangents, "tangents"); }
        }

        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set { m_Colors = CheckedCopy(value, m_Colors, "colors"); }
        }

        public Color32[] colors32
        {
            get { return Array.ConvertAll(m_Colors, c => (Color32)c); }
            set { m_Colors = value == null ? new Color[0] : CheckedCopy(Array.ConvertAll(value, c => (Color)c), m_Colors, "colors32"); }
        }

        public Vector2[] uv { get { return GetUV2(0); } set { SetUV(0, ToV4(value), 2); } }
        public Vector2[] uv2 { get { return GetUV2(1); } set { SetUV(1, ToV4(value), 2); } }
        public Vector2[] uv3 { get { return GetUV2(2); } set { SetUV(2, ToV4(value), 2); } }
        public Vector2[] uv4 { get { return GetUV2(3); } set { SetUV(3, ToV4(value), 2); } }
        public Vector2[] uv5 { get { return GetUV2(4); } set { SetUV(4, ToV4(value), 2); } }
        public Vector2[] uv6 { get { return GetUV2(5); } set { SetUV(5, ToV4(value), 2); } }
        public Vector2[] uv7 { get { return GetUV2(6); } set { SetUV(6, ToV4(value), 2); } }
        public Vector2[] uv8 { get { return GetUV2(7); } set { SetUV(7, ToV4(value), 2); } }

        void SetVertexArray(Vector3[] value)
        {
            Vector3[] v = value == null ? new Vector3[0] : (Vector3[])value.Clone();
            // Changing the vertex count drops the other attributes, as Unity resizes the vertex buffer.
            if (v.Length != m_Vertices.Length)
            {
                m_Normals = Resized(m_Normals, v.Length);
                m_Tangents = Resized(m_Tangents, v.Length);
                m_Colors = Resized(m_Colors, v.Length);
                for (int i = 0; i < 8; i++)
                    m_UVs[i] = Resized(m_UVs[i], v.Length);
            }
            m_Vertices = v;
        }

        static T[] Resized<T>(T[] a, int n)
        {
            if (a.Length == 0 || a.Length == n)
                return a;
            T[] r = new T[n];
            Array.Copy(a, r, Math.Min(a.Length, n));
            return r;
        }

        // Unity logs and ignores an attribute array whose length is not the vertex count.
        T[] CheckedCopy<T>(T[] value, T[] current, string what)
        {
            if (value == null || value.Length == 0)
                return new T[0];
            if (value.Length != m_Vertices.Length)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return current;
            }
            return (T[])value.Clone();
        }

        static Vector4[] ToV4(Vector2[] a)
        {
            return a == null ? null : Array.ConvertAll(a, v => new Vector4(v.x, v.y, 0f, 0f));
        }

        static Vector4[] ToV4(Vector3[] a)
        {
            return a == null ? null : Array.ConvertAll(a, v => new Vector4(v.x, v.y, v.z, 0f));
        }

        Vector2[] GetUV2(int channel)
        {
            return Array.ConvertAll(m_UVs[channel], v => new Vector2(v.x, v.y));
        }

        void SetUV(int channel, Vector4[] value, int dim)
        {
            if (channel < 0 || channel > 7)
                throw new ArgumentException("The uv index is invalid. Must be in the range 0 to 7.");
            Vector4[] old = m_UVs[channel];
            m_UVs[channel] = CheckedCopy(value, old, "uv");
            if (m_UVs[channel] != old)
                m_UVDims[channel] = m_UVs[channel].Length == 0 ? 0 : dim;
        }

        // ---- Set*/Get* list forms ----

        public void SetVertices(List<Vector3> inVertices) { SetVertexArray(inVertices == null ? null : inVertices.ToArray()); }
        public void SetVertices(Vector3[] inVertices) { SetVertexArray(inVertices); }
        public void SetNormals(List<Vector3> inNormals) { normals = inNormals == null ? null : inNormals.ToArray(); }
        public void SetNormals(Vector3[] inNormals) { normals = inNormals; }
        public void SetTangents(List<Vector4> inTangents) { tangents = inTangents == null ? null : inTangents.ToArray(); }
        public void SetTangents(Vector4[] inTangents) { tangents = inTangents; }
        public void SetColors(List<Color> inColors) { colors = inColors == null ? null : inColors.ToArray(); }
        public void SetColors(Color[] inColors) { colors = inColors; }
        public void SetColors(List<Color32> inColors) { colors32 = inColors == null ? null : inColors.ToArray(); }
        public void SetColors(Color32[] inColors) { colors32 = inColors; }
        public void SetUVs(int channel, List<Vector2> uvs) { SetUV(channel, ToV4(uvs == null ? null : uvs.ToArray()), 2); }
        public void SetUVs(int channel, List<Vector3> uvs) { SetUV(channel, ToV4(uvs == null ? null : uvs.ToArray()), 3); }
        public void SetUVs(int channel, List<Vector4> uvs) { SetUV(channel, uvs == null ? null : uvs.ToArray(), 4); }
        public void SetUVs(int channel, Vector2[] uvs) { SetUV(channel, ToV4(uvs), 2); }
        public void SetUVs(int channel, Vector3[] uvs) { SetUV(channel, ToV4(uvs), 3); }
        public void SetUVs(int channel, Vector4[] uvs) { SetUV(channel, uvs, 4); }

        public void GetVertices(List<Vector3> vertices) { Fill(vertices, m_Vertices); }
        public void GetNormals(List<Vector3> normals) { Fill(normals, m_Normals); }
        public void GetTangents(List<Vector4> tangents) { Fill(tangents, m_Tangents); }
        public void GetColors(List<Color> colors) { Fill(colors, m_Colors); }
        public void GetColors(List<Color32> colors) { Fill(colors, colors32); }
        public void GetUVs(int channel, List<Vector2> uvs) { Fill(uvs, GetUV2(channel)); }
        public void GetUVs(int channel, List<Vector3> uvs) { Fill(uvs, Array.ConvertAll(m_UVs[channel], v => new Vector3(v.x, v.y, v.z))); }
        public void GetUVs(int channel, List<Vector4> uvs) { Fill(uvs, m_UVs[channel]); }

        static void Fill<T>(List<T> list, T[] data)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            list.Clear();
            list.AddRange(data);
        }

        // ---- submeshes and indices ----

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                if (value < 0)
                    throw new ArgumentException("subMeshCount can't be negative");
                while (m_SubMeshes.Count > value)
                    m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value)
                    m_SubMeshes.Add(new SubMesh());
            }
        }

        /// <summary>The triangle indices of all triangle submeshes; setting makes it one submesh.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (SubMesh s in m_SubMeshes)
                    if (s.topology == MeshTopology.Triangles)
                        all.AddRange(s.indices);
                return all.ToArray();
            }
            set
            {
                subMeshCount = 1;
                SetIndices(value, MeshTopology.Triangles, 0, true, 0);
            }
        }

        public MeshTopology GetTopology(int submesh)
        {
            CheckSubMesh(submesh);
            return m_SubMeshes[submesh].topology;
        }

        public int[] GetTriangles(int submesh)
        {
            CheckSubMesh(submesh);
            SubMesh s = m_SubMeshes[submesh];
            return s.topology == MeshTopology.Triangles ? (int[])s.indices.Clone() : new int[0];
        }

        public void GetTriangles(List<int> triangles, int submesh) { Fill(triangles, GetTriangles(submesh)); }

        public int[] GetIndices(int submesh)
        {
            CheckSubMesh(submesh);
            return (int[])m_SubMeshes[submesh].indices.Clone();
        }

        public void GetIndices(List<int> indices, int submesh) { Fill(indices, GetIndices(submesh)); }

        public uint GetIndexCount(int submesh)
        {
            CheckSubMesh(submesh);
            return (uint)m_SubMeshes[submesh].indices.Length;
        }

        public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh, true, 0); }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) { SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, 0); }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds, int baseVertex) { SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex); }
        public void SetTriangles(List<int> triangles, int submesh) { SetIndices(triangles == null ? null : triangles.ToArray(), MeshTopology.Triangles, submesh, true, 0); }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) { SetIndices(triangles == null ? null : triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, 0); }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds, int baseVertex) { SetIndices(triangles == null ? null : triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex); }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetIndices(indices, topology, submesh, true, 0); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) { SetIndices(indices, topology, submesh, calculateBounds, 0); }
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh) { SetIndices(indices == null ? null : indices.ToArray(), topology, submesh, true, 0); }
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds) { SetIndices(indices == null ? null : indices.ToArray(), topology, submesh, calculateBounds, 0); }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds, int baseVertex)
        {
            CheckSubMesh(submesh);
            int[] copy = indices == null ? new int[0] : (int[])indices.Clone();
            for (int i = 0; i < copy.Length; i++)
            {
                copy[i] += baseVertex;
                if (copy[i] < 0 || copy[i] >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + copy.Length + ", VertexCount: " + m_Vertices.Length);
                    return;
                }
            }
            if (topology == MeshTopology.Triangles && copy.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return;
            }
            m_SubMeshes[submesh] = new SubMesh { indices = copy, topology = topology };
            if (calculateBounds)
                RecalculateBounds();
        }

        void CheckSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
                throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
        }

        // ---- whole-mesh operations ----

        public void Clear() { Clear(true); }

        /// <summary>
        /// keepVertexLayout is ignored: every attribute and every uv dimension is reset either way,
        /// where Unity keeps the vertex layout when it is true.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Colors = new Color[0];
            for (int i = 0; i < 8; i++)
            {
                m_UVs[i] = new Vector4[0];
                m_UVDims[i] = 0;
            }
            m_SubMeshes = new List<SubMesh> { new SubMesh() };
            m_Bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds();
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted vertex normals from the triangles of every triangle submesh.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (SubMesh s in m_SubMeshes)
            {
                if (s.topology != MeshTopology.Triangles)
                    continue;
                int[] t = s.indices;
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
                    Vector3 face = Vector3.Cross(b - a, c - a);
                    n[t[i]] += face;
                    n[t[i + 1]] += face;
                    n[t[i + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++)
                n[i] = n[i].normalized;
            m_Normals = n;
        }

        /// <summary>Tangents from positions, normals and uv (channel 0); w is the bitangent sign.</summary>
        public void RecalculateTangents()
        {
            int count = m_Vertices.Length;
            if (m_Normals.Length != count || m_UVs[0].Length != count)
            {
                Debug.LogError("RecalculateTangents needs normals and uv on the mesh.");
                return;
            }
            var tan = new Vector3[count];
            var bit = new Vector3[count];
            foreach (SubMesh s in m_SubMeshes)
            {
                if (s.topology != MeshTopology.Triangles)
                    continue;
                int[] t = s.indices;
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    int i0 = t[i], i1 = t[i + 1], i2 = t[i + 2];
                    Vector3 e1 = m_Vertices[i1] - m_Vertices[i0], e2 = m_Vertices[i2] - m_Vertices[i0];
                    Vector4 w0 = m_UVs[0][i0], w1 = m_UVs[0][i1], w2 = m_UVs[0][i2];
                    float s1 = w1.x - w0.x, s2 = w2.x - w0.x, t1 = w1.y - w0.y, t2 = w2.y - w0.y;
                    float d = s1 * t2 - s2 * t1;
                    float r = Math.Abs(d) < 1e-12f ? 0f : 1f / d;
                    Vector3 sdir = (e1 * t2 - e2 * t1) * r;
                    Vector3 tdir = (e2 * s1 - e1 * s2) * r;
                    tan[i0] += sdir; tan[i1] += sdir; tan[i2] += sdir;
                    bit[i0] += tdir; bit[i1] += tdir; bit[i2] += tdir;
                }
            }
            var result = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                Vector3 n = m_Normals[i];
                Vector3 t = (tan[i] - n * Vector3.Dot(n, tan[i])).normalized;
                float w = Vector3.Dot(Vector3.Cross(n, tan[i]), bit[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            m_Tangents = result;
        }

        public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true, false); }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true, false); }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) { CombineMeshes(combine, mergeSubMeshes, useMatrices, false); }

        /// <summary>
        /// Appends the vertices of every instance's mesh (transformed by its matrix when useMatrices) and the indices
        /// of its subMeshIndex, into one submesh (mergeSubMeshes) or one submesh per instance. An attribute that only
        /// some meshes carry is filled with zeros (white for colours) for the others.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            // hasLightmapData and each instance's lightmap scale and offset are ignored here,
            // while Unity uses lightmapScaleOffset to transform the lightmap uvs of each part when
            // hasLightmapData is true.
            if (combine == null)
                throw new ArgumentNullException("combine");
            var parts = new List<CombineInstance>();
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null)
                {
                    Debug.LogError("Combine mesh instance " + parts.Count + " is null.");
                    continue;
                }
                if (ci.subMeshIndex < 0 || ci.subMeshIndex >= ci.mesh.subMeshCount)
                {
                    Debug.LogError("Submesh index " + ci.subMeshIndex + " is invalid for mesh " + ci.mesh.name);
                    continue;
                }
                parts.Add(ci);
            }
            bool hasNormals = false, hasTangents = false, hasColors = false;
            var uvDims = new int[8];
            foreach (CombineInstance ci in parts)
            {
                Mesh m = ci.mesh;
                hasNormals |= m.m_Normals.Length > 0;
                hasTangents |= m.m_Tangents.Length > 0;
                hasColors |= m.m_Colors.Length > 0;
                for (int c = 0; c < 8; c++)
                    uvDims[c] = Math.Max(uvDims[c], m.m_UVs[c].Length > 0 ? m.m_UVDims[c] : 0);
            }
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tans = new List<Vector4>();
            var cols = new List<Color>();
            var uvs = new List<Vector4>[8];
            for (int c = 0; c < 8; c++)
                uvs[c] = new List<Vector4>();
            var subs = new List<SubMesh>();
            var merged = new List<int>();
            foreach (CombineInstance ci in parts)
            {
                Mesh m = ci.mesh;
                Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
                Matrix4x4 normalMat = mat.inverse.transpose;
                int baseVertex = verts.Count;
                int n = m.m_Vertices.Length;
                for (int i = 0; i < n; i++)
                {
                    verts.Add(mat.MultiplyPoint3x4(m.m_Vertices[i]));
                    if (hasNormals)
                        norms.Add(m.m_Normals.Length > 0 ? normalMat.MultiplyVector(m.m_Normals[i]).normalized : Vector3.zero);
                    if (hasTangents)
                    {
                        if (m.m_Tangents.Length > 0)
                        {
                            Vector4 t = m.m_Tangents[i];
                            Vector3 d = mat.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized;
                            tans.Add(new Vector4(d.x, d.y, d.z, t.w));
                        }
                        else
                            tans.Add(Vector4.zero);
                    }
                    if (hasColors)
                        cols.Add(m.m_Colors.Length > 0 ? m.m_Colors[i] : Color.white);
                    for (int c = 0; c < 8; c++)
                        if (uvDims[c] > 0)
                            uvs[c].Add(m.m_UVs[c].Length > 0 ? m.m_UVs[c][i] : Vector4.zero);
                }
                SubMesh src = m.m_SubMeshes[ci.subMeshIndex];
                var idx = new int[src.indices.Length];
                for (int i = 0; i < idx.Length; i++)
                    idx[i] = src.indices[i] + baseVertex;
                if (mergeSubMeshes)
                    merged.AddRange(idx);
                else
                    subs.Add(new SubMesh { indices = idx, topology = src.topology });
            }
            if (mergeSubMeshes)
                subs.Add(new SubMesh { indices = merged.ToArray() });
            if (subs.Count == 0)
                subs.Add(new SubMesh());
            if (verts.Count > 65535 && indexFormat == IndexFormat.UInt16)
                Debug.LogWarning("Mesh " + name + " has more than 65535 vertices with a 16 bit index format.");
            m_Vertices = verts.ToArray();
            m_Normals = norms.ToArray();
            m_Tangents = tans.ToArray();
            m_Colors = cols.ToArray();
            for (int c = 0; c < 8; c++)
            {
                m_UVs[c] = uvs[c].ToArray();
                m_UVDims[c] = uvDims[c];
            }
            m_SubMeshes = subs;
            RecalculateBounds();
        }

        /// <summary>
        /// Has no effect here; in Unity it marks the mesh for frequent updates.
        /// </summary>
        public void MarkDynamic() { }
        /// <summary>
        /// markNoLongerReadable is ignored and the data stays readable, whereas Unity uploads the
        /// data to the graphics device and, when asked, frees the script-side copy.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
        /// <summary>
        /// Optimize and the two reorder calls leave the data as it was; in Unity they reorder
        /// indices and vertices for better rendering.
        /// </summary>
        public void Optimize() { }
        public void OptimizeIndexBuffers() { }
        public void OptimizeReorderVertexBuffer() { }

        protected internal override Object CloneObject()
        {
            var copy = new Mesh();
            copy.name = name;
            copy.CopyFrom(this);
            return copy;
        }

        void CopyFrom(Mesh other)
        {
            m_Vertices = (Vector3[])other.m_Vertices.Clone();
            m_Normals = (Vector3[])other.m_Normals.Clone();
            m_Tangents = (Vector4[])other.m_Tangents.Clone();
            m_Colors = (Color[])other.m_Colors.Clone();
            for (int c = 0; c < 8; c++)
            {
                m_UVs[c] = (Vector4[])other.m_UVs[c].Clone();
                m_UVDims[c] = other.m_UVDims[c];
            }
            m_SubMeshes = other.m_SubMeshes.ConvertAll(s => new SubMesh { indices = (int[])s.indices.Clone(), topology = s.topology });
            m_Bounds = other.m_Bounds;
            indexFormat = other.indexFormat;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}
