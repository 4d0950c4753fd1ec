/*
 * Fades this object's CanvasGroup alpha after an optional delay, on scaled or real time, and
 * toggles its input handling. Only one fade coroutine runs at a time. Each ChangeAlpha call stops
 * the running fade before it either sets the value at once or starts a new fade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 同じオブジェクトの CanvasGroup の透明度と操作可否を変更するスクリプト
/// UIParamChanger.ChangeAlpha の CanvasGroup 版
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupController : MonoBehaviour
{
    #region 変数一覧

    /// <summary>
    /// Index 0 is ease-in-out, 1 is ease-in and 2 is ease-out. There is no linear entry, so linear
    /// progress needs an index outside the list, such as the default -1.
    /// </summary>
    [SerializeField]
    private List<AnimationCurve> _curves = new List<AnimationCurve>{
        AnimationCurve.EaseInOut(0, 0, 1, 1),
        new AnimationCurve(  // ease-in
            new Keyframe(0f, 0f, 0f, 0f),
            new Keyframe(1f, 1f, 2f, 0f)
        ),
        new AnimationCurve(  // ease-out
            new Keyframe(0f, 0f, 0f, 2f),
            new Keyframe(1f, 1f, 0f, 0f)
        )
    };

    private CanvasGroup _canvasGroup;

    // 並行して実行できないようにコルーチンを記録する変数
    private Coroutine _alphaCoroutine;

    #endregion

    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// 指定された待機秒数の後、CanvasGroup の透明度を指定した時間かけて変更する。
    /// 待機秒数とdurationが0以下だと即座にtargetAlphaの値になる
    /// curveIndexが範囲外だと線形で変更する
    /// ignoreTimeScaleがfalseだと通常時間、trueだとリアルタイムで処理する
    /// </summary>
    public void ChangeAlpha(
        float delaySeconds,
        float targetAlpha,
        float duration,
        int curveIndex = -1,
        bool ignoreTimeScale = false)
    {
        // Stopping first also covers the instant path, so an older fade cannot overwrite a value
        // set immediately.
        if (_alphaCoroutine != null)
        {
            StopCoroutine(_alphaCoroutine);
            _alphaCoroutine = null;
        }

        if (delaySeconds <= 0 && duration <= 0)
        {
            // コルーチンを使わず、即座に設定して終わる
            _canvasGroup.alpha = targetAlpha;
            return;
        }

        _alphaCoroutine = StartCoroutine(ChangeAlphaCoroutine(delaySeconds, targetAlpha, duration, curveIndex, ignoreTimeScale));
    }

    /// <summary>
    /// コルーチン: 指定された遅延時間（秒）の後に、透明度を targetAlpha、 変更時間 duration で変更します。
    /// </summary>
    private IEnumerator ChangeAlphaCoroutine(
        float delaySeconds,
        float targetAlpha,
        float duration,
        int curveIndex,
        bool ignoreTimeScale)
    {
        if (delaySeconds > 0)
        {
            // Real-time waits and unscaledDeltaTime keep advancing while Time.timeScale is 0.
            if (ignoreTimeScale)
            {
                yield return new WaitForSecondsRealtime(delaySeconds);
            }
            else
            {
                yield return new WaitForSeconds(delaySeconds);
            }
        }

        float elapsedTime = 0f;
        // Read after the delay, so the fade starts from whatever alpha is current at that point.
        float startAlpha = _canvasGroup.alpha;

        // curveIndexがリストの有効範囲内かをチェック
        bool canUseCurve = 0 <= curveIndex && curveIndex < _curves.Count;

        while (elapsedTime < duration)
        {
            // Example: duration 0.5 with 0.25 seconds elapsed gives t 0.5, which the curve then
            // reshapes.
            float t = Mathf.Clamp01(elapsedTime / duration);

            // 有効なカーブが指定されていればカーブで補間
            if (canUseCurve)
            {
                t = _curves[curveIndex].Evaluate(t);
            }

            // Unclamped so a curve that leaves 0..1 can overshoot the target.
            _canvasGroup.alpha = Mathf.LerpUnclamped(startAlpha, targetAlpha, t);

            // ignoreTimeScaleに応じて deltaTime を使い分け
            elapsedTime += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            yield return null;
        }

        // 終了時に確実に目標値に設定
        _canvasGroup.alpha = targetAlpha;
        // Cleared so the next call has no finished coroutine to stop.
        _alphaCoroutine = null;
    }

    /// <summary>
    /// CanvasGroup の操作（interactable）とレイキャストの受け取り（blocksRaycasts）をまとめて切り替える
    /// </summary>
    public void SetInteractableAndRaycast(bool isEnable)
    {
        // Turning both off also lets clicks pass through this group to the UI beneath it.
        _canvasGroup.interactable = isEnable;
        _canvasGroup.blocksRaycasts = isEnable;
    }
}
