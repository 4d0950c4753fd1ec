/*
 * Moves the _irisRT rect transform with coroutines in three ways: a one-shot tween to a given
 * anchored position, an endless back-and-forth bounce along X, and an endless bounce along a
 * quadratic Bezier arc. All three share _irisPositionCoroutine, so each public entry stops
 * whatever movement is running and only one movement is active at a time. When a repeating
 * coroutine reaches its end point, it clears the handle and calls its own public entry again with
 * the direction reversed, which starts the next leg as a fresh coroutine. An optional index into
 * _curves remaps progress; -1 or an out-of-range index gives linear motion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// スキル選択画面のアイコンの動きをコントロールするクラス
/// </summary>
public class EyeIconController : MonoBehaviour
{
    /// <summary>
    /// Easing curves chosen by curveIndex, each mapping normalized progress 0..1 to a blend factor;
    /// the default single entry eases in and out from 0 to 1.
    /// </summary>
    [SerializeField] private List<AnimationCurve> _curves = new List<AnimationCurve>{ AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f) };
    [SerializeField] private RectTransform _irisRT; // アイコンのRecttransform
    /// <summary>
    /// Half-width of the Bezier bounce: legs run between x = this and x = -this. Its sign is
    /// flipped after every completed leg, so it also records which way the next leg goes.
    /// </summary>
    [SerializeField] private float _irisBezierDistance = -20.0f; // 瞳の移動距離
    [SerializeField] private float _irisBezierPosY = -4.0f; // 瞳のY座標
    /// <summary>
    /// Added to the midpoint's Y to form the arc's control point; with the defaults the control
    /// point is (0, -12) and the arc itself dips only to y = -8 at its middle.
    /// </summary>
    [SerializeField] private float _irisBezierHeight = -8.0f; // 瞳の移動の高さ

    /// <summary>
    /// Handle of the single running movement, shared by all three movement kinds; null when idle.
    /// </summary>
    private Coroutine _irisPositionCoroutine = null;

    /// <summary>
    /// アイコンを横に反復移動
    /// </summary>
    /// <param name="delaySeconds">遅延時間[秒]</param>
    /// <param name="distance">移動距離[px]</param>
    /// <param name="duration">移動時間[秒]</param>
    public void RepeatChangeIrisPositionX(float delaySeconds, float distance, float duration, int curveIndex = -1)
    {
        //実行中なら停止
        if (_irisPositionCoroutine != null)
        {
            // Stopping first keeps two coroutines from writing anchoredPosition in the same frame.
            StopCoroutine(_irisPositionCoroutine);
        }

        // 遅延, 持続時間が共に0であったら
        if (delaySeconds == 0f && duration == 0f)
        {
            // 最終値を代入
            Vector2 targetPos = new Vector2(distance, 0f);
            // With no delay and no duration the iris jumps to (distance, 0) and no coroutine
            // starts, so no bounce follows.
            _irisRT.anchoredPosition = targetPos;
            _irisPositionCoroutine = null;
        }
        else
        {
            //コルーチンを開始
            _irisPositionCoroutine = StartCoroutine(RepeatChangeIrisPositionXCoroutine(
                 delaySeconds,
                 distance,
                 duration,
                 curveIndex
            ));
        }
    }
    /// <summary>
    /// アイコンを横に反復移動させるコルーチン
    /// </summary>
    /// <param name="delaySeconds">遅延時間[秒]</param>
    /// <param name="distance">移動距離[px]</param>
    /// <param name="duration">移動時間[秒]</param>
    private IEnumerator RepeatChangeIrisPositionXCoroutine(float delaySeconds, float distance, float duration, int curveIndex = -1)
    {
        float elapsedTime = 0f; // 経過時間
        bool canUseCurve = true;

        // The first leg starts from wherever the iris is now, and later legs start from the
        // previous end. With distance 10 the iris goes to (10, 0), then (-10, 0), then (10, 0) and
        // so on; Y is always driven to 0.
        Vector2 startPos = _irisRT.anchoredPosition;// 初期値を代入
        Vector2 targetPos = new Vector2(distance, 0f);// 最終値を算出

        // カーブのインデックスを検証
        if (curveIndex < 0)
        {
            // A negative index (the default -1) or one past the end of _curves falls back to
            // linear t instead of indexing out of range.
            canUseCurve = false;
        }
        else if (curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        //遅延秒数があったら
        if (delaySeconds > 0f)
        {
            //遅延秒数の間待機
            yield return new WaitForSeconds(delaySeconds);
        }

        //カウンタが持続時間未満の間
        while (elapsedTime < duration)
        {
            //t値を更新
            float t = Mathf.Clamp01(elapsedTime / duration);

            // カーブ使用
            if (canUseCurve)
            {
                // Vector2.Lerp clamps its factor to 0..1, so a curve that overshoots stops at the
                // end points rather than moving past them.
                t = _curves[curveIndex].Evaluate(t); // カーブでt値を調整
            }

            // 移動させる
            Vector2 pos = Vector2.Lerp(startPos, targetPos, t);
            // Position is written before elapsed time grows, so the first frame shows t = 0 and
            // the loop stops just short of 1; the assignment after the loop supplies the exact
            // end.
            _irisRT.anchoredPosition = pos;

            //カウンタを加算
            elapsedTime += Time.deltaTime;
            //1F待機
            yield return null;
        }

        //最終値を代入
        _irisRT.anchoredPosition = targetPos;
        // Cleared before the restart so that call does not try to stop the coroutine that is
        // making it.
        _irisPositionCoroutine = null;

        distance = -distance; //移動方向を反転
        // The next leg has no delay and reuses duration and curveIndex. If duration is 0, the call
        // takes the instant branch and the bouncing ends with this jump.
        RepeatChangeIrisPositionX(0.0f, distance, duration, curveIndex);
    }

    /// <summary>
    /// アイコンを変化させるコルーチン
    /// </summary>
    /// <param name="delaySeconds">遅延秒数</param>
    /// <param name="targetPos">最終的な位置</param>
    /// <param name="duration">遷移時間</param>
    public void ChangeIrisPosition(float delaySeconds, Vector2 targetPos, float duration, int curveIndex = -1)
    {
        //実行中なら停止
        if (_irisPositionCoroutine != null)
        {
            StopCoroutine(_irisPositionCoroutine);
        }

        // 遅延, 持続時間が共に0であったら
        if (delaySeconds == 0f && duration == 0f)
        {
            // 最終値を代入
            _irisRT.anchoredPosition = targetPos;
            _irisPositionCoroutine = null;
        }
        else
        {
            // A one-shot move: this coroutine ends at targetPos and starts nothing further.
            _irisPositionCoroutine = StartCoroutine(ChangeIrisPositionCoroutine(
                 delaySeconds,
                 targetPos,
                 duration,
                  curveIndex
            ));
        }
    }
    /// <summary>
    /// アイコン位置をコントロールするコルーチン
    /// </summary>
    /// <param name="delaySeconds">遅延秒数[秒]</param>
    /// <param name="targetPos">最終的な位置</param>
    /// <param name="duration">持続秒数[秒]</param>
    private IEnumerator ChangeIrisPositionCoroutine(float delaySeconds, Vector2 targetPos, float duration, int curveIndex = -1)
    {
        //遅延秒数があったら
        if (delaySeconds > 0f)
        {
            //遅延秒数の間待機
            yield return new WaitForSeconds(delaySeconds);
        }

        float elapsedTime = 0f; // 経過時間
        bool canUseCurve = true;

        // カーブのインデックスを検証
        if (curveIndex < 0)  
        {
            canUseCurve = false;
        }
        else if (curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        // Read after the delay, so a move made by other code during the wait becomes the starting
        // point.
        Vector2 startPos = _irisRT.anchoredPosition;// 初期値を代入

        //カウンタが持続時間未満の間
        while (elapsedTime < duration)
        {
            //t値を更新
            float t = Mathf.Clamp01(elapsedTime / duration);

            // カーブ使用
            if (canUseCurve)
            {
                t = _curves[curveIndex].Evaluate(t); // カーブでt値を調整
            }

            // 移動させる
            Vector2 pos = Vector2.Lerp(startPos, targetPos, t);
            _irisRT.anchoredPosition = pos;

            //カウンタを加算
            elapsedTime += Time.deltaTime;

            //1F待機
            yield return null;
        }

        //最終値を代入
        _irisRT.anchoredPosition = targetPos;
        _irisPositionCoroutine = null;
    }

    /// <summary>
    /// アイコンを左右に反復移動
    /// </summary>
    /// <param name="delaySeconds">遅延時間[秒]</param>
    /// <param name="duration">移動時間[秒]</param>
    public void RepeatChangeIrisPositionWithBezier(float delaySeconds, float duration, int curveIndex = -1)
    {
        //実行中なら停止
        if (_irisPositionCoroutine != null)
        {
            StopCoroutine(_irisPositionCoroutine);
        }

        // 遅延, 持続時間が共に0であったら
        if (delaySeconds == 0f && duration == 0f)
        {
            // 最終値を代入
            Vector2 targetPos = new Vector2(_irisBezierDistance, _irisBezierPosY);
            // With no delay and no duration the iris is placed at (_irisBezierDistance,
            // _irisBezierPosY), the current start of the arc, and no bounce begins.
            _irisRT.anchoredPosition = targetPos;
            _irisPositionCoroutine = null;
        }
        else
        {
            //コルーチンを開始
            _irisPositionCoroutine = StartCoroutine(RepeatChangeIrisPositionWithBezierCoroutine(
                 delaySeconds,
                 duration,
                 curveIndex
            ));
        }
    }
    /// <summary>
    /// アイコンを左右に反復移動させるコルーチン
    /// </summary>
    /// <param name="delaySeconds">遅延時間[秒]</param>
    private IEnumerator RepeatChangeIrisPositionWithBezierCoroutine(float delaySeconds, float duration, int curveIndex = -1)
    {
        //遅延秒数があったら
        if (delaySeconds > 0f)
        {
            //遅延秒数の間待機
            yield return new WaitForSeconds(delaySeconds);
        }

        float elapsedTime = 0f; // 経過時間
        bool canUseCurve = true;

        // Each leg starts from a fixed point rather than the current position, so the first frame
        // may jump the iris onto the arc.
        Vector2 startPos = new Vector2(_irisBezierDistance, _irisBezierPosY);// 初期値を代入
        Vector2 targetPos = new Vector2(-_irisBezierDistance, _irisBezierPosY);// 最終値を算出
        // The control point is halfway between the ends, shifted by _irisBezierHeight. With the
        // defaults: start (-20, -4), end (20, -4), control (0, -12).
        Vector2 halfPos = Vector2.Lerp(startPos, targetPos, 0.5f);
        halfPos.y += _irisBezierHeight;

        // カーブのインデックスを検証
        if (curveIndex < 0)
        {
            canUseCurve = false;
        }
        else if (curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        //カウンタが持続時間未満の間
        while (elapsedTime < duration)
        {
            //t値を更新
            float t = Mathf.Clamp01(elapsedTime / duration);

            // カーブ使用
            if (canUseCurve)
            {
                t = _curves[curveIndex].Evaluate(t); // カーブでt値を調整
            }

            // ベジエ曲線で移動させる
            Vector2 pos = CalcLerpPoint(startPos, halfPos, targetPos, t);
            _irisRT.anchoredPosition = pos;

            //カウンタを加算
            elapsedTime += Time.deltaTime;
            //1F待機
            yield return null;
        }

        //最終値を代入
        _irisRT.anchoredPosition = targetPos;
        _irisPositionCoroutine = null;

        // The flip is kept in the serialized field, so a later call continues from whichever side
        // the last completed leg ended on.
        _irisBezierDistance = -_irisBezierDistance; //移動方向を反転
        // Unlike the X bounce, the restart passes delaySeconds again, so every leg waits that long
        // before moving.
        RepeatChangeIrisPositionWithBezier(delaySeconds, duration, curveIndex);
    }

    /// <summary>
    /// ベジエ線の値を算出する
    /// </summary>
    private Vector2 CalcLerpPoint(Vector2 p0, Vector2 p1, Vector2 p2, float t)
    {
        // This is the two-step Lerp form of a quadratic Bezier: blend along both segments by t,
        // then blend those two points by t. At t = 0.5 with the default points the result is
        // 0.25*(-20,-4) + 0.5*(0,-12) + 0.25*(20,-4) = (0, -8).
        Vector2 q0 = Vector2.Lerp(p0, p1, t);
        Vector2 q1 = Vector2.Lerp(p1, p2, t);
        return Vector2.Lerp(q0, q1, t);
    }
}
