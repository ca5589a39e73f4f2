/*
 * Abstract ocean component base, one per GameObject, exposing a settable ForceRecreate flag.
 */
namespace VoxelTerrainCore.Ceto
{
    using UnityEngine;
    using VoxelTerrainCore.Ceto;

    [DisallowMultipleComponent]
    public abstract class OceanGridBase : OceanComponent
    {
        protected OceanGridBase()
        {
        }

        public bool ForceRecreate { get; set; }
    }
}
