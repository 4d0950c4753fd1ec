/*
 * Shows and hides a panel Image by tweening its CanvasRenderer alpha and toggling the Image's
 * enabled flag. All public entries share one coroutine slot, so starting any fade stops the one in
 * progress. FadeOut raises alpha to 1 and leaves the panel enabled, FadeIn lowers it to 0 and
 * disables the panel, and FadeInOut raises, holds and lowers it in one run. Each fade starts from
 * the renderer's current alpha, so an interrupted fade continues from where it stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// フェードをコントロールするクラス
/// </summary>
public class FadeController : MonoBehaviour
{
    /// <summary>
    /// Easing curves chosen by curveIndex in FadeOut and FadeIn; FadeInOut does not use them.
    /// </summary>
    [SerializeField] private List<AnimationCurve> _curves = new List<AnimationCurve>{ AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f) }; //Anim用のカーブ設定

    // 起動時にフェードを表示するか
    [SerializeField] private bool _shouldDisplayOnAwake = false;

    // フェード用の画像
    [SerializeField] private Image _fadePanel;

    private Coroutine _coroutine = null;// 実行中のコルーチン

    /// <summary>
    /// Sets the starting visibility before any fade runs. When the panel starts hidden, alpha is
    /// also forced to 0 so the first fade starts from fully transparent; when it starts shown,
    /// alpha is left untouched.
    /// </summary>
    private void Awake()
    {
        if (_shouldDisplayOnAwake)
        {
            _fadePanel.enabled = true;// フェード用の画像を表示
        }
        else
        {
            _fadePanel.enabled = false;// フェード用の画像を非表示
            _fadePanel.gameObject.GetComponent<CanvasRenderer>().SetAlpha(0);// フェード用の画像の透明度を下げる
        }
        _coroutine = null;
    }

    /// <summary>
    /// フェードイン → 指定時間表示 → フェードアウトをコントロールする
    /// </summary>
    /// <param name="delaySeconds">遅延時間[秒]</param>
    /// <param name="outDuration">フェードイン時間[秒]</param>
    /// <param name="stayDuration">表示時間[秒]</param>
    /// <param name="inDuration">フェードアウト時間[秒]</param>
    public void FadeInOut(float delaySeconds, float outDuration, float stayDuration, float inDuration)
    {
        //実行中なら停止
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        //コルーチンを開始
        _coroutine = StartCoroutine(FadeInOutCoroutine(
            delaySeconds,
            outDuration,
            stayDuration,
            inDuration)
        );
    }

    /// <summary>
    /// フェードイン → 指定時間表示 → フェードアウトをコントロールするコルーチン
    /// </summary>
    /// <param name="delaySeconds">遅延秒数[秒]</param>
    /// <param name="outDuration">フェードイン時間[秒]</param>
    /// <param name="stayDuration">表示時間[秒]</param>
    /// <param name="inDuration">フェードアウト時間[秒]</param>
    private IEnumerator FadeInOutCoroutine(float delaySeconds, float outDuration, float stayDuration, float inDuration)
    {
        //遅延秒数があったら
        if (delaySeconds > 0)
        {
            //遅延秒数の間待機
            yield return new WaitForSeconds(delaySeconds);
        }

        // The panel is enabled only after the delay, so it keeps its previous state during the
        // wait.
        _fadePanel.enabled = true;// フェード用の画像を有効化
        float elapsedTime = 0f; // 経過時間
        CanvasRenderer cr = _fadePanel.gameObject.GetComponent<CanvasRenderer>();// フェード用の画像のCanvasRendererを取得
        // Starting from the current alpha lets this run take over from an interrupted fade without
        // a jump.
        float startAlpha = cr.GetAlpha(); // フェード用の画像の現在の透明度を取得

        //カウンタがフェードアウト時間未満の間
        while (elapsedTime < outDuration)
        {
            //カウンタを加算
            elapsedTime += Time.deltaTime;

            //t値を更新
            float t = Mathf.Clamp01(elapsedTime / outDuration);

            //透明度を変更
            float value = Mathf.Lerp(startAlpha, 1.0f, t);
            // Time is added before t is computed, so the first frame already shows some change and
            // the final pass reaches t = 1.
            cr.SetAlpha(value);

            //1F待機
            yield return null;
        }

        //透明度を変更
        cr.SetAlpha(1f);
        // Reset so the lowering phase counts its own time from zero.
        elapsedTime = 0f;

        // The panel holds fully opaque for stayDuration before lowering.
        yield return new WaitForSeconds(stayDuration);//指定時間待機

        //カウンタがフェードイン時間未満の間
        while (elapsedTime < inDuration)
        {
            //カウンタを加算
            elapsedTime += Time.deltaTime;

            //t値を更新
            float t = Mathf.Clamp01(elapsedTime / inDuration);

            //透明度を変更
            float value = Mathf.Lerp(1.0f, 0.0f, t);
            cr.SetAlpha(value);

            //1F待機
            yield return null;
        }

        //透明度を変更
        cr.SetAlpha(0f);
        // Ends in the same state FadeIn leaves: alpha 0 and the Image disabled.
        _fadePanel.enabled = false;// フェード用の画像を無効化
        _coroutine = null;
    }

    /// <summary>
    /// 実行中のコルーチンを停止してから、フェードアウトをコントロールする
    /// </summary>
    /// <param name="delaySeconds">遅延時間[秒]</param>
    /// <param name="duration">持続時間[秒]</param>
    public void FadeOut(float delaySeconds, float duration, int curveIndex = -1)
    {
        //実行中なら停止
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        // 遅延, 持続時間が共に0以下であったら
        if (delaySeconds <= 0f && duration <= 0f)
        {
            // 最終値を代入
            _fadePanel.enabled = true;// フェード用の画像が有効化
            // Zero or negative delay and duration jump straight to the end state, enabled and
            // fully opaque, without starting a coroutine.
            _fadePanel.gameObject.GetComponent<CanvasRenderer>().SetAlpha(1f);// フェード用の画像の透明度を上げる
        }
        else
        {
            //コルーチンを開始
            _coroutine = StartCoroutine(FadeOutCoroutine(delaySeconds, duration, curveIndex));
        }
    }

    /// <summary>
    /// フェードアウトをコントロールするコルーチン
    /// </summary>
    /// <param name="delaySeconds">遅延秒数[秒]</param>
    /// <param name="duration">持続時間[秒]</param>
    private IEnumerator FadeOutCoroutine(float delaySeconds, float duration, int curveIndex = -1)
    {
        //遅延秒数があったら
        if (delaySeconds > 0)
        {
            //遅延秒数の間待機
            yield return new WaitForSeconds(delaySeconds);
        }

        _fadePanel.enabled = true;// フェード用の画像を有効化
        float elapsedTime = 0f; // 経過時間
        CanvasRenderer cr = _fadePanel.gameObject.GetComponent<CanvasRenderer>();// フェード用の画像のCanvasRendererを取得
        float startAlpha = cr.GetAlpha(); // フェード用の画像の現在の透明度を取得
        bool canUseCurve = true;

        // カーブのインデックスを検証
        if (curveIndex < 0)
        {
            // A negative or out-of-range index gives linear progress.
            canUseCurve = false;
        }
        else if (curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        //カウンタが持続時間未満の間
        while (elapsedTime < duration)
        {
            //カウンタを加算
            elapsedTime += Time.deltaTime;

            //t値を更新
            float t = Mathf.Clamp01(elapsedTime / duration);

            // カーブ使用
            if (canUseCurve)
            {
                // Mathf.Lerp clamps its factor, so a curve outside 0..1 cannot push alpha beyond
                // startAlpha or 1.
                t = _curves[curveIndex].Evaluate(t); // カーブでt値を調整
            }

            //透明度を変更
            float value = Mathf.Lerp(startAlpha, 1.0f, t);
            cr.SetAlpha(value);

            //1F待機
            yield return null;
        }

        //最終値を代入
        cr.SetAlpha(1f);
        // The panel is left enabled at alpha 1; only FadeIn, FadeInOut or Hide turn it off again.
        _coroutine = null;
    }

    /// <summary>
    /// 実行中のコルーチンを停止してから、フェードインをコントロールする
    /// </summary>
    /// <param name="delaySeconds">遅延時間[秒]</param>
    /// <param name="duration">持続時間[秒]</param>
    public void FadeIn(float delaySeconds, float duration, int curveIndex = -1)
    {
        //実行中なら停止
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        // 遅延, 持続時間が共に0以下であったら
        if (delaySeconds <= 0f && duration <= 0f)
        {
            // 最終値を代入
            _fadePanel.enabled = false;// フェード用の画像が無効化
            // Zero or negative delay and duration end at once: alpha 0 and the Image disabled.
            _fadePanel.gameObject.GetComponent<CanvasRenderer>().SetAlpha(0f);// フェード用の画像の透明度を下げる
        }
        else
        {
            //コルーチンを開始
            _coroutine = StartCoroutine(FadeInCoroutine(delaySeconds, duration, curveIndex));
        }
    }

    /// <summary>
    /// フェードインをコントロールするコルーチン
    /// </summary>
    /// <param name="delaySeconds">遅延秒数[秒]</param>
    /// <param name="duration">持続時間[秒]</param>
    private IEnumerator FadeInCoroutine(float delaySeconds, float duration, int curveIndex = -1)
    {
        //遅延秒数があったら
        if (delaySeconds > 0)
        {
            //遅延秒数の間待機
            yield return new WaitForSeconds(delaySeconds);
        }

        _fadePanel.enabled = true;// フェード用の画像を有効化
        float elapsedTime = 0f; // 経過時間
        CanvasRenderer cr = _fadePanel.gameObject.GetComponent<CanvasRenderer>();// フェード用の画像のCanvasRendererを取得
        float startAlpha = cr.GetAlpha(); // フェード用の画像の現在の透明度を取得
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

        //カウンタが持続時間未満の間
        while (elapsedTime < duration)
        {
            //カウンタを加算
            elapsedTime += Time.deltaTime;

            //t値を更新
            float t = Mathf.Clamp01(elapsedTime / duration);

            // カーブ使用
            if (canUseCurve)
            {
                t = _curves[curveIndex].Evaluate(t); // カーブでt値を調整
            }

            //透明度を変更
            float value = Mathf.Lerp(startAlpha, 0f, t);
            cr.SetAlpha(value);

            //1F待機
            yield return null;
        }

        //最終値を代入
        cr.SetAlpha(0f);
        // Disabled only after alpha has reached 0, so the panel fades out before it disappears.
        _fadePanel.enabled = false;// フェード用の画像を無効化
        _coroutine = null;
    }

    /// <summary>
    /// 枠を非表示にする
    /// </summary>
    public void Hide()
    {
        // Zero delay and duration take FadeIn's instant branch, which stops any running fade, sets
        // alpha to 0 and disables the panel at once.
        FadeIn(0, 0, -1);
    }
}
