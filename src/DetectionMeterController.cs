/*
 * Drives a detection gauge from Update. While the bow is being drawn, the fill rises at the
 * current detection speed, or drains slowly when the enemy has lost the player; reaching full fill
 * locks the gauge in a detected state until ResetAtBattlePhaseStart. The image's fill amount is
 * the gauge value, and the light marker's anchors, the gradient colours and the particle behaviour
 * are all derived from it. One-shot flags make each transition (draw start, charge start, lost,
 * search, cancel, empty) apply its particle changes once. Public methods tween the fill, detection
 * speed, meter alpha and question icon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DetectionMeterController : MonoBehaviour
{
    /// <summary>
    /// True from the frame the fill reaches exactly 1 until ResetAtBattlePhaseStart clears it.
    /// </summary>
    public bool HasDetected { get { return _hasDetected; } }

    /// <summary>
    /// Index 0 eases the detection-speed tween; ChangeDetectionMeterAmount picks an entry by
    /// curveIndex and falls back to linear when the index is outside the list.
    /// </summary>
    [SerializeField]
    private List<AnimationCurve> _detectionMeterCurves = new List<AnimationCurve> // 0:EaseInOut, 1:Quick->Slow
    {
        AnimationCurve.EaseInOut(0f, 0f, 1f, 1f),
        new AnimationCurve(new Keyframe(0f, 0f, 0f, 2f), new Keyframe(1f, 1f, 0f, 0f))
    };
    /// <summary>
    /// Sampled at the fill value for the meter, start cap, eye outline, iris and question icon; at
    /// full fill its colour is forced to alpha 1.
    /// </summary>
    [SerializeField] private Gradient _detectionGradient;
    [SerializeField] private Gradient _detectionLightGradient;
    /// <summary>
    /// Fill gained per second while searching, chosen by level; at 0.05 an empty gauge fills in 20
    /// seconds, at 0.15 in about 6.7. Level 0 is also the value after Awake and after a battle
    /// reset.
    /// </summary>
    [SerializeField] private float _detectionMeterSpeedLv0 = 0.05f;
    [SerializeField] private float _detectionMeterSpeedLv1 = 0.10f;
    [SerializeField] private float _detectionMeterSpeedLv2 = 0.15f;
    [Space]
    [SerializeField] private CanvasGroupController _detectionMeterCGCtrl;
    [SerializeField] private Image _detectionMeterImg;
    [SerializeField] private Image _detectionMeterLightImg;
    [SerializeField] private RectTransform _detectionMeterLightRT;
    [SerializeField] private ParticleSystemController _detectionMeterPSC;
    [SerializeField] private Image _detectionMeterStartImg;
    [SerializeField] private Image _detectionEyeOutlineImg, _detectionIrisImg, _questionImg;
    [SerializeField] private UIParamChanger _questionUIPC;
    [SerializeField] private EyeIconController _eyeIconController;
    [SerializeField] private DrawBowController _drawBowController;
    [SerializeField] private EnemyController _enemyController;

    /// <summary>
    /// One-shot guards for Update: each is set when its side effects run and cleared by the
    /// opposite transition, so particle calls happen once per change rather than every frame.
    /// </summary>
    private bool _hasDetected, _hasSetOnEmpty, _hasSetOnDrawStart, _hasSetOnChargeStart, _hasSetOnSearch, _hasSetOnLost, _hasSetOnChargeCancel;
    /// <summary>
    /// _pingpongTime grows only while the fill is above 0.5 during a draw and returns to 0 on
    /// cancel or reset, so each blink sequence starts in the same phase.
    /// </summary>
    private float _detectionSpeed, _pingpongTime;
    private Coroutine _detectionSpeedCoroutine, _detectionAmountCoroutine, _chargeCancelCoroutine;
    private RectTransform _questionRT;

    private void Awake()
    {
        _hasDetected = false;
        _pingpongTime = 0;
        _detectionSpeed = _detectionMeterSpeedLv0;
        _detectionMeterImg.fillAmount = 0f;

        // Cached so SwitchQuestionIcon can read the icon's current Y scale.
        _questionRT = _questionUIPC.gameObject.GetComponent<RectTransform>();
    }

    private void Start()
    {
        ChangeMeterAlpha(0f, 0f, 0f);
        _questionUIPC.ChangeLocalScale(0f, 0f, 0f, axis: UIParamChanger.Axis.Y);
    }

    private void Update()
    {
        // 探知完了したら無視する
        if (_hasDetected)
        {
            return;
        }

        // Image.fillAmount is clamped to 0..1, so the exact comparisons with 0 and 1 are reached
        // once the fill runs past either end.
        if (GetMeterValue() == 0 && !_hasSetOnEmpty)
        {
            _detectionMeterPSC.StopAndClear();
            _hasSetOnEmpty = true;
            _hasSetOnChargeStart = false;
        }

        if (_drawBowController.HasDraggedMouse) // ゲージアニメーション開始
        {
            // First frame of a draw: stops a pending delayed particle reversal left by the last
            // cancel and fades the particles in.
            if (!_hasSetOnDrawStart)
            {
                if (_chargeCancelCoroutine != null) StopCoroutine(_chargeCancelCoroutine);
                AppearParticle();
                _hasSetOnChargeCancel = false;
                _hasSetOnDrawStart = true;
            }

            // Needs a non-zero fill, so a draw starting from 0 plays particles only on the frame
            // after the fill first rises.
            if (GetMeterValue() > 0 && !_hasSetOnChargeStart)
            {
                PlayParticle();
                ResetParticleMovement();
                _hasSetOnChargeStart = true;
                _hasSetOnEmpty = false;
            }

            if (GetMeterValue() == 1) // 探知成功
            {
                // Detection: every gauge graphic takes the gradient's end colour at full opacity,
                // the light turns transparent, particles stop, the iris recentres and the question
                // icon collapses; later frames return early.
                Color indicatorCol = _detectionGradient.Evaluate(GetMeterValue());
                indicatorCol.a = 1f;
                _detectionMeterImg.color = indicatorCol;
                _detectionMeterStartImg.color = indicatorCol;
                _detectionEyeOutlineImg.color = indicatorCol;
                _detectionIrisImg.color = indicatorCol;
                _questionImg.color = indicatorCol;

                indicatorCol.a = 0;
                _detectionMeterLightImg.color = indicatorCol;
                _detectionMeterPSC.StopAndClear();
                _eyeIconController.ChangeIrisPosition(0f, Vector2.zero, 0.1f);
                _questionUIPC.ChangeLocalScale(0f, 0f, 0f, axis: UIParamChanger.Axis.Y);
                _hasDetected = true;
            }
            else
            {
                // プレイヤーを見失った時にゲージを減らす
                if (_enemyController.HasLostPlayer)
                {
                    // Drains at a fixed 0.05 per second regardless of level, so a fill of 0.5
                    // empties in 10 seconds.
                    _detectionMeterImg.fillAmount -= Time.deltaTime * 0.05f;

                    if (!_hasSetOnLost)
                    {
                        // While the player is lost, particles move backwards at half their
                        // original start speed with reversed velocity.
                        ChangeParticleMovement(-0.5f, -1f);
                        _hasSetOnLost = true;
                        _hasSetOnSearch = false;
                    }
                }
                else // ゲージを増やす
                {
                    _detectionMeterImg.fillAmount += Time.deltaTime * _detectionSpeed;

                    if (!_hasSetOnSearch)
                    {
                        ResetParticleMovement();
                        _hasSetOnSearch = true;
                        _hasSetOnLost = false;
                    }
                }

                // Pinning both anchors to the fill fraction keeps the light marker on the fill
                // edge, vertically centred.
                _detectionMeterLightRT.anchorMin = new Vector2(GetMeterValue(), 0.5f);
                _detectionMeterLightRT.anchorMax = new Vector2(GetMeterValue(), 0.5f);

                Color col = _detectionGradient.Evaluate(GetMeterValue());
                Color lightCol = _detectionLightGradient.Evaluate(GetMeterValue());
                if (GetMeterValue() > 0.5f) // ゲージが約半分まで貯まった時にピコピコ点滅させる
                {
                    float pingpong = 0.8f;
                    float timeFact = 1f; // インターバル時間
                    float offsetTime = pingpong; // 開始時点を揃える用
                    _pingpongTime += Time.deltaTime;
                    float minFactor = 0.200f; // 一番早くなった時のインターバル時間
                    // The blink interval shrinks as the fill rises: 1 - fill + 0.2 gives about 0.7
                    // just above half fill and 0.2 at full.
                    timeFact = timeFact - GetMeterValue() + minFactor;
                    // The result ranges from 0.2 to 1.0; the 0.8 offset makes it start at 1.0 when
                    // _pingpongTime is 0, so blinking begins from full opacity.
                    float a = Mathf.PingPong(_pingpongTime / timeFact + offsetTime, pingpong) + (1 - pingpong);
                    col.a = a;
                    lightCol.a = a;
                }
    
                _detectionMeterImg.color = col;
                _detectionMeterStartImg.color = col;
                _detectionEyeOutlineImg.color = col;
                _detectionIrisImg.color = col;
                _questionImg.color = col;

                _detectionMeterLightImg.color = lightCol;
            }
        }
        else if (_drawBowController.ExistsCancel) // ゲージアニメーション初期化
        {
            // Runs once per cancel: particles freeze, then after 0.8 s drift backwards by a factor
            // proportional to the fill (fill 0.5 gives -1.5). The coroutine is stored so a new
            // draw can stop it. When neither a drag nor a cancel is active, Update changes nothing
            // past the empty check.
            if (!_hasSetOnChargeCancel)
            {
                StopParticleMovement();
                float speedfact = Mathf.Lerp(0f, -3f, GetMeterValue());
                _chargeCancelCoroutine = StartCoroutine(DelayCoroutine(0.8f, ()=>
                {
                    ChangeParticleMovement(speedfact, -1f);
                }));
                _hasSetOnChargeCancel = true;
                _hasSetOnDrawStart =  false;
                _hasSetOnChargeStart = false;
            }

            // While cancelled, the blink clock is held at 0 and colours are plain gradient values
            // with no blinking.
            _pingpongTime = 0;
            Color col = _detectionGradient.Evaluate(GetMeterValue());
            _detectionMeterImg.color = col;
            _detectionMeterStartImg.color = col;
            _detectionEyeOutlineImg.color = col;
            _detectionIrisImg.color = col;
            _questionImg.color = col;

            Color lightCol = _detectionLightGradient.Evaluate(GetMeterValue());
            _detectionMeterLightImg.color = lightCol;
        }
    }

    public float GetMeterValue()
    {
        return _detectionMeterImg.fillAmount;
    }

    // プレイヤーレベルによって探知速度を変更
    public void SetDetectionSpeedWithPlayerLv(int level)
    {
        // Levels other than 0, 1 or 2 give a target speed of 0, which stops the gauge from rising.
        float valEnd = level switch
        {
            0 => _detectionMeterSpeedLv0,
            1 => _detectionMeterSpeedLv1,
            2 => _detectionMeterSpeedLv2,
            _ => 0f
        };
        // With a one-second duration the change always goes through the easing coroutine,
        // replacing any speed tween already running.
        float delaySeconds = 0f;
        float durationSeconds = 1.0f;

        if (_detectionSpeedCoroutine != null)
        {
            StopCoroutine(_detectionSpeedCoroutine);
        }

        if (delaySeconds == 0f && durationSeconds == 0f)
        {
            _detectionSpeed = valEnd;
            _detectionSpeedCoroutine = null;
            return;
        }
        _detectionSpeedCoroutine = StartCoroutine(SetDetectionSpeedCoroutine(delaySeconds, valEnd, durationSeconds));
    }

    private IEnumerator SetDetectionSpeedCoroutine(float delaySeconds, float targetSpeed, float duration)
    {
        if (delaySeconds > 0)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        float elapsedTime = 0f;
        // Starts from the current speed, even mid-tween, so an interrupted change continues from
        // where it was; 0.05 to 0.15 is eased through curve 0.
        float startSpeed = _detectionSpeed;

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);
            t = _detectionMeterCurves[0].Evaluate(t);
            float currentSpeed = Mathf.Lerp(startSpeed, targetSpeed, t);
            _detectionSpeed = currentSpeed;

            elapsedTime += Time.deltaTime;
            yield return null;
        }
        // Set after the loop because the last sampled t is below 1.
        _detectionSpeed = targetSpeed;
        _detectionSpeedCoroutine = null;
    }

    public void ChangeDetectionMeterAmount(float delaySeconds, float targetAmount, float duration, int curveIndex = -1)
    {
        if (_detectionAmountCoroutine != null)
        {
            StopCoroutine(_detectionAmountCoroutine);
        }

        // Zero delay and zero duration apply the fill and the light position immediately; any
        // other combination tweens.
        if (delaySeconds == 0f && duration == 0f)
        {
            _detectionMeterImg.fillAmount = targetAmount;
            _detectionMeterLightRT.anchorMin = new Vector2(targetAmount, 0.5f);
            _detectionMeterLightRT.anchorMax = new Vector2(targetAmount, 0.5f);
            _detectionAmountCoroutine = null;
            return;
        }
        _detectionAmountCoroutine = StartCoroutine(ChangeDetectionMeterAmountCoroutine(delaySeconds, targetAmount, duration, curveIndex));
    }

    private IEnumerator ChangeDetectionMeterAmountCoroutine(float delaySeconds, float targetAmount, float duration, int curveIndex = -1)
    {
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        float elapsedTime = 0f;
        bool canUseCurve = true;
        // Read after the delay, so the tween starts from whatever the fill is at that moment.
        float startAmount = _detectionMeterImg.fillAmount;

        if (curveIndex < 0 || curveIndex >= _detectionMeterCurves.Count)
        {
            canUseCurve = false;
        }

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);
            if (canUseCurve)
            {
                t = _detectionMeterCurves[curveIndex].Evaluate(t);
            }
            float currentAmount = Mathf.Lerp(startAmount, targetAmount, t);
            _detectionMeterImg.fillAmount = currentAmount;
            _detectionMeterLightRT.anchorMin = new Vector2(currentAmount, 0.5f);
            _detectionMeterLightRT.anchorMax = new Vector2(currentAmount, 0.5f);

            elapsedTime += Time.deltaTime;
            yield return null;
        }
        // The final write lands exactly on the target, since the loop exits before t reaches 1.
        _detectionMeterImg.fillAmount = targetAmount;
        _detectionMeterLightRT.anchorMin = new Vector2(targetAmount, 0.5f);
        _detectionMeterLightRT.anchorMax = new Vector2(targetAmount, 0.5f);
        _detectionAmountCoroutine = null;
    }

    public void ChangeMeterAlpha(float delaySeconds, float targetAlpha, float duration, int curveIndex = 0)
    {
        _detectionMeterCGCtrl.ChangeAlpha(delaySeconds, targetAlpha, duration, curveIndex);
    }

    public void SwitchQuestionIcon(bool enable)
    {
        // Ignored while a draw is cancelled.
        if (_drawBowController.ExistsCancel)
        {
            return;
        }

        if (enable)
        {
            // Checking the current Y scale keeps repeated calls from restarting a tween: the icon
            // shows only when fully collapsed and hides only when it is partly or fully visible.
            if (_questionRT.localScale.y == 0f)
            {
               ShowQuestionIcon();
            }
        }
        else
        {
            if (_questionRT.localScale.y > 0f)
            {
                HideQuestionIcon(0.2f);
            }
        }
    }

    public void ShowQuestionIcon()
    {
        // Grows the Y scale to 1 over 0.4 s with curve 0; HideQuestionIcon uses curve 1 and
        // defaults to an instant hide.
        _questionUIPC.ChangeLocalScale(0f, 1f, 0.4f, 0, UIParamChanger.Axis.Y);
    }

    public void HideQuestionIcon(float duration = 0f)
    {
        _questionUIPC.ChangeLocalScale(0f, 0f, duration, 1, UIParamChanger.Axis.Y);
    }

    private void PlayParticle()
    {
        _detectionMeterPSC.Play();
    }

    private void AppearParticle()
    {
        // Alpha is zeroed first and a second call raises it to 1, so the particles fade in on each
        // new draw.
        _detectionMeterPSC.ChangeStartColorAlpha(0f, 0f, 0f, -1);
        _detectionMeterPSC.ChangeStartColorAlpha(0.4f, 1f, 1f, -1);
    }

    private void StopParticleMovement()
    {
        _detectionMeterPSC.SetStartSpeed(0f);
        _detectionMeterPSC.SetVelocityOverLifetime(Vector3.zero);
    }

    /// <summary>
    /// Scales the ranges returned by the GetOriginal methods, not the current settings, by the
    /// given factors; negative factors reverse the motion.
    /// </summary>
    private void ChangeParticleMovement(float speedFact, float velocityFact)
    {
        (float originMin, float originMax) originStartSpeed = _detectionMeterPSC.GetOriginalStartSpeed();
        float min = originStartSpeed.originMin;
        float max = originStartSpeed.originMax;
        min *= speedFact;
        max *= speedFact;
        _detectionMeterPSC.SetStartSpeed(min, max);

        (Vector3 originMin, Vector3 originMax) originVelocity = _detectionMeterPSC.GetOriginalVelocityOverLifetime();
        Vector3 origVelMin = originVelocity.originMin;
        Vector3 origVelMax = originVelocity.originMax;
        origVelMin *= velocityFact;
        origVelMax *= velocityFact;
        _detectionMeterPSC.SetVelocityOverLifetime(origVelMin, origVelMax);
    }

    private void ResetParticleMovement()
    {
         _detectionMeterPSC.ResetStartSpeed();
         _detectionMeterPSC.ResetVelocitOverLifetime();
    }

    private IEnumerator DelayCoroutine(float delaySeconds, System.Action act)
    {
        yield return new WaitForSeconds(delaySeconds);
        act?.Invoke();
    }

    /// <summary>
    /// Returns the gauge to its start state for a new battle phase: flags are cleared, a pending
    /// cancel reversal is stopped, speed goes back to level 0, fill and blink time are zeroed, the
    /// meter and icon are hidden instantly and particles stop.
    /// </summary>
    public void ResetAtBattlePhaseStart()
    {
        _hasDetected = false;
        _hasSetOnEmpty = false;
        _hasSetOnDrawStart = false;
        _hasSetOnChargeStart = false;
        _hasSetOnSearch = false;
        _hasSetOnLost = false;
        _hasSetOnChargeCancel = false;
        if (_chargeCancelCoroutine != null) StopCoroutine(_chargeCancelCoroutine);
        
        _detectionSpeed = _detectionMeterSpeedLv0;
        _detectionMeterImg.fillAmount = 0f;
        _pingpongTime = 0f;

        ChangeMeterAlpha(0f, 0f, 0f);
        HideQuestionIcon();
        _detectionMeterPSC.StopAndClear();
    }
}
