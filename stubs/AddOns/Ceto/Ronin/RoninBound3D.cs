// Stands in for the ocean renderer's RoninBound3D: a box grown point by point to hold them all.
using UnityEngine;

namespace VoxelTerrainCore.Ceto.Ronin.Utils
{
    public class RoninBound3D
    {
        private float xMin = float.MaxValue;
        private float xMax = float.MinValue;
        private float yMin = float.MaxValue;
        private float yMax = float.MinValue;
        public float zMin { get; private set; } = float.MaxValue;
        public float zMax { get; private set; } = float.MinValue;

        public float xCenter { get { return (xMin + xMax) / 2f; } }
        public float yCenter { get { return (yMin + yMax) / 2f; } }
        public float xSize { get { return xMax - xMin; } }
        public float ySize { get { return yMax - yMin; } }

        public void Update(Vector3 point)
        {
            xMin = Mathf.Min(xMin, point.x);
            xMax = Mathf.Max(xMax, point.x);
            yMin = Mathf.Min(yMin, point.y);
            yMax = Mathf.Max(yMax, point.y);
            zMin = Mathf.Min(zMin, point.z);
            zMax = Mathf.Max(zMax, point.z);
        }
    }
}
