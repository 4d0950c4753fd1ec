/*
 * Drives the game through title, prologue, battle, success and failed phases by switching canvases
 * on and off and calling into many scene components. Awake adds every button's click handler in
 * code. Each handler schedules fades, sounds and effects, then asks for a phase change after a
 * delay. ChangeGamePhase keeps at most one pending transition and cancels any earlier one. The
 * transition records the phase it leaves, so the battle reset can tell which phase it started
 * from. Returning to the title runs the same reset pass and then reloads the active scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// ゲームシーンのフェーズを管理
/// ボタンのリスナーをインスペクターでなくここで一元管理
/// </summary>
public class SceneController : MonoBehaviour
{
    /// <summary>
    /// Listeners for these buttons are added in Awake; any listener also set in the Inspector would
    /// run as well.
    /// </summary>
    [Header("スクリプトを割り当てるButton")]
    [SerializeField] private Button _startButton;
    /// <summary>
    /// Several return-to-title buttons share one handler, and each click disables only the button
    /// that was pressed.
    /// </summary>
    [SerializeField] private Button[] _titleButtons;
    /// <summary>
    /// Handled like the title buttons, except that BGM and sounds are not stopped, and it is
    /// disabled through SetInteractable.
    /// </summary>
    [SerializeField] private HoldButton _yesTiltleButton;
    [SerializeField] private Button _skipButton;
    /// <summary>
    /// Continue buttons restart the battle without reloading the scene, and they are never disabled
    /// after a click.
    /// </summary>
    [SerializeField] private Button[] _continueButtons;

    /// <summary>
    /// The phase switch sets ten of these canvases; _titleCanvas, _titleCanvasSecond,
    /// _effectBelowUICanvas and _pointerEffectCanvas are set only in Awake, so this class leaves
    /// them enabled.
    /// </summary>
    [Header("オン・オフを切り替えるCanvas")]
    [SerializeField] private Canvas _titleCanvas;
    [SerializeField] private Canvas _titleCanvasSecond;
    [SerializeField] private Canvas _prologueCanvas;
    [SerializeField] private Canvas _mainCanvas;
    [SerializeField] private Canvas _scopeCanvas;
    [SerializeField] private Canvas _pauseCanvas;
    [SerializeField] private Canvas _pauseBGCanvas;
    [SerializeField] private Canvas _successCanvas;
    [SerializeField] private Canvas _faildCanvas;
    [SerializeField] private Canvas _noneEffectCanvas;
    [SerializeField] private Canvas _effectBelowUICanvas;
    [SerializeField] private Canvas _settingsCanvas;
    [SerializeField] private Canvas _rankingCanvas;
    [SerializeField] private Canvas _pointerEffectCanvas;

    /// <summary>
    /// Each component here gets its ResetAtBattlePhaseStart called from this class's reset pass;
    /// some of them also receive the phase being left.
    /// </summary>
    [Header("コンテニュー時にリセットするクラス")]
    [SerializeField] private PlayerLevelManager _playerLevelManager;
    [SerializeField] private TimeManager _timeManager;
    [SerializeField] private MainCameraController _mainCameraController;
    [SerializeField] private ScopeCameraController _scopeCameraController;
    [SerializeField] private DrawBowController _drawBowController;
    [SerializeField] private ArrowController _arrowController;
    [SerializeField] private ArrowCameraMover _arrowCameraMover;
    [SerializeField] private ArrowCourseCreator _arrowCourseCreator;
    [SerializeField] private ArrowHitController _arrowHitController;
    [SerializeField] private EnemyController _enemyController;
    [SerializeField] private PerlinNoiseShaker _perlinNoiseShaker;
    [SerializeField] private FrictionAuraController _frictionAuraController;
    [SerializeField] private VFXLightningShot _vfxLightningShot;
    [SerializeField] private VFXFireShot _vfxFireShot;
    [SerializeField] private VFXWindShot _vfxWindShot;
    [SerializeField] private SaturatedLineController _saturatedLineController;
    [SerializeField] private SkillSelectManager _skillSelectManager;
    [SerializeField] private SunburstController _sunburstController;
    [SerializeField] private SuccessUIController _successUIController;
    [SerializeField] private FailedUIController _failedUIController;
    [SerializeField] private VFXManaController _vfxManaController;
    [SerializeField] private VFXEnemyHitController _vfxEnemyHitController;
    [SerializeField] private PostFXController _globalPostFXController;
    [SerializeField] private PostFXController _uiPostFXController;
    [SerializeField] private GradientEffectController _gradientEffectController;
    [SerializeField] private LetterBoxController _letterBoxController;
    [SerializeField] private ManaMeterSetting _manaMeterSetting;
    [SerializeField] private DetectionMeterController _detectionMeterController;
    [SerializeField] private FogDensityTweener _fogDensityTweener;
    [SerializeField] private ElfContainerTransformAdjuster _elfContainerTransformAdjuster;
    [SerializeField] private ElfAnimationTimingAdjuster _elfAnimationTimingAdjuster;
    [SerializeField] private ElfIdleParameterController _elfIdleParameterController;
    [SerializeField] private ElfAimParameterController _elfAimParameterController;

    [Space]
    [SerializeField] private UnityEngine.UI.Image _scopeBGImage;

    [SerializeField] private FadeController _fadeController;
    [SerializeField] private FadeController _titleFadeController;
    [SerializeField] private UIBlurChanger _uiBlurChanger;
    [SerializeField] private ManaAuraPramChanger _manaAuraPC;
    [SerializeField] private MagicCircleController _magicCircleController;
    
    [SerializeField] private SkipBtnController _skipBtnController;
    [SerializeField] private TitlePhaseController _titlePhaseController;
    [SerializeField] private SwirlController _swirlController;
    [SerializeField] private SkyboxPropertyChanger _skyboxPropertyChanger;
    [SerializeField] private PlayerCameraController _playerCameraController;
    [SerializeField] private SoundController _soundController;
    
    /// <summary>
    /// The phase switch has a case for each of these five values.
    /// </summary>
    public enum GamePhase
    {
        Title,     // タイトル
        Prologue,  // プロローグ
        Battle,    // メインゲーム
        Success,   // ゲームクリア
        Failed     // ゲームオーバー
    }
    
    /// <summary>
    /// Deactivated in Start and activated again when the prologue phase begins.
    /// </summary>
    [Header("非表示にするオブジェクトリスト")]
    [SerializeField] private List<GameObject> _disableListAtStart = new List<GameObject>();

    /// <summary>
    /// Handle of the pending phase transition, used to cancel it when a newer request arrives.
    /// </summary>
    private Coroutine _changeGamePhaseCoroutine;
    /// <summary>
    /// Starts as Title, the enum's first value; the Title case is never run at startup because
    /// Awake sets the same canvas state.
    /// </summary>
    private GamePhase _currentGamePhase;
    public GamePhase CurrentGamePhase => _currentGamePhase;

    #region 初期設定
    
    /// <summary>
    /// Canvas states here match the Title case of the phase switch, so the scene opens in the title
    /// state without a transition.
    /// </summary>
    private void Awake()
    {
        _titleCanvas.enabled = true;
        _titleCanvasSecond.enabled = true;
        _prologueCanvas.enabled = false;
        _mainCanvas.enabled = false;
        _scopeCanvas.enabled = true;
        _pauseCanvas.enabled = false;
        _pauseBGCanvas.enabled = false;
        _successCanvas.enabled = false;
        _faildCanvas.enabled = false;
        _noneEffectCanvas.enabled = true;
        _effectBelowUICanvas.enabled = true;
        _settingsCanvas.enabled = true;
        _rankingCanvas.enabled = true;
        _pointerEffectCanvas.enabled = true;

        // Timeline after the click: the logo disappears at once, the title fade starts at 2.2 s,
        // the camera and effect changes happen at 3.6 s, and the prologue begins at 4 s.
        _startButton.onClick.AddListener(() =>
        {
            StartCoroutine(DelayCoroutine(2.2f, () =>
            {
                _titleFadeController.FadeInOut(0f, 1.3f, 0.6f, 1.9f);
            }));
            _titlePhaseController.DisappearLogo();
            _titlePhaseController.SetVolumesOnTitleExit(3.5f);
            _playerCameraController.DisableCamera(3.6f);
            
            // 全体カメラにプレイヤーレイヤーを映す
            StartCoroutine(DelayCoroutine(3.6f, () => _mainCameraController.SetPlayerLayerVisibility(true)));

            // マナ光を非アクティブ化
            StartCoroutine(DelayCoroutine(3.6f, () => _manaAuraPC.SetEnabled(false)));
            
            // 黄色魔法陣を拡大開始
            StartCoroutine(DelayCoroutine(3.6f, () => _magicCircleController.SetAnimator()));
            
            // DelayCoroutine waits in scaled time and this change waits in real time, so the 3.6 s
            // calls come before it only while Time.timeScale is above 0.9 (3.6 / 0.9 = 4).
            ChangeGamePhase(GamePhase.Prologue, 4f);
            
            // BGMを停止
            _soundController.StopAllBGM(4f);
            _soundController.PlayStartBtnSound();

            // Disabling the button stops a second click from starting the whole timeline again.
            _startButton.interactable = false;
        });
        // Skip jumps from the prologue to battle. The skybox exposure reset at 0.45 s lands just
        // before the phase change at 0.5 s.
        _skipButton.onClick.AddListener(() =>
        {
            _fadeController.FadeInOut(0f, 0.4f, 0.1f, 0.4f);
            _uiBlurChanger.FadeInOutBlurOnReset(0.5f, 0f, 0.8f, 0f, 1f);
            _elfAnimationTimingAdjuster.SkipPrologue(0.45f);
            StartCoroutine(DelayCoroutine(0.45f, () => _skyboxPropertyChanger.ResetExposure(0f)));
            // The phase being left is normally Prologue here, and the battle reset receives it as
            // fromPhase.
            ChangeGamePhase(GamePhase.Battle, 0.5f);
            _soundController.PlayBtnClickSound();
            _skipButton.interactable = false;
        });
        // A repeated click restarts the 0.4 s wait, because ChangeGamePhase stops the transition
        // that is still pending.
        for (int i = 0; i < _continueButtons.Length; i++)
        {
            _continueButtons[i].onClick.AddListener(() =>
            {
                float delaySeconds = 0.4f;
                _fadeController.FadeInOut(0f, 0.4f, 0f, 0.4f);
                _uiBlurChanger.FadeInOutBlurOnReset(0.4f, 0f, 0.8f, 0f, 1f);
                // The completion callback sets chromatic aberration back to zero over 1.4 s once
                // the first change finishes.
                _uiPostFXController.SetChromaticAberration(0.5f, 0.75f, 0f, 0f, 0f, 0.4f, -1, false, () => _uiPostFXController.SetChromaticAberration(0f, 0f, 0f, 0f, 1.4f, 0f, 0, false));
                ChangeGamePhase(GamePhase.Battle, delaySeconds);
                _soundController.PlayBtnClickSound();
            });
        }
        // Copying i into buttonIndex gives each lambda its own value. Capturing the shared loop
        // variable would leave it equal to _titleButtons.Length when clicked, which is out of
        // range.
        for (int i = 0; i < _titleButtons.Length; i++)
        {
            var buttonIndex = i;
            _titleButtons[i].onClick.AddListener(() =>
            {
                _fadeController.FadeInOut(0f, 1.5f, 1f, 0f);
                // The reload waits 2 s of real time, longer than the 1.5 s fade passed just above.
                LoadCurrentScene(2f);
                _soundController.PlayBtnClickSound();
                _soundController.StopAllBGM(1.5f);
                _soundController.StopAllSound(1.5f);

                _titleButtons[buttonIndex].interactable = false;
            });
        }
        
        _yesTiltleButton.onClick.AddListener(() =>
        {
            _fadeController.FadeInOut(0f, 1.5f, 1f, 0f);
            LoadCurrentScene(2f);
            _soundController.PlayBtnClickSound();

            _yesTiltleButton.SetInteractable(false);
        });
    }

    /// <summary>
    /// Start runs after Awake, so the objects listed here stay inactive until the prologue
    /// activates them again; a null entry would throw.
    /// </summary>
    private void Start()
    {
        foreach (var obj in _disableListAtStart) obj.SetActive(false);
        _scopeBGImage.gameObject.SetActive(true);
        _scopeBGImage.enabled = true;
    }
    
    #endregion

    /// <summary>
    /// 現在のゲームシーンを最初からやり直す
    /// </summary>
    /// <param name="delaySeconds"> 遅延時間 </param>
    private void LoadCurrentScene(float delaySeconds)
    {
        StartCoroutine(LoadCurrentSceneCoroutine(delaySeconds));
    }
    
    private IEnumerator LoadCurrentSceneCoroutine(float delaySeconds)
    {
        // Real time is used, so the reload still happens when Time.timeScale is 0, for example
        // while paused.
        if (delaySeconds > 0f) yield return new WaitForSecondsRealtime(delaySeconds);
        
        // Components are reset with the current phase before loading. LoadSceneAsync by name
        // replaces the active scene, and this controller with it.
        ResetAtBattlePhaseStart(_currentGamePhase);
        SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// ゲームのフェーズ（状態）を遷移させる
    /// </summary>
    /// <param name="targetPhase"> 目標のゲームフェーズ </param>
    /// <param name="delaySeconds"> 遅延時間 </param>
    public void ChangeGamePhase(GamePhase targetPhase, float delaySeconds = 0f)
    {
        // Only the latest request takes effect: asking for Battle in 0.5 s and then Failed in 0 s
        // applies Failed at once and drops Battle.
        if (_changeGamePhaseCoroutine != null) StopCoroutine(_changeGamePhaseCoroutine);
        _changeGamePhaseCoroutine = StartCoroutine(ChangeGamePhaseCroutine(targetPhase, delaySeconds));
    }

    /// <summary>
    /// 指定された秒数後に、CurrentGamePhaseを遷移させる
    /// </summary>
    /// <param name="targetPhase"> 目標のゲームフェーズ </param>
    /// <param name="delaySeconds"> 遅延時間 </param>
    /// <returns></returns>
    private IEnumerator ChangeGamePhaseCroutine(GamePhase targetPhase, float delaySeconds)
    {
        // With no wait, the whole transition runs inside StartCoroutine, before ChangeGamePhase
        // stores the handle.
        if (delaySeconds > 0f) yield return new WaitForSecondsRealtime(delaySeconds);
        
        // The old phase is kept before it is overwritten, so the Battle case can pass on where it
        // came from.
        var prevGamePhase = _currentGamePhase;
        _currentGamePhase = targetPhase;
        switch (_currentGamePhase)
        {
            case GamePhase.Title :
                _prologueCanvas.enabled = false;
                _mainCanvas.enabled = false;
                _scopeCanvas.enabled = true;
                _pauseCanvas.enabled = false;
                _pauseBGCanvas.enabled = false;
                _successCanvas.enabled = false;
                _faildCanvas.enabled = false;
                _noneEffectCanvas.enabled = true;
                _settingsCanvas.enabled = true;
                _rankingCanvas.enabled = true;
                break;
            
            // Starting the prologue activates the hidden objects and hides the scope background.
            // The camera's prologue coroutine runs on this MonoBehaviour, so it depends on this
            // object staying active.
            case GamePhase.Prologue :
                _prologueCanvas.enabled = true;
                _mainCanvas.enabled = false;
                _scopeCanvas.enabled = false;
                _pauseCanvas.enabled = false;
                _pauseBGCanvas.enabled = false;
                _successCanvas.enabled = false;
                _faildCanvas.enabled = false;
                _noneEffectCanvas.enabled = true;
                _settingsCanvas.enabled = false;
                _rankingCanvas.enabled = false;
                foreach (var obj in _disableListAtStart) obj.SetActive(true);
                _scopeBGImage.gameObject.SetActive(false);
                StartCoroutine(_mainCameraController.PlayPrologue());
                _skipBtnController.InPrologue();
                _letterBoxController.InPrologue();
                _gradientEffectController.InPrologue();
                _vfxManaController.FinishTitleParam();
                _elfContainerTransformAdjuster.AdjustElfRotation(31);
                _elfIdleParameterController.ShowSweat();
                break;
            
            // Unity's null check also treats a destroyed SwirlController as null, so the swirl is
            // only destroyed while it still exists.
            case GamePhase.Battle :
                _prologueCanvas.enabled = false;
                _mainCanvas.enabled = true;
                _scopeCanvas.enabled = true;
                _pauseCanvas.enabled = true;
                _pauseBGCanvas.enabled = true;
                _successCanvas.enabled = false;
                _faildCanvas.enabled = false;
                _noneEffectCanvas.enabled = true;
                _settingsCanvas.enabled = true;
                _rankingCanvas.enabled = true;
                if (_swirlController != null) _swirlController.DestroySwirl();
                // Components that take fromPhase get Prologue after a skip or intro, or the result
                // phase after a continue.
                ResetAtBattlePhaseStart(prevGamePhase);
                break;
            
            // Success and Failed differ only in which result canvas and controller they use.
            case GamePhase.Success :
                _prologueCanvas.enabled = false;
                _mainCanvas.enabled = false;
                _scopeCanvas.enabled = false;
                _pauseCanvas.enabled = false;
                _pauseBGCanvas.enabled = false;
                _successCanvas.enabled = true;
                _faildCanvas.enabled = false;
                _noneEffectCanvas.enabled = true;
                _settingsCanvas.enabled = false;
                _rankingCanvas.enabled = false;
                _successUIController.CallShowResult();
                break;
            
            case GamePhase.Failed :
                _prologueCanvas.enabled = false;
                _mainCanvas.enabled = false;
                _scopeCanvas.enabled = false;
                _pauseCanvas.enabled = false;
                _pauseBGCanvas.enabled = false;
                _successCanvas.enabled = false;
                _faildCanvas.enabled = true;
                _noneEffectCanvas.enabled = true;
                _settingsCanvas.enabled = false;
                _rankingCanvas.enabled = false;
                _failedUIController.CallShowResult();
                break;
        }
        // Clearing the handle marks that no transition is pending.
        _changeGamePhaseCoroutine = null;
    }
    
    /// <summary>
    /// 指定時間のあと action を実行する汎用コルーチン
    /// </summary>
    /// <param name="delaySeconds"> 遅延時間 </param>
    /// <param name="act"> 処理させたい内容 </param>
    /// <returns></returns>
    private IEnumerator DelayCoroutine(float delaySeconds, Action act)
    {
        // Waits in scaled time, so it stalls while Time.timeScale is 0; a null action is skipped.
        yield return new WaitForSeconds(delaySeconds);
        act?.Invoke();
    }

    /// <summary>
    /// バトルフェーズ開始時の、各クラスのリセット処理
    /// </summary>
    private void ResetAtBattlePhaseStart(GamePhase fromPhase)
    {
        // Called both when Battle starts and before the scene reloads. Only the components that
        // take fromPhase can act differently depending on the phase being left.
        _playerLevelManager.ResetAtBattlePhaseStart(fromPhase);
        _timeManager.ResetAtBattlePhaseStart(fromPhase);
        _arrowController.ResetAtBattlePhaseStart();
        _arrowCameraMover.ResetAtBattlePhaseStart();
        _arrowCourseCreator.ResetAtBattlePhaseStart();
        _arrowHitController.ResetAtBattlePhaseStart();
        _mainCameraController.ResetAtBattlePhaseStart();
        _scopeCameraController.ResetAtBattlePhaseStart();
        _drawBowController.ResetAtBattlePhaseStart(fromPhase);
        _enemyController.ResetAtBattlePhaseStart(fromPhase);
        _perlinNoiseShaker.ResetAtBattlePhaseStart();
        _frictionAuraController.ResetAtBattlePhaseStart();
        _vfxLightningShot.ResetAtBattlePhaseStart();
        _vfxFireShot.ResetAtBattlePhaseStart();
        _vfxWindShot.ResetAtBattlePhaseStart();
        _vfxManaController.ResetAtBattlePhaseStart();
        _vfxEnemyHitController.ResetAtBattlePhaseStart();
        _saturatedLineController.ResetAtBattlePhaseStart();
        _skillSelectManager.ResetAtBattlePhaseStart(fromPhase);
        _sunburstController.ResetAtBattlePhaseStart(fromPhase);
        _letterBoxController.ResetAtBattlePhaseStart(fromPhase);
        _successUIController.ResetAtBattlePhaseStart();
        _failedUIController.ResetAtBattlePhaseStart();
        _gradientEffectController.ResetAtBattlePhaseStart(fromPhase);
        _soundController.ResetAtBattlePhaseStart(fromPhase);
        _manaMeterSetting.ResetAtBattlePhaseStart(fromPhase);
        _detectionMeterController.ResetAtBattlePhaseStart();
        _fogDensityTweener.ResetAtBattlePhaseStart();
        ResetVolumesAtBattlePhaseStart();
        _elfContainerTransformAdjuster.ResetAtBattlePhaseStart();
        _elfIdleParameterController.ResetAtBattlePhaseStart();
        _elfAimParameterController.ResetAtBattlePhaseStart();
    }
    
    /// <summary>
    /// バトルフェーズ開始時に、各ボリュームのリセット処理
    /// </summary>
    private void ResetVolumesAtBattlePhaseStart()
    {
        // Motion blur and depth of field are set and then turned off, while chromatic aberration
        // is set and left active.
        _globalPostFXController.SetFloatProperty<UnityEngine.Rendering.Universal.MotionBlur>(x => x.intensity, 0f, 0f, 0f, -1);
        _globalPostFXController.SetComponentActive<UnityEngine.Rendering.Universal.MotionBlur>(false);
        
        _globalPostFXController.SetDepthOfFieldGaussian(8f, 15f, 1.5f, 0f, 0f, -1);
        _globalPostFXController.SetComponentActive<UnityEngine.Rendering.Universal.DepthOfField>(false);
        
        _globalPostFXController.SetChromaticAberration(0f, 0.2f, 0f, 0f, 0f, 0f, -1);
        _globalPostFXController.SetComponentActive<UnityEngine.Rendering.Universal.ChromaticAberration>(true);
    }
}
