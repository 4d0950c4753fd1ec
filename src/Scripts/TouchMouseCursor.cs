/*
 * Replaces the system pointer with a UI image that follows the mouse, but only when the enabled
 * flag is set and the platform is not mobile. Awake caches the canvas and cursor rects and the
 * camera, and Start hides the image and the system cursor. Update then moves the image each frame
 * while a mouse is present, and swaps back to the system cursor when the mouse goes away.
 */
using UnityEngine;
using UnityEngine.UI;

public class TouchMouseCursor : MonoBehaviour
{
    [SerializeField] private bool _enabled = default;
    [SerializeField] private Canvas _canvas = default;
    [SerializeField] private Image _cursorImage = default;

    private RectTransform _canvasRT  = default;
    private RectTransform _cursorRT = default;
    private Camera _camera   = default;
    private bool _isMobileDevice = false;

    void Awake()
    {
        _canvasRT   = _canvas.GetComponent<RectTransform>();
        _cursorRT    = _cursorImage.GetComponent<RectTransform>();
        // An overlay canvas needs a null camera for the screen-to-local conversion in Update,
        // while the other render modes use the canvas's world camera.
        _camera      = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
    }

    void Start()
    {
        if (_cursorImage != null)
            _cursorImage.enabled = false;

        if (UnityEngine.Device.Application.isMobilePlatform)
            _isMobileDevice = true;

        if(!_enabled)
            return;

        Cursor.visible = false;
    }

    void Update()
    {
        if(!_enabled)
            return;

        if (_isMobileDevice)
            return;

        if (Input.mousePresent)
        {
            if (!_cursorImage.enabled)
                _cursorImage.enabled = true;

            // マウスがシステムカーソルの場合はシステムカーソルを非表示
            Cursor.visible = false;

            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvasRT, Input.mousePosition, _camera, out localPoint);
            _cursorRT.anchoredPosition = localPoint;
        }
        else if(_cursorImage.enabled)
        {
            _cursorImage.enabled = false;
            Cursor.visible = true;
        }
    }
}
