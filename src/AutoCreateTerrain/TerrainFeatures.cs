/*
 * Describes one terrain-feature rule: an elevation range, two ratio ranges (the first shown as a
 * slope by multiplying by 90), noise settings, a render type, and index lists naming the textures
 * and decorations it uses. TextureParamsIndexList and TextureProportionValueList are parallel: the
 * add and delete methods keep them the same length with matching positions. DeleteTextureParams
 * also renumbers the remaining indices after one texture entry is removed. Clone copies the lists
 * but shares the noise texture map.
 */
namespace VoxelTerrainCore.AutoCreateTerrain
{
    using System.Collections.Generic;
    using UnityEngine;

    public class TerrainFeatures
    {
        public string Name;
        public float MinElevation;
        public float MaxElevation;
        public float MinRatio1;
        public float MaxRatio1;
        public float MinRatio2;
        public float MaxRatio2;
        public string NoiseName;
        public int Octave;
        public float Persistence;
        public TextureRenderType TerrainFeatType;
        /// <summary>
        /// Each position here pairs with the same position in TextureProportionValueList.
        /// </summary>
        public List<int> TextureParamsIndexList;
        public List<int> DecorationParamsIndexList;
        public List<float> TextureProportionValueList;
        /// <summary>
        /// Not set by the constructor, so it stays null until assigned; Clone shares the same
        /// dictionary rather than copying it.
        /// </summary>
        public Dictionary<string, Texture2D> noiseNameTexture2DMap;
        public const int MAX_NAME_LENGTH = 10;
        /// <summary>
        /// Matches from zero up to MAX_NAME_LENGTH (10) characters with no whitespace, the empty
        /// name included.
        /// </summary>
        public const string NAME_PATTERN = "^[^\\s]{0,10}$";

        public TerrainFeatures(string name, float minElevation, float maxElevation, float minRatio1, float maxRatio1, float minRatio2, float maxRatio2, string noiseName = null, float persistence = 0.5f, int octave = 1, TextureRenderType terrainFeatType = TextureRenderType.RandomDistribute)
        {
            this.Name = name;
            this.MinElevation = minElevation;
            this.MaxElevation = maxElevation;
            this.MinRatio1 = minRatio1;
            this.MaxRatio1 = maxRatio1;
            this.MinRatio2 = minRatio2;
            this.MaxRatio2 = maxRatio2;
            this.NoiseName = noiseName;
            this.Persistence = persistence;
            this.Octave = octave;
            this.TerrainFeatType = terrainFeatType;
            this.TextureParamsIndexList = new List<int>();
            this.DecorationParamsIndexList = new List<int>();
            this.TextureProportionValueList = new List<float>();
        }

        public override string ToString()
        {
            // The slope row shows MinSlope and MaxSlope, i.e. MinRatio1 and MaxRatio1 times 90
            // (0.5 prints as 45), while the third row prints MinRatio2 and MaxRatio2 unscaled.
            string str = this.Name + "\n海拔（单位：米）：" + this.MinElevation.ToString("0.##") + " ~ " + this.MaxElevation.ToString("0.##");
            str = str + "\n坡度（单位：度）：" + this.MinSlope.ToString("0.######") + " ~ " + this.MaxSlope.ToString("0.######");
            return (str + "\n凹凸程度：" + this.MinRatio2.ToString("0.######") + " ~ " + this.MaxRatio2.ToString("0.######"));
        }

        /// <summary>
        /// Adds a proportion of 0 at the same position so the two parallel lists stay aligned.
        /// </summary>
        public void AddNewIndexToTexParamsIndexList(int texParamIndex)
        {
            this.TextureParamsIndexList.Add(texParamIndex);
            this.TextureProportionValueList.Add(0f);
        }

        public TerrainFeatures Clone()
        {
            // The three lists are copied so edits to the clone leave the original alone;
            // noiseNameTexture2DMap is shared.
            TerrainFeatures clone = new TerrainFeatures(this.Name, this.MinElevation, this.MaxElevation, this.MinRatio1, this.MaxRatio1, this.MinRatio2, this.MaxRatio2, this.NoiseName, this.Persistence, this.Octave, this.TerrainFeatType);
            clone.TextureParamsIndexList = new List<int>(this.TextureParamsIndexList);
            clone.DecorationParamsIndexList = new List<int>(this.DecorationParamsIndexList);
            clone.TextureProportionValueList = new List<float>(this.TextureProportionValueList);
            clone.noiseNameTexture2DMap = this.noiseNameTexture2DMap;
            return clone;
        }

        public void DeleteIndexFromTexParamsIndexList(int texParamIndex)
        {
            // Only the first occurrence is removed, and from both lists at the same position; an
            // index not in the list changes nothing.
            int index = this.TextureParamsIndexList.FindIndex(item => item == texParamIndex);
            if (index != -1)
            {
                this.TextureParamsIndexList.RemoveAt(index);
                this.TextureProportionValueList.RemoveAt(index);
            }
        }

        /// <summary>
        /// After removing the entry, every stored index above the deleted one drops by one to
        /// follow the shifted list. Example: [0, 2, 3] with 2 deleted becomes [0, 3], then [0, 2].
        /// DecorationParamsIndexList is not touched.
        /// </summary>
        public void DeleteTextureParams(int textureParamsIndex)
        {
            this.DeleteIndexFromTexParamsIndexList(textureParamsIndex);
            for (int i = 0; i < this.TextureParamsIndexList.Count; i++)
            {
                if (this.TextureParamsIndexList[i] > textureParamsIndex)
                {
                    List<int> list1 = this.TextureParamsIndexList;
                    int index = i;
                    list1[index] -= 1;
                }
            }
        }

        /// <summary>
        /// Turns the ratio into degrees: a ratio of 1 gives 90, 0.25 gives 22.5.
        /// </summary>
        public float MaxSlope
        {
            get
            {
                return (this.MaxRatio1 * 90f);
            }
        }

        public float MinSlope
        {
            get
            {
                return (this.MinRatio1 * 90f);
            }
        }
    }
}
