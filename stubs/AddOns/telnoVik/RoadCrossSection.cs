// Stands in for the telnoVik road builder's RoadCrossSection: a road's cross section placed at a point and angle.
using UnityEngine;

namespace telnoVik
{
    public class RoadCrossSection
    {
        private Vector3 _position;
        private float _angle;
        private RoadCrossSectionDetails _crossSection;
        private IMaterialFrequency _materials;

        public RoadCrossSection(Vector3 position, float angle, RoadCrossSectionDetails crossSection, IMaterialFrequency materials)
        {
            _position = position;
            _angle = angle;
            _crossSection = crossSection;
            _materials = materials;
        }
    }
}
