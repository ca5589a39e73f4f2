/*
 * The light component of a point light prefab.
 */
namespace VoxelTerrainCore
{
    public class PointLight : BaseLight
    {
        public override LightType GetLightType()
        {
            return LightType.Point;
        }
    }
}
