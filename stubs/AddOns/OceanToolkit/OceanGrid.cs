// Stands in for the Ocean Toolkit add-on's OceanGrid: the mobile ocean surface and its look.
using UnityEngine;

namespace OceanToolkit
{
    public class OceanGrid : MonoBehaviour
    {
        /// <summary>
        /// How the surface reflects: the shader's _REFL_OFF, _REFL_SSR and _REFL_SKY_ONLY.
        /// </summary>
        public enum ReflectionType
        {
            Off,
            SSR,
            SkyOnly
        }

        public float Level;
        public float WindAngle;
        public float SpecularIntensity;
        public float SpecularRoughness;
        public float FoamFalloff;
        public float FoamStrength;
        public float RelectionStrength;
        public float RelectionNormalOffset;

        public Color skyColor;
        public Color reflectionColor;
        public Color DeepWaterColor;
        public Color FogColor;
        public float FogEnd;
        public float FogDensity;

        public bool isEnableFog;
        public bool isEnableCaustics;

        public Light SunLight;

        /// <summary>
        /// The sky the surface reflects.
        /// </summary>
        public Cubemap SkyBox;

        /// <summary>
        /// Height of the waves: 1 as authored, 0 for a still surface.
        /// </summary>
        public float WaveScale = 1f;

        public ReflectionType Reflection = ReflectionType.SkyOnly;

        public void SetSkyBoxTexture(Cubemap cubeMap)
        {
            SkyBox = cubeMap;
        }

        /// <summary>
        /// Brings the waves down to their smallest.
        /// </summary>
        public void OceanMinWave()
        {
            WaveScale = 0f;
        }

        public void SetRelectionTypeOff()
        {
            Reflection = ReflectionType.Off;
        }
    }
}
