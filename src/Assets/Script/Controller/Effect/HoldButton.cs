/*
 * Fills an Image meter while the pointer is held on this object, and fires onClick only if the
 * meter filled and the release happens over this same object. Update advances _holdTimer while
 * _isHolding, maps it through _meterCurve to fillAmount and moves the head images. Reaching
 * _holdTime sets _hasHoldTimeElapsed, recolors the targets, hides the head and plays a sound. On
 * release, an unfilled meter drains back over _resetTime with reversed particles. A filled meter
 * either invokes onClick and fades out, or drains if released elsewhere. A new press restores the
 * alpha, head and particle speed and restarts the timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
/// <summary>
/// 生放送用のUI。ホールドによって進むゲージと、それに合わせて動くパーティクルを再生するコンポーネント
/// </summary>
public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    float _holdTime = 2f;
    [SerializeField]
    float _resetTime = 0.1f;
    [SerializeField]
    float _meterHideDuration = .4f;
    [SerializeField]
    AnimationCurve _meterCurve = AnimationCurve.Linear(0,0,1,1); 

    [SerializeField]
    Image _holdMeter;
    /// <summary>
    /// UIの先端の見た目変更用のImagシルコンポーネント
    /// </summary>
    [SerializeField]
    List<Image> _meterHeadImageList = new List<Image>();
    /// <summary>
    /// UIの先端につけるパーティクルのリスト
    /// </summary>
    [SerializeField]
    List<ParticleSystemController> _meterHeadPSCList = new List<ParticleSystemController>();
    [SerializeField]
    bool _interactable = true;

    [SerializeField]
    float _colorChangeDuration = 0.1f;
    [SerializeField]
    List<UIParamChanger> _colorChangeTargetUIPCs = new List<UIParamChanger>();
    [SerializeField]
    List<Color> _targetColors = new List<Color>();
    [SerializeField]
    SoundController _soundController;

    float _holdTimer;
    bool _isHolding;
    bool _hasHoldTimeElapsed;
    /// <summary>
    /// Reused raycast buffer, cleared before each check.
    /// </summary>
    readonly List<RaycastResult> _results = new List<RaycastResult>();
    /// <summary>
    /// Filled in Awake in step with _meterHeadOriginalEulerAnglesList; entry i of both lists comes
    /// from _meterHeadImageList[i].
    /// </summary>
    List<RectTransform> _meterHeadRTList = new List<RectTransform>();
    List<Vector3> _meterHeadOriginalEulerAnglesList = new List<Vector3>();
    Coroutine _resetCoroutine;
    Coroutine _alphaCoroutine;
    PointerEventData _pointer;

    public UnityEvent onClick;

    public bool Interactable => _interactable;

    private void Awake()
    {
        // With a meter that is not Filled, the head lists stay empty, so MoveEdge returns at once,
        // and fillAmount is not zeroed here.
        if(_holdMeter.type != Image.Type.Filled)
        {
            return;
        }

        if (_meterHeadImageList.Count > 0)
        {
            foreach(Image img in _meterHeadImageList)
            {
                RectTransform rt =img.GetComponent<RectTransform>();
                _meterHeadRTList.Add(rt);
                _meterHeadOriginalEulerAnglesList.Add(rt.localEulerAngles);
            }
        }

        _holdMeter.fillAmount = 0;
    }

    private void Start()
    {
        // 最初は先端を表示しないようにする
        HideEdge();
    }

    private void Update()
    {
        // インタラクション不能だったら何もしない
        if (!_interactable) return;

        // ホールド中だったらゲージを溜める
        if (_isHolding)
        {
            _holdTimer += Time.deltaTime;

            // ゲージを進める
            float holdRatio = Mathf.Clamp01(_holdTimer / _holdTime);
            holdRatio = _meterCurve.Evaluate(holdRatio);
            _holdMeter.fillAmount = holdRatio;
            MoveEdge(holdRatio);

            // フルチャージ成功時の処理
            if (_holdTimer >= _holdTime)
            {
                // Clearing _isHolding stops further accumulation; _hasHoldTimeElapsed tells
                // OnPointerUp that the meter was filled.
                _isHolding = false;
                _hasHoldTimeElapsed = true;

                // パラメータ変更
                if (_colorChangeTargetUIPCs != null)
                {
                    for(int i = 0; i < _colorChangeTargetUIPCs.Count; i++)
                    {
                        // Targets beyond the length of _targetColors fall back to white; for
                        // example, 3 targets with 2 colors give white to the third.
                        Color targetColor = _targetColors != null && i < _targetColors.Count ? _targetColors[i] : new Color(1f, 1f, 1f);
                        _colorChangeTargetUIPCs[i].ChangeColor(0, targetColor, _colorChangeDuration);
                    }
                }

                // 先端と、先端に付けたパーティクルを消す
                HideEdge();

                _soundController.PlayHoldBtnFullSound();
            }

        }
    }

    // ボタン押下時の処理
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!_interactable) return;

        // ホールド開始時にリセット動作を止めたりメーターを初期化したりする
        if (_resetCoroutine != null) StopCoroutine(_resetCoroutine);
        // Restores full meter alpha, in case the previous success faded the meter out.
        ResetMeterAlpha();

        // 先端を表示する
        ShowEdge();

        // パーティクルのスピードを元に戻す
        ResetParticleSpeed();

        // タイマーをリセットし、ホールドを開始する
        _holdTimer = 0f;
        _hasHoldTimeElapsed = false;
        _isHolding = true;
    }

    // ボタンから指を離した時の処理
    public void OnPointerUp(PointerEventData eventData)
    {

        // This runs before the _interactable check, so recolored targets revert on release even if
        // interaction was turned off in the meantime.
        if (_hasHoldTimeElapsed && _colorChangeTargetUIPCs != null)
        {
            for(int i = 0; i< _colorChangeTargetUIPCs.Count;i++)
            {
                _colorChangeTargetUIPCs[i].ResetColor(0, _colorChangeDuration);
            }
        }

        if (!_interactable) return;

        _isHolding = false;

        // ゲージの長押し時間に満たない場合はメーターを元に戻す
        if (!_hasHoldTimeElapsed)
        {
            ResetMeter();
            return;
        }

        // ゲージを満たした後ボタンから領域外で指を離した場合はReset演出のみ
        if (!CheckOnPointer())
        {
            ResetMeter();
            _hasHoldTimeElapsed = false;
            return;
        }

        // ゲージを満たした後で、ボタンの範囲内で指を離した場合は処理を実行
        ExecuteHoldAction();
        _hasHoldTimeElapsed = false;
    }

    // 実行処理
    void ExecuteHoldAction()
    {
        // Only the alpha hides the meter afterwards; fillAmount stays full until the next press,
        // when Update rewrites it from the restarted timer.
        onClick?.Invoke();
        ChangeMeterAlpha(0, 0, _meterHideDuration);

    }

    // 離した場合の処理
    void ResetMeter()
    {

        // Restarting keeps only one drain running; the reset sound plays on every call.
        if(_resetCoroutine != null) StopCoroutine(_resetCoroutine);
        _resetCoroutine = StartCoroutine(ResetMeterCoroutine(_resetTime));

        _soundController.PlayHoldBtnResetSound();
    }

    /// <summary>
    /// メーターをリセットするコルーチン。パーティクルも逆進させる
    /// </summary>
    IEnumerator ResetMeterCoroutine(float duration)
    {
        // Drains linearly from the current fill to 0 over the duration, moving the head along.
        // Example: a start of 0.6 with duration 0.1 gives 0.3 after 0.05 s.
        float elapsedTime = 0f; 
        float startAmount = _holdMeter.fillAmount;      
        ReverseParticleSpeed();

        while (elapsedTime < duration)
        {
            float progress = Mathf.Clamp01(elapsedTime / duration);
            float currentAmount = Mathf.LerpUnclamped(startAmount, 0f, progress);
            _holdMeter.fillAmount = currentAmount;
            MoveEdge(currentAmount);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The loop exits before progress reaches 1, so the fill is set to exactly 0 here; a zero
        // duration skips the loop and arrives here at once.
        _holdMeter.fillAmount = 0f;
        _resetCoroutine = null;

        // 先端点灯を消す
        HideEdge();
    }

    /// <summary>
    /// Only one alpha animation runs at a time. With no delay and no duration, the CanvasRenderer
    /// alpha is set at once and no coroutine starts.
    /// </summary>
    void ChangeMeterAlpha(float delaySeconds, float targetAlpha, float duration)
    {
        // 前回のアルファ変更コルーチンを停止する
        if (_alphaCoroutine != null) StopCoroutine(_alphaCoroutine);

        // 秒数が0秒ならAlphaを即座に直接変更する
        if (delaySeconds == 0 && duration == 0)
        {
            CanvasRenderer cr = _holdMeter.GetComponent<CanvasRenderer>();
            cr.SetAlpha(targetAlpha);
            _alphaCoroutine = null;
            return;
        }

        _alphaCoroutine = StartCoroutine(ChangeAlphaCoroutine(delaySeconds, targetAlpha, duration));
    }

    /// <summary>
    /// 指定秒数で指定のAlpha値に変更するコルーチン
    /// </summary>
    IEnumerator ChangeAlphaCoroutine(float delaySeconds, float targetAlpha, float duration)
    {
        if (delaySeconds > 0)
        {
            // This delay uses scaled time, as does the Time.deltaTime step below.
            yield return new WaitForSeconds(delaySeconds);
        }

        float elapsedTime = 0f;
        CanvasRenderer canvasR = _holdMeter.GetComponent<CanvasRenderer>();
        float startAlpha = canvasR.GetAlpha();

        while (elapsedTime < duration)
        {
            float progress = Mathf.Clamp01(elapsedTime / duration);
            float currentAlpha = Mathf.LerpUnclamped(startAlpha, targetAlpha, progress);
            canvasR.SetAlpha(currentAlpha);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Sets the exact target after the loop, which stops short of progress 1.
        canvasR.SetAlpha(targetAlpha);
        _alphaCoroutine = null;
    }

    void ResetMeterAlpha(float delaySeconds = 0, float duration = 0)
    {
        ChangeMeterAlpha(delaySeconds, 1, duration);
    }

    /// <summary>
    /// 呼ばれたタイミングでカーソルがボタン上にあるかをチェック
    /// </summary>
    bool CheckOnPointer()
    {
        bool result = false;

        if(_pointer == null)
        {
            _pointer = new PointerEventData(EventSystem.current);
        }

        // The cast starts from the current Input.mousePosition, not from the release event's
        // position.
        _pointer.position = Input.mousePosition;

        _results.Clear();

        //Raycastを投げて、ヒット情報を_resultsに入れる
        EventSystem.current.RaycastAll(_pointer, _results);

        for (int i = 0; i < _results.Count; i++)
        {
            // ヒットした場合はresult判定をtrueにする
            if (_results[i].gameObject == gameObject)
            {
                result = true;
            }
        }
        return result;
    }

    void ShowEdge()
    {
        // 先端の表示
        if (_meterHeadImageList.Count > 0)
        {
            foreach (Image img in _meterHeadImageList)
            {
                img.enabled = true;
            }
        }

        // パーティクルの表示
        if (_meterHeadPSCList.Count > 0)
        {
            foreach (ParticleSystemController pS in _meterHeadPSCList)
            {
                pS.Play();
            }
        }
    }

    void HideEdge()
    {
        if (_meterHeadImageList.Count > 0)
        {
            foreach (Image img in _meterHeadImageList)
            {
                img.enabled = false;
            }
        }

        if (_meterHeadPSCList.Count > 0)
        {
            foreach (ParticleSystemController pS in _meterHeadPSCList)
            {
                pS.StopAndClear();
            }
        }
    }

    /// <summary>
    /// 画像を渡した時に先端を移動させるメソッド。FillMethodを判定し、動きを分けて処理する
    /// </summary>
    void MoveEdge(float fillAmount)
    {
        // Nothing to move when Awake collected no heads.
        if(_meterHeadRTList.Count == 0 )
        {
            return;
        }

        // For Horizontal fill, both X anchors are set to the fill value and Y is kept, so each
        // head sits at the fill edge; for example, a fill of 0.25 puts it a quarter of the way
        // across.
        if (_holdMeter.fillMethod == Image.FillMethod.Horizontal)
        {
            foreach(RectTransform rt in _meterHeadRTList)
            {
                float minY = rt.anchorMin.y;
                float maxY = rt.anchorMax.y;

                rt.anchorMin = new Vector2(fillAmount, minY);
                rt.anchorMax = new Vector2(fillAmount, maxY);
            }
        }
        else if (_holdMeter.fillMethod == Image.FillMethod.Radial360)
        {
            // For Radial360, each head turns from its original angle by 360 × fill, negated when
            // clockwise because a positive Z rotation is counterclockwise; for example, a fill of
            // 0.25 clockwise adds −90°. Other fill methods leave the heads unmoved.
            float zValue = Mathf.Lerp(0f, 360f, fillAmount);
            if (_holdMeter.fillClockwise)
            {
                zValue = -zValue;
            }

            for(int i = 0; i < _meterHeadRTList.Count; i++)
            {
                Vector3 targetDirection = _meterHeadOriginalEulerAnglesList[i] + new Vector3(0, 0, zValue);
                _meterHeadRTList[i].localEulerAngles = targetDirection;
            }
        }
    }

    /// <summary>
    /// パーティクルのスピードを反転する。リセット演出で逆進させるときに使用する
    /// </summary>
    void ReverseParticleSpeed()
    {
        if(_meterHeadPSCList.Count == 0)
        {
            return;
        }

        // Each system's original start speed range is negated, e.g. (1, 3) becomes (−1, −3), so
        // the particles run backward during the drain; ResetParticleSpeed on the next press
        // restores them.
        foreach(ParticleSystemController pS in _meterHeadPSCList)
        {
            (float startSpeedMin, float startSpeedMax) = pS.GetOriginalStartSpeed();
            pS.SetStartSpeed(-startSpeedMin, -startSpeedMax);
        }
    }
    
    /// <summary>
    /// パーティクルのスピードをオリジナルに戻す
    /// </summary>
    void ResetParticleSpeed()
    {
        if(_meterHeadPSCList.Count == 0)
        {
            return;
        }

        foreach(ParticleSystemController pS in _meterHeadPSCList)
        {
            pS.ResetStartSpeed();
        }
    }

    /// <summary>
    /// インタラクションの可否設定
    /// </summary>
    public void SetInteractable(bool interactable)
    {
        // While false, Update and OnPointerDown do nothing; a hold in progress is paused rather
        // than cancelled, since _isHolding stays set.
        _interactable = interactable;
    }
}
