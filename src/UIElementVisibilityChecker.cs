/*
 * Reports whether all four world corners of this RectTransform lie inside the assigned canvas's
 * rect or inside the screen's safe area. Both checks reuse one four-element corner buffer and
 * return false at the first corner found outside.
 */
using UnityEngine;

/// <summary>
/// 自身のRectTransformの四隅がすべてキャンバス（またはセーフエリア）の内側にあるかを判定するクラス
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class UIElementVisibilityChecker : MonoBehaviour
{
    [SerializeField] private Canvas _canvas;

    private RectTransform _rt;
    private readonly Vector3[] _corners = new Vector3[4];

    private void Awake()
    {
        _rt = GetComponent<RectTransform>();
    }

    /// <summary>
    /// 四隅がすべてキャンバスの矩形の内側にあるか
    /// </summary>
    public bool IsRectTransformFullyInsideCanvas()
    {
        RectTransform canvasRT = _canvas.GetComponent<RectTransform>();
        _rt.GetWorldCorners(_corners);
        foreach (Vector3 corner in _corners)
        {
            // Each corner is moved into the canvas's local space so it can be compared with the
            // canvas rect. Rect.Contains excludes the max edges, so a corner lying exactly on the
            // right or top border counts as outside.
            if (!canvasRT.rect.Contains(canvasRT.InverseTransformPoint(corner))) return false;
        }
        return true;
    }

    /// <summary>
    /// 四隅がすべて画面のセーフエリアの内側にあるか
    /// </summary>
    public bool IsRectTransformFullyInsideSafeArea()
    {
        // A Screen Space Overlay canvas maps world points to screen points without a camera, so
        // null is passed for it. All other render modes use the canvas's world camera.
        Camera cam = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
        _rt.GetWorldCorners(_corners);
        foreach (Vector3 corner in _corners)
        {
            // Both the safe area and WorldToScreenPoint's result are in screen pixels, so they can
            // be compared directly.
            if (!Screen.safeArea.Contains(RectTransformUtility.WorldToScreenPoint(cam, corner))) return false;
        }
        return true;
    }
}
