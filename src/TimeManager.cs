/*
 * Runs the game's slow motion: SlowDown drops Time.timeScale to _timeScale and switches shaders,
 * shot effects, post-processing, sound and screen overlays into slow-motion mode. Update then
 * counts unscaled seconds up to the selected skill's limit, calls SetNormalTime and plays a
 * motion-blur pulse. SetNormalTime undoes the per-call effects at once and restores the time scale
 * in a coroutine after an optional real-time delay. _setNormalTimeCoroutine marks a restore in
 * progress: SetNormalTime ignores calls while it is set, and SlowDown cancels it.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class TimeManager : MonoBehaviour
{
    #region SerializeField

    [SerializeField] private float _timeScale = 0.1f;
    [SerializeField] private float _slowMotionTime = 10f;
    [SerializeField] private float _slowMotionTimeForLightning = 6f;
    [SerializeField] private float _slowFlagDistance = 8f;

    [SerializeField] private float _chromaCenter;
    [SerializeField] private float _chromaAround = 0.6f;

    [Space]
    [SerializeField] private UnscaleShader _unscaleShader;

    [SerializeField] private SkillSelectManager _skillSelectManager;

    [SerializeField] private VFXFireShot _vfxFireShot;
    [SerializeField] private VFXLightningShot _vfxLightningShot;
    [SerializeField] private VFXWindShot _vfxWindShot;
    [SerializeField] private VFXEnemyHitController _vfxEnemyHitController;
    [SerializeField] private PostFXController _globalPostFXController;
    [SerializeField] private EnemyController _enemyController;
    [SerializeField] private SoundController _soundController;
    [SerializeField] private SkipSlowMotionBtnController _skipSlowMotionBtnController;
    [SerializeField] private GradientEffectController _gradientEffectController;
    [SerializeField] private SaturatedLineController _saturatedLineController;
    [SerializeField] private ArrowController _arrowController;
    
    [Space]
    [SerializeField] private TMP_Text _debugText;

    #endregion

    #region Private

    private float _elapsedSlowTime;
    private bool _isSlowDown;
    public float SlowFlagDistance => _slowFlagDistance;
    public float ElapsedSlowTime => _elapsedSlowTime;
    public bool IsSlowDown => _isSlowDown;

    private Coroutine _setNormalTimeCoroutine;
    
    #endregion

    // Start is called before the first frame update
    private void Start()
    {
        if (_debugText != null)
        {
            _debugText.SetText("");
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // SlowFlagで減速後、規定時間が経った場合はnormalスピードに戻す
        if (_isSlowDown)
        {
            // Unscaled time counts real seconds, so with _timeScale at 0.1 the 10-second fire
            // limit is only 1 second of game time.
            _elapsedSlowTime += Time.unscaledDeltaTime;
            // Skill 1 uses the shorter limit, and a skill number outside 0 to 2 throws while
            // slowed.
            var targetTime = _skillSelectManager.SelectedSkillNum switch
            {
                0 => _slowMotionTime,// fire
                1 => _slowMotionTimeForLightning,// lightning
                2 => _slowMotionTime,// wind
                _ => throw new System.ArgumentOutOfRangeException()
            };
            // Checking for a pending restore keeps the blur and sound calls from repeating every
            // frame while a delayed restore waits, since _isSlowDown stays true until that restore
            // runs.
            if (_elapsedSlowTime > targetTime && _setNormalTimeCoroutine == null)
            {
                // スロー終了
                SetNormalTime();
                _globalPostFXController.SetComponentActive<MotionBlur>(true);
                // The blur steps are chained through callbacks: the second SetFloatProperty starts
                // when the first completes, and the component is disabled only after the second
                // one.
                _globalPostFXController.SetFloatProperty<MotionBlur>(mb => mb.intensity, 1f, 0.05f, 0.0f, 0, false, () =>
                {
                    _globalPostFXController.SetFloatProperty<MotionBlur>(mb => mb.intensity, 0.0f, 1f, 0.0f, 0, false, () =>
                    {
                        // volumeのcomponent自体をノーマル設定にしておく
                        _globalPostFXController.SetComponentActive<MotionBlur>(false);
                    });
                });
                _globalPostFXController.SetChromaticAberration(0f, 0.2f, 0f, 0f);
                _globalPostFXController.SetComponentActive<DepthOfField>(false);
                _soundController.FadeOutCurrentSound(1f, 0f);
            }
        }
    }
    
    /// <summary>
    /// c2より呼ばれる
    /// </summary>
    public void SlowDown()
    {
        // SetNormalTime()が実行中の場合は止める
        if (_setNormalTimeCoroutine != null)
        {
            StopCoroutine(_setNormalTimeCoroutine);
            _setNormalTimeCoroutine = null;
        }
        
        // Elapsed time is reset here, so a repeated SlowDown restarts the full time limit.
        _elapsedSlowTime = 0f;
        Time.timeScale = _timeScale;
        _isSlowDown = true;

        _unscaleShader.StartSlowMotion();
        _enemyController.SwitchIrisShaderForSlowMotion(true);
        
        // Only the selected skill's shot effect is switched, and numbers other than 0 to 2 switch
        // none of them.
        switch (_skillSelectManager.SelectedSkillNum)
        {
            case 0: // fire
                _vfxFireShot.SetSlowRate();
                break;
            case 1: // lightning
                _vfxLightningShot.SetSlowRate();
                break;
            case 2: // wind
                _vfxWindShot.SetSlowRate();
                break;
        }

        if (_skillSelectManager.SelectedSkillNum == 0) // fire
        {
            _vfxFireShot.SwitchAlphaForSlowMotion(true);
        }

        _globalPostFXController.SetComponentActive<ChromaticAberration>(true);
        _globalPostFXController.SetChromaticAberration(_chromaCenter, _chromaAround, 0f, 0f);
        _globalPostFXController.SetComponentActive<DepthOfField>(true);
        _soundController.FadeOutCurrentSound(0.25f, 0.1f);

        _gradientEffectController.ShowGradient(0f, 0.3f);
        
        _saturatedLineController.SetEffectEnabled(false);
    }

    /// <summary>
    /// c2により呼ばれる
    /// </summary>
    public void SetNormalTime(float delaySeconds = 0f, bool calledFromReset = false)
    {
        // A pending restore takes precedence: later calls, with their delay and reset flag, are
        // dropped while _setNormalTimeCoroutine is set.
        if (_setNormalTimeCoroutine != null)
        {
            return;
        }
        
        _vfxEnemyHitController.Stop();
        _skipSlowMotionBtnController.HideBtn();

        if (_skillSelectManager.SelectedSkillNum == 0) // fire
        {
            _vfxFireShot.SwitchAlphaForSlowMotion(false);
        }
        
        // 非stage1事前処理対象
        if (!calledFromReset)
        {
            // Calls from ResetAtBattlePhaseStart skip these overlay changes and leave the gradient
            // and saturated lines as they are.
            _gradientEffectController.HideGradient();

            // resultボードが表示された場合は表示しない
            if (!_arrowController.HasCalledOnEnemyHit)
            {
                _saturatedLineController.SetEffectEnabled(true);
            }
        }

        // The effects above change at once, even when delaySeconds holds back the time-scale
        // restore.
        _setNormalTimeCoroutine = StartCoroutine(SetNormalTimeCoroutine(delaySeconds));
    }

    /// <summary>
    /// The delay uses WaitForSecondsRealtime because Time.timeScale is still slowed at this point;
    /// a scaled 1-second wait at 0.1 would take 10 real seconds.
    /// </summary>
    private IEnumerator SetNormalTimeCoroutine(float delaySeconds)
    {
        // 元の追加演出
        if (delaySeconds > 0f)
        {
            // 矢印表示待つ
            yield return new WaitForSecondsRealtime(delaySeconds);
        }

        // 以下、元setnormaltime
        Time.timeScale = 1f;
        _elapsedSlowTime = 0f;
        _isSlowDown = false;

        // The handle is cleared before the remaining calls, so SetNormalTime accepts new calls
        // from here on.
        _setNormalTimeCoroutine = null;
        
        _unscaleShader.StopSlowMotion();
        _enemyController.SwitchIrisShaderForSlowMotion(false);
        switch (_skillSelectManager.SelectedSkillNum)
        {
            case 0: // fire
                _vfxFireShot.SetNormalRate();
                break;
            case 1: // lightning
                _vfxLightningShot.SetNormalRate();
                break;
            case 2: // wind
                _vfxWindShot.SetNormalRate();
                break;
        }
    }

    public void ResetAtBattlePhaseStart(SceneController.GamePhase fromPhase)
    {
        // Restores normal time at once, with no delay and without touching the gradient or
        // saturated lines.
        SetNormalTime(0f, true);
    }
}
