/*
 * Play-mode light manager. Its constructor loads the three light prefabs by name through the light
 * resource loader, and both edit queries report false. Every parameter setter and Delete does
 * nothing, so new lights keep the defaults from LightBaseManager.
 */
using UnityEngine;
using TerrainCommon;

namespace VoxelTerrainCore
{
    public class LightPlayManager : LightBaseManager
    {
        //构造方法
        public LightPlayManager()
        {
            // TerrainMgr must be ready before construction, since each prefab is loaded through
            // it.
            dirLight = TerrainMgr.Instance.GetResLoader(ResLoaderType.Light).LoadPrefab("DirLight");
            pointLight = TerrainMgr.Instance.GetResLoader(ResLoaderType.Light).LoadPrefab("PointLight");
            spotLight = TerrainMgr.Instance.GetResLoader(ResLoaderType.Light).LoadPrefab("SpotLight");
        }
       

        public override bool GetIsCanEdit()
        {
            return false;
        }

        public override bool GetIsChangeParam()
        {
            return false;
        }


        //灯光修改方法
        public override void SetPointLightIntensity(float value)
        {
        }

        public override void SetSpotLightIntensity(float value)
        {
        }

        public override void SetPointLightRange(float value)
        {
        }

        public override void SetSpotLightRange(float value)
        {
        }

        public override void SetSpotLightRotate(Vector3 value)
        {
        }

        public override void SetPointLightRotate(Vector3 value)
        {
        }

        public override void SetSpotLightAngle(float value)
        {
        }

        public override void SetPointLightColor(Color value)
        {
        }

        public override void SetSpotLightColor(Color value)
        {
        }


        /// <summary>
        /// Leaves the light in place; lights are removed only through DeleteByGuid or Clear on the
        /// base.
        /// </summary>
        public override void Delete(BaseLight lightAttribute)
        {
        }
     }
}
