// Stands in for the Ocean Toolkit add-on's CausticsImageEffect: the mobile camera's underwater fog and caustics.
using UnityEngine;

namespace OceanToolkit
{
    public class CausticsImageEffect : MonoBehaviour
    {
        public Material CausticsMaterial;
        public Light SunLight;

        public float WaterLevel;
        public Color FogColor;
        public float FogEnd;
        public float FogDensity;

        public float CausticSacle;
        public float CausticStrength;
        public float CauseticDepth;

        public bool isEnableFog;
        public bool isEnableCaustics;

        /// <summary>
        /// In this stub the values are only stored: nothing here draws the fog or the caustics.
        /// </summary>
        public void SetParams(float waterLevel, Color fogColor, float fogEnd, bool enableCaustics, bool enableFog)
        {
            WaterLevel = waterLevel;
            FogColor = fogColor;
            FogEnd = fogEnd;
            isEnableCaustics = enableCaustics;
            isEnableFog = enableFog;
        }
    }
}
