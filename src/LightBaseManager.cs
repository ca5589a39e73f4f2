/*
 * Shared base for light managers. CreateLight clones one of three prefabs that a subclass
 * supplies. AddLight then attaches a PointLight or SpotLight component with the current default
 * parameters and stores the result in allLights under the first GameObject in the clone that has a
 * Collider. Subclasses decide the editing rules and parameter setters through the abstract
 * members. Instance is a plain static slot with no lazy creation, so it stays null until some code
 * assigns a manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelTerrainCore
{
    public abstract class LightBaseManager
    {
        private static LightBaseManager _instance;
        /// <summary>
        /// Keyed by the object carrying the collider that GetHitObj finds, not by the light root;
        /// each value's gameObject is the root clone.
        /// </summary>
        protected Dictionary<GameObject, BaseLight> allLights = new Dictionary<GameObject, BaseLight>();

        /// <summary>
        /// Prefabs that CreateLight clones; each is null until a subclass loads it, and CreateLight
        /// then returns null for that type.
        /// </summary>
        protected GameObject dirLight;
        /// <summary>
        /// Defaults applied to new point and spot lights by AddLight; InitLightParam resets the
        /// fields to these same values.
        /// </summary>
        protected float m_PointLightIntensity = 3;
        protected float m_PointLightRange = 10;
        protected Color m_PointLightColor = Color.white;
        protected Vector3 m_PointLightRotate = new Vector3(50, 330, 0);
        protected GameObject pointLight;
        protected float m_SpotLightIntensity = 3;
        protected float m_SpotLightAngle = 30;
        protected float m_SpotLightRange = 10;
        protected Color m_SpotLightColor = Color.white;
        protected Vector3 m_SpotLightRotate = new Vector3(50, 330, 0);
        protected GameObject spotLight;

        /// <summary>
        /// 当前操作的光，可以移动和删除  
        /// </summary>
        public GameObject CurLight { get; set; }
        public static LightBaseManager Instance { get { return _instance; } set { _instance = value; } }

        protected bool isCanEdit;
        public bool IsCanEdit { set { isCanEdit = value; } }
        public abstract bool GetIsCanEdit();

        private bool isChangeParam;

        public bool IsChangeParam { set { isChangeParam = value; } }
        public abstract bool GetIsChangeParam();

        public Dictionary<GameObject, BaseLight> AllLight { get { return allLights; } }

        public int GetLightCount()
        {
            return allLights.Count;
        }
        /// <summary>
        /// 创建灯光
        /// </summary>
        /// <param name="type">灯光类型</param>
        /// <returns>返回灯光的GameObject</returns>
        public GameObject CreateLight(LightType type)
        {
            // Example: for Point with a loaded prefab, the clone gets a PointLight with intensity
            // 3, range 10, white color and rotation (50, 330, 0), and is registered. For Line the
            // clone is returned, but AddLight has no Line case and registers nothing.
            GameObject go = null;
            //根据灯的类型实例化不同的灯光类型
            switch (type)
            {
                case LightType.Line:
                    if (dirLight != null)
                    {
                        go = MonoBehaviour.Instantiate(dirLight);
                    }
                    break;
                case LightType.Point:
                    if (pointLight != null)
                    {
                        go = MonoBehaviour.Instantiate(pointLight);
                    }
                    break;
                case LightType.Spot:
                    if (spotLight != null)
                    {
                        go = MonoBehaviour.Instantiate(spotLight);
                    }
                    break;
                default:
                    go = null;
                    break;
            }
            if (go != null)
            {
                //添加灯光
                AddLight(type, go);
            }
            return go;

        }


        /// <summary>
        /// 创建灯光
        /// </summary>
        /// <typeparam name="T">泛型 目前可选PointLight和SpotLight</typeparam>
        /// <param name="type"></param>
        /// <returns></returns>
        public T CreateLight<T>(LightType type) where T : BaseLight
        {
            // Reads T from the clone's root object, which is where AddLight adds the light
            // component.
            return CreateLight(type).GetComponent<T>();
        }

        /// <summary>
        /// 给灯光对象添加组件
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="lightGo">灯光对象</param>
        public void AddLight(LightType type, GameObject lightGo)
        {
            int No = GetLightCount();
            BaseLight light = null;
            GameObject hitObj;
            // If the clone has no collider anywhere, the light is neither parented nor registered,
            // but the caller still holds the instance.
            if (!GetHitObj(lightGo, out hitObj))
            {
                return;
            }
            // Parenting happens before the type switch, so a Line clone with a collider is moved
            // under lightParent even though it is not registered.
            lightGo.transform.parent = TerrainMap.GetInstance().lightParent.transform;

            switch (type)
            {
                case LightType.Point:
                    light = lightGo.AddComponent<PointLight>();
                    light.SetIntensity(m_PointLightIntensity);
                    light.SetRange(m_PointLightRange);
                    light.SetColor(m_PointLightColor);
                    light.SetRotation(m_PointLightRotate);
                    break;
                case LightType.Spot:
                    light = lightGo.AddComponent<SpotLight>();
                    light.SetIntensity(m_SpotLightIntensity);
                    ((SpotLight)light).SetSpotAngle(m_SpotLightAngle);
                    light.SetRange(m_SpotLightRange);
                    light.SetColor(m_SpotLightColor);
                    light.SetRotation(m_SpotLightRotate);
                    break;
                default:
                    return;
            }
            // Dictionary.Add throws if this collider object is already a key.
            allLights.Add(hitObj, light);
        }

        public bool GetHitObj(GameObject lightGo, out GameObject hitObj)
        {
            // GetComponentsInChildren puts lightGo itself first, so a collider on the root wins
            // over any collider on a child.
            Transform[] trans = lightGo.GetComponentsInChildren<Transform>();
            foreach (Transform t in trans)
            {
                Collider colider = t.GetComponent<Collider>();
                if (colider != null)
                {
                    hitObj = t.gameObject;
                    return true;
                }
                else if (t.gameObject != lightGo)
                {
                    if(GetHitObj(t.gameObject, out hitObj))
                    {
                        return true;
                    }
                }
            }

            hitObj = null;
            return false;

        }
        public List<BaseLight> GetAllLight()
        {
            // Returns a new list, so the caller can change it without touching allLights.
            return new List<BaseLight>(allLights.Values);
        }

        public void Clear()
        {
            foreach (KeyValuePair<GameObject, BaseLight> a in allLights)
            {
                // Destroys the root clone of each light; Unity carries out Destroy at the end of
                // the frame, while allLights is emptied at once.
                MonoBehaviour.Destroy(a.Value.gameObject);
            }
            allLights.Clear();
        }

        /// <summary>
        /// 灯光删除时调用
        /// </summary>
        /// <param name="lightAttribute">灯光的基类对象</param>
        public abstract void Delete(BaseLight lightAttribute);

        #region 场景编辑器专用  参数修改

        public abstract void SetPointLightIntensity(float value);
        public abstract void SetSpotLightIntensity(float value);
        public abstract void SetPointLightRange(float value);
        public abstract void SetSpotLightRange(float value);
        public abstract void SetSpotLightRotate(Vector3 value);
        public abstract void SetPointLightRotate(Vector3 value);
        public abstract void SetSpotLightAngle(float value);
        public abstract void SetPointLightColor(Color value);
        public abstract void SetSpotLightColor(Color value);

        #endregion

        /// <summary>
        /// 初始化灯光颜色强度等参数
        /// </summary>
        public void InitLightParam()
        {
            m_PointLightIntensity = 3;
            m_PointLightRange = 10;
            m_PointLightColor = Color.white;
            m_PointLightRotate = new Vector3(50, 330, 0);
            m_SpotLightIntensity = 3;
            m_SpotLightAngle = 30;
            m_SpotLightRange = 10;
            m_SpotLightColor = Color.white;
            m_SpotLightRotate = new Vector3(50, 330, 0);
        }

        /// <summary>
        /// Compares GUID against each light and destroys and removes only the first match; breaking
        /// right after Remove keeps the loop from advancing over a dictionary that has changed.
        /// </summary>
        public void DeleteByGuid(string Guid)
        {
            foreach (KeyValuePair<GameObject, BaseLight> a in allLights)
            {
                if (a.Value.GUID == Guid)
                {
                    MonoBehaviour.Destroy(a.Value.gameObject);
                    allLights.Remove(a.Key);
                    break;
                }
                
            }
        }

        /// <summary>
        /// Expects the collider object used as the key, not the light root.
        /// </summary>
        public bool TryGetLightDataByGameObject(GameObject gameObject, out BaseLight lightData)
        {
            return allLights.TryGetValue(gameObject, out lightData);
        }
    }
}
