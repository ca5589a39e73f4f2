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

        /// <param name="angle">the direction of the road through the section (MathsHelper.GetAngleFrom)</param>
        public RoadCrossSection(Vector3 position, float angle, RoadCrossSectionDetails crossSection, IMaterialFrequency materials)
        {
            _position = position;
            _angle = angle;
            _crossSection = crossSection;
            _materials = materials;
        }

        internal Vector3 Position { get { return _position; } }

        internal float Width { get { return _crossSection.RoadWidthValue; } }

        internal IMaterialFrequency Materials { get { return _materials; } }

        /// <summary>
        /// The two edges of the section, across the road's direction at half the width each side; leftSide is
        /// the one on the side of the direction left.
        /// </summary>
        internal void GetSides(Vector3 left, out Vector3 leftSide, out Vector3 rightSide)
        {
            Vector3 across = new Vector3(-Mathf.Sin(_angle), 0f, Mathf.Cos(_angle)) * (Width / 2f);
            if (Vector3.Dot(across, left) < 0f)
                across = -across;
            leftSide = _position + across;
            rightSide = _position - across;
        }
    }
}
