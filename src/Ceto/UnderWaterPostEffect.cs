/*
 * The PC camera's underwater image effect: fog below the water level and caustics, lit by the sun.
 */
using UnityEngine;

namespace VoxelTerrainCore.Ceto
{
    public class UnderWaterPostEffect : MonoBehaviour
    {
        public static UnderWaterPostEffect Instance { get; private set; }

        public bool isEnableFog;
        public bool isEnableCaustics;
        public float WaterLevel;
        public Light SunLight;

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Starts following the area waters the camera goes into and out of.
        /// </summary>
        public void AddListener()
        {
            throw new System.NotImplementedException("Ocean and area water");
        }
    }
}
