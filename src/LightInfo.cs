/*
 * Describes point and spot lights for protobuf-net, with LightInfo holding one list of each. The
 * two light classes use the same field layout for tags 1 to 13, and SpotLightInfo adds SpotAngle
 * at tag 14. Position, rotation and color are each split into separate floats.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace VoxelTerrainCore
{
    [ProtoContract]
    public class PointLightInfo
    {
        [ProtoMember(1)]
        public string name;
        [ProtoMember(2)]
        public float posX;
        [ProtoMember(3)]
        public float posY;
        [ProtoMember(4)]
        public float posZ;

        /// <summary>
        /// Rotation here is three floats, unlike the four-float rotation stored for decorations.
        /// </summary>
        [ProtoMember(5)]
        public float rotateX;
        [ProtoMember(6)]
        public float rotateY;
        [ProtoMember(7)]
        public float rotateZ;

        [ProtoMember(8)]
        public float colorR;
        [ProtoMember(9)]
        public float colorG;
        [ProtoMember(10)]
        public float colorB;
        [ProtoMember(11)]
        public float colorA;

        [ProtoMember(12)]
        public float range;

        [ProtoMember(13)]
        public float intensity;
    }

    [ProtoContract]
    public class SpotLightInfo
    {
        [ProtoMember(1)]
        public string name;
        [ProtoMember(2)]
        public float posX;
        [ProtoMember(3)]
        public float posY;
        [ProtoMember(4)]
        public float posZ;

        [ProtoMember(5)]
        public float rotateX;
        [ProtoMember(6)]
        public float rotateY;
        [ProtoMember(7)]
        public float rotateZ;

        [ProtoMember(8)]
        public float colorR;
        [ProtoMember(9)]
        public float colorG;
        [ProtoMember(10)]
        public float colorB;
        [ProtoMember(11)]
        public float colorA;

        [ProtoMember(12)]
        public float range;

        [ProtoMember(13)]
        public float intensity;

        [ProtoMember(14)]
        public float SpotAngle;
    }


    [ProtoContract]
    public class LightInfo
    {
        /// <summary>
        /// An empty list writes no elements, so a LightInfo with no lights of one kind loads with
        /// that list null rather than empty.
        /// </summary>
        [ProtoMember(1)]
        public List<PointLightInfo> pointLightList;

        [ProtoMember(2)]
        public List<SpotLightInfo> spotLightList;
    }
}
