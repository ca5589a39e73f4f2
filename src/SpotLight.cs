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
            m_light.spotAngle = spotAngle;
        }

        public float GetSpotAngle()
        {
            return m_light.spotAngle;
        }
    }
}
