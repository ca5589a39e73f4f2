// Stands in for the ocean renderer's PlanarReflection component: the reflection settings of one water surface.
using UnityEngine;

namespace VoxelTerrainCore.Ceto
{
    public class PlanarReflection : MonoBehaviour
    {
        public int blurIterations;
        public Color reflectionTint;
        public float reflectionIntensity;
        public float reflectionDistortion;
        /// <summary>
        /// Bit mask of the layers the reflection shows.
        /// </summary>
        public int reflectionMask;
    }
}
