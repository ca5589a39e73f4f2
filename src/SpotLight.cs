/*
 * The light component of a spot light prefab; it adds the spot angle.
 */
namespace VoxelTerrainCore
{
    public class SpotLight : BaseLight
    {
        public override LightType GetLightType()
        {
            return LightType.Spot;
        }

        public void SetSpotAngle(float spotAngle)
        {
            throw new System.NotImplementedException("Lights: created, edited, saved and loaded with the map");
        }

        public float GetSpotAngle()
        {
            throw new System.NotImplementedException("Lights: created, edited, saved and loaded with the map");
        }
    }
}
