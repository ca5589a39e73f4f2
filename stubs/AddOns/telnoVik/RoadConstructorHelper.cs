// Stands in for the telnoVik road builder's RoadConstructorHelper: the default and per-node cross sections and materials.
using UnityEngine;

namespace telnoVik
{
    public class RoadCrossSectionDetails
    {
        public float RoadWidthValue;
    }

    public static class RoadConstructorHelper
    {
        /// <summary>
        /// The materials of nodes that carry no OverridableMaterialFrequency.
        /// </summary>
        public static IMaterialFrequency MaterialFrequencySet;

        /// <summary>
        /// The default cross section of a road.
        /// </summary>
        public static RoadCrossSectionDetails CrossSectionDetails = new RoadCrossSectionDetails();

        public static RoadCrossSectionDetails CrossSection(RoadNetworkNode node)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public static IMaterialFrequency Materials(RoadNetworkNode node)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }

        public static Material GetMainMaterial(IMaterialFrequency materialFrequency)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }
    }
}
