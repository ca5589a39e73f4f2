// Stands in for the ocean renderer's WaveSpectrum component: the wave settings of one water surface.
using UnityEngine;

namespace VoxelTerrainCore.Ceto
{
    public class WaveSpectrum : MonoBehaviour
    {
        public float foamAmount;
        public float windSpeed;
        public float waveAge;
        public float gridScale;
        public bool disableDisplacements;
        public FOURIER_SIZE fourierSize;
        public int numberOfGrids;
    }
}
