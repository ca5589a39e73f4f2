/*
 * Captures a height-map terrain scene into a tagged binary stream and rebuilds its map and
 * area-water sections from one. CollectNormalData fills the fields from live scene state, and
 * SerializeNormalData writes the sections in that same order. AnalyzeNormalData rewinds a
 * ByteArrayReader and reads the sections back in sequence. Each section opens with a string tag
 * that its reader checks, and every list or grid is written as an Int32 count followed by its
 * elements. A reader must therefore take fields in exactly the writer's order, because a single
 * skipped or extra value shifts every later read.
 */
using System.Collections.Generic;
using System.IO;
using VoxelTerrainCore;
using VoxelTerrainCore.Ceto;
using VoxelTerrainCore.Utils;
using UnityEngine;
namespace VoxelTerrainCore
{
	public class HeightMapNormalData : MapNormalData
	{
		/// <summary>
		/// Terrain snapshot filled by CollectMapInfo or by ReadMapInfo once its tag matches, and
		/// written out by WriteMapInfo.
		/// </summary>
		public HeightMapInfo heightMapInfo;

		/// <summary>
		/// Per-water settings, created afresh with a non-null waterList by CollectAreaWaterInfo and
		/// by ReadAreaWaterInfo once its tag matches; WriteAreaWaterInfo needs both to be non-null.
		/// </summary>
		public AreaWaterInfo areaWaterInfo;

		/// <summary>
		/// Call this before SerializeNormalData, which writes from the state gathered here, in the
		/// same section order.
		/// </summary>
		public override void CollectNormalData()
		{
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
		}

		/// <summary>
		/// The map and area-water sections carry a tag but no byte length, so a reader cannot skip
		/// them and must consume sections in exactly this order.
		/// </summary>
		public override void SerializeNormalData(ref BinaryWriter bw)
		{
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
		}

		public override void AnalyzeNormalData(ByteArrayReader byteArrayBuilder)
		{
			// Rewinds to the start, then reads past three strings and an int ahead of the first
			// section, discarding their values.
			byteArrayBuilder.Reset();
			byteArrayBuilder.GetString();
			byteArrayBuilder.GetString();
			byteArrayBuilder.GetString();
			byteArrayBuilder.GetInt();
			ReadMapInfo(byteArrayBuilder);
			ReadMaterialInfo(byteArrayBuilder);
			ReadDecorationInfo(byteArrayBuilder);
			ReadLightInfo(byteArrayBuilder);
			ReadAreaWaterInfo(byteArrayBuilder);
			ReadOceanInfo(byteArrayBuilder);
			ReadAfterFilter(byteArrayBuilder);
			ReadVRViewInfo(byteArrayBuilder);
			ReadRoadInfo(byteArrayBuilder);
			// Caustics data is optional at the tail, so a stream that ends right after the road
			// section still loads.
			if (!byteArrayBuilder.IsEnd())
			{
				ReadCausticsInfo(byteArrayBuilder);
			}
		}

		/// <summary>
		/// Virtual so a subclass can change how the map section is read. On a tag mismatch it logs
		/// and returns after consuming only the tag. heightMapInfo keeps its previous value, and
		/// the next section reader starts from that position.
		/// </summary>
		protected virtual void ReadMapInfo(ByteArrayReader br)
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
			// The grid is square: one Int32 side, then side*side floats with the first index
			// outer. For example, a side of 3 reads 9 floats into [0,0], [0,1], [0,2], [1,0] and
			// so on.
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
			// Only the count is in the stream, so the array is sized to it and its slots stay null
			// here.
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
			// Each entry is x, y, value as three Int32s; Dictionary.Add throws if two entries
			// share an x,y key.
			heightMapInfo.dicBlendTexture = new Dictionary<Vector2i, int>();
			int num4 = br.ReadInt32();
			for (int m = 0; m < num4; m++)
			{
				int x3 = br.ReadInt32();
				int y3 = br.ReadInt32();
				int value = br.ReadInt32();
				heightMapInfo.dicBlendTexture.Add(new Vector2i(x3, y3), value);
			}
		}

