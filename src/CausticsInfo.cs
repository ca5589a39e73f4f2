/*
 * Holds caustics settings as plain floats for protobuf-net, with color split into three channels
 * under tags 2 to 4, and the tags fix the stored layout.
 */
using ProtoBuf;

namespace VoxelTerrainCore
{
    [ProtoContract]
    public class CausticsInfo
    {
        [ProtoMember(1)]
        public float size;
        [ProtoMember(2)]
        public float colorR;
        [ProtoMember(3)]
        public float colorG;
        [ProtoMember(4)]
        public float colorB;
        [ProtoMember(5)]
        public float intensity;
        [ProtoMember(6)]
        public float mipLevel;
        [ProtoMember(7)]
        public float maxDepth;
        [ProtoMember(8)]
        public float beginPos;
    }
}
