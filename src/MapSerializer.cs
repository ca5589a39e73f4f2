using System.IO;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 旧格式地图文件（.VoxelTerra）的解析
    /// </summary>
    public class MapSerializer
    {
        public SerialiableMap Parse(Stream stream)
        {
            throw new System.NotImplementedException("Save and load on disk: map zip and config for both kinds, edit and play mode, the legacy format");
        }
    }
}
