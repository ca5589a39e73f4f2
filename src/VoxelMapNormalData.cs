/*
 * Defines how the general, non-chunk part of a voxel map is gathered from the scene, written and
 * read back. VoxelMapNormalData runs fixed sequences of section collectors, writers and readers.
 * It handles the map-info section itself and requires subclasses to supply area-water handling.
 * VoxelMapNormalDataSoOld is a protobuf contract with one field per section. The order of the
 * Write calls sets the byte layout, so the Read order must stay in step with it.
 */
using ProtoBuf;
using System.IO;
using UnityEngine;
using VoxelTerrainCore.Utils;

namespace VoxelTerrainCore
{
    /// <summary>
    /// Field numbers are protobuf wire tags; changing or reusing them breaks reading of data
    /// written with this contract.
    /// </summary>
    [ProtoContract]
    public class VoxelMapNormalDataSoOld
    {
        [ProtoMember(1)]
        public VoxelMapInfo voxMapInfo;
        [ProtoMember(2)]
        public MaterialInfo materialInfo;
        [ProtoMember(3)]
        public DecorationInfo decoInfo;
        [ProtoMember(4)]
        public LightInfo lightInfo;
        [ProtoMember(5)]
        public SimpleWaterInfo simpleWaterInfo;
        [ProtoMember(6)]
        public OceanInfo oceanInfo;
        [ProtoMember(7)]
        public CausticsInfo causticsInfo;
        [ProtoMember(8)]
        public AfterFilterInfo afterfilterInfo;
        [ProtoMember(9)]
        public VRViewInfo vrViewInfo;
        [ProtoMember(10)]
        public AreaWaterInfoOld areaWaterInfo;
        [ProtoMember(11)]
        public RoadInfo roadInfo;
        [ProtoMember(12)]
        public BrushArgInfo brushInfo;
    }

    public abstract class VoxelMapNormalData : MapNormalData
    {
        public VoxelMapInfo voxMapInfo;

        public override void CollectNormalData()
        {
            #region roadmap
            CollectMapInfo();
            CollectMaterialInfo();
            CollectDecorationInfo();
            CollectGPUInstancerDecInfo();
            CollectLightInfo();
            CollectAreaWaterInfo();
            CollectOceanInfo();
            CollectAfterFilter();
            CollectVRViewInfo();
            CollectRoadInfo();
            CollectCausticsInfo();
            #endregion
        }

        //Calculate the all Map data from the file buffer
        public override void AnalyzeNormalData(ByteArrayReader byteArrayBuilder)
        {
            // Skips a leading Int32 that SerializeNormalData does not write, so whatever writes
            // this section must place such a value before the map info.
            byteArrayBuilder.GetInt();
            #region roadmap
            ReadMapInfo(byteArrayBuilder);
            ReadMaterialInfo(byteArrayBuilder);
            ReadDecorationInfo(byteArrayBuilder);
            ReadLightInfo(byteArrayBuilder);
            ReadAreaWaterInfo(byteArrayBuilder);
            ReadOceanInfo(byteArrayBuilder);
            ReadAfterFilter(byteArrayBuilder);
            ReadVRViewInfo(byteArrayBuilder);
            ReadRoadInfo(byteArrayBuilder);
            // Caustics data is read only when bytes remain, so streams that end after the road
            // section still load.
            if(!byteArrayBuilder.IsEnd())
            {
				ReadCausticsInfo(byteArrayBuilder);
			}
            #endregion
        }

        //Write the Map data to the BinaryWriter
        public override void SerializeNormalData(ref System.IO.BinaryWriter bw)
        {
            #region roadmap
            // Each Write method appends its section to bw in turn, so this call order is the
            // section order in the output.
            WriteMapInfo(ref bw);
            WriteMaterialInfo(ref bw);
            WriteDecorationInfo(ref bw);
            WriteGPUDecInfo(ref bw);
            WriteLightInfo(ref bw);
            WriteAreaWaterInfo(ref bw);
            WriteOceanInfo(ref bw);
            WriteAfterFilter(ref bw);
            WriteVRViewInfo(ref bw);
            WriteRoadInfo(ref bw);
            WriteCausticsInfo(ref bw);
            #endregion
        }

