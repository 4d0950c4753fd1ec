/*
 * Animates one edge inset of a stretched RectTransform at a time, with an optional delay and
 * easing curve. Each edge has at most one running coroutine, tracked by OffsetID, and starting a
 * new change for an edge stops the previous one. Values go into cached floats that Awake seeds
 * from the current offsets, and LateUpdate copies all four to the RectTransform only on frames
 * where one changed. Left and Bottom map to offsetMin, while Right and Top map to offsetMax with
 * the sign flipped, so callers pass positive insets for every edge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Rect Transformのoffsetをアニメーションさせる
/// </summary>
public class UIStretchOffsetChanger : MonoBehaviour
{
    public enum OffsetID
    {
        Left,
        Bottom,
        Right,
        Top
    }
    
    private void Awake()
    {
        _rt = GetComponent<RectTransform>();
        InitNamedCoroutines();
        _offsetMinX = _rt.offsetMin.x;
        _offsetMinY = _rt.offsetMin.y;
        _offsetMaxX = _rt.offsetMax.x;
        _offsetMaxY = _rt.offsetMax.y;
    }

    private void LateUpdate()
    {
        // Both corners are written from the cache, so any offsets set on the RectTransform by
        // other code after Awake are overwritten whenever an edge animates.
        if (_dirty)
        {
            _rt.offsetMin = new Vector2(_offsetMinX, _offsetMinY);
            _rt.offsetMax = new Vector2(_offsetMaxX, _offsetMaxY);
            _dirty = false;
        }
    }

    public void ChangeOffset(OffsetID id, float delaySeconds, float from, float to, float duration, int curveIndex = -1, bool ignoreTimescale = false)
    {
        var anchors = id switch
        {
            OffsetID.Left   => new Vector2(_rt.anchorMin.x, _rt.anchorMax.x),
            OffsetID.Bottom => new Vector2(_rt.anchorMin.y, _rt.anchorMax.y),
            OffsetID.Right  => new Vector2(_rt.anchorMin.x, _rt.anchorMax.x),
            OffsetID.Top    => new Vector2(_rt.anchorMin.y, _rt.anchorMax.y),
            _ => throw new ArgumentOutOfRangeException(nameof(id), id, "Invalid OffsetID value.")
        };

        // Equal min and max anchors on that axis mean the edge does not stretch, so the call is
        // ignored.
        if (Mathf.Approximately(anchors.x, anchors.y))
        {
            return;
        }
        
        // 遅延時間と演出時間がどちらも0以下の場合はコルーチンを経由せずに値を変更する
        if (delaySeconds <= 0 && duration <= 0)
        {
            StopNamedCoroutine(id);
            SetValue(id, id is OffsetID.Right or OffsetID.Top ? -to : to); // 右側と上側は値を反転させる
        }
        else
        {
            StartNamedCoroutine(id, ChangeOffsetCoroutine(id, delaySeconds, from, to, duration, curveIndex, ignoreTimescale));
        }
    }

    private IEnumerator ChangeOffsetCoroutine(OffsetID id, float delaySeconds, float from, float to, float duration, int curveIndex = -1, bool ignoreTimescale = false)
    {
        // The delay uses scaled or real time to match how the animation itself advances.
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
        
        float elapsedTime   = 0;
        bool canUseCurve    = true;

        if (id is OffsetID.Right or OffsetID.Top)
        {
            // 右側と上側は値を反転させる
            from = -from;
            to   = -to;
        }

        // With a positive delay but a duration of zero or less the loop never runs, so the edge
        // jumps from here straight to the final value.
        SetValue(id, from);
        
        // An index outside _curves falls back to linear interpolation.
        if (curveIndex < 0 || curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        while (elapsedTime < duration)
        {
            // Example: with a duration of 0.5 s and 0.25 s elapsed, ratio is 0.5, so with no curve
            // a Left change from 0 to 40 sets 20.
            var ratio = Mathf.Clamp01(elapsedTime / duration);

            if (canUseCurve)
            {
                ratio = _curves[curveIndex].Evaluate(ratio);
            }

            var value = Mathf.Lerp(from, to, ratio);
            SetValue(id, value);

            var delta = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime       += delta;
            yield return null;
        }

        // The loop stops before the elapsed time reaches duration, so the exact end value is set
        // here, and the entry for this edge is then cleared.
        SetValue(id, to);

        StopNamedCoroutine(id);
    }

    private void SetValue(OffsetID id, float value)
    {
        switch (id)
        {
            // Only a real change marks the cache dirty, so LateUpdate skips frames with no
            // movement.
            case OffsetID.Left   : if (_offsetMinX != value) { _offsetMinX = value; _dirty = true; } break;
            case OffsetID.Bottom : if (_offsetMinY != value) { _offsetMinY = value; _dirty = true; } break;
            case OffsetID.Right  : if (_offsetMaxX != value) { _offsetMaxX = value; _dirty = true; } break;
            case OffsetID.Top    : if (_offsetMaxY != value) { _offsetMaxY = value; _dirty = true; } break;
            default: break;
        }
    }

    private void InitNamedCoroutines()
    {
        // Seeds a null entry for each edge so that every OffsetID is present as a key for
        // StopAndClearAllNamedCoroutines.
        foreach (var id in Enum.GetValues(typeof(OffsetID)))
        {
            _namedCoroutines[(OffsetID)id] = null;
        }
    }
    
    private void StartNamedCoroutine(OffsetID id, IEnumerator routine)
    {
        StopNamedCoroutine(id);
        _namedCoroutines[id] = StartCoroutine(routine);
    }
    
    private void StartAndAutoClearNamedCoroutine(OffsetID id, IEnumerator routine)
    {
        StopNamedCoroutine(id);
        _namedCoroutines[id] = StartCoroutine(AutoClearCoroutine(id, routine));
    }

    private void StopNamedCoroutine(OffsetID id)
    {
        if (_namedCoroutines.TryGetValue(id, out var coroutine) && coroutine != null)
        {
            StopCoroutine(coroutine);
            _namedCoroutines[id] = null;
        }
    }

    private IEnumerator AutoClearCoroutine(OffsetID id, IEnumerator routine)
    {
        // Runs the wrapped routine to completion as a nested coroutine before clearing this edge's
        // entry.
        yield return routine;
        _namedCoroutines[id] = null;
    }

    /// <summary>
    /// 名前付きで登録されていたコルーチンを全て停止する
    /// </summary>
    public void StopAndClearAllNamedCoroutines()
    {
        // Iterates over a copy of the keys because StopNamedCoroutine writes into the dictionary.
        foreach (var name in _namedCoroutines.Keys.ToList())
        {
            StopNamedCoroutine(name);
        }
    }

    /// <summary>
    /// Indexed by curveIndex: 0 eases in and out, 1 starts flat and ends steep (tangent 2), and 2
    /// starts steep and ends flat.
    /// </summary>
    [SerializeField] private List<AnimationCurve> _curves =
    new () { AnimationCurve.EaseInOut(0, 0, 1, 1), new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 2, 0)), new AnimationCurve(new Keyframe(0, 0, 0, 2), new Keyframe(1, 1, 0, 0)) };

    private Dictionary<OffsetID, Coroutine> _namedCoroutines = new();
        
    private RectTransform   _rt;
    private float           _offsetMinX;
    private float           _offsetMinY;
    private float           _offsetMaxX;
    private float           _offsetMaxY;
    private bool            _dirty;
}
