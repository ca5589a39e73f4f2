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
        /// The default cross section of a road: the one of the road object being built.
        /// </summary>
        public static RoadCrossSectionDetails CrossSectionDetails = new RoadCrossSectionDetails();

        /// <summary>
        /// The cross section of the road at node (every node has the default one).
        /// </summary>
        public static RoadCrossSectionDetails CrossSection(RoadNetworkNode node)
        {
            return CrossSectionDetails;
        }

        /// <summary>
        /// The node's own materials, else the default set.
        /// </summary>
        public static IMaterialFrequency Materials(RoadNetworkNode node)
        {
            IMaterialFrequency materials = node.GetComponent<OverridableMaterialFrequency>();
            return materials != null ? materials : MaterialFrequencySet;
        }

        /// <summary>
        /// The material of the main texture in the set, or null.
        /// </summary>
        public static Material GetMainMaterial(IMaterialFrequency materialFrequency)
        {
            OverridableMaterialFrequency frequency = materialFrequency as OverridableMaterialFrequency;
            if (frequency == null || frequency.Details == null)
                return null;
            foreach (MaterialFrequency detail in frequency.Details)
            {
                if (detail.Frequency == MaterialFrequency.FrequencyRate.MainTexture)
                    return detail.Material;
            }
            return null;
        }
    }
}
