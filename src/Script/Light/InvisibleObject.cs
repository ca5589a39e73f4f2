/*
 * Hides this object's Renderer at start when the map runs in Play mode, leaving it visible
 * otherwise.
 */
namespace VoxelTerrainCore.Script.Light
{
    using System;
    using UnityEngine;

    public class InvisibleObject : MonoBehaviour
    {
        private Renderer m_render;

        private void Awake()
        {
            this.m_render = base.GetComponent<Renderer>();
        }

        private void Start()
        {
            // Awake has already cached the Renderer; Unity's bool check skips objects without one.
            if ((UnityEngine.Object)this.m_render && TerrainMap.GetInstance().GetMapRunTimeMode() == RuntimeMode.Play)
            {
                this.m_render.enabled = false;
            }
        }
    }
}
