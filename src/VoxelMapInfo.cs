/*
 * Protobuf contract for a voxel map's global layout: map size, blocks per chunk axis, block size,
 * initial heights, orientation and view length, under members 1 to 7.
 */
using ProtoBuf;

namespace VoxelTerrainCore
{
    [ProtoContract]
    public class VoxelMapInfo
    {
        [ProtoMember(1)]
        public Vector3i mapSize;
        [ProtoMember(2)]
        public int blockNumPerAxisInAChunk;
        [ProtoMember(3)]
        public float blockSize;
        [ProtoMember(4)]
        public int initHeight;
        [ProtoMember(5)]
        public int initHeightCenter;
        [ProtoMember(6)]
        public int m_Orientation;
        [ProtoMember(7)]
        public int m_ViewLength;
    }
}
