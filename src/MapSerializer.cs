/*
 * Reads an old-format map file into a SerialiableMap. Parse copies the stream into memory, checks
 * the keyword and then calls the Read methods in the file's order: map info, materials, chunk
 * blocks, decorations, lights and a water flag. Each Read method pulls its fields straight from
 * the shared ByteArrayReader with no markers between them, so reordering, adding or dropping one
 * read shifts every later field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using VoxelTerrainCore.Utils;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 旧格式地图文件（.VoxelTerra）的解析
    /// The file is one ByteArrayReader stream: the keyword, then the parts of SerialiableMap in the order of
    /// its fields, each list or dictionary led by its Int32 count. A chunk holds all its blocks, x outermost,
    /// then y, then z, as ChunkInfo.CopyDataToChunkData takes them.
    /// </summary>
    public class MapSerializer
    {
        private static readonly string m_strMapFileKeyword = "VoxelTerra";

        /// <summary>
        /// Null when the stream is not such a file or ends too early.
        /// </summary>
        public SerialiableMap Parse(Stream stream)
        {
            // The copy runs from the stream's current position to its end, so the keyword must
            // start at that position.
            MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            ByteArrayReader reader = new ByteArrayReader(ms.ToArray());
            // Only ArgumentException and IndexOutOfRangeException are turned into a null result;
            // any other exception leaves Parse.
            try
            {
                if (reader.GetString() != m_strMapFileKeyword)
                {
                    Debug.LogError("Parse VoxelTerra Error!");
                    return null;
                }
                SerialiableMap map = new SerialiableMap();
                map.MapInfo = ReadMapInfo(reader);
                map.Materials = ReadMaterials(reader);
                map.dicBlockDatas = ReadBlockDatas(reader);
                map.decorations = ReadDecorations(reader);
                map.lights = ReadLights(reader);
                // Only a flag is stored for the water: true creates a new default
                // SerialiableSimpleWater, and false leaves the field null.
                map.simpleWater = reader.GetBool() ? new SerialiableSimpleWater() : null;
                return map;
            }
            catch (ArgumentException)
            {
                Debug.LogError("Parse VoxelTerra Error! The file ends too early.");
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                Debug.LogError("Parse VoxelTerra Error! The file ends too early.");
                return null;
            }
        }

        private SerialiableMapInfo ReadMapInfo(ByteArrayReader reader)
        {
            SerialiableMapInfo info = new SerialiableMapInfo();
            // Reads an int, a float, then three ints for the map size in x, y and z.
            info.BlockXNumPerChunk = reader.GetInt();
            info.BlockSizeX = reader.GetFloat();
            info.MapSizeX = reader.GetInt();
            info.MapSizeY = reader.GetInt();
            info.MapSizeZ = reader.GetInt();
            return info;
        }

        private SerialiableMaterials ReadMaterials(ByteArrayReader reader)
        {
            SerialiableMaterials materials = new SerialiableMaterials();
            materials.dicIndexTextureInfo = new Dictionary<ushort, SerialiableTextureInfo>();
            int count = reader.GetInt();
            for (int i = 0; i < count; i++)
            {
                // Each entry is a ushort key, two strings and an int index.
                ushort key = reader.GetUshort();
                SerialiableTextureInfo texture = new SerialiableTextureInfo();
                texture.jsonGuid = reader.GetString();
                texture.textureID = reader.GetString();
                texture.textureIndex = reader.GetInt();
                // If a key appears twice, the indexer keeps the later texture.
                materials.dicIndexTextureInfo[key] = texture;
            }
            return materials;
        }

        private Dictionary<Vector3i, List<SerialiableBlockData>> ReadBlockDatas(ByteArrayReader reader)
        {
            Dictionary<Vector3i, List<SerialiableBlockData>> chunks = new Dictionary<Vector3i, List<SerialiableBlockData>>();
            int chunkCount = reader.GetInt();
            for (int i = 0; i < chunkCount; i++)
            {
                // C# evaluates arguments left to right, so the three ints are taken as x, y and z.
                Vector3i chunkPos = new Vector3i(reader.GetInt(), reader.GetInt(), reader.GetInt());
                // The number of blocks per chunk comes from the file, not from BlockXNumPerChunk.
                int blockCount = reader.GetInt();
                List<SerialiableBlockData> blocks = new List<SerialiableBlockData>();
                for (int j = 0; j < blockCount; j++)
                {
                    SerialiableBlockData block = new SerialiableBlockData();
                    // For each block, the blend factors come through GetByteArray, then a float
                    // isovalue and a ushort block index.
                    block.BlendFactors = reader.GetByteArray();
                    block.Isovalue = reader.GetFloat();
                    block.BlockIndex = reader.GetUshort();
                    blocks.Add(block);
                }
                // If a chunk position appears twice, the later blocks replace the earlier ones.
                chunks[chunkPos] = blocks;
            }
            return chunks;
        }

        private SerialiableDecorations ReadDecorations(ByteArrayReader reader)
        {
            SerialiableDecorations decorations = new SerialiableDecorations();
            decorations.dicTemplates = new Dictionary<string, ushort>();
            // The template table maps each guid string to a ushort; the decoration groups that
            // follow are keyed by a ushort template id.
            int templateCount = reader.GetInt();
            for (int i = 0; i < templateCount; i++)
            {
                string guid = reader.GetString();
                decorations.dicTemplates[guid] = reader.GetUshort();
            }
            decorations.dicDecorations = new Dictionary<ushort, List<SerialiableDecorationObject>>();
            int groupCount = reader.GetInt();
            for (int i = 0; i < groupCount; i++)
            {
                ushort templateId = reader.GetUshort();
                int count = reader.GetInt();
                List<SerialiableDecorationObject> objects = new List<SerialiableDecorationObject>();
                for (int j = 0; j < count; j++)
                {
                    SerialiableDecorationObject decoration = new SerialiableDecorationObject();
                    // Each decoration is 13 floats: position, ray direction, rotation as x, y, z,
                    // w, and scale.
                    decoration.PlaceInfo = new DecPlaceInfo();
                    decoration.PlaceInfo.pos = ReadVector3(reader);
                    decoration.PlaceInfo.raycastDirection = ReadVector3(reader);
                    decoration.PlaceInfo.roate = new Quaternion(reader.GetFloat(), reader.GetFloat(), reader.GetFloat(), reader.GetFloat());
                    decoration.PlaceInfo.scale = ReadVector3(reader);
                    objects.Add(decoration);
                }
                // If a template id appears twice, the later group replaces the earlier one.
                decorations.dicDecorations[templateId] = objects;
            }
            return decorations;
        }

        private SerialiableLights ReadLights(ByteArrayReader reader)
        {
            SerialiableLights lights = new SerialiableLights();
            lights.lstPointLight = new List<SerialiablePointLight>();
            // Point lights come first and hold only common data; spot lights follow, each with
            // common data plus one float angle.
            int pointCount = reader.GetInt();
            for (int i = 0; i < pointCount; i++)
            {
                SerialiablePointLight point = new SerialiablePointLight();
                point.commonData = ReadLightCommonData(reader);
                lights.lstPointLight.Add(point);
            }
            lights.lstSpotLight = new List<SerialiableSpotLight>();
            int spotCount = reader.GetInt();
            for (int i = 0; i < spotCount; i++)
            {
                SerialiableSpotLight spot = new SerialiableSpotLight();
                spot.commonData = ReadLightCommonData(reader);
                spot.spotData = new SerialiableSpotLightData();
                spot.spotData.SpotAngle = reader.GetFloat();
                lights.lstSpotLight.Add(spot);
            }
            return lights;
        }

        private SerialiableLightCommonData ReadLightCommonData(ByteArrayReader reader)
        {
            SerialiableLightCommonData data = new SerialiableLightCommonData();
            // Common data is a name string followed by twelve floats: position, rotation, colour
            // as RGBA, range and intensity.
            data.name = reader.GetString();
            data.posX = reader.GetFloat();
            data.posY = reader.GetFloat();
            data.posZ = reader.GetFloat();
            data.rotateX = reader.GetFloat();
            data.rotateY = reader.GetFloat();
            data.rotateZ = reader.GetFloat();
            data.colorR = reader.GetFloat();
            data.colorG = reader.GetFloat();
            data.colorB = reader.GetFloat();
            data.colorA = reader.GetFloat();
            data.range = reader.GetFloat();
            data.intensity = reader.GetFloat();
            return data;
        }

        private Vector3 ReadVector3(ByteArrayReader reader)
        {
            // The components are read in x, y, z order.
            return new Vector3(reader.GetFloat(), reader.GetFloat(), reader.GetFloat());
        }
    }
}
