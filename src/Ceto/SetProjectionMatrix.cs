/*
 * Builds a matrix from world space to the light's texture space and publishes it as a global
 * shader matrix under the given name.
 */
namespace VoxelTerrainCore.Ceto
{
    using UnityEngine;

    public static class SetProjectionMatrix
    {
        public static void Execute(Camera lightCamera, string name = "_LightProjection")
        {
            Matrix4x4 mmatrix = new Matrix4x4();
            // After the divide by w, these bias rows map clip x and y from -1..1 to 0..1 and leave
            // z unchanged.
            mmatrix.SetRow(0, new Vector4(0.5f, 0.0f, 0.0f, 0.5f));
            mmatrix.SetRow(1, new Vector4(0.0f, 0.5f, 0.0f, 0.5f));
            mmatrix.SetRow(2, new Vector4(0.0f, 0.0f, 1f, 0.0f));
            mmatrix.SetRow(3, new Vector4(0.0f, 0.0f, 0.0f, 1f));
            Matrix4x4 worldToCameraMatrix = lightCamera.worldToCameraMatrix;
            Matrix4x4 lightMatrix = GL.GetGPUProjectionMatrix(lightCamera.projectionMatrix, false);
            Matrix4x4 matrix4 = (mmatrix * lightMatrix) * worldToCameraMatrix;
            Shader.SetGlobalMatrix(name, matrix4);
        }
    }
}
