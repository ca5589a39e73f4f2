// Stands in for the Ocean Toolkit add-on's OceanGrid: the mobile ocean surface and its look.
using UnityEngine;

namespace OceanToolkit
{
    public class OceanGrid : MonoBehaviour
    {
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

        public void SetSkyBoxTexture(Cubemap cubeMap)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }

        /// <summary>
        /// Brings the waves down to their smallest.
        /// </summary>
        public void OceanMinWave()
        {
            throw new System.NotImplementedException("Ocean and area water");
        }

        public void SetRelectionTypeOff()
        {
            throw new System.NotImplementedException("Ocean and area water");
        }
    }
}
