/*
 * The manager of the PC water surfaces, a component of the prefab "CetoWaterSystem". It creates the
 * ocean and the area waters' water objects, holds the ocean and the water the camera is in, and
 * sets the reflection, displacement, Fourier size and grid count of the ocean and of the area
 * waters to come.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore.Ceto
{
    public class CetoWaterMannager : MonoBehaviour
    {
        public static CetoWaterMannager Instance { get; private set; }

        /// <summary>
        /// The ocean, or null while no ocean is shown.
        /// </summary>
        public Ocean oceanInstance;

        /// <summary>
        /// The water the camera is in: an area water's Ocean, the ocean, or null.
        /// </summary>
        public Ocean waterInstance;

        /// <summary>
        /// 新建水面的初始参数，未设置的保持组件默认值
        /// </summary>
        private class InitParams
        {
            public int? reflectionMask;
            public bool? disableDisplacements;
            public FOURIER_SIZE? fourierSize;
            public int? numberOfGrids;

            public void ApplyTo(GameObject water)
            {
                if (reflectionMask.HasValue)
                {
                    water.GetComponent<PlanarReflection>().reflectionMask = reflectionMask.Value;
                }
                WaveSpectrum waveSpectrum = water.GetComponent<WaveSpectrum>();
                if (disableDisplacements.HasValue)
                {
                    waveSpectrum.disableDisplacements = disableDisplacements.Value;
                }
                if (fourierSize.HasValue)
                {
                    waveSpectrum.fourierSize = fourierSize.Value;
                }
                if (numberOfGrids.HasValue)
                {
                    waveSpectrum.numberOfGrids = numberOfGrids.Value;
                }
            }
        }

        private readonly InitParams _waterParams = new InitParams();
        private readonly InitParams _oceanParams = new InitParams();

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Creates the water object of areaWater at its first call, updates it at later ones, and
        /// returns it; areaWater._obj is that object.
        /// </summary>
        public GameObject CreateAndUpdateACetoWater(AreaWater areaWater, Vector3i createPos)
        {
            if (areaWater._obj == null)
            {
                areaWater._obj = CreateWaterObject("AreaWater: " + createPos, _waterParams);
                areaWater.InitComponent();
            }
            Ocean water = areaWater._obj.GetComponent<Ocean>();
            water.level = areaWater.WaterLevel;
            (water.Grid as ProjectedGrid).UpdateWaterMeshes(areaWater.ConnectArea);
            return areaWater._obj;
        }

        /// <summary>
        /// Creates the ocean's object and makes its Ocean oceanInstance.
        /// </summary>
        public GameObject CreateAOcean()
        {
            GameObject ocean = CreateWaterObject("Ocean", _oceanParams);
            oceanInstance = ocean.GetComponent<Ocean>();
            if (waterInstance == null)
            {
                waterInstance = oceanInstance;
            }
            return ocean;
        }

        private GameObject CreateWaterObject(string name, InitParams initParams)
        {
            GameObject water = new GameObject(name);
            water.transform.SetParent(transform, false);
            water.AddComponent<Ocean>();
            water.AddComponent<ProjectedGrid>();
            water.AddComponent<WaveSpectrum>();
            water.AddComponent<PlanarReflection>();
            water.AddComponent<UnderWater>();
            initParams.ApplyTo(water);
            return water;
        }

        private static int GetReflectionMask(HashSet<TerrainLayer> layers)
        {
            int mask = 0;
            foreach (var ele in layers)
            {
                mask |= LayerManager.Instance.GetMask(ele);
            }
            return mask;
        }

        #region 区域水的初始参数
        public void InitACetoWaterLayerMask(HashSet<TerrainLayer> waterLayers)
        {
            _waterParams.reflectionMask = GetReflectionMask(waterLayers);
        }

        public void InitACetoWaterDisplacements(bool disableDisplacement)
        {
            _waterParams.disableDisplacements = disableDisplacement;
        }

        public void InitACetoWaterFourierSize(FOURIER_SIZE fourierSize)
        {
            _waterParams.fourierSize = fourierSize;
        }

        public void InitAreaWaterNumberOfGrids(int numberOfGrids)
        {
            _waterParams.numberOfGrids = numberOfGrids;
        }
        #endregion

        #region 海洋的初始参数
        public void InitACetoOceanLayerMask(HashSet<TerrainLayer> oceanLayers)
        {
            _oceanParams.reflectionMask = GetReflectionMask(oceanLayers);
        }

        public void InitACetoOceanDisplacements(bool disableDisplacement)
        {
            _oceanParams.disableDisplacements = disableDisplacement;
        }

        public void InitACetoOceanFourierSize(FOURIER_SIZE fourierSize)
        {
            _oceanParams.fourierSize = fourierSize;
        }

        public void InitACetoOceanNumberOfGrids(int numberOfGrids)
        {
            _oceanParams.numberOfGrids = numberOfGrids;
        }
        #endregion

        #region 海洋参数
        public void SetOceanNumberOfGrids(int numberOfGrids)
        {
            oceanInstance.GetComponent<WaveSpectrum>().numberOfGrids = numberOfGrids;
        }

        public void SetOceanDisplacements(bool disableDisplacement)
        {
            oceanInstance.GetComponent<WaveSpectrum>().disableDisplacements = disableDisplacement;
        }

        public void SetOceanFourierSize(FOURIER_SIZE fourierSize)
        {
            oceanInstance.GetComponent<WaveSpectrum>().fourierSize = fourierSize;
        }

        public void SetOceanReflectionLayerMask(HashSet<TerrainLayer> oceanLayers)
        {
            oceanInstance.GetComponent<PlanarReflection>().reflectionMask = GetReflectionMask(oceanLayers);
        }
        #endregion
    }
}
