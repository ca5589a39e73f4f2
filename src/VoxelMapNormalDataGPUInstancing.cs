using xc;
using xc.protocol;
using UnityEngine;
using VoxelTerrainCore.BreakableWall;
using VoxelTerrainCore.BreakableWall.DataModel;
using VoxelTerrainCore.Ceto;
using VoxelTerrainCore.Ocean;
using VoxelTerrainCore.Utils;
using VoxelTerrainCore.Voxel.Const;
using VoxelTerrainCore.Voxel.Vegetation.Sceneries;
using VoxelTerrainCore.Decal;
using ProtoBuf;
using TerrainBaker;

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
            if (!byteArrayBuilder.IsEnd())
                ReadCausticsInfo(byteArrayBuilder);
        }
    }
}
