/*
 * Tweens exposed float and Vector3 properties of the VisualEffect on the same GameObject over
 * time, using coroutines. Each public change call first stops any running tween for that property
 * ID. It then either writes the final value at once (no delay and no duration) or starts a
 * coroutine that waits, samples an optional curve from _curves each frame, and snaps to the end
 * value. Running coroutines are tracked in _coroutineDic by property ID, so one property has at
 * most one tween at a time. Set calls are zero-length changes, so they also cancel a tween.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

public class VFXParamChanger : MonoBehaviour
{
    /// <summary>
    /// Easing curves picked by index; the default entry 0 eases in and out from 0 to 1, so at
    /// halfway it gives 0.5.
    /// </summary>
    [SerializeField] private List<AnimationCurve> _curves = new()
    {
        AnimationCurve.EaseInOut(0, 0, 1, 1)
    };

    private VisualEffect _vfx;
    /// <summary>
    /// Active tween per property ID. The float, multiply and Vector3 paths share this key space, so
    /// a Vector3 change on an ID stops a float tween on the same ID. Entries are removed when a
    /// tween ends or is stopped.
    /// </summary>
    private Dictionary<int, Coroutine> _coroutineDic = new();

    #region Shader Property

    private void Awake()
    {
        // Needs a VisualEffect on the same GameObject; every other method reads or writes through
        // _vfx, so none may be called before Awake.
        _vfx = GetComponent<VisualEffect>();
    }

    public void SetFloat(int propertyID, float value)
    {
        ChangeParam(propertyID, 0, value, value, 0);
    }

    public void SetFloat(string propertyName, float value)
    {
        ChangeParam(propertyName, 0, value, value, 0);
    }

    public float GetFloat(string paramName)
    {
        return _vfx.GetFloat(paramName);
    }

    public float GetFloat(int propertyID)
    {
        return _vfx.GetFloat(propertyID);
    }

    public void SetVector3(int propertyID, Vector3 value)
    {
        ChangeVetor3(propertyID, 0, value, value, 0);
    }

    public void SetVector3(string propertyName, Vector3 value)
    {
        ChangeVetor3(propertyName, 0, value, value, 0);
    }

    public Vector3 GetVector3(string paramName)
    {
        return _vfx.GetVector3(paramName);
    }

    public Vector3 GetVector3(int propertyID)
    {
        return _vfx.GetVector3(propertyID);
    }
    #endregion

    #region ChangeFloat
    public void ChangeParam(int propertyID, float delaySeconds, float start, float target, float duration, int curveIndex = -1, bool ignoreTimeScale = false, Action onComplete = null)
    {
        // Stopping the old tween here means its onComplete never fires; only the latest request
        // for a property completes.
        if (_coroutineDic.ContainsKey(propertyID))
        {
            StopCoroutine(_coroutineDic[propertyID]);
            _coroutineDic[propertyID] = null;
            _coroutineDic.Remove(propertyID);
        }
        // With no delay and no duration the target is written synchronously, and onComplete runs
        // before this method returns.
        if (delaySeconds <= 0 && duration <= 0)
        {
            _vfx.SetFloat(propertyID, target);
            onComplete?.Invoke();
            return;
        }
        // The handle is stored after StartCoroutine returns. This works because the coroutine
        // always yields at least once before it removes its own entry: in the delay when delay >
        // 0, otherwise in the loop, since duration > 0 here.
        _coroutineDic[propertyID] = StartCoroutine(ChangeParamCoroutine(propertyID, delaySeconds, start, target, duration, curveIndex, ignoreTimeScale, onComplete));
    }

    public void ChangeParam(string propertyName, float delaySeconds, float start, float target, float duration, int curveIndex = -1, bool ignoreTimeScale = false, Action onComplete = null)
    {
        int propertyID = Shader.PropertyToID(propertyName);
        ChangeParam(propertyID, delaySeconds, start, target, duration, curveIndex, ignoreTimeScale, onComplete);
    }

    private IEnumerator ChangeParamCoroutine(int propertyID, float delaySeconds, float start, float target, float duration, int curveIndex = -1, bool ignoreTimeScale = false, Action onComplete = null)
    {
        if(delaySeconds > 0)
        {
            yield return ignoreTimeScale ? new WaitForSecondsRealtime(delaySeconds) : new WaitForSeconds(delaySeconds);
        }

        float elapsed = 0;
        bool canUseCurve = true;
        // An index outside _curves is not an error; the tween falls back to linear time.
        if(curveIndex < 0 || curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }
        // The loop runs only when duration > 0, so elapsed / duration never divides by zero; a
        // delay with zero duration just jumps to target after waiting.
        while (elapsed < duration)
        {
            float time = Mathf.Clamp01(elapsed / duration);
            if(canUseCurve)
            {
                time = _curves[curveIndex].Evaluate(time);
            }
            // Unclamped, so a curve that overshoots 1 overshoots the target: start 2, target 6 and
            // a curve value of 1.25 give 7, while the default curve at halfway gives 4.
            float paramValue = Mathf.LerpUnclamped(start, target, time);

            _vfx.SetFloat(propertyID, paramValue);
            // Unscaled time keeps the tween running while Time.timeScale is 0.
            float deltaTime = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

            elapsed += deltaTime;
            yield return null;
        }

        // Frame steps rarely land exactly on duration, so the end value is written explicitly
        // after the loop.
        _vfx.SetFloat(propertyID, target);
        _coroutineDic[propertyID] = null;
        _coroutineDic.Remove(propertyID);
        onComplete?.Invoke();
    }
    #endregion

    #region MultiplyParamAndCurve
    public void MultiplyParamAndCurve(int propertyID, float delaySeconds, float baseValue, float duration, int curveIndex = 0, bool ignoreTimeScale = false, Action onComplete = null)
    {
        // Unlike ChangeParam, a missing curve aborts the call silently: no tween is stopped,
        // nothing is written, and onComplete is not invoked.
        AnimationCurve curve = (curveIndex >= 0 && curveIndex < _curves.Count) ? _curves[curveIndex] : null;
        if (curve == null) return;
        if (_coroutineDic.ContainsKey(propertyID))
        {
            StopCoroutine(_coroutineDic[propertyID]);
            _coroutineDic[propertyID] = null;
            _coroutineDic.Remove(propertyID);
        }

        if (delaySeconds <= 0 && duration <= 0)
        {
            // The instant case writes the curve's value at 1 scaled by baseValue; with the default
            // curve and baseValue 3 that is 3.
            _vfx.SetFloat(propertyID, baseValue * curve.Evaluate(1));
            onComplete?.Invoke();
            return;
        }
        _coroutineDic[propertyID] = StartCoroutine(MultiplyParamAndCurveCoroutine(propertyID, delaySeconds, baseValue, duration, curveIndex, ignoreTimeScale, onComplete));
    }

    public void MultiplyParamAndCurve(string propertyName, float delaySeconds, float baseValue, float duration, int curveIndex = 0, bool ignoreTimeScale = false, Action onComplete = null)
    {
        int propertyID = Shader.PropertyToID(propertyName);

        MultiplyParamAndCurve(propertyID, delaySeconds, baseValue, duration, curveIndex, ignoreTimeScale, onComplete);
    }

    private IEnumerator MultiplyParamAndCurveCoroutine(int propertyID, float delaySeconds, float baseValue, float duration, int curveIndex = 0, bool ignoreTimeScale = false, Action onComplete = null)
    {
        float elapsed = 0;
        if (delaySeconds > 0)
        {
            yield return ignoreTimeScale ? new WaitForSecondsRealtime(delaySeconds) : new WaitForSeconds(delaySeconds);
        }

        while (elapsed < duration)
        {
            float time = Mathf.Clamp01(elapsed / duration);
            // There is no start value here: the curve output is the shape itself, so a curve from
            // 0 to 1 ramps the property from 0 up to baseValue.
            float paramValue = baseValue * _curves[curveIndex].Evaluate(time);

            _vfx.SetFloat(propertyID, paramValue);
            float deltaTime = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

            elapsed += deltaTime;
            yield return null;
        }

        _vfx.SetFloat(propertyID, baseValue * _curves[curveIndex].Evaluate(1));
        _coroutineDic[propertyID] = null;
        _coroutineDic.Remove(propertyID);
        onComplete?.Invoke();
    }
    #endregion

    #region ChangeVector3
    public void ChangeVetor3(int propertyID, float delaySeconds, Vector3 start, Vector3 target, float duration, int curveIndex = -1, bool ignoreTimeScale = false, Action onComplete = null)
    {
        if (_coroutineDic.ContainsKey(propertyID))
        {
            StopCoroutine(_coroutineDic[propertyID]);
            _coroutineDic[propertyID] = null;
            _coroutineDic.Remove(propertyID);
        }
        if (delaySeconds <= 0 && duration <= 0)
        {
            _vfx.SetVector3(propertyID, target);
            onComplete?.Invoke();
            return;
        }
        _coroutineDic[propertyID] = StartCoroutine(ChangeVector3Coroutine(propertyID, delaySeconds, start, target, duration, curveIndex, ignoreTimeScale, onComplete));
    }

    public void ChangeVetor3(string propertyName, float delaySeconds, Vector3 start, Vector3 target, float duration, int curveIndex = -1, bool ignoreTimeScale = false, Action onComplete = null)
    {
        int propertyID = Shader.PropertyToID(propertyName);
        ChangeVetor3(propertyID, delaySeconds, start, target, duration, curveIndex, ignoreTimeScale, onComplete);
    }

    private IEnumerator ChangeVector3Coroutine(int propertyID, float delaySeconds, Vector3 start, Vector3 target, float duration, int curveIndex = -1, bool ignoreTimeScale = false, Action onComplete = null)
    {
        if (delaySeconds > 0)
        {
            yield return ignoreTimeScale ? new WaitForSecondsRealtime(delaySeconds) : new WaitForSeconds(delaySeconds);
        }

        float elapsed = 0;
        bool canUseCurve = true;
        if (curveIndex < 0 || curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }
        while (elapsed < duration)
        {
            float time = Mathf.Clamp01(elapsed / duration);
            if (canUseCurve)
            {
                time = _curves[curveIndex].Evaluate(time);
            }
            Vector3 paramValue = Vector3.LerpUnclamped(start, target, time);

            _vfx.SetVector3(propertyID, paramValue);
            float deltaTime = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

            elapsed += deltaTime;
            yield return null;
        }

        _vfx.SetVector3(propertyID, target);
        _coroutineDic[propertyID] = null;
        _coroutineDic.Remove(propertyID);
        onComplete?.Invoke();
    }
    #endregion

    #region
    /// <summary>
    /// Stops the tween without writing a final value or calling onComplete, leaving the property at
    /// whatever the last frame set.
    /// </summary>
    public void RemoveCoroutine(int propertyID)
    {
        if (_coroutineDic.ContainsKey(propertyID))
        {
            StopCoroutine(_coroutineDic[propertyID]);
            _coroutineDic[propertyID] = null;
            _coroutineDic.Remove(propertyID);
        }
    }

    public void RemoveCoroutine(string propertyName)
    {
        int propertyID = Shader.PropertyToID(propertyName);
        RemoveCoroutine(propertyID);
    }

    public void ClearAllCoroutines()
    {
        foreach (var pair in _coroutineDic)
        {
            // Stops every tracked tween without invoking any callbacks; properties keep their last
            // written values.
            if (pair.Value != null) StopCoroutine(pair.Value);
        }
        _coroutineDic.Clear();
    }
    #endregion
}
