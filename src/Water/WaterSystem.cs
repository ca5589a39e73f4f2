/*
 * Turns a water type name into a scene object for a region of water. WaterSystem asks WaterFactory
 * for a Water variant and calls its Generate with loosely typed arguments: an AreaWater followed
 * by a boxed Vector3i origin. The mobile variants build their own material and parent a new root
 * object under the terrain map. They then add either one scaled cube or one child per split mesh
 * on the water layer, and attach a MobileWaterComponent holding the material and a copy of the
 * area's cells. The PC area variant hands the same arguments to the Ceto water manager's shared
 * instance, while the PC ocean variant throws.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace VoxelTerrainCore.Water
{
    public class WaterSystem
    {
        /// <summary>
        /// Unknown type names fall to PCOcean, so Generate then throws NotSupportedException; param
        /// is passed through unchanged, so its layout must match what the chosen variant reads.
        /// </summary>
        public GameObject CreateWater(string waterType, params object[] param)
        {
            return WaterFactory.CreateWater(waterType).Generate(param);
        }
    }

    /// <summary>
    /// Each Generate reads its own positional arguments from param, so callers must know which
    /// variant they reach.
    /// </summary>
    public abstract class Water
    {
        public abstract GameObject Generate(params object[] param);
    }
    public class PCOcean : Water
    {
        public override GameObject Generate(params object[] param)
        {
            throw new NotSupportedException();
        }
    }

    public class PCAreaWater : Water
    {
        public override GameObject Generate(params object[] param)
        {
            // param[0] goes through an as-cast and becomes null if it is not an AreaWater, while
            // param[1] is unboxed directly and throws InvalidCastException unless it holds a
            // Vector3i.
            var pAW = param[0] as AreaWater;
            var pOriginal = (Vector3i)param[1];
            return Ceto.CetoWaterMannager.Instance.CreateAndUpdateACetoWater(pAW, pOriginal);
        }
    }

    public class MobileOcean : Water
    {
        public Material oceanMat;
        public override GameObject Generate(params object[] param)
        {
            // A new material is built on every call, so each generated water object gets its own
            // instance.
            InitMaterials();

            var pAW = param[0] as AreaWater;
            var pOriginal = (Vector3i)param[1];
            var objWater = new GameObject("AreaWater: " + pOriginal);
            objWater.transform.SetParent(TerrainMap.GetInstance().transform);

            // 创建一个Mash
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.transform.SetParent(objWater.transform);
            MeshRenderer meshRenderer = cube.GetComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.receiveShadows = true;
            meshRenderer.sharedMaterial = oceanMat;
            meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes;
            // The primitive cube is a unit cube centred on its origin, so placed at the area's
            // centre and scaled by its size, both in cells of GetUnit, it spans the area's bounds.
            float unit = TerrainMap.GetInstance().GetUnit();
            cube.transform.position = pAW._center * unit;
            cube.transform.localScale = pAW._size * unit;
            cube.layer = LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_Water);

            var waterCom = objWater.AddComponent<MobileWaterComponent>();
            waterCom.OceanMaterial = this.oceanMat;
            // Copying into a new HashSet gives the component its own set of cells, so later
            // changes to the AreaWater's collection do not reach it.
            waterCom._area = new HashSet<Vector3i>(pAW._area);
            waterCom.InitPool();
            return objWater;
        }

        /// <summary>
        /// Loads the area water shader and textures from the water resource loader and configures
        /// the material. Both normal map slots share one texture, and all three textures use tiling
        /// 0.1, so one texture repeat spans ten UV units. The keywords select normal-offset
        /// refraction and sky-only reflection.
        /// </summary>
        void InitMaterials()
        {
            var oceanNormalsShader = TerrainMgr.Instance.GetResLoader(ResLoaderType.Water).FindShader("Ocean Toolkit/AreaWaterShader");

            oceanMat = new Material(oceanNormalsShader);

            var normalMap = TerrainMgr.Instance.GetResLoader(ResLoaderType.Water).LoadTexture("DeepWaterNormalMap") as Texture2D;
            var foamMask = TerrainMgr.Instance.GetResLoader(ResLoaderType.Water).LoadTexture("DeepWaterFoam") as Texture2D;
            oceanMat.SetTexture("_NormalMap0", normalMap);
            oceanMat.SetTexture("_NormalMap1", normalMap);
            oceanMat.SetTexture("_FoamMap", foamMask);

            oceanMat.SetTextureScale("_NormalMap0", new Vector2(0.1f, 0.1f));
            oceanMat.SetTextureScale("_NormalMap1", new Vector2(0.1f, 0.1f));
            oceanMat.SetTextureScale("_FoamMap", new Vector2(0.1f, 0.1f));

            // Each group disables its other modes before enabling one, so of these three keywords
            // only the chosen one stays on.
            oceanMat.DisableKeyword("_REFR_OFF");
            oceanMat.DisableKeyword("_REFR_COLOR");
            oceanMat.EnableKeyword("_REFR_NORMAL_OFFSET");

            oceanMat.DisableKeyword("_REFL_OFF");
            oceanMat.DisableKeyword("_REFL_SSR");
            oceanMat.EnableKeyword("_REFL_SKY_ONLY");
        }
    }
    public class MobileAreaWater : Water
    {
        public Material waterTopSideMat;
        public Material waterUnderSideMat;
        public override GameObject Generate(params object[] param)
        {
            InitMaterials();

            var pAW = param[0] as AreaWater;
            var pOriginal = (Vector3i)param[1];
            var objWater = new GameObject("AreaWater: " + pOriginal);
            objWater.transform.SetParent(TerrainMap.GetInstance().transform);

            // 创建Mesh
            var meshGenerator = new MeshGenerator();
            // SplitMesh turns the connected area into a list of meshes, and each mesh becomes one
            // child with a renderer and a collider instead of a single scaled cube.
            var meshList = meshGenerator.SplitMesh(pAW.ConnectArea);
            CreateMeshes(objWater.transform, meshList);

            var waterCom = objWater.AddComponent<MobileWaterComponent>();
            waterCom.OceanMaterial = this.waterTopSideMat;
            waterCom._area = new HashSet<Vector3i>(pAW._area);
            waterCom.InitPool();
            return objWater;
        }

        void InitMaterials()
        {
            var oceanNormalsShader = TerrainMgr.Instance.GetResLoader(ResLoaderType.Water).FindShader("Ocean Toolkit/AreaWaterShader");

            waterTopSideMat = new Material(oceanNormalsShader);


            var normalMap = TerrainMgr.Instance.GetResLoader(ResLoaderType.Water).LoadTexture("DeepWaterNormalMap") as Texture2D;
            var foamMask = TerrainMgr.Instance.GetResLoader(ResLoaderType.Water).LoadTexture("DeepWaterFoam") as Texture2D;
            waterTopSideMat.SetTexture("_NormalMap0", normalMap);
            waterTopSideMat.SetTexture("_NormalMap1", normalMap);
            waterTopSideMat.SetTexture("_FoamMap", foamMask);

            waterTopSideMat.SetTextureScale("_NormalMap0", new Vector2(0.1f, 0.1f));
            waterTopSideMat.SetTextureScale("_NormalMap1", new Vector2(0.1f, 0.1f));
            waterTopSideMat.SetTextureScale("_FoamMap", new Vector2(0.1f, 0.1f));

            waterTopSideMat.DisableKeyword("_REFR_OFF");
            waterTopSideMat.DisableKeyword("_REFR_COLOR");
            waterTopSideMat.EnableKeyword("_REFR_NORMAL_OFFSET");

            waterTopSideMat.DisableKeyword("_REFL_OFF");
            waterTopSideMat.DisableKeyword("_REFL_SSR");
            waterTopSideMat.EnableKeyword("_REFL_SKY_ONLY");
        }

        void CreateMeshes(Transform objParent, List<Mesh> meshes)
        {
            // index counts every mesh, so child names keep their position in the list even when no
            // child is created.
            int index = 0;
            foreach (var mesh in meshes)
            {
                if (waterTopSideMat != null)
                {
                    var gridTopObj = new GameObject("Ceto TopSide Grid LOD: " + index);
                    MeshFilter filterTop = gridTopObj.AddComponent<MeshFilter>();
                    MeshRenderer rendererTop = gridTopObj.AddComponent<MeshRenderer>();
                    MeshCollider collTop = gridTopObj.AddComponent<MeshCollider>();
                    filterTop.sharedMesh = mesh;
                    rendererTop.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    rendererTop.receiveShadows = true;
                    rendererTop.sharedMaterial = waterTopSideMat;
                    rendererTop.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes;
                    gridTopObj.layer = LayerManager.Instance.GetLayer(TerrainLayer.VoxelTerrain_Water);
                    // SetParent keeps world position by default, so the child stays at the world
                    // origin where it was created, whatever the root's transform.
                    gridTopObj.transform.SetParent(objParent);
                }

                index++;
            }
        }
    }

    public class WaterFactory
    {
        /// <summary>
        /// Maps a type name to a new Water instance; matching is exact and case-sensitive, and any
        /// other string, including null, yields PCOcean.
        /// </summary>
        public static VoxelTerrainCore.Water.Water CreateWater(string waterType)
        {
            VoxelTerrainCore.Water.Water water = null;

            switch (waterType)
            {
                case "PC_Ocean":
                    water = new VoxelTerrainCore.Water.PCOcean();
                    break;
                case "PC_AreaWater":
                    water = new VoxelTerrainCore.Water.PCAreaWater();
                    break;
                case "Mobile_Ocean":
                    water = new VoxelTerrainCore.Water.MobileOcean();
                    break;
                case "Mobile_AreaWater":
                    water = new VoxelTerrainCore.Water.MobileAreaWater();
                    break;
                default:
                    water = new VoxelTerrainCore.Water.PCOcean();
                    break;
            }
            return water;
        }
    }
}
