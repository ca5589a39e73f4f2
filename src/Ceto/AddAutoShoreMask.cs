/*
 * The ocean's shore mask, a component of the terrain object: the height, foam and clip mask of the
 * ocean along the terrain (see ShoreMaskGenerator), rebuilt where the terrain changes. In play mode
 * it uses the terrain heights saved with the map.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore.Ceto
{
    public class AddAutoShoreMask : MonoBehaviour
    {
        public static AddAutoShoreMask _Instance { get; private set; }

        public bool useEdgeFoam;
        public bool UseEdgeFoam
        {
            get { return useEdgeFoam; }
            set { useEdgeFoam = value; }
        }

        public float edgeFoamAlpha;
        public bool isPlayMode;

        void Awake()
        {
            _Instance = this;
        }

        /// <summary>
        /// Gives the terrain heights saved with the map, or null.
        /// </summary>
        public void SetHeightData(float[] heightData)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }

        /// <summary>
        /// The terrain heights the mask is built from, to be saved with the map.
        /// </summary>
        public float[] GetHeightData()
        {
            throw new System.NotImplementedException("Ocean and area water");
        }

        /// <summary>
        /// Rebuilds the mask where the given chunks lie.
        /// </summary>
        public void UpdateData(List<Vector3i> chunks)
        {
            throw new System.NotImplementedException("Ocean and area water");
        }

        public void UpdateDataAll()
        {
            throw new System.NotImplementedException("Ocean and area water");
        }

        /// <summary>
        /// Puts the mask back on the ocean when it is shown again.
        /// </summary>
        public void UpdateOverlay_Ex()
        {
            throw new System.NotImplementedException("Ocean and area water");
        }
    }
}
