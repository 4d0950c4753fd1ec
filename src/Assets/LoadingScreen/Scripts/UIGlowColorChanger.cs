/*
 * Animates the glow colour of the sibling UIGlowColor toward a target, either at once or through a
 * coroutine that lerps from the current colour over a duration with an optional easing curve. Only
 * one animation runs at a time: each public entry point stops the running coroutine before
 * starting another, so a new request starts from wherever the last one left the colour. The colour
 * captured in Awake is the reset target, and the list overloads pick their targets from the
 * inspector list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIGlowColor))]
public class UIGlowColorChanger : MonoBehaviour
{
    /// <summary>
    /// Indexed directly by ChangeGlowColorWithColorList; entries 0 and 1 also serve player levels 1
    /// and 2.
    /// </summary>
    [SerializeField,ColorUsage(false,true)] private List<Color> _targetColorList = new();
    
    /// <summary>
    /// Default easing: index 0 eases in and out, index 1 starts flat and ends with slope 2, and
    /// index 2 is the reverse.
    /// </summary>
    [SerializeField] private List<AnimationCurve> _curves = new()
    {
        AnimationCurve.EaseInOut(0f, 0f, 1f, 1f),
        new AnimationCurve(new Keyframe(0, 0, 0, 0),new Keyframe(1, 1, 2, 0)),
        new AnimationCurve(new Keyframe(0, 0, 0, 2),new Keyframe(1, 1, 0, 0))
    };

    /// <summary>
    /// Read in Awake, before any change, so ResetGlowColor and player level 0 return to the
    /// inspector value.
    /// </summary>
    Color _originalGlowColor;

    Coroutine _coroutine;

    void Awake()
    {
        var uigc = GetComponent<UIGlowColor>();
        _originalGlowColor = uigc.GlowColor;
    }

    /// <summary>
    /// 色の変更を実行する関数
    /// </summary>
    /// <param name="delaySeconds">遅延時間</param>
    /// <param name="targetColor">目指す色</param>
    /// <param name="duration">かかる時間</param>
    /// <param name="curveIndex">アニメーションカーブ</param>
    public void ChangeGlowColor(float delaySeconds, Color targetColor, float duration, int curveIndex = -1)
    {
        if(_coroutine != null) 
        {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        // With no delay and no duration the colour is set at once and no coroutine runs; any other
        // values go through the coroutine.
        if (delaySeconds == 0 && duration == 0)
        {
            UIGlowColor uigc = GetComponent<UIGlowColor>();
            uigc.GlowColor = targetColor;
            uigc.SetMaterialDirty();
            return;
        }

        _coroutine = StartCoroutine(ChangeGlowColorCoroutine(delaySeconds, targetColor, duration, curveIndex));
    }

    private IEnumerator ChangeGlowColorCoroutine(float delaySeconds, Color targetColor, float duration, int curveIndex = -1)
    {
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        float elapsedTime = 0;

        bool canUseCurve = true;

        // An out-of-range curveIndex, including the default -1, falls back to linear progress
        // instead of throwing.
        if (curveIndex < 0f)
        {
            canUseCurve = false;
        }
        else if (curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        var uigc = GetComponent<UIGlowColor>();
        Color originColor = uigc.GlowColor;

        // Example: a duration of 0.5 at 60 fps takes about 30 frames, with t rising by about 0.033
        // each frame. elapsedTime is added after the colour is set, so the first frame shows
        // originColor exactly. A zero duration skips the loop.
        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);
            if (canUseCurve)
            {
                t = _curves[curveIndex].Evaluate(t);
            }

            uigc.GlowColor = Color.Lerp(originColor, targetColor, t);
            uigc.SetMaterialDirty();
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Set exactly after the loop, because the last t inside the loop is below 1.
        uigc.GlowColor = targetColor;
        uigc.SetMaterialDirty();
        // Cleared so that later calls see no running animation.
        _coroutine = null;
    }

    /// <summary>
    /// テスト用のオーバーロード用
    /// </summary>
    public void ChangeGlowColorWithColorList(int index,float delaySeconds, float duration, int curveIndex = -1)
    {
        if(_coroutine != null) 
        {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        // An index past the end of the list starts nothing, and any previous animation has already
        // been stopped.
        if (index < _targetColorList.Count)
        {
            var color = _targetColorList[index];
            // Unlike ChangeGlowColor, a zero delay and duration still start a coroutine, which
            // applies the colour on its first step.
            _coroutine = StartCoroutine(ChangeGlowColorCoroutine(delaySeconds,color, duration, curveIndex));
        }
    }
    
    /// <summary>
    /// テスト用のオーバーロード用(プレイヤーレベル)
    /// </summary>
    public void ChangeGlowColorWithPlayerLv(int playerLv,float delaySeconds, float duration, int curveIndex = -1)
    {
        if(_coroutine != null) 
        {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        // Level 0 maps to the Awake colour, and levels 1 and 2 to the first two list entries; any
        // other level throws after the running animation has already been stopped.
        var color = playerLv switch
        {
            0 => _originalGlowColor,
            1 => _targetColorList[0],
            2 => _targetColorList[1],
            _ => throw new ArgumentOutOfRangeException()
        };

        _coroutine = StartCoroutine(ChangeGlowColorCoroutine(delaySeconds,color, duration, curveIndex));
    }
    
    
    /// <summary>
    /// GlowColorをリセットする関数
    /// </summary>
    /// <param name="delaySeconds">遅延時間</param>
    /// <param name="duration">かかる時間</param>
    /// <param name="curveIndex">アニメーションカーブ</param>
    public void ResetGlowColor(float delaySeconds = 0, float duration = 0, int curveIndex = -1)
    {
        ChangeGlowColor(delaySeconds, _originalGlowColor, duration, curveIndex);
    }
}
