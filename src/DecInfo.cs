/*
 * Plain data record for one decoration entry, holding its name, identifiers, type and whether it
 * comes from local files.
 */
using UnityEngine;

namespace VoxelTerrainCore
{
    public class DecInfo
    {
        public string name;
        public string guid;
        public string jsonGuid;
        public string type;
        public bool isLocal;
        public string logoPath; //本地资源的logo路径
    }
}
