/*
 * Plays a hit or critical banner made of three parts: a text image that scales and drifts, an
 * enlarged fading copy of it behind, and a background bar that widens and collapses. ShowHitText
 * first calls HideHitText, which stops the three coroutine fields and restores the starting state.
 * It then runs the text and background coroutines side by side, and the text coroutine starts the
 * clone coroutine partway through. textIndex selects an entry in each per-variant list, so every
 * list read with it needs an entry at that index. Waits use WaitForSecondsRealtime, so the timing
 * is unaffected by Time.timeScale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.Rendering.DebugUI;

/// <summary>
/// ヒット演出の文字とそのその背景を制御するコントローラクラス
/// </summary>
public class HitTextController : MonoBehaviour
{
    [SerializeField]
    CanvasGroupController _textGroupCGC;
    [Space]
    [SerializeField]
    Vector2 _moveAmount;
    [SerializeField]
    float _textSmallDelay;
    [SerializeField]
    float _textNormalDelay;
    [Header("背景画像の表示設定")]
    [SerializeField]
    Image _hitBGImage;
    [SerializeField]
    float _bgTargetScaleRatio;
    [SerializeField]
    float _bgScaleDelay;
    [SerializeField]
    int _bgColorCurveIndex;
    [SerializeField]
    List<Image> _hitTextImages = new();
    [Header("テキスト画像の設定")]
    [SerializeField]
    float _textAlphaDuration = 1f;
    [SerializeField]
    int _textAlphaCurveIndex = -1;
    [SerializeField]
    List<Color> _textStartColors = new();
    [Space]
    [SerializeField]
    float _textSmallScale = 0.8f;
    [SerializeField]
    float _textSmallDuration = 0.1f;
    [SerializeField]
    int _textSmallCurveIndex = 2;
    [Space]
    [SerializeField]
    float _textNormalScale = 1f;
    [SerializeField]
    float _textNormalDuration = 2f;
    [SerializeField]
    int _textNormalCurveIndex = 2;
    [Space]
    [SerializeField]
    float _textFinishScale = 1.2f;
    [SerializeField]
    float _textFinishDuration = 2f;
    [SerializeField]
    int _textFinishCurveIndex = -1;
    [SerializeField]
    List<Color> _textFinishColors = new();
    [SerializeField]
    float _textFinishColorDuration = 2f;
    [Header("クローンの設定")]
    [SerializeField]
    float _cloneStartAlpha = 0.3f;
    [SerializeField]
    int _cloneAlphaCurveIndex = -1;
    [SerializeField]
    float _cloneTargetScaleRatio = 1.5f;
    [SerializeField]
    float _cloneDisappearDuration = 2f;
    [SerializeField]
    int _cloneScaleCurveIndex = 2;
    [SerializeField]
    List<Color> _cloneFinishColors = new();
    [SerializeField]
    float _bgSizeDuration = 0.4f;
    [SerializeField]
    float _bgStartScaleRatio = 3f;
    [SerializeField]
    float _bgScaleDuration = 1f;
    [SerializeField]
    int _bgScaleCurveIndex = 2;
    [SerializeField]
    List<Color> _bgStartColors = new();
    [SerializeField]
    List<Color> _bgTargetColors = new();
    [SerializeField]
    List<Color> _bgTargetFinishColors = new();
    [SerializeField]
    float _bgColorDelay = 1f;
    [SerializeField]
    float _bgColorDuration = 1f;

    /// <summary>
    /// Kept in a field so that ClearCoroutines can destroy a clone whose coroutine was stopped
    /// before it reached Destroy.
    /// </summary>
    GameObject _textCloneObj;
    Coroutine _showTextCoroutine;
    Coroutine _showBGCoroutine;
    Coroutine _cloneCoroutine;

    /// <summary>
    /// Hiding at start keeps the banner invisible until the first ShowHitText.
    /// </summary>
    private void Start()
    {
        HideHitText();
    }

    private void Update()
    {
    }

    /// <summary>
    /// ヒットの字を表示する
    /// </summary>
    /// <param name="textIndex">クリティカルかどうかのインデックス 0=HIT 1=CRITICAL</param>
    public void ShowHitText(int textIndex)
    {
        // Hiding first stops any running show and destroys a leftover clone, so a repeated call
        // restarts from the same state.
        HideHitText();
        GetComponent<CanvasGroupController>().ChangeAlpha(0,1,0);
        _showTextCoroutine = StartCoroutine(ShowHitTextCoroutine(textIndex));
        _showBGCoroutine = StartCoroutine(ShowBGImage(textIndex));
    }

    IEnumerator ShowHitTextCoroutine(int textIndex)
    {
        UIParamChanger textGroupUIPC = _textGroupCGC.GetComponent<UIParamChanger>();
        UIParamChanger textImgUIPC = _hitTextImages[textIndex].GetComponent<UIParamChanger>();

        // クリティカル文字の表示
        _hitTextImages[textIndex].gameObject.SetActive(true);
        _hitTextImages[textIndex].enabled = true;

        _textGroupCGC.ChangeAlpha(0,1,_textAlphaDuration,_textAlphaCurveIndex, true);
        textImgUIPC.ChangeColor(0, _textStartColors[textIndex]);

        // 文字を表示する前の小さい時間
        textGroupUIPC.ChangeLocalScale(0, _textSmallScale);
        // Only the critical variant (index 1) holds at the small scale before growing; for index 0
        // the move starts at once.
        if(textIndex == 1)
        {
            textGroupUIPC.ChangeLocalScale(_textSmallDelay, _textSmallScale, _textSmallDuration, _textSmallCurveIndex, UIParamChanger.Axis.XYZ, true);
            // The wait equals the delay plus the duration passed to the scale call just above, so
            // the next step begins when that change is due to end.
            yield return new WaitForSecondsRealtime(_textSmallDelay + _textSmallDuration);
        }

        // 移動アニメーション
        RectTransform rt = GetComponent<RectTransform>();
        UIParamChanger uipc = GetComponent<UIParamChanger>();
        // The target is relative to the current anchored position, so the start point depends on
        // the ResetAnchoredPosition call that HideHitText makes before each show.
        Vector2 targetPos = rt.anchoredPosition + _moveAmount;
        uipc.ChangeAnchoredPosition(0, targetPos, 2f,-1, true);

        // クローンの生成を呼ぶ
        _cloneCoroutine = StartCoroutine(CloneAndScaleUpCoroutine(textIndex));

        // 文字を表示し終わるまでの間
        textGroupUIPC.ChangeLocalScale(_textNormalDelay, _textNormalScale, _textNormalDuration, _textNormalCurveIndex, UIParamChanger.Axis.XYZ, true);
        yield return new WaitForSecondsRealtime(_textNormalDelay + _textNormalDuration);

        // 最大拡大とテキスト色変更
        textGroupUIPC.ChangeLocalScale(0, _textFinishScale, _textFinishDuration, _textFinishCurveIndex, UIParamChanger.Axis.XYZ, true);
        // Scale and color changes are issued together, but the wait below uses only the color
        // duration, so _showTextCoroutine is cleared after _textFinishColorDuration.
        textImgUIPC.ChangeColor(0, _textFinishColors[textIndex], _textFinishColorDuration, -1, true);
        yield return new WaitForSecondsRealtime(_textFinishColorDuration);

        // coroutin置き場の初期化
        _showTextCoroutine = null;
    }

    /// <summary>
    /// Runs once per show: it copies the chosen text image, scales and fades the copy, then
    /// destroys it.
    /// </summary>
    IEnumerator CloneAndScaleUpCoroutine(int textIndex)
    {
        // 生成するオブジェクトと親のRectTransformを用意する
        // クローンは親の子として生成されるとともに、親のスケール感度の影響を受けるため、Scale調整は親のコンポーネントに対して行う
        GameObject originalObj = _hitTextImages[textIndex].gameObject;
        RectTransform parentRT = _textGroupCGC.GetComponent<RectTransform>();

        // クローンを生成する
        _textCloneObj = Instantiate(originalObj, parentRT);
        // As the first sibling, the copy is drawn before the original in the same parent, and so
        // appears behind it.
        _textCloneObj.transform.SetAsFirstSibling();

        // クローン用のUIParamChangerの確認
        var uipc = _textCloneObj.GetComponent<UIParamChanger>();
        // The copy keeps the original's components; a UIParamChanger is added only if the copy
        // lacks one.
        if(uipc == null)
        {
            uipc = _textCloneObj.AddComponent<UIParamChanger>();
        }

        // ぽよんと拡大してフェードアウト
        float disappearDuration;
        // The plain hit uses a fixed 1.3 s; every other index uses the serialized duration.
        if(textIndex == 0)
        {
            disappearDuration = 1.3f;
        }
        else
        {
            disappearDuration = _cloneDisappearDuration;
        }
        uipc.ChangeLocalScale(0, _cloneTargetScaleRatio, disappearDuration, _cloneScaleCurveIndex, UIParamChanger.Axis.XYZ, true);
        uipc.ChangeColor(0, _cloneFinishColors[textIndex], disappearDuration, -1, true);
        // The alpha is set to _cloneStartAlpha first, so the fade below runs from that value down
        // to 0.
        uipc.ChangeAlpha(0, _cloneStartAlpha);
        uipc.ChangeAlpha(0,0,disappearDuration,_cloneAlphaCurveIndex, true);

        yield return new WaitForSecondsRealtime(disappearDuration);
        // Destroyed only after the fade; until then ClearCoroutines can remove the copy through
        // _textCloneObj.
        Destroy(_textCloneObj);

        // coroutin置き場の初期化
        _cloneCoroutine = null;
    }

    /// <summary>
    /// Drives the background bar. Only indices 0 and 1 animate; any other index just clears the
    /// coroutine field.
    /// </summary>
    IEnumerator ShowBGImage(int textIndex)
    {
        _hitBGImage.gameObject.SetActive(true);
        _hitBGImage.enabled = true;

        //背景画像のスケールとサイズ調整
        UIParamChanger uipc = _hitBGImage.GetComponent<UIParamChanger>();

        if (textIndex == 0)
        {
            // Immediate setup of the start color, zero width at height 52, scale 2 and then a Y
            // scale of 0.3; after that the bar widens to 900 and changes color.
            uipc.ChangeColor(0, _bgStartColors[textIndex], 0, -1, true);
            uipc.ChangeSize(0, new Vector2(0, 52), 0, -1, true);
            uipc.ChangeLocalScale(0, 2, 0, -1, UIParamChanger.Axis.XYZ, true);
            uipc.ChangeLocalScale(0, 0.3f, 0, _bgScaleCurveIndex, UIParamChanger.Axis.Y, true);
            uipc.ChangeColor(0, _bgTargetColors[textIndex], 0.2f, _bgColorCurveIndex, true);
            uipc.ChangeSize(0, new Vector2(900, 52), 0.2f, -1, true);

            // The 0.3 s wait covers the 0.2 s widening; then the Y scale goes to 0 and the color
            // to the finish color over 1 s.
            yield return new WaitForSecondsRealtime(0.3f);

            // ぽよんと縮んで、フェードアウト
            float duration = 1f;
            uipc.ChangeLocalScale(0, 0, duration, -1, UIParamChanger.Axis.Y, true);
            uipc.ChangeColor(0, _bgTargetFinishColors[textIndex], duration, -1, true);
            yield return new WaitForSecondsRealtime(duration);
        }
        else if (textIndex == 1)
        {
            uipc.ChangeColor(0, _bgStartColors[textIndex], 0, -1, true);
            uipc.ChangeSize(0, new Vector2(0, 52), 0, -1, true);
            // The critical bar starts at _bgStartScaleRatio, and its color and Y scale change
            // after their own delays, so the wait below is _bgScaleDelay + _bgScaleDuration.
            uipc.ChangeLocalScale(0, _bgStartScaleRatio, 0, -1, UIParamChanger.Axis.XYZ, true);

            uipc.ChangeColor(_bgColorDelay, _bgTargetColors[textIndex], _bgColorDuration, _bgColorCurveIndex, true);
            uipc.ChangeSize(0, new Vector2(900, 52), _bgSizeDuration, -1, true);
            uipc.ChangeLocalScale(_bgScaleDelay, _bgTargetScaleRatio, _bgScaleDuration, _bgScaleCurveIndex, UIParamChanger.Axis.Y, true);

            yield return new WaitForSecondsRealtime(_bgScaleDelay + _bgScaleDuration);

            // ぽよんと縮んで、フェードアウト
            float duration = 1.5f;
            uipc.ChangeLocalScale(0, 0, duration, -1, UIParamChanger.Axis.Y, true);
            uipc.ChangeColor(0, _bgTargetFinishColors[textIndex], duration, -1, true);

            yield return new WaitForSecondsRealtime(duration);
        }

        // coroutin置き場の初期化
        _showBGCoroutine = null;
    }

    /// <summary>
    /// Returns every part to the hidden starting state. It is called both at Start and at the
    /// beginning of each ShowHitText.
    /// </summary>
    public void HideHitText()
    {
        ClearCoroutines();

        // 以下をワンセットにして書く
        // 第二と第三引数を0,0にしてください
        GetComponent<CanvasGroupController>().ChangeAlpha(0, 0, 0);
        GetComponent<UIParamChanger>().ResetAnchoredPosition(0, 0);

        // テキストの初期化
        foreach (Image img in _hitTextImages)
        {
            img.enabled = false;
            img.GetComponent<UIParamChanger>().ResetColor(0, 0);
        }
        _textGroupCGC.ChangeAlpha(0, 0, 0);
        _textGroupCGC.GetComponent<UIParamChanger>().ResetLocalScale(0, 0);

        // 吹き出しの初期化
        _hitBGImage.enabled = false;
        UIParamChanger uipc = _hitBGImage.GetComponent<UIParamChanger>();
        uipc.ResetColor(0, 0);
        uipc.ResetLocalScale(0, 0);
        uipc.ResetSize(0, 0);
    }

    /// <summary>
    /// Each coroutine handle is stopped and nulled only if set; the clone is destroyed separately,
    /// because stopping its coroutine skips its Destroy call.
    /// </summary>
    void ClearCoroutines()
    {
        if (_showTextCoroutine != null)
        {
            StopCoroutine(_showTextCoroutine);
            _showTextCoroutine = null;
        }

        if (_showBGCoroutine != null)
        {
            StopCoroutine(_showBGCoroutine);
            _showBGCoroutine = null;
        }

        if (_cloneCoroutine != null)
        {
            StopCoroutine(_cloneCoroutine);
            _cloneCoroutine = null;
        }

        if (_textCloneObj != null)
        {
            Destroy(_textCloneObj);
        }

    }
}
