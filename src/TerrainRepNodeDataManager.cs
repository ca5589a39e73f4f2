/*
 * The tag tree of the resource folders (textures, decorations, distance views, ...): each node has a
 * tag, the folder name it stands for, and its child nodes. TextureManager walks the Texture tree
 * over StreamingAssets/LocalTextures/ to register the local textures. The trees come from
 * StreamingAssets/TerrainModulePlugin/TerrainRepNodeData.json, an object keyed by RepNodeType name:
 * {"Texture":{"strTag":..,"strName":..,"listChild":[..]}, ...}.
 */
using System.Collections.Generic;
using LitJson;
using TerrainCommon;
using TerrainFactoryPlugin;
using UnityEngine;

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

        // 各类型的标签树根节点，键为RepNodeType的名称，首次查询时从TerrainRepNodeData.json读入
        private Dictionary<string, RepNodeData> m_dicTagData;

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
            if (m_dicTagData == null)
            {
                m_dicTagData = JsonMapper.ToObject<Dictionary<string, RepNodeData>>(WWWUtils.LoadStreamingTextSync(FactoryConstants.TERRAIN_REP_NODE_NODE_DATA));
            }
            RepNodeData nodeData;
            if (!m_dicTagData.TryGetValue(type.ToString(), out nodeData))
            {
                Debug.LogError("TerrainRepNodeData has no " + type);
            }
            return nodeData;
        }
    }
}