		/// <summary>
		/// Same tag check as ReadMapInfo; on a mismatch areaWaterInfo is not replaced.
		/// </summary>
		protected void ReadAreaWaterInfo(ByteArrayReader br)
		{
			string text = br.ReadString();
			if (text != "AreaWaterInfo")
			{
				Debug.LogError("AreaWaterInfo is error !");
				return;
			}
			areaWaterInfo = new AreaWaterInfo();
			areaWaterInfo.waterList = new List<WaterInfo>();
			int num = br.ReadInt32();
			// With zero waters the list stays empty and nothing more of this section is read.
			if (num == 0)
			{
				return;
			}
			for (int i = 0; i < num; i++)
			{
				// Fields come in the exact order WriteAreaWaterInfo writes them. Most are Single,
				// blurIterations and the two inscatter modes are Int32, and the three flags are
				// Boolean.
				WaterInfo waterInfo = new WaterInfo();
				waterInfo.defaultSkyColR = br.ReadSingle();
				waterInfo.defaultSkyColG = br.ReadSingle();
				waterInfo.defaultSkyColB = br.ReadSingle();
				waterInfo.defaultOceanColR = br.ReadSingle();
				waterInfo.defaultOceanColG = br.ReadSingle();
				waterInfo.defaultOceanColB = br.ReadSingle();
				waterInfo.windDir = br.ReadSingle();
				waterInfo.specularRoughness = br.ReadSingle();
				waterInfo.specularIntensity = br.ReadSingle();
				waterInfo.foamIntensity = br.ReadSingle();
				waterInfo.foamAmount = br.ReadSingle();
				waterInfo.windSpeed = br.ReadSingle();
				waterInfo.waveAge = br.ReadSingle();
				waterInfo.gridScale = br.ReadSingle();
				waterInfo.blurIterations = br.ReadInt32();
				waterInfo.reflectionTintR = br.ReadSingle();
				waterInfo.reflectionTintG = br.ReadSingle();
				waterInfo.reflectionTintB = br.ReadSingle();
				waterInfo.reflectionIntensity = br.ReadSingle();
				waterInfo.reflectionDistortion = br.ReadSingle();
				waterInfo.absorptionR = br.ReadSingle();
				waterInfo.absorptionG = br.ReadSingle();
				waterInfo.absorptionB = br.ReadSingle();
				waterInfo.aboveAbsorptionModifierScale = br.ReadSingle();
				waterInfo.aboveAbsorptionModifierIntensity = br.ReadSingle();
				waterInfo.aboveAbsorptionModifierTintR = br.ReadSingle();
				waterInfo.aboveAbsorptionModifierTintG = br.ReadSingle();
				waterInfo.aboveAbsorptionModifierTintB = br.ReadSingle();
				waterInfo.belowAbsorptionModifierScale = br.ReadSingle();
				waterInfo.belowAbsorptionModifierIntensity = br.ReadSingle();
				waterInfo.belowAbsorptionModifierTintR = br.ReadSingle();
				waterInfo.belowAbsorptionModifierTintG = br.ReadSingle();
				waterInfo.belowAbsorptionModifierTintB = br.ReadSingle();
				waterInfo.aboveInscatterModifierScale = br.ReadSingle();
				waterInfo.aboveInscatterModifierIntensity = br.ReadSingle();
				// The mode is stored as its Int32 value and cast straight back to INSCATTER_MODE.
				waterInfo.aboveInscatterModifierMode = (INSCATTER_MODE)br.ReadInt32();
				waterInfo.aboveInscatterModifierColorR = br.ReadSingle();
				waterInfo.aboveInscatterModifierColorG = br.ReadSingle();
				waterInfo.aboveInscatterModifierColorB = br.ReadSingle();
				waterInfo.belowInscatterModifierScale = br.ReadSingle();
				waterInfo.belowInscatterModifierIntensity = br.ReadSingle();
				waterInfo.belowInscatterModifierMode = (INSCATTER_MODE)br.ReadInt32();
				waterInfo.belowInscatterModifierColorR = br.ReadSingle();
				waterInfo.belowInscatterModifierColorG = br.ReadSingle();
				waterInfo.belowInscatterModifierColorB = br.ReadSingle();
				waterInfo.refractionIntensity = br.ReadSingle();
				waterInfo.refractionDistortion = br.ReadSingle();
				waterInfo.isShowOcean = br.ReadBoolean();
				waterInfo.edgeFoamAlpha = br.ReadSingle();
				waterInfo.reflectEnable = br.ReadBoolean();
				waterInfo.underWaterEnable = br.ReadBoolean();
				waterInfo.waterLevel = br.ReadSingle();
				waterInfo.area = new List<Vector3i>();
				// Three Vector3i lists follow: area, aabb and connectArea. Each is an Int32 count
				// then x, y, z per element, so 2 area cells take one count plus 6 Int32s.
				// createPos sits between area and aabb, and size then center sit between aabb and
				// connectArea.
				int num2 = br.ReadInt32();
				if (num2 != 0)
				{
					for (int j = 0; j < num2; j++)
					{
						Vector3i item = default(Vector3i);
						item.x = br.ReadInt32();
						item.y = br.ReadInt32();
						item.z = br.ReadInt32();
						waterInfo.area.Add(item);
					}
				}
				waterInfo.createPos = default(Vector3i);
				waterInfo.createPos.x = br.ReadInt32();
				waterInfo.createPos.y = br.ReadInt32();
				waterInfo.createPos.z = br.ReadInt32();
				waterInfo.aabb = new List<Vector3i>();
				int num3 = br.ReadInt32();
				if (num3 != 0)
				{
					for (int k = 0; k < num3; k++)
					{
						Vector3i item2 = default(Vector3i);
						item2.x = br.ReadInt32();
						item2.y = br.ReadInt32();
						item2.z = br.ReadInt32();
						waterInfo.aabb.Add(item2);
					}
				}
				waterInfo.size = default(Vector3i);
				waterInfo.size.x = br.ReadInt32();
				waterInfo.size.y = br.ReadInt32();
				waterInfo.size.z = br.ReadInt32();
				waterInfo.center = default(Vector3i);
				waterInfo.center.x = br.ReadInt32();
				waterInfo.center.y = br.ReadInt32();
				waterInfo.center.z = br.ReadInt32();
				waterInfo.connectArea = new List<Vector3i>();
				int num4 = br.ReadInt32();
				if (num4 != 0)
				{
					for (int l = 0; l < num4; l++)
					{
						Vector3i item3 = default(Vector3i);
						item3.x = br.ReadInt32();
						item3.y = br.ReadInt32();
						item3.z = br.ReadInt32();
						waterInfo.connectArea.Add(item3);
					}
				}
				areaWaterInfo.waterList.Add(waterInfo);
			}
		}

