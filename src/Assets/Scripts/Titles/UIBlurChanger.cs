/*
 * Shows and fades a blur image over UI by animating _BlurAmount on a private copy of the image's
 * material. The Image is hidden whenever the amount is not above zero. Every public method first
 * stops the coroutine kept in _blurCoroutine, so only one blur change runs at a time. Fades start
 * from the amount currently in the material, so an interrupted change continues from where it
 * stopped.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UIの上に重ねるブラー画像のぼかし量を変更するクラス
/// ぼかし量はブラー画像のマテリアルの _BlurAmount に入れ、0のときは画像を非表示にする
/// </summary>
public class UIBlurChanger : MonoBehaviour
{
    #region 変数一覧

    [SerializeField] private Image _blurImage;

    private readonly int _blurAmountID = Shader.PropertyToID("_BlurAmount");
    private Material _blurMaterial;
    private Color _originalColor;   // ブラー画像の初期色
    private Coroutine _blurCoroutine;

    #endregion

    private void Awake()
    {
        // 共有マテリアルを書き換えないように複製して使う
        _blurMaterial = new Material(_blurImage.material);
        _blurImage.material = _blurMaterial;
        // Taken before any change, so a later color reset returns to the color set in the
        // inspector.
        _originalColor = _blurImage.color;
    }

    private void OnDestroy()
    {
        // 複製したマテリアルは自分で破棄する
        Destroy(_blurMaterial);
    }

    /// <summary>
    /// ブラーを即座に消す
    /// </summary>
    public void HideBlurImmediate()
    {
        StopBlurCoroutine();
        SetBlur(0f);
    }

    /// <summary>
    /// 指定された待機秒数の後、duration かけてブラーを消す
    /// </summary>
    public void HideBlur(float delaySeconds, float duration)
    {
        StopBlurCoroutine();
        // With zero delay and duration this finishes inside the call, because the coroutine runs
        // up to its first yield at once and skips both the wait and the loop.
        _blurCoroutine = StartCoroutine(ChangeBlurCoroutine(delaySeconds, 0f, duration, false));
    }

    /// <summary>
    /// 指定された待機秒数の後、色を初期色に戻して duration かけてぼかし量を value にする
    /// </summary>
    public void ShowBlurWithResetColor(float delaySeconds, float value, float duration)
    {
        StopBlurCoroutine();
        _blurCoroutine = StartCoroutine(ChangeBlurCoroutine(delaySeconds, value, duration, true));
    }

    /// <summary>
    /// 指定された待機秒数の後、outDuration かけてぼかし量を value にし、stayDuration 待ってから inDuration かけて消す
    /// （FadeController.FadeInOut と同じ並び：遅延、かける時間、滞在、戻す時間）
    /// </summary>
    public void FadeInOutBlur(float delaySeconds, float outDuration, float value, float stayDuration, float inDuration)
    {
        StopBlurCoroutine();
        _blurCoroutine = StartCoroutine(FadeInOutBlurCoroutine(delaySeconds, outDuration, value, stayDuration, inDuration, false));
    }

    /// <summary>
    /// リセット時（スキップ・コンティニュー）用：色を初期色に戻してから FadeInOutBlur と同じ動きをする
    /// </summary>
    public void FadeInOutBlurOnReset(float delaySeconds, float outDuration, float value, float stayDuration, float inDuration)
    {
        StopBlurCoroutine();
        _blurCoroutine = StartCoroutine(FadeInOutBlurCoroutine(delaySeconds, outDuration, value, stayDuration, inDuration, true));
    }

    private IEnumerator FadeInOutBlurCoroutine(float delaySeconds, float outDuration, float value, float stayDuration, float inDuration, bool resetColor)
    {
        // The nested yields run the legs in order: reach value, wait, then return to zero with no
        // delay and no color reset.
        yield return ChangeBlurCoroutine(delaySeconds, value, outDuration, resetColor);
        if (stayDuration > 0f)
        {
            yield return new WaitForSeconds(stayDuration);
        }
        yield return ChangeBlurCoroutine(0f, 0f, inDuration, false);
        _blurCoroutine = null;
    }

    private IEnumerator ChangeBlurCoroutine(float delaySeconds, float targetValue, float duration, bool resetColor)
    {
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }
        if (resetColor)
        {
            // The color is restored after the delay, not when the method is called.
            _blurImage.color = _originalColor;
        }

        float elapsedTime = 0f;
        // Read after the delay, so the fade begins from the current amount. Example: amount 0,
        // target 4, duration 1; after 0.25 seconds the amount is 1.
        float startValue = _blurMaterial.GetFloat(_blurAmountID);
        while (elapsedTime < duration)
        {
            // Mathf.Lerp clamps the progress to 0..1.
            SetBlur(Mathf.Lerp(startValue, targetValue, elapsedTime / duration));
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        SetBlur(targetValue);
    }

    private void SetBlur(float value)
    {
        _blurMaterial.SetFloat(_blurAmountID, value);
        // Zero or negative amounts disable the Image, so a fully faded blur is not drawn.
        _blurImage.enabled = value > 0f;
    }

    private void StopBlurCoroutine()
    {
        if (_blurCoroutine != null)
        {
            StopCoroutine(_blurCoroutine);
            _blurCoroutine = null;
        }
    }
}
