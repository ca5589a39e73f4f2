/*
 * Converts a SerialiableMap into a VoxelMapFileData in one static pass and marks the result
 * copyFromOld. Map size, texture IDs, per-chunk block data, decoration placements grouped by
 * template GUID, and point and spot lights are copied field by field into newly created
 * containers. Private helpers copy a single light or map a template id back to its GUID. The
 * decoration and light lists are created before filling, so a null source collection yields empty
 * lists.
 */
using System.Collections.Generic;
using VoxelTerrainCore.Utils;
namespace VoxelTerrainCore
{
    /// <summary>
    /// 将老数据类型转为新的数据类型
    /// </summary>
    class VoxelMapFileDataConveter
    {
        public static VoxelMapFileData OldFileData2NewFileData(SerialiableMap oldFileData)
        {
            VoxelMapFileData fileData = new VoxelMapFileData();
            fileData.copyFromOld = true;
            fileData.normalData = new VoxelMapNormalDataNew();

            fileData.normalData.voxMapInfo = new VoxelMapInfo();
            // Only the X components of the old block count per chunk and block size are read, and
            // each goes into a single field of VoxelMapInfo.
            fileData.normalData.voxMapInfo.blockNumPerAxisInAChunk = oldFileData.MapInfo.BlockXNumPerChunk;
            fileData.normalData.voxMapInfo.blockSize = oldFileData.MapInfo.BlockSizeX;
            Vector3i newMapSize = new Vector3i(oldFileData.MapInfo.MapSizeX, oldFileData.MapInfo.MapSizeY, oldFileData.MapInfo.MapSizeZ);
            fileData.normalData.voxMapInfo.mapSize = newMapSize;

            fileData.normalData.materialInfo = new MaterialInfo();
            fileData.normalData.materialInfo.textureGuidList = new List<string>();
            fileData.normalData.materialInfo.listTextureID = new List<uint>();

            // Copies the dictionary values into a list so the loop can index them.
            List<SerialiableTextureInfo> listTextureInfo = new List<SerialiableTextureInfo>(oldFileData.Materials.dicIndexTextureInfo.Values);
            for (int i = 0; i < listTextureInfo.Count; i++)
            {
                if (fileData.normalData.materialInfo.nTextureIDType != default(MaterialInfo.TextureIDType))
                {
                    if (string.IsNullOrEmpty(listTextureInfo[i].jsonGuid))
                    {
                        fileData.normalData.materialInfo.nTextureIDType = MaterialInfo.TextureIDType.Guid;
                    }
                }
                // Textures whose textureID contains "P:" are left out, so textureGuidList can be
                // shorter than the old texture dictionary.
                if (!listTextureInfo[i].textureID.Contains("P:"))
                    fileData.normalData.materialInfo.textureGuidList.Add(listTextureInfo[i].textureID);
            }

            fileData.editModeData = new VoxelMapEditModeData();
            List<ChunkInfo> listChunkData = new List<ChunkInfo>();
            List<Vector3i> listPosChunk = new List<Vector3i>();
            // Each old chunk key is added to listPosChunk, and its blocks become one ChunkInfo at
            // the same index in listChunkData. SetChunksInfo receives these two parallel lists.
            foreach (KeyValuePair<Vector3i, List<SerialiableBlockData>> kvp in oldFileData.dicBlockDatas)
            {
                listPosChunk.Add(kvp.Key);
                ChunkInfo chunkInfo = new ChunkInfo();
                chunkInfo.blockInfos = new List<Block>();
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    Block blockInfo = new Block();
                    blockInfo.blendColorList = kvp.Value[i].BlendFactors;
                    blockInfo.isoValue = kvp.Value[i].Isovalue;
                    // The texture index is looked up through the block's BlockIndex in the old
                    // material dictionary. For example, a block with BlockIndex 3 takes
                    // dicIndexTextureInfo[3].textureIndex.
                    blockInfo.m_nTextureIndex = oldFileData.Materials.dicIndexTextureInfo[kvp.Value[i].BlockIndex].textureIndex;

                    chunkInfo.blockInfos.Add(blockInfo);
                }
                listChunkData.Add(chunkInfo);
            }
            fileData.editModeData.SetChunksInfo(listPosChunk, listChunkData);


