// Stands in for the telnoVik road builder's IntersectionManager and StreetManager: they join road cross sections.
using System.Collections.Generic;
using UnityEngine;

namespace telnoVik
{
    /// <summary>
    /// The joined cross sections of one crossroads or junction: the surface between them.
    /// </summary>
    public class Intersection
    {
        internal readonly RoadCrossSection[] Sections;

        internal Intersection(RoadCrossSection[] sections)
        {
            Sections = sections;
        }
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

        public Intersection AddLinkedIntersecions(params RoadCrossSection[] sections)
        {
            return new Intersection(sections);
        }
    }

    /// <summary>
    /// A street: the stretch of road between the nodes named From and To.
    /// </summary>
    public class Street
    {
        internal RoadNetworkNode From;
        internal RoadNetworkNode To;
    }

    public class StreetManager
    {
        private static StreetManager _instance;

        private readonly Dictionary<string, RoadCrossSection> _ends = new Dictionary<string, RoadCrossSection>();
        private readonly Dictionary<string, Street> _streets = new Dictionary<string, Street>();
        private readonly Dictionary<string, List<string>> _streetsOfNode = new Dictionary<string, List<string>>();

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
            _ends[nodeName + "/" + roadName] = end;
        }

        /// <summary>
        /// Forgets the streets of the road object built before.
        /// </summary>
        internal void Clear()
        {
            _ends.Clear();
            _streets.Clear();
            _streetsOfNode.Clear();
        }

        /// <summary>
        /// Lays out the street between node and road, once, listing it under node.
        /// </summary>
        internal void AddStreet(RoadNetworkNode node, RoadNetworkNode road)
        {
            if (_streets.ContainsKey(road.name + "/" + node.name) || _streets.ContainsKey(node.name + "/" + road.name))
                return;
            string name = node.name + "/" + road.name;
            _streets[name] = new Street { From = node, To = road };
            List<string> names;
            if (!_streetsOfNode.TryGetValue(node.name, out names))
                _streetsOfNode[node.name] = names = new List<string>();
            names.Add(name);
        }

        internal List<string> GetStreetsOf(string nodeName)
        {
            List<string> names;
            return _streetsOfNode.TryGetValue(nodeName, out names) ? names : new List<string>();
        }

        internal Street GetStreet(string streetFullName)
        {
            Street street;
            return _streets.TryGetValue(streetFullName, out street) ? street : null;
        }

        /// <summary>
        /// The end of the street at node towards road; a node whose union recorded none ends it square on itself.
        /// </summary>
        internal RoadCrossSection GetStreetEnd(RoadNetworkNode node, RoadNetworkNode road)
        {
            RoadCrossSection end;
            if (_ends.TryGetValue(node.name + "/" + road.name, out end))
                return end;
            Vector3 direction = node.transform.position - road.transform.position;
            return new RoadCrossSection(node.transform.position, telnoVikHelpers.MathsHelper.GetAngleFrom(direction.x, direction.z),
                RoadConstructorHelper.CrossSection(road), RoadConstructorHelper.Materials(road));
        }
    }
}
