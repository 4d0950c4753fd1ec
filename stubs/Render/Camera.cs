// Stand-in for Unity's Camera and URP's camera data (not Unity's code): a perspective/orthographic projection
// written from what the game calls. The camera looks along its transform's forward (+z).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, orthographicSize = 5f;
        public bool orthographic;
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        public float aspect => (float)pixelWidth / pixelHeight;
        /// <summary>
        /// These always cover the full screen or the target texture. Unity's pixelWidth and
        /// pixelHeight cover only the camera's viewport rect, and Unity also lets aspect be set.
        /// This stub has neither.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        // The first enabled camera on an active GameObject tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        // Half extents of the view at distance 1 (perspective) or of the view box (orthographic).
        Vector2 HalfView() { float h = orthographic ? orthographicSize : System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); return new Vector2(h * aspect, h); }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var t = transform;
            var v = Quaternion.Inverse(t.rotation) * (p - t.position);
            var h = HalfView();
            float d = orthographic ? 1f : v.z;
            return new Vector3(0.5f + 0.5f * v.x / (h.x * d), 0.5f + 0.5f * v.y / (h.y * d), v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 vp)
        {
            var t = transform;
            var h = HalfView();
            float d = orthographic ? 1f : vp.z;
            var v = new Vector3((vp.x - 0.5f) * 2f * h.x * d, (vp.y - 0.5f) * 2f * h.y * d, vp.z);
            return t.position + t.rotation * v;
        }
        public Vector3 WorldToScreenPoint(Vector3 p) { var v = WorldToViewportPoint(p); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
        public Ray ViewportPointToRay(Vector3 vp)
        {
            var near = ViewportToWorldPoint(new Vector3(vp.x, vp.y, nearClipPlane));
            var dir = orthographic ? transform.forward : near - transform.position;
            return new Ray(near, dir);
        }
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : Component
    {
        public List<Camera> cameraStack = new List<Camera>();
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
            => camera.TryGetComponent<UniversalAdditionalCameraData>(out var d) ? d : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }
}
