/*
 * Loops a falling-arrow animation over cycles of _duration seconds, each split into thirds. In the
 * first third the arrow moves down 40 units, grows from half to full scale and fades in. In the
 * second it moves another 16 units at full scale and opacity. In the last it moves a further 32,
 * shrinks back to half and fades out. _offsetTime shifts the starting phase as a fraction of a
 * cycle, and PlayAnim restarts the loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DownArrowController : MonoBehaviour
{
    /// <summary>
    /// Anchored Y of the cycle start; X is always forced to 0.
    /// </summary>
    [SerializeField] private float _startPosY = -380f;
    [SerializeField] private float _duration = 5.0f;
    [SerializeField] private float _offsetTime;

    private RectTransform _rt;
    private CanvasRenderer _cr;
    private Vector3 _originalScale;
    private Coroutine _coroutine;

    private void Awake()
    {
        _rt = GetComponent<RectTransform>();
        _cr = GetComponent<CanvasRenderer>();
        // Scales in the animation are multiples of the scale captured here.
        _originalScale = _rt.localScale;
    }

    public void PlayAnim(float delaySeconds = 0f)
    {
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }
        _coroutine = StartCoroutine(PlayAnimCoroutine(delaySeconds, _duration, _offsetTime));
    }

    private IEnumerator PlayAnimCoroutine(float delaySeconds, float duration, float offsetTime)
    {
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }
        
        float elapsedTime = 0;
        // Phase position in 0..1; with offset 1.25 it starts at 0.25, and with -0.25 at 0.75.
        float t = elapsedTime/duration + offsetTime;
        t = Mathf.Repeat(t, 1f);

        float phase1 = 0.3333f;
        float phase2 = 0.6666f;
        float phase3 = 1;
        float startPosY1 = _startPosY;
        float endPosY1 = _startPosY - 40f;
        float endPosY2 = _startPosY - 56f;
        float endPosY3 = _startPosY - 88f;
        Vector3 startScale1 = _originalScale*0.5f;
        Vector3 endScale1 = _originalScale*1.0f;
        Vector3 endScale2 = _originalScale*1.0f;
        Vector3 endScale3 = _originalScale*0.5f;
        float startAlpha1 = 0f;
        float endAlpha1 = 1f;
        float endAlpha2 = 1f;
        float endAlpha3 = 0f;

        bool roop = false;

        // Nothing sets this flag, so the coroutine loops until it is stopped by PlayAnim or halted
        // with its object.
        while (!roop)
        {
            while (t < phase1)
            {
                float t1 = t / phase1;
                float posY = Mathf.Lerp(startPosY1, endPosY1, t1);
                _rt.anchoredPosition = new Vector2(0, posY);
                Vector3 scale1 = Vector3.Lerp(startScale1, endScale1, t1);
                _rt.localScale = scale1;
                float alpha1 = Mathf.Lerp(startAlpha1, endAlpha1, t1);
                _cr.SetAlpha(alpha1);

                elapsedTime += Time.deltaTime;
                t = elapsedTime/duration + offsetTime;
                t = Mathf.Repeat(t, 1f);
                yield return null;
            }
            // The snap after each phase loop covers frames where t jumps past a boundary; a long
            // frame can skip a whole phase.
            _rt.anchoredPosition = new Vector2(0, endPosY1);
            _rt.localScale = endScale1;
            _cr.SetAlpha(endAlpha1);
            while (t < phase2 && t >= phase1)
            {
                float phaseLength1 = phase2 - phase1;
                float t2 = (t - phase1) / phaseLength1;
                float posY = Mathf.Lerp(endPosY1, endPosY2, t2);
                _rt.anchoredPosition = new Vector2(0, posY);

                elapsedTime += Time.deltaTime;
                t = elapsedTime/duration + offsetTime;
                t = Mathf.Repeat(t, 1f);
                yield return null;
            }
            _rt.anchoredPosition = new Vector2(0, endPosY2);
            while (t < phase3 && t >= phase2)
            {
                float phaseLength2 = phase3 - phase2;
                float t3 = (t - phase2) / phaseLength2;
                float posY = Mathf.Lerp(endPosY2, endPosY3, t3);
                _rt.anchoredPosition = new Vector2(0, posY);
                Vector3 scale1 = Vector3.Lerp(endScale2, endScale3, t3);
                _rt.localScale = scale1;
                float alpha1 = Mathf.Lerp(endAlpha2, endAlpha3, t3);
                _cr.SetAlpha(alpha1);

                elapsedTime += Time.deltaTime;
                t = elapsedTime/duration + offsetTime;
                t = Mathf.Repeat(t, 1f);
                yield return null;
            }
            // When t wraps back near 0, the third loop exits here. Scale and alpha already equal
            // the next cycle's start values, so only the position jumps back to _startPosY, while
            // the arrow is fully transparent.
            _rt.anchoredPosition = new Vector2(0, endPosY3);
            _rt.localScale = endScale3;
            _cr.SetAlpha(endAlpha3);
        }
        _coroutine = null;
    }
}