		/// <summary>
		/// ExportData fills the fresh HeightMapInfo through ref. Orientation and view length are
		/// then copied from the terrain map instance so WriteMapInfo can append them.
		/// </summary>
		private void CollectMapInfo()
		{
			heightMapInfo = new HeightMapInfo();
			TerrainMap.GetInstance<HeightMapTerrain>().ExportData(ref heightMapInfo);
			heightMapInfo.m_Orientation = TerrainMap.GetInstance().Orientation;
			heightMapInfo.m_ViewLength = TerrainMap.GetInstance().ViewLength;
		}

		private void CollectAreaWaterInfo()
		{
			areaWaterInfo = new AreaWaterInfo();
			areaWaterInfo.waterList = new List<WaterInfo>();
			// Without an AreaWaterManager the section is still written, as an empty list.
			if (AreaWaterManager._Instance == null)
			{
				return;
			}
			// Produces one WaterInfo per entry of _AreaWaters, in the dictionary's enumeration
			// order; the GameObject keys are not stored.
			foreach (KeyValuePair<GameObject, AreaWater> areaWater in AreaWaterManager._Instance._AreaWaters)
			{
				WaterInfo waterInfo = new WaterInfo();
				waterInfo.area = areaWater.Value._area;
				waterInfo.connectArea = areaWater.Value.ConnectArea;
				waterInfo.aabb = areaWater.Value._aabb;
				waterInfo.center = areaWater.Value._center;
				waterInfo.size = areaWater.Value._size;
				waterInfo.createPos = areaWater.Value._createPos;
				// One Color local is reused for each colour getter, and only r, g and b are kept,
				// so alpha is dropped.
				Color skyColor = areaWater.Value.GetSkyColor();
				waterInfo.defaultSkyColR = skyColor.r;
				waterInfo.defaultSkyColG = skyColor.g;
				waterInfo.defaultSkyColB = skyColor.b;
				skyColor = areaWater.Value.GetOceanColor();
				waterInfo.defaultOceanColR = skyColor.r;
				waterInfo.defaultOceanColG = skyColor.g;
				waterInfo.defaultOceanColB = skyColor.b;
				waterInfo.windDir = areaWater.Value.GetWingDir();
				waterInfo.specularRoughness = areaWater.Value.GetSpecularRoughness();
				waterInfo.specularIntensity = areaWater.Value.GetSpecularIntensity();
				waterInfo.foamIntensity = areaWater.Value.GetFoamIntensity();
				waterInfo.foamAmount = areaWater.Value.GetFoamAmount();
				waterInfo.windSpeed = areaWater.Value.GetWindSpeed();
				waterInfo.waveAge = areaWater.Value.GetWaveAge();
				waterInfo.gridScale = areaWater.Value.GetGridScale();
				waterInfo.blurIterations = areaWater.Value.GetBlurIterations();
				skyColor = areaWater.Value.GetReflectionTint();
				waterInfo.reflectionTintR = skyColor.r;
				waterInfo.reflectionTintG = skyColor.g;
				waterInfo.reflectionTintB = skyColor.b;
				waterInfo.reflectionIntensity = areaWater.Value.GetReflectionIntensity();
				waterInfo.reflectionDistortion = areaWater.Value.GetReflectionDistortion();
				// Reflection is recorded as enabled for every water, whatever the AreaWater holds.
				waterInfo.reflectEnable = true;
				waterInfo.absorptionR = areaWater.Value.GetAbsorptionR();
				waterInfo.absorptionG = areaWater.Value.GetAbsorptionG();
				waterInfo.absorptionB = areaWater.Value.GetAbsorptionB();
				waterInfo.aboveAbsorptionModifierScale = areaWater.Value.GetAboveAbsModScale();
				waterInfo.aboveAbsorptionModifierIntensity = areaWater.Value.GetAboveAbsModIntensity();
				skyColor = areaWater.Value.GetAboveAbsModColor();
				waterInfo.aboveAbsorptionModifierTintR = skyColor.r;
				waterInfo.aboveAbsorptionModifierTintG = skyColor.g;
				waterInfo.aboveAbsorptionModifierTintB = skyColor.b;
				waterInfo.belowAbsorptionModifierScale = areaWater.Value.GetBelowAbsModScale();
				waterInfo.belowAbsorptionModifierIntensity = areaWater.Value.GetBelowAbsModIntensity();
				skyColor = areaWater.Value.GetBelowAbsModColor();
				waterInfo.belowAbsorptionModifierTintR = skyColor.r;
				waterInfo.belowAbsorptionModifierTintG = skyColor.g;
				waterInfo.belowAbsorptionModifierTintB = skyColor.b;
				waterInfo.aboveInscatterModifierScale = areaWater.Value.GetAboveInsModScale();
				waterInfo.aboveInscatterModifierIntensity = areaWater.Value.GetAboveInsModIntensity();
				waterInfo.aboveInscatterModifierMode = areaWater.Value.GetAboveInsModMode();
				skyColor = areaWater.Value.GetAboveInsModColor();
				waterInfo.aboveInscatterModifierColorR = skyColor.r;
				waterInfo.aboveInscatterModifierColorG = skyColor.g;
				waterInfo.aboveInscatterModifierColorB = skyColor.b;
				waterInfo.belowInscatterModifierScale = areaWater.Value.GetBelowInsModScale();
				waterInfo.belowInscatterModifierIntensity = areaWater.Value.GetBelowInsModIntensity();
				waterInfo.belowInscatterModifierMode = areaWater.Value.GetBelowInsModMode();
				skyColor = areaWater.Value.GetBelowInsModColor();
				waterInfo.belowInscatterModifierColorR = skyColor.r;
				waterInfo.belowInscatterModifierColorG = skyColor.g;
				waterInfo.belowInscatterModifierColorB = skyColor.b;
				waterInfo.refractionIntensity = areaWater.Value.GetRefractionIntensity();
				waterInfo.refractionDistortion = areaWater.Value.GetRefractionDistortion();
				// Underwater is likewise forced on, and edge foam alpha is set to zero;
				// isShowOcean is left as WaterInfo initialises it.
				waterInfo.underWaterEnable = true;
				waterInfo.waterLevel = areaWater.Value.GetHeight();
				waterInfo.edgeFoamAlpha = 0f;
				areaWaterInfo.waterList.Add(waterInfo);
			}
		}

