/*
 * A decoration batcher for grass. It takes its meshes from a supplied object instead of the
 * template manager and places each mesh by the placement transform alone.
 */
namespace VoxelTerrainCore {
    using UnityEngine;

    public class CombinedGrassObject : CombinedDecorationObject {

        public CombinedGrassObject(DecorationObject decObj, GameObject obj)
        {
            oriObj = decObj;
            FindOriMeshFilterInChild(obj.transform);

            AddDecObj(decObj.PlaceInfo);
        }

        /// <summary>
        /// Unlike the base class, this does not apply the template matrix. Offsets, rotations and
        /// scales inside the supplied object are ignored, and each mesh sits exactly at the
        /// placement's TRS.
        /// </summary>
        protected override void GenerateMeshFilterInChild(DecorationPlaceInfo item)
        {
            for (int i = 0; i < oriMeshFilters.Count; i++)
            {
                meshList.Add(oriMeshFilters[i]);
                matrix4x4List.Add(Matrix4x4.TRS(item.Position, item.Rotate, item.Scale));
                foreach (Material mat in oriMeshRenderers[i].sharedMaterials)
                {
                    bool flag = false;
                    foreach (Material m in mats)
                    {
                        if (m.name == mat.name)
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (!flag)
                    {
                        mats.Add(mat);
                    }
                }
            }
        }
    }
}
