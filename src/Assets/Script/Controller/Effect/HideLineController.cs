/*
 * Grows a horizontal line from zero width to its parent's width, and switches its color between
 * two serialized tones, with a single coroutine driving the width. ShowHideLine resets the color,
 * width and velocity, then calls ScaleHideLine, which stops any running animation before it starts
 * a new one. HideHideLine cancels the animation and collapses the width. The SmoothDamp velocity
 * lives in a field so that it carries over between frames of the same animation.
 */
using System.Collections;
using Unity.VisualScripting;
using UnityEngine;

/// <summary>
/// ヒットの字の影の横線を制御するコントローラクラス
/// </summary>
public class HideLineController : MonoBehaviour
{
    // 影線のセパレーターの交互調整用
    [field: SerializeField]
    Color _darkColor;
    [field: SerializeField]
    Color _brightColor;

    RectTransform _hideLineRT;
    UIParamChanger _uipc;

    Coroutine _coroutine;
    float _currentVelocity;

    private void Awake()
    {
        _hideLineRT = GetComponent<RectTransform>();
        _uipc = GetComponent<UIParamChanger>();
    }

    private void Start()
    {
        _hideLineRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0f);
    }

    public void ShowHideLine(float delaySeconds, float smoothTime)
    {
        _uipc.ChangeColor(0, _darkColor);
        // The target width is the parent's rect width at the moment of the call.
        float _currentX = transform.parent.GetComponent<RectTransform>().rect.size.x;
        _hideLineRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0f);
        // Zeroed so that SmoothDamp starts from rest and does not inherit speed from an
        // interrupted run.
        _currentVelocity = 0f;
        ScaleHideLine(delaySeconds, _currentX, smoothTime);
    }

    public void HideHideLine()
    {
        if(_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }
        _hideLineRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
    }

    public void ScaleHideLine(float delaySeconds, float targetValue, float smoothTime)
    {
        if(_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }
        _coroutine = StartCoroutine(ScaleHideLineCoroutine(delaySeconds,targetValue,smoothTime));
    }

    IEnumerator ScaleHideLineCoroutine(float delaySeconds, float targetValue, float smoothTime)
    {
        if(delaySeconds > 0)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        // The loop ends only when the width equals the target exactly; SmoothDamp only approaches
        // the target, so the snap below is what ends the loop.
        while(_hideLineRT.rect.size.x != targetValue)
        {
            float _currentX = _hideLineRT.sizeDelta.x;
            _currentX = Mathf.SmoothDamp(_currentX, targetValue, ref _currentVelocity, smoothTime, Mathf.Infinity);
            _hideLineRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _currentX);

            // Example: with a target of 900, once the width passes 899 it is set to exactly 900,
            // and the while check fails on the next frame.
            if(_hideLineRT.rect.size.x > targetValue - 1f)
            {
                _hideLineRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetValue);
            }
            yield return null;
        }
        _coroutine = null;
    }

    public void ChangeToBrightColor(float duration)
    {
        _uipc.ChangeColor(0, _brightColor, duration);
    }

    public void ChangeToDarkColor(float duration)
    {
        _uipc.ChangeColor(0, _darkColor, duration);
    }
}
