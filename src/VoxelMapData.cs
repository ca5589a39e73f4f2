/*
 * Protobuf contracts for voxel map chunks: chunk positions for play mode, and per-chunk mesh
 * vertices, triangles, normals, texture indices and blend factors. The mesh lists start empty
 * rather than null. InitMeshDataInfoDetail has no contract and is never serialized.
 */
using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;

namespace VoxelTerrainCore
{
    [ProtoContract]
    public class ChunksInfoForPlayMode
    {
        [ProtoMember(1)]
        public List<Vector3i> chunkPosList;
    }

    [ProtoContract]
    public class BlendFactorInfo
    {
        [ProtoMember(1)]
        public float[] blendFactor;
    }

    [ProtoContract]
    public class MeshDataInfoDetail
	{
		[ProtoMember(1)]
		public Vector3i vect3iPosition;
        /// <summary>
        /// Tag 5 is declared ahead of tags 2 to 4; protobuf matches fields by tag number, not by
        /// order, so these numbers must stay fixed.
        /// </summary>
        [ProtoMember(5)]
        public int needMatNumber;

        [ProtoMember(2)]
		public List<float> meshVertices = new List<float>();
		[ProtoMember(3)]
		public List<int> meshTrianges = new List<int>();
		[ProtoMember(4)]
		public List<float> meshNormals = new List<float>();
        [ProtoMember(6)]
        public List<int> lstTextureIndex = new List<int>();

        [ProtoMember(7)]
        public List<BlendFactorInfo> lstBlendFactors = new List<BlendFactorInfo>();
    }

    internal class InitMeshDataInfoDetail
    {
        internal CMeshData meshData;
        public int initMeshPositon;

        public bool isLodData;
    }

}
