/*
 * Caches terrain materials made from MatInfo templates, with separate caches for the base layer,
 * add layer and far mesh. Each cached material remembers which texture index each shader channel
 * shows. GetMaterial reuses a material whose channels cover every requested index or creates one,
 * and reports where each channel's texture sits in the caller's list. Height-map materials live in
 * a list the caller passes in; references to it are kept so UpdateMaterialTexture can write a
 * newly loaded texture into every channel that shows it. Clear destroys the cached materials but
 * only forgets the height-map list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 地形材质集合：按每次绘制的贴图索引（最多MaterialMgr.TexturePerDraw张）从MatInfo模板生成并缓存材质
    /// </summary>
    public class ChunkRenderObjectMaterialSet
    {
        /// <summary>
        /// 生成的材质及其各通道(0..TexturePerDraw-1)显示的贴图索引
        /// </summary>
        private class MaterialEntry
        {
            public Material material;
            /// <summary>
            /// Holds at most TexturePerDraw entries; position k is shader channel k.
            /// </summary>
            public List<int> channelTextureIndex;
        }

        private MatInfo _matInfo;

        /// <summary>
        /// Each kind has its own cache, so a base-layer material never answers an add-layer or
        /// far-mesh request.
        /// </summary>
        private readonly List<MaterialEntry> _baseLayerMaterials = new List<MaterialEntry>();
        private readonly List<MaterialEntry> _addLayerMaterials = new List<MaterialEntry>();
        private readonly List<MaterialEntry> _farMeshMaterials = new List<MaterialEntry>();

        // 高度图最近一次更新的贴图索引列表和材质列表（HeightMapData持有），贴图加载完成时一并刷新
        private List<int> _heightMapTextureIndexList;
        /// <summary>
        /// These are the caller's own list objects, so changes the caller makes later are seen by
        /// UpdateMaterialTexture.
        /// </summary>
        private List<Material> _heightMapMaterials;

        public ChunkRenderObjectMaterialSet(MatInfo matInfo)
        {
            _matInfo = matInfo;
        }

        /// <summary>
        /// 基础层材质；mapListWithOld[k]为着色器第k通道对应textureIndexList中的位置，没有为-1
        /// </summary>
        public Material GetBaseLayerMaterial(List<int> textureIndexList, out List<int> mapListWithOld)
        {
            // changeRenderQueue comes from MatInfo for both layer kinds.
            return GetMaterial(_baseLayerMaterials, _matInfo.baseLayerTemplate, _matInfo.changeRenderQueue, textureIndexList, out mapListWithOld);
        }

        public Material GetAddLayerMaterial(List<int> textureIndexList, out List<int> mapListWithOld)
        {
            return GetMaterial(_addLayerMaterials, _matInfo.addLayerTemplate, _matInfo.changeRenderQueue, textureIndexList, out mapListWithOld);
        }

        public Material GetFarMeshMaterial(List<int> textureIndexList, out List<int> mapListWithOld)
        {
            // Far-mesh materials always keep the template's render queue.
            return GetMaterial(_farMeshMaterials, _matInfo.farMeshTemplate, false, textureIndexList, out mapListWithOld);
        }

        /// <summary>
        /// 高度图材质：第i个材质显示textureIndexList[i*4..i*4+3]（由第i张控制图混合），第一个用基础层模板，其余用叠加层模板；
        /// 补齐或去掉多余的材质，isUpdate时已有材质的贴图也重新写入
        /// </summary>
        public void UpdateHeightMapMeterial(List<int> textureIndexList, ref List<Material> mats, bool isUpdate)
        {
            _heightMapTextureIndexList = textureIndexList;
            _heightMapMaterials = mats;
            // At least one material, plus one per started group of TexturePerDraw indices. If
            // TexturePerDraw is 4, 9 indices need 3 materials, and 0 indices still need 1.
            int count = Mathf.Max(1, Mathf.CeilToInt(textureIndexList.Count / (float)MaterialMgr.TexturePerDraw));
            // Extra materials are destroyed from the end, so the ones kept still line up with
            // their index groups.
            while (mats.Count > count)
            {
                UnityEngine.Object.Destroy(mats[mats.Count - 1]);
                mats.RemoveAt(mats.Count - 1);
            }
            for (int i = 0; i < count; i++)
            {
                bool isNew = i >= mats.Count;
                if (isNew)
                {
                    // Only the first material blends over the ground with the base template; every
                    // later one uses the add template.
                    Material template = i == 0 ? _matInfo.HeightMapTemlate_Base : _matInfo.HeightMapTemlate_Add;
                    Material material = new Material(template);
                    material.name = template.name + "_" + i;
                    mats.Add(material);
                }
                else if (!isUpdate)
                {
                    // Existing materials keep their textures unless isUpdate; new ones are always
                    // filled.
                    continue;
                }
                // The last group may be short; its unfilled channels keep the template's or
                // earlier values.
                for (int k = 0; k < MaterialMgr.TexturePerDraw && i * MaterialMgr.TexturePerDraw + k < textureIndexList.Count; k++)
                {
                    SetChannelTexture(mats[i], k, MaterialMgr.Instance.GetTextureInfoByIndex(textureIndexList[i * MaterialMgr.TexturePerDraw + k]));
                }
            }
        }

        /// <summary>
        /// 贴图加载完成：写入所有显示该贴图索引的材质通道
        /// </summary>
        public void UpdateMaterialTexture(int textureIndex, TextureInfo textureInfo)
        {
            // A linear scan of every cached material; one index can appear in several materials
            // and is written to each.
            foreach (List<MaterialEntry> entries in new[] { _baseLayerMaterials, _addLayerMaterials, _farMeshMaterials })
            {
                foreach (MaterialEntry entry in entries)
                {
                    for (int k = 0; k < entry.channelTextureIndex.Count; k++)
                    {
                        if (entry.channelTextureIndex[k] == textureIndex)
                        {
                            SetChannelTexture(entry.material, k, textureInfo);
                        }
                    }
                }
            }
            // Null before the first height-map update and after Clear.
            if (_heightMapMaterials == null)
            {
                return;
            }
            for (int i = 0; i < _heightMapMaterials.Count; i++)
            {
                // Uses the same grouping as UpdateHeightMapMeterial: material i channel k shows
                // list entry i*TexturePerDraw+k.
                for (int k = 0; k < MaterialMgr.TexturePerDraw && i * MaterialMgr.TexturePerDraw + k < _heightMapTextureIndexList.Count; k++)
                {
                    if (_heightMapTextureIndexList[i * MaterialMgr.TexturePerDraw + k] == textureIndex)
                    {
                        SetChannelTexture(_heightMapMaterials[i], k, textureInfo);
                    }
                }
            }
        }

        public void Clear()
        {
            foreach (List<MaterialEntry> entries in new[] { _baseLayerMaterials, _addLayerMaterials, _farMeshMaterials })
            {
                foreach (MaterialEntry entry in entries)
                {
                    // Only cached materials are destroyed here; the height-map materials are in
                    // the caller's list and are just forgotten.
                    UnityEngine.Object.Destroy(entry.material);
                }
                entries.Clear();
            }
            _heightMapTextureIndexList = null;
            _heightMapMaterials = null;
        }

        /// <summary>
        /// 已有材质的通道包含全部所需贴图时复用它，否则按模板新建：第k通道显示textureIndexList[k]
        /// </summary>
        private Material GetMaterial(List<MaterialEntry> entries, Material template, bool changeRenderQueue, List<int> textureIndexList, out List<int> mapListWithOld)
        {
            // Reuses the first entry whose channels contain every requested index, in any order or
            // channel. An empty request matches the first cached entry.
            MaterialEntry found = entries.Find(entry => textureIndexList.TrueForAll(entry.channelTextureIndex.Contains));
            if (found == null)
            {
                found = new MaterialEntry();
                // Takes only the first TexturePerDraw requested indices as channels.
                found.channelTextureIndex = textureIndexList.GetRange(0, Mathf.Min(textureIndexList.Count, MaterialMgr.TexturePerDraw));
                found.material = new Material(template);
                found.material.name = template.name + "_" + string.Join("_", found.channelTextureIndex);
                for (int k = 0; k < found.channelTextureIndex.Count; k++)
                {
                    SetChannelTexture(found.material, k, MaterialMgr.Instance.GetTextureInfoByIndex(found.channelTextureIndex[k]));
                }
                if (changeRenderQueue)
                {
                    // Takes the next value of MatInfo's shared counter, so each new material gets
                    // a higher queue than the last.
                    found.material.renderQueue = _matInfo.NextRenderQueue++;
                }
                entries.Add(found);
            }
            mapListWithOld = new List<int>();
            // Reports, for each channel, the position of its texture in the caller's list. Request
            // [7,2] on channels [2,5,7] gives [1,-1,0,-1] with four channels.
            for (int k = 0; k < MaterialMgr.TexturePerDraw; k++)
            {
                mapListWithOld.Add(k < found.channelTextureIndex.Count ? textureIndexList.IndexOf(found.channelTextureIndex[k]) : -1);
            }
            return found.material;
        }

        /// <summary>
        /// 把贴图信息写入材质第k通道的槽位；还没有贴图信息的索引保留模板的值
        /// </summary>
        private void SetChannelTexture(Material material, int k, TextureInfo textureInfo)
        {
            // A texture with no info yet leaves every slot of that channel unchanged.
            if (textureInfo == null)
            {
                return;
            }
            if (textureInfo.diffuse != null)
            {
                // Diffuse is written only when present; the other slots are always written.
                material.SetTexture(_matInfo.textureSlots[k], textureInfo.diffuse);
            }
            // 没有法线图的贴图用默认法线，不留下该通道之前贴图的法线
            material.SetTexture(_matInfo.normalSlots[k], textureInfo.normal != null ? textureInfo.normal : MaterialMgr.Instance.defaultNormal);
            material.SetVector(_matInfo.tillingOffsets[k], new Vector4(textureInfo.tillingX, textureInfo.tillingY, textureInfo.offsetX, textureInfo.offsetY));
            material.SetFloat(_matInfo.rotations[k], textureInfo.rotation);
            material.SetColor(_matInfo.colors[k], new Color(textureInfo.colorR, textureInfo.colorG, textureInfo.colorB));
        }
    }
}
