/*
 * The PC camera's underwater image effect: fog below the water level and caustics, lit by the sun.
 * While listening, it takes the level and fog of the area water the camera goes into, and the
 * ocean's level when the camera comes out.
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

        void OnDestroy()
        {
            RemoveListener();
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Starts following the area waters the camera goes into and out of.
        /// </summary>
        public void AddListener()
        {
            RemoveListener();
            AreaWaterManager._Instance._CameraIntoAreaWaterEvent += OnCameraIntoAreaWater;
            AreaWaterManager._Instance._CameraOutAreaWaterEvent += OnCameraOutAreaWater;
        }

        private void RemoveListener()
        {
            AreaWaterManager._Instance._CameraIntoAreaWaterEvent -= OnCameraIntoAreaWater;
            AreaWaterManager._Instance._CameraOutAreaWaterEvent -= OnCameraOutAreaWater;
        }

        private void OnCameraIntoAreaWater(AreaWater areaWater)
        {
            WaterLevel = areaWater.WaterLevel;
            isEnableFog = areaWater.isWaterPostEffect;
        }

        private void OnCameraOutAreaWater()
        {
            Ocean ocean = CetoWaterMannager.Instance != null ? CetoWaterMannager.Instance.oceanInstance : null;
            if (ocean != null)
            {
                WaterLevel = ocean.level;
                isEnableFog = ocean.isEnableFog;
            }
        }
    }
}