        #region build VoxMapInfo
        /// <summary>
        /// Snapshots the live VoxelTerrain. Height is the distance between the upper and under
        /// surfaces and the centre is their midpoint; for example, surfaces at 60 and 20 give 40
        /// and 40. Always returns true.
        /// </summary>
        protected bool CollectMapInfo()
        {
            VoxelTerrain vm = TerrainMap.GetInstance<VoxelTerrain>();

            voxMapInfo = new VoxelMapInfo();
            voxMapInfo.mapSize = vm.MapSize;
            voxMapInfo.blockNumPerAxisInAChunk = VoxelMap.BlockNumPerAxisInAChunk;
            voxMapInfo.blockSize = VoxelMap.BlockSize;
            voxMapInfo.initHeight = vm.UpperSurfaceY - vm.UnderSurfaceY;
            voxMapInfo.initHeightCenter = (vm.UpperSurfaceY + vm.UnderSurfaceY) / 2;
            voxMapInfo.m_Orientation = vm.Orientation;
            voxMapInfo.m_ViewLength = vm.ViewLength;

            return true;
        }
        /// <summary>
        /// A missing "VoxelMapInfo" marker logs and returns, leaving voxMapInfo as before and the
        /// reader just past the string. Fields follow the order of WriteMapInfo: three Int32 map
        /// size values, the chunk block count, a Single block size, then four Int32 values.
        /// </summary>
        protected void ReadMapInfo(ByteArrayReader br)
        {
            string strVoxMapInfo = br.ReadString();
            if (strVoxMapInfo != "VoxelMapInfo")
            {
                Debug.LogError("ReadMapInfo is error !");
                return;
            }

            voxMapInfo = new VoxelMapInfo();
            voxMapInfo.mapSize.x = br.ReadInt32();
            voxMapInfo.mapSize.y = br.ReadInt32();
            voxMapInfo.mapSize.z = br.ReadInt32();
            voxMapInfo.blockNumPerAxisInAChunk = br.ReadInt32();
            voxMapInfo.blockSize = br.ReadSingle();
            voxMapInfo.initHeight = br.ReadInt32();
            voxMapInfo.initHeightCenter = br.ReadInt32();
            voxMapInfo.m_Orientation = br.ReadInt32();
            voxMapInfo.m_ViewLength = br.ReadInt32();
        }
        private void WriteMapInfo(ref System.IO.BinaryWriter bw)
        {
            string strVoxMapInfo = "VoxelMapInfo";
            bw.Write(strVoxMapInfo);
            bw.Write(voxMapInfo.mapSize.x);
            bw.Write(voxMapInfo.mapSize.y);
            bw.Write(voxMapInfo.mapSize.z);
            bw.Write(voxMapInfo.blockNumPerAxisInAChunk);
            bw.Write(voxMapInfo.blockSize);
            bw.Write(voxMapInfo.initHeight);
            bw.Write(voxMapInfo.initHeightCenter);
            bw.Write(voxMapInfo.m_Orientation);
            bw.Write(voxMapInfo.m_ViewLength);
        }
        #endregion

        /// <summary>
        /// Subclasses choose the area-water format; SetAreaWaterInfo accepts the older
        /// AreaWaterInfoOld shape.
        /// </summary>
        public abstract void SetAreaWaterInfo(AreaWaterInfoOld oldData);
        public abstract AreaWaterInfo GetAreaWaterInfo();

        protected abstract void ReadAreaWaterInfo(ByteArrayReader br);
        protected abstract void WriteAreaWaterInfo(ref System.IO.BinaryWriter bw);
        protected abstract void CollectAreaWaterInfo();
    }

}
