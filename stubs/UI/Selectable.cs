// Stand-in for Unity UI's Selectable, Button, Slider and GridLayoutGroup (not Unity's code): written from what the game calls.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        // Its own flag and every CanvasGroup above it (up to one that ignores its parents).
        public virtual bool IsInteractable() => interactable && CanvasGroup.Allows(transform, g => g.interactable);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    // Left-to-right slider: the fill rect's right anchor and the handle's anchors follow the normalized value;
    // a press or drag sets the value from the pointer's place across the handle's (or fill's) parent rect.
    public class Slider : Selectable, IPointerDownHandler, IDragHandler
    {
        public class SliderEvent : UnityEvent<float> { }

        public RectTransform fillRect, handleRect;
        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();
        float _value;

        public float value { get => _value; set => Set(value); }
        public float normalizedValue { get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, _value); set => this.value = Mathf.Lerp(minValue, maxValue, value); }

        void Set(float v)
        {
            v = Mathf.Clamp(v, minValue, maxValue);
            if (wholeNumbers) v = Mathf.Round(v);
            if (v == _value) return;
            _value = v;
            float n = normalizedValue;
            if (fillRect != null) { fillRect.anchorMin = new Vector2(0f, fillRect.anchorMin.y); fillRect.anchorMax = new Vector2(n, fillRect.anchorMax.y); }
            if (handleRect != null) { handleRect.anchorMin = new Vector2(n, handleRect.anchorMin.y); handleRect.anchorMax = new Vector2(n, handleRect.anchorMax.y); }
            onValueChanged.Invoke(v);
        }

        public void OnPointerDown(PointerEventData eventData) => Drag(eventData);
        public void OnDrag(PointerEventData eventData) => Drag(eventData);

        void Drag(PointerEventData e)
        {
            if (e.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            var area = (handleRect != null ? handleRect.parent : fillRect != null ? fillRect.parent : transform) as RectTransform;
            var root = Canvas.RootOf(transform);
            if (area == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(area, e.position, root != null ? root.EventCamera : null, out var lp)) return;
            var r = area.rect;
            if (r.width > 0f) normalizedValue = Mathf.Clamp01((lp.x - r.xMin) / r.width);
        }
    }

    // Lays its active children out in cells, row by row from the top left, at the end of each frame.
    [RequireComponent(typeof(RectTransform))]
    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize = new Vector2(100f, 100f), spacing;
        public int constraintCount = 2;

        void LateUpdate()
        {
            var rt = transform as RectTransform;
            var kids = new List<RectTransform>();
            foreach (Transform c in transform) if (c.gameObject.activeSelf && c is RectTransform k) kids.Add(k);
            if (rt == null || kids.Count == 0) return;
            int cols = Mathf.Max(1, Mathf.FloorToInt((rt.rect.width + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
            for (int i = 0; i < kids.Count; i++)
            {
                var k = kids[i];
                k.anchorMin = k.anchorMax = new Vector2(0f, 1f);
                k.sizeDelta = cellSize;
                k.anchoredPosition = new Vector2((i % cols) * (cellSize.x + spacing.x) + cellSize.x * 0.5f,
                                                 -((i / cols) * (cellSize.y + spacing.y) + cellSize.y * 0.5f));
            }
        }
    }
}
