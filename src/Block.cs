/*
 * Holds one terrain voxel's density (isoValue), its main texture index and a per-texture
 * blend-weight list stored as bytes, serialized with protobuf-net under tags 1 to 3. Editing
 * methods clamp density to [-1,1] and redistribute blend weights so they sum to about 1, then
 * raise the Dirty flag. The blend list starts with MaterialMgr.TexturePerDraw entries and only
 * grows, in whole multiples of that count. A static float buffer is shared by every block as
 * scratch space for reweighting.
 */
using ProtoBuf;
using UnityEngine;

namespace VoxelTerrainCore
{
    /// <summary>
    /// 地形的3d空间的最小单位
    /// </summary>
    [ProtoContract(SkipConstructor = false)]
    public class Block
    {
        /// <summary>
        /// Tags 1 to 3 identify fields in saved data, so renumbering them breaks reading earlier
        /// saves.
        /// </summary>
        [ProtoMember(1)]
        public float isoValue;//Block的值

        [ProtoMember(2)]
        public int m_nTextureIndex;//Block的材质纹理Index

        /// <summary>
        /// Not a protobuf member, so it is never saved; with SkipConstructor false the field
        /// initializer runs on deserialization and loaded blocks start dirty.
        /// </summary>
        public bool Dirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        private bool _isDirty = true; //是否需要进行更新

        /// <summary>
        /// Static, so changing it changes the clamp AddBlendFactor applies to every block.
        /// </summary>
        public static float BlendUpperLimit = 1.0f; //允许的最大值

        [ProtoMember(3)]
        public byte[] blendColorList;//block上刷有多个材质的混合权值

        public Block()
        {
        }

        /// <summary>
        /// An existing list keeps its length, so a block already expanded beyond TexturePerDraw is
        /// not shrunk; isoValue is stored unclamped.
        /// </summary>
        public void Init(float isoValue, int nTextureIndex)
        {
            if (nTextureIndex < 0)
            {
                Debug.LogError("nTextureIndex = " + nTextureIndex);
            }
            this.isoValue = isoValue;
            m_nTextureIndex = nTextureIndex;

            if (blendColorList == null)
            {
                var drawCount = MaterialMgr.TexturePerDraw;
                blendColorList = new byte[drawCount];
                blendColorList[0] = 1;
                for (int i = 1; i < drawCount; ++i)
                {
                    blendColorList[i] = 0;
                }
            }
            else
            {
                blendColorList[0] = 1;
                for (var i = 1; i < blendColorList.Length; ++i)
                {
                    blendColorList[i] = 0;
                }
            }
        }

        /// <summary>
        /// Copies blendFactors instead of keeping the caller's array, reusing the existing array
        /// when lengths match; CloneTo relies on this so clones share no list.
        /// </summary>
        public void Init(float isoValue, int nTextureIndex, byte[] blendFactors)
        {
            if (nTextureIndex < 0)
            {
                Debug.LogError("nTextureIndex = " + nTextureIndex);
            }
            this.isoValue = isoValue;
            m_nTextureIndex = nTextureIndex;

            if (blendColorList == null || blendColorList.Length != blendFactors.Length)
            {
                blendColorList = new byte[blendFactors.Length];
            }
            System.Array.Copy(blendFactors, blendColorList, blendColorList.Length);
        }

        /// <summary>
        /// Unlike Init, keeps the caller's array itself, so later writes to blendFactors by the
        /// caller change this block too.
        /// </summary>
        public void Update(float isoValue, int textureIndex, byte[] blendFactors)
        {
            if (textureIndex < 0)
            {
                Debug.LogError("textureIndex = " + textureIndex);
            }
            this.isoValue = isoValue;
            m_nTextureIndex = textureIndex;
            blendColorList = blendFactors;

            Dirty = true;
        }

        public void SetBlendFactors(byte[] blendFactors)
        {
            blendColorList = (byte[])blendFactors.Clone();
            _isDirty = true;
        }

        public void SetIsovalue(float IsoValue)
        {
            isoValue = IsoValue;
            AdjustIsoValue();
            _isDirty = true;
        }

        /// <summary>
        /// Example: 0.8 plus 0.5 gives 1.3, stored as 1; the texture index is replaced, not
        /// blended.
        /// </summary>
        public void AddIsovalue(float IsoValue, int nTextureIndex)
        {
            if (nTextureIndex < 0)
            {
                Debug.LogError("nTextureIndex = " + nTextureIndex);
            }
            isoValue += IsoValue;
            m_nTextureIndex = nTextureIndex;
            AdjustIsoValue();
            _isDirty = true;
        }

        /// <summary>
        /// SetBlendFactor grows this to the longest list seen; it never shrinks.
        /// </summary>
        static float[] blendColorBuffer = new float[8];//the length always should be the same longest blendColorList
        private void AdjustIsoValue()
        {
            isoValue = Mathf.Clamp(isoValue, -1, 1);
        }

        //文理混合部分---------------------------------------------------
        public void ExpandBlendColorList(int newLength)
        {
            // New trailing entries are zero, so added textures start with no weight.
            if (newLength <= blendColorList.Length)
            {
                return;
            }

            byte[] tmp = new byte[newLength];
            System.Array.Copy(blendColorList, tmp, blendColorList.Length);
            blendColorList = tmp;
        }

