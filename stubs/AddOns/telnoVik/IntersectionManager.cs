// Stands in for the telnoVik road builder's IntersectionManager and StreetManager: they join road cross sections.
namespace telnoVik
{
    /// <summary>
    /// The joined cross sections of one crossroads.
    /// </summary>
    public class Intersection
    {
    }

    public class IntersectionManager
    {
        private static IntersectionManager _instance;

        public static IntersectionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new IntersectionManager();
                }
                return _instance;
            }
        }

        public Intersection AddLinkedIntersecions(RoadCrossSection first, RoadCrossSection second, RoadCrossSection third, RoadCrossSection fourth)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }
    }

    public class StreetManager
    {
        private static StreetManager _instance;

        public static StreetManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new StreetManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Records where the street from node nodeName along road roadName ends.
        /// </summary>
        public void AddStreetEnd(string nodeName, string roadName, RoadCrossSectionDetails crossSection, IMaterialFrequency materials, RoadCrossSection end)
        {
            throw new System.NotImplementedException("Roads: the road graph, road meshes on the terrain, saving and loading");
        }
    }
}
