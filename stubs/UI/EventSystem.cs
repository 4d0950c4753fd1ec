// Stand-in for Unity's UnityEngine.EventSystems (not Unity's code): written from what the game calls.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDidApplyAnimationProperties() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position, pressPosition;
        public InputButton button;
        public int clickCount;
        public bool dragging;
        public GameObject pointerEnter, pointerPress, pointerDrag;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>
        /// Here the most recently enabled event system becomes current, and disabling it leaves
        /// none; Unity keeps a list of enabled event systems, makes the first of them current and
        /// falls back to another when that one is disabled.
        /// </summary>
        protected override void OnEnable() => current = this;
        protected override void OnDisable() { if (current == this) current = null; }

        // Every raycast-target graphic under an enabled canvas whose rect holds the pointer, topmost first:
        // overlay canvases over camera ones, then higher sortingOrder, then later in the hierarchy.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // Unity's RaycastAll clears raycastResults first and asks each enabled raycaster
            // module, such as a GraphicRaycaster on a canvas; this stub appends to the list and
            // casts against every root canvas with no raycaster component.
            Canvas.ForceUpdateCanvases();
            var hits = new List<(Graphic g, (int, int, int, int) key)>();
            int rootIndex = 0;
            foreach (var root in Canvas.Roots())
            {
                if (!root.gameObject.activeInHierarchy) continue;
                int depth = 0;
                var key = (root.EventCamera == null ? 1 : 0, root.sortingOrder, rootIndex++, 0);
                Walk(root.transform, root, eventData.position, true, key, ref depth, hits);
            }
            hits.Sort((a, b) => b.key.CompareTo(a.key));
            foreach (var (g, _) in hits) raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
        }

        static void Walk(Transform t, Canvas root, Vector2 pos, bool raycastable, (int, int, int, int) key, ref int depth, List<(Graphic, (int, int, int, int))> hits)
        {
            if (!t.gameObject.activeSelf) return;
            var canvas = t.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled) return;
            foreach (var g in t.GetComponents<CanvasGroup>())
            {
                if (!g.enabled) continue;
                raycastable = (raycastable || g.ignoreParentGroups) && g.blocksRaycasts;
            }
            depth++;
            if (raycastable)
                foreach (var gr in t.GetComponents<Graphic>())
                    if (gr.raycastTarget && gr.enabled && RectTransformUtility.RectangleContainsScreenPoint(gr.rectTransform, pos, root.EventCamera))
                        hits.Add((gr, (key.Item1, key.Item2, key.Item3, depth)));
            foreach (Transform c in t) Walk(c, root, pos, raycastable, key, ref depth, hits);
        }
    }
}
