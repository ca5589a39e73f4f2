/*
 * Holds one terrain biome's settings: the longitude/latitude regions it covers, its
 * terrain-feature rules, texture and decoration parameter lists, and optional curve, noise,
 * erosion and shore settings, each paired with its own active flag. The copy constructor and Clone
 * give a deep copy, so edits to a copy never reach the source's lists or setting objects.
 * IsContainsGPUDec lets callers check whether any decoration is flagged for the GPU.
 */
namespace VoxelTerrainCore.AutoCreateTerrain
{
    using System.Collections.Generic;

    /// <summary>
    /// A longitude/latitude rectangle; the constructor stores the four bounds as given and does not
    /// check that each minimum is below its maximum.
    /// </summary>
    public class Region
    {
        public float MinLongitude;
        public float MaxLongitude;
        public float MinLatitude;
        public float MaxLatitude;

        public Region(float minLongitude, float maxLongitude, float minLatitude, float maxLatitude)
        {
            this.MinLongitude = minLongitude;
            this.MaxLongitude = maxLongitude;
            this.MinLatitude = minLatitude;
            this.MaxLatitude = maxLatitude;
        }

        /// <summary>
        /// All four fields are floats, so the returned Region shares nothing with this one.
        /// </summary>
        public Region Clone()
        {
            return new Region(this.MinLongitude, this.MaxLongitude, this.MinLatitude, this.MaxLatitude);
        }
    }

    public class Biome
    {
        public string BiomeName;
        /// <summary>
        /// The lists start empty rather than null; the copy constructor replaces each with a new
        /// list of cloned elements.
        /// </summary>
        public List<Region> RegionList = new List<Region>();
        public List<TerrainFeatures> TerrainFeaturesList = new List<TerrainFeatures>();
        public List<TextureParams> TextureParamsList = new List<TextureParams>();
        public List<DecorationParams> DecorationParamsList = new List<DecorationParams>();
        public CurveData Curve;
        /// <summary>
        /// Each Is*Active flag is kept apart from its setting object, so a setting can be present
        /// but switched off; copies keep both.
        /// </summary>
        public bool IsCurveActive;
        public NoiseParam NoiseParam;
        public bool IsNoiseActive;
        public ErosionParam ErosionParam;
        public bool IsErosionActive;
        public ShoreParam ShoreParam;
        public bool IsShoreActive;

        public Biome(string biomeName)
        {
            this.BiomeName = biomeName;
        }

        /// <summary>
        /// Every list becomes a new list of cloned elements, and each optional setting is cloned
        /// only when it is non-null, so a null setting stays null. A null source, a null source
        /// list or a null list element throws NullReferenceException.
        /// </summary>
        public Biome(Biome biome)
        {
            this.BiomeName = biome.BiomeName;
            this.RegionList = biome.RegionList.ConvertAll<Region>(delegate (Region value) {
                return value.Clone();
            });
            this.TerrainFeaturesList = biome.TerrainFeaturesList.ConvertAll<TerrainFeatures>(delegate (TerrainFeatures value) {
                return value.Clone();
            });
            this.TextureParamsList = biome.TextureParamsList.ConvertAll<TextureParams>(delegate (TextureParams value) {
                return value.Clone();
            });
            this.DecorationParamsList = biome.DecorationParamsList.ConvertAll<DecorationParams>(delegate (DecorationParams value) {
                return value.Clone();
            });
            this.Curve = (biome.Curve != null) ? biome.Curve.Clone() : null;
            this.IsCurveActive = biome.IsCurveActive;
            this.NoiseParam = (biome.NoiseParam != null) ? biome.NoiseParam.Clone() : null;
            this.IsNoiseActive = biome.IsNoiseActive;
            this.ErosionParam = (biome.ErosionParam != null) ? biome.ErosionParam.Clone() : null;
            this.IsErosionActive = biome.IsErosionActive;
            this.ShoreParam = (biome.ShoreParam != null) ? biome.ShoreParam.Clone() : null;
            this.IsShoreActive = biome.IsShoreActive;
        }

        public Biome Clone()
        {
            return new Biome(this);
        }

        /// <summary>
        /// Stops at the first decoration with isGPU set; an empty list gives false.
        /// </summary>
        public bool IsContainsGPUDec()
        {
            bool flag = false;
            foreach (DecorationParams params2 in this.DecorationParamsList)
            {
                if (params2.isGPU)
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }
    }
}
