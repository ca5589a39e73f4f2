/*
 * The tag tree of the resource folders (textures, decorations, distance views, ...): each node has a
 * tag, the folder name it stands for, and its child nodes. TextureManager walks the Texture tree
 * over StreamingAssets/LocalTextures/ to register the local textures.
 */
using System.Collections.Generic;

namespace VoxelTerrainCore
{
    public class RepNodeData
    {
        public string strTag;
        public string strName;
        public List<RepNodeData> listChild;
    }

    public class TerrainRepNodeDataManager
    {
        private static TerrainRepNodeDataManager m_instance = null;

        public static TerrainRepNodeDataManager GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new TerrainRepNodeDataManager();
            }
            return m_instance;
        }

        /// <summary>
        /// 得到指定类型的标签树根节点
        /// </summary>
        public RepNodeData GetTagData(RepNodeType type)
        {
            throw new System.NotImplementedException("Textures and materials: the texture registry, loading textures into the ground, replacing and painting them");
        }
    }
}
