/*
 * Reads a whole map normal-data stream in one fixed section order that must match the order the
 * sections were written, since each Read call consumes its section before the next one starts.
 */
using UnityEngine;
using VoxelTerrainCore.Ceto;
using VoxelTerrainCore.Utils;
using ProtoBuf;

namespace VoxelTerrainCore
{
    public class VoxelMapNormalDataGPUInstancing : VoxelMapNormalDataNew
    {
        public override void AnalyzeNormalData(ByteArrayReader byteArrayBuilder)
        {
            byteArrayBuilder.GetInt();//因GetByteArray里多加了一个文件头信息
            ReadMapInfo(byteArrayBuilder);
            ReadMaterialInfo(byteArrayBuilder);
            ReadDecorationInfo(byteArrayBuilder);
            ReadGPUDecInfo(byteArrayBuilder);
            ReadLightInfo(byteArrayBuilder);
            ReadAreaWaterInfo(byteArrayBuilder);
            ReadOceanInfo(byteArrayBuilder);
            ReadAfterFilter(byteArrayBuilder);
            ReadVRViewInfo(byteArrayBuilder);
            ReadRoadInfo(byteArrayBuilder);
            // Caustics is the trailing section and is read only when bytes remain, so streams that
            // end after the road section still load.
            if (!byteArrayBuilder.IsEnd())
                ReadCausticsInfo(byteArrayBuilder);
        }
    }
}
