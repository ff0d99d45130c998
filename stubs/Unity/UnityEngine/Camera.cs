// Stand-in for UnityEngine.Camera (Unity engine): a perspective camera with a fixed 1920x1080 pixel
// size; ScreenPointToRay works from its transform; Camera.main is the first enabled camera tagged
// MainCamera. Nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> enabledCameras = new List<Camera>();

        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private bool m_Orthographic;

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = Mathf.Clamp(value, 0.00001f, 179f); }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public int pixelWidth => 1920;
        public int pixelHeight => 1080;
        public float aspect => (float)pixelWidth / pixelHeight;

        public static Camera main
        {
            get
            {
                foreach (var c in enabledCameras)
                    if (c != null && c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        private void OnEnable() { if (!enabledCameras.Contains(this)) enabledCameras.Add(this); }
        private void OnDisable() => enabledCameras.Remove(this);

        // The ray starts on the near plane under the screen point (pixels, origin bottom-left) and
        // points away from the camera through it.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = 2f * pos.x / pixelWidth - 1f;
            float ny = 2f * pos.y / pixelHeight - 1f;
            float tan = (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
            var local = new Vector3(nx * tan * aspect, ny * tan, 1f);
            var rot = transform.rotation;
            var dir = rot * local;
            var origin = transform.position + rot * (local * nearClipPlane);
            return new Ray(origin, dir);
        }
    }
}
