/*
 * Plain data holder for a decoration entry: ids, name, type, a texture, a logo path and tags.
 * isSubmit starts as true.
 */
using UnityEngine;

namespace VoxelTerrainCore
{
    public class DecData {
        public bool isSubmit = true;
        public string jsonGuid;
        public string guid;
        public string specular_guid;
        public string normal_guid;
        public string name;
        public string type;
        public Texture2D texuture;
        public string logoPath;
        public string strTag;
        public bool isLocal;
        public string resTag;
    }
}
