// Stands in for the ocean renderer's UnderWater component: absorption, inscatter and refraction settings.
using UnityEngine;

namespace VoxelTerrainCore.Ceto
{
    public enum UNDERWATER_MODE
    {
        /// <summary>
        /// This stub's enum has only ABOVE_ONLY, while Ceto's also has ABOVE_AND_BELOW.
        /// </summary>
        ABOVE_ONLY
    }

    public class AbsorptionModifier
    {
        public float scale;
        public float intensity;
        public Color tint;
    }

    public class InscatterModifier
    {
        public float scale;
        public float intensity;
        public INSCATTER_MODE mode;
        public Color color;
    }

    public class UnderWater : MonoBehaviour
    {
        public UNDERWATER_MODE underwaterMode;

        public float absorptionR;
        public float absorptionG;
        public float absorptionB;

        public AbsorptionModifier aboveAbsorptionModifier = new AbsorptionModifier();
        public AbsorptionModifier belowAbsorptionModifier = new AbsorptionModifier();
        public InscatterModifier aboveInscatterModifier = new InscatterModifier();
        public InscatterModifier belowInscatterModifier = new InscatterModifier();

        public float refractionIntensity;
        public float refractionDistortion;

        public Material waterTopSideMat;
        public Material waterUnderSideMat;
        public Material m_underMaterial;
    }
}