        /// <summary>
        /// 增加贴图的混合权重
        /// </summary>
        /// <param name="textuerIndex">贴图索引</param>
        /// <param name="strength">增加量（-1～1之间）</param>
        public void AddBlendFactor(int textuerIndex, float strength )
        {
            if (textuerIndex < 0)
            {
                Debug.LogError("nTextureIndex = " + textuerIndex);
                return;
            }

            if (textuerIndex >= blendColorList.Length)
            {
                //保证ExpandBlendColorList后的长度为MaterialMgr.TexturePerDraw的整数倍
                int multiple = Mathf.CeilToInt((float)(textuerIndex + 1) / (float)MaterialMgr.TexturePerDraw);
                // Example: with TexturePerDraw 4 and index 5, CeilToInt(6/4) is 2, so the list
                // grows to 8 entries.
                ExpandBlendColorList(multiple * MaterialMgr.TexturePerDraw);
            }

            //重新计算
            float targetWeight = Mathf.Clamp(GetBlendColor(textuerIndex) + strength, 0, BlendUpperLimit);
            SetBlendFactor(textuerIndex, targetWeight);
            _isDirty = true;
        }

        /// <summary>
        /// Example with [255,0,0,0] and target 0.5 for index 1: buffer [1,0,0,0], residue 1, no
        /// rescale, factor 0.5/1, buffer [0.5,0,0,0]; bytes become [127,127,0,0] since the byte
        /// cast truncates 127.5.
        /// </summary>
        private void SetBlendFactor(int textuerIndex, float targetWeight)
        {
            if (blendColorBuffer.Length < blendColorList.Length)
            {
                blendColorBuffer = new float[blendColorList.Length];
            }

            //重新分配所有权重值，使权重和为1.符合公式（textuerIndex）targetWeight + （others）残留权重和 = 1
            float residue = 0;
            for (int i = 0; i < blendColorList.Length; i++)
            {
                blendColorBuffer[i] = GetBlendColor(i);
                residue += blendColorBuffer[i];
            }

            //消除浮点数精度问题带来的，残留权重和接近-0的问题
            float gap = 1f - residue;
            float ep = 0.01f;
            // Only a shortfall above 0.01 rescales; e.g. residue 0.8 gives gap 0.25, so every
            // weight is multiplied by 1.25 to sum to 1.
            if (gap > ep)
            {
                gap = gap / residue;
                for (int i = 0; i < blendColorBuffer.Length; i++)
                {
                    blendColorBuffer[i] = blendColorBuffer[i] + blendColorBuffer[i] * gap;
                }
            }

            //计算可分配权重总值
            var remainResidue = 1 - targetWeight;
            var remainBuffer = 1 - blendColorBuffer[textuerIndex];
            // When the target already holds weight 1 the others are zero, so the factor becomes 0
            // instead of dividing by zero.
            var mulitpleValue = remainBuffer == 0 ? 0f: remainResidue / remainBuffer;
            for (int i = 0; i < blendColorList.Length; i++)
            {
                blendColorBuffer[i] *= mulitpleValue;
            }

            //赋值
            for (int i = 0; i < blendColorList.Length; i++)
            {
                SetBlendColor(i, blendColorBuffer[i]);
            }
            // Written last so it overrides the scaled value the loop stored for this index.
            SetBlendColor(textuerIndex, targetWeight);
        }

        /// <summary>
        /// Ties go to the lower index because the comparison is strict; an all-zero list returns 0.
        /// </summary>
        public int GetBlendMaxTextureIndex()
        {
            byte max = 0;
            int maxIndex = 0;
            for (var i = 0; i < blendColorList.Length; i++)
            {
                if (max < blendColorList[i])
                {
                    max = blendColorList[i];
                    maxIndex = i;
                }
            }
            return maxIndex;
        }

        public float GetBlendColor(int index)
        {
            if (index < 0)
            {
                Debug.LogError("index = " + index);
            }
            // Indexes past the end read as 0, matching the zeroes an expansion adds.
            if (blendColorList.Length <= index)
            {
                return 0;
            }
            return blendColorList[index] * (1.0f / 255.0f);
        }

        void SetBlendColor(int index, float value)
        {
            if (index < 0)
            {
                Debug.LogError("index = " + index);
            }
            // The cast truncates, so 0.5 is stored as 127 and reads back as about 0.498.
            blendColorList[index] = (byte)(value * 255.0f);
        }

        public void CloneTo(Block block)
        {
            block.Init(isoValue, m_nTextureIndex, blendColorList);
        }

        /// <summary>
        /// Full weight 255 on texture 0 and none elsewhere, in the byte scale GetBlendColor divides
        /// by 255.
        /// </summary>
        public static byte[] CreateDefaultBlendColorList()
        {
            var drawCount = MaterialMgr.TexturePerDraw;
            var blendColorList = new byte[drawCount];
            blendColorList[0] = 255;
            for (var i = 1; i < drawCount; ++i)
            {
                blendColorList[i] = 0;
            }
            return blendColorList;
        }
    }
}
