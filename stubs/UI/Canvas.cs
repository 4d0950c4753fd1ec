// Stand-in for Unity's Canvas, CanvasGroup and CanvasRenderer (not Unity's code): written from what the game calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    // A root canvas in a screen-space mode is as big as the screen. Overlay: its world units are screen pixels
    // (bottom-left 0,0). Camera: it stands planeDistance in front of worldCamera, scaled to fill the view.
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        static readonly List<Canvas> all = new List<Canvas>();
        static bool updating;

        RenderMode _renderMode;
        Camera _worldCamera;
        public RenderMode renderMode { get => _renderMode; set { _renderMode = value; Place(); } }
        public Camera worldCamera { get => _worldCamera; set { _worldCamera = value; Place(); } }
        public float planeDistance { get; } = 100f;
        public int sortingOrder;
        internal Vector2 CanvasSize = new Vector2(Screen.width, Screen.height);

        internal bool isRootCanvas => RootOf(transform.parent) == null;

        // The topmost canvas at t or above it.
        internal static Canvas RootOf(Transform t)
        {
            Canvas root = null;
            for (; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) root = c; }
            return root;
        }

        // The camera that turns screen points into this canvas's world space (null for overlay).
        internal Camera EventCamera => renderMode == RenderMode.ScreenSpaceOverlay ? null : worldCamera;

        protected internal override void OnComponentAdded()
        {
            all.Add(this);
            Place();
        }

        protected internal override void OnComponentCloned(Component source) => all.Add(this);

        internal static IEnumerable<Canvas> Roots()
        {
            all.RemoveAll(c => c == null);
            foreach (var c in all.ToArray()) if (c.isRootCanvas) yield return c;
        }

        // Places the screen-space root canvases for the current screen size and camera.
        public static void ForceUpdateCanvases()
        {
            if (updating) return;
            updating = true;
            try { foreach (var c in Roots()) c.Place(); }
            finally { updating = false; }
        }

        void Place()
        {
            if (renderMode == RenderMode.WorldSpace || !isRootCanvas || !(transform is RectTransform rt)) return;
            var size = new Vector2(Screen.width, Screen.height);
            if (size != CanvasSize) rt.Relayout(() => CanvasSize = size);
            var cam = EventCamera;
            if (cam == null)
            {
                rt.position = new Vector3(size.x * 0.5f, size.y * 0.5f, 0f);
                rt.rotation = Quaternion.identity;
                rt.localScale = Vector3.one;
                return;
            }
            var ct = cam.transform;
            float h = cam.orthographic ? 2f * cam.orthographicSize : 2f * planeDistance * System.MathF.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            rt.position = ct.position + ct.forward * planeDistance;
            rt.rotation = ct.rotation;
            rt.localScale = Vector3.one * (h / size.y);
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;

        // Walks the groups from t up: false when one of them (up to one that ignores its parents) says no.
        internal static bool Allows(Transform t, System.Func<CanvasGroup, bool> test)
        {
            for (; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!test(g)) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
    }

    public class CanvasRenderer : Component
    {
        Color _color = Color.white;

        public void SetAlpha(float alpha) => _color.a = alpha;
        public float GetAlpha() => _color.a;
        public void SetMaterial(Material material, int index) { }
    }
}
