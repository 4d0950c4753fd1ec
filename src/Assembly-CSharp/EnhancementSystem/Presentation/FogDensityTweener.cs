/*
 * Tweens the global RenderSettings.fogDensity with a single coroutine, so a new request stops the
 * previous one and starts from whatever density is current when its delay ends. The density found
 * in Awake is kept as the baseline that the reset methods return to, and the remaining public
 * methods are fixed presets built on StartFogDensityTween.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// フォグの表現をコントロールする
/// </summary>
public class FogDensityTweener : MonoBehaviour
{
    /// <summary>
    /// Captured once in Awake; ResetFogDensity always returns to this value.
    /// </summary>
    private float _originalDensity;    // 元の Fog Density
    private Coroutine _tweenCoroutine;

    private void Awake()
    {
        _originalDensity = RenderSettings.fogDensity;
    }

    /// <summary>
    /// フォグの表現をコントロールする
    /// </summary>
    /// <param name="toDensity">最終値</param>
    /// <param name="duration">遷移時間[秒]</param>
    /// <param name="delay">遅延[秒]</param>
    public void StartFogDensityTween(float toDensity, float duration, float delay)
    {
        //実行中なら停止
        if (_tweenCoroutine != null)
        {
            // Stopping leaves the density wherever the old tween reached, and the new tween starts
            // from there.
            StopCoroutine(_tweenCoroutine);
            _tweenCoroutine = null;
        }

        // 遅延もしくは持続時間が共に0以下で有ったら
        if (duration <= 0f && delay <= 0f)
        {
            //最終値を代入
            RenderSettings.fogDensity = toDensity;
        }
        else
        {
            //コルーチンを開始し、フォグの表現を変更する
            _tweenCoroutine = StartCoroutine(TweenFogDensity(toDensity, duration, delay));
        }
    }

    /// <summary>
    /// Density を遷移させる
    /// </summary>
    private IEnumerator TweenFogDensity(float toDensity, float duration, float delay)
    {
        // 遅延秒数があったら
        if (delay > 0)
        {
            //遅延秒数待機
            yield return new WaitForSeconds(delay);
        }

        // Read after the delay, so changes made during the wait become the starting value.
        float fromDensity = RenderSettings.fogDensity;
        float elapsed = 0f;

        //カウンタが持続時間未満の間
        while (elapsed < duration)
        {
            //カウンタを加算
            elapsed += Time.deltaTime;

            //t値を更新
            float t = elapsed / duration;
            // t is not clamped here, but Mathf.Lerp clamps it, so overshoot on the last frame
            // still lands on toDensity. The loop runs only when duration is above 0, so the
            // division is by a positive number.
            RenderSettings.fogDensity = Mathf.Lerp(fromDensity, toDensity, t);

            //1F待機
            yield return null;
        }

        //最終値を代入
        RenderSettings.fogDensity = toDensity;
        _tweenCoroutine = null;
    }

    /// <summary>
    /// 初期のフォグの表現に戻る
    /// </summary>
    /// <param name="duration">遷移時間[秒]</param>
    /// <param name="delay">遅延[秒]</param>
    public void ResetFogDensity(float duration, float delay)
    {
        StartFogDensityTween(_originalDensity, duration, delay);
    }

    /// <summary>
    /// プロローグの終了時にフォグの表現を消す
    /// </summary>
    public void HideFogOnPrologue()
    {
        // Fades the fog out to zero density over one second, with no delay.
        StartFogDensityTween(0f, 1f, 0);
    }

    /// <summary>
    /// アラートでフォグの表現を出す
    /// </summary>
    public void ShowFogOnPrologue()
    {
        ResetFogDensity(2f, 0f);
    }

    /// <summary>
    /// バトルフェーズの開始時にフォグの表現を出す
    /// </summary>
    public void ResetAtBattlePhaseStart()
    {
        // Zero duration and delay restore the baseline density at once.
        ResetFogDensity(0f, 0f);
    }

}
