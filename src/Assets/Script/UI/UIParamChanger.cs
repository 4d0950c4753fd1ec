/*
 * Animates a UI element's CanvasRenderer alpha, anchored position, rotation, scale, size and Image
 * colour, each after an optional delay, over a duration, shaped by an optional curve from a shared
 * list. Awake records a snapshot of the starting values, and the Reset methods tween back to it.
 * Each channel keeps one Coroutine handle, so a new call on a channel stops the tween already
 * running there and the newest call wins. Every tween waits out the delay, reads its start value
 * at that moment, steps once per frame, and then sets the exact target. The ping-pong methods
 * chain the single-step coroutines forever, and the anchor and stretch-offset calls forward to
 * companion components.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UIのパラメータを変更するスクリプト
/// 所属ディレクトリ：Assets/Script/UI
/// </summary>
public class UIParamChanger : MonoBehaviour
{
    #region 変数一覧

    // インスペクター上から編集可能な AnimationCurve 型の変数を用意
    [SerializeField]
    private AnimationCurve _fadeInCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);  // デフォルトは Ease In Out（ease-in-out）
    /// <summary>
    /// The fade-out step samples this curve directly as alpha over normalised time. Its first key
    /// sets the start value, so with the default the fade-out begins at 1 whatever the alpha was
    /// during the stay.
    /// </summary>
    [SerializeField]
    private AnimationCurve _fadeOutCurve = new AnimationCurve( // デフォルトは 1 から 0 へ加速しながら減少
        new Keyframe(0f, 1f, 0f, 0f),
        new Keyframe(1f, 0f, -2f, 2f)
    );

    /// <summary>
    /// The curveIndex arguments index into this serialized list. By default 0 is ease-in-out, 1 is
    /// ease-in (flat at the start, steep at the end) and 2 is ease-out. Editing the list in the
    /// Inspector changes what each index means. Most methods fall back to linear time when the
    /// index is out of range.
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

    /// <summary>
    /// The two cached components are read in Awake and reused by every tween. _img stays null when
    /// there is no Image.
    /// </summary>
    private RectTransform _rt;
    private Image _img;
    /// <summary>
    /// Snapshot fields set once in Awake, used as targets by the Reset methods and exposed by the
    /// two read-only properties.
    /// </summary>
    private float _originalAlpha;
    private Vector2 _originalAnchoredPos;
    private Vector3 _originalRotation;
    private Vector3 _originalScale;
    private Vector2 _originalSize;
    private Color _originalColor; // 初期色を記録する変数

    // 並行して実行できないようにコルーチンを記録する変数
    private Coroutine _alphaCoroutine;
    /// <summary>
    /// Position, size and rotation each have one handle. Scale and colour have two, a single step
    /// and a ping-pong loop, and starting either one stops both.
    /// </summary>
    private Coroutine _positionCoroutine;
    private Coroutine _rotationCoroutine;
    private Coroutine _scaleCoroutine;
    private Coroutine _sizeCoroutine;
    private Coroutine _colorCoroutine;
    private Coroutine _pingPongScaleCoroutine;
    private Coroutine _pingPongColorCoroutine;

    #endregion

    #region 外部から読み取れる変数一覧

    /// <summary>
    /// Returns the anchoredPosition recorded in Awake, not the current one.
    /// </summary>
    public Vector2 OriginalAnchoredPos
    {
        get { return _originalAnchoredPos; }
    }

    /// <summary>
    /// Returns the Image colour recorded in Awake. It keeps the default Color when the object had
    /// no Image.
    /// </summary>
    public Color OriginalColor
    {
        get { return _originalColor; }
    }
    
    #endregion

    /// <summary>
    /// Reads the starting state once, so later tweens and resets measure from values that exist
    /// before any change is applied.
    /// </summary>
    private void Awake()
    {
        _rt = GetComponent<RectTransform>();
        // This is the CanvasRenderer's own alpha, a separate value from the Image colour's alpha
        // that ChangeColorAlpha edits.
        _originalAlpha = GetComponent<CanvasRenderer>().GetAlpha();
        _originalAnchoredPos = _rt.anchoredPosition;
        _originalRotation = _rt.localEulerAngles;
        _originalScale = _rt.localScale;
        // Stored as rect size in local units. ResetSize passes it back through
        // SetSizeWithCurrentAnchors.
        _originalSize = _rt.rect.size;

        // Image コンポーネントがあれば、初期の色を記録する
        _img = GetComponent<Image>();
        // The colour methods use _img without checking it, so they need an Image on the same
        // object.
        if (_img != null)
        {
            _originalColor = _img.color;
        }
    }

    /// <summary>
    /// 指定された待機秒数の後、透明度を指定した時間かけて変更する。
    /// 待機秒数とdurationが0以下だと即座にtargetAlphaの値になる
    /// curveIndexが範囲外だと線形で変更する
    /// ignoreTimescaleがfalseだと通常時間、trueだとリアルタイムで処理する
    /// </summary>
    public void ChangeAlpha(
        float delaySeconds,
        float targetAlpha,
        float duration = 0f,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // _alphaCoroutine is shared with FadeInOut, so a ChangeAlpha call also cancels a running
        // fade-in-out, and the reverse holds too.
        if (_alphaCoroutine != null)
        {
            // フラグ管理
            StopCoroutine(_alphaCoroutine);
        }

        // An instant set only happens when both values are zero or less. A delay of 0.5 with a
        // duration of 0 still starts the coroutine and snaps to the target after 0.5 seconds.
        if (delaySeconds <= 0 && duration <= 0)
        {
            // コルーチンを使わず、即座に設定して終わる
            GetComponent<CanvasRenderer>().SetAlpha(targetAlpha);
            _alphaCoroutine = null;                         // ここで null にする
            return;
        }
        else
        {
            // フラグ管理してコルーチンを開始
            _alphaCoroutine = StartCoroutine(ChangeAlphaCoroutine(delaySeconds, targetAlpha, duration, curveIndex, ignoreTimescale));
        }
    }
    /// <summary>
    /// コルーチン: 指定された遅延時間（秒）の後に、透明度を targetAlpha、 変更時間 duration で変更します。
    /// curveIndexで_curvesのカーブを指定できる、範囲外だと線形で変更する
    /// durationが0以下だと即座に目標値になる
    /// </summary>
    private IEnumerator ChangeAlphaCoroutine(
        float delaySeconds,
        float targetAlpha,
        float duration,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // With ignoreTimescale the realtime wait and unscaledDeltaTime keep running while
        // Time.timeScale is 0, for example in a paused menu.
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

        // The start alpha is read after the delay, so a change made during the wait becomes the
        // starting point.
        float elapsedTime = 0f;
        bool canUseCurve = true;
        CanvasRenderer canvasR = this.GetComponent<CanvasRenderer>();
        // When duration is zero or less the loop below is skipped and the target is set at once
        // after the delay.
        float startAlpha = canvasR.GetAlpha();

        // curveIndexがリストの有効範囲内かをチェック
        if (curveIndex < 0 || curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        // t is computed before elapsedTime grows, so the first frame applies t = 0. For example,
        // with duration 1 and linear time, elapsed 0.25 gives t 0.25 and alpha a quarter of the
        // way to the target.
        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);

            // 有効なカーブが指定されていればカーブで補間
            if (canUseCurve)
            {
                t = _curves[curveIndex].Evaluate(t);
            }

            // LerpUnclamped lets a curve that overshoots past 1 or under 0 push alpha beyond the
            // start and target values. Position and colour use clamped lerps and cut such
            // overshoot.
            float newAlpha = Mathf.LerpUnclamped(startAlpha, targetAlpha, t);
            canvasR.SetAlpha(newAlpha);

            // ignoreTimescaleに応じて deltaTime を使い分け
            float dt = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime += dt;
            yield return null;
        }
        // 終了時に確実に目標値に設定
        canvasR.SetAlpha(targetAlpha);
        // Clearing the handle on completion lets the next call skip StopCoroutine.
        _alphaCoroutine = null;    // 完了したら null をセット
    }

    /// <summary>
    /// 指定された待機秒数の後、指定した時間かけてフェードインし、指定された時間フェードインした状態で滞在、その後、指定した時間かけてフェードアウトする。
    /// </summary>
    public void FadeInOut(
        float delaySeconds,
        float inDuration,
        float stayDuration,
        float outDuration,
        bool ignoreTimescale = false)
    {
        // This runs even when every duration is zero. In that case the coroutine still runs and
        // sets the end values over a single frame.
        if (_alphaCoroutine != null)
        {
            // フラグ管理
            StopCoroutine(_alphaCoroutine);
        }
        
        // フラグ管理してコルーチンを開始
        _alphaCoroutine = StartCoroutine(FadeInOutCoroutine(delaySeconds, inDuration, stayDuration, outDuration, ignoreTimescale));
    }

    /// <summary>
    /// コルーチン: 指定された遅延時間（秒）の後に、現在の透明度から inDuration でフェードインし、stayDuration 待機した後、outDuration でフェードアウトします。
    /// </summary>
    private IEnumerator FadeInOutCoroutine(
        float delaySeconds,
        float inDuration,
        float stayDuration,
        float outDuration,
        bool ignoreTimescale = false)
    {
        // The sequence is delay, fade-in, stay, fade-out, all on the same clock chosen by
        // ignoreTimescale.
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

        // フェードイン用のステップ
        float elapsedTime = 0f;
        CanvasRenderer canvasR = this.GetComponent<CanvasRenderer>();
        // Right after this the fade-in curve is rebuilt from the current alpha to 1 on every run,
        // so the fade-in always ends fully opaque and starts without a jump. For example, an alpha
        // of 0.3 eases from 0.3 up to 1.
        float startAlpha = canvasR.GetAlpha();

        // フェードイン用 AnimationCurve を Ease In Out に設定
        _fadeInCurve = AnimationCurve.EaseInOut(0, startAlpha, 1, 1);

        // フェードインの実行
        while (elapsedTime < inDuration)
        {
            float t = Mathf.Clamp01(elapsedTime / inDuration);
            float alpha = _fadeInCurve.Evaluate(t);
            canvasR.SetAlpha(alpha);

            float dt = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime += dt;
            yield return null;
        }
        // 確実にフェードイン値を設定
        canvasR.SetAlpha(_fadeInCurve.Evaluate(1));

        // 滞在処理
        elapsedTime = 0f;
        // A stay of zero or less goes straight to the fade-out. elapsedTime was reset just above
        // so the fade-out timer starts at 0.
        if (stayDuration > 0)
        {
            if (ignoreTimescale)
            {
                yield return new WaitForSecondsRealtime(stayDuration);
            }
            else
            {
                yield return new WaitForSeconds(stayDuration);
            }
        }

        // フェードアウトステップ
        while (elapsedTime < outDuration)
        {
            // The fade-out does not interpolate from the current alpha. The curve value itself is
            // the alpha, and at the end it is set to the curve's value at time 1.
            float t = Mathf.Clamp01(elapsedTime / outDuration);
            float alpha = _fadeOutCurve.Evaluate(t);
            canvasR.SetAlpha(alpha);

            float dt = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime += dt;
            yield return null;
        }
        // 確実にフェードアウト値を設定
        canvasR.SetAlpha(_fadeOutCurve.Evaluate(1));

        // The whole fade counts as one alpha tween, so the handle is cleared only after the
        // fade-out.
        _alphaCoroutine = null;    // 完了したら null をセット
    }

    /// <summary>
    /// 指定された待機秒数の後、指定した時間かけて初期値に戻す。
    /// 0以下だとすぐ初期値
    /// </summary>
    public void ResetAlpha(
        float delaySeconds = 0,
        float duration = 0,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // Tweens the CanvasRenderer alpha back to the value read in Awake.
        ChangeAlpha(delaySeconds, _originalAlpha, duration, curveIndex, ignoreTimescale);
    }

    /// <summary>
    /// 指定された待機秒数の後、対象オブジェクトを現在位置から指定した位置まで移動して停止する。
    /// </summary>
    public void ChangeAnchoredPosition(
        float delaySeconds,
        Vector2 targetPos,
        float duration = 0f,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // The absolute, X-only, Y-only, offset and curve variants all share _positionCoroutine, so
        // any of them cancels the others mid-move.
        if (_positionCoroutine != null)
        {
            // フラグ管理
            StopCoroutine(_positionCoroutine);
            _positionCoroutine = null;
        }

        // The instant path sets anchoredPosition directly, with no coroutine.
        if (delaySeconds <= 0 && duration <= 0)
        {
            // コルーチンを使わず、即座に設定して終わる
            _rt.anchoredPosition = targetPos;
            return;
        }
        else
        {
            // フラグ管理してコルーチンを開始
            _positionCoroutine = StartCoroutine(ChangeAnchoredPositionCoroutine(delaySeconds, targetPos, duration, curveIndex, ignoreTimescale));
        }
    }

    /// <summary>
    /// 指定された待機秒数の後、対象オブジェクトをX軸の指定した位置まで移動して停止する。
    /// </summary>
    public void ChangeAnchoredPositionX(
        float delaySeconds,
        float targetX,
        float duration,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // The Y target is captured at call time. A Y move called right after this cancels this X
        // move, because both share one handle.
        Vector2 targetPos = new Vector2(targetX, _rt.anchoredPosition.y);
        ChangeAnchoredPosition(delaySeconds, targetPos, duration, curveIndex, ignoreTimescale);
    }

    /// <summary>
    /// 指定された待機秒数の後、対象オブジェクトをY軸の指定した位置まで移動して停止する。
    /// </summary>
    public void ChangeAnchoredPositionY(
        float delaySeconds,
        float targetY,
        float duration = 0f,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // The X target is the current X at call time. If an X tween was running, it is cancelled
        // where it stands.
        Vector2 targetPos = new Vector2(_rt.anchoredPosition.x, targetY);
        ChangeAnchoredPosition(delaySeconds, targetPos, duration, curveIndex, ignoreTimescale);
    }
    /// <summary>
    /// コルーチン: 指定された遅延時間（秒）の後、対象オブジェクトを現在位置から指定した位置まで移動して停止する
    /// durationが0以下だと即座に目標値になる
    /// </summary>
    private IEnumerator ChangeAnchoredPositionCoroutine(
        float delaySeconds,
        Vector2 targetPos,
        float duration,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // Same delay handling as the other tweens. The start position is read only after the wait.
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
        bool canUseCurve = true;
        // The start is read after the delay, so a move stopped partway continues from where it
        // stopped.
        Vector2 startPos = _rt.anchoredPosition;

        // curveIndexがリストの有効範囲内かをチェック
        if (curveIndex < 0 || curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);

            // 有効なカーブが指定されていればカーブで補間
            if (canUseCurve)
            {
                t = _curves[curveIndex].Evaluate(t);
            }

            // Vector2.Lerp clamps t to 0..1, so a curve overshoot saturates at the target instead
            // of passing it.
            Vector2 newPos = Vector2.Lerp(startPos, targetPos, t);
            _rt.anchoredPosition = newPos;

            // ignoreTimescaleに応じて deltaTime を使い分け
            float dt = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime += dt;
            yield return null;
        }
        // Sets the exact target, since the last loop frame usually stops short of t = 1.
        _rt.anchoredPosition = targetPos;
        _positionCoroutine = null;    // 完了したら null をセット
    }

    /// <summary>
    /// 指定された待機秒数の後、対象オブジェクトを現在位置から指定した量だけ移動して停止する。
    /// </summary>
    public void ChangeAnchoredPositionByOffset(
        float delaySeconds,
        Vector2 offset,
        float duration,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // Shares the position handle, so starting an offset move cancels any absolute move.
        if (_positionCoroutine != null)
        {
            // フラグ管理
            StopCoroutine(_positionCoroutine);
            _positionCoroutine = null;
        }

        // The instant path adds the offset to the position at call time, so repeated instant calls
        // accumulate. For example, two calls with (10,0) from (0,0) end at (20,0).
        if (delaySeconds <= 0 && duration <= 0)
        {
            // コルーチンを使わず、即座に設定して終わる
            _rt.anchoredPosition = _rt.anchoredPosition + offset;
            return;
        }
        else
        {
            // フラグ管理してコルーチンを開始
            _positionCoroutine = StartCoroutine(ChangeAnchoredPositionByOffsetCoroutine(delaySeconds, offset, duration, curveIndex, ignoreTimescale));
        }
    }
    /// <summary>
    /// コルーチン: 指定された遅延時間（秒）の後、対象オブジェクトを現在位置から指定した量だけ移動して停止する
    /// durationが0以下だと即座に目標値になる
    /// </summary>
    private IEnumerator ChangeAnchoredPositionByOffsetCoroutine(
        float delaySeconds,
        Vector2 offset,
        float duration,
        int curveIndex = -1,
        bool ignoreTimescale = false)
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
        bool canUseCurve = true;
        Vector2 startPos = _rt.anchoredPosition;
        // The target is start plus offset taken after the delay, not at call time. An offset of
        // (0,-50) from (100,200) ends at (100,150).
        Vector2 targetPos = startPos + offset;

        // curveIndexがリストの有効範囲内かをチェック
        if (curveIndex < 0 || curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);

            // 有効なカーブが指定されていればカーブで補間
            if (canUseCurve)
            {
                t = _curves[curveIndex].Evaluate(t);
            }

            Vector2 newPos = Vector2.Lerp(startPos, targetPos, t);
            _rt.anchoredPosition = newPos;

            // ignoreTimescaleに応じて deltaTime を使い分け
            float dt = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime += dt;
            yield return null;
        }
        // Uses the target fixed when the tween began, so drift in anchoredPosition during the
        // tween does not change the end point.
        _rt.anchoredPosition = targetPos;
        _positionCoroutine = null;    // 完了したら null をセット
    }

    /// <summary>
    /// 指定された待機秒数の後、対象オブジェクトを指定した位置へ指定したカーブで移動する。
    /// 待機秒数とdurationが0以下だと即座に目標値になる
    /// </summary>
    public void ChangeAnchoredPositionWithCurve(
        float delaySeconds,
        Vector2 targetPos,
        float duration,
        int curveIndex = 0,
        bool ignoreTimescale = false)
    {
        // Same as ChangeAnchoredPosition except curveIndex defaults to 0 and a curve is always
        // applied.
        if (_positionCoroutine != null)
        {
            // フラグ管理
            StopCoroutine(_positionCoroutine);
            _positionCoroutine = null;
        }

        if (delaySeconds <= 0 && duration <= 0)
        {
            // コルーチンを使わず、即座に設定して終わる
            _rt.anchoredPosition = targetPos;
            return;
        }
        else
        {
            // フラグ管理してコルーチンを開始
            _positionCoroutine = StartCoroutine(ChangeAnchoredPositionWithCurveCoroutine(delaySeconds, targetPos, duration, curveIndex, ignoreTimescale));
        }
    }
    /// <summary>
    /// コルーチン: 指定された遅延時間（秒）の後に対象の RectTransform の位置を再生時間 duration で現在位置から targetPos に変更する。
    /// durationが0以下だと即座に目標値になる
    /// curveIndexは必須なので、範囲外の場合0がセットされる
    /// </summary>
    private IEnumerator ChangeAnchoredPositionWithCurveCoroutine(
        float delaySeconds,
        Vector2 targetPos,
        float duration,
        int curveIndex = 0,
        bool ignoreTimescale = false)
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
        Vector2 startPos = _rt.anchoredPosition;

        // curveIndexがリストの有効範囲内かをチェック
        if (curveIndex < 0 || curveIndex >= _curves.Count)
        {
            // An out-of-range index uses the first curve instead of linear time. By default that
            // is the ease-in-out curve, so -1 and 99 both ease in and out.
            curveIndex = 0;
        }

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);
            // The curve is applied unconditionally here, unlike the other position tweens.
            t = _curves[curveIndex].Evaluate(t);

            Vector2 newPos = Vector2.Lerp(startPos, targetPos, t);
            _rt.anchoredPosition = newPos;

            // ignoreTimescaleに応じて deltaTime を使い分け
            float dt = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime += dt;
            yield return null;
        }
        _rt.anchoredPosition = targetPos;
        _positionCoroutine = null;    // 完了したら null をセット
    }

    /// <summary>
    /// Goes through ChangeAnchoredPosition, so it also cancels any running position tween.
    /// </summary>
    public void ResetAnchoredPosition(
        float delaySeconds = 0,
        float duration = 0,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        ChangeAnchoredPosition(delaySeconds, _originalAnchoredPos, duration, curveIndex, ignoreTimescale);
    }

    /// <summary>
    /// 指定された待機秒数の後、対象オブジェクトのStretchOffset値を指定した量だけ変更する。
    /// </summary>
    public void ChangeStretchOffset(
        UIStretchOffsetChanger.OffsetID id,
        float delaySeconds,
        float from,
        float to,
        float duration,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // UIStretchOffsetChanger コンポーネントを取得（なければ追加する）
        UIStretchOffsetChanger offsetChanger = GetComponent<UIStretchOffsetChanger>();
        // The component is added on first use and reused after that. All timing arguments are
        // passed through unchanged, and its tweens are not tracked by this class's handles.
        if(offsetChanger == null)
        {
            offsetChanger = gameObject.AddComponent<UIStretchOffsetChanger>();
        }
        // オフセット変更処理を呼び出す
        offsetChanger.ChangeOffset(id, delaySeconds, from, to, duration, curveIndex, ignoreTimescale);
    }
    /// <summary>
    /// 指定された待機秒数の後、対象オブジェクトのAnchorを指定した量だけ変更する。
    /// </summary>
    public void ChangeAnchor(
        UIAnchorChanger.AnchorID id,
        float delaySeconds,
        float from,
        float to,
        float duration,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // UIAnchorChanger コンポーネントを取得（なければ追加する）
        UIAnchorChanger anchorChanger = GetComponent<UIAnchorChanger>();
        // Works the same way as ChangeStretchOffset, getting or adding the anchor component and
        // forwarding the arguments.
        if(anchorChanger == null)
        {
            anchorChanger = gameObject.AddComponent<UIAnchorChanger>();
        }
        // アンカー変更処理を呼び出す
        anchorChanger.ChangeAnchor(id, delaySeconds, from, to, duration, curveIndex, ignoreTimescale);
    }

    /// <summary>
    /// 指定された待機秒数の後、対象オブジェクトを現在の回転から指定した回転まで回転する
    /// </summary>
    public void ChangeRotation(
        float delaySeconds,
        Vector3 targetRot,
        float duration,
        bool ignoreTimescale = false)
    {
        // Rotation has no curve option and always interpolates linearly in time.
        if (_rotationCoroutine != null)
        {
            StopCoroutine(_rotationCoroutine);
        }

        // targetRot is in Euler degrees and converted with Quaternion.Euler, so 360 on an axis
        // gives the same orientation as 0.
        if (delaySeconds <= 0 && duration <= 0)
        {
            // コルーチンを使わず、即座に設定して終わる
            Quaternion rot = Quaternion.Euler(targetRot);
            _rt.localRotation = rot;
            _rotationCoroutine = null;
            return;
        }
        else
        {
            // フラグ管理してコルーチンを開始
            _rotationCoroutine = StartCoroutine(ChangeRotationCoroutine(delaySeconds, targetRot, duration, ignoreTimescale));
        }
    }
    /// <summary>
    /// コルーチン: 指定された遅延時間（秒）の後に対象の RectTransform の回転を再生時間 duration で現在の回転から targetRot に変更します。
    /// durationが0以下だと即座に目標値になる
    /// </summary>
    private IEnumerator ChangeRotationCoroutine(
        float delaySeconds,
        Vector3 targetRot,
        float duration,
        bool ignoreTimescale = false)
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
        Quaternion startRot = _rt.localRotation;
        // Both ends are quaternions, so the tween moves between orientations and does not count
        // whole turns in the Euler values.
        Quaternion targetRotQuaternion = Quaternion.Euler(targetRot);

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);
            // Quaternion.Lerp interpolates and normalises the result, and t stays within 0..1
            // because of the clamp above.
            Quaternion newRot = Quaternion.Lerp(startRot, targetRotQuaternion, t);
            _rt.localRotation = newRot;

            // ignoreTimescaleに応じて deltaTime を使い分け
            float dt = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime += dt;
            yield return null;
        }
        // Sets the exact target orientation at the end.
        _rt.localRotation = targetRotQuaternion;
        _rotationCoroutine = null;    // 完了したら null をセット
    }

    /// <summary>
    /// _originalRotation holds localEulerAngles from Awake, which ChangeRotation converts back with
    /// Quaternion.Euler.
    /// </summary>
    public void ResetRotation(
        float delaySeconds = 0,
        float duration = 0,
        bool ignoreTimescale = false)
    {
        ChangeRotation(delaySeconds, _originalRotation, duration, ignoreTimescale);
    }

    /// <summary>
    /// Chooses which scale axes take the rate. The other axes are set to their original scale and
    /// not left at their current value.
    /// </summary>
    public enum Axis
    {
        X,
        Y,
        Z,
        XY,
        XZ,
        YZ,
        XYZ
    }

    /// <summary>
    /// 指定時間かけて元の localScale の指定倍率に変更する。（x,y,z）
    /// 待機秒数とdurationが0以下だと即座にtargetRateの値になる
    /// curveIndexが範囲外だと線形で変更する
    /// ignoreTimescaleがfalseだと通常時間、trueだとリアルタイムで処理する
    /// </summary>
    public void ChangeLocalScale(
        float delaySeconds,
        float targetRate,
        float duration = 0f,
        int curveIndex = -1,
        Axis axis = Axis.XYZ,
        bool ignoreTimescale = false)
    {
        // Stops both the single step and the ping-pong loop, so a direct scale call ends any
        // running pulse.
        if (_scaleCoroutine != null)
        {
            StopCoroutine(_scaleCoroutine);
        }
        // The loop's current step runs as a separate coroutine held in _scaleCoroutine, which is
        // why both handles are stopped.
        if (_pingPongScaleCoroutine != null)
        {
            StopCoroutine(_pingPongScaleCoroutine);
            _pingPongScaleCoroutine = null;
        }

        if (delaySeconds <= 0 && duration <= 0)
        {
            // コルーチンを使わず、即座に設定して終わる
            Vector3 targetVec = _originalScale * targetRate;
            // Targets always scale _originalScale, not the current scale. For an original of
            // (2,2,1), rate 1.5 and Axis.X the result is (3,2,1).
            float targetX = _originalScale.x * targetRate;
            float targetY = _originalScale.y * targetRate;
            float targetZ = _originalScale.z * targetRate;
            // Axis.XYZ keeps the full product computed just above, and every other case rebuilds
            // the vector.
            switch (axis)
            {
                case Axis.X:
                    targetVec = new Vector3(targetX, _originalScale.y, _originalScale.z);
                    break;
                case Axis.Y:
                    targetVec = new Vector3(_originalScale.x, targetY, _originalScale.z);
                    break;
                case Axis.Z:
                    targetVec = new Vector3(_originalScale.x, _originalScale.y, targetZ);
                    break;
                case Axis.XY:
                    targetVec = new Vector3(targetX, targetY, _originalScale.z);
                    break;
                case Axis.XZ:
                    targetVec = new Vector3(targetX, _originalScale.y, targetZ);
                    break;
                case Axis.YZ:
                    targetVec = new Vector3(_originalScale.x, targetY, targetZ);
                    break;
                case Axis.XYZ:
                    break;
            }
            // The instant path sets the final scale directly.
            _rt.localScale = targetVec;
            _scaleCoroutine = null;
            return;
        }
        else
        {
            _scaleCoroutine = StartCoroutine(ChangeLocalScaleCoroutine(delaySeconds, targetRate, duration, curveIndex, axis, ignoreTimescale));
        }
    }
    // 対象の RectTransform を指定した遅延時間後、元の localScale の targetRate 倍に再生時間 duration で変更する
    // durationが0以下だと即座に目標値になる
    private IEnumerator ChangeLocalScaleCoroutine(
        float delaySeconds,
        float targetRate,
        float duration,
        int curveIndex = -1,
        Axis axis = Axis.XYZ,
        bool ignoreTimescale = false)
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
        bool canUseCurve = true;
        Vector3 startScale = _rt.localScale;
        // Same target rules as the instant path. For example rate 0.5 on Axis.YZ with original
        // (1,4,2) gives (1,2,1).
        Vector3 targetScale = _originalScale * targetRate;
        float targetX = _originalScale.x * targetRate;
        float targetY = _originalScale.y * targetRate;
        float targetZ = _originalScale.z * targetRate;
        // The start is the current scale read after the delay, so only the end point comes from
        // the original.
        switch (axis)
        {
            case Axis.X:
                targetScale = new Vector3(targetX, _originalScale.y, _originalScale.z);
                break;
            case Axis.Y:
                targetScale = new Vector3(_originalScale.x, targetY, _originalScale.z);
                break;
            case Axis.Z:
                targetScale = new Vector3(_originalScale.x, _originalScale.y, targetZ);
                break;
            case Axis.XY:
                targetScale = new Vector3(targetX, targetY, _originalScale.z);
                break;
            case Axis.XZ:
                targetScale = new Vector3(targetX, _originalScale.y, targetZ);
                break;
            case Axis.YZ:
                targetScale = new Vector3(_originalScale.x, targetY, targetZ);
                break;
            case Axis.XYZ:
                break;
        }

        // curveIndexがリストの有効範囲内かをチェック
        if (curveIndex < 0 || curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);

            // 有効なカーブが指定されていればカーブで補間
            if (canUseCurve)
            {
                t = _curves[curveIndex].Evaluate(t);
            }

            // LerpUnclamped lets an overshooting curve briefly scale past the target, a bounce
            // effect that Vector3.Lerp would clamp away.
            Vector3 newScale = Vector3.LerpUnclamped(startScale, targetScale, t);
            _rt.localScale = newScale;

            // ignoreTimescaleに応じて deltaTime を使い分け
            float dt = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime += dt;
            yield return null;
        }
        // 終わるときに正確な値をセット
        _rt.localScale = targetScale;
        _scaleCoroutine = null;    // 完了したら null をセット
    }
    // 対象の RectTransform を指定した遅延時間後、指定した時間かけて元の localScale に戻す
    // 倍率は1に戻る
    public void ResetLocalScale(
        float delaySeconds,
        float duration,
        int curveIndex = -1,
        Axis axis = Axis.XYZ,
        bool ignoreTimescale = false)
    {
        // Rate 1 with the chosen axis returns those axes to the Awake scale. With Axis.XYZ that is
        // the full original.
        ChangeLocalScale(delaySeconds, 1, duration, curveIndex, axis, ignoreTimescale);
    }

    /// <summary>
    /// 指定時間かけて元の localScale の指定倍率に無限変更する。（x,y,z）
    /// </summary>
    public void StartPingPongScale(
        float startDelay,
        float intervalDelay,
        float startRate,
        float targetRate,
        float duration,
        int curveIndex = -1,
        Axis axis = Axis.XYZ,
        bool ignoreTimescale = false)
    {
        // 既存のコルーチンを確実に停止
        if (_scaleCoroutine != null)
        {
            StopCoroutine(_scaleCoroutine);
            _scaleCoroutine = null;
        }
        // Cancels both scale handles before the new loop starts.
        if (_pingPongScaleCoroutine != null)
        {
            StopCoroutine(_pingPongScaleCoroutine);
            _pingPongScaleCoroutine = null;
        }

        // durationが0以下なら何もしない
        if (duration <= 0f) return;

        // A duration of zero or less would leave the loop with no time to run, so it returns early
        // after stopping the old tweens.
        _pingPongScaleCoroutine = StartCoroutine(PingPongScaleCoroutine(startDelay, intervalDelay, startRate, targetRate, duration, curveIndex, axis, ignoreTimescale));
    }
    // 対象の RectTransform を指定した遅延時間後、指定した時間かけて元の localScale の指定倍率に無限変更する。
    private IEnumerator PingPongScaleCoroutine(
        float startDelay,
        float intervalDelay,
        float startRate,
        float targetRate,
        float duration,
        int curveIndex = -1,
        Axis axis = Axis.XYZ,
        bool ignoreTimescale = false)
    {
        // Yielding a Coroutine waits for it to finish. The first leg goes from the current scale,
        // not startRate, to targetRate after startDelay.
        yield return _scaleCoroutine = StartCoroutine(ChangeLocalScaleCoroutine(startDelay, targetRate, duration, curveIndex, axis, ignoreTimescale));
        // After that each cycle waits intervalDelay, goes to startRate, waits intervalDelay, goes
        // to targetRate, and repeats until stopped.
        while (true)
        {
            // Each leg is stored in _scaleCoroutine, so StopScaleCoroutine and ChangeLocalScale
            // can stop the leg that is running.
            yield return _scaleCoroutine = StartCoroutine(ChangeLocalScaleCoroutine(intervalDelay, startRate, duration, curveIndex, axis, ignoreTimescale));
            yield return _scaleCoroutine = StartCoroutine(ChangeLocalScaleCoroutine(intervalDelay, targetRate, duration, curveIndex, axis, ignoreTimescale));
        }
    }
    /// <summary>
    /// スケール変更と無限変更のコルーチンを強制停止する
    /// </summary>
    public void StopScaleCoroutine()
    {
        // 既存のコルーチンを確実に停止
        if (_scaleCoroutine != null)
        {
            StopCoroutine(_scaleCoroutine);
            _scaleCoroutine = null;
        }
        // The current scale is left where the stop happens. Nothing snaps back to a rate.
        if (_pingPongScaleCoroutine != null)
        {
            StopCoroutine(_pingPongScaleCoroutine);
            _pingPongScaleCoroutine = null;
        }
    }

    /// <summary>
    /// 指定時間かけて対象オブジェクトの大きさを変更する
    /// </summary>
    public void ChangeSize(
        float delaySeconds,
        Vector2 targetSize,
        float duration,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // Size has one handle, and a new call stops the running size tween.
        if (_sizeCoroutine != null)
        {
            StopCoroutine(_sizeCoroutine);
        }

        if (delaySeconds <= 0 && duration <= 0)
        {
            // SetSizeWithCurrentAnchors keeps the current anchors and changes the width and height
            // in local units.
            _rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetSize.x);
            _rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, targetSize.y);
            _sizeCoroutine = null;
            return;
        }
        else
        {
            _sizeCoroutine = StartCoroutine(ChangeSizeCoroutine(delaySeconds, targetSize, duration, curveIndex, ignoreTimescale));
        }
    }
    /// <summary>
    /// Tweens width and height independently from the rect size read after the delay.
    /// </summary>
    private IEnumerator ChangeSizeCoroutine(
        float delaySeconds,
        Vector2 targetSize,
        float duration,
        int curveIndex = -1,
        bool ignoreTimescale = false)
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
        // rect.size is the size as laid out now, which may differ from sizeDelta when the anchors
        // are stretched.
        float startWidth = _rt.rect.size.x;
        float startHeight = _rt.rect.size.y;
        bool canUseCurve = true;

        // curveIndexがリストの有効範囲内かをチェック
        if (curveIndex < 0 || curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);

            // 有効なカーブが指定されていればカーブで補間
            if (canUseCurve)
            {
                t = _curves[curveIndex].Evaluate(t);
            }

            // 横方向のサイズ変更
            if( startWidth != targetSize.x)
            {
                // The width is only written when it differs from the target. If only the height
                // changes, the width is left to the layout during the tween.
                float width = Mathf.Lerp(startWidth, targetSize.x, t);
                _rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            }
            // 縦方向のサイズ変更
            if( startHeight != targetSize.y)
            {
                float height = Mathf.Lerp(startHeight, targetSize.y, t);
                _rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            }

            // ignoreTimescaleに応じて deltaTime を使い分け
            float dt = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime += dt;
            yield return null;
        }
        // 最終値をセット
        _rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetSize.x);
        // The final writes set both axes, including the one that was skipped during the loop.
        _rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, targetSize.y);
        _sizeCoroutine = null;
    }
    /// <summary>
    /// Returns to the rect size recorded in Awake.
    /// </summary>
    public void ResetSize(
        float delaySeconds = 0,
        float duration = 0,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        ChangeSize(delaySeconds, _originalSize, duration, curveIndex, ignoreTimescale);
    }

    /// <summary>
    /// Image コンポーネントがアタッチされていないと動作しない。
    /// 指定された待機秒数の後、画像の色を指定した時間かけて変更する。
    /// 待機秒数とdurationが0以下だと即座にtargetColorの値になる
    /// curveIndexが範囲外だと線形で変更する
    /// ignoreTimescaleがfalseだと通常時間、trueだとリアルタイムで処理する
    /// </summary>
    public void ChangeColor(
        float delaySeconds,
        Color targetColor,
        float duration = 0f,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // All colour methods share these two handles, so any colour call cancels a running colour
        // tween or pulse.
        if (_colorCoroutine != null)
        {
            // フラグ管理
            StopCoroutine(_colorCoroutine);
            _colorCoroutine = null;
        }
        // Stops the ping-pong loop as well, so a direct colour change ends a colour pulse.
        if (_pingPongColorCoroutine != null)
        {
            // フラグ管理
            StopCoroutine(_pingPongColorCoroutine);
            _pingPongColorCoroutine = null;
        }

        // The instant path sets the Image colour directly.
        if (delaySeconds <= 0 && duration <= 0)
        {
            // コルーチンを使わず、即座に設定して終わる
            _img.color = targetColor;
            return;
        }
        else
        {
            // フラグ管理してコルーチンを開始
            _colorCoroutine = StartCoroutine(ChangeColorCoroutine(delaySeconds, targetColor, duration, curveIndex, ignoreTimescale));
        }
    }
    /// コルーチン: 指定された遅延時間（秒）の後に、画像の色を targetColor、 変更時間 duration で変更します。
    /// curveIndexで_curvesのカーブを指定できる、範囲外だと線形で変更する
    /// durationが0以下だと即座に目標値になる
    private IEnumerator ChangeColorCoroutine(
        float delaySeconds,
        Color targetColor,
        float duration,
        int curveIndex = -1,
        bool ignoreTimescale = false)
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
        bool canUseCurve = true;
        // The start colour is read after the delay, so the tween begins from the current colour.
        Color startColor = _img.color;

        // curveIndexがリストの有効範囲内かをチェック
        if (curveIndex < 0 || curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);

            // 有効なカーブが指定されていればカーブで補間
            if (canUseCurve)
            {
                t = _curves[curveIndex].Evaluate(t);
            }

            // Color.Lerp blends all four channels including alpha, and clamps t to 0..1.
            Color newColor = Color.Lerp(startColor, targetColor, t);
            _img.color = newColor;

            // ignoreTimescaleに応じて deltaTime を使い分け
            float dt = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime += dt;
            yield return null;
        }
        _img.color = targetColor;
        _colorCoroutine = null;    // 完了したら null をセット
    }

    /// <summary>
    /// Image コンポーネントがアタッチされていないと動作しない。
    /// 指定された時間かけて元の画像の色に任意の色（乗算色）を掛け合わせる。
    /// 乗算色とは、元の色にその色を掛けることで、暗めの影などを表現することができる。
    /// </summary>
    public void MultiplyColor(
        float delaySeconds,
        Color multiplyColor,
        float duration,
        bool ignoreTimescale = false)
    {
        // Shares the colour handles with ChangeColor, ScreenColor and the ping-pong loop.
        if (_colorCoroutine != null)
        {
            // フラグ管理
            StopCoroutine(_colorCoroutine);
            _colorCoroutine = null;
        }
        if (_pingPongColorCoroutine != null)
        {
            // フラグ管理
            StopCoroutine(_pingPongColorCoroutine);
            _pingPongColorCoroutine = null;
        }
        
        // Each call multiplies the current colour, so repeated calls compound. Multiplying by 0.5
        // grey twice leaves a quarter of the brightness.
        if (delaySeconds <= 0 && duration <= 0)
        {
            // コルーチンを使わず、即座に設定して終わる
            Color startColor = _img.color;
            // Multiplies each channel, alpha included. For example (1,0.5,0.5,1) times
            // (0.5,0.5,0.5,1) gives (0.5,0.25,0.25,1).
            _img.color = startColor * multiplyColor;
            return;
        }
        else
        {
            // フラグ管理してコルーチンを開始
            _colorCoroutine = StartCoroutine(MultiplyColorCoroutine(delaySeconds, multiplyColor, duration, ignoreTimescale));
        }
    }
    /// コルーチン: 指定された遅延時間（秒）の後に、画像の色に multiplyColor を変更時間 duration で掛け合わせます。
    /// durationが0以下だと即座に目標値になる
    private IEnumerator MultiplyColorCoroutine(
        float delaySeconds,
        Color multiplyColor,
        float duration,
        bool ignoreTimescale = false)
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
        // The base is fixed at the colour read after the delay, so each frame multiplies that base
        // and not the previous frame's result.
        Color startColor = _img.color;

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);

            // 白（乗算しても変化しない色）から指定した色へ遷移させる
            Color whiteColor = new Color(1, 1, 1, multiplyColor.a); // アルファは指定した色のものを使う
            // The blend starts from white with the target's alpha, so RGB moves from unchanged to
            // fully multiplied while the alpha factor applies from the first frame.
            Color newMultiColor = Color.Lerp(whiteColor, multiplyColor, t);
            // No curve is applied, and t runs linearly over the duration.
            Color newColor = startColor * newMultiColor;
            _img.color = newColor;

            // ignoreTimescaleに応じて deltaTime を使い分け
            float dt = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime += dt;
            yield return null;
        }
        // Ends on the same value as the instant path.
        _img.color = startColor * multiplyColor;
        _colorCoroutine = null;    // 完了したら null をセット
    }

    /// <summary>
    /// Image コンポーネントがアタッチされていないと動作しない。
    /// 指定された時間かけて元の画像の色にスクリーン色を合成する。
    /// スクリーン合成により画像を明るくしつつ色を入れることができる。
    /// </summary>
    public void ScreenColor(
        float delaySeconds,
        Color screenColor,
        float duration,
        bool ignoreTimescale = false)
    {
        // Shares the colour handles, so a screen blend cancels any other colour tween.
        if (_colorCoroutine != null)
        {
            // フラグ管理
            StopCoroutine(_colorCoroutine);
            _colorCoroutine = null;
        }
        if (_pingPongColorCoroutine != null)
        {
            // フラグ管理
            StopCoroutine(_pingPongColorCoroutine);
            _pingPongColorCoroutine = null;
        }
        
        // Like MultiplyColor, this reads the current colour, so repeated calls keep brightening.
        if (delaySeconds <= 0 && duration <= 0)
        {
            // コルーチンを使わず、即座に設定して終わる
            Color startColor = _img.color;

            // スクリーン色のアルファをRGBに掛け合わせ、アルファは1にする
            screenColor *= screenColor.a;
            // The screen colour's alpha is folded into its RGB as strength. For example
            // (1,0.5,0,0.5) becomes (0.5,0.25,0,1).
            screenColor.a = 1f;

            // スクリーン計算（１から(１－ｂ)＊(１－ｓ))　注：いずれの値も「０ ＝＞ 暗い」、「１ ＝＞ 明るい」)
            // ~ （baseColor[128（50%）] = 0.5） / screenColor[191（75%）] = 0.75
            // (1.0 [ベース色] - 0.5) * (1.0 - 0.75) = 0.125
            // 1.0 [ベース色] - 0.125 = 0.875

            Color invert = Color.white - startColor;
            // Color subtraction is per channel, so these hold 1 minus each channel of the base and
            // of the screen colour.
            Color invertScreenColor = Color.white - screenColor;

            // Per channel, 1 - (1 - base) * (1 - screen). A base of 0.2 with a screen of 0.5 gives
            // 1 - 0.8 * 0.5 = 0.6.
            Color screenMatrix = Color.white - invert * invertScreenColor; // ベースを明るくしつつ、スクリーンで色を入れる。
            // The base alpha is kept, so the blend only changes RGB.
            screenMatrix.a = startColor.a;
            _img.color = screenMatrix;
            return;
        }
        else
        {
            // フラグ管理してコルーチンを開始
            _colorCoroutine = StartCoroutine(ScreenColorCoroutine(delaySeconds, screenColor, duration, ignoreTimescale));
        }
    }
    /// <summary>
    /// Tweens the screen blend linearly from no effect to full effect over the duration.
    /// </summary>
    private IEnumerator ScreenColorCoroutine(
        float delaySeconds,
        Color screenColor,
        float duration,
        bool ignoreTimescale = false)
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
        // The base is fixed at the colour read after the delay. Every frame blends against it.
        Color startColor = _img.color;

        // スクリーン色のアルファをRGBに掛け合わせ、アルファは1にする
        screenColor *= screenColor.a;
        // The same alpha folding as the instant path.
        screenColor.a = 1f;

        // スクリーン計算（１から(１－ｂ)＊(１－ｓ))　注：いずれの値も「０ ＝＞ 暗い」、「１ ＝＞ 明るい」)
        // ~ （baseColor[128（50%）] = 0.5） / screenColor[191（75%）] = 0.75
        // (1.0 [ベース色] - 0.5) * (1.0 - 0.75) = 0.125
        // 1.0 [ベース色] - 0.125 = 0.875

        Color invertStartColor = Color.white - startColor;
        Color invertScreenColor = Color.white - screenColor;
        // Color.black has alpha 1, so this is (1,1,1,0). Its RGB of 1 is the inverse of black,
        // which makes the blend start with no effect.
        Color invertBlackColor = Color.white - Color.black;

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);
            // At t = 0 the inverse is (1,1,1), so the result is the base colour. At t = 1 it is
            // the full screen inverse.
            Color invertNowScreenColor = Color.Lerp(invertBlackColor, invertScreenColor, t);

            Color screenMatrix = Color.white - invertStartColor * invertNowScreenColor; // ベースを明るくしつつ、スクリーンで色を入れる。
            // The alpha from the product would be wrong, so it is replaced with the base alpha
            // each frame.
            screenMatrix.a = startColor.a;
            _img.color = screenMatrix;

            float dt = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
            elapsedTime += dt;
            yield return null;
        }
        // Recomputes the full-strength result to set the exact end value.
        Color screenMatrixEnd = Color.white - invertStartColor * invertScreenColor;
        screenMatrixEnd.a = startColor.a;
        _img.color = screenMatrixEnd;
        _colorCoroutine = null;    // 完了したら null をセット
    }

    /// <summary>
    /// 指定時間かけて色変更を無限ループで行う
    /// </summary>
    public void StartPingPongColor(
        float startDelay,
        float intervalDelay,
        Color startColor,
        Color targetColor,
        float duration,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // 既存のコルーチンを確実に停止
        if (_pingPongColorCoroutine != null)
        {
            StopCoroutine(_pingPongColorCoroutine);
            _pingPongColorCoroutine = null;
        }
        // Stops any single colour tween so it cannot fight the loop.
        if (_colorCoroutine != null)
        {
            StopCoroutine(_colorCoroutine);
            _colorCoroutine = null;
        }

        // durationが0以下なら何もしない
        if (duration <= 0f) return;

        // The loop needs a positive duration. Otherwise the call only stops the running colour
        // tweens.
        _pingPongColorCoroutine = StartCoroutine(PingPongColorCoroutine(startDelay, intervalDelay, startColor, targetColor, duration, curveIndex, ignoreTimescale));
    }
    // 指定した遅延時間後、指定した時間かけて指定した色の変更を無限ループで行う
    private IEnumerator PingPongColorCoroutine(
        float startDelay,
        float intervalDelay,
        Color startColor,
        Color targetColor,
        float duration,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // The first leg goes from the current Image colour, not startColor, to targetColor after
        // startDelay.
        yield return _colorCoroutine = StartCoroutine(ChangeColorCoroutine(startDelay, targetColor, duration, curveIndex, ignoreTimescale));
        while (true)
        {
            // Each leg is held in _colorCoroutine so other colour calls can stop the running leg.
            // It then alternates between startColor and targetColor, each after intervalDelay.
            yield return _colorCoroutine = StartCoroutine(ChangeColorCoroutine(intervalDelay, startColor, duration, curveIndex, ignoreTimescale));
            yield return _colorCoroutine = StartCoroutine(ChangeColorCoroutine(intervalDelay, targetColor, duration, curveIndex, ignoreTimescale));
        }
    }

    /// <summary>
    /// 指定された待機秒数の後、指定した時間かけて元に戻る。
    /// 0以下だとすぐ初期値
    /// </summary>
    public void ResetColor(
        float delaySeconds = 0,
        float duration = 0,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // Returns to the Image colour recorded in Awake through ChangeColor, with all four
        // channels.
        ChangeColor(delaySeconds, _originalColor, duration, curveIndex, ignoreTimescale);
    }

    /// <summary>
    /// 指定された待機秒数の後、アルファだけ指定した時間かけて変更する。
    /// 0以下だとすぐ目標値
    /// </summary>
    public void ChangeColorAlpha(
        float delaySeconds,
        float targetAlpha,
        float duration,
        int curveIndex = -1,
        bool ignoreTimescale = false)
    {
        // Keeps the RGB read at call time, so an RGB tween running now is cancelled by ChangeColor
        // and its RGB is frozen where it was when this call was made.
        Color targetColor = _img.color;
        targetColor.a = targetAlpha;
        ChangeColor(delaySeconds, targetColor, duration, curveIndex, ignoreTimescale);
    }
}
