/*
 * Holds a map's height-map data and packs it for saving. CollectFileData captures fresh normal
 * data and appends it to a shared writer behind a length prefix. Control-map textures travel
 * separately as PNG entries named by their list index. GetControlMapTextureData and
 * ReadControlMapTexture both index into normalData's texture list, so normalData must be set and
 * the list must already have that slot.
 */
using System.Collections.Generic;
using UnityEngine;
using VoxelTerrainCore.Utils;

namespace VoxelTerrainCore
{
    public class HeightMapFileData
    {
        static readonly string m_heightMapFileVersion = "1.0";
        public static readonly string m_heightMapEnd = "_heightMap.png";
        public static readonly string m_controlMapEnd = "_controlMap.png";
        public HeightMapNormalData normalData;

        public List<string> GetDependGuids()
        {
            if (normalData != null)
            {
                return normalData.GetDependGuids();
            }
            return null;
        }

        public ZipUtils.ZipEntryData GetControlMapTextureData(int index)
        {
            // The entry name is the index followed by the suffix; for example, index 3 gives
            // "3_controlMap.png".
            byte[] bytes = normalData.heightMapInfo.lstControlMapTexture[index].EncodeToPNG();
            var builder = new ByteArrayWriter();
            builder.Append(bytes, true);
            ZipUtils.ZipEntryData entry = new ZipUtils.ZipEntryData()
            {
                entryName = index + m_controlMapEnd,
                ms = builder.GetMemoryStream()
            };

            return entry;
        }


        public void CollectFileData(ByteArrayWriter byteArrayBuilder)
        {
            normalData = new HeightMapNormalData();
            normalData.CollectNormalData();

            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(byteArrayBuilder.GetMemoryStreamWithoutReset());
            // A zero placeholder is written first and patched after serialization. The patched
            // value is the stream's end position: starting at 0 with 96 bytes of normal data, it
            // is 100, which includes the 4-byte prefix.
            int pos = (int)writer.Seek(0, System.IO.SeekOrigin.Current);
            int dataLength = 0;
            writer.Write(dataLength);
            normalData.SerializeNormalData(ref writer);
            dataLength = (int)writer.Seek(0, System.IO.SeekOrigin.End);
            writer.Seek(pos, System.IO.SeekOrigin.Begin);
            writer.Write(dataLength);
            // Seeking back to the end makes later writes append after this block instead of
            // overwriting it.
            writer.Seek(0, System.IO.SeekOrigin.End);
        }

        public void ReadControlMapTexture(int index, ByteArrayReader builder)
        {
            // LoadImage replaces the 0x0 size; the last constructor argument makes the texture
            // linear rather than sRGB.
            Texture2D texture = new Texture2D(0, 0, TextureFormat.ARGB32, false, true);
            texture.LoadImage(builder.GetByteArray());
            normalData.heightMapInfo.lstControlMapTexture[index] = texture;
        }
    }

}