            fileData.normalData.decoInfo = new DecorationInfo();
            fileData.normalData.decoInfo.decorationGuidList = new List<string>();
            fileData.normalData.decoInfo.templateInfoList = new List<DecorationTemplateInfo>();
            // If the old decoration dictionary is null, both decoration lists stay empty.
            if (oldFileData.decorations.dicDecorations != null)
            {
                foreach (KeyValuePair<ushort, List<SerialiableDecorationObject>> kvp in oldFileData.decorations.dicDecorations)
                {
                    // Old decorations are keyed by a ushort template id, and the GUID is recovered
                    // by searching dicTemplates. Groups without a matching template are skipped
                    // before anything is added, so entry i of decorationGuidList and entry i of
                    // templateInfoList always describe the same template.
                    string strDecGuid = GetDecorationGuid(oldFileData.decorations.dicTemplates, kvp.Key);
                    if (strDecGuid == "")
                        continue;
                    fileData.normalData.decoInfo.decorationGuidList.Add(strDecGuid);
                    DecorationTemplateInfo temInfo = new DecorationTemplateInfo();
                    temInfo.decorationPlaceInfoList = new List<DecPlaceInfo>();

                    foreach (SerialiableDecorationObject dec in kvp.Value)
                    {
                        DecPlaceInfo decPlaceInfo = new DecPlaceInfo();

                        // Vector and quaternion fields are flattened into separate floats:
                        // position, raycast direction, the four rotation quaternion components (x,
                        // y, z, w) and scale.
                        decPlaceInfo.posX = dec.PlaceInfo.pos.x;
                        decPlaceInfo.posY = dec.PlaceInfo.pos.y;
                        decPlaceInfo.posZ = dec.PlaceInfo.pos.z;
                        decPlaceInfo.directionX = dec.PlaceInfo.raycastDirection.x;
                        decPlaceInfo.directionY = dec.PlaceInfo.raycastDirection.y;
                        decPlaceInfo.directionZ = dec.PlaceInfo.raycastDirection.z;
                        decPlaceInfo.rotateX = dec.PlaceInfo.roate.x;
                        decPlaceInfo.rotateY = dec.PlaceInfo.roate.y;
                        decPlaceInfo.rotateZ = dec.PlaceInfo.roate.z;
                        decPlaceInfo.rotateW = dec.PlaceInfo.roate.w;
                        decPlaceInfo.scaleX = dec.PlaceInfo.scale.x;
                        decPlaceInfo.scaleY = dec.PlaceInfo.scale.y;
                        decPlaceInfo.scaleZ = dec.PlaceInfo.scale.z;

                        temInfo.decorationPlaceInfoList.Add(decPlaceInfo);
                    }
                    fileData.normalData.decoInfo.templateInfoList.Add(temInfo);
                }
            }

            fileData.normalData.lightInfo = new LightInfo();
            fileData.normalData.lightInfo.pointLightList = new List<PointLightInfo>();
            fileData.normalData.lightInfo.spotLightList = new List<SpotLightInfo>();
            // Each light list is null-checked on its own, so a map can carry point lights without
            // spot lights or the reverse.
            if (oldFileData.lights.lstPointLight != null)
            {
                foreach (SerialiablePointLight point in oldFileData.lights.lstPointLight)
                {
                    PointLightInfo newPoint = new PointLightInfo();
                    // The helper fills the already-created newPoint in place before it is added.
                    OldPointInfo2NewPointInfo(point, newPoint);
                    fileData.normalData.lightInfo.pointLightList.Add(newPoint);
                }
            }
            if (oldFileData.lights.lstSpotLight != null)
            {
                foreach (SerialiableSpotLight spotLight in oldFileData.lights.lstSpotLight)
                {
                    SpotLightInfo newSpot = new SpotLightInfo();
                    OldSpotLightInfo2NewSpotLightInfo(spotLight, newSpot);
                    fileData.normalData.lightInfo.spotLightList.Add(newSpot);
                }
            }

