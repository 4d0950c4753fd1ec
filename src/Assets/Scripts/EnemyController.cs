/*
 * Runs one enemy's behaviour frame by frame from Update. The enemy's eye wanders at random while
 * idle, the eye and body turn toward the arrow during slow motion or lightning tracking, spotting
 * the player starts a flight and moves the game to the failed phase, and the enemy explodes once
 * the arrow hit count is done. Animation follows a random chain: Awake groups clip names by their
 * first letter, and each state exit picks the next trigger from the group named by the current
 * clip's fourth character. Coroutines handle all timed work, and their handles are kept so
 * ResetAtBattlePhaseStart can stop them and restore the flags and VFX values for a new battle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Rendering;
using System.Linq;
using System.Data;
using UnityEngine.VFX;
using Unity.VisualScripting;

/// <summary>
/// The inspector fields are tuning values, and the private fields are runtime state.
/// _hasSetOnDetection and _hasPlayedDeathVFX make their events fire once per battle, until
/// ResetAtBattlePhaseStart clears them.
/// </summary>
public class EnemyController : MonoBehaviour
{
    /// <summary>
    /// Awake and DecideNextRotTarget draw the idle eye's X target angle and its SmoothDampAngle
    /// time uniformly from these two ranges.
    /// </summary>
    [Header("目玉のX軸回転")]
    [SerializeField] private float _eyeRotMinAngleX = -10f;
    [SerializeField, Min(0f)] private float _eyeRotMaxAngleX = 20f;
    [SerializeField, Min(0f)] private float _eyeRotMinTimeX = 0.1f;
    [SerializeField, Min(0f)] private float _eyeRotMaxTimeX = 4f;

    /// <summary>
    /// The Y target is drawn from this non-negative range. DecideNextRotTarget then flips its sign
    /// whenever the previous target was positive.
    /// </summary>
    [Header("目玉のY軸回転")]
    [SerializeField, Min(0f)] private float _eyeRotMinAngleY = 5f;
    [SerializeField, Min(0f)] private float _eyeRotMaxAngleY = 45f;
    [SerializeField, Min(0f)] private float _eyeRotMinTimeY = 0.5f;
    [SerializeField, Min(0f)] private float _eyeRotMaxTimeY = 3f;

    [Header("スローモーション中の矢の追跡に関する設定")]
    [SerializeField] private float _eyeballTrackingTime = 0.02f;
    [SerializeField] private float _bodyTrackingTime = 0.03f;

    [Header("雷落下中の矢の追跡に関する設定")]
    [SerializeField] private float _eyeballTrackingTimeForLightning = 0.8f;
    [SerializeField] private float _bodyTrackingTimeForLightning = 0.8f;

    [Header("目線と体が矢を追い始めるときのスムージング")]
    [SerializeField] private AnimationCurve _trackingCurve = new AnimationCurve();
    [SerializeField] private float _trackSmoothingDuration = 1f;

    [Header("カメラ揺れの設定")]
    [SerializeField] private float _shakeCameraDuration = 1f;
    [SerializeField] private float _cameraStartTime = 1f;

    [Header("爆散エフェクトに関する設定")]
    [SerializeField] private float _deathVelocity = 0.5f;
    [SerializeField] private float _deathIntensity = 500f;
    [SerializeField] private float _deathDrag = 5f;
    /// <summary>
    /// OnDisappearFlag passes these delays and durations to VFXParamChanger at the moment
    /// PlayDeathVFX starts.
    /// </summary>
    [SerializeField] private float _disappearDelayOfSnake = 8f;
    [SerializeField] private float _disappearDelayOfBlack = 8f;
    [SerializeField] private float _disappearDurationOfSnake = 1f;
    [SerializeField] private float _disappearDurationOfBlack = 4f;
    /// <summary>
    /// These renderers are hidden at the explosion and shown again on reset.
    /// SwitchIrisShaderForSlowMotion reads element 4, so the array needs at least five entries.
    /// </summary>
    [SerializeField] MeshRenderer[] _enemyMRs = new MeshRenderer[5];

    [Header("プレイヤー発見後の動作に関する設定")]
    [SerializeField] private List<AnimationCurve> _detectionPlayerCurves = new List<AnimationCurve>(){AnimationCurve.EaseInOut(0f, 0f, 1f, 1f)};
    [SerializeField] private float _rotateDurationOnDetection = 0.4f;
    [SerializeField] private float _upwardDurationOnDetection = 2f;
    [SerializeField] private float _movementDurationOnDetection = 2f;
    /// <summary>
    /// The arc centre lies at this fraction between the flight's start and target, then is pushed
    /// down by _slerpCenterDistance. For example, ratio 1 with distance 500 puts the centre 500
    /// units below the target.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float _slerpCenterPosRatio = 1f;
    [SerializeField] private float _slerpCenterDistance = 500f;
    /// <summary>
    /// These are applied to the VFX Force and AddVelocity for the arc flight, and restored to -0.05
    /// and 0 when it ends.
    /// </summary>
    [SerializeField] private float _vfxForceOnDetection = -200f;
    [SerializeField] private float _vfxAddVelocityOnDetection = 5f;

    [SerializeField] private Transform _eyeballTr;
    [SerializeField] private Transform _bodyContainerTr;
    [SerializeField] private VisualEffect _medusaVFX;
    [SerializeField] private SkillSelectManager _skillSelectManager;
   
   
    
    
    /// <summary>
    /// These are the current idle targets and SmoothDamp times. Awake and DecideNextRotTarget
    /// refresh them, and ResetAtBattlePhaseStart refreshes only the Y pair.
    /// </summary>
    private float _eyeTargetAngleX;
    private float _eyeRotateTimeX;
    private float _eyeTargetAngleY;
    private float _eyeRotateTimeY;
    /// <summary>
    /// SmoothDampAngle needs these velocity states to persist between frames.
    /// </summary>
    private float _currentEyeRotX;
    private float _currentEyeRotY;
    /// <summary>
    /// The Y target is wrapped into [0, 360) so it can be compared with localEulerAngles.y. For
    /// example, -30 becomes 330.
    /// </summary>
    private float _normalizedEyeAngleY;
    /// <summary>
    /// Only SwitchTracking changes this field, apart from the reset.
    /// </summary>
    private bool _isTracking;
    private Coroutine _changeTrackingTimeCoroutine;
    /// <summary>
    /// This flag makes the tracking-time ramp start once per battle. Without it, the ramp would
    /// restart every frame and never finish.
    /// </summary>
    private bool _hasStartedTrackingTimeChange;
    /// <summary>
    /// These are snapshots taken in Awake, because the ramp overwrites the live tracking fields.
    /// Reset and the ramp's end values both read them.
    /// </summary>
    private float _originalEyeballTrackingTime;
    private float _originalBodyTrackingTime;
    private float _originalEyeballTrackingTimeForLightning;
    private float _originalBodyTrackingTimeForLightning;

    [Header("カメラ揺れのPositionに関する設定")]
    [SerializeField] private float _shakeCameraAmpPosX;
    [SerializeField] private float _shakeCameraSpeedPosX;
    [SerializeField] private float _shakeCameraAmpPosY;
    [SerializeField] private float _shakeCameraSpeedPosY;
    [SerializeField] private float _shakeCameraAmpPosZ;
    [SerializeField] private float _shakeCameraSpeedPosZ;
    
    [Header("カメラ揺れのRotationに関する設定")]
    [SerializeField] private float _shakeCameraAmpRotX;
    [SerializeField] private float _shakeCameraSpeedRotX;
    [SerializeField] private float _shakeCameraAmpRotY;
    [SerializeField] private float _shakeCameraSpeedRotY;
    [SerializeField] private float _shakeCameraAmpRotZ;
    [SerializeField] private float _shakeCameraSpeedRotZ;
    [SerializeField] private float _deathAddVelocity;
    [SerializeField, GradientUsage(true)] private Gradient _fireGradient;
    [SerializeField, GradientUsage(true)] private Gradient _lightningGradient;
    [SerializeField, GradientUsage(true)] private Gradient _windGradient;
    /// <summary>
    /// Awake fetches this from the same GameObject as _medusaVFX.
    /// </summary>
    private VFXParamChanger _medusaVFXPC;
    private bool _hasPlayedDeathVFX;
    private Coroutine _blinkCoroutine;
    private Coroutine _explosionCoroutine;
    /// <summary>
    /// VerifyPlayerLossCoroutine writes this field, and other code reads it through HasLostPlayer.
    /// </summary>
    private bool _hasLostPlayer;
    private bool _hasSetOnDetection;
    private Coroutine _playerLossCoroutine;
    [Space]

    [SerializeField] private TimeManager _timeManager;
    [SerializeField] private SoundController _soundController;
    [SerializeField] private SceneController _sceneController;
    [SerializeField] private PlayerLevelManager _playerLevelManager;
    [SerializeField] private Transform _arrowTr;
    [SerializeField] private DrawBowController _drawBowController;
    [SerializeField] private ArrowHitController _arrowHitController;
    [SerializeField] private PerlinNoiseShaker _perlinNoiseShaker;
    [SerializeField] private DetectionMeterController _detectionMeterController;
    [SerializeField] private Transform _playerTr;
    [SerializeField] private FailedUIController _failedUIController;
    [SerializeField] private RingBGVFXController _ringBGVFXController;
    [SerializeField] private ManaMeterSetting _manaMeterSetting;

    [SerializeField] private Animator _animator;

    private EnemyAnimStateController[] _enemyAnimStateCtrl;
    /// <summary>
    /// Clip names grouped by first letter A to G, filled once by AnimInitSetting. Both animation
    /// pickers index into these lists, so each list must be non-empty.
    /// </summary>
    private List<string> _namesFromA = new List<string>();
    private List<string> _namesFromB = new List<string>();
    private List<string> _namesFromC = new List<string>();
    private List<string> _namesFromD = new List<string>();
    private List<string> _namesFromE = new List<string>();
    private List<string> _namesFromF = new List<string>();
    private List<string> _namesFromG = new List<string>();
    /// <summary>
    /// This holds the last clip jumped to by ChangeAnimQuickly. SetNextAnimTrigger falls back to it
    /// when the animator reports no current clip.
    /// </summary>
    private string _currentClipName;
    /// <summary>
    /// The last trigger set is reset before the next one is set, so at most one trigger of this
    /// chain stays armed.
    /// </summary>
    private string _currentTriggerName;
    
    /// <summary>
    /// The spawn pose is applied again at every battle start.
    /// </summary>
    private Vector3 _initialPos = new Vector3(42f, 105f, 231f);
    private Vector3 _initialRot = new Vector3(25f, 202.5f, 0f);
    
    [SerializeField] private Transform _enemyTr;
    private Vector3 _previousPosition;
    /// <summary>
    /// A rolling window of the last VelocitySampleSize (10) per-frame velocities, averaged by
    /// GetSmoothedVelocity.
    /// </summary>
    private readonly Queue<Vector3> _velocitySamples = new Queue<Vector3>();
    private const int VelocitySampleSize = 10;

    public bool HasLostPlayer => _hasLostPlayer;
    
    

    /// <summary>
    /// Draws the first eye targets, snapshots the tracking times, caches the VFX parameter changer
    /// and groups the clip names. _medusaVFX and _animator must be assigned before this runs.
    /// </summary>
    private void Awake()
    {
        _eyeTargetAngleX = UnityEngine.Random.Range(_eyeRotMinAngleX, _eyeRotMaxAngleX);
        _eyeRotateTimeX = UnityEngine.Random.Range(_eyeRotMinTimeX, _eyeRotMaxTimeX);
        _eyeTargetAngleY = UnityEngine.Random.Range(_eyeRotMinAngleY, _eyeRotMaxAngleY);
        _eyeRotateTimeY = UnityEngine.Random.Range(_eyeRotMinTimeY, _eyeRotMaxTimeY);
        _normalizedEyeAngleY = Mathf.Repeat(_eyeTargetAngleY, 360f);
        _originalEyeballTrackingTime = _eyeballTrackingTime;
        _originalBodyTrackingTime = _bodyTrackingTime;
        _originalEyeballTrackingTimeForLightning = _eyeballTrackingTimeForLightning;
        _originalBodyTrackingTimeForLightning = _bodyTrackingTimeForLightning;
        _hasPlayedDeathVFX = false;
        _hasLostPlayer = false;
        _hasSetOnDetection = false;
        _currentClipName = "";
        _currentTriggerName = "";
        _medusaVFXPC = _medusaVFX.gameObject.GetComponent<VFXParamChanger>();
        _previousPosition = Vector3.zero;
        AnimInitSetting();
    }

    /// <summary>
    /// Order matters here. After detection only the eye follows the player. The slow-motion branch
    /// returns before the idle, tracking and death checks, so the death sequence starts only
    /// outside slow motion.
    /// </summary>
    private void Update()
    {
        if (_hasSetOnDetection)
        {
            _eyeballTr.LookAt(_playerTr.position);
            return;
        }      
        // Velocity sampling and the detection check both happen only while the bow drag is active.
        if (_drawBowController.HasDraggedMouse)
        {
            SampleVelocity();
            if (_detectionMeterController.HasDetected)
            {
                // The Animator is switched off before the detection coroutine begins moving and
                // turning the enemy.
                _animator.enabled = false;
                StartCoroutine(OnDetectionPlayer());
                _ringBGVFXController.PlayCancelVFX(
                    _skillSelectManager.SelectedSkillNum,
                    _playerLevelManager.PlayerLevel);
                _manaMeterSetting.DecreasePower(_skillSelectManager.SelectedSkillNum);
                _soundController.PlayDetectionSound(1f);
                _soundController.StopAllBGM(0.4f);
                _drawBowController.HideUI();
                _playerLevelManager.ChangePlayerLv(0);
                // The failed phase is requested with 3 as its second argument. The enemy's flight
                // and the UI fade run alongside it.
                _sceneController.ChangeGamePhase(SceneController.GamePhase.Failed, 3f);
                
                // Setting this flag makes every later frame take the early look-at branch at the
                // top of Update.
                _hasSetOnDetection = true;
            }
        }
        if (_timeManager.IsSlowDown)
        {
            // The ramp is started once. TrackTargetByPosition then reads the ramped values each
            // frame.
            if (!_hasStartedTrackingTimeChange)
            {
                ChangeTrackingTime(_trackSmoothingDuration);
                _hasStartedTrackingTimeChange = true;
            }
            // After a hit, the eye and body keep their last rotation.
            if (!_arrowHitController.HasHitEnemy)
            {
                TrackTargetByPosition(_eyeballTr, _arrowTr, _eyeballTrackingTime);
                // The eye is clamped right after its step, before the body turns, so the clamp
                // applies to the eye only.
                LimitEyeballRotation();
                TrackTargetByPosition(_bodyContainerTr, _arrowTr, _bodyTrackingTime);
            }
            return;
        }
        if (!_arrowHitController.HasHitEnemy)
        {
            // No idle motion happens in the title or prologue phases. This return also skips the
            // death check below.
            if (_sceneController.CurrentGamePhase == SceneController.GamePhase.Title
             || _sceneController.CurrentGamePhase == SceneController.GamePhase.Prologue)
            {
                return;
            }
            if (_isTracking)
            {
                if (!_hasStartedTrackingTimeChange)
                {
                    ChangeTrackingTime(_trackSmoothingDuration);
                    _hasStartedTrackingTimeChange = true;
                }
                // This is lightning-style tracking with the slower ForLightning times, and it also
                // returns before the death check.
                TrackTargetByPosition(_eyeballTr, _arrowTr, _eyeballTrackingTimeForLightning);
                LimitEyeballRotation();
                TrackTargetByPosition(_bodyContainerTr, _arrowTr, _bodyTrackingTimeForLightning);
                return;
            }
            else
            {
                RepeatRotationEyeball(_eyeTargetAngleX, _eyeRotateTimeX, _eyeTargetAngleY, _eyeRotateTimeY);
            }
        }
        
        // ここで矢の当たった回数を見て、爆散用のパラメータを設定する
        if (_arrowHitController.IsHitCountDone) 
        {
            _animator.speed = 0f;
            if (!_hasPlayedDeathVFX)
            {
                PlayDeathVFX(0.5f, 2.5f);
                _hasPlayedDeathVFX = true;
                _sceneController.ChangeGamePhase(SceneController.GamePhase.Success, 9f);
            }
        }
    }

    /// <summary>
    /// Turns the ForLightning tracking branch in Update on or off.
    /// </summary>
    public void SwitchTracking(bool isTracking)
    {
        _isTracking = isTracking;
    }

    /// <summary>
    /// Each frame this turns trackerTr part of the way toward facing targetTr, with the fraction
    /// equal to the unscaled frame time divided by smoothTime. Unscaled time keeps the pace steady
    /// during slow motion. Slerp clamps the fraction at 1, so a small smoothTime snaps at once.
    /// </summary>
    private void TrackTargetByPosition(Transform trackerTr, Transform targetTr, float smoothTime)
    {
        Quaternion rot = Quaternion.LookRotation((targetTr.position - trackerTr.position).normalized, Vector3.up);
        trackerTr.rotation = Quaternion.Slerp(trackerTr.rotation, rot, Time.unscaledDeltaTime / smoothTime);
    }

    /// <summary>
    /// Stops any ramp already running before starting a new one, so two ramps never write the same
    /// fields.
    /// </summary>
    private void ChangeTrackingTime(float duration)
    {
        if (_changeTrackingTimeCoroutine != null)
        {
            StopCoroutine(_changeTrackingTimeCoroutine);
            _changeTrackingTimeCoroutine = null;
        }
        _changeTrackingTimeCoroutine = StartCoroutine(ChangeTrackingTimeCoroutine(duration));
    }
    /// <summary>
    /// Skill 1 selects the ForLightning targets, and any other skill selects the normal ones. Each
    /// value starts at ten times its target and eases down, for example from 0.2 to 0.02, passing
    /// 0.11 where the curve reads 0.5. The skill is read again each frame only to decide which
    /// fields to write. If duration is zero or less, the loop is skipped and the targets are set at
    /// once.
    /// </summary>
    private IEnumerator ChangeTrackingTimeCoroutine(float duration)
    {   
        float elapsedTime = 0f;
        int skillIndex = _skillSelectManager.SelectedSkillNum;
        float toEyeballTrackingTime = 
            skillIndex == 1 ? _originalEyeballTrackingTimeForLightning : _originalEyeballTrackingTime;
        float toBodyTrackingTime = 
            skillIndex == 1 ? _originalBodyTrackingTimeForLightning : _originalBodyTrackingTime;
        float fromEyeballTrackingTime = toEyeballTrackingTime * 10f;
        float fromBodyTrackingTime = toBodyTrackingTime * 10f;

        while (elapsedTime < duration)
        {
            elapsedTime += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsedTime / duration);
            t = _trackingCurve.Evaluate(t);      
            float newEyeballTrackingTime = Mathf.Lerp(fromEyeballTrackingTime, toEyeballTrackingTime, t);
            float newBodyTrackingTime = Mathf.Lerp(fromBodyTrackingTime, toBodyTrackingTime, t);
            if (_skillSelectManager.SelectedSkillNum == 1)
            {
               _eyeballTrackingTimeForLightning = newEyeballTrackingTime;
                _bodyTrackingTimeForLightning = newBodyTrackingTime;
            }
            else
            {
                _eyeballTrackingTime = newEyeballTrackingTime;
                _bodyTrackingTime = newBodyTrackingTime;
            }
            yield return null;
        }
        // The final assignment snaps to the exact targets even if the curve does not end at 1.
        if (_skillSelectManager.SelectedSkillNum == 1)
        {
            _eyeballTrackingTimeForLightning = toEyeballTrackingTime;
            _bodyTrackingTimeForLightning = toBodyTrackingTime;
        }
        else
        {
            _eyeballTrackingTime = toEyeballTrackingTime;
            _bodyTrackingTime = toBodyTrackingTime;
        }
        _changeTrackingTimeCoroutine = null;
    }

    // 追跡する時の制約
    private void LimitEyeballRotation()
    {
        // Euler angles come back in [0, 360), so they are shifted into [-180, 180) for signed
        // limit checks. For example, 350 becomes -10.
        float normalizedXAngle = Mathf.Repeat(_eyeballTr.localEulerAngles.x + 180f, 360f) - 180f;
        float normalizedYAngle = Mathf.Repeat(_eyeballTr.localEulerAngles.y + 180f, 360f) - 180f;
        // The eye's local pitch is limited to ±40 degrees and its yaw to ±60 degrees.
        float angleX = 40f;
        float angleY = 60f;
        
        if (normalizedXAngle >= angleX)
        {
            _eyeballTr.localRotation = Quaternion.Euler(
                angleX, 
                _eyeballTr.localEulerAngles.y,
                _eyeballTr.localEulerAngles.z);
        }
        else if (normalizedXAngle <= -angleX)
        {
            // The negative limit is wrapped back into euler form, so -40 becomes 320, which is the
            // same rotation.
            float radialAngleX = Mathf.Repeat(-angleX, 360f);
            _eyeballTr.localRotation = Quaternion.Euler(
                radialAngleX, 
                _eyeballTr.localEulerAngles.y, 
                _eyeballTr.localEulerAngles.z);
        }
        // The Y check uses normalizedYAngle, which was read before any X correction. Each write
        // rebuilds the rotation from the current euler values.
        if (normalizedYAngle >= angleY)
        {
            _eyeballTr.localRotation = Quaternion.Euler(
                _eyeballTr.localEulerAngles.x, 
                angleY, 
                _eyeballTr.localEulerAngles.z);
        }
        else if (normalizedYAngle <= -angleY)
        {
            float radialAngleY = Mathf.Repeat(-angleY, 360f);
            _eyeballTr.localRotation = Quaternion.Euler(
                _eyeballTr.localEulerAngles.x, 
                radialAngleY, 
                _eyeballTr.localEulerAngles.z);
        }
    }

    /// <summary>
    /// While the eye's local Y is outside a ±2 degree window around the wrapped target, both axes
    /// ease toward their targets. Inside the window, new targets are drawn. The X axis may not have
    /// reached its target when Y arrives, and it simply continues toward the next one.
    /// </summary>
    private void RepeatRotationEyeball(float targetAngleX, float timeX, float targetAngleY, float timeY)
    {
        float currentAngle = _eyeballTr.localEulerAngles.y;
        float threshold = 2f;
        float thresholdMin = _normalizedEyeAngleY - threshold;
        float thresholdMax = _normalizedEyeAngleY + threshold;
        
        if(!(currentAngle <= thresholdMax  && currentAngle >= thresholdMin))
        {
            RotateEyeballX(targetAngleX, timeX);
            RotateEyeballY(targetAngleY, timeY);
        }
        else 
        {
            DecideNextRotTarget(_eyeTargetAngleY);
            _normalizedEyeAngleY = Mathf.Repeat(_eyeTargetAngleY, 360f);
        }
    }

    /// <summary>
    /// SmoothDampAngle takes the shorter way around 360 degrees. With no speed cap and no deltaTime
    /// argument it steps with Time.deltaTime, so the idle motion slows with time scale.
    /// </summary>
    private void RotateEyeballY(float targetAngle, float time)
    {
        float eyeballRotAngleY = _eyeballTr.localEulerAngles.y;
        eyeballRotAngleY = Mathf.SmoothDampAngle(
            eyeballRotAngleY, 
            targetAngle, 
            ref _currentEyeRotY,
            time, 
            Mathf.Infinity);
        _eyeballTr.localEulerAngles = new Vector3(
            _eyeballTr.localEulerAngles.x, 
            eyeballRotAngleY, 
            _eyeballTr.localEulerAngles.z);
    }

    private void RotateEyeballX(float targetAngle, float time)
    {
        float eyeballRotAngleX  = _eyeballTr.localEulerAngles.x;
        eyeballRotAngleX = Mathf.SmoothDampAngle(
            eyeballRotAngleX, 
            targetAngle, 
            ref _currentEyeRotX,
            time, 
            Mathf.Infinity);
        _eyeballTr.localEulerAngles = new Vector3(
            eyeballRotAngleX, 
            _eyeballTr.localEulerAngles.y, 
            _eyeballTr.localEulerAngles.z);
    }

    /// <summary>
    /// Whenever the previous Y target was positive, the new one is made negative, so the eye swings
    /// from side to side. For example, after 30 the next target falls in [-45, -5]. After a
    /// negative target the new one stays positive, because the Y range is non-negative.
    /// </summary>
    private void DecideNextRotTarget(float currentTargetY)
    {
        _eyeTargetAngleX = UnityEngine.Random.Range(_eyeRotMinAngleX, _eyeRotMaxAngleX);
        _eyeRotateTimeX = UnityEngine.Random.Range(_eyeRotMinTimeX, _eyeRotMaxTimeX);
        _eyeTargetAngleY = UnityEngine.Random.Range(_eyeRotMinAngleY, _eyeRotMaxAngleY);
        _eyeRotateTimeY = UnityEngine.Random.Range(_eyeRotMinTimeY, _eyeRotMaxTimeY);
        if (currentTargetY > 0f)
        {
            _eyeTargetAngleY *= -1f;
        }
    }



    /// <summary>
    /// A zero previous position means unset, so the first sample after a reset is zero instead of a
    /// jump from the origin. The velocity uses scaled Time.deltaTime, and the oldest sample is
    /// dropped past 10.
    /// </summary>
    public void SampleVelocity()
    {
        if (_previousPosition == Vector3.zero)
        {
            _previousPosition = _enemyTr.position;
        }
        Vector3 newVelocity = (_enemyTr.position - _previousPosition) / Time.deltaTime;
        _previousPosition = _enemyTr.position;

        _velocitySamples.Enqueue(newVelocity);
        if (_velocitySamples.Count > VelocitySampleSize)
        {
            _velocitySamples.Dequeue();
        }
    }
    /// <summary>
    /// Returns the plain mean of the samples in the window, or zero when the window is empty.
    /// </summary>
    public Vector3 GetSmoothedVelocity()
    {
        if (_velocitySamples.Count == 0)
        {
            return Vector3.zero;
        }

        Vector3 sum = Vector3.zero;
        foreach (var v in _velocitySamples)
        {
            sum += v;
        }
        return sum / _velocitySamples.Count;
    }
    public void ResetVelocitySamples()
    {
        _velocitySamples.Clear();
    }

    /// <summary>
    /// Groups clips by the first character of their name. Names starting with P are skipped, and
    /// letters other than A to G fall through unadded. Every clip name must be at least one
    /// character long.
    /// </summary>
    private void AnimInitSetting()
    {
        AnimationClip[] animationClips = _animator.runtimeAnimatorController.animationClips;
        foreach (AnimationClip clip in animationClips)
        {
            string clipName = clip.name;
            string firstLetter = clipName.Substring(0, 1);
            switch (firstLetter)
            {
                case "P":
                {
                    continue;
                }
                case "A":
                {
                    _namesFromA.Add(clipName);
                    break;
                }
                case "B":
                {
                    _namesFromB.Add(clipName);
                    break;
                }
                case "C":
                {
                    _namesFromC.Add(clipName);
                    break;
                }
                case "D":
                {
                    _namesFromD.Add(clipName);
                    break;
                }
                case "E":
                {
                    _namesFromE.Add(clipName);
                    break;
                }
                case "F":
                {
                    _namesFromF.Add(clipName);
                    break;
                }
                case "G":
                {
                    _namesFromG.Add(clipName);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Gives each EnemyAnimStateController the exit callback only if it has none, so repeated
    /// battle starts do not stack callbacks.
    /// </summary>
    private void AddStateExitLister()
    {
        _enemyAnimStateCtrl = _animator.GetBehaviours<EnemyAnimStateController>();
        for (int i = 0; i < _enemyAnimStateCtrl.Length; i++)
        {
            if (!_enemyAnimStateCtrl[i].IsExistOnStateExitListener())
            {
                _enemyAnimStateCtrl[i].SetStateExitEvent(SetNextAnimTrigger);
            }
        }
    }

    /// <summary>
    /// The current clip's fourth character picks a group, a random name from that group is drawn,
    /// and characters 3 to 6 of that name become the trigger. This requires a current or fallback
    /// clip whose fourth character is A to G, and names of at least seven characters.
    /// </summary>
    private void SetNextAnimTrigger()
    {
        string currentClipName = "";
        if (_animator.GetCurrentAnimatorClipInfo(0).Length >= 1)
        {
            currentClipName = _animator.GetCurrentAnimatorClipInfo(0)[0].clip.name;
        }
        else 
        {
            currentClipName = _currentClipName;
        }
        string currentClipNameAlphabet = currentClipName.Substring(3, 1);
        int randomIndex = 0;
        string nextClipName = "";

        switch (currentClipNameAlphabet)
        {
            case "A":
            {
                randomIndex = UnityEngine.Random.Range(0, _namesFromA.Count);
                nextClipName = _namesFromA[randomIndex];
                break;
            }
            case "B":
            {
                randomIndex = UnityEngine.Random.Range(0, _namesFromB.Count);
                nextClipName = _namesFromB[randomIndex];
                break;
            }
            case "C":
            {
                randomIndex = UnityEngine.Random.Range(0, _namesFromC.Count);
                nextClipName = _namesFromC[randomIndex];
                break;
            }
            case "D":
            {
                randomIndex = UnityEngine.Random.Range(0, _namesFromD.Count);
                nextClipName = _namesFromD[randomIndex];
                break;
            }
            case "E":
            {
                randomIndex = UnityEngine.Random.Range(0, _namesFromE.Count);
                nextClipName = _namesFromE[randomIndex];
                break;
            }
            case "F":
            {
                randomIndex = UnityEngine.Random.Range(0, _namesFromF.Count);
                nextClipName = _namesFromF[randomIndex];
                break;
            }
            case "G":
            {
                randomIndex = UnityEngine.Random.Range(0, _namesFromG.Count);
                nextClipName = _namesFromG[randomIndex];
                break;
            }
        }
        if (_currentTriggerName != "")
        {
            _animator.ResetTrigger(_currentTriggerName);
        }
        _currentTriggerName = nextClipName.Substring(3, 4);
        _animator.SetTrigger(_currentTriggerName); 
    }

    /// <summary>
    /// Starts DelaySetNextAnimCoroutine, which sets the next chain trigger after a delay.
    /// </summary>
    private void DelaySetNextAnim()
    {
        StartCoroutine(DelaySetNextAnimCoroutine());
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so the one-second delay stretches during slow motion.
    /// </summary>
    private IEnumerator DelaySetNextAnimCoroutine()
    {
        yield return new WaitForSeconds(1f);
        SetNextAnimTrigger();
    }

    /// <summary>
    /// Picks one of the seven groups uniformly, then a random clip in it, and jumps straight to it
    /// with a zero crossfade, using the clip name as the state name. The name is stored so
    /// SetNextAnimTrigger can continue the chain from it.
    /// </summary>
    private void ChangeAnimQuickly()
    {
        int randomIndex = UnityEngine.Random.Range(0, 7);
        int randomIndex2 = 0;
        string clipName = "";
        switch (randomIndex)
        {
            case 0: 
            {
                randomIndex2 = UnityEngine.Random.Range(0, _namesFromA.Count);
                clipName = _namesFromA[randomIndex2];
                break;
            }
            case 1:
            {
                randomIndex2 = UnityEngine.Random.Range(0, _namesFromB.Count);
                clipName = _namesFromB[randomIndex2];
                break;
            }
            case 2:
            {
                randomIndex2 = UnityEngine.Random.Range(0, _namesFromC.Count);
                clipName = _namesFromC[randomIndex2];
                break;
            }                            
            case 3:
            {
                randomIndex2 = UnityEngine.Random.Range(0, _namesFromD.Count);
                clipName = _namesFromD[randomIndex2];
                break;
            }
            case 4:
            {
                randomIndex2 = UnityEngine.Random.Range(0, _namesFromE.Count);
                clipName = _namesFromE[randomIndex2];
                break;
            }
            case 5:
            {
                randomIndex2 = UnityEngine.Random.Range(0, _namesFromF.Count);
                clipName = _namesFromF[randomIndex2];
                break;
            }
            case 6:
            {
                randomIndex2 = UnityEngine.Random.Range(0, _namesFromG.Count);
                clipName = _namesFromG[randomIndex2];
                break;
            }
        }
        _currentClipName = clipName;
        
        _animator.CrossFadeInFixedTime(_currentClipName, 0f);
    }

    /// <summary>
    /// All timers start from the same moment. With Update's 0.5 and 2.5, the blink fires at 0.5 s,
    /// the OnManaExplosion event at 2.2 s and the explosion at 2.5 s. OnDisappearFlag schedules the
    /// fades right away.
    /// </summary>
    private void PlayDeathVFX(float blinkDelay, float explosionDelay)
    {   
        _blinkCoroutine = StartCoroutine(SendBlinkEvent(blinkDelay));
        _explosionCoroutine = StartCoroutine(ExplosionCoroutine(explosionDelay));
        StartCoroutine(DelayCoroutine(explosionDelay - 0.3f, () => {_medusaVFX.SendEvent("OnManaExplosion");}));
        OnDisappearFlag();
    }

    /// <summary>
    /// Skills 0, 1 and 2 select the fire, lightning and wind gradients. Any other value keeps a
    /// fresh default Gradient.
    /// </summary>
    private IEnumerator SendBlinkEvent(float delaySeconds)
    {
        yield return new WaitForSeconds(delaySeconds);
        Gradient currentGradientUsage = new Gradient();
        switch (_skillSelectManager.SelectedSkillNum)
        {
            case 0:
            {
                currentGradientUsage = _fireGradient;
                break;
            }
            case 1:
            {
                currentGradientUsage = _lightningGradient;
                break;
            }
            case 2:
            {
                currentGradientUsage = _windGradient;
                break;
            }
        }
        _medusaVFX.SetGradient("BlinkGradient", currentGradientUsage);
        _medusaVFX.SendEvent("PlayBlink");
    }

    /// <summary>
    /// Before waiting, this schedules AddVelocity at delaySeconds - 0.5 and the explosion sound at
    /// delaySeconds - 0.75, which are 2.0 and 1.75 for a 2.5 s delay. After the wait it hides the
    /// renderers, shakes the camera and sets the burst values.
    /// </summary>
    private IEnumerator ExplosionCoroutine(float delaySeconds)
    {
        _medusaVFXPC.ChangeParam(
            "AddVelocity", 
            delaySeconds - 0.5f, 
            _deathAddVelocity, 
            _deathAddVelocity, 
            0, 
            -1, 
            false);
        _soundController.PlayEnemyExplosionSound(delaySeconds - 0.75f, 1f);
        yield return new WaitForSeconds(delaySeconds);
        for (int i = 0; i < _enemyMRs.Length; i++)
        {
            _enemyMRs[i].enabled = false;
        }
        _perlinNoiseShaker.StartShake(
            _shakeCameraDuration, 
            _cameraStartTime,
            _shakeCameraAmpPosX,
            _shakeCameraSpeedPosX,
            _shakeCameraAmpPosY,
            _shakeCameraSpeedPosY,
            _shakeCameraAmpPosZ,
            _shakeCameraSpeedPosZ,
            _shakeCameraAmpRotX,
            _shakeCameraSpeedRotX,
            _shakeCameraAmpRotY,
            _shakeCameraSpeedRotY,
            _shakeCameraAmpRotZ,
            _shakeCameraSpeedRotZ);
        _medusaVFX.SetFloat("Velocity", _deathVelocity);
        _medusaVFX.SetFloat("Intensity", _deathIntensity);
        _medusaVFX.SetFloat("Drag", _deathDrag);
        // High drag holds for only 0.1 s before it drops to 0.001.
        yield return new WaitForSeconds(0.1f);
        _medusaVFX.SetFloat("Drag", 0.001f);
    }

    /// <summary>
    /// Fades SnakeDisappearSize and BlackAlpha from their current values to 0. With the defaults,
    /// the snake fades after 8 s over 1 s, and the black fades after 8 s over 4 s.
    /// </summary>
    private void OnDisappearFlag()
    {
        float fromSnakeSize = _medusaVFX.GetFloat("SnakeDisappearSize");
        _medusaVFXPC.ChangeParam(
            "SnakeDisappearSize", 
            _disappearDelayOfSnake, 
            fromSnakeSize, 
            0f, 
            _disappearDurationOfSnake, 
            0, 
            false);

        float fromBlackAlpha = _medusaVFX.GetFloat("BlackAlpha");
        _medusaVFXPC.ChangeParam(
            "BlackAlpha", 
            _disappearDelayOfBlack, 
            fromBlackAlpha, 
            0f, 
            _disappearDurationOfBlack, 
            1, 
            false);
    }

    /// <summary>
    /// Runs in two phases. First the enemy rises 10 units along curve 1 while RotateBody turns it
    /// toward the player in parallel. Then it flies along an arc to a fixed point along curve 2,
    /// and the VFX is switched off at the end. Both phases step with scaled Time.deltaTime.
    /// </summary>
    private IEnumerator OnDetectionPlayer()
    {   
        float elapsedTime = 0f;
        var mainCameraContoller = Camera.main.GetComponent<MainCameraController>();
        mainCameraContoller.ResetRotation(0f, _upwardDurationOnDetection, 0);
        
        _medusaVFX.SendEvent("PlayExclamation");
        _detectionMeterController.ChangeMeterAlpha(1.4f, 0f, 0.6f, 1);
        
        Quaternion rot = Quaternion.LookRotation(_playerTr.position - _enemyTr.position);
        StartCoroutine(RotateBody(rot, _rotateDurationOnDetection, 0));

        Vector3 startPos = _enemyTr.position;
        Vector3 upperPos = _enemyTr.position + (Vector3.up * 10f);
        while (elapsedTime < _upwardDurationOnDetection)
        {
            float t = Mathf.Clamp01(elapsedTime / _upwardDurationOnDetection);
            t = _detectionPlayerCurves[1].Evaluate(t);
            Vector3 newPos = Vector3.Lerp(startPos, upperPos, t);
            _enemyTr.position = newPos;
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // After the loop, the position snaps to the curve's end value, because the last loop frame
        // stops short of t = 1.
        _enemyTr.position = Vector3.Lerp(startPos, upperPos, _detectionPlayerCurves[1].Evaluate(1f));
        elapsedTime = 0f;
        mainCameraContoller.AnimateOnDetection();
        float uiDuration = 0.1f;
        // Timed so the UI fade ends as the flight ends: with a 2 s flight it waits 1.9 s and fades
        // over 0.1 s.
        float uiDelay = _movementDurationOnDetection - uiDuration;
        _failedUIController.FadeOutOnDetection(uiDelay, uiDuration);
        
        _medusaVFX.SetFloat("Force", _vfxForceOnDetection);
        _medusaVFX.SetFloat("AddVelocity", _vfxAddVelocityOnDetection);

        Vector3 currentPos = _enemyTr.position;
        Vector3 targetPos = new Vector3(0.46f, 60.28f, 2.95f);
        // Slerping the start and target offsets from a centre placed below both makes the path bow
        // upward. Vector3.Slerp also blends the two lengths, so the ends meet exactly.
        Vector3 centerPos = Vector3.Lerp(currentPos, targetPos, _slerpCenterPosRatio);
        centerPos -= Vector3.up * _slerpCenterDistance;
        Vector3 tmpStart = currentPos - centerPos;
        Vector3 tmpTarget = targetPos - centerPos;
        while (elapsedTime < _movementDurationOnDetection)
        {
            float t = Mathf.Clamp01(elapsedTime / _movementDurationOnDetection);
            t = _detectionPlayerCurves[2].Evaluate(t);
            Vector3 slerpedPos = Vector3.Slerp(tmpStart, tmpTarget, t) + centerPos;
            _enemyTr.position = slerpedPos;
       
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The exact target is set after the loop, since the last loop frame stops short of it.
        _enemyTr.position = targetPos;
        _medusaVFX.SetFloat("Force", -0.05f);
        _medusaVFX.SetFloat("AddVelocity", 0f);
        
        _medusaVFX.enabled = false;
    }

    /// <summary>
    /// Eases the rotation with Quaternion.Lerp along the chosen curve, then sets the exact target
    /// so the end does not depend on frame timing.
    /// </summary>
    private IEnumerator RotateBody(Quaternion targetRot, float duration, int curveIndex)
    {
        float elapsedTime = 0f;
        Quaternion startRot = _enemyTr.rotation;
        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);
            t = _detectionPlayerCurves[curveIndex].Evaluate(t);
            Quaternion newRot = Quaternion.Lerp(startRot, targetRot, t);
            _enemyTr.rotation = newRot;
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        _enemyTr.rotation = targetRot;
    }

    /// <summary>
    /// Restarts the check, so only one loss-check loop runs at a time.
    /// </summary>
    public void StartVerifyPlayerLoss(float span)
    {
        if (_playerLossCoroutine != null)
        {
            StopCoroutine(_playerLossCoroutine);
            _playerLossCoroutine = null;
        }
        _playerLossCoroutine = StartCoroutine(VerifyPlayerLossCoroutine(span));
    }

    public void StopVerifyPlayerLoss()
    {
        if (_playerLossCoroutine != null)
        {
            StopCoroutine(_playerLossCoroutine);
            _playerLossCoroutine = null;
        }
    }

    /// <summary>
    /// Repeats every span seconds of scaled time while the phase is Battle. The player counts as
    /// lost if the camera is more than 80 degrees off the enemy's forward direction, or if the
    /// first raycast hit toward the camera is on the Ground or Forest layer. No hit counts as seen.
    /// The handle is cleared when the phase leaves Battle.
    /// </summary>
    private IEnumerator VerifyPlayerLossCoroutine(float span)
    {
        Transform cameraTr = Camera.main.gameObject.transform;
        while (_sceneController.CurrentGamePhase == SceneController.GamePhase.Battle)
        {
            // 振り向いたかどうか
            Vector3 cameraPos = cameraTr.position;
            Vector3 enemyForward = _enemyTr.forward;
            Vector3 fromEnemytoPlayer = cameraPos - _enemyTr.position;
            float angleBetween = Vector3.Angle(enemyForward, fromEnemytoPlayer);
            if (angleBetween > 80f)
            {
                _hasLostPlayer = true;
            }
            else
            {
                // 壁越しかどうか
                if (Physics.Raycast(new Ray(_enemyTr.position, fromEnemytoPlayer), out RaycastHit hit))
                {
                    if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Ground") 
                     || hit.collider.gameObject.layer == LayerMask.NameToLayer("Forest"))
                    {
                       _hasLostPlayer = true;
                    }
                    else
                    {
                        _hasLostPlayer = false;
                    }
                }
                else
                {
                    _hasLostPlayer = false;
                }
            }
            // The question icon shows the latest result every cycle.
            _detectionMeterController.SwitchQuestionIcon(_hasLostPlayer);
            yield return new WaitForSeconds(span);
        }
        _playerLossCoroutine = null;
    }

    public void SwitchIrisShaderForSlowMotion(bool isSlowMotion)
    {
        // Renderer.materials gives this renderer its own material instances, so the flag affects
        // only this enemy's second material on element 4.
        Material material = _enemyMRs[4].materials[1];
        material.SetInt("_IsSlowMotion", isSlowMotion ? 1 : 0);
    }

    /// <summary>
    /// Runs act after a delay in scaled time. A null act is skipped.
    /// </summary>
    private IEnumerator DelayCoroutine(float delaySeconds, Action act)
    {
        yield return new WaitForSeconds(delaySeconds);
        act?.Invoke();
    }

    /// <summary>
    /// Restores the flags, tracking times and VFX values, and stops the ramp, blink and explosion
    /// coroutines. It then starts animation in one of two ways depending on the phase it came from.
    /// Only the Y idle target is drawn again here.
    /// </summary>
    public void ResetAtBattlePhaseStart(SceneController.GamePhase fromPhase)
    {
        _bodyContainerTr.localRotation = Quaternion.identity;
        _eyeTargetAngleY = UnityEngine.Random.Range(_eyeRotMinAngleY, _eyeRotMaxAngleY);
        _eyeRotateTimeY = UnityEngine.Random.Range(_eyeRotMinTimeY, _eyeRotMaxTimeY);
        _normalizedEyeAngleY = Mathf.Repeat(_eyeTargetAngleY, 360f);
        _isTracking = false;
        _eyeballTrackingTime = _originalEyeballTrackingTime;
        _bodyTrackingTime = _originalBodyTrackingTime;
        _eyeballTrackingTimeForLightning = _originalEyeballTrackingTimeForLightning;
        _bodyTrackingTimeForLightning = _originalBodyTrackingTimeForLightning;    
        _hasStartedTrackingTimeChange = false;
        _animator.speed = 1f;
        _hasLostPlayer = false;
        _hasSetOnDetection = false;
        _hasPlayedDeathVFX = false;
        _medusaVFX.enabled = true;
        _previousPosition = Vector3.zero;

        ResetVelocitySamples();
        
        if (_changeTrackingTimeCoroutine != null)
        {
            StopCoroutine(_changeTrackingTimeCoroutine);
            _changeTrackingTimeCoroutine = null;
        }

        if (_blinkCoroutine != null)
        {
            StopCoroutine(_blinkCoroutine);
            _blinkCoroutine = null;
        }

        if (_explosionCoroutine != null)
        {
            StopCoroutine(_explosionCoroutine);
            _explosionCoroutine = null;
        }

        // VFXParamChangerの設定
        _medusaVFXPC.RemoveCoroutine("SnakeSize");
        _medusaVFXPC.RemoveCoroutine("Intensity");
        _medusaVFXPC.RemoveCoroutine("Drag");
        _medusaVFXPC.RemoveCoroutine("Velocity");
        _medusaVFXPC.RemoveCoroutine("Force");
        _medusaVFXPC.RemoveCoroutine("AddVelocity");
        _medusaVFXPC.RemoveCoroutine("SnakeDisappearSize");
        _medusaVFXPC.RemoveCoroutine("BlackAlpha");
        
        // These values are written after the changer coroutines are removed, so a pending fade
        // cannot overwrite them afterwards.
        _medusaVFX.SetFloat("SnakeSize", 2.5f);
        _medusaVFX.SetFloat("Intensity", 50f);
        _medusaVFX.SetFloat("Drag", 0f);
        _medusaVFX.SetFloat("Velocity", 0.5f);
        _medusaVFX.SetFloat("Force", -0.05f);
        _medusaVFX.SetFloat("AddVelocity", 0f);
        _medusaVFX.SetFloat("SnakeDisappearSize", 1f);
        _medusaVFX.SetFloat("BlackAlpha", 1f);

        // Coming from the prologue, this starts the chain with a random A-group trigger, attaches
        // the exit callbacks and schedules the next trigger after one second.
        if (fromPhase == SceneController.GamePhase.Prologue)
        {
            _enemyTr.position = _initialPos;
            _enemyTr.rotation = Quaternion.Euler(_initialRot);
            
            int randomIndex = UnityEngine.Random.Range(0, _namesFromA.Count);
            _currentTriggerName = _namesFromA[randomIndex].Substring(3, 4);
            _animator.SetTrigger(_currentTriggerName);
        
            AddStateExitLister();
            DelaySetNextAnim();
        }

        if (fromPhase != SceneController.GamePhase.Prologue)
        {
            // On other battle starts, Reinit restarts the effect, the Animator is re-enabled after
            // detection turned it off, and the pose jumps to a random clip.
            _medusaVFX.Reinit();
            _enemyTr.position = _initialPos;
            _enemyTr.rotation = Quaternion.Euler(_initialRot);
            _animator.enabled = true;
            ChangeAnimQuickly();
        }
        // The renderers come back after a death explosion hid them.
        for (int i = 0; i < _enemyMRs.Length; i++)
        {
            _enemyMRs[i].enabled = true;
        }
    }
}
