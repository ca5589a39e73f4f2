/*
 * Renders the attached camera once, when Start runs, using the shader given through
 * SetCaptureShader as a replacement keyed on each material's RenderType tag.
 */
using UnityEngine;

namespace VoxelTerrainCore.Ceto
{
    public class CaptureDepth : MonoBehaviour
    {
        private Shader mRenderShader;
        private Camera mLightCamera;

        public void SetCaptureShader(Shader shader)
        {
            mRenderShader = shader;
        }

        void Start()
        {
            mLightCamera = GetComponent<Camera>();
            mLightCamera.RenderWithShader(mRenderShader, "RenderType");
        }
    }
}
