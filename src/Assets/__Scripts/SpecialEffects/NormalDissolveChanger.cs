/*
 * Animates the dissolve amount and glow colour of the NormalDissolve on the same object. Each
 * public method cancels the coroutine already driving that property. It then writes the value at
 * once when there is no delay and no duration, or starts a coroutine that waits, interpolates
 * every frame and writes the exact target at the end. Single dissolve changes and the ping-pong
 * loop share the dissolve slots and cancel each other. The glow colour has its own slot and runs
 * alongside them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(NormalDissolve))]
public class NormalDissolveChanger : MonoBehaviour
{
    /// <summary>
    /// Easing curves chosen by curveIndex, where a negative or out-of-range index means linear.
    /// Index 0 eases in and out; from the keyframe tangents, index 1 gives 0.25 at t = 0.5 and
    /// index 2 gives 0.75.
    /// </summary>
    [SerializeField] private List<AnimationCurve> _curves = new()
    {
        AnimationCurve.EaseInOut(0, 0, 1, 1),
        new(
            new Keyframe(0, 0, 0, 0),
            new Keyframe(1, 1, 2, 0)),
        new(
            new Keyframe(0, 0, 0, 2),
            new Keyframe(1, 1, 0, 0))
    };
    
    private NormalDissolve _nDissolve;

    private Coroutine _amountCoroutine;
    private Coroutine _pingPongCoroutine;
    private Coroutine _colorCoroutine;

    private void Awake()
    {
        _nDissolve = GetComponent<NormalDissolve>();
    }

    public void ChangeDissolveAmount(float delaySeconds, float targetAmount, float duration = 0f, int curveIndex = -1, System.Action onComplete = null)
    {
        // The ping-pong loop is stopped as well as the running leg, otherwise it would start its
        // next leg and overwrite this change.
        if (_amountCoroutine != null)
        {
            StopCoroutine(_amountCoroutine);
            _amountCoroutine = null;
        }
        if (_pingPongCoroutine != null)
        {
            StopCoroutine(_pingPongCoroutine);
            _pingPongCoroutine = null;
        }

        // Here onComplete runs before this method returns. A delay with zero duration still goes
        // through the coroutine, which writes the target once the delay has passed.
        if (delaySeconds <= 0 && duration <= 0)
        {
            _nDissolve.DissolveAmount = targetAmount;
            _nDissolve.SetMaterialDirty();
            
            // コールバック
            if (onComplete != null)
            {
                onComplete();
            }
            
            return;
        }

        _amountCoroutine = StartCoroutine(ChangeDissolveAmountCoroutine(delaySeconds, targetAmount, duration, curveIndex, onComplete));
    }

    /// <summary>
    /// The start amount is read after the delay, so changes made meanwhile become the starting
    /// point. Example: start 0, target 1, duration 0.5, no curve: at elapsed 0.25, t is 0.5 and the
    /// amount is 0.5. The loop can end before t reaches 1, so the target is written afterwards.
    /// onComplete is skipped if the coroutine is stopped first.
    /// </summary>
    private IEnumerator ChangeDissolveAmountCoroutine(float delaySeconds, float targetAmount, float duration, int curveIndex = -1, System.Action onComplete = null)
    {
        if (delaySeconds > 0)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        float elapsedTime = 0f;
        bool canUseCurve = true;
        
        //イージングカーブ
        if (curveIndex < 0f)
        {
            canUseCurve = false;
        }else if (curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }
        
        float startAmount = _nDissolve.DissolveAmount;
        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);
            
            //イージングカーブ
            if (canUseCurve)
            {
                t = _curves[curveIndex].Evaluate(t);
            }

            //DissolveAmountの更新
            float dissolveAmount = Mathf.Lerp(startAmount, targetAmount, t);
            _nDissolve.DissolveAmount = dissolveAmount;
            _nDissolve.SetMaterialDirty();
            
            elapsedTime += Time.deltaTime;

            yield return null;
        }

        _nDissolve.DissolveAmount = targetAmount;
        _nDissolve.SetMaterialDirty();
        
        _amountCoroutine = null;

        // コールバック
        onComplete?.Invoke();
    }

    public void StartPingPongDissolve(float startDelay, float intervalDelay, float start, float target, float duration, int curveIndex = -1)
    {
        if (_amountCoroutine != null)
        {
            StopCoroutine(_amountCoroutine);
            _amountCoroutine = null;
        }
        if (_pingPongCoroutine != null)
        {
            StopCoroutine(_pingPongCoroutine);
            _pingPongCoroutine = null;
        }

        // With duration zero or less the call only stops the running animations.
        if (duration <= 0)
        {
            return;
        }
        
        _pingPongCoroutine = StartCoroutine(PingPongDissolveCoroutine(startDelay, intervalDelay, start, target, duration, curveIndex));
    }

    /// <summary>
    /// Each yield waits for a nested leg to finish. After startDelay the amount goes from its
    /// current value to target, then repeatedly back to start and to target again, waiting
    /// intervalDelay before each leg. Storing each leg in _amountCoroutine lets a later call stop
    /// the running leg as well as this loop.
    /// </summary>
    private IEnumerator PingPongDissolveCoroutine(float startDelay, float intervalDelay, float start, float target, float duration, int curveIndex = -1, bool ignoreTimescale = false)
    {
        yield return _amountCoroutine = StartCoroutine(ChangeDissolveAmountCoroutine(startDelay, target, duration, curveIndex));
        while (true)
        {
            yield return _amountCoroutine = StartCoroutine(ChangeDissolveAmountCoroutine(intervalDelay, start, duration, curveIndex));
            yield return _amountCoroutine = StartCoroutine(ChangeDissolveAmountCoroutine(intervalDelay, target, duration, curveIndex));
        }
    }
    
    public void ChangeGlowColor(float delaySeconds, Color targetColor, float duration = 0f, bool ignoreTimescale = false)
    {
        // Only the colour coroutine is cancelled, so a running dissolve keeps going.
        if (_colorCoroutine != null)
        {
            StopCoroutine(_colorCoroutine);
            _colorCoroutine = null;
        }

        if (delaySeconds <= 0 && duration <= 0)
        {
            _nDissolve.GlowColor = targetColor;
            
            return;
        }

        _colorCoroutine = StartCoroutine(ChangeGlowColorCoroutine(delaySeconds, targetColor, duration, ignoreTimescale));
    }
    
    /// <summary>
    /// Works like the dissolve coroutine but without easing. ignoreTimescale switches both the
    /// delay and the per-frame step to unscaled time, so the fade continues while Time.timeScale is
    /// 0.
    /// </summary>
    private IEnumerator ChangeGlowColorCoroutine(float delaySeconds, Color targetColor, float duration, bool ignoreTimescale = false)
    {
        if (delaySeconds > 0)
        {
            if (ignoreTimescale)
            {
                yield return new WaitForSecondsRealtime(delaySeconds);
            }
            else
            {
                yield return new WaitForSeconds(delaySeconds);
            }
        }

        float elapsedTime = 0f;

        Color startColor = _nDissolve.GlowColor;

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);

            Color color = Color.Lerp(startColor, targetColor, t);
            _nDissolve.GlowColor = color;

            _nDissolve.SetMaterialDirty();

            float timeDelta = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime += timeDelta;

            yield return null;
        }

        _nDissolve.GlowColor = targetColor;
        
        _nDissolve.SetMaterialDirty();
        
        _colorCoroutine = null;
    }
}