		/// <summary>
		/// Writes the same fields in the same order as ReadMapInfo, then appends orientation and
		/// view length after the blend entries. The ReadMapInfo in HeightMapNormalDataGPUInstance
		/// reads those two trailing values.
		/// </summary>
		private void WriteMapInfo(ref BinaryWriter bw)
		{
			string s = "MapInfo";
			bw.Write(s);
			int count = heightMapInfo.lstTextureId.Count;
			bw.Write(count);
			for (int i = 0; i < count; i++)
			{
				bw.Write(heightMapInfo.lstTextureId[i]);
			}
			bw.Write(heightMapInfo.minPos.x);
			bw.Write(heightMapInfo.minPos.y);
			bw.Write(heightMapInfo.minPos.z);
			bw.Write(heightMapInfo.maxPos.x);
			bw.Write(heightMapInfo.maxPos.y);
			bw.Write(heightMapInfo.maxPos.z);
			bw.Write(heightMapInfo.precision);
			// heightMap must be square: only GetLength(0) is written and used for both loops,
			// matching the reader's new float[n, n].
			int length = heightMapInfo.heightMap.GetLength(0);
			bw.Write(length);
			for (int j = 0; j < length; j++)
			{
				for (int k = 0; k < length; k++)
				{
					bw.Write(heightMapInfo.heightMap[j, k]);
				}
			}
			// Only the texture count is written, not the textures themselves.
			bw.Write(heightMapInfo.controlMapTextureCount);
			bw.Write(heightMapInfo.terrainSize);
			int count2 = heightMapInfo.lstTextureLockInfo.Count;
			bw.Write(count2);
			for (int l = 0; l < count2; l++)
			{
				TextureLockInfo textureLockInfo = heightMapInfo.lstTextureLockInfo[l];
				bw.Write(textureLockInfo.id);
				bw.Write(textureLockInfo.minHeight);
				bw.Write(textureLockInfo.maxHeight);
			}
			int count3 = heightMapInfo.dicBlendTexture.Count;
			bw.Write(count3);
			// Blend entries are written in dictionary enumeration order. Keys are unique, so the
			// reader's Dictionary.Add accepts them.
			foreach (KeyValuePair<Vector2i, int> item in heightMapInfo.dicBlendTexture)
			{
				Vector2i key = item.Key;
				int value = item.Value;
				bw.Write(key.x);
				bw.Write(key.y);
				bw.Write(value);
			}
			bw.Write(heightMapInfo.m_Orientation);
			bw.Write(heightMapInfo.m_ViewLength);
		}

