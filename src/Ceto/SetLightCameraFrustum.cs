/*
 * Fits an orthographic light camera around world-space points. The points are moved into the
 * light's local space, and their extent sets the camera's x and y centre, its orthographic size
 * (the larger half-width) and its clip planes. SetFitToView frames x and y on the view frustum
 * points but takes depth from the scene points.
 */
namespace VoxelTerrainCore.Ceto
{
    using System.Collections.Generic;
    using UnityEngine;
    using VoxelTerrainCore.Ceto.Ronin.Utils;

    public static class SetLightCameraFrustum
    {
        private static RoninBound3D ConvertToBound(Matrix4x4 trans, List<Vector3> sceneBoundVertexs)
        {
            RoninBound3D bound = new RoninBound3D();
            sceneBoundVertexs.ForEach(delegate (Vector3 vertex) {
                bound.Update(trans.MultiplyPoint(vertex));
            });
            return bound;
        }

        public static void SetFitToScene(Camera lightCamera, GameObject light, List<Vector3> sceneBoundVertexs)
        {
            RoninBound3D bound = ConvertToBound(light.transform.worldToLocalMatrix, sceneBoundVertexs);
            // When zMin is at or below 0.1, the camera backs off to zMin - 0.1, so near becomes
            // 0.1; for example, zMin -5 gives z -5.1 and near 0.1. Otherwise z stays 0 and near is
            // zMin.
            lightCamera.transform.localPosition = new Vector3(bound.xCenter, bound.yCenter, (bound.zMin <= 0.1f) ? (bound.zMin - 0.1f) : 0f);
            lightCamera.orthographicSize = Mathf.Max((float) (bound.xSize / 2f), (float) (bound.ySize / 2f));
            lightCamera.nearClipPlane = bound.zMin - lightCamera.transform.localPosition.z;
            lightCamera.farClipPlane = bound.zMax - lightCamera.transform.localPosition.z;
        }

        public static void SetFitToView(Camera lightCamera, GameObject light, List<Vector3> sceneBoundVertexs, List<Vector3> cameraFrustumVertexs)
        {
            RoninBound3D bound = ConvertToBound(light.transform.worldToLocalMatrix, sceneBoundVertexs);
            RoninBound3D bound2 = ConvertToBound(light.transform.worldToLocalMatrix, cameraFrustumVertexs);
            // Local z stays 0, so the clip planes below use the scene's local z range directly.
            lightCamera.transform.localPosition = new Vector3(bound2.xCenter, bound2.yCenter, 0f);
            lightCamera.orthographicSize = Mathf.Max((float) (bound2.xSize / 2f), (float) (bound2.ySize / 2f));
            lightCamera.nearClipPlane = bound.zMin;
            lightCamera.farClipPlane = bound.zMax;
        }
    }
}
