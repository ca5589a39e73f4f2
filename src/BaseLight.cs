/*
 * The light component added to an instantiated light prefab (see LightBaseManager.AddLight): it
 * drives the prefab's Unity Light and carries the light's name and guid.
 */
using UnityEngine;

namespace VoxelTerrainCore
{
    public abstract class BaseLight : MonoBehaviour
    {
        public string GUID { get; set; }
        public string LightName { get; set; }

        //灯光预制体上的Unity灯光
        protected Light m_light;

        void Awake()
        {
            m_light = GetComponentInChildren<Light>();
            GUID = System.Guid.NewGuid().ToString();
            LightName = name;
        }

        public abstract LightType GetLightType();

        public void SetIntensity(float intensity)
        {
            m_light.intensity = intensity;
        }

        public float GetIntensity()
        {
            return m_light.intensity;
        }

        public void SetRange(float range)
        {
            m_light.range = range;
        }

        public float GetRange()
        {
            return m_light.range;
        }

        public void SetColor(Color color)
        {
            m_light.color = color;
        }

        public Color GetColor()
        {
            return m_light.color;
        }

        /// <summary>
        /// Sets the light's local rotation, as Euler angles.
        /// </summary>
        public void SetRotation(Vector3 eulerAngles)
        {
            transform.localEulerAngles = eulerAngles;
        }
    }
}
