/*
 * Evaluates one cube of eight voxel corners for dual contouring. It finds the edges whose end
 * values differ in sign, places a surface point on each by linear interpolation, and averages
 * these points and their blend factors into the cell's single vertex. For the three edges meeting
 * at corner 6, it also records whether each is crossed and which way its quad faces. Callers fill
 * blockIsoValues, blockDirtyFlags and blocks before calling GetVertexData.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VoxelTerrainCore
{
    class DualContouringCell
    {
        /*                4---------------5
         *               /|              /|
         *              / |             / |
         *             7--|------------6  |
         *             |  |            |  |
         *             |  |            |  |
         *             |  0------------|  1
         *             | /             | /
         *             |/              |/
         *             3---------------2
         *        z y
         *        |/
         *        *--x
         */
        private static readonly Vector3[] corners =
        {
		    new Vector3(0, 0, 0),
		    new Vector3(1, 0, 0),
		    new Vector3(1, 0, 1),
		    new Vector3(0, 0, 1),
		    new Vector3(0, 1, 0),
		    new Vector3(1, 1, 0),
		    new Vector3(1, 1, 1),
		    new Vector3(0, 1, 1)
	    };

        /// <summary>
        /// The twelve cube edges as corner pairs. Indices 3, 6 and 7 are the x, y and z edges that
        /// end at corner 6.
        /// </summary>
        private static readonly int[,] borders =
        {
		    {0, 1}, {3, 2},	{4, 5},	{7, 6},
		    {5, 1}, {1, 2},	{2, 6},	{5, 6},
		    {4, 0},	{0, 3},	{7, 3},	{4, 7}
	    };

        private static readonly int NumBorders = 12;
        /// <summary>
        /// A value's position in this list is the EdgeInfo index that BuildTriangles in
        /// DualContouring uses.
        /// </summary>
        private static readonly int[] buildTriangleEdgeIndexs = { 3, 6, 7 };

        public float[] blockIsoValues = new float[8];
        public bool[] blockDirtyFlags = new bool[8];
        public KeyValuePair<Chunk, Vector3i>[] blocks = new KeyValuePair<Chunk, Vector3i>[8];

        public struct EdgeInfo
        {
            public bool isCrossedEdge;
            public bool isFlip;
        }
        
        internal class VertexData
        {
            public Vector3 position;
            public float[] blendFactors = new float[8];
            public EdgeInfo[] edgeInfo  = new EdgeInfo[3];
        }

        /// <summary>
        /// Static scratch space for CheckEdge, shared by every instance.
        /// </summary>
        private static VertexData temp = new VertexData();

        public bool GetVertexData(ref VertexData data)
        {
            data.position.x = data.position.y = data.position.z = 0f;
            for (int i = 0; i < data.blendFactors.Length; ++i)
                data.blendFactors[i] = 0f;
            for (int j = 0; j < data.edgeInfo.Length; ++j)
                data.edgeInfo[j].isCrossedEdge = false;
            int numCount = 0;
            for (int bi = 0; bi < NumBorders; bi++)
            {
                if (CheckEdge(borders[bi, 0], borders[bi, 1], ref temp))
                {
                    for (int bj = 0; bj < buildTriangleEdgeIndexs.Length; ++bj)
                    {
                        if (buildTriangleEdgeIndexs[bj] == bi)
                        {
                            data.edgeInfo[bj].isCrossedEdge = true;
                            float bv = blockIsoValues[borders[bi, 0]];
                            // For example, on the x edge (bj 0) isFlip is true when corner 7 is
                            // negative; on the y edge (bj 1) it is true when corner 2 is zero or
                            // positive.
                            data.edgeInfo[bj].isFlip = !(bv < 0) == (bj == 1);
                            break;
                        }
                    }                 
                    
                    data.position += temp.position;
                    // If temp's array is longer, the arrays are swapped so data keeps the longer
                    // one. Adding the old sums, now in temp, keeps the total correct in either
                    // case.
                    if (data.blendFactors.Length < temp.blendFactors.Length)
                    {
                        float[] tmp = temp.blendFactors;
                        temp.blendFactors = data.blendFactors;
                        data.blendFactors = tmp;
                    }
                    for (int i = 0; i < temp.blendFactors.Length; ++i)
                        data.blendFactors[i] += temp.blendFactors[i];
                    ++numCount;
                }
            }
            if (numCount != 0)
            {
                // For example, three crossed edges give the mean of three points.
                data.position /= numCount;
                for (int i = 0; i < data.blendFactors.Length; ++i)
                    data.blendFactors[i] /= numCount;
            }
            return numCount != 0;
        }

        public bool CheckEdge(int indexA, int indexB, ref VertexData data)
        {
            bool isCrossedEdge = false;
            float inAir = blockIsoValues[indexA];
            float inVacuum = blockIsoValues[indexB];
            float alpha = 1f;
            // Mathf.Sign returns 1 for zero, so the edge counts as crossed only when exactly one
            // end is negative.
            if (Mathf.Sign(inAir) + Mathf.Sign(inVacuum) == 0f)
            {
                if (Mathf.Abs(inAir - inVacuum) > 0.0001)
                {
                    // For example, A = -0.25 and B = 0.75 give alpha 0.25, a quarter of the way
                    // from A. If the two values are within 0.0001 of each other, alpha stays 1 and
                    // the point sits on B.
                    alpha = inAir / (inAir - inVacuum);
                }
                isCrossedEdge = true;
            }
            if (isCrossedEdge)
            {
                data.position.x = corners[indexA].x + alpha * (corners[indexB].x - corners[indexA].x);
                data.position.y = corners[indexA].y + alpha * (corners[indexB].y - corners[indexA].y);
                data.position.z = corners[indexA].z + alpha * (corners[indexB].z - corners[indexA].z);
                
                ChunkData.ComputeBlendFactors(blocks[indexA], blocks[indexB], alpha, ref data.blendFactors);
            }
            return isCrossedEdge;
        }
    }
}
