/*
 * Computes a surface normal and two slope ratios for every point of a terrain grid from a height
 * map, either on the processor or with a compute shader. The constructor caches the map, its world
 * size per cell and its raw matrix, and sizes the three output matrices to the terrain.
 * CalculateByCPU or CalculateByGPU then fills those matrices, so they hold results only after one
 * of them has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace VoxelTerrainCore.AutoCreateTerrain
{
    public class NormalCalculator
    {
        /// <summary>
        /// Edge length of one graphics tile; the terrain is processed in tiles of at most 64 by 64
        /// points, so the readback buffer keeps a fixed size.
        /// </summary>
        private const int MAX_SIZE = 64;
        /// <summary>
        /// Half width, in height-map cells, of the neighbourhood sampled around each point.
        /// </summary>
        private const int DX = 4;
        private const int DZ = 4;
        
        private HeightMap heightMap;
        private float heightMapScaleX;
        private float heightMapScaleZ;
        private float[,] heightMapMatrix;
        private Vector3i terrainSize;
        private ComputeShader computeShader;
        
        public Vector3[,] NormalMatrix;
        public float[,] Ratio1Matrix;
        public float[,] Ratio2Matrix;

        public NormalCalculator(ComputeShader computeShader, HeightMap heightMap, Vector3i terrainSize)
        {
            this.computeShader = computeShader;
            this.heightMap = heightMap;
            // World units per height-map cell, used to turn cell offsets into distances that can
            // be compared with heights.
            heightMapScaleX = heightMap.GetRealSize().x / heightMap.Width();
            heightMapScaleZ = heightMap.GetRealSize().z / heightMap.Depth();
            heightMapMatrix = heightMap.GetMatrix();
            this.terrainSize = terrainSize;
            
            NormalMatrix = new Vector3[terrainSize.x, terrainSize.z];
            Ratio1Matrix = new float[terrainSize.x, terrainSize.z];
            Ratio2Matrix = new float[terrainSize.x, terrainSize.z];
        }

        public void CalculateByCPU()
        {
            int terrainSizeX = terrainSize.x;
            int terrainSizeZ = terrainSize.z;
            int heightMapWidth = heightMap.Width();
            int heightMapDepth = heightMap.Depth();
            for (int curX = 0; curX < terrainSizeX; curX++)
            {
                for (int curZ = 0; curZ < terrainSizeZ; curZ++)
                {
                    float curXRatio = (float)curX / (terrainSizeX - 1);
                    float curZRatio = (float)curZ / (terrainSizeZ - 1);
                    float curY = heightMap.GetElevationBilinear(curXRatio, curZRatio);
                    float curHeightMapX = (heightMapWidth - 1) * curXRatio;
                    float curHeightMapZ = (heightMapDepth - 1) * curZRatio;
                    // The window is rounded outward: a point at cell 10.3 gathers cells 6 to 15,
                    // and one at exactly 10 gathers cells 6 to 14.
                    int heightMapXMin = Mathf.FloorToInt(curHeightMapX - DX);
                    int heightMapXMax = Mathf.CeilToInt(curHeightMapX + DX);
                    int heightMapZMin = Mathf.FloorToInt(curHeightMapZ - DZ);
                    int heightMapZMax = Mathf.CeilToInt(curHeightMapZ + DZ);
                    List<Vector3> dPointList = new List<Vector3>(); 
                    for (int heightMapX = heightMapXMin; heightMapX <= heightMapXMax; heightMapX++)
                    {
                        for (int heightMapZ = heightMapZMin; heightMapZ <= heightMapZMax; heightMapZ++)
                        {
                            if (heightMapX >= 0 && heightMapX < heightMapWidth && heightMapZ >= 0 && heightMapZ < heightMapDepth)
                            {
                                var dPoint = new Vector3((heightMapX - curHeightMapX) * heightMapScaleX, heightMap.GetElevation(heightMapX, heightMapZ) - curY, (heightMapZ - curHeightMapZ) * heightMapScaleZ);
                                // A zero offset would give a zero cross product and a zero length
                                // in the ratio2 division below.
                                if (dPoint != Vector3.zero) 
                                    dPointList.Add(dPoint);
                            }
                        }
                    }
                    
                    Vector3 normal = Vector3.zero;
                    for (int i = 0; i < dPointList.Count; i++)
                    {
                        for (int j = i + 1; j < dPointList.Count; j++)
                        {
                            // Skips pairs where either offset is vertical or both lie in one
                            // vertical plane through the point (both x near zero, or equal z/x);
                            // such pairs can only give a horizontal normal.
                            if ((Mathf.Approximately(dPointList[i].x, 0) && Mathf.Approximately(dPointList[i].z, 0))
                                || (Mathf.Approximately(dPointList[i].x, 0) && Mathf.Approximately(dPointList[j].x, 0))
                                || (Mathf.Approximately(dPointList[j].x, 0) && Mathf.Approximately(dPointList[j].z, 0))
                                || Mathf.Approximately(dPointList[j].z / dPointList[j].x, dPointList[i].z / dPointList[i].x))
                                continue;
                            var product = Vector3.Cross(dPointList[i], dPointList[j]);
                            if (product != Vector3.zero)
                            {
                                // Each triangle normal is turned upward and normalized before it
                                // is summed, so every pair counts equally and opposite winding
                                // orders do not cancel.
                                if (product.y < 0)
                                    product = -product;
                                product.Normalize();
                                normal += product;
                            }
                        }
                    }
                    if (normal != Vector3.zero)
                    {
                        normal.Normalize();
                        NormalMatrix[curX, curZ] = normal;
                        // Maps the normal's tilt from vertical onto 0 to 1: a 45 degree slope
                        // gives acos(0.707)*2/π = 0.5, and a vertical face gives 1.
                        float ratio1 = Mathf.Clamp(Mathf.Acos(Vector3.Dot(normal, Vector3.up)) * 2 / Mathf.PI, 0, 1);
                        float ratio2Sum = 0f;

                        foreach (var dPoint in dPointList)
                        {
                            ratio2Sum += Mathf.Acos(Vector3.Dot(dPoint, normal) / dPoint.magnitude);
                        }
                        // The mean angle between the neighbour offsets and the normal, divided by
                        // π: 0.5 when the neighbours lie on the fitted plane, lower when they sit
                        // mostly above it, and higher when they sit mostly below it.
                        float ratio2 = Mathf.Clamp(ratio2Sum / (dPointList.Count * Mathf.PI), 0, 1);
                        Ratio1Matrix[curX, curZ] = ratio1;
                        Ratio2Matrix[curX, curZ] = ratio2;
                    }
                    else
                    {
                        // With no usable pair, for example when every offset is vertical or in one
                        // vertical plane, the zero normal and -1 ratios mark the point as
                        // undefined.
                        NormalMatrix[curX, curZ] = Vector3.zero;
                        Ratio1Matrix[curX, curZ] = -1;
                        Ratio2Matrix[curX, curZ] = -1;
                    }
                }
            }
        }

        public void CalculateByGPU()
        {
            var kernelId = computeShader.FindKernel("CSMain");
            // The 2D matrix is uploaded as a flat buffer in row-major order, so cell (x, z) lands
            // at index x times depth plus z.
            ComputeBuffer heightMapBuffer = new ComputeBuffer(heightMapMatrix.Length, sizeof(float));
            heightMapBuffer.SetData(heightMapMatrix);
            computeShader.SetBuffer(kernelId, "heightMap", heightMapBuffer);
            computeShader.SetInt("heightMapWidth", heightMapMatrix.GetLength(0));
            computeShader.SetInt("heightMapDepth", heightMapMatrix.GetLength(1));
            computeShader.SetFloat("heightMapScaleX", heightMapScaleX);
            computeShader.SetFloat("heightMapScaleZ", heightMapScaleZ);
            
            Tuple[,] tupleMatrix = new Tuple[MAX_SIZE, MAX_SIZE];
            // The stride of 20 bytes must equal the size of one Tuple, or GetData cannot map the
            // buffer elements onto the array.
            ComputeBuffer buffer = new ComputeBuffer(tupleMatrix.Length, 20);
            computeShader.SetBuffer(kernelId, "tupleMatrix", buffer);
            computeShader.SetInt("outputSize", MAX_SIZE);
            computeShader.SetInt("terrainSizeX", terrainSize.x);
            computeShader.SetInt("terrainSizeZ", terrainSize.z);
            computeShader.SetInt("dX", DX);
            computeShader.SetInt("dZ", DZ);
            // Tile counts round up: a terrain 150 points wide gives three columns, 64, 64 and 22
            // points wide.
            int totalCloumn = Mathf.CeilToInt((float)terrainSize.x / MAX_SIZE);
            int totalRow = Mathf.CeilToInt((float)terrainSize.z / MAX_SIZE);
            for (int col = 0; col < totalCloumn; col++)
            {
                int curX = col * MAX_SIZE;
                computeShader.SetInt("offsetX", curX);
                int xSize = Mathf.Min(terrainSize.x - curX, MAX_SIZE);
                for (int row = 0; row < totalRow; row++)
                {
                    int curZ = row * MAX_SIZE;
                    computeShader.SetInt("offsetZ", curZ);
                    int zSize = Mathf.Min(terrainSize.z - curZ, MAX_SIZE);
                    // Dispatches one thread group per point of the tile along x and z; offsetX and
                    // offsetZ place the tile in the terrain.
                    computeShader.Dispatch(kernelId, xSize, 1, zSize);
                    // GetData waits for the dispatch to finish; only the first xSize by zSize
                    // entries are copied, because a partial edge tile leaves the rest of the array
                    // holding earlier values.
                    buffer.GetData(tupleMatrix);
                    for (int i = 0; i < xSize; i++)
                    {
                        for (int j = 0; j < zSize; j++)
                        {
                            int curx = curX + i;
                            int curz = curZ + j;
                            NormalMatrix[curx, curz] = tupleMatrix[i, j].Normal;
                            Ratio1Matrix[curx, curz] = tupleMatrix[i, j].Ratio1;
                            Ratio2Matrix[curx, curz] = tupleMatrix[i, j].Ratio2;
                        }
                    }
                }
            }
            heightMapBuffer.Release();
            buffer.Release();
        }
    }
}
