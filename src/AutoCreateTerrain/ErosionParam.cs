/*
 * A plain bag of erosion settings with a member-wise Clone and an Equals that compares all eight
 * values.
 */
namespace VoxelTerrainCore.AutoCreateTerrain
{
    using System;

    public class ErosionParam
    {
        public int Iterations;
        public float TerrainDurability;
        public float ErosionAmount;
        public float SedimentAmount;
        public int FluidityIterations;
        public float Ruffle;
        public float CliffOpacity;
        public float SedimentOpacity;

        public ErosionParam Clone()
        {
            return new ErosionParam { Iterations = this.Iterations, TerrainDurability = this.TerrainDurability, ErosionAmount = this.ErosionAmount, SedimentAmount = this.SedimentAmount, FluidityIterations = this.FluidityIterations, Ruffle = this.Ruffle, CliffOpacity = this.CliffOpacity, SedimentOpacity = this.SedimentOpacity };
        }

        /// <summary>
        /// Uses exact == on every field, so values differing only by rounding count as different,
        /// and a field holding NaN makes an object unequal even to its own clone.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ErosionParam)
            {
                ErosionParam param = (ErosionParam) obj;
                return ((((((this.Iterations == param.Iterations) && (this.TerrainDurability == param.TerrainDurability)) && ((this.ErosionAmount == param.ErosionAmount) && (this.SedimentAmount == param.SedimentAmount))) && ((this.FluidityIterations == param.FluidityIterations) && (this.Ruffle == param.Ruffle))) && (this.CliffOpacity == param.CliffOpacity)) && (this.SedimentOpacity == param.SedimentOpacity));
            }
            // For a null or non-ErosionParam argument this falls back to reference equality, which
            // gives false.
            return base.Equals(obj);
        }
    }
}
