/*
 * A plain bag of shoreline settings (intensity, beach level and size, ridge limits, terrain
 * height) with a member-wise Clone and field-by-field Equals.
 */
namespace VoxelTerrainCore.AutoCreateTerrain
{
    using System;

    public class ShoreParam
    {
        public float Intensity;
        public float BeachLevel;
        public float BeachSize;
        public float RidgeMinGlobal;
        public float RidgeMaxGlobal;
        public float TerrainHeight;

        public ShoreParam Clone()
        {
            return new ShoreParam { Intensity = this.Intensity, BeachLevel = this.BeachLevel, BeachSize = this.BeachSize, RidgeMinGlobal = this.RidgeMinGlobal, RidgeMaxGlobal = this.RidgeMaxGlobal, TerrainHeight = this.TerrainHeight };
        }

        /// <summary>
        /// Exact == on all six fields, so a NaN field never matches; a null or other-typed argument
        /// falls back to reference equality and gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ShoreParam)
            {
                ShoreParam param = (ShoreParam) obj;
                return ((((this.Intensity == param.Intensity) && (this.BeachLevel == param.BeachLevel)) && ((this.BeachSize == param.BeachSize) && (this.RidgeMinGlobal == param.RidgeMinGlobal))) && ((this.RidgeMaxGlobal == param.RidgeMaxGlobal) && (this.TerrainHeight == param.TerrainHeight)));
            }
            return base.Equals(obj);
        }
    }
}
