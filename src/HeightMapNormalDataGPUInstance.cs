/*
 * Reads the height-map normal data for streams that also carry GPU instancer decoration data.
 * AnalyzeNormalData follows its base's section sequence but inserts ReadGPUDecInfo between
 * decoration and light. ReadMapInfo reads the map section like its base, then consumes two
 * trailing Int32s and applies them to the terrain map instance.
 */
using System.Collections.Generic;
using VoxelTerrainCore;
using VoxelTerrainCore.Utils;
using UnityEngine;
namespace VoxelTerrainCore
{
	public class HeightMapNormalDataGPUInstance : HeightMapNormalData
	{
		protected override void ReadMapInfo(ByteArrayReader br)
		{
			string text = br.ReadString();
			if (text != "MapInfo")
			{
				Debug.LogError("MapInfo is error !");
				return;
			}
			heightMapInfo = new HeightMapInfo();
			int num = br.ReadInt32();
			heightMapInfo.lstTextureId = new List<int>();
			for (int i = 0; i < num; i++)
			{
				heightMapInfo.lstTextureId.Add(br.ReadInt32());
			}
			float x = br.ReadSingle();
			float y = br.ReadSingle();
			float z = br.ReadSingle();
			heightMapInfo.minPos = new Vector3(x, y, z);
			float x2 = br.ReadSingle();
			float y2 = br.ReadSingle();
			float z2 = br.ReadSingle();
			heightMapInfo.maxPos = new Vector3(x2, y2, z2);
			heightMapInfo.precision = br.ReadSingle();
			int num2 = br.ReadInt32();
			heightMapInfo.heightMap = new float[num2, num2];
			for (int j = 0; j < num2; j++)
			{
				for (int k = 0; k < num2; k++)
				{
					heightMapInfo.heightMap[j, k] = br.ReadSingle();
				}
			}
			heightMapInfo.controlMapTextureCount = br.ReadInt32();
			heightMapInfo.lstControlMapTexture = new Texture2D[heightMapInfo.controlMapTextureCount];
			heightMapInfo.terrainSize = br.ReadSingle();
			heightMapInfo.lstTextureLockInfo = new List<TextureLockInfo>();
			int num3 = br.ReadInt32();
			for (int l = 0; l < num3; l++)
			{
				TextureLockInfo item = default(TextureLockInfo);
				item.id = br.ReadInt32();
				item.minHeight = br.ReadSingle();
				item.maxHeight = br.ReadSingle();
				heightMapInfo.lstTextureLockInfo.Add(item);
			}
			heightMapInfo.dicBlendTexture = new Dictionary<Vector2i, int>();
			int num4 = br.ReadInt32();
			for (int m = 0; m < num4; m++)
			{
				int x3 = br.ReadInt32();
				int y3 = br.ReadInt32();
				int value = br.ReadInt32();
				heightMapInfo.dicBlendTexture.Add(new Vector2i(x3, y3), value);
			}
			// These are the two values WriteMapInfo appends after the blend entries. They are
			// applied directly to the TerrainMap instance as orientation and then view length, and
			// are not stored in heightMapInfo.
			TerrainMap.GetInstance().Orientation = br.ReadInt32();
			TerrainMap.GetInstance().ViewLength = br.ReadInt32();
		}

		public override void AnalyzeNormalData(ByteArrayReader byteArrayBuilder)
		{
			byteArrayBuilder.Reset();
			byteArrayBuilder.GetString();
			byteArrayBuilder.GetString();
			byteArrayBuilder.GetString();
			byteArrayBuilder.GetInt();
			ReadMapInfo(byteArrayBuilder);
			ReadMaterialInfo(byteArrayBuilder);
			ReadDecorationInfo(byteArrayBuilder);
			// GPU decoration data sits between decoration and light, the same position in which
			// SerializeNormalData writes it.
			ReadGPUDecInfo(byteArrayBuilder);
			ReadLightInfo(byteArrayBuilder);
			ReadAreaWaterInfo(byteArrayBuilder);
			ReadOceanInfo(byteArrayBuilder);
			ReadAfterFilter(byteArrayBuilder);
			ReadVRViewInfo(byteArrayBuilder);
			ReadRoadInfo(byteArrayBuilder);
			// As in the base, caustics are read only if bytes remain.
			if (!byteArrayBuilder.IsEnd())
			{
				ReadCausticsInfo(byteArrayBuilder);
			}
		}
	}
}
