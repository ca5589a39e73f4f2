/*
 * Protobuf contract listing a material's texture GUIDs, blend data, texture IDs and repeat data
 * under members 1 to 4. nTextureIDType has no ProtoMember, so it is not serialized.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace VoxelTerrainCore
{
    [ProtoContract]
    public class MaterialInfo
    {
        [ProtoMember(1)]
        public List<string> textureGuidList;
        [ProtoMember(2)]
        public List<BlendTextureData> listBlendTextureData;

        [ProtoMember(3)]
        public List<uint> listTextureID;

        [ProtoMember(4)]
        public List<RepeatTextureData> listRepeatTextureData;


        public TextureIDType nTextureIDType = TextureIDType.TextureID;
        public enum TextureIDType
        {
            Guid,
            JsonGuid,
            TextureID,
        }

    }
}
