/*
 * Animates the four anchor components of this RectTransform independently, with one coroutine per
 * component. ChangeAnchor either sets a value at once or starts ChangeAnchorCoroutine, which lerps
 * from a given start to a target along an optional curve. SetValue only updates cached floats and
 * raises a dirty flag. LateUpdate then pushes all four values to anchorMin and anchorMax at most
 * once per frame, so anchors tweened together land in one write.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIAnchorChanger : MonoBehaviour
{
    public enum AnchorID
    {
        MinX,
        MinY,
        MaxX,
        MaxY
    }

    [SerializeField] private List<AnimationCurve> _curves = new List<AnimationCurve>
    {
        AnimationCurve.EaseInOut(0f, 0f, 1f, 1f),
        new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 2f, 0f)),
        new AnimationCurve(new Keyframe(0f, 0f, 0f, 2f), new Keyframe(1f, 1f, 0f, 0f))
    };

    private RectTransform _rt = default;
    /// <summary>
    /// Holds one slot per AnchorID, null when idle. Starting a tween on an id stops whatever
    /// coroutine is in its slot.
    /// </summary>
    private Dictionary<AnchorID, Coroutine> _namedCoroutines = new Dictionary<AnchorID, Coroutine>();

    // Anchors
    private float _anchorMinX = 0f;
    private float _anchorMinY = 0f;
    private float _anchorMaxX = 0f;
    private float _anchorMaxY = 0f;
    /// <summary>
    /// Set by SetValue only when a cached value actually changes, and cleared after LateUpdate
    /// writes.
    /// </summary>
    private bool  _dirty = false;

    void Awake()
    {
        // Awake fills the slots and copies the current anchors. Because LateUpdate writes whole
        // vectors, components that are never tweened keep their original values.
        _rt = GetComponent<RectTransform>();

        InitNamedCoroutines();

        // キャッシュ
        _anchorMinX = _rt.anchorMin.x;
        _anchorMinY = _rt.anchorMin.y;
        _anchorMaxX = _rt.anchorMax.x;
        _anchorMaxY = _rt.anchorMax.y;
    }

    private void LateUpdate()
    {
        if (_dirty)
        {
            _rt.anchorMin = new Vector2(_anchorMinX, _anchorMinY);
            _rt.anchorMax = new Vector2(_anchorMaxX, _anchorMaxY);
            _dirty = false;
        }
    }

    /// <summary>
    /// When delay and duration are both zero or negative, `to` is applied at once and any tween on
    /// this id is cancelled. The `from` value is ignored in that case.
    /// </summary>
    public void ChangeAnchor(AnchorID id, float delaySeconds, float from, float to, float duration, int curveIndex = -1, bool ignoreTimescale = false)
    {
        // 即時セット
        if (delaySeconds <= 0f && duration <= 0f)
        {
            StopNamedCoroutine(id);
            SetValue(id, to);
            return;
        }

        // Any other combination restarts this id's coroutine, replacing an earlier tween.
        StartNamedCoroutine(id, ChangeAnchorCoroutine(id, delaySeconds, from, to, duration, curveIndex, ignoreTimescale));
    }

    private IEnumerator ChangeAnchorCoroutine(AnchorID id, float delaySeconds, float from, float to, float duration, int curveIndex = -1, bool ignoreTimescale = false)
    {
        if (delaySeconds > 0f)
        {
            if(ignoreTimescale)
                yield return new WaitForSecondsRealtime(delaySeconds);
            else
                yield return new WaitForSeconds(delaySeconds);
        }

        // Time is sampled before dt is added, so the first frame writes `from` exactly. For
        // example, with duration 0.5 and dt 0.25, the ratios are 0 and 0.5, then the loop exits
        // and `to` is written.
        var elapsedTime = 0f;
        var canUseCurve = true;

        // 強制初期化
        SetValue(id, from);

        // An index outside _curves, including the default -1, keeps the ratio linear.
        if (curveIndex < 0 || curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        while (elapsedTime < duration)
        {
            // 0〜1に正規化
            var ratio = Mathf.Clamp01(elapsedTime / duration);
            // カーブを適用
            if(canUseCurve)
                ratio = _curves[curveIndex].Evaluate(ratio);
            // 補間
            var currentValue = Mathf.Lerp(from, to, ratio);

            SetValue(id, currentValue);

            float dt = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime += dt;

            yield return null;
        }

        SetValue(id, to);

        // Clears this id's own slot so it reads as idle.
        StopNamedCoroutine(id);
    }

    /// <summary>
    /// Compares exact floats. An equal value leaves the dirty flag alone, so LateUpdate skips
    /// redundant assignments.
    /// </summary>
    private void SetValue(AnchorID id, float value)
    {
        switch (id)
        {
            case AnchorID.MinX:
                if (_anchorMinX != value)
                {
                    _anchorMinX = value;
                    _dirty = true;
                }
                break;
            case AnchorID.MinY:
                if (_anchorMinY != value)
                {
                    _anchorMinY = value;
                    _dirty = true;
                }
                break;
            case AnchorID.MaxX:
                if (_anchorMaxX != value)
                {
                    _anchorMaxX = value;
                    _dirty = true;
                }
                break;
            case AnchorID.MaxY:
                if (_anchorMaxY != value)
                {
                    _anchorMaxY = value;
                    _dirty = true;
                }
                break;
        }
    }

    private void InitNamedCoroutines()
    {
        foreach (AnchorID id in System.Enum.GetValues(typeof(AnchorID)))
            _namedCoroutines[id] = null;
    }

    private void StartNamedCoroutine(AnchorID id, IEnumerator routine)
    {
        StopNamedCoroutine(id);
        _namedCoroutines[id] = StartCoroutine(routine);
    }

    private void StartAndAutoClearNamedCoroutine(AnchorID id, IEnumerator routine)
    {
        StopNamedCoroutine(id);
        _namedCoroutines[id] = StartCoroutine(AutoClearCoroutine(id, routine));
    }

    /// <summary>
    /// TryGetValue guards against an id with no slot. A running coroutine is stopped and its slot
    /// reset to null.
    /// </summary>
    private void StopNamedCoroutine(AnchorID id)
    {
        if (_namedCoroutines.TryGetValue(id, out var cr) && cr != null)
        {
            StopCoroutine(cr);
            _namedCoroutines[id] = null;
        }
    }

    private IEnumerator AutoClearCoroutine(AnchorID id, IEnumerator routine)
    {
        yield return routine;
        _namedCoroutines[id] = null;
    }

    public void StopAndClearAllNamedCoroutines()
    {
        // StopNamedCoroutine writes into the dictionary, so the keys are copied into a list first
        // rather than enumerated live.
        foreach (var id in new List<AnchorID>(_namedCoroutines.Keys))
            StopNamedCoroutine(id);
    }
}