            fileData.normalData.simpleWaterInfo = new SimpleWaterInfo();
            OldSimpleWater2NewSimpleWater(oldFileData.simpleWater, fileData.normalData.simpleWaterInfo);
           

            return fileData;
        }
            

        /// <summary>
        /// Copies every commonData field (name, position, three rotation components, RGBA color,
        /// range and intensity) onto the new point light.
        /// </summary>
        private static void OldPointInfo2NewPointInfo(SerialiablePointLight oldPoint, PointLightInfo newPoint)
        {
            newPoint.name = oldPoint.commonData.name;
            newPoint.posX = oldPoint.commonData.posX;
            newPoint.posY = oldPoint.commonData.posY;
            newPoint.posZ = oldPoint.commonData.posZ;
            newPoint.rotateX = oldPoint.commonData.rotateX;
            newPoint.rotateY = oldPoint.commonData.rotateY;
            newPoint.rotateZ = oldPoint.commonData.rotateZ;
            newPoint.colorR = oldPoint.commonData.colorR;
            newPoint.colorG = oldPoint.commonData.colorG;
            newPoint.colorB = oldPoint.commonData.colorB;
            newPoint.colorA = oldPoint.commonData.colorA;
            newPoint.range = oldPoint.commonData.range;
            newPoint.intensity = oldPoint.commonData.intensity;
        }
        /// <summary>
        /// Copies the same commonData fields as the point light helper, then adds SpotAngle from
        /// the separate spotData block.
        /// </summary>
        private static void OldSpotLightInfo2NewSpotLightInfo(SerialiableSpotLight oldSpotLight, SpotLightInfo newSpotLight)
        {
            newSpotLight.name = oldSpotLight.commonData.name;
            newSpotLight.posX = oldSpotLight.commonData.posX;
            newSpotLight.posY = oldSpotLight.commonData.posY;
            newSpotLight.posZ = oldSpotLight.commonData.posZ;
            newSpotLight.rotateX = oldSpotLight.commonData.rotateX;
            newSpotLight.rotateY = oldSpotLight.commonData.rotateY;
            newSpotLight.rotateZ = oldSpotLight.commonData.rotateZ;
            newSpotLight.colorR = oldSpotLight.commonData.colorR;
            newSpotLight.colorG = oldSpotLight.commonData.colorG;
            newSpotLight.colorB = oldSpotLight.commonData.colorB;
            newSpotLight.colorA = oldSpotLight.commonData.colorA;
            newSpotLight.range = oldSpotLight.commonData.range;
            newSpotLight.intensity = oldSpotLight.commonData.intensity;
            newSpotLight.SpotAngle = oldSpotLight.spotData.SpotAngle;
        }
        private static void OldSimpleWater2NewSimpleWater(SerialiableSimpleWater oldSimpleWater, SimpleWaterInfo newSimpleWater)
        {
           
        }
        /// <summary>
        /// Does a linear scan over the template map by value and returns the first key whose id
        /// matches. It returns an empty string when no template has the id, and the caller then
        /// drops that decoration group. The scan runs once per decoration group, so its cost grows
        /// with the number of templates.
        /// </summary>
        private static string GetDecorationGuid(Dictionary<string, ushort> dicTemplates, ushort id)
        {
            foreach (KeyValuePair<string, ushort> kvp in dicTemplates)
            {
                if (kvp.Value == id)
                {
                    return kvp.Key;
                }
            }
            return "";
        }
    }
}
