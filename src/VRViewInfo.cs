/*
 * Holds a view setup for protobuf-net. VRViewInfo stores two path strings, a Y position and Y
 * rotation value for each, an integer height, three flags, and a VRViewTemplateInfo. The template
 * has a name, a count and a list of child transforms stored as separate position, scale and
 * rotation floats.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace VoxelTerrainCore
{
    [ProtoContract]
    public class VRViewChildTemplate
    {
        [ProtoMember(1)]
        public float posX;
        [ProtoMember(2)]
        public float posY;
        [ProtoMember(3)]
        public float posZ;

        [ProtoMember(4)]
        public float scaleX;
        [ProtoMember(5)]
        public float scaleY;
        [ProtoMember(6)]
        public float scaleZ;

        [ProtoMember(7)]
        public float rotateX;
        [ProtoMember(8)]
        public float rotateY;
        [ProtoMember(9)]
        public float rotateZ;
    }

    [ProtoContract]
    public class VRViewTemplateInfo
    {
        [ProtoMember(1)]
        public string name;
        /// <summary>
        /// nCount is stored separately from m_lChildInfo, and nothing in these classes keeps it
        /// equal to the list length.
        /// </summary>
        [ProtoMember(2)]
        public int nCount;
        [ProtoMember(3)]
        public List<VRViewChildTemplate> m_lChildInfo;
    }
    [ProtoContract]
    public class VRViewInfo
    {
        [ProtoMember(1)]
        public string sYjPath;
        [ProtoMember(2)]
        public string sZjPath;
        [ProtoMember(3)]
        public float yPos_Yj;
        [ProtoMember(4)]
        public float yRotate_Yj;

        [ProtoMember(5)]
        public float yPos_Zj;
        [ProtoMember(6)]
        public float yRotate_Zj;

        [ProtoMember(7)]
        public int nMapHeight;
        [ProtoMember(8)]
        public bool YjAction;
        [ProtoMember(9)]
        public bool ZjAction;
        [ProtoMember(10)]
        public bool hasAction;
        [ProtoMember(11)]
        public VRViewTemplateInfo TemplateInfo;
    }
}
