/*
 * Animates float parameters of one post-processing VolumeComponent over time, using coroutines
 * hosted by a MonoBehaviour supplied by the caller. Each tween is identified by a string key, and
 * starting a tween for a key stops any tween still running under it, so each key has at most one
 * active tween. Baseline values can be recorded per key, including by reflection over
 * FloatParameter members, so that ResetValue can tween back to them. StartSinglePropertyTween keys
 * by member name, the same names RegisterAllInitialValues records.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using System.Linq.Expressions;
using System.Reflection;
using System.Linq;

public class VolumeEffectTweener<T> where T : VolumeComponent
{
    private T _component;
    public T Component => _component;
    private MonoBehaviour _coroutineRunner; // 呼び出し元から受け取る
    private List<AnimationCurve> _curves;
    /// <summary>
    /// Running coroutines by key, used so a new tween can stop the previous one; entries are
    /// removed when a tween finishes or is replaced.
    /// </summary>
    private Dictionary<string, Coroutine> _activeCoroutines = new Dictionary<string, Coroutine>();
    private Dictionary<string, float> _initialValues = new Dictionary<string, float>();

    public VolumeEffectTweener(T component, MonoBehaviour runner, List<AnimationCurve> curves)
    {
        _component = component;
        _coroutineRunner = runner;
        _curves = curves;
    }
    /// <summary>
    /// The first value for a key wins; later calls with the same key are ignored, so a baseline
    /// can't be overwritten.
    /// </summary>
    public void RegisterInitialValue(string key, float value)
    {
        if (!_initialValues.ContainsKey(key))
            _initialValues[key] = value;
    }
    /// <summary>
    /// Records the current value of every FloatParameter field and property, keyed by member name.
    /// IsAssignableFrom also matches derived parameter types.
    /// </summary>
    public void RegisterAllInitialValues()
    {
        // フィールドから抽出
        foreach (var field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static))
        {
            if (typeof(FloatParameter).IsAssignableFrom(field.FieldType))
            {
                var param = field.GetValue(_component) as FloatParameter;
                if (param != null)
                    RegisterInitialValue(field.Name, param.value);
            }
        }

        // プロパティから抽出
        foreach (var prop in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static))
        {
            // Indexers are skipped because GetValue without index arguments would fail on them.
            if (prop.CanRead && prop.GetIndexParameters().Length == 0 &&
                typeof(FloatParameter).IsAssignableFrom(prop.PropertyType))
            {
                var param = prop.GetValue(_component) as FloatParameter;
                if (param != null)
                    RegisterInitialValue(prop.Name, param.value);
            }
        }
    }
    public void SetComponentActive(bool isActive)
    {
        if(_component != null)
        {
            _component.active = isActive;
        }
    }
    /// <summary>
    /// Tweens back to the recorded baseline. If the key was never registered, nothing happens and
    /// onComplete is not called.
    /// </summary>
    public void ResetValue(string key, Action<float> setter, float start, float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, Action onComplete = null)
    {
        if (_initialValues.TryGetValue(key, out float endValue))
        {
            StartTween(key, setter, start, endValue, duration, delay, curveIndex, ignoreTimeScale, onComplete);
        }
    }
    public void StartTween(string key, Action<float> setter, float start, float end, float duration, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, Action onComplete = null)
    {
        if (_activeCoroutines.TryGetValue(key, out Coroutine running))
        {
            if (running != null)
                _coroutineRunner.StopCoroutine(running);

            _activeCoroutines.Remove(key);
        }

        // With no duration and no delay, the end value is applied at once and the callback runs
        // synchronously. A zero duration with a positive delay still goes through the coroutine
        // and sets the end value after the wait.
        if (duration <= 0f && delay <= 0f)
        {
            setter(end);
            onComplete?.Invoke();
            return;
        }

        _activeCoroutines[key] = _coroutineRunner.StartCoroutine(TweenCoroutine(key, setter, start, end, duration, delay, curveIndex, ignoreTimeScale, onComplete));
    }
    /// <summary>
    /// Elapsed time is advanced before each sample, so the first frame already moves. Example:
    /// start 0, end 10, duration 2 s; after 0.5 s, t = 0.25 and the setter receives 2.5. An
    /// out-of-range curve index leaves t linear.
    /// </summary>
    private IEnumerator TweenCoroutine(string key, Action<float> setter, float start, float end, float duration, float delay, int curveIndex, bool ignoreTimeScale, Action onComplete = null)
    {
        if (delay > 0f)
        {
            // ignoreTimeScale == true のとき Realtime 系を使う
            yield return ignoreTimeScale
                ? (object)new WaitForSecondsRealtime(delay)
                : new WaitForSeconds(delay);
        }

        float elapsed = 0f;
        var curve = (curveIndex >= 0 && curveIndex < _curves.Count) ? _curves[curveIndex] : null;

        while (elapsed < duration)
        {
            // TimeScaleの影響を受けない場合は unscaledDeltaTime を使用
            float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsed += delta;
            float t = Mathf.Clamp01(elapsed / duration);
            if (curve != null)
                t = curve.Evaluate(t);
            setter(Mathf.Lerp(start, end, t));
            yield return null;
        }

        // The final write lands exactly on the end value even if the last frame's t was short of
        // 1.
        setter(end);
        _activeCoroutines.Remove(key);
        onComplete?.Invoke();
    }
    /// <summary>
    /// The selector must be a direct member access such as c =&gt; c.someParam; its member name
    /// becomes the key. Setting overrideState makes the volume use the tweened value, and the tween
    /// starts from the parameter's current value.
    /// </summary>
    public void StartSinglePropertyTween<TParam>(Expression<Func<T, TParam>> propertySelector, float endValue, float duration = 0f, float delay = 0f, int curveIndex = -1, bool ignoreTimeScale = false, Action onComplete = null)
    where TParam : VolumeParameter<float>
    {
        if (!(propertySelector.Body is MemberExpression memberExpr))
        {
            Debug.LogError("propertySelector must be a member expression");
            return;
        }

        string key = memberExpr.Member.Name;
        var compiled = propertySelector.Compile();

        var parameter = compiled(_component);
        if (parameter == null)
        {
            Debug.LogError($"{key} is null");
            return;
        }

        parameter.overrideState = true;

        StartTween(key,
            v => parameter.value = v,
            parameter.value,
            endValue,
            duration,
            delay,
            curveIndex,
            ignoreTimeScale,
            onComplete);
    }
    public void LogAllInitialValues()
    {
        Debug.Log($"[{typeof(T).Name}] Initial Values:");
        foreach (var kv in _initialValues)
        {
            Debug.Log($"Key: {kv.Key}, Value: {kv.Value}");
        }

        if (_initialValues.Count == 0)
            Debug.Log("No initial values registered.");
    }
}
