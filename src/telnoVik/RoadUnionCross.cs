/*
 * Turns a road network node with four connected roads into a crossroads. CreateLayout checks all
 * four road slots and then calls CreateCrossRoads. That method orders the roads and builds one
 * cross section per road at a fixed pinch-out distance from the node centre. It hands the four
 * sections to IntersectionManager, stores the result in the mesh section and registers each road
 * end with StreetManager. CreateStreetLayout builds the streets and AddStreetList collects their
 * names. CreateMesh then meshes the intersection section and those named streets, so the crossroad
 * is only in the mesh section once CreateLayout has run.
 */
namespace telnoVik
{
    using System.Collections.Generic;
    using UnityEngine;

    public class RoadUnionCross : IRoadUnion
    {
        RoadNetworkNode _roadNetworkNode;
        /// <summary>
        /// Nothing in this class assigns this, so ConnectionSetIndex always returns -1.
        /// </summary>
        private int _connectionSet = -1;
        /// <summary>
        /// Filled by AddStreetList and read only by CreateMesh, which passes the names in the order
        /// they were added; duplicates are kept.
        /// </summary>
        private List<string> _streetNames = new List<string>();
        /// <summary>
        /// Receives the crossroad from CreateCrossRoads and is meshed in CreateMesh.
        /// </summary>
        private MeshSectionDetails _meshSection = new MeshSectionDetails();

        public RoadUnionCross(RoadNetworkNode node)
        {
            _roadNetworkNode = node;
        }

        public int ConnectionSetIndex
        {
            get { return _connectionSet; }
        }

        public void CreateLayout(RoadBuilder roadBuilderObject)
        {
            // Any empty slot among the first four aborts the whole layout, so no intersection
            // section or street ends are recorded for this node; Roads needs at least four entries
            // or these reads throw.
            if (_roadNetworkNode.Details.Roads[0] == null)
                return;
            if (_roadNetworkNode.Details.Roads[1] == null)
                return;
            if (_roadNetworkNode.Details.Roads[2] == null)
                return;
            if (_roadNetworkNode.Details.Roads[3] == null)
                return;
            CreateCrossRoads(roadBuilderObject, _roadNetworkNode.Details.Sections);
        }

        public void CreateStreetLayout(RoadBuilder roadBuilderObject)
        {
            telnoVikHelpers.RoadNetworkNodeHelper.CreateAllStreets(_roadNetworkNode);
        }

        public void CreateMesh(IRoadBuildData roadBuilderObject)
        {
            _meshSection.CreateMesh(roadBuilderObject);
            // Streets are meshed after the intersection section, and only those whose names came
            // in through AddStreetList.
            telnoVikHelpers.RoadNetworkNodeHelper.MeshStreets(roadBuilderObject, _streetNames);
        }

        public void AddStreetList(string streetFullName)
        {
            _streetNames.Add(streetFullName);
        }

        #region Private Methods

        /// <summary>
        /// Gets the angle forwards the neibouring road
        /// </summary>
        /// <param name="index">the index road in the list</param>
        /// <returns>angle forwards the road</returns>
        float GetAngleOfRoad(int index)
        {
            GameObject nodeObject = _roadNetworkNode.gameObject;
            GameObject roadObject = _roadNetworkNode.Details.Roads[index].gameObject;
            Vector3 nodePosition = nodeObject.transform.position;
            Vector3 roadPosition = roadObject.transform.position;
            // Points from the road node towards this node and uses only the x and z components, so
            // height differences do not affect the angle.
            Vector3 direction = nodePosition - roadPosition;
            return telnoVikHelpers.MathsHelper.GetAngleFrom(direction.x, direction.z);
        }

