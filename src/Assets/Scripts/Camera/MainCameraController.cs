/*
 * Drives the main camera through the title pose, the prologue animation, the battle swing and a
 * slow move after the arrow hit count is done. Update acts only in the Battle phase and only until
 * detection is flagged, rotating the camera with two sine waves around a base rotation that
 * ResetSwing captures; ChangeSwingLv tweens how fast those waves advance. Position, rotation and
 * swing speed are each changed by one coroutine at a time, and its handle is stopped before a new
 * one starts. ChangePosWithSlerp and ChangeTransformPosition share the same position handle, so
 * either one cancels the other. ResetAtBattlePhaseStart stops all three tweens and restores the
 * battle pose, FOV and flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Splines;
using System.Linq;
using UnityEngine.SceneManagement;
using Unity.VisualScripting;

public class MainCameraController : MonoBehaviour
{
    /// <summary>
    /// Battle pose values set in Awake; ResetRotation tweens back to this rotation.
    /// </summary>
    public Vector3 InitialPosGamePhase{get => _initialPosGamePhase;}
    public Vector3 InitialRotGamePhase{get => _initialRotGamePhase;}

    /// <summary>
    /// Set from outside. While true, Update skips the regular battle swing, but the swing after a
    /// completed hit count still runs.
    /// </summary>
    public bool HasPaused{set => _hasPaused = value;}

    /// <summary>
    /// Each axis swings with frequency period / time. With the defaults, X completes one cycle
    /// every 20 s of swing time (0.05 Hz) at 0.4 degrees, and Y every 8 s (0.125 Hz) at 0.6
    /// degrees.
    /// </summary>
    [SerializeField] private float _sinTimeX = 20f;
    [SerializeField] private float _sinPeriodX = 1f;
    [SerializeField] private float _sinAmplitudeX = 0.4f;
    [SerializeField] private float _sinTimeY = 8f;
    [SerializeField] private float _sinPeriodY = 1f;
    [SerializeField] private float _sinAmplitudeY = 0.6f;

    /// <summary>
    /// Target of the slow move that starts once the hit-count camera time has passed; it is reached
    /// after _movePosDurationOnSuccess seconds of unscaled time.
    /// </summary>
    [Space][SerializeField] private Vector3 _successPos = new Vector3(-0.05f, 59.68f, -1f);
    [SerializeField] private float _movePosDurationOnSuccess = 25f;

    /// <summary>
    /// Easing for swing-speed tweens. _curves is indexed by the curveIndex parameters of the
    /// position and rotation tweens, where a negative or out-of-range index means linear.
    /// </summary>
    [Space][SerializeField] private AnimationCurve _changeSwingLvCurve = AnimationCurve.EaseInOut(0,0,1,1);
    [SerializeField] private List<AnimationCurve> _curves = new List<AnimationCurve>(){
        AnimationCurve.EaseInOut(0,0,1,1)
    };
    [SerializeField] private AnimationClip _cameraPrologueAnim;


    [SerializeField] private DrawBowController _drawBowController;
    [SerializeField] private ArrowController _arrowController;
    [SerializeField] private ArrowHitController _arrowHitController;
    [SerializeField] private SceneController _sceneController;
    [SerializeField] private TimeManager _timeManager;
    [SerializeField] private Transform _arrowTr;
    [SerializeField] private Transform _enemyTr;
    [SerializeField] private Transform _arrowStartObjTr;
    [SerializeField] private SplineContainer _splineContainer;
    [SerializeField] private Animator _enemyAnimator;
    [SerializeField] private SkipBtnController _skipBtnController;
    [SerializeField] private Image _castleNameImage;
    [SerializeField] private SoundController _soundController;
    [SerializeField] private SwirlController _swirlController;
    [SerializeField] private FogDensityTweener _fogDensityTweener;
    [SerializeField] private TextController _prologueTextController; // prologueOpeningmessageの参照
    [SerializeField] private DetectionMeterController _detectionMeterController;
    [SerializeField] private ElfAnimationTimingAdjuster _elfAnimationTimingAdjuster;

    private Transform _transform;

    private Vector3 _initialPosGamePhase;
    private Vector3 _initialRotGamePhase;
    private float _initialFOVGamePhase;

    /// <summary>
    /// One-shot guard for the success setup in Update; together with _hasMovedPostionOnSuccess it
    /// is cleared by ResetAtBattlePhaseStart.
    /// </summary>
    private bool _isInitializeSuccessPosition;

    private float _frequensyX;
    private float _frequensyY;
    /// <summary>
    /// _sinSmoothTime ramps from 0 to 1 to fade the swing amplitude in after a reset.
    /// _swingTimeSpeed scales how fast _elapsedSwingTime advances, so 0 freezes the swing phase and
    /// 0.5 halves its frequency.
    /// </summary>
    private float _sinSmoothTime;
    private float _elapsedSwingTime;
    private float _swingTimeSpeed;

    private Animator _mainCameraAnimator;
    private Camera _mainCamera;

    /// <summary>
    /// Base rotation that the sine offsets are added to, captured by ResetSwing.
    /// </summary>
    private Vector3 _sinWaveStartRot;
    private float _currentSmoothVel = 0f;
    private PerlinNoiseShaker _perlinNoiseShaker;

    private Coroutine _positionCoroutine; // MainCamera GameObjectの座標を変更するCoroutine
    private Coroutine _rotationCoroutine;
    private Coroutine _swingLvCoroutine;

    private bool _hasPaused;
    private bool _hasMovedPostionOnSuccess;
    private NormalDissolveChanger _castleNameDissolveChanger;

	private AnimationCurve _easeInOutCurve = AnimationCurve.EaseInOut(0,0,1,1);

    private void Awake()
    {
        _transform = gameObject.transform;
        _sinSmoothTime = 0f;
        _elapsedSwingTime = 0f;
        _swingTimeSpeed = 1f;

        _mainCameraAnimator = GetComponent<Animator>();
        // Kept off so the Animator does not override the transform until PlayPrologue or
        // AnimateOnDetection enables it.
        _mainCameraAnimator.enabled = false;
        _isInitializeSuccessPosition = false;
        _mainCamera = Camera.main;
        _perlinNoiseShaker = GetComponent<PerlinNoiseShaker>();
        _hasPaused = false;

        _frequensyX = _sinPeriodX / _sinTimeX;
        _frequensyY = _sinPeriodY / _sinTimeY;

        // === initialize GamePhase and PrologueParam ===
        _initialPosGamePhase   = new Vector3(-0.09f, 59.8f, -1f);
        _initialRotGamePhase   = new Vector3(3f, 5.79f, 0);
        _initialFOVGamePhase   = 60;

        // Uses _transform and _mainCamera, so it must come after they are assigned above.
        SetupForTitle();
    }

    private void Start()
    {
        // The castle name stays hidden until ShowCastleName enables the image; its dissolve amount
        // is set here before that first reveal.
        _castleNameImage.enabled = false;
        _castleNameDissolveChanger = _castleNameImage.GetComponent<NormalDissolveChanger>();
        _castleNameDissolveChanger.ChangeDissolveAmount(0, 1);
    }

    void Update()
    {
        // Once detection is flagged, Update no longer moves the camera.
        if (_detectionMeterController.HasDetected){
            return;
        }
        SceneController.GamePhase phase = _sceneController.CurrentGamePhase;
        // The range check admits only the Battle phase.
        if ((SceneController.GamePhase.Battle <= phase && phase <= SceneController.GamePhase.Battle))
        {
            if (_arrowHitController.IsHitCountDone)
            {
                // Runs once per battle. It detaches the camera from any parent so world
                // coordinates apply, snaps to a fixed pose, restarts the swing around that
                // rotation with speed 0, then ramps the speed to level -1 (0.5) over the success
                // move duration.
                if (!_isInitializeSuccessPosition)
                {
                    // 矢が必中した時の座標に移動させる
                    if (_transform.parent != null)
                    {
                        _transform.parent = null;
                    }
                    
                    Vector3 posAtHitArrow = new Vector3(-0.05f, 59.73f, -1f);
                    _transform.position = posAtHitArrow;
                    _transform.eulerAngles = _initialRotGamePhase;
                    _mainCamera.fieldOfView = _initialFOVGamePhase;
                    ResetSwing();
                    _swingTimeSpeed = 0f;
                    
                    ChangeSwingLv(-1, _movePosDurationOnSuccess);

                    _isInitializeSuccessPosition = true;
                }
                // カメラを徐々に移動させる
                if (_perlinNoiseShaker.HasCountedCameraTime)
                {
                    RotateWithSinWave();
                    if (!_hasMovedPostionOnSuccess)
                    {
                        _hasMovedPostionOnSuccess = true;
                        ChangeTransformPosition(0f, _successPos, _movePosDurationOnSuccess);
                    }
                } // else は当たりカウント中
            }
            // Regular battle swing, skipped after the bow's ray is shot or while paused.
            if (!_drawBowController.HasShotRay && !_hasPaused)
            {
                RotateWithSinWave();
            }
        }
    }

    /**
    * @brief Optionalまでの間に行う
    */
    private void SetupForTitle()
    {
        //強制的な遷移の影響を受けないための初期配置
        _transform.position = new Vector3(-0.145f, 59.47f, -1.36f);
        _transform.eulerAngles = Vector3.zero;
        _mainCamera.fieldOfView = 22.1f;

        SetPlayerLayerVisibility(false);
    }


    /// <summary>
    /// Sets or clears bit 7 of the culling mask, so objects on layer 7 are drawn or not.
    /// </summary>
    public void SetPlayerLayerVisibility(bool isVisible){
        if (isVisible){
            _mainCamera.cullingMask |= (1 << 7);
        }else{
            _mainCamera.cullingMask &= ~(1 << 7);
        }
    }

    /// <summary>
    /// StarterAssetsのアニメーターからトリガーが入る前提
    /// </summary>
    public IEnumerator PlayPrologue(){
        // Enables the Animator and restarts the prologue state from normalized time 0.
        _mainCameraAnimator.enabled = true;
        _mainCameraAnimator.Play("MainCameraOnPrologue", 0, 0);
        // Waits until the state reaches normalized time 1 or the phase leaves Prologue. The change
        // to Battle is made only if the phase is still Prologue, so a change made elsewhere is not
        // repeated.
        while(_mainCameraAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f){
            if (_sceneController.CurrentGamePhase != SceneController.GamePhase.Prologue){
                break;
            }
            yield return null;
        }
        if (_sceneController.CurrentGamePhase == SceneController.GamePhase.Prologue){
            _sceneController.ChangeGamePhase(SceneController.GamePhase.Battle);
        }
	}
    
    private void RotateWithSinWave(){
        // Offset = sin(2π·f·t)·amplitude·ramp. For example, X at t = 5 s with f = 0.05 gives
        // sin(π/2) = 1, so 0.4 degrees is added to the base X once the ramp is 1. Z keeps its
        // current value.
        _elapsedSwingTime += Time.deltaTime * _swingTimeSpeed;
        if (_sinSmoothTime < 1){
            // SmoothDamp with a smooth time of 1 s eases the ramp toward 1. It is snapped to 1
            // above 0.99 so this branch stops running until the next ResetSwing.
            _sinSmoothTime = Mathf.SmoothDamp(_sinSmoothTime, 1f, ref _currentSmoothVel, 1f);
            _sinSmoothTime = _sinSmoothTime > 0.99f ? 1: _sinSmoothTime;
        }
        float sinAmpX = Mathf.Sin(2*Mathf.PI*_frequensyX*_elapsedSwingTime)*_sinAmplitudeX * _sinSmoothTime;
        float newEulerX = _sinWaveStartRot.x + sinAmpX;
        float sinAmpY = Mathf.Sin(2*Mathf.PI*_frequensyY*_elapsedSwingTime)*_sinAmplitudeY * _sinSmoothTime;
        float newEulerY = _sinWaveStartRot.y + sinAmpY;
        _transform.rotation = Quaternion.Euler(newEulerX, newEulerY, _transform.rotation.eulerAngles.z);
    }

    /// <summary>
    /// 揺れを徐々に大きくさせる用のsmooth変数もリセットさせる
    /// </summary>
    public void ResetSwing()
    {
        _elapsedSwingTime = 0;
        _sinSmoothTime = 0f;
        _currentSmoothVel = 0f;
        // The current rotation becomes the swing center, so the camera's base rotation must be set
        // before this is called.
        _sinWaveStartRot = _transform.eulerAngles;
        _swingTimeSpeed = 1f;
    }

    /// <summary>
    /// カメラの揺れを変化させる
    /// </summary>
    /// <param name="targetLv">-1で当たった瞬間の揺れと倍率</param>
    public void ChangeSwingLv(int targetLv, float duration = 2f){
        // The coroutine starts from the current _swingTimeSpeed, so a new request takes over
        // smoothly from a half-finished one.
        if (_swingLvCoroutine != null){
            StopCoroutine(_swingLvCoroutine);
        }
        _swingLvCoroutine = StartCoroutine(ChangeSwingLvCoroutine(targetLv, duration));
    }

    private IEnumerator ChangeSwingLvCoroutine(int targetLv, float duration)
    {
        float elapsedTime = 0f;
        float startValue = _swingTimeSpeed;
        float delay = 0f;
        // Levels map to swing speeds as follows: -1 gives 0.5, 0 gives 1, 1 gives 0.6, and 2 gives
        // 0, which freezes the swing. Any other level throws ArgumentOutOfRangeException.
        float targetValue = targetLv switch
        {
            -1 => 0.5f,
            0 => 1,
            1 => 0.6f,
            2 => 0f,
            _ => throw new System.ArgumentOutOfRangeException()
        };
        if (delay > 0){
            yield return new WaitForSeconds(delay);
        }
        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);
            t = _changeSwingLvCurve.Evaluate(t);
            _swingTimeSpeed = Mathf.Lerp(startValue, targetValue, t);

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Writes the exact target, since the loop may stop before t reaches 1.
        _swingTimeSpeed = targetValue;
        _swingLvCoroutine = null;
    }


    private void HidePrologueUI()
    {
        _skipBtnController.OutPrologue();
    }

    /// <summary>
    /// 座標変更
    /// </summary>
    /// <param name="targetPos"> 移動先の座標</param>
    /// <param name="centerPos">中心座標</param>
    public void ChangePosWithSlerp(float delaySeconds, Vector3 targetPos, Vector3 centerPos, float duration, int curveIndex = -1)
    {
        if (_positionCoroutine != null)
        {
            StopCoroutine(_positionCoroutine);
        }
        // When both delay and duration are zero, the position is set at once; otherwise the
        // coroutine handles the delay and the motion.
        if (delaySeconds == 0 && duration == 0){
            _transform.position = targetPos;
            _positionCoroutine = null;
            return;
        }
        _positionCoroutine = StartCoroutine(ChangePosWithSlerpCoroutine(delaySeconds, targetPos, centerPos, duration, curveIndex));
    }

    private IEnumerator ChangePosWithSlerpCoroutine(float delaySeconds, Vector3 targetPos, Vector3 centerPos, float duration, int curveIndex = -1)
    {
        if (delaySeconds > 0){
            yield return new WaitForSeconds(delaySeconds);
        }
        float elapsedTime = 0f;
        bool canUseCurve = true;
        Vector3 startPos = _transform.position;
        // Using offsets from centerPos makes the slerp move along an arc around that point,
        // interpolating both direction and distance. For example, offsets (1,0,0) and (0,0,1) give
        // about (0.707,0,0.707) at t 0.5, a point on the arc rather than the straight-line
        // (0.5,0,0.5).
        startPos = startPos - centerPos;
        targetPos = targetPos - centerPos;
        if (curveIndex < 0){
            canUseCurve = false;
        }else if (curveIndex >= _curves.Count){
            canUseCurve = false;
        }

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);
            if (canUseCurve){
                t = _curves[curveIndex].Evaluate(t);
            }
            // Unclamped, so curve values outside 0–1 carry the point past either end of the arc.
            Vector3 newPos = Vector3.SlerpUnclamped(startPos, targetPos, t);
            newPos = newPos + centerPos;
            _transform.position = newPos;
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        targetPos = targetPos + centerPos;
        _transform.position = targetPos;
        _positionCoroutine = null;
    }

    public void ChangeRotation(float delaySeconds, Vector3 targetRot, float duration, int curveIndex = -1){
        if (_rotationCoroutine != null){
            StopCoroutine(_rotationCoroutine);
        }
        // Works on localRotation, so while the camera has a parent the target is relative to that
        // parent.
        if (delaySeconds == 0 && duration == 0){
            Quaternion newRotation = Quaternion.Euler(targetRot);
            _transform.localRotation = newRotation;
            _rotationCoroutine = null;
            return;
        }
        _rotationCoroutine = StartCoroutine(ChangeRotationCoroutine(delaySeconds, targetRot, duration, curveIndex));
    }

    private IEnumerator ChangeRotationCoroutine(float delaySeconds, Vector3 targetRot, float duration, int curveIndex = -1){
        if (delaySeconds > 0){
            yield return new WaitForSeconds(delaySeconds);
        }
        float elapsedTime = 0f;
        bool canUseCurve = true;
        if (curveIndex < 0){
            canUseCurve = false;
        }else if (curveIndex >= _curves.Count){
            canUseCurve = false;
        }
        Quaternion startRot = _transform.localRotation;
        Quaternion targetRotQuaternion = Quaternion.Euler(targetRot);

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);
            if (canUseCurve){
                t = _curves[curveIndex].Evaluate(t);
            }
            // Quaternion.Lerp clamps t, so curve values outside 0–1 are cut off here, unlike in
            // the position slerp.
            Quaternion newRot = Quaternion.Lerp(startRot, targetRotQuaternion, t);
            _transform.localRotation = newRot;

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        _transform.localRotation = targetRotQuaternion;
        _rotationCoroutine = null;
    }

    /// <summary>
    /// 強い敵との戦闘開始時は自機キャラ配下が前提
    /// </summary>
    public void ResetRotation(float delaySeconds, float duration, int curveIndex){
        // Returns to the battle rotation set in Awake. Because it is a local rotation, the result
        // depends on the current parent.
        ChangeRotation(delaySeconds, InitialRotGamePhase, duration, curveIndex);
    }

    public void AnimateOnDetection(){
        // Enabling the Animator hands the transform to the detection clip, played from its start.
        _mainCameraAnimator.enabled = true;
        _mainCameraAnimator.Play("MainCameraOnDetection", 0, 0);
    }

    /// <summary>
    /// for Timeline control
    /// </summary>
    private void PlayPrologueWindBGM(){
        _soundController.PlayPrologueWindBGM();
    }

    /// <summary>
    /// for Timeline control
    /// </summary>
    private void PlayPrologueForestBGM(){
        _soundController.PlayPrologueForestBGM();
    }

    /// <summary>
    /// for Timeline Control.
    /// </summary>
    private void ShowCastleName(){
        // The image is enabled before the dissolve tween so it is visible while the tween runs.
        _castleNameImage.enabled = true;
        _castleNameDissolveChanger.ChangeDissolveAmount(0, 0, 2, 0);
    }

    /// <summary>
    /// for Timeline Control.
    /// </summary>
    private void HideCastleName(){
        // The image is disabled only in the completion callback, after the hide tween ends.
        _castleNameDissolveChanger.ChangeDissolveAmount(0, 1, 2, 0, onComplete: ()=>{
            _castleNameImage.enabled = false;
        });
    }

    /// <summary>
    /// for Timeline Control.
    /// </summary>
    private void StopElfAnimation(){
        _elfAnimationTimingAdjuster.StopAnimator();
    }

    /// <summary>
    /// for Timeline Control.
    /// </summary>
    private void PlayElfAnimation(){
        _elfAnimationTimingAdjuster.PlayOnPrologue();
    }

    /// <summary>
    /// for Timeline Control
    /// </summary>
    private void ShowText(int index){
        _prologueTextController.SetAndShowText(index);
    }

    /// <summary>
    /// for Timeline Control
    /// </summary>
    private void HideText(){
        _prologueTextController.HideText();
    }

    /// <summary>
    /// for Timeline Control.
    /// </summary>
    private void ShowSwirl(){
        _swirlController.ShowSwirl();
    }

    /// <summary>
    /// for Timeline Control.
    /// </summary>
    private void HideSwirl(){
        _swirlController.HideSwirl();
    }

        /// <summary>
    /// for Timeline Control.
    /// </summary>

    private void HideFog(){
        _fogDensityTweener.HideFogOnPrologue();
    }

        /// <summary>
    /// for Timeline Control.
    /// </summary>
    private void ResetFog(){
        _fogDensityTweener.ShowFogOnPrologue();
    }

    /// <summary>
    /// for Timeline Control.
    /// </summary>
    private void SetEnemyPrologueAnim(){
        _enemyAnimator.SetTrigger("Prologue");
    }

    /// <summary>
    /// timeScaleの影響を受けずに座標を変更する
    /// </summary>
    private void ChangeTransformPosition(float delaySeconds, Vector3 targetPos, float duration)
    {
        // Shares _positionCoroutine with ChangePosWithSlerp, so a running slerp move is stopped
        // too.
        if (_positionCoroutine != null)
        {
            StopCoroutine(_positionCoroutine);
            _positionCoroutine = null;
        }
        if (delaySeconds == 0 && duration == 0){
            _transform.position = targetPos;
            return;
        }
        _positionCoroutine = StartCoroutine(ChangeTransformPositionCoroutine(delaySeconds, targetPos, duration));
    }

    private IEnumerator ChangeTransformPositionCoroutine(float delaySeconds, Vector3 targetPos, float duration)
    {
        if (delaySeconds > 0){
            // The realtime wait here and the unscaled delta below keep this move at the same pace
            // whatever Time.timeScale is, including 0.
            yield return new WaitForSecondsRealtime(delaySeconds);
        }
        float elapsedTime = 0f;
        Vector3 startPos = _transform.position;

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);
            // Always eases with the built-in ease-in-out curve rather than with _curves.
            t = _easeInOutCurve.Evaluate(t);
            Vector3 newPos = Vector3.Lerp(startPos, targetPos, t);
            _transform.position = newPos;

            elapsedTime += Time.unscaledDeltaTime;
            yield return null;
        }

        _transform.position = targetPos;
        _positionCoroutine = null;
    }

    public void ResetAtBattlePhaseStart()
    {
        // Every tween is stopped first so none of them writes to the transform after the reset.
        if (_positionCoroutine != null){
            StopCoroutine(_positionCoroutine);
            _positionCoroutine = null;
        }
        if (_rotationCoroutine != null){
            StopCoroutine(_rotationCoroutine);
            _rotationCoroutine = null;
        }
        if (_swingLvCoroutine != null){
            StopCoroutine(_swingLvCoroutine);
            _swingLvCoroutine = null;
        }
        // Unparenting and disabling the Animator come before the pose is written, so neither a
        // parent nor a clip moves the camera away from it.
        _transform.parent = null;
        _mainCameraAnimator.enabled = false;
        _transform.position = _initialPosGamePhase;
        _transform.rotation = Quaternion.Euler(_initialRotGamePhase);
        _mainCamera.fieldOfView = _initialFOVGamePhase;
        _isInitializeSuccessPosition = false;
        _hasPaused = false;
        _hasMovedPostionOnSuccess = false;
        // ResetSwing comes last so the swing centers on the battle rotation just set, with speed 1
        // and the amplitude ramp restarted.
        ResetSwing();
    }
}
