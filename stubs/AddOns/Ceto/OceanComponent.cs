// Stands in for the ocean renderer's OceanComponent: the base of the ocean's script components.
using UnityEngine;

namespace VoxelTerrainCore.Ceto
{
    public abstract class OceanComponent : MonoBehaviour
    {
    }
}
