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

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Creates the water object of areaWater at its first call, updates it at later ones, and
        /// returns it; areaWater._obj is that object.
        /// </summary>
        public GameObject CreateAndUpdateACetoWater(AreaWater areaWater, Vector3i createPos)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }

        /// <summary>
        /// Creates the ocean's object and makes its Ocean oceanInstance.
        /// </summary>
        public GameObject CreateAOcean()
        {
            throw new System.NotImplementedException("Ocean and area water");
        }

        #region 区域水的初始参数
        public void InitACetoWaterLayerMask(HashSet<TerrainLayer> waterLayers)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }

        public void InitACetoWaterDisplacements(bool disableDisplacement)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }

        public void InitACetoWaterFourierSize(FOURIER_SIZE fourierSize)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }

        public void InitAreaWaterNumberOfGrids(int numberOfGrids)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }
        #endregion

        #region 海洋的初始参数
        public void InitACetoOceanLayerMask(HashSet<TerrainLayer> oceanLayers)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }

        public void InitACetoOceanDisplacements(bool disableDisplacement)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }

        public void InitACetoOceanFourierSize(FOURIER_SIZE fourierSize)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }

        public void InitACetoOceanNumberOfGrids(int numberOfGrids)
        {
            throw new System.NotImplementedException("Ocean and area water");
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
            PlanarReflection planarReflection = oceanInstance.GetComponent<PlanarReflection>();
            planarReflection.reflectionMask = 0;
            foreach (var ele in oceanLayers)
            {
                planarReflection.reflectionMask |= LayerManager.Instance.GetMask(ele);
            }
        }
        #endregion
    }
}
