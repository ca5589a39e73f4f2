/*
 * Stores decoration placements for protobuf-net. DecorationInfo pairs a list of strings with a
 * list of templates, and each template is a list of DecPlaceInfo entries. Each entry holds
 * position, scale, rotation and raycast direction as separate floats, along with an integer id and
 * a flag. Set copies these values from a DecorationPlaceInfo, and OnDeserialized rebuilds Unity
 * Vector3 and Quaternion values from the floats after loading.
 */
using UnityEngine;
using System.Collections.Generic;
using ProtoBuf;

namespace VoxelTerrainCore
{
    /// <summary>
    /// With SkipConstructor, loading creates the object without running a constructor. IsRequired
    /// on every member makes each tag be written even when its value is 0 or false, so a zero
    /// coordinate is stored explicitly.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class DecPlaceInfo
    {
        [ProtoMember(1, IsRequired = true)]
        public float posX;
        [ProtoMember(2, IsRequired = true)]
        public float posY;
        [ProtoMember(3, IsRequired = true)]
        public float posZ;
        [ProtoMember(4, IsRequired = true)]
        public float directionX;
        [ProtoMember(5, IsRequired = true)]
        public float directionY;
        [ProtoMember(6, IsRequired = true)]
        public float directionZ;
        [ProtoMember(7, IsRequired = true)]
        public float scaleX;
        [ProtoMember(8, IsRequired = true)]
        public float scaleY;
        [ProtoMember(9, IsRequired = true)]
        public float scaleZ;
        [ProtoMember(10, IsRequired = true)]
        public float rotateX;
        [ProtoMember(11, IsRequired = true)]
        public float rotateY;
        [ProtoMember(12, IsRequired = true)]
        public float rotateZ;
        [ProtoMember(13, IsRequired = true)]
        public float rotateW;
        [ProtoMember(14, IsRequired = true)]
        public int nCombateId;
        [ProtoMember(15, IsRequired = true)]
        public bool isMainMaterial;

        /// <summary>
        /// These four fields carry no ProtoMember and are not stored. They are filled only by
        /// OnDeserialized, and Set does not touch them.
        /// </summary>
        public Vector3 pos;
        public Vector3 scale;
        public Quaternion roate;
        public Vector3 raycastDirection;

        [ProtoAfterDeserialization]
        public void OnDeserialized()
        {
            pos = new Vector3(posX, posY, posZ);
            scale = new Vector3(scaleX, scaleY, scaleZ);
            // Quaternion takes x, y, z, w in that order, matching the stored rotate fields; for
            // example, stored values 0, 0, 0, 1 give the identity rotation.
            roate = new Quaternion(rotateX, rotateY, rotateZ, rotateW);
            raycastDirection = new Vector3(directionX, directionY, directionZ);
        }

        public void Set(DecorationPlaceInfo palceInfo, int nId, bool isMain)
        {
            posX = palceInfo.Position.x;
            posY = palceInfo.Position.y;
            posZ = palceInfo.Position.z;
            scaleX = palceInfo.Scale.x;
            scaleY = palceInfo.Scale.y;
            scaleZ = palceInfo.Scale.z;
            rotateX = palceInfo.Rotate.x;
            rotateY = palceInfo.Rotate.y;
            rotateZ = palceInfo.Rotate.z;
            rotateW = palceInfo.Rotate.w;

            directionX = palceInfo.RaycastDirection.x;
            directionY = palceInfo.RaycastDirection.y;
            directionZ = palceInfo.RaycastDirection.z;

            nCombateId = nId;

            isMainMaterial = isMain;
        }
    }
    [ProtoContract]
    public class DecorationTemplateInfo
    {
        [ProtoMember(1)]
        public List<DecPlaceInfo> decorationPlaceInfoList;
    }


    [ProtoContract]
    public class DecorationInfo
    {
        [ProtoMember(1)]
        public List<string> decorationGuidList;
        [ProtoMember(2)]
        public List<DecorationTemplateInfo> templateInfoList;

        [ProtoMember(3)]
        public bool isJsonGuid;
    }
}