		/// <summary>
		/// The layout must match ReadAreaWaterInfo exactly, since adding, removing or reordering a
		/// field on one side shifts every later read.
		/// </summary>
		private void WriteAreaWaterInfo(ref BinaryWriter bw)
		{
			string s = "AreaWaterInfo";
			bw.Write(s);
			int count = areaWaterInfo.waterList.Count;
			bw.Write(count);
			// Zero waters writes just the tag and the count.
			if (count == 0)
			{
				return;
			}
			for (int i = 0; i < count; i++)
			{
				WaterInfo waterInfo = areaWaterInfo.waterList[i];
				bw.Write(waterInfo.defaultSkyColR);
				bw.Write(waterInfo.defaultSkyColG);
				bw.Write(waterInfo.defaultSkyColB);
				bw.Write(waterInfo.defaultOceanColR);
				bw.Write(waterInfo.defaultOceanColG);
				bw.Write(waterInfo.defaultOceanColB);
				bw.Write(waterInfo.windDir);
				bw.Write(waterInfo.specularRoughness);
				bw.Write(waterInfo.specularIntensity);
				bw.Write(waterInfo.foamIntensity);
				bw.Write(waterInfo.foamAmount);
				bw.Write(waterInfo.windSpeed);
				bw.Write(waterInfo.waveAge);
				bw.Write(waterInfo.gridScale);
				bw.Write(waterInfo.blurIterations);
				bw.Write(waterInfo.reflectionTintR);
				bw.Write(waterInfo.reflectionTintG);
				bw.Write(waterInfo.reflectionTintB);
				bw.Write(waterInfo.reflectionIntensity);
				bw.Write(waterInfo.reflectionDistortion);
				bw.Write(waterInfo.absorptionR);
				bw.Write(waterInfo.absorptionG);
				bw.Write(waterInfo.absorptionB);
				bw.Write(waterInfo.aboveAbsorptionModifierScale);
				bw.Write(waterInfo.aboveAbsorptionModifierIntensity);
				bw.Write(waterInfo.aboveAbsorptionModifierTintR);
				bw.Write(waterInfo.aboveAbsorptionModifierTintG);
				bw.Write(waterInfo.aboveAbsorptionModifierTintB);
				bw.Write(waterInfo.belowAbsorptionModifierScale);
				bw.Write(waterInfo.belowAbsorptionModifierIntensity);
				bw.Write(waterInfo.belowAbsorptionModifierTintR);
				bw.Write(waterInfo.belowAbsorptionModifierTintG);
				bw.Write(waterInfo.belowAbsorptionModifierTintB);
				bw.Write(waterInfo.aboveInscatterModifierScale);
				bw.Write(waterInfo.aboveInscatterModifierIntensity);
				// Enums are written as their Int32 value, which the reader casts back.
				int value = (int)waterInfo.aboveInscatterModifierMode;
				bw.Write(value);
				bw.Write(waterInfo.aboveInscatterModifierColorR);
				bw.Write(waterInfo.aboveInscatterModifierColorG);
				bw.Write(waterInfo.aboveInscatterModifierColorB);
				bw.Write(waterInfo.belowInscatterModifierScale);
				bw.Write(waterInfo.belowInscatterModifierIntensity);
				int value2 = (int)waterInfo.belowInscatterModifierMode;
				bw.Write(value2);
				bw.Write(waterInfo.belowInscatterModifierColorR);
				bw.Write(waterInfo.belowInscatterModifierColorG);
				bw.Write(waterInfo.belowInscatterModifierColorB);
				bw.Write(waterInfo.refractionIntensity);
				bw.Write(waterInfo.refractionDistortion);
				bw.Write(waterInfo.isShowOcean);
				bw.Write(waterInfo.edgeFoamAlpha);
				bw.Write(waterInfo.reflectEnable);
				bw.Write(waterInfo.underWaterEnable);
				bw.Write(waterInfo.waterLevel);
				List<Vector3i> area = waterInfo.area;
				int count2 = area.Count;
				bw.Write(count2);
				if (count2 != 0)
				{
					foreach (Vector3i item in area)
					{
						bw.Write(item.x);
						bw.Write(item.y);
						bw.Write(item.z);
					}
				}
				bw.Write(waterInfo.createPos.x);
				bw.Write(waterInfo.createPos.y);
				bw.Write(waterInfo.createPos.z);
				List<Vector3i> aabb = waterInfo.aabb;
				int count3 = aabb.Count;
				bw.Write(count3);
				if (count3 != 0)
				{
					foreach (Vector3i item2 in aabb)
					{
						bw.Write(item2.x);
						bw.Write(item2.y);
						bw.Write(item2.z);
					}
				}
				bw.Write(waterInfo.size.x);
				bw.Write(waterInfo.size.y);
				bw.Write(waterInfo.size.z);
				bw.Write(waterInfo.center.x);
				bw.Write(waterInfo.center.y);
				bw.Write(waterInfo.center.z);
				List<Vector3i> connectArea = waterInfo.connectArea;
				int count4 = connectArea.Count;
				bw.Write(count4);
				// Once a zero count is written, continue moves on to the next water, so an empty
				// connectArea costs only its count.
				if (count4 == 0)
				{
					continue;
				}
				foreach (Vector3i item3 in connectArea)
				{
					bw.Write(item3.x);
					bw.Write(item3.y);
					bw.Write(item3.z);
				}
			}
		}
	}
}
