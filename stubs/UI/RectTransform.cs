// Stand-in for Unity's RectTransform and RectTransformUtility (not Unity's code): written from what the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // The x/y of localPosition is the pivot laid out inside the parent's rect: anchor reference point + anchoredPosition.
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f), _sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin { get => _anchorMin; set => Relayout(() => _anchorMin = value); }
        public Vector2 anchorMax { get => _anchorMax; set => Relayout(() => _anchorMax = value); }
        public Vector2 sizeDelta { get => _sizeDelta; set => Relayout(() => _sizeDelta = value); }

        public Vector2 anchoredPosition
        {
            get { var p = localPosition; var r = AnchorReference(); return new Vector2(p.x - r.x, p.y - r.y); }
            set { var r = AnchorReference(); localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Mul(_sizeDelta, _pivot);
            set { var max = offsetMax; Relayout(() => _sizeDelta = max - value, value + Mul(max - value, _pivot)); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Mul(_sizeDelta, Vector2.one - _pivot);
            set { var min = offsetMin; Relayout(() => _sizeDelta = value - min, min + Mul(value - min, _pivot)); }
        }

        public Rect rect { get { var s = Size(); return new Rect(-s.x * _pivot.x, -s.y * _pivot.y, s.x, s.y); } }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var p = ParentRect();
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size - p.width * (_anchorMax.x - _anchorMin.x), _sizeDelta.y)
                                                : new Vector2(_sizeDelta.x, size - p.height * (_anchorMax.y - _anchorMin.y));
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            // Unity's GetWorldCorners reads the transforms as they stand; this stub first
            // re-places the screen-space root canvases for the current screen and camera, as
            // ScreenPointToLocalPointInRectangle below also does.
            Canvas.ForceUpdateCanvases();
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        Vector2 Size()
        {
            if (!(parent is RectTransform))
            {
                var c = GetComponent<Canvas>();
                if (c != null && c.renderMode != RenderMode.WorldSpace) return c.CanvasSize;
            }
            var p = ParentRect().size;
            return new Vector2(p.x * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x, p.y * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y);
        }

        static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        Rect ParentRect() => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        Vector2 AnchorReference()
        {
            var pr = ParentRect();
            return new Vector2(pr.xMin + pr.width * Mathf.Lerp(_anchorMin.x, _anchorMax.x, _pivot.x),
                               pr.yMin + pr.height * Mathf.Lerp(_anchorMin.y, _anchorMax.y, _pivot.y));
        }

        // Applies a change of the layout data and keeps the anchored positions of this rect and every rect below it.
        internal void Relayout(Action change, Vector2? newAnchoredPosition = null)
        {
            var kept = new List<(RectTransform, Vector2)>();
            Collect(this, kept);
            change();
            foreach (var (rt, ap) in kept) rt.anchoredPosition = rt == this && newAnchoredPosition.HasValue ? newAnchoredPosition.Value : ap;
        }

        static void Collect(Transform t, List<(RectTransform, Vector2)> list)
        {
            if (t is RectTransform rt) list.Add((rt, rt.anchoredPosition));
            foreach (Transform c in t) Collect(c, list);
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Canvas.ForceUpdateCanvases();
            localPoint = Vector2.zero;
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f), dir = Vector3.forward;
            if (cam != null) { var ray = cam.ScreenPointToRay(origin); origin = ray.origin; dir = ray.direction; }
            var n = rect.rotation * Vector3.forward;
            float den = Vector3.Dot(dir, n);
            if (Mathf.Abs(den) < 1e-6f) return false;
            var hit = origin + dir * (Vector3.Dot(rect.position - origin, n) / den);
            var lp = rect.InverseTransformPoint(hit);
            localPoint = new Vector2(lp.x, lp.y);
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            var p = cam != null ? cam.WorldToScreenPoint(worldPoint) : worldPoint;
            return new Vector2(p.x, p.y);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var lp) && rect.rect is var r && lp.x >= r.xMin && lp.x <= r.xMax && lp.y >= r.yMin && lp.y <= r.yMax;
    }
}