        /// <summary>
        /// Creates the Cross Roads
        /// </summary>
        /// <param name="roadObject">Road builder object</param>
        /// <param name="sections">Sections to add to the Cross</param>
        void CreateCrossRoads(RoadBuilder roadObject, int sections)
        {
            // Multiplied by the road width below: with RoadWidthValue 4, each road's cross section
            // is placed using an offset of 10 from the centre.
            float intersectionPinchOutDistance = 2.5f;
            Vector3 center = _roadNetworkNode.gameObject.transform.position;

            // Must run before the Roads reads below, because roads A to D, sections first to
            // fourth and the order passed to AddLinkedIntersecions all follow the slot order it
            // leaves.
            _roadNetworkNode.OrderRoads();

            // A per-node OverridableMaterialFrequency wins; otherwise the shared default set
            // supplies the main material.
            IMaterialFrequency materialFrequencyDestination = _roadNetworkNode.GetComponent<OverridableMaterialFrequency>();
            if (materialFrequencyDestination == null)
                materialFrequencyDestination = RoadConstructorHelper.MaterialFrequencySet;

            RoadNetworkNode roadA = _roadNetworkNode.Details.Roads[0];
            RoadNetworkNode roadB = _roadNetworkNode.Details.Roads[1];
            RoadNetworkNode roadC = _roadNetworkNode.Details.Roads[2];
            RoadNetworkNode roadD = _roadNetworkNode.Details.Roads[3];

            // Adding π/2, clamping and then subtracting π/2 again at construction gives back the
            // original angle, except that angles below -π/2 gain 2π: -2.0 becomes -0.429, clamps
            // to 5.854, and ends as 4.283.
            float angleOfA = AngleClamp(GetAngleOfRoad(0) + (Mathf.PI / 2.0f));
            float angleOfB = AngleClamp(GetAngleOfRoad(1) + (Mathf.PI / 2.0f));
            float angleOfC = AngleClamp(GetAngleOfRoad(2) + (Mathf.PI / 2.0f));
            float angleOfD = AngleClamp(GetAngleOfRoad(3) + (Mathf.PI / 2.0f));

            // Each point is taken from its own road at the same pinch-out distance, giving the
            // four edges of the crossroad.
            Vector3 aLeft = roadA.GetOffSetDownRoad(center, RoadConstructorHelper.CrossSectionDetails.RoadWidthValue * intersectionPinchOutDistance);
            Vector3 bLeft = roadB.GetOffSetDownRoad(center, RoadConstructorHelper.CrossSectionDetails.RoadWidthValue * intersectionPinchOutDistance);
            Vector3 cLeft = roadC.GetOffSetDownRoad(center, RoadConstructorHelper.CrossSectionDetails.RoadWidthValue * intersectionPinchOutDistance);
            Vector3 dLeft = roadD.GetOffSetDownRoad(center, RoadConstructorHelper.CrossSectionDetails.RoadWidthValue * intersectionPinchOutDistance);


            RoadCrossSection first = new RoadCrossSection(aLeft, angleOfA - (Mathf.PI / 2.0f), RoadConstructorHelper.CrossSection(roadA), RoadConstructorHelper.Materials(roadA));
            RoadCrossSection second = new RoadCrossSection(bLeft, angleOfB - (Mathf.PI / 2.0f), RoadConstructorHelper.CrossSection(roadB), RoadConstructorHelper.Materials(roadB));
            RoadCrossSection third = new RoadCrossSection(cLeft, angleOfC - (Mathf.PI / 2.0f), RoadConstructorHelper.CrossSection(roadC), RoadConstructorHelper.Materials(roadC));
            RoadCrossSection fourth = new RoadCrossSection(dLeft, angleOfD - (Mathf.PI / 2.0f), RoadConstructorHelper.CrossSection(roadD), RoadConstructorHelper.Materials(roadD));

            // The linked result of the four sections becomes the crossroad geometry, drawn with
            // the main material from the frequency chosen above.
            _meshSection.AddCrossRoad(IntersectionManager.Instance.AddLinkedIntersecions(first, second, third, fourth), _roadNetworkNode, RoadConstructorHelper.GetMainMaterial(materialFrequencyDestination));

            // Each road end is recorded under this node's name and the road's name, with the same
            // cross section that went into the intersection.
            StreetManager.Instance.AddStreetEnd(_roadNetworkNode.name, _roadNetworkNode.Details.Roads[0].name, RoadConstructorHelper.CrossSection(_roadNetworkNode.Details.Roads[0]), RoadConstructorHelper.Materials(roadA), first);
            StreetManager.Instance.AddStreetEnd(_roadNetworkNode.name, _roadNetworkNode.Details.Roads[1].name, RoadConstructorHelper.CrossSection(_roadNetworkNode.Details.Roads[1]), RoadConstructorHelper.Materials(roadB), second);
            StreetManager.Instance.AddStreetEnd(_roadNetworkNode.name, _roadNetworkNode.Details.Roads[2].name, RoadConstructorHelper.CrossSection(_roadNetworkNode.Details.Roads[2]), RoadConstructorHelper.Materials(roadC), third);
            StreetManager.Instance.AddStreetEnd(_roadNetworkNode.name, _roadNetworkNode.Details.Roads[3].name, RoadConstructorHelper.CrossSection(_roadNetworkNode.Details.Roads[3]), RoadConstructorHelper.Materials(roadD), fourth);
        }

        /// <summary>
        /// Makes sure the Angle is in the range 2PI to 0PI
        /// </summary>
        /// <param name="an">angle to make sure its in the correct angle</param>
        /// <returns>the angle ranged from 2PI to 0PI</returns>
        float AngleClamp(float an)
        {
            // Each step adds 2π once, so inputs down to -4π are lifted into range, e.g. -7 becomes
            // -0.717 and then 5.566; values at or above 2π are returned unchanged.
            if (an < 0)
                an += (Mathf.PI * 2.0f);
            if (an < 0)
                an += (Mathf.PI * 2.0f);
            return an;
        }
 
        #endregion
    }
}
