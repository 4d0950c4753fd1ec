/*
 * Pulses a UI element's alpha by sampling a curve with a phase that loops from 0 to 1. StartBlink
 * arms the pulse after an optional scaled-time delay, Update advances the phase only while it is
 * armed, and StopBlink disarms it and sets a fixed alpha.
 */
using UnityEngine;
using System.Collections;

public class UIBlinkController : MonoBehaviour
{
    [SerializeField] private AnimationCurve _blinkCurve = default;
    [SerializeField] private float _blinkSpeed = 1f;

    private CanvasRenderer _cr = default;
    private float _repeatTime = 0f;
    private bool _isPlayable = false;
    private Coroutine _coroutine = default;

    private void Awake()
    {
        _cr = GetComponent<CanvasRenderer>();
        _repeatTime = 0f;
        _isPlayable = false;
    }

    private void Update()
    {
        BlinkAlpha();
    }

    private void BlinkAlpha()
    {
        if (!_isPlayable)
            return;

        _repeatTime += Time.deltaTime * _blinkSpeed;
        // Repeat wraps the phase into [0,1), so one cycle lasts 1/_blinkSpeed seconds. For
        // example, at speed 2, phase 0.8 plus a delta of 0.2 gives 1.2, which wraps to 0.2.
        _repeatTime = Mathf.Repeat(_repeatTime, 1f);
        _cr.SetAlpha(_blinkCurve.Evaluate(_repeatTime));
    }

    public void StartBlink(float delay = 0f)
    {
        // Calling StartBlink again restarts the delay and drops the earlier pending start.
        if (_coroutine != null)
            StopCoroutine(_coroutine);

        _coroutine = StartCoroutine(StartBlinkCorouine(delay));
    }

    private IEnumerator StartBlinkCorouine(float delay)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);

        _repeatTime = 0f;
        _isPlayable = true;
        _coroutine = null;
    }

    public void StopBlink(float alpha = 0f)
    {
        _isPlayable = false;
        _repeatTime = 0f;
        // A negative alpha keeps the renderer's current alpha, freezing the pulse where it
        // stopped.
        alpha = alpha >= 0f ? alpha : _cr.GetAlpha();
        _cr.SetAlpha(alpha);
        if(_coroutine != null)
            StopCoroutine(_coroutine);
        _coroutine = null;
    }
}
