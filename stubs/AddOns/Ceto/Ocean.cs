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
        /// <summary>
        /// The height of the water surface, in world units.
        /// </summary>
        public float level;

        public bool isEnableFog;
        public bool isEnableCaustics;

        public GameObject m_sun;

        /// <summary>
        /// The shore mask laid over the surface (height, foam and clip; see AddAutoShoreMask).
        /// </summary>
        public Texture2D shoreMask;

        /// <summary>
        /// The grid component on the ocean's object.
        /// </summary>
        public OceanGridBase Grid { get { return GetComponent<OceanGridBase>(); } }

        /// <summary>
        /// The underwater component on the ocean's object.
        /// </summary>
        public UnderWater UnderWater { get { return GetComponent<UnderWater>(); } }

        public void ChangeOceanLevel(float level)
        {
            this.level = level;
        }
    }
}
