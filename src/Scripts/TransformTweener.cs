/*
 * Tweens single float components of a Transform (world or local position, world or local Euler
 * angles, local scale) and can return them to the values captured in Awake. StartTween keys each
 * running coroutine by axis name, so a new tween on an axis stops the old one. It then either
 * writes the value at once or runs TweenCoroutine, which lerps from the current value along an
 * optional curve and writes through SetValue. The Vector3 helpers and ResetAll start one tween per
 * axis and share a TweenCompletionWatcher, so the caller's callback runs once after every axis has
 * finished. Awake must run before any call, because it caches the transform that every getter and
 * setter uses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class TransformTweener : MonoBehaviour
{
    /// <summary>
    /// Each member names one float component. GetCurrentValue, GetDefaultValue and SetValue map it
    /// to the matching Transform property, and ResetAll walks all fifteen.
    /// </summary>
    public enum TransformAxis
    {
        PositionX,
        PositionY,
        PositionZ,

        LocalPositionX,
        LocalPositionY,
        LocalPositionZ,

        EulerAnglesX,
        EulerAnglesY,
        EulerAnglesZ,

        LocalEulerAnglesX,
        LocalEulerAnglesY,
        LocalEulerAnglesZ,

        LocalScaleX,
        LocalScaleY,
        LocalScaleZ,
    }

    /// <summary>
    /// Curves are chosen by curveIndex. The first eases in and out, the second starts flat and
    /// arrives steeply, and the third leaves steeply and arrives flat. Any index outside the list
    /// gives a linear tween.
    /// </summary>
    [SerializeField] private List<AnimationCurve> _curves = new List<AnimationCurve>
    {
        AnimationCurve.EaseInOut(0f, 0f, 1f, 1f),
        new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 2f, 0f)),
        new AnimationCurve(new Keyframe(0f, 0f, 0f, 2f), new Keyframe(1f, 1f, 0f, 0f))
    };

    /// <summary>
    /// Maps an axis name to the coroutine running on it. An entry exists only while a timed or
    /// delayed tween on that axis is pending, and that is what IsTweening reports.
    /// </summary>
    private readonly Dictionary<string, Coroutine> _activeCoroutines = new Dictionary<string, Coroutine>();
    private Transform _tr = default;
    /// <summary>
    /// These are captured once in Awake, and the Reset methods tween back to these snapshots rather
    /// than to any later state.
    /// </summary>
    private Vector3 _defaultPosition = Vector3.zero;
    private Vector3 _defaultLocalPosition = Vector3.zero;
    private Vector3 _defaultEulerAngles = Vector3.zero;
    private Vector3 _defaultLocalEulerAngles = Vector3.zero;
    private Vector3 _defaultLocalScale = Vector3.zero;

    // Awake
    private void Awake()
    {
        _tr = transform;
        _defaultPosition = _tr.position;
        _defaultLocalPosition = _tr.localPosition;
        _defaultEulerAngles = _tr.eulerAngles;
        _defaultLocalEulerAngles = _tr.localEulerAngles;
        _defaultLocalScale = _tr.localScale;
    }

    /// <summary>
    /// The start value is read at call time, not after the delay, so a delayed tween begins from
    /// wherever the axis stood when it was requested. For example, with LocalScaleX at 1,
    /// StartTween(LocalScaleX, 2, 0.5f) lerps from 1 to 2 over half a second.
    /// </summary>
    public void StartTween(TransformAxis trAxis, float end, float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, System.Action onComplete = null)
    {
        var keyName = trAxis.ToString();
        // A tween already running on this axis is stopped first so the latest call wins. The
        // stopped coroutine never reaches its onComplete.
        if (_activeCoroutines.TryGetValue(keyName, out var tweenHendle))
        {
            if (tweenHendle != null)
               StopCoroutine(tweenHendle);

            _activeCoroutines.Remove(keyName);
        }

        var start = GetCurrentValue(trAxis);
        var setter = new System.Action<float>((v) => SetValue(trAxis, v));

        // When both duration and delay are zero or negative, the value is written and onComplete
        // fires synchronously, before StartTween returns. Nothing is stored in the dictionary in
        // that case.
        if (duration <= 0f && delay <= 0f)
        {
            setter(end);
            onComplete?.Invoke();
            return;
        }

        // A zero duration with a positive delay still goes through the coroutine. Its loop is
        // skipped, and the end value is written after the wait.
        _activeCoroutines[keyName] = StartCoroutine(TweenCoroutine(keyName, setter, start, end, duration, delay, curveIndex, ignoreTimeScale, onComplete));
    }

    private IEnumerator TweenCoroutine(string key, System.Action<float> setter, float start, float end, float duration, float delay, int curveIndex, bool ignoreTimeScale, System.Action onComplete = null)
    {
        if (delay > 0f)
            yield return ignoreTimeScale ? new WaitForSecondsRealtime(delay) : new WaitForSeconds(delay);

        float elapsed = 0f;
        // An index outside _curves, including the default -1, leaves curve null, so the ratio
        // stays linear.
        var curve = curveIndex >= 0 && curveIndex < _curves.Count ? _curves[curveIndex] : null;

        while (elapsed < duration)
        {
            float deltatTime = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            // Time is added before sampling, so the first frame already moves past start and the
            // last loop frame lands at t = 1. For example, with duration 0.5 and 0.2 s frames, t
            // runs 0.4, 0.8, then 1.0 (elapsed 0.6 clamped).
            elapsed += deltatTime;
            float t = Mathf.Clamp01(elapsed / duration);

            // The curve output is not clamped, so a curve that goes above 1 or below 0 overshoots
            // end or start.
            if (curve != null)
                t = curve.Evaluate(t);

            setter(Mathf.Lerp(start, end, t));
            yield return null;
        }

        // The exact end value is written after the loop, and the entry is removed before
        // onComplete runs. This way, a callback that starts a new tween on the same axis keeps its
        // new dictionary entry.
        setter(end);
        _activeCoroutines.Remove(key);
        onComplete?.Invoke();
    }

    private float GetCurrentValue(TransformAxis trAxis)
    {
        // Returns the live value of the component. The discard arm yields 0 for values outside the
        // enum.
        return trAxis switch
        {
            TransformAxis.PositionX => _tr.position.x,
            TransformAxis.PositionY => _tr.position.y,
            TransformAxis.PositionZ => _tr.position.z,

            TransformAxis.LocalPositionX => _tr.localPosition.x,
            TransformAxis.LocalPositionY => _tr.localPosition.y,
            TransformAxis.LocalPositionZ => _tr.localPosition.z,

            TransformAxis.EulerAnglesX => _tr.eulerAngles.x,
            TransformAxis.EulerAnglesY => _tr.eulerAngles.y,
            TransformAxis.EulerAnglesZ => _tr.eulerAngles.z,

            TransformAxis.LocalEulerAnglesX => _tr.localEulerAngles.x,
            TransformAxis.LocalEulerAnglesY => _tr.localEulerAngles.y,
            TransformAxis.LocalEulerAnglesZ => _tr.localEulerAngles.z,

            TransformAxis.LocalScaleX => _tr.localScale.x,
            TransformAxis.LocalScaleY => _tr.localScale.y,
            TransformAxis.LocalScaleZ => _tr.localScale.z,

            _ => 0f
        };
    }

    /// <summary>
    /// Uses the same mapping over the Awake snapshot, and only ResetTransform calls it.
    /// </summary>
    private float GetDefaultValue(TransformAxis trAxis)
    {
        return trAxis switch
        {
            TransformAxis.PositionX => _defaultPosition.x,
            TransformAxis.PositionY => _defaultPosition.y,
            TransformAxis.PositionZ => _defaultPosition.z,

            TransformAxis.LocalPositionX => _defaultLocalPosition.x,
            TransformAxis.LocalPositionY => _defaultLocalPosition.y,
            TransformAxis.LocalPositionZ => _defaultLocalPosition.z,

            TransformAxis.EulerAnglesX => _defaultEulerAngles.x,
            TransformAxis.EulerAnglesY => _defaultEulerAngles.y,
            TransformAxis.EulerAnglesZ => _defaultEulerAngles.z,

            TransformAxis.LocalEulerAnglesX => _defaultLocalEulerAngles.x,
            TransformAxis.LocalEulerAnglesY => _defaultLocalEulerAngles.y,
            TransformAxis.LocalEulerAnglesZ => _defaultLocalEulerAngles.z,

            TransformAxis.LocalScaleX => _defaultLocalScale.x,
            TransformAxis.LocalScaleY => _defaultLocalScale.y,
            TransformAxis.LocalScaleZ => _defaultLocalScale.z,

            _ => 0f
        };
    }

    /// <summary>
    /// Each case reads the whole vector, changes one component and writes the vector back, because
    /// Transform's vector properties return copies. For Euler angles, the other components are read
    /// back from the current rotation, so they may come back normalised to 0–360.
    /// </summary>
    private void SetValue(TransformAxis trAxis, float val)
    {
        switch (trAxis)
        {
            case TransformAxis.PositionX:
            case TransformAxis.PositionY:
            case TransformAxis.PositionZ:
                {
                    var pos = _tr.position;
                    if (trAxis == TransformAxis.PositionX) pos.x = val;
                    if (trAxis == TransformAxis.PositionY) pos.y = val;
                    if (trAxis == TransformAxis.PositionZ) pos.z = val;
                    _tr.position = pos;
                    break;
                }
            case TransformAxis.LocalPositionX:
            case TransformAxis.LocalPositionY:
            case TransformAxis.LocalPositionZ:
                {
                    var pos = _tr.localPosition;
                    if (trAxis == TransformAxis.LocalPositionX) pos.x = val;
                    if (trAxis == TransformAxis.LocalPositionY) pos.y = val;
                    if (trAxis == TransformAxis.LocalPositionZ) pos.z = val;
                    _tr.localPosition = pos;
                    break;
                }
            case TransformAxis.EulerAnglesX:
            case TransformAxis.EulerAnglesY:
            case TransformAxis.EulerAnglesZ:
                {
                    var angles = _tr.eulerAngles;
                    if (trAxis == TransformAxis.EulerAnglesX) angles.x = val;
                    if (trAxis == TransformAxis.EulerAnglesY) angles.y = val;
                    if (trAxis == TransformAxis.EulerAnglesZ) angles.z = val;
                    _tr.eulerAngles = angles;
                    break;
                }
            case TransformAxis.LocalEulerAnglesX:
            case TransformAxis.LocalEulerAnglesY:
            case TransformAxis.LocalEulerAnglesZ:
                {
                    var angles = _tr.localEulerAngles;
                    if (trAxis == TransformAxis.LocalEulerAnglesX) angles.x = val;
                    if (trAxis == TransformAxis.LocalEulerAnglesY) angles.y = val;
                    if (trAxis == TransformAxis.LocalEulerAnglesZ) angles.z = val;
                    _tr.localEulerAngles = angles;
                    break;
                }
            case TransformAxis.LocalScaleX:
            case TransformAxis.LocalScaleY:
            case TransformAxis.LocalScaleZ:
                {
                    var scale = _tr.localScale;
                    if (trAxis == TransformAxis.LocalScaleX) scale.x = val;
                    if (trAxis == TransformAxis.LocalScaleY) scale.y = val;
                    if (trAxis == TransformAxis.LocalScaleZ) scale.z = val;
                    _tr.localScale = scale;
                    break;
                }
        }
    }

    /// <summary>
    /// Tweens one axis back to its Awake value, with the same timing, curve and callback options as
    /// StartTween.
    /// </summary>
    public void ResetTransform(TransformAxis trAxis, float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, System.Action onComplete = null)
    {
        var defaultValue = GetDefaultValue(trAxis);
        StartTween(trAxis, defaultValue, duration, delay, curveIndex, ignoreTimeScale, onComplete);
    }

    public void ResetAll(float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, System.Action onComplete = null)
    {
        // The watcher exists only when a callback was given. Without one, every wrapped callback
        // below is null and the per-axis tweens run without notification.
        TweenCompletionWatcher watcher = onComplete != null ? new TweenCompletionWatcher(onComplete) : null;
        // Instant tweens invoke their wrapped callback inside StartTween, so without this extra
        // count the total would reach zero after the first axis. Worked example: the hold makes
        // the count 1, and each instant axis raises it to 2 and drops it back to 1. hold?.Invoke
        // then takes it to 0 and fires onComplete once.
        var hold = watcher?.WrapCallback(); // 全軸を始めるまで完了を待たせる

        // Every enum member is reset, so both the world and local variants of position and
        // rotation are tweened on the same transform.
        foreach (TransformAxis axis in System.Enum.GetValues(typeof(TransformAxis)))
        {
            ResetTransform(axis, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        }
        // Releases the hold. If every axis was instant, this is the call that runs onComplete.
        hold?.Invoke();
    }

    /// <summary>
    /// Returns true only while a timed or delayed tween on this axis is pending. Instant sets never
    /// register.
    /// </summary>
    public bool IsTweening(TransformAxis trAxis)
    {
        return _activeCoroutines.ContainsKey(trAxis.ToString());
    }

    /// <summary>
    /// Stopped coroutines never reach their onComplete, so a shared watcher waiting on them does
    /// not fire for these axes.
    /// </summary>
    public void StopAllTweens()
    {
        foreach (var kv in _activeCoroutines)
        {
            if (kv.Value != null)
                StopCoroutine(kv.Value);
        }
        _activeCoroutines.Clear();
    }

    /// <summary>
    /// Tweens world X, Y and Z to end with shared timing. The caller's callback runs once after all
    /// three finish, using the hold pattern described in ResetAll.
    /// </summary>
    public void SetPosition(Vector3 end, float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, System.Action onComplete = null)
    {
        var watcher = default(TweenCompletionWatcher);
        if (onComplete != null)
            watcher = new TweenCompletionWatcher(onComplete);
        var hold = watcher?.WrapCallback(); // 全軸を始めるまで完了を待たせる

        StartTween(TransformAxis.PositionX, end.x, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        StartTween(TransformAxis.PositionY, end.y, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        StartTween(TransformAxis.PositionZ, end.z, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }

    /// <summary>
    /// Same as SetPosition, but each axis targets its Awake world position.
    /// </summary>
    public void ResetPosition(float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, System.Action onComplete = null)
    {
        var watcher = default(TweenCompletionWatcher);
        if (onComplete != null)
            watcher = new TweenCompletionWatcher(onComplete);
        var hold = watcher?.WrapCallback(); // 全軸を始めるまで完了を待たせる

        ResetTransform(TransformAxis.PositionX, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        ResetTransform(TransformAxis.PositionY, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        ResetTransform(TransformAxis.PositionZ, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }

    /// <summary>
    /// Tweens local X, Y and Z toward end, and one callback follows the last of the three axes.
    /// </summary>
    public void SetLocalPosition(Vector3 end, float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, System.Action onComplete = null)
    {
        var watcher = default(TweenCompletionWatcher);
        if (onComplete != null)
            watcher = new TweenCompletionWatcher(onComplete);
        var hold = watcher?.WrapCallback(); // 全軸を始めるまで完了を待たせる

        StartTween(TransformAxis.LocalPositionX, end.x, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        StartTween(TransformAxis.LocalPositionY, end.y, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        StartTween(TransformAxis.LocalPositionZ, end.z, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }

    /// <summary>
    /// Returns each local position component to its Awake value, with a single shared completion
    /// callback.
    /// </summary>
    public void ResetLocalPosition(float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, System.Action onComplete = null)
    {
        var watcher = default(TweenCompletionWatcher);
        if (onComplete != null)
            watcher = new TweenCompletionWatcher(onComplete);
        var hold = watcher?.WrapCallback(); // 全軸を始めるまで完了を待たせる

        ResetTransform(TransformAxis.LocalPositionX, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        ResetTransform(TransformAxis.LocalPositionY, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        ResetTransform(TransformAxis.LocalPositionZ, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }

    /// <summary>
    /// Each angle is lerped as a plain float from the value read back from the rotation. Going from
    /// 350 to 10 therefore runs down through 180 rather than wrapping past 0.
    /// </summary>
    public void SetEulerAngles(Vector3 end, float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, System.Action onComplete = null)
    {
        var watcher = default(TweenCompletionWatcher);
        if (onComplete != null)
            watcher = new TweenCompletionWatcher(onComplete);
        var hold = watcher?.WrapCallback(); // 全軸を始めるまで完了を待たせる

        StartTween(TransformAxis.EulerAnglesX, end.x, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        StartTween(TransformAxis.EulerAnglesY, end.y, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        StartTween(TransformAxis.EulerAnglesZ, end.z, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }

    /// <summary>
    /// Tweens world Euler angles back to the Awake snapshot, with one callback after all three
    /// axes.
    /// </summary>
    public void ResetEulerAngles(float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, System.Action onComplete = null)
    {
        var watcher = default(TweenCompletionWatcher);
        if (onComplete != null)
            watcher = new TweenCompletionWatcher(onComplete);
        var hold = watcher?.WrapCallback(); // 全軸を始めるまで完了を待たせる

        ResetTransform(TransformAxis.EulerAnglesX, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        ResetTransform(TransformAxis.EulerAnglesY, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        ResetTransform(TransformAxis.EulerAnglesZ, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }

    /// <summary>
    /// Same float-per-axis lerp as SetEulerAngles, applied to localEulerAngles.
    /// </summary>
    public void SetLocalEulerAngles(Vector3 end, float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, System.Action onComplete = null)
    {
        var watcher = default(TweenCompletionWatcher);
        if (onComplete != null)
            watcher = new TweenCompletionWatcher(onComplete);
        var hold = watcher?.WrapCallback(); // 全軸を始めるまで完了を待たせる

        StartTween(TransformAxis.LocalEulerAnglesX, end.x, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        StartTween(TransformAxis.LocalEulerAnglesY, end.y, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        StartTween(TransformAxis.LocalEulerAnglesZ, end.z, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }

    /// <summary>
    /// Returns local Euler angles to the Awake snapshot, with one shared completion callback.
    /// </summary>
    public void ResetLocalEulerAngles(float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, System.Action onComplete = null)
    {
        var watcher = default(TweenCompletionWatcher);
        if (onComplete != null)
            watcher = new TweenCompletionWatcher(onComplete);
        var hold = watcher?.WrapCallback(); // 全軸を始めるまで完了を待たせる

        ResetTransform(TransformAxis.LocalEulerAnglesX, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        ResetTransform(TransformAxis.LocalEulerAnglesY, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        ResetTransform(TransformAxis.LocalEulerAnglesZ, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }

    /// <summary>
    /// Tweens the three local scale components toward end, with one shared completion callback.
    /// </summary>
    public void SetLocalScale(Vector3 end, float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, System.Action onComplete = null)
    {
        var watcher = default(TweenCompletionWatcher);
        if (onComplete != null)
            watcher = new TweenCompletionWatcher(onComplete);
        var hold = watcher?.WrapCallback(); // 全軸を始めるまで完了を待たせる

        StartTween(TransformAxis.LocalScaleX, end.x, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        StartTween(TransformAxis.LocalScaleY, end.y, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        StartTween(TransformAxis.LocalScaleZ, end.z, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }

    /// <summary>
    /// Returns local scale to the Awake value, with one shared completion callback.
    /// </summary>
    public void ResetLocalScale(float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, System.Action onComplete = null)
    {
        var watcher = default(TweenCompletionWatcher);
        if (onComplete != null)
            watcher = new TweenCompletionWatcher(onComplete);
        var hold = watcher?.WrapCallback(); // 全軸を始めるまで完了を待たせる

        ResetTransform(TransformAxis.LocalScaleX, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        ResetTransform(TransformAxis.LocalScaleY, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        ResetTransform(TransformAxis.LocalScaleZ, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }
}

/// <summary>
/// Counts outstanding callbacks and runs the stored action when the count drops back to zero. Each
/// WrapCallback call adds one, and each invocation of a returned delegate subtracts one.
/// </summary>
public class TweenCompletionWatcher
{
    private int _pendingCount;
    private readonly System.Action _onAllComplete;

    public TweenCompletionWatcher(System.Action onAllComplete)
    {
        _onAllComplete = onAllComplete;
    }

    public System.Action WrapCallback()
    {
        // The count is raised when the delegate is created, not when it is invoked. This is what
        // lets the hold pattern keep completion pending until every axis has been started.
        _pendingCount++;
        return () =>
        {
            _pendingCount--;
            if (_pendingCount <= 0)
            {
                _onAllComplete?.Invoke();
            }
        };
    }
}
