// Stands in for the ocean renderer's Ocean component: the water surface's colours, wind, level and sun.
using UnityEngine;

namespace VoxelTerrainCore.Ceto
{
    public class Ocean : MonoBehaviour
    {
        public Color defaultSkyColor;
        public Color defaultOceanColor;
        public float windDir;
        public float specularRoughness;
        public float specularIntensity;
        public float foamIntensity;
        public float level;

        public bool isEnableFog;
        public bool isEnableCaustics;

        public GameObject m_sun;

        public OceanGridBase Grid { get; set; }

        public UnderWater UnderWater { get; set; }

        public void ChangeOceanLevel(float level)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }
    }
}
