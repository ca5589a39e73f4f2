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

        public abstract LightType GetLightType();

        public void SetIntensity(float intensity)
        {
            throw new System.NotImplementedException("Lights: created, edited, saved and loaded with the map");
        }

        public float GetIntensity()
        {
            throw new System.NotImplementedException("Lights: created, edited, saved and loaded with the map");
        }

        public void SetRange(float range)
        {
            throw new System.NotImplementedException("Lights: created, edited, saved and loaded with the map");
        }

        public float GetRange()
        {
            throw new System.NotImplementedException("Lights: created, edited, saved and loaded with the map");
        }

        public void SetColor(Color color)
        {
            throw new System.NotImplementedException("Lights: created, edited, saved and loaded with the map");
        }

        public Color GetColor()
        {
            throw new System.NotImplementedException("Lights: created, edited, saved and loaded with the map");
        }

        /// <summary>
        /// Sets the light's local rotation, as Euler angles.
        /// </summary>
        public void SetRotation(Vector3 eulerAngles)
        {
            throw new System.NotImplementedException("Lights: created, edited, saved and loaded with the map");
        }
    }
}
