/*
 * Collapses short edges of a voxel chunk mesh into their midpoints until no edge qualifies, then
 * rebuilds a compacted ChunkMesh from the survivors. Init copies the source mesh into working
 * lists: positions, a removed flag per vertex, faces, a vertex-to-face table and an edge set, and
 * it records the chunk-boundary vertices. buildHeap then queues every short edge that touches no
 * boundary vertex. The Simplify loop alternates selectEdge and removeEdge, and removeEdge queues
 * the edges around the collapse again. SimplifyChunkMesh last remaps indices and cuts blend
 * weights to four materials; all of this state lives in one shared instance and is reset on each
 * call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 自己写的mesh简化，原来的顶点信息不全，
    /// 比如纹理索引信息，blendfactor信息
    /// 
    /// 自己写之后，可以更细粒度的控制一个mesh的是否被简化
    /// 
    /// </summary>
    class SimplifyMesh
    {

        private const float EPS = 0.00000001f;

        /// <summary>
        /// Undirected edge set keyed as (smaller index, larger index); an edge is only eligible for
        /// collapse while find still reports it here.
        /// </summary>
        private CrossLink edges;

        private static SimplifyMesh _instance;

        private Vector3[] _oldVertices;

        private int[] _oldTriangles;

        private Mesh _mesh;

        /// <summary>
        /// Lazily created shared instance; every Simplify call reuses and resets the same working
        /// lists, so calls must not overlap.
        /// </summary>
        public static SimplifyMesh GetInstance()
        {
            if(_instance == null)
            {
                _instance = new SimplifyMesh();
            }
            return _instance;
        }

        /// <summary>
        /// Working copy of vertex positions; removeEdge moves the surviving endpoint of a collapsed
        /// edge to the midpoint.
        /// </summary>
        private List<Vector3> verts = new List<Vector3>();
        /// <summary>
        /// Parallel to verts; true once a vertex has been merged into another, and
        /// SimplifyChunkMesh then drops it and maps it to -1.
        /// </summary>
        private List<bool> vRemoved = new List<bool>();
        private List<Face> faces = new List<Face>();
        /// <summary>
        /// Maps a vertex index to the indices of the faces that use it; collapsed faces are removed
        /// from these sets rather than from faces.
        /// </summary>
        private Dictionary<int, HashSet<int>> vfTable = new Dictionary<int, HashSet<int>>();
        /// <summary>
        /// Scratch buffer for sorting a triangle's three indices so that each edge is inserted
        /// smaller-first.
        /// </summary>
        private int[] swapHelp = new int[3];
        /// <summary>
        /// Vertices that must never move; any edge touching one of them is kept out of the queue.
        /// </summary>
        private HashSet<int> _edgeVertexIndex = new HashSet<int>();


        public SimplifyMesh()
        {

        }

        /// <summary>
        /// Unity Mesh variant of Init; the given set is stored by reference, so a later ChunkMesh
        /// Init clears the caller's set.
        /// </summary>
        private void Init(Mesh mesh, HashSet<int> edgetIndex)
        {
            verts.Clear();
            vRemoved.Clear();
            faces.Clear();
            vfTable.Clear();
            _mesh = mesh;
            _oldVertices = _mesh.vertices;
            _oldTriangles = _mesh.triangles;
            _edgeVertexIndex = edgetIndex;
            for (int i = 0; i < _oldVertices.Length; i++)
            {
                verts.Add(_oldVertices[i]);
                vRemoved.Add(false);
            }

            // The edge structure is kept between calls and only resized, so it is allocated once
            // per instance.
            if (edges == null)
            {
                edges = new CrossLink(verts.Count);
            }
            else
            {
                edges.ResetSize(verts.Count);
            }

            for (int t = 0; t < _oldTriangles.Length; t += 3)
            {
                faces.Add(new Face(_oldTriangles[t], _oldTriangles[t + 1], _oldTriangles[t + 2]));
                if (!vfTable.ContainsKey(_oldTriangles[t]))
                {
                    vfTable[_oldTriangles[t]] = new HashSet<int>();
                }
                vfTable[_oldTriangles[t]].Add(faces.Count - 1);
                if (!vfTable.ContainsKey(_oldTriangles[t + 1]))
                {
                    vfTable[_oldTriangles[t + 1]] = new HashSet<int>();
                }
                vfTable[_oldTriangles[t + 1]].Add(faces.Count - 1);
                if (!vfTable.ContainsKey(_oldTriangles[t + 2]))
                {
                    vfTable[_oldTriangles[t + 2]] = new HashSet<int>();
                }
                vfTable[_oldTriangles[t + 2]].Add(faces.Count - 1);
                swapHelp[0] = _oldTriangles[t];
                swapHelp[1] = _oldTriangles[t + 1];
                swapHelp[2] = _oldTriangles[t + 2];
                // Sorting gives the (min, max) key order that removeEdge and updateNeighborEdge
                // also build with Mathf.Min and Mathf.Max.
                Sort(swapHelp);
                edges.insert(swapHelp[0], swapHelp[1]);
                edges.insert(swapHelp[1], swapHelp[2]);
                edges.insert(swapHelp[0], swapHelp[2]);
            }
        }


        /// <summary>
        /// Fills the working state from a ChunkMesh: the boundary indices of all six directions are
        /// merged into one set, then vertices, faces, the face table and the edges are built. A
        /// null mesh returns early and leaves the previous state in place.
        /// </summary>
        private void Init(ChunkMesh mesh)
        {
            if (mesh == null) return;
            verts.Clear();
            vRemoved.Clear();
            faces.Clear();
            vfTable.Clear();
            _edgeVertexIndex.Clear();

            if (mesh.boundarySurfaceIndices.ContainsKey(Vector3i.left) && mesh.boundarySurfaceIndices[Vector3i.left] != null)
                for (int x = 0; x < mesh.boundarySurfaceIndices[Vector3i.left].Count; ++x)
                    _edgeVertexIndex.Add(mesh.boundarySurfaceIndices[Vector3i.left][x]);
            if (mesh.boundarySurfaceIndices.ContainsKey(Vector3i.right) && mesh.boundarySurfaceIndices[Vector3i.right] != null)
                for (int x = 0; x < mesh.boundarySurfaceIndices[Vector3i.right].Count; ++x)
                    _edgeVertexIndex.Add(mesh.boundarySurfaceIndices[Vector3i.right][x]);
            if (mesh.boundarySurfaceIndices.ContainsKey(Vector3i.up) && mesh.boundarySurfaceIndices[Vector3i.up] != null)
                for (int x = 0; x < mesh.boundarySurfaceIndices[Vector3i.up].Count; ++x)
                    _edgeVertexIndex.Add(mesh.boundarySurfaceIndices[Vector3i.up][x]);
            if (mesh.boundarySurfaceIndices.ContainsKey(Vector3i.down) && mesh.boundarySurfaceIndices[Vector3i.down] != null)
                for (int x = 0; x < mesh.boundarySurfaceIndices[Vector3i.down].Count; ++x)
                    _edgeVertexIndex.Add(mesh.boundarySurfaceIndices[Vector3i.down][x]);
            if (mesh.boundarySurfaceIndices.ContainsKey(Vector3i.forward) && mesh.boundarySurfaceIndices[Vector3i.forward] != null)
                for (int x = 0; x < mesh.boundarySurfaceIndices[Vector3i.forward].Count; ++x)
                    _edgeVertexIndex.Add(mesh.boundarySurfaceIndices[Vector3i.forward][x]);
            if (mesh.boundarySurfaceIndices.ContainsKey(Vector3i.back) && mesh.boundarySurfaceIndices[Vector3i.back] != null)
                for (int x = 0; x < mesh.boundarySurfaceIndices[Vector3i.back].Count; ++x)
                    _edgeVertexIndex.Add(mesh.boundarySurfaceIndices[Vector3i.back][x]);

            for(int i =0 ;i < mesh.vertices.Count; ++i)
            {
                verts.Add(mesh.vertices[i]);
                vRemoved.Add(false);
            }

            if (edges == null)
            {
                edges = new CrossLink(verts.Count);
            }
            else
            {
                edges.ResetSize(verts.Count);
            }

            for(int t =0 ; t < mesh.indices.Count; t += 3)
            {
                faces.Add(new Face(mesh.indices[t], mesh.indices[t + 1], mesh.indices[t + 2]));
                if(!vfTable.ContainsKey(mesh.indices[t]))
                {
                    vfTable[mesh.indices[t]] = new HashSet<int>();
                }
                vfTable[mesh.indices[t]].Add(faces.Count - 1);
                if (!vfTable.ContainsKey(mesh.indices[t + 1]))
                {
                    vfTable[mesh.indices[t + 1]] = new HashSet<int>();
                }
                vfTable[mesh.indices[t + 1]].Add(faces.Count - 1);
                if (!vfTable.ContainsKey(mesh.indices[t + 2]))
                {
                    vfTable[mesh.indices[t + 2]] = new HashSet<int>();
                }
                vfTable[mesh.indices[t + 2]].Add(faces.Count - 1);

                swapHelp[0] = mesh.indices[t];
                swapHelp[1] = mesh.indices[t + 1];
                swapHelp[2] = mesh.indices[t + 2];
                Sort(swapHelp);
                edges.insert(swapHelp[0], swapHelp[1]);
                edges.insert(swapHelp[1], swapHelp[2]);
                edges.insert(swapHelp[0], swapHelp[2]);
            }
        }


        /// <summary>
        /// Sorts the array ascending in place by swapping pairs; it is used here on three elements
        /// only.
        /// </summary>
        void Sort(int[] tmp) {
            int swap = -1;
            for (int i = 0; i < tmp.Length; i++)
            {
                for (int j = i; j < tmp.Length; j++)
                {
                    if (tmp[i] > tmp[j])
                    {
                        swap = tmp[i];
                        tmp[i] = tmp[j];
                        tmp[j] = swap;
                    }
                }
            }
        }


        /// <summary>
        /// The loop ends when selectEdge drains the queue. Each collapse removes one vertex and
        /// only a collapse queues new edges, so it always terminates. Threshold bounds edge length
        /// and maxCurvature bounds the normal deviation value from CalculateCurvature.
        /// </summary>
        public ChunkMesh Simplify(ChunkMesh mesh, float threshold, float maxCurvature)
        {
            Init(mesh);
            buildHeap(threshold);
            while (true)
            {
                KeyValuePair<Edge, Vector3> kv = selectEdge(threshold, maxCurvature);
                // An edge with v1 of -1 means the queue held no valid candidate.
                if (kv.Key.v1 == -1)
                {
                    break;
                }
                removeEdge(kv.Key, kv.Value, threshold);
            }
            return SimplifyChunkMesh(mesh);
        }


        /// <summary>
        /// Returns the indices of the four largest values in ascending order of value, or null when
        /// fewer than four exist. For [5,1,7,3,9] the slots go [-,-,-,0], [-,-,1,0], [-,1,0,2],
        /// [1,3,0,2], [3,0,2,4]. On equal values the earlier index ranks higher because the test is
        /// strictly less-than.
        /// </summary>
        int[] GetlstIndexOfBigFour(float[] lstfArray)
        {
            if (lstfArray == null || lstfArray.Length < 4)
                return null;
            int[] lstIndex = new int[4] { -1, -1, -1, -1 };
            int i, j;
            float val;
            for (i = 0; i < lstfArray.Length; ++i)
            {
                val = lstfArray[i];
                for (j = 3; j >= 0; --j)
                {
                    if (lstIndex[j] == -1)
                    {
                        lstIndex[j] = i;
                        break;
                    }
                    else if (lstfArray[lstIndex[j]] < val)
                    {
                        for (int k = 0; k < j; ++k)
                        {
                            lstIndex[k] = lstIndex[k + 1];
                        }
                        lstIndex[j] = i;
                        break;
                    }
                }
            }
            return lstIndex;
        }

        /// <summary>
        /// Builds the output mesh from a pooled instance: surviving vertices get consecutive new
        /// indices, and blend factors are trimmed when the source uses more than four textures.
        /// Faces are re-emitted through the mapping and the boundary index lists are rewritten
        /// through it.
        /// </summary>
        private ChunkMesh SimplifyChunkMesh(ChunkMesh mesh)
        {
            ChunkMesh newMesh = ChunkMesh.Pool.Get() as ChunkMesh;
            int vCount = verts.Count;
            List<int> mapping = new List<int>(vCount);
            int k = 0;
            List<float[]> blendFactors = new List<float[]>();
            newMesh.vertices.Clear();
            newMesh.unsmoothedNormals.Clear();

            bool bNeedMax4 = false;
            float[] totalMatBlend = null;
            int[] matMax4Index = null;
            // Up to four textures pass through unchanged; beyond that only the four with the
            // largest summed weight over all vertices are kept.
            if (mesh.textureIndexList.Count > 4)
            {
                bNeedMax4 = true;
                totalMatBlend = new float[mesh.textureIndexList.Count];
            }

            //初始化indexlist
            if (bNeedMax4)
            {
                // The totals include vertices that are about to be removed, so the selection
                // reflects the whole source mesh.
                for (int i = 0; i < mesh.blendFactors.Count; i++)
                {
                    float[] tmpblendFactor = mesh.blendFactors[i];
                    for (int j = 0; j < tmpblendFactor.Length; j++)
                    {
                        totalMatBlend[j] += tmpblendFactor[j];
                    }
                    // Recomputed after each vertex; only the value computed from the complete
                    // totals after the last vertex is used below.
                    matMax4Index = GetlstIndexOfBigFour(totalMatBlend);
                }
            }


            newMesh.needMatNumber = 1;
            for (int i = 0; i < vCount; i++)
            {
                // mapping[old] is the new index, or -1 for a merged vertex; k counts survivors, so
                // new indices are dense.
                if (vRemoved[i]) mapping.Add(-1);
                else
                {
                    mapping.Add(k++);
                    newMesh.vertices.Add(new Vector3(verts[i].x, verts[i].y, verts[i].z));

                    // Normals are copied only where the source has one for this index.
                    if (i < mesh.unsmoothedNormals.Count)
                        newMesh.unsmoothedNormals.Add(mesh.unsmoothedNormals[i]);
                    if (bNeedMax4)
                    {
                        // Slot j holds the weight of the material at matMax4Index[j], which lines
                        // up with the textureIndexList built below.
                        float[] tmpOldblendFactor = new float[4];
                        float[] tmpblendFactor = mesh.blendFactors[i];
                        float sum = 0f;
                        for (int j = 0; j < 4; j++)
                        {
                            tmpOldblendFactor[j] = tmpblendFactor[matMax4Index[j]];
                            sum += tmpOldblendFactor[j];
                        }
                        // If none of the four chosen materials has weight here, the vertex gets
                        // full weight on slot 0.
                        if (sum == 0f)
                        {
                            sum = 1f;
                            tmpOldblendFactor[0] = 1f;
                        }
                        // Leftover weight from dropped materials is shared in proportion to each
                        // kept weight. For 0.4, 0.2, 0.1, 0.1 the sum is 0.8 and the leftover 0.2,
                        // giving 0.5, 0.25, 0.125, 0.125, which totals 1. A sum above 1 leaves the
                        // weights unchanged.
                        float leftPart = 1f - sum < 0f ? 0f : 1f - sum;
                        for (int j = 0; j < 4; j++)
                        {
                            tmpOldblendFactor[j] = tmpOldblendFactor[j] + (tmpOldblendFactor[j] / sum) * leftPart;
                        }
                        blendFactors.Add(tmpOldblendFactor);
                    }
                    else
                    {
                        // With four or fewer textures, the source array object itself is stored in
                        // the new list.
                        blendFactors.Add(mesh.blendFactors[i]);
                    }
                }
            }
            newMesh.textureIndexList = new List<int>();
            if (bNeedMax4)
            {
                // Textures are added in ascending order of total weight, matching the blend factor
                // slots.
                for (int i = 0; i < 4; i++)
                {
                    newMesh.textureIndexList.Add(mesh.textureIndexList[matMax4Index[i]]);
                }
            }
            else
            {
                newMesh.textureIndexList.AddRange(mesh.textureIndexList);
            }

            newMesh.blendFactors = blendFactors;

            newMesh.indices.Clear();
            for (int i = 0; i < vCount; i++)
            {
                // Faces collapsed into a line were removed from the tables of their remaining
                // vertices and the merged vertex's table was cleared, so they are not emitted.
                if (!vRemoved[i] && vfTable.ContainsKey(i))
                {
                    foreach (int fd in vfTable[i])
                    {
                        Edge e = faces[fd].Against(i);
                        int j = e.v1, j2 = e.v2;
                        // Each face is reached once from each of its three vertices and is emitted
                        // only from its smallest vertex index, so it appears exactly once.
                        if (i < j && i < j2)
                        {
                            newMesh.indices.Add(mapping[i]);
                            newMesh.indices.Add(mapping[j]);
                            newMesh.indices.Add(mapping[j2]);

                        }
                    }
                }
            }

            //重置 Mesh boundarrtindices 索引
            if (newMesh.boundarySurfaceIndices[Vector3i.left] != null)
            {
                newMesh.boundarySurfaceIndices[Vector3i.left].Clear();
                if (mesh.boundarySurfaceIndices.ContainsKey(Vector3i.left) && mesh.boundarySurfaceIndices[Vector3i.left] != null)
                    newMesh.boundarySurfaceIndices[Vector3i.left].AddRange(mesh.boundarySurfaceIndices[Vector3i.left]);
                // Each stored vertex index is replaced by its new index. The collapse never
                // removes a vertex from the source mesh's boundary lists, because addToHeap
                // rejects every edge touching one.
                for (int i = 0; i < newMesh.boundarySurfaceIndices[Vector3i.left].Count; ++i)
                {
                    newMesh.boundarySurfaceIndices[Vector3i.left][i] = mapping[newMesh.boundarySurfaceIndices[Vector3i.left][i]];
                }
            }
            if (newMesh.boundarySurfaceIndices[Vector3i.right] != null)
            {
                newMesh.boundarySurfaceIndices[Vector3i.right].Clear();
                if (mesh.boundarySurfaceIndices.ContainsKey(Vector3i.right) && mesh.boundarySurfaceIndices[Vector3i.right] != null)
                    newMesh.boundarySurfaceIndices[Vector3i.right].AddRange(mesh.boundarySurfaceIndices[Vector3i.right]);
                for (int i = 0; i < newMesh.boundarySurfaceIndices[Vector3i.right].Count; ++i)
                {
                    newMesh.boundarySurfaceIndices[Vector3i.right][i] = mapping[newMesh.boundarySurfaceIndices[Vector3i.right][i]];
                }
            }

            if (newMesh.boundarySurfaceIndices[Vector3i.up] != null)
            {
                newMesh.boundarySurfaceIndices[Vector3i.up].Clear();
                if (mesh.boundarySurfaceIndices.ContainsKey(Vector3i.up) && mesh.boundarySurfaceIndices[Vector3i.up] != null)
                    newMesh.boundarySurfaceIndices[Vector3i.up].AddRange(mesh.boundarySurfaceIndices[Vector3i.up]);
                for (int i = 0; i < newMesh.boundarySurfaceIndices[Vector3i.up].Count; ++i)
                {
                    newMesh.boundarySurfaceIndices[Vector3i.up][i] = mapping[newMesh.boundarySurfaceIndices[Vector3i.up][i]];
                }
            }

            if (newMesh.boundarySurfaceIndices[Vector3i.down] != null)
            {
                newMesh.boundarySurfaceIndices[Vector3i.down].Clear();
                if (mesh.boundarySurfaceIndices.ContainsKey(Vector3i.down) && mesh.boundarySurfaceIndices[Vector3i.down] != null)
                    newMesh.boundarySurfaceIndices[Vector3i.down].AddRange(mesh.boundarySurfaceIndices[Vector3i.down]);
                for (int i = 0; i < newMesh.boundarySurfaceIndices[Vector3i.down].Count; ++i)
                {
                    newMesh.boundarySurfaceIndices[Vector3i.down][i] = mapping[newMesh.boundarySurfaceIndices[Vector3i.down][i]];
                }
            }

            if (newMesh.boundarySurfaceIndices[Vector3i.forward] != null)
            {
                newMesh.boundarySurfaceIndices[Vector3i.forward].Clear();
                if (mesh.boundarySurfaceIndices.ContainsKey(Vector3i.forward) && mesh.boundarySurfaceIndices[Vector3i.forward] != null)
                    newMesh.boundarySurfaceIndices[Vector3i.forward].AddRange(mesh.boundarySurfaceIndices[Vector3i.forward]);
                for (int i = 0; i < newMesh.boundarySurfaceIndices[Vector3i.forward].Count; ++i)
                {
                    newMesh.boundarySurfaceIndices[Vector3i.forward][i] = mapping[newMesh.boundarySurfaceIndices[Vector3i.forward][i]];
                }
            }

            if (newMesh.boundarySurfaceIndices[Vector3i.back] != null)
            {
                newMesh.boundarySurfaceIndices[Vector3i.back].Clear();
                if (mesh.boundarySurfaceIndices.ContainsKey(Vector3i.back) && mesh.boundarySurfaceIndices[Vector3i.back] != null)
                    newMesh.boundarySurfaceIndices[Vector3i.back].AddRange(mesh.boundarySurfaceIndices[Vector3i.back]);
                for (int i = 0; i < newMesh.boundarySurfaceIndices[Vector3i.back].Count; ++i)
                {
                    newMesh.boundarySurfaceIndices[Vector3i.back][i] = mapping[newMesh.boundarySurfaceIndices[Vector3i.back][i]];
                }
            }

            return newMesh;
        }

        /// <summary>
        /// Uses the current working positions, so the length changes after neighbouring collapses
        /// move a vertex.
        /// </summary>
        private float edgeLen(Edge e)
        {
            return Vector3.Magnitude(verts[e.v1] - verts[e.v2]);
        }

        /// <summary>
        /// Dequeues until an entry passes every check. It returns that edge with its midpoint as
        /// the merge position, or (-1,-1) and zero once the queue is empty.
        /// </summary>
        private KeyValuePair<Edge, Vector3> selectEdge(float threshold, float maxCurvature)
        {
            Edge e1 = new Edge(-1, -1);
            Vector3 v0 = Vector3.zero;
            while (heap.Count > 0)
            {
                Edge e2 = heap.Dequeue();
                // The queue holds stale and duplicate entries, because edges are queued again
                // without removing the older entries. An edge may since have been erased, lost an
                // endpoint, grown longer or become too bent.
                if (!edges.find(e2.v1, e2.v2)) continue;
                if (vRemoved[e2.v1] || vRemoved[e2.v2]) continue;
                if (edgeLen(e2) > threshold) continue;
                if (CalculateCurvature(e2) >= maxCurvature) continue;
                e1 = e2;
                v0 = (verts[e1.v1] + verts[e1.v2]) / 2;
                break;
            }
            return new KeyValuePair<Edge, Vector3>(e1, v0);
        }

        /// <summary>
        /// Length and boundary membership are checked only here, when the edge is queued, and the
        /// length is rechecked in selectEdge.
        /// </summary>
        private void addToHeap(Edge e, float threshold)
        {
            if (edgeLen(e) > threshold)
                return;
            if(_edgeVertexIndex.Contains(e.v1) || _edgeVertexIndex.Contains(e.v2))
            {
                return;
            }
            heap.Enqueue(e);
        }

        /// <summary>
        /// Queues every edge from v to a vertex sharing one of its faces; whether each edge still
        /// exists is left to selectEdge.
        /// </summary>
        private void updateNeighborEdge(int v, float threshold)
        {
            HashSet<int> s = new HashSet<int>();
            foreach (int fd in vfTable[v])
            {
                Edge e = faces[fd].Against(v);
                s.Add(e.v1);
                s.Add(e.v2);
            }
            foreach (int v1 in s)
            {
                addToHeap(new Edge(Mathf.Min(v1, v), Mathf.Max(v1, v)), threshold);
            }
        }

        /// <summary>
        /// Merges e.v2 into e.v1 at position v. Faces of v2 that do not contain v1 are redirected
        /// to v1; faces containing both become degenerate and are dropped from the face table. The
        /// edge set is updated to match, then the edges around the moved vertex are queued again.
        /// </summary>
        private void removeEdge(Edge e, Vector3 v, float threshold)
        {
            foreach (int fd in vfTable[e.v2])
            {
                Edge e12 = faces[fd].Against(e.v2);
                // The face does not contain v1, so it survives with v1 in place of v2 and joins
                // v1's face set.
                if (e12.v1 != e.v1 && e12.v2 != e.v1)
                {
                    faces[fd].Replace(e.v2, e.v1);
                    vfTable[e.v1].Add(fd);
                }
                else
                {
                    // The face contains both endpoints and collapses into a line; it is removed
                    // from the sets of v1 and the third vertex, and v2's set is cleared below.
                    vfTable[e12.v1].Remove(fd);
                    vfTable[e12.v2].Remove(fd);
                }
                // Every edge from v2 disappears; the existence check avoids erasing an edge twice
                // when two faces share it.
                if (edges.find(Mathf.Min(e.v2, e12.v1), Mathf.Max(e.v2, e12.v1)))
                {
                    edges.erase(Mathf.Min(e.v2, e12.v1), Mathf.Max(e.v2, e12.v1));
                }
                if (edges.find(Mathf.Min(e.v2, e12.v2), Mathf.Max(e.v2, e12.v2)))
                {
                    edges.erase(Mathf.Min(e.v2, e12.v2), Mathf.Max(e.v2, e12.v2));
                }
                if (e12.v1 != e.v1 && e12.v2 != e.v1)
                {
                    edges.insert(Mathf.Min(e.v1, e12.v1), Mathf.Max(e.v1, e12.v1));
                    edges.insert(Mathf.Min(e.v1, e12.v2), Mathf.Max(e.v1, e12.v2));
                }
            }
            // The collapsed edge is erased last, after the per-face loop has used the face table
            // of v2.
            edges.erase(e.v1, e.v2);

            // The merged vertex is zeroed and flagged; only the flag matters later, because
            // removed vertices are skipped on output.
            verts[e.v1] = v;
            verts[e.v2] = Vector3.zero;
            vRemoved[e.v2] = true;
            vfTable[e.v2].Clear();

            // Gathers v1's neighbours and refreshes the edges around each of them, since moving v1
            // changes lengths and face normals up to two rings away.
            HashSet<int> s = new HashSet<int>();
            foreach (int fd in vfTable[e.v1])
            {
                Edge e1 = faces[fd].Against(e.v1);
                s.Add(e1.v1);
                s.Add(e1.v2);
            }
            foreach (int v0 in s)
            {
                updateNeighborEdge(v0, threshold);
            }
        }


        /// <summary>
        /// Despite its name this is a FIFO Queue, so candidates are tried in the order they were
        /// queued, not by length.
        /// </summary>
        private Queue<Edge> heap = new Queue<Edge>();
        /// <summary>
        /// Walks each row of the edge structure through its down links and queues every short
        /// non-boundary edge.
        /// </summary>
        private void buildHeap(float threshold)
        {
            heap.Clear();
            for (int i = 0; i < edges.size(); i++)
            {
                for (CrossLink.Node n = edges.edgeX[i]; n != null; n = n.dwn)
                {
                    addToHeap(new Edge(n.x, n.y), threshold);
                }
            }
        }

        /// <summary>
        /// Returns the largest value of (1 - dot)/2 between the normal of any face around v1 and
        /// the normal of a face on the edge. Parallel normals give 0, perpendicular normals 0.5 and
        /// opposite normals 1. With no face containing both endpoints the result stays 0.
        /// </summary>
        private float CalculateCurvature(Edge e)
        {
            int v1 = e.v1, v2 = e.v2;
            List<int> neighbourFaces = new List<int>();
            foreach (int fd in vfTable[v1])
            {
                if (faces[fd].Contain(v2))
                    neighbourFaces.Add(fd);
            }
            float maxCurvature = 0;
            foreach(int fd in vfTable[v1])
            {
                float minCurvature = 0;
                for (int i = 0; i < neighbourFaces.Count; i++)
                {
                    float dotProduct = Vector3.Dot(GetFaceNormal(fd), GetFaceNormal(neighbourFaces[i]));
                    minCurvature = Mathf.Max(minCurvature, (1 - dotProduct) / 2.0f);

                }
                maxCurvature = Mathf.Max(maxCurvature, minCurvature);
            }
            return maxCurvature;

        }

        /// <summary>
        /// Normal from the cross product of the edges from the first vertex, in the face's stored
        /// vertex order; a zero-area face gives a zero vector, which yields a dot of 0 and a value
        /// of 0.5.
        /// </summary>
        private Vector3 GetFaceNormal(int fd)
        {
            Face face = faces[fd];
            Vector3 v0 = verts[face.v1] ;
            Vector3 v1 = verts[face.v2] ;
            Vector3 v2 = verts[face.v3] ;
            Vector3 edge01 = v1 - v0;
            Vector3 edge02 = v2 - v0;
            return Vector3.Cross(edge01, edge02).normalized;
        }

    }
}
