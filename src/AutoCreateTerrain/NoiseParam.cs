/*
 * A plain bag of noise settings with a member-wise Clone and a field-by-field Equals.
 */
namespace VoxelTerrainCore.AutoCreateTerrain
{
    using System;

    public class NoiseParam
    {
        public float Bias;
        public int Seed;
        public float Size;
        public float Detail;
        public float Intensity;

        public NoiseParam Clone()
        {
            return new NoiseParam { Bias = this.Bias, Seed = this.Seed, Size = this.Size, Detail = this.Detail, Intensity = this.Intensity };
        }

        /// <summary>
        /// Exact == on all five fields; a NaN field never matches. A null or non-NoiseParam
        /// argument falls back to reference equality, giving false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is NoiseParam)
            {
                NoiseParam param = (NoiseParam) obj;
                return ((((this.Bias == param.Bias) && (this.Seed == param.Seed)) && ((this.Size == param.Size) && (this.Detail == param.Detail))) && (this.Intensity == param.Intensity));
            }
            return base.Equals(obj);
        }
    }
}
