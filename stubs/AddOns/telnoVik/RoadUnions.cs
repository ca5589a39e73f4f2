// Stands in for the telnoVik road builder's corner, end and junction unions (the crossroads one is in src).
using System.Collections.Generic;
using UnityEngine;

namespace telnoVik
{
    /// <summary>
    /// What the end, corner and junction unions share: their node, the streets that end on it, and the
    /// streets laid out and meshed from the node's roads.
    /// </summary>
    public abstract class RoadUnionBase : IRoadUnion
    {
        protected RoadNetworkNode _roadNetworkNode;
        protected List<string> _streetNames = new List<string>();

        protected RoadUnionBase(RoadNetworkNode node)
        {
            _roadNetworkNode = node;
        }

        /// <summary>
        /// No connection set: always -1.
        /// </summary>
        public int ConnectionSetIndex
        {
            get { return -1; }
        }

        public abstract void CreateLayout(RoadBuilder roadBuilderObject);

        public void CreateStreetLayout(RoadBuilder roadBuilderObject)
        {
            telnoVikHelpers.RoadNetworkNodeHelper.CreateAllStreets(_roadNetworkNode);
        }

        public virtual void CreateMesh(IRoadBuildData roadBuilderObject)
        {
            telnoVikHelpers.RoadNetworkNodeHelper.MeshStreets(roadBuilderObject, _streetNames);
        }

        public void AddStreetList(string streetFullName)
        {
            _streetNames.Add(streetFullName);
        }
    }

    /// <summary>
    /// A node with one road: the street ends square on the node.
    /// </summary>
    public class RoadUnionEnd : RoadUnionBase
    {
        public RoadUnionEnd(RoadNetworkNode node) : base(node)
        {
        }

        public override void CreateLayout(RoadBuilder roadBuilderObject)
        {
            RoadNetworkNode road = _roadNetworkNode.Details.Roads[0];
            RoadUnionSections.AddEnd(_roadNetworkNode, road, RoadUnionSections.Towards(_roadNetworkNode, road, _roadNetworkNode.transform.position, RoadConstructorHelper.CrossSection(road)));
        }
    }

    /// <summary>
    /// A node with two roads: both streets end on one section through the node, across the mean of their
    /// directions and widened so that each street keeps its width (a mitre).
    /// </summary>
    public class RoadUnionCorner : RoadUnionBase
    {
        public RoadUnionCorner(RoadNetworkNode node) : base(node)
        {
        }

        public override void CreateLayout(RoadBuilder roadBuilderObject)
        {
            RoadNetworkNode roadA = _roadNetworkNode.Details.Roads[0];
            RoadNetworkNode roadB = _roadNetworkNode.Details.Roads[1];
            Vector3 center = _roadNetworkNode.transform.position;
            Vector3 intoNode = center - roadA.transform.position;
            Vector3 outOfNode = roadB.transform.position - center;
            intoNode.y = 0f;
            outOfNode.y = 0f;
            Vector3 mean = intoNode.normalized + outOfNode.normalized;
            if (mean.sqrMagnitude < 1e-6f)
                mean = intoNode;
            mean.Normalize();
            // The section crosses both streets at half their turn: their width across it grows by 1/cos of that.
            float halfTurnCos = Mathf.Max(Vector3.Dot(mean, intoNode.normalized), 0.5f);
            var crossSection = new RoadCrossSectionDetails { RoadWidthValue = RoadConstructorHelper.CrossSectionDetails.RoadWidthValue / halfTurnCos };
            float angle = telnoVikHelpers.MathsHelper.GetAngleFrom(mean.x, mean.z);
            RoadUnionSections.AddEnd(_roadNetworkNode, roadA, new RoadCrossSection(center, angle, crossSection, RoadConstructorHelper.Materials(roadA)));
            RoadUnionSections.AddEnd(_roadNetworkNode, roadB, new RoadCrossSection(center, angle, crossSection, RoadConstructorHelper.Materials(roadB)));
        }
    }

    /// <summary>
    /// A node with three roads: as the crossroads, each street ends on a section pinched out from the node and
    /// the intersection fills the space between the three.
    /// </summary>
    public class RoadUnionJunction : RoadUnionBase
    {
        private MeshSectionDetails _meshSection = new MeshSectionDetails();

        public RoadUnionJunction(RoadNetworkNode node) : base(node)
        {
        }

        public override void CreateLayout(RoadBuilder roadBuilderObject)
        {
            float intersectionPinchOutDistance = 2.5f;
            Vector3 center = _roadNetworkNode.transform.position;
            _roadNetworkNode.OrderRoads();
            var sections = new RoadCrossSection[3];
            for (int i = 0; i < 3; i++)
            {
                RoadNetworkNode road = _roadNetworkNode.Details.Roads[i];
                Vector3 position = road.GetOffSetDownRoad(center, RoadConstructorHelper.CrossSectionDetails.RoadWidthValue * intersectionPinchOutDistance);
                sections[i] = RoadUnionSections.Towards(_roadNetworkNode, road, position, RoadConstructorHelper.CrossSection(road));
                RoadUnionSections.AddEnd(_roadNetworkNode, road, sections[i]);
            }
            _meshSection.AddCrossRoad(IntersectionManager.Instance.AddLinkedIntersecions(sections), _roadNetworkNode,
                RoadConstructorHelper.GetMainMaterial(RoadConstructorHelper.Materials(_roadNetworkNode)));
        }

        public override void CreateMesh(IRoadBuildData roadBuilderObject)
        {
            _meshSection.CreateMesh(roadBuilderObject);
            base.CreateMesh(roadBuilderObject);
        }
    }

    /// <summary>
    /// The cross sections the unions put where a street ends.
    /// </summary>
    internal static class RoadUnionSections
    {
        /// <summary>
        /// A section at position across the road from road to node.
        /// </summary>
        internal static RoadCrossSection Towards(RoadNetworkNode node, RoadNetworkNode road, Vector3 position, RoadCrossSectionDetails crossSection)
        {
            Vector3 direction = node.transform.position - road.transform.position;
            return new RoadCrossSection(position, telnoVikHelpers.MathsHelper.GetAngleFrom(direction.x, direction.z), crossSection, RoadConstructorHelper.Materials(road));
        }

        internal static void AddEnd(RoadNetworkNode node, RoadNetworkNode road, RoadCrossSection end)
        {
            StreetManager.Instance.AddStreetEnd(node.name, road.name, RoadConstructorHelper.CrossSection(road), RoadConstructorHelper.Materials(road), end);
        }
    }
}
