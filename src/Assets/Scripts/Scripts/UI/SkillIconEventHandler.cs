/*
 * Gives a skill icon button press and hover feedback by driving its Image color and its scale, the
 * scale through the sibling UIParamChanger. A press darkens the icon by multiplying the unselected
 * color and rescales it. On desktop only, hovering tints and enlarges the icon and leaving
 * restores it. _hasDowned marks a press in progress so hover changes are ignored while held. On
 * release, a UI raycast at the mouse position restores the icon only if the pointer has left it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillIconEventHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Base color that pressing multiplies and that release or exit restore; it is only written
    /// here, so until assigned it stays the default transparent black.
    /// </summary>
    public Color UnselectedColor { set { _unselectedColor = value; } }

    /// <summary>
    /// Multiplied per channel with the unselected color, e.g. (1, 0.5, 0, 1) * (0.7, 0.7, 0.7, 1)
    /// gives (0.7, 0.35, 0, 1).
    /// </summary>
    [SerializeField] private Color _multiplyColor = new Color(0.7f, 0.7f, 0.7f, 1f);
    [SerializeField] private Color _enterColor = new Color(0.44f, 0.39f, 0.34f, 1f);

    private UIParamChanger _uiPC = null;
    private PointerEventData _pointer = null;
    private readonly List<RaycastResult> _results = new();
    private Button _btn;
    private Color _unselectedColor;
    private Coroutine _colorCoroutine;
    /// <summary>
    /// True between a press and its release so enter and exit leave the pressed look alone.
    /// </summary>
    private bool _hasDowned;

    private void Start()
    {
        _uiPC = GetComponent<UIParamChanger>();
        _btn = GetComponent<Button>();
    }

    public void OnPointerDown(PointerEventData pointerEventData)
    {
        if (!_btn.interactable)
        {
            return;
        }
        _hasDowned = true;

        MultiplyUnselectedColor(0f, _multiplyColor, 0f);
        // Factor passed to ChangeLocalScale: 0.9 on mobile, 1.1 elsewhere.
        float multiplyScale = Application.isMobilePlatform ? 0.9f : 1.1f;
        _uiPC.ChangeLocalScale(0f, multiplyScale, 0f, -1, UIParamChanger.Axis.XYZ, false);
    }

    public void OnPointerUp(PointerEventData pointerEventData)
    {
        // Cleared before the interactable check so a button disabled mid-press does not keep
        // blocking hover handling.
        _hasDowned = false;

        if (!_btn.interactable)
        {
            return;
        }

        // Only a release outside the icon restores it; releasing over it keeps the pressed look.
        if (!CheckOnPointer())
        {
            _uiPC.ChangeColor(0f, _unselectedColor, 0.1f, -1, false);
            _uiPC.ChangeLocalScale(0f, 1f, 0.1f, -1, UIParamChanger.Axis.XYZ, false);
        }
    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        if (_hasDowned)
        {
            return;
        }

        if (!_btn.interactable)
        {
            return;
        }

        // Touch input has no hover, so enter and exit effects are desktop only.
        if (Application.isMobilePlatform)
        {
            return;
        }

        _uiPC.ChangeColor(0f, _enterColor, 0.1f, -1, false);
        _uiPC.ChangeLocalScale(0f, 1.2f, 0.1f, -1, UIParamChanger.Axis.XYZ, false);
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        if (_hasDowned)
        {
            return;
        }

        if (!_btn.interactable)
        {
            return;
        }

        if (Application.isMobilePlatform)
        {
            return;
        }

        _uiPC.ChangeColor(0f, _unselectedColor, 0.1f, -1, false);
        _uiPC.ChangeLocalScale(0f, 1f, 0.1f, -1, UIParamChanger.Axis.XYZ, false);
    }

    private bool CheckOnPointer()
    {
        bool ret = false;

        // Created lazily and reused with _results across releases.
        if (_pointer == null)
        {
            _pointer = new PointerEventData(EventSystem.current);
        }
        // Uses the current mouse position rather than the event's own position.
        _pointer.position = Input.mousePosition;
        _results.Clear();
        EventSystem.current.RaycastAll(_pointer, _results);
        for (int i = 0; i < _results.Count; i++)
        {
            // Any hit on this object counts, even behind other UI elements.
            if (_results[i].gameObject == gameObject)
            {
                ret = true;
            }
        }

        return ret;
    }

    private void MultiplyUnselectedColor(float delaySeconds, Color multiplyColor, float duration)
    {
        // Stops a running fade so two never write the color at once.
        if (_colorCoroutine != null)
        {
            StopCoroutine(_colorCoroutine);
        }

        // The press path passes zero for both, so the darkened color appears instantly.
        if (delaySeconds == 0f && duration == 0f)
        {
            GetComponent<Image>().color = _unselectedColor * multiplyColor;
            _colorCoroutine = null;
            return;
        }

        _colorCoroutine = StartCoroutine(MultiplyUnselectedColorCoroutine(delaySeconds, multiplyColor, duration));
    }

    private IEnumerator MultiplyUnselectedColorCoroutine(float delaySeconds, Color multiplyColor, float duration)
    {
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        float elapsedTime = 0f;
        Image image = GetComponent<Image>();
        // Starts from the current color so an interrupted fade continues without a jump.
        Color startColor = image.color;
        Color targetColor = _unselectedColor * multiplyColor;

        while (elapsedTime < duration)
        {
            // E.g. duration 0.2 and elapsed 0.05 give 0.25 of the way to the target.
            float normalizedTime = Mathf.Clamp01(elapsedTime / duration);
            Color currentColor = Color.Lerp(startColor, targetColor, normalizedTime);
            image.color = currentColor;
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Sets the exact target, since the loop exits on the frame before reaching it.
        image.color = targetColor;
        _colorCoroutine = null;
    }
}
