// Stand-in for UnityEngine.Camera: a viewpoint with its projection; Camera.main is the enabled camera tagged MainCamera.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public partial class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();

        Matrix4x4? m_Projection;

        public Camera()
        {
            lock (s_Cameras)
            {
                s_Cameras.RemoveAll(c => c.m_Destroyed);
                s_Cameras.Add(this);
            }
        }

        /// <summary>The first enabled camera, active in the scene, whose GameObject is tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                lock (s_Cameras)
                {
                    foreach (Camera c in s_Cameras)
                        if (!c.m_Destroyed && c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera"))
                            return c;
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public DepthTextureMode depthTextureMode { get; set; }

        public int pixelWidth { get { return Screen.width; } }

        public int pixelHeight { get { return Screen.height; } }

        /// <summary>
        /// The aspect is worked out once, from Screen.width and Screen.height when the camera is
        /// made, and later screen changes leave it as it was; Unity's camera follows its target's
        /// size until a script sets the aspect.
        /// </summary>
        public float aspect { get; set; } = (float)Screen.width / Screen.height;

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                // Camera space looks down -z, as in Unity: the inverse of the camera's unscaled transform, z flipped.
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue)
                    return m_Projection.Value;
                if (orthographic)
                    return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set { m_Projection = value; }
        }

        public void ResetProjectionMatrix() { m_Projection = null; }

        /// <summary>Nothing is drawn in the stand-in.</summary>
        public void RenderWithShader(Shader shader, string replacementTag) { }

        /// <summary>
        /// Does nothing here: no view is rendered and no target is written, where Unity's
        /// Camera.Render renders the camera's view.
        /// </summary>
        public void Render() { }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;
    }
}
