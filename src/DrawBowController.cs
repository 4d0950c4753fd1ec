/*
 * Runs a drag-to-draw bow control on a UI canvas. Pressing the draw button hides the surrounding
 * HUD and raises the bow. Dragging pulls the string, turns the crosshair and moves a scope to the
 * mirrored side. Releasing either fires or restores the HUD. While the button is held, Update
 * moves the button under the pointer each frame, then recomputes the crosshair angle, shaft
 * length, bowstring shape, scope position and mana gauge visibility. Once a drag has begun, it
 * also fills the mana meter toward the next player level and shows a cancel alert driven by the
 * detection meter. Flags _hasDownedMouse, _hasDraggedMouse, _hasShotRay and _existsCancel decide
 * which handlers act, and ResetAtBattlePhaseStart clears them at each battle phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// OnDrag is empty, but implementing IDragHandler is what lets the event system send drag-begin
/// events to this object, so OnBeginDrag depends on it.
/// </summary>
public class DrawBowController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
    IPointerExitHandler, IDragHandler, IBeginDragHandler
{
    /// <summary>
    /// Its RectTransform is the coordinate space for every pointer and button position below, and
    /// its worldCamera is the camera used for those conversions.
    /// </summary>
    [SerializeField] private Canvas _mainCanvas;
    /// <summary>
    /// Disabled together with the scope canvas at the moment of the shot.
    /// </summary>
    [SerializeField] private Canvas _pauseCanvas;
    /// <summary>
    /// HideUI and both SetUIFrom methods switch interactable and blocksRaycasts on this group
    /// together.
    /// </summary>
    [SerializeField] private CanvasGroup _elementsContainerCanvasGroup;
    /// <summary>
    /// The dragged button. Its anchored position drives the shaft length, the scope position and
    /// the bowstring. Reaching y &gt;= 0 cancels the draw.
    /// </summary>
    [SerializeField] private RectTransform _drawBtnRT;
    /// <summary>
    /// Its material receives _CountTime every frame and _HasClicked on press and release.
    /// </summary>
    [SerializeField] private Image _drawBtnImg;
    [SerializeField] private UIParamChanger _drawBtnUIPC;
    [SerializeField] private UIParamChanger _skillBtnRUIPC;
    [SerializeField] private UIParamChanger _skillBtnLUIPC;
    [SerializeField] private CanvasGroupController _skillBtnRCGCtrl;
    [SerializeField] private CanvasGroupController _skillBtnLCGCtrl;
    /// <summary>
    /// Its alpha is set directly, without a tween, on cancel and on restore.
    /// </summary>
    [SerializeField] private CanvasGroup _skillRingContainerGroup;
    [SerializeField] private RectTransform _skillRingRT;
    [SerializeField] private UIParamChanger _skillRingUIPC;
    /// <summary>
    /// Reset when the shot is fired.
    /// </summary>
    [SerializeField] private SkillRingFXController _skillRingFXController;
    /// <summary>
    /// Plays the cancel effect, and its effect is disabled when the UI is restored after a cancel.
    /// </summary>
    [SerializeField] private RingBGVFXController _ringBGVFXController;

    [SerializeField] private EyeIconController _eyeIconController;
    [SerializeField] private UIParamChanger _cancelledTextUIPC;
    [SerializeField] private UIParamChanger _cancelLineTextUIPC;
    /// <summary>
    /// Sweeps the fill of the cancel line image.
    /// </summary>
    [SerializeField] private ImageFillController _cancelImageFillCtrl;
    [SerializeField] private UIParamChanger _skillTextContainerUIPC;
    [SerializeField] private CanvasGroupController _skillTextContainerCGCtrl;
    [SerializeField] private UIParamChanger _eyeRimUIPC;
    [SerializeField] private UIParamChanger _arrowTipUIPC;
    [SerializeField] private UIParamChanger _arrowShaftUIPC;
    /// <summary>
    /// The right and left string images share one length. The left one is rotated as the mirror of
    /// the right.
    /// </summary>
    [SerializeField] private RectTransform _bowstringRRT;
    [SerializeField] private RectTransform _bowstringLRT;
    [SerializeField] private RectTransform _bowstringEndRT;
    /// <summary>
    /// Shown instead of the two angled strings when the pull is too shallow to form a V.
    /// </summary>
    [SerializeField] private Image _horizontalBowstringImage;
    [SerializeField] private UIParamChanger _featherUIPC;
    [SerializeField] private UIParamChanger _bowLimbsUIPC;
    [SerializeField] private CanvasGroupController _pauseBtnCGCtrl;
    [SerializeField] private CanvasGroupController _manaContainerCGCtrl;

    /// <summary>
    /// Its direct children supply the skill icon list built in Start.
    /// </summary>
    [SerializeField] private RectTransform _skillIconContainerRT;

    /// <summary>
    /// Filled once in Start. Only its alpha is tweened afterwards.
    /// </summary>
    private List<UIParamChanger> _skillIconUIPCList = new List<UIParamChanger>();
    /// <summary>
    /// Pivot of the aim. Rotation and scope mirroring are measured from it.
    /// </summary>
    [SerializeField] private RectTransform _crossRT;
    [SerializeField] private SunburstController _sunburstController;
    /// <summary>
    /// The shaft height tracks the button's distance from the anchored origin and is restored to
    /// its initial height on release.
    /// </summary>
    [SerializeField] private RectTransform _arrowShaftRT;
    [SerializeField] private HideLineController _hideLineController;
    [SerializeField] private CanvasGroupController _downArrowCGCtrl;
    [SerializeField] private CanvasGroupController _drawTextCGCtrl;
    [SerializeField] private UIBlinkController _drawTextUIBC;

    [SerializeField] private Canvas _scopeCanvas;
    /// <summary>
    /// Its Camera projects the enemy into viewport space for the direction icon.
    /// </summary>
    [SerializeField] private ScopeCameraController _scopeCameraCtrl;
    [SerializeField] private RectTransform _scopeContainerRT;
    [SerializeField] private Image _directionIconImg;
    [SerializeField] private RectTransform _directionIconParentRT;
    /// <summary>
    /// Loses 0.01 fill per mana unit spent, which matches the 100 mana set at reset.
    /// </summary>
    [SerializeField] private Image _scopeManaGaugeImage;
    /// <summary>
    /// The scope's remaining-mana value is the one the spending logic reads. The main display
    /// copies it only when the scope gauge is off screen or after a cancel.
    /// </summary>
    [SerializeField] private RemainingManaController _scopeManaRMCtrl;
    [SerializeField] private RemainingManaController _mainManaRMCtrl;
    /// <summary>
    /// Reports whether the scope mana gauge is fully inside the canvas, or inside the safe area on
    /// mobile.
    /// </summary>
    [SerializeField] private UIElementVisibilityChecker _manaGaugeVisibilityChecker;
    [SerializeField] private UIParamChanger _outOfManaUIPC;
    [SerializeField] private CostCourseController _costCourseCtrl;
    [SerializeField] private CanvasGroupController _costCourseCGCtrl;
    [SerializeField] private MagicCircleController _magicCircleController;
    [SerializeField] private ShaderPropertyChanger _manaMeterSPC;
    /// <summary>
    /// Holds a meter value per player level, which FillManaMeter reads and advances.
    /// </summary>
    [SerializeField] private ManaMeterSetting _manaMeterSetting;
    [SerializeField] private CircleLightningController _circleLightningController;
    [SerializeField] private ShockwaveController _manaMeterShockwaveController;
    [SerializeField] private DistortionWaveController _manaMeterDistortionWaveController;
    [SerializeField] private Transform _enemyTr;
    [SerializeField] private EnemyController _enemyController;
    /// <summary>
    /// When HasDetected is true, Update, OnBeginDrag and OnPointerUp all stop early.
    /// </summary>
    [SerializeField] private DetectionMeterController _detectionMeterController;
    [SerializeField] private ParticleSystemController _detectionMeterPSC;
    /// <summary>
    /// Origin and forward direction of the aim ray used on release.
    /// </summary>
    [SerializeField] private Transform _rayShooter;
    [SerializeField] private ArrowController _arrowController;
    [SerializeField] private PlayerLevelManager _playerLevelManager;
    [SerializeField] private SkillSelectManager _skillSelectManager;
    /// <summary>
    /// Shown while idle and hidden while aiming, swapped with the aim-parameter controller.
    /// </summary>
    [SerializeField] private GameObject _elfIdleObj;
    [SerializeField] private ElfAimParameterController _elfAimParameterController;
    [SerializeField] private VFXFireShot _vfxFireShot;
    [SerializeField] private VFXLightningShot _vfxLightningShot;
    [SerializeField] private VFXWindShot _vfxWindShot;
    [SerializeField] private VFXManaController _vfxManaController;
    [SerializeField] private VFXRaialBurstController _vfxRaialBurstController;
    [SerializeField] private SoundController _soundController;

    /// <summary>
    /// Layer indices. Ground and forest build the raycast mask in SetAimedPosition and are compared
    /// with the stored hit layer.
    /// </summary>
    private readonly int _enemyLayer = 8;
    private readonly int _groundLayer = 9;
    private readonly int _forestLayer = 11;

    /// <summary>
    /// Read-only state for other components. RayHitLayer is -1 when no ground or forest hit lies
    /// within 300 units.
    /// </summary>
    public int RayHitLayer => _rayHitLayer;
    public Vector3 AimedPosition => _aimedPosition;
    public bool HasShotRay => _hasShotRay;
    public bool IsFarRayHitPos => _isFarRayHitPos;
    public bool HasDownedMouse => _hasDownedMouse;
    public bool HasDraggedMouse => _hasDraggedMouse;
    public bool ExistsCancel => _existsCancel;

    /// <summary>
    /// Written only by SetAimedPosition on release.
    /// </summary>
    private int _rayHitLayer;
    private Vector3 _aimedPosition;

    private bool _hasShotRay;
    private bool _isFarRayHitPos;

    /// <summary>
    /// Captured in Awake. Release, cancel and battle reset all put the button back here.
    /// </summary>
    private Vector2 _drawBtnOriginAnchorPos;

    /// <summary>
    /// Offset from the pointer to the button at press time, so the button keeps its grip point
    /// instead of jumping under the pointer.
    /// </summary>
    private Vector2 _diffDrawBtnToClickPos;
    private bool _hasDownedMouse;
    private bool _hasDraggedMouse;

    private RectTransform _mainCanvasRT; // Canvas の Rect Transformを保持しておく

    private Camera _scopeCamera;
    private Camera _uiCamera;
    /// <summary>
    /// Captured in Awake before any drag changes it.
    /// </summary>
    private float _arrowShaftInitHeight;
    /// <summary>
    /// Cycles from 0 to 3 seconds and is fed to the button shader. Setting it to 0.25, 2 or 2.5
    /// shifts when the next glow-color change fires, because that change fires only when the value
    /// is exactly 0.
    /// </summary>
    private float _countTime;
    /// <summary>
    /// Shader property ID for _CountTime, cached in Start.
    /// </summary>
    private int _countID;
    private DrawBtnEventHandler _dbEventHandler;

    /// <summary>
    /// Rest positions of the skill buttons, restored after the press nudges them outward.
    /// </summary>
    private Vector2 _skillBtnROriginPos;
    private Vector2 _skillBtnLOriginPos;
    private Button _drawBtn;

    /// <summary>
    /// The draw, two skill and pause buttons, always switched together.
    /// </summary>
    private List<Button> _buttons = new List<Button>();

    /// <summary>
    /// Handle to the pending interactable switch, so that a newer call can stop an older one.
    /// </summary>
    private Coroutine _btnIntaractCoroutine;
    private Image _bowstringRImage;
    private Image _bowstringLImage;

    /// <summary>
    /// Chooses between snapping the icon on first appearance and smoothing it afterwards.
    /// </summary>
    private bool _enableDirectionIcon;
    /// <summary>
    /// Velocity state that SmoothDampAngle carries between frames.
    /// </summary>
    private float _currentDIconVel;
    /// <summary>
    /// True from a cancel until the 3-second restore finishes. It blocks Update tracking, drag
    /// begin and the release logic.
    /// </summary>
    private bool _existsCancel;
    /// <summary>
    /// The delayed cancel hint started on press. HideCancelText stops it if it has not fired yet.
    /// </summary>
    private Coroutine _cancelTextCoroutine;

    /// <summary>
    /// A cancel clears this flag so that the release which follows does not redisplay the UI a
    /// second time. The cancel's own restore already calls RedisplayUI.
    /// </summary>
    private bool _canRedisplayUIOnPointerUp;
    /// <summary>
    /// Makes DisplayCancelAlert act only on the transitions above and below the threshold.
    /// </summary>
    private bool _hasShownCancelText;

    /// <summary>
    /// Edge-detection state for the scope gauge leaving the canvas. The third flag latches once the
    /// gauge has left, and FillManaMeter then keeps the main display in sync.
    /// </summary>
    private bool _isManaGaugeInsideCanvas;
    private bool _wasManaGaugeOutsideCanvas;
    private bool _hasManaGaugeBeenOutsideCanvas;
    /// <summary>
    /// The meter from 0 to 1 is split into _currentManaCost equal steps, each spending one mana.
    /// The trigger holds the next step boundary, and the count tallies the steps spent.
    /// </summary>
    private int _currentManaCost;
    private float _nextManaSpendTriggerAmount;
    private int _manaSpendedCount;

    /// <summary>
    /// Enemy position at release and predicted position, recorded by SetAimedPosition.
    /// </summary>
    private Vector3 startEnemyP;
    private Vector3 predictEnemyP;

    /// <summary>
    /// Caches component references and rest positions. Pointer handlers read _drawBtn and the
    /// cached images, so this must run before any input arrives.
    /// </summary>
    private void Awake()
    {
        _drawBtnOriginAnchorPos = new Vector2(_drawBtnRT.anchoredPosition.x, _drawBtnRT.anchoredPosition.y);

        _mainCanvasRT = _mainCanvas.GetComponent<RectTransform>(); // Canvasのコンポーネントを取得

        _scopeCamera = _scopeCameraCtrl.GetComponent<Camera>();
        _uiCamera = _mainCanvas.worldCamera;
        _hasShotRay = false;
        _hasDownedMouse = false;
        _hasDraggedMouse = false;
        _arrowShaftInitHeight = _arrowShaftRT.rect.size.y;
        _countTime = 0f;
        _dbEventHandler = GetComponent<DrawBtnEventHandler>();

        _currentDIconVel = 0f;
        _existsCancel = false;

        _canRedisplayUIOnPointerUp = true;
        _hasShownCancelText = false;

        // Rest positions are read from the skill buttons' own RectTransforms, not from their
        // UIParamChanger.
        _skillBtnROriginPos = _skillBtnRUIPC.gameObject.GetComponent<RectTransform>().anchoredPosition;
        _skillBtnLOriginPos = _skillBtnLUIPC.gameObject.GetComponent<RectTransform>().anchoredPosition;

        _drawBtn = _drawBtnRT.gameObject.GetComponent<Button>();
        _bowstringRImage = _bowstringRRT.gameObject.GetComponent<Image>();
        _bowstringLImage = _bowstringLRT.gameObject.GetComponent<Image>();

        // Order in this list does not matter, because SwitchBtnsInteractCoroutine sets all entries
        // to the same value.
        _buttons.Add(_drawBtn);
        _buttons.Add(_skillBtnRUIPC.gameObject.GetComponent<Button>());
        _buttons.Add(_skillBtnLUIPC.gameObject.GetComponent<Button>());
        _buttons.Add(_pauseBtnCGCtrl.gameObject.GetComponent<Button>());
    }

    /// <summary>
    /// Builds the icon list before HideUI so the icons are hidden with everything else. The UI is
    /// hidden at once and again after 2 seconds.
    /// </summary>
    private void Start()
    {
        // Enumerating a RectTransform yields its direct children only.
        foreach (RectTransform iconRT in _skillIconContainerRT)
        {
            var iconObj = iconRT.gameObject;
            var skillIconUIPC = iconObj.GetComponent<UIParamChanger>();
            _skillIconUIPCList.Add(skillIconUIPC);
        }
        
        HideUI();
        StartCoroutine(DelayCoroutine(2f, () => HideUI()));

        // Sets the level-0 cost for the currently selected skill and resets the spend trigger.
        SetManaCost(0);
        _scopeManaGaugeImage.fillAmount = 1f;
        _countID = Shader.PropertyToID("_CountTime");
    }

    /// <summary>
    /// Runs the blink timer whenever no detection or shot has happened. The rest of the work
    /// happens only while the button is held, and the order matters: the button is moved first so
    /// that rotation, shaft, bowstring and scope all use this frame's position.
    /// </summary>
    private void Update()
    {
        if (_detectionMeterController.HasDetected) return;
        if (_hasShotRay) return;


        // 明滅アニメーション
        if (_countTime == 0 && !_hasDownedMouse)
            _dbEventHandler.ChangeGlowColorOnInterval();

        // With the button idle, a glow-color change fires on the frame after each wrap to 0, so it
        // fires about every 3 seconds.
        _countTime += Time.deltaTime;

        _drawBtnImg.material.SetFloat(_countID, _countTime);

        if (_countTime > 3f)
            _countTime = 0f;

        if (!_hasDownedMouse) return;
        if (_existsCancel) return;

        // The check uses the position set in the previous frame, before TrackingMousePositon runs.
        // A pull above the centre line is therefore caught on the frame after it happens.
        if (_drawBtnRT.anchoredPosition.y >= 0)
        {
            CancelBowDraw();
            return;
        }

        TrackingMousePositon();
        RotateCross();
        ChangeShaftHeight();
        AdjustBowstring();
        MoveScope();
        UpdateManaContainerVisibility();
        _elfAimParameterController.SetParamsValue();
        // Level charging, the direction icon and the cancel alert start only after OnBeginDrag has
        // set the drag flag.
        if (!_hasDraggedMouse) return;

        SwitchScopeLevel();
        DisplayCancelAlert();
    }

    /// <summary>
    /// Shows the main mana container only while the scope's gauge is off screen. The
    /// _wasManaGaugeOutsideCanvas flag starts each fade once per change instead of every frame.
    /// </summary>
    private void UpdateManaContainerVisibility()
    {
        if (UnityEngine.Device.Application.isMobilePlatform)
            _isManaGaugeInsideCanvas = _manaGaugeVisibilityChecker.IsRectTransformFullyInsideSafeArea();
        else
            _isManaGaugeInsideCanvas = _manaGaugeVisibilityChecker.IsRectTransformFullyInsideCanvas();

        if (_isManaGaugeInsideCanvas)
        {
            if (_wasManaGaugeOutsideCanvas)
            {
                _manaContainerCGCtrl.ChangeAlpha(0f, 0f, 0.2f, -1);
                _wasManaGaugeOutsideCanvas = false;
            }
        }
        else
        {
            if (!_wasManaGaugeOutsideCanvas)
            {
                // Copies the current scope mana into the main display before fading it in, so the
                // two values agree.
                var manaValue = _scopeManaRMCtrl.RemainingManaValue;
                _mainManaRMCtrl.SetManaAmount(manaValue);
                _manaContainerCGCtrl.ChangeAlpha(0f, 1f, 0.2f, -1);
                _wasManaGaugeOutsideCanvas = true;
                _hasManaGaugeBeenOutsideCanvas = true;
            }
        }
    }

    /// <summary>
    /// Rebuilds the two bowstring halves from a nock point behind the button to the fixed string
    /// end. It switches to a single horizontal string when a V shape would not fit.
    /// </summary>
    private void AdjustBowstring()
    {
        // This point is 16 units along the button's local down axis. For a button at (0,-100) with
        // rotation 0, it lands at (0,-116).
        Vector2 drawBtnPos = new Vector2(_drawBtnRT.up.x, _drawBtnRT.up.y) * -16f + _drawBtnRT.anchoredPosition;
        Vector3 endBowstringPosW = _bowstringEndRT.position;

        // Converts the string end from world space to canvas-local space through screen space, so
        // both points share coordinates.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_mainCanvasRT,
            RectTransformUtility.WorldToScreenPoint(_uiCamera, endBowstringPosW), _uiCamera,
            out var endBowStringPosL);
        float bowstringLength = Vector2.Distance(drawBtnPos, endBowStringPosL);
        _bowstringRRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, bowstringLength);
        _bowstringLRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, bowstringLength);

        // Compares the direction from the nock point to the canvas origin with the direction to
        // the string end.
        Vector2 dirToMiddle = Vector2.zero - drawBtnPos;
        Vector2 dirToTarget = endBowStringPosL - drawBtnPos;
        float angle = Vector2.Angle(dirToMiddle, dirToTarget);

        // The string end lies more than 90° away from the centre direction, or the nock point has
        // risen above the origin. Either way the V collapses to the horizontal image. The enabled
        // checks make the swap happen once.
        if (angle > 90f || drawBtnPos.y > 0f)
        {
            if (_bowstringRImage.enabled)
            {
                _bowstringRImage.enabled = false;
                _bowstringLImage.enabled = false;
                _horizontalBowstringImage.enabled = true;
            }
        }
        else
        {
            if (!_bowstringRImage.enabled)
            {
                _bowstringRImage.enabled = true;
                _bowstringLImage.enabled = true;
                _horizontalBowstringImage.enabled = false;
            }

            // The right string gets a world rotation aimed at the end point. The left string's
            // local rotation is its negated local z, which mirrors it.
            float zDegreeR = GetAngle(drawBtnPos, endBowStringPosL);
            _bowstringRRT.rotation = Quaternion.Euler(0, 0, zDegreeR);
            float zDegreeL = _bowstringRRT.localEulerAngles.z * -1f;
            _bowstringLRT.localRotation = Quaternion.Euler(0, 0, zDegreeL);
        }
    }

    /// <summary>
    /// Moves the button to the pointer plus the grip offset, clamped inside the canvas.
    /// </summary>
    private void TrackingMousePositon()
    {
        //  マウスの位置を取得し、ローカル座標に変換
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_mainCanvasRT, Input.mousePosition, _uiCamera,
            out Vector2 localPoint);

        // Adds the offset captured in OnPointerDown.
        Vector2 localPos = localPoint + _diffDrawBtnToClickPos;

        // ボタンがCanvasの範囲外に出ないように制限する
        Vector2 canvasSize = _mainCanvasRT.rect.size;
        Vector2 btnSize = _drawBtnRT.rect.size;
        // The margin is 10% of the button size. On a 1080x1920 canvas with a 200x200 button, x is
        // kept in [-520, 520] and y in [-940, 940].
        float offsetX = btnSize.x * 0.1f;
        float offsetY = btnSize.y * 0.1f;

        localPos.x = Mathf.Clamp(localPos.x, -canvasSize.x / 2 + offsetX, canvasSize.x / 2 - offsetX);
        localPos.y = Mathf.Clamp(localPos.y, -canvasSize.y / 2 + offsetY, canvasSize.y / 2 - offsetY);

        _drawBtnRT.anchoredPosition = localPos;
    }

    /// <summary>
    /// Starts a draw: stores the grip offset, swaps to the aiming pose, fades and nudges the HUD
    /// away, schedules the cancel hint, and disables all buttons. The interactable guard, plus the
    /// disable at the end, ignores further presses until the UI is restored.
    /// </summary>
    public void OnPointerDown(PointerEventData pointerEventData)
    {
        if (!_drawBtn.interactable) return;
        
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_mainCanvasRT, Input.mousePosition, _uiCamera,
            out Vector2 clickPos);
        // Offset from the pointer to the button, in canvas-local units.
        float diffX = _drawBtnRT.anchoredPosition.x - clickPos.x;
        float diffY = _drawBtnRT.anchoredPosition.y - clickPos.y;
        _diffDrawBtnToClickPos = new Vector2(diffX, diffY);

        _elfIdleObj.SetActive(false);
        _elfAimParameterController.SetObjectActive(true);
        _elfAimParameterController.SetIsAim(true);
        // Clears the enemy velocity samples at press. PredictEnemyPos reads the smoothed velocity
        // at release and clears them again.
        _enemyController.ResetVelocitySamples();
        _drawBtnImg.material.SetInt("_HasClicked", 1);
        _drawBtnUIPC.ChangeRotation(0f, new Vector3(0f, 0f, -90f), 0.1f);
        _drawBtnUIPC.ChangeLocalScale(0f, 0.8f, 0.1f);
        _skillSelectManager.StartSkillHeaderFX(_skillSelectManager.SelectedSkillNum, 0, false, 0f, 0.5f);

        _skillBtnRCGCtrl.ChangeAlpha(0f, 0f, 0.2f, -1);
        _skillBtnLCGCtrl.ChangeAlpha(0f, 0f, 0.2f, -1);

        foreach (var skillSubBtnUIPC in _skillIconUIPCList)
        {
            skillSubBtnUIPC.ChangeAlpha(0f, 0f, 0.2f, -1);
        }
        
        _skillTextContainerCGCtrl.ChangeAlpha(0f, 0f, 0.2f, -1);
        _eyeRimUIPC.ChangeAlpha(0f, 0f, 0.2f, -1);
        _pauseBtnCGCtrl.ChangeAlpha(0f, 0f, 0.2f, -1);
        _manaContainerCGCtrl.ChangeAlpha(0f, 0f, 0.2f, -1);
        _costCourseCGCtrl.ChangeAlpha(0f, 0f, 0.2f, -1);

        // Skill buttons move 10 units outward. RedisplayUI returns them to the rest positions
        // stored in Awake.
        _skillBtnRUIPC.ChangeAnchoredPosition(0f, _skillBtnROriginPos + new Vector2(10f, 0f), 0.5f);
        _skillBtnLUIPC.ChangeAnchoredPosition(0f, _skillBtnLOriginPos + new Vector2(-10f, 0f), 0.5f);
        _skillTextContainerUIPC.ChangeAnchoredPosition(0f, new Vector2(0f, 210f), 0.5f);
        _pauseBtnCGCtrl.gameObject.GetComponent<UIParamChanger>()
            .ChangeAnchoredPosition(0f, new Vector2(20f, -155f), 0.5f);
        _manaContainerCGCtrl.gameObject.GetComponent<UIParamChanger>()
            .ChangeAnchoredPosition(0f, new Vector2(-40f, 50f), 0.5f);
        _sunburstController.ScaleSunLine(0.1f, 0f, 0.1f);
        _arrowTipUIPC.ChangeAnchoredPosition(0f, new Vector2(0, 40), 0.4f, 2);
        _skillRingUIPC.ChangeLocalScale(0f, 0.7f, 0.4f, 2);

        // After 1 second, the hint line appears at 0.2 base alpha and its fill sweeps from the
        // left over 0.5 seconds. One second later it fades out and empties from the right. The
        // handle lets an earlier release or cancel stop it.
        _cancelTextCoroutine = StartCoroutine(DelayCoroutine(1f, () =>
        {
            var lineImg = _cancelLineTextUIPC.gameObject.GetComponent<Image>();
            var lineColor = lineImg.color;
            lineColor.a = 0.2f;
            lineImg.color = lineColor;

            _cancelLineTextUIPC.ChangeAlpha(0f, 1f, 0.5f);
            _cancelImageFillCtrl.ChangeHorizontalFillAmount(0f, "Left", 0f, 0f);

            _cancelImageFillCtrl.ChangeHorizontalFillAmount(0f, "Left", 1f, 0.5f, 0);

            StartCoroutine(DelayCoroutine(1f,
                () => { _cancelLineTextUIPC.ChangeAlpha(0f, 0f, 1f); }));

            StartCoroutine(DelayCoroutine(1f,
                () => { _cancelImageFillCtrl.ChangeHorizontalFillAmount(0f, "Right", 0f, 1f, 0); }));
        }));
        _hideLineController.ShowHideLine(1f, 0.2f);
        // Snaps the limbs' X scale to zero, then a second call grows them back to 1.
        _bowLimbsUIPC.ChangeLocalScale(0f, 0f, 0f, -1, UIParamChanger.Axis.X);
        _bowLimbsUIPC.ChangeLocalScale(0.6f, 1f, 0.4f, 2, UIParamChanger.Axis.X);

        // With zero delay the coroutine does not yield, so the buttons are disabled before this
        // method returns.
        SwitchBtnsInteract(0f, false);
        _soundController.PlayBowAppearSound();
        // Set last. Update begins tracking from the next frame.
        _hasDownedMouse = true;
    }

    /// <summary>
    /// Marks the drag, shows the scope and detection meter, and starts the enemy's loss check.
    /// Charge effects and sound start only if mana remains.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!_hasDownedMouse) return;
        if (_detectionMeterController.HasDetected) return;
        if (_existsCancel) return;

        _hasDraggedMouse = true;
        _downArrowCGCtrl.ChangeAlpha(0f, 0f, 0f);
        _drawTextUIBC.StopBlink();

        _scopeCameraCtrl.ShowScopeContainer();
        _detectionMeterController.ChangeMeterAlpha(0.4f, 1f, 1f, 2);
        _eyeIconController.RepeatChangeIrisPositionWithBezier(0.4f, 1.5f);

        _enemyController.StartVerifyPlayerLoss(0.5f);

        // Resets the spend trigger and count to level 0, so charging starts from the first step.
        SetManaCost(0);

        // Out of mana: the warning fades in and out, and no charge effects play.
        if (_playerLevelManager.IsOutOfMana)
        {
            _outOfManaUIPC.FadeInOut(0.4f, 1f, 0f, 1f);
        }
        else
        {
            _vfxManaController.ChangeGradient(_skillSelectManager.SelectedSkillNum);
            _vfxManaController.ChangeParamOnDrag(0);
            _soundController.PlayDrawChargeSound(0, 1f);
        }
        _soundController.PlayBowDrawSound();
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Ends a draw in one of three ways. After a drag it fires. Right after a cancel it only
    /// re-arms the redisplay flag. Otherwise it restores the idle UI.
    /// </summary>
    public void OnPointerUp(PointerEventData pointerEventData)
    {
        if (_hasShotRay) return;
        // Runs before the detection check, so the loss check stops even when detection has already
        // happened.
        _enemyController.StopVerifyPlayerLoss();
        if (_detectionMeterController.HasDetected) return;

        // Released while the cancel sequence is still running. The restore at its end will bring
        // the UI back.
        if (_existsCancel)
        {
            _canRedisplayUIOnPointerUp = true;
            return;
        }

        // Fire path. SetAimedPosition runs before _hasShotRay becomes true, so AimedPosition and
        // RayHitLayer are ready when other code sees HasShotRay.
        if (_hasDraggedMouse)
        {
            SendSkillLv(_playerLevelManager.PlayerLevel, _skillSelectManager.SelectedSkillNum);
            _skillSelectManager.SetActiveVFXObjects(true);
            SetAimedPosition(_rayShooter);
            _elfIdleObj.SetActive(false);
            _elfAimParameterController.SetIsAim(false);
            _hasShotRay = true;

            _vfxRaialBurstController.PlayVFX(_scopeContainerRT.position, _skillSelectManager.SelectedSkillNum,
                _playerLevelManager.PlayerLevel);
            _pauseCanvas.enabled = false;
            _scopeCanvas.enabled = false;
            HideUI();
            _detectionMeterController.ChangeMeterAlpha(0f, 0f, 0f, 0);
            _detectionMeterPSC.StopAndClear();

            _skillRingFXController.ResetParameter();

            // The mana effect is reset only if it was started, which OnBeginDrag does only when
            // mana remains.
            if (!_playerLevelManager.IsOutOfMana)
                _vfxManaController.ResetParameter();

            _circleLightningController.HideLightning();
            _soundController.PlayFlyingSound(_playerLevelManager.PlayerLevel, _skillSelectManager.SelectedSkillNum);
            _soundController.PlayShotSound(_playerLevelManager.PlayerLevel, _skillSelectManager.SelectedSkillNum);
            _soundController.FadeOutBattleBGM();
        }
        else if (!_canRedisplayUIOnPointerUp)
        {
            _canRedisplayUIOnPointerUp = true;
        }
        else
        {
            SwitchBtnsInteract(0f, true);
            RedisplayUI();

            // Starts the blink timer partway through its cycle. The next glow-color change waits
            // until it wraps to 0.
            _countTime = 0.25f;

            _elfIdleObj.SetActive(true);
            _elfAimParameterController.SetObjectActive(false);
            _elfAimParameterController.SetIsAim(true);
            
            _drawBtnRT.anchoredPosition = _drawBtnOriginAnchorPos;
            _drawBtnRT.localEulerAngles = new Vector3(0f, 0f, 0f);
            _crossRT.localEulerAngles = new Vector3(0f, 0f, 0f);
            _skillRingRT.localEulerAngles = new Vector3(0f, 0f, 0f);
            _scopeCameraCtrl.HideScope();
            _arrowShaftRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _arrowShaftInitHeight);
            

            HideCancelText();
            _hideLineController.HideHideLine();
            _bowLimbsUIPC.ChangeLocalScale(0f, 0f, 0f, -1, UIParamChanger.Axis.X);
            _bowstringRImage.enabled = false;
            _bowstringLImage.enabled = false;
            _horizontalBowstringImage.enabled = false;
        }

        // Reached by all three outcomes, so the pointer flags always clear unless an early guard
        // returned.
        _soundController.StopBowAppearSound(0.2f);
        _hasDownedMouse = false;
        _hasDraggedMouse = false;
    }

    /// <summary>
    /// Reverses the press animations. The pause, mana and skill-text containers return to the same
    /// fixed positions used by ResetAtBattlePhaseStart, undoing the press offsets of (20,-155),
    /// (-40,50) and (0,210).
    /// </summary>
    private void RedisplayUI()
    {
        _drawBtnImg.material.SetInt("_HasClicked", 0);
        _drawBtnUIPC.ChangeRotation(0f, new Vector3(0f, 0f, 0f), 0.1f);
        _drawBtnUIPC.ChangeLocalScale(0f, 1f, 0.1f);
        
        _skillSelectManager.StartSkillHeaderFX(_skillSelectManager.SelectedSkillNum, 0f, false, _skillSelectManager._skillHeaderBaseAlpha, 0.5f, true);
        _skillBtnRCGCtrl.ChangeAlpha(0f, 1f, 0.5f);
        _skillBtnLCGCtrl.ChangeAlpha(0f, 1f, 0.5f);

        foreach (var skillIconUIPC in _skillIconUIPCList)
        {
            skillIconUIPC.ChangeAlpha(0f, 1f, 0.5f);
        }
        
        _skillTextContainerCGCtrl.ChangeAlpha(0f, 1f, 0.5f);
        _eyeRimUIPC.ChangeAlpha(0f, 1f, 0.5f);
        _pauseBtnCGCtrl.ChangeAlpha(0f, 1f, 0.5f);
        _manaContainerCGCtrl.ChangeAlpha(0f, 1f, 0.5f);
        _costCourseCGCtrl.ChangeAlpha(0f, 1f, 0.5f);

        _skillBtnRUIPC.ChangeAnchoredPosition(0f, _skillBtnROriginPos);
        _skillBtnLUIPC.ChangeAnchoredPosition(0f, _skillBtnLOriginPos);
        _skillTextContainerUIPC.ChangeAnchoredPosition(0f, new Vector2(0, 200));
        _pauseBtnCGCtrl.gameObject.GetComponent<UIParamChanger>().ChangeAnchoredPosition(0f, new Vector2(30f, -155f));
        _manaContainerCGCtrl.gameObject.GetComponent<UIParamChanger>().ChangeAnchoredPosition(0f, new Vector2(-50f, 50));
        _sunburstController.ScaleSunLine(0f, 1f, 0.1f);
        _arrowTipUIPC.ResetAnchoredPosition(0f, 0.1f);
        _skillRingUIPC.ChangeLocalScale(0f, 1f, 0.1f);
    }

    /// <summary>
    /// Hover raises the button's alpha target to 1.5 and exit returns it to 1. Both are skipped
    /// while the buttons are disabled.
    /// </summary>
    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        if (!_drawBtn.interactable) return;
        _drawBtnUIPC.ChangeAlpha(0f, 1.5f, 0f);
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        if (!_drawBtn.interactable) return;
        _drawBtnUIPC.ChangeAlpha(0f, 1f, 0f);
    }

    /// <summary>
    /// Returns the angle in degrees of the vector from start to target, in the range -180 to 180.
    /// From (0,0) to (0,-100) it returns -90.
    /// </summary>
    private float GetAngle(Vector2 start, Vector2 target)
    {
        // ベクトル差
        Vector2 dt = target - start;
        // 逆正接(ラジアン)
        float rad = Mathf.Atan2(dt.y, dt.x);
        // ラジアンを角度に変換
        float degree = rad * Mathf.Rad2Deg;
        return degree;
    }

    /// <summary>
    /// Rotates the button, cross and skill ring so their local up points from the button toward the
    /// cross. A button directly below the cross gives -90 + 90 = 0°.
    /// </summary>
    private void RotateCross()
    {
        float degree = GetAngle(_crossRT.position, _drawBtnRT.position);

        var angle = new Vector3(0f, 0f, degree + 90f);
        _drawBtnRT.localEulerAngles = angle;
        _crossRT.localEulerAngles = angle;
        _skillRingRT.localEulerAngles = angle;
    }

    /// <summary>
    /// Puts the scope at the mirror image of the button through the cross. With the cross at (0,0)
    /// and the button at (30,-80), the scope goes to (-30,80).
    /// </summary>
    private void MoveScope()
    {
        Vector2 moveObj = _crossRT.anchoredPosition - _drawBtnRT.anchoredPosition;
        _scopeContainerRT.anchoredPosition = moveObj + _crossRT.anchoredPosition;
    }

    /// <summary>
    /// Level 0 charges toward level 1. Level 1 shows the direction icon and charges toward level 2.
    /// Level 2 only shows the icon. Other levels do nothing.
    /// </summary>
    private void SwitchScopeLevel()
    {
        switch (_playerLevelManager.PlayerLevel)
        {
            case 0:
                FillManaMeter(_playerLevelManager.ToLv1Duration, 1);
                break;
            case 1:
                EnableAndRotateDirectionIcon();
                FillManaMeter(_playerLevelManager.ToLv2Duration, 2);
                break;
            case 2:
                EnableAndRotateDirectionIcon();
                break;
        }
    }

    /// <summary>
    /// Advances the current level's meter by deltaTime divided by second. It spends one mana each
    /// time the meter passes the next 1/cost step, and on reaching 1 it promotes to setLevel with a
    /// new cost. The out-of-mana check at the top means the final block runs only on the frame mana
    /// ran out.
    /// </summary>
    private void FillManaMeter(float second, int setLevel)
    {
        var manaMeterValue = _manaMeterSetting.GetCurrentMeterValue(_playerLevelManager.PlayerLevel);
        if (manaMeterValue == 1f) return;
        if (_playerLevelManager.IsOutOfMana) return;

        float perSec = 1f / second;
        manaMeterValue += perSec * Time.deltaTime;

        _manaMeterSetting.SetCurrentMeterValue(_playerLevelManager.PlayerLevel, manaMeterValue);

        // At most one step is spent per frame here. With a cost of 4 the boundaries are 0.25, 0.5,
        // 0.75 and 1.0.
        if (manaMeterValue >= _nextManaSpendTriggerAmount)
        {
            _scopeManaRMCtrl.SubtractManaAmount(0f, 1);
            
            if (_hasManaGaugeBeenOutsideCanvas)
            {
                var manaValue = _scopeManaRMCtrl.RemainingManaValue;
                _mainManaRMCtrl.SetManaAmount(manaValue);
            }
            
            _scopeManaGaugeImage.fillAmount -= 0.01f;
            _nextManaSpendTriggerAmount += 1 / (float)_currentManaCost;
            _manaSpendedCount++;
        }

        // If a large frame jumps the meter past several boundaries, one extra spend is made here.
        // From 0.7 to 1.0 at cost 4, the 0.75 boundary spends the third unit and this block spends
        // the fourth.
        if (manaMeterValue >= 1f)
        {
            if (_manaSpendedCount != _currentManaCost)
            {
                _scopeManaRMCtrl.SubtractManaAmount(0f, 1);
                _scopeManaGaugeImage.fillAmount -= 0.01f;
            }

            if (_scopeManaRMCtrl.RemainingManaValue == 0)
            {
                _scopeManaGaugeImage.fillAmount = 0f;
                _playerLevelManager.SetOutOfMana();
            }
            
            if (_hasManaGaugeBeenOutsideCanvas)
            {
                var manaValue = _scopeManaRMCtrl.RemainingManaValue;
                _mainManaRMCtrl.SetManaAmount(manaValue);
            }
            
            // Promotes the level and then reloads the cost for the new level, which also resets
            // the trigger and count.
            _playerLevelManager.ChangePlayerLv(setLevel);
            SetManaCost(_playerLevelManager.PlayerLevel);
            _magicCircleController.PlayAnim();

            if (setLevel == 2)
            {
                _manaMeterShockwaveController.PlayDissolve(_skillSelectManager.SelectedSkillNum);
                _manaMeterDistortionWaveController.PlayDistortion();
            }

            _manaMeterSetting.SetManaMeterParams(_skillSelectManager.SelectedSkillNum, _playerLevelManager.PlayerLevel);
        }

        if (!_playerLevelManager.IsOutOfMana)
        {
            if (_scopeManaRMCtrl.RemainingManaValue == 0)
            {
                _scopeManaGaugeImage.fillAmount = 0f;
                _playerLevelManager.SetOutOfMana();
            }
        }

        // Below level 2, running dry shows the warning and lowers the meter. At level 0, all sound
        // also fades over 2 seconds.
        if (_playerLevelManager.IsOutOfMana)
        {
            if (_playerLevelManager.PlayerLevel != 2)
            {
                _outOfManaUIPC.FadeInOut(0f, 1f, 0f, 1f);
                _manaMeterSetting.ManaDown(_playerLevelManager.PlayerLevel, 1f, 1f);
            }

            if (_playerLevelManager.PlayerLevel == 0)
            {
                _soundController.StopAllSound(2f);
            }
        }
    }

    /// <summary>
    /// Reads the cost for the selected skill at the given level and sets the first step boundary. A
    /// cost of 5 gives a first trigger of 0.2.
    /// </summary>
    private void SetManaCost(int playerLv)
    {
        _currentManaCost = _costCourseCtrl.GetLevelCost(_skillSelectManager.SelectedSkillNum, playerLv);
        _nextManaSpendTriggerAmount = 1f / _currentManaCost;
        _manaSpendedCount = 0;
    }

    /// <summary>
    /// Hides the direction icon only when called with level 0. Other levels leave it as is.
    /// </summary>
    public void DisapearDirectionIcon(int playerLv)
    {
        if (playerLv == 0)
        {
            _directionIconImg.enabled = false;
            _enableDirectionIcon = false;
        }
    }

    /// <summary>
    /// Shows an arrow pointing toward the enemy when the enemy is off the scope view or far from
    /// its centre. The first appearance snaps to the angle, and later frames smooth toward it over
    /// about 0.2 seconds.
    /// </summary>
    private void EnableAndRotateDirectionIcon()
    {
        var pVp = _scopeCamera.WorldToViewportPoint(_enemyTr.position);

        // True only when the enemy is in front of the camera and inside the 0–1 viewport square.
        bool isRect = pVp.z > 0f && pVp.x >= 0f && pVp.x <= 1f && pVp.y >= 0f && pVp.y <= 1f;
        var center = new Vector2(0.5f, 0.5f);
        var enemyDir = new Vector2(pVp.x, pVp.y) - center;
        // Behind the camera the projected offset is mirrored, so it is flipped back to point
        // toward the enemy.
        if (pVp.z < 0f) enemyDir *= -1f;

        float edgeThreshold = 0.5f;
        // A distance of more than 0.5 from the centre also shows the icon, so corners of the view
        // count. (0.9,0.9) gives 0.32 > 0.25 and shows it, while (0.9,0.5) gives 0.16 and does
        // not.
        if (!isRect || enemyDir.sqrMagnitude > edgeThreshold * edgeThreshold)
        {
            // The 90° subtraction makes 0° point up, so an enemy straight to the right gives -90°.
            float angleDeg = Mathf.Atan2(enemyDir.y, enemyDir.x) * Mathf.Rad2Deg - 90f;

            if (_enableDirectionIcon)
            {
                var currentDIconRot = _directionIconParentRT.localEulerAngles.z;
                currentDIconRot = Mathf.SmoothDampAngle(currentDIconRot, angleDeg, ref _currentDIconVel, 0.2f, float.PositiveInfinity, Time.deltaTime);
                _directionIconParentRT.localRotation = Quaternion.Euler(0f, 0f, currentDIconRot);
            }
            else
            {
                _directionIconParentRT.localRotation = Quaternion.Euler(0f, 0f, angleDeg);
                _directionIconImg.enabled = true;
                _enableDirectionIcon = true;
            }
        }
        else
        {
            if (_enableDirectionIcon)
            {
                _directionIconImg.enabled = false;
                _enableDirectionIcon = false;
            }
        }
    }

    /// <summary>
    /// Shows the cancel line at full alpha with a 1-second fill sweep once the detection meter
    /// exceeds 0.5, and fades it out once the meter drops back. Each change happens on its
    /// transition only.
    /// </summary>
    private void DisplayCancelAlert()
    {
        var meterValue = _detectionMeterController.GetMeterValue();

        if (meterValue > 0.5f)
        {
            if (!_hasShownCancelText)
            {
                var lineImg = _cancelLineTextUIPC.gameObject.GetComponent<Image>();
                var lineColor = lineImg.color;
                lineColor.a = 1f;
                lineImg.color = lineColor;

                _cancelLineTextUIPC.ChangeAlpha(0f, 1f, 1f);
                _cancelImageFillCtrl.ChangeHorizontalFillAmount(0f, "Left", 0f, 0f);
                _cancelImageFillCtrl.ChangeHorizontalFillAmount(0f, "Left", 1f, 1f, 0);
                _hasShownCancelText = true;

                _hideLineController.ChangeToBrightColor(2);
            }
        }
        else
        {
            if (_hasShownCancelText)
            {
                _cancelLineTextUIPC.ChangeAlpha(0f, 0f, 0.5f);
                _hasShownCancelText = false;

                _hideLineController.ChangeToDarkColor(0.5f);
            }
        }
    }

    /// <summary>
    /// Aborts a draw whose button was pulled above the centre line. It drops to level 0 and resets
    /// cost and meter, and hides the bow and HUD at once. It plays a cancelled-text and eye
    /// sequence over about 2.8 seconds, and restores the idle UI after 3 seconds. _existsCancel is
    /// set first so Update, drag begin and release all stand aside meanwhile.
    /// </summary>
    private void CancelBowDraw()
    {
        _existsCancel = true;
        _canRedisplayUIOnPointerUp = false;
        _drawBtn.interactable = false;
        _ringBGVFXController.PlayCancelVFX(_skillSelectManager.SelectedSkillNum, _playerLevelManager.PlayerLevel);

        _playerLevelManager.ChangePlayerLv(0);
        _scopeCameraCtrl.InitializeScopePosAndScale();
        SetManaCost(0);
        // Copies the scope's remaining mana into the main display, so whatever was spent during
        // this draw shows there.
        var manaValue = _scopeManaRMCtrl.RemainingManaValue;
        _mainManaRMCtrl.SetManaAmount(manaValue);
        _costCourseCtrl.SetCostText(_skillSelectManager.SelectedSkillNum);
        _manaMeterSetting.ResetManaMeter(_skillSelectManager.SelectedSkillNum);

        // These groups are captured in locals so the delayed restore can set their alpha back to
        // 1.
        var drawBtnGroup = _drawBtnRT.GetComponent<CanvasGroup>();
        var crossGroup = _crossRT.GetComponent<CanvasGroup>();
        drawBtnGroup.alpha = 0f;
        crossGroup.alpha = 0f;
        _skillRingContainerGroup.alpha = 0f;

        HideCancelText();
        _isManaGaugeInsideCanvas = false;
        _wasManaGaugeOutsideCanvas = false;
        _hasManaGaugeBeenOutsideCanvas = false;
        _manaContainerCGCtrl.ChangeAlpha(0f,0f, 0f ,-1);

        _hideLineController.ChangeToDarkColor(0f);
        _cancelledTextUIPC.ChangeAlpha(0f, 1f, 0.2f);

        _cancelledTextUIPC.ChangeAnchoredPosition(0f, new Vector2(0f, 30f), 3f, 2);
        _cancelledTextUIPC.ChangeLocalScale(0f, 1.1f, 3f, 2);

        _detectionMeterController.ShowQuestionIcon();

        // The iris moves up at once and returns to centre after 1.6 seconds. The meter and
        // cancelled text both fade from 2.2 seconds.
        _eyeIconController.ChangeIrisPosition(0f, new Vector2(0f, 25f), 0.2f);
        _detectionMeterController.ChangeDetectionMeterAmount(0.6f, 0f, 1f);
        StartCoroutine(DelayCoroutine(1.6f,
            () => _eyeIconController.ChangeIrisPosition(0f, new Vector2(0, 0), 1.2f)));
        _detectionMeterController.ChangeMeterAlpha(2.2f, 0f, 0.6f, 0);
        StartCoroutine(DelayCoroutine(2.2f,
            () => _cancelledTextUIPC.ChangeAlpha(0f, 0f, 0.6f)));

        _drawBtnRT.anchoredPosition = _drawBtnOriginAnchorPos;
        _drawBtnRT.localEulerAngles = new Vector3(0f, 0f, 0f);
        _crossRT.GetComponent<UIParamChanger>().ChangeRotation(0.5f, new Vector3(0f, 0f, 0f), 0.2f);
        _skillRingRT.localEulerAngles = new Vector3(0f, 0f, 0f);
        _skillRingUIPC.ChangeRotation(0.5f, new Vector3(0f, 0f, 0f), 0.2f);
        _countTime = 0.25f;
        _arrowShaftRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _arrowShaftInitHeight);

        _bowLimbsUIPC.ChangeLocalScale(0f, 0f, 0f, -1, UIParamChanger.Axis.X);
        _bowstringRImage.enabled = false;
        _bowstringLImage.enabled = false;
        _horizontalBowstringImage.enabled = false;

        _elfIdleObj.SetActive(true);
        _elfAimParameterController.SetObjectActive(false);
        _elfAimParameterController.SetIsAim(true);
        _soundController.PlayDrawCancelSound();
        _soundController.StopBowAppearSound(0.2f);
        // Clearing these stops Update from tracking even if the pointer is still held. The later
        // release is handled through _canRedisplayUIOnPointerUp.
        _hasDownedMouse = false;
        _hasDraggedMouse = false;

        // Restores the idle UI and re-enables the buttons. _existsCancel is cleared last, so a
        // press cannot begin before everything is back.
        StartCoroutine(DelayCoroutine(3f, () =>
        {
            _hideLineController.HideHideLine();
            _ringBGVFXController.DisableRignBGVFX();
            _vfxManaController.SetDefaultGradient();

            _cancelledTextUIPC.ResetAnchoredPosition(0f, 0, -1);
            _cancelledTextUIPC.ChangeLocalScale(0f, 1f, 0);
            _detectionMeterController.HideQuestionIcon(0f);

            RedisplayUI();
            drawBtnGroup.alpha = 1f;
            crossGroup.alpha = 1f;
            _skillRingContainerGroup.alpha = 1f;
            SwitchBtnsInteract(0f, true);
            _downArrowCGCtrl.ChangeAlpha(0f, 1f, 0f);
            _drawTextUIBC.StartBlink(0f);
            _existsCancel = false;
        }));
    }

    /// <summary>
    /// Skill 0 is fire, 1 is lightning and 2 is wind. Any other number sends nothing.
    /// </summary>
    private void SendSkillLv(int playerLv, int skillNum)
    {
        switch (skillNum)
        {
            case 0:
                _vfxFireShot.SetSkillLv(playerLv);
                break;
            case 1:
                _vfxLightningShot.SetSkillLv(playerLv);
                break;
            case 2:
                _vfxWindShot.SetSkillLv(playerLv);
                break;
            default: break;
        }
    }

    /// <summary>
    /// Aims along the shooter's forward direction at the predicted enemy's distance. A ground or
    /// forest hit within 300 units may replace that point. Example: shooter at the origin facing +z
    /// with the predicted enemy at (3,0,40) gives an aim point near (0,0,40.1), about 3 units from
    /// the enemy.
    /// </summary>
    private void SetAimedPosition(Transform rayShooter)
    {
        var enemyPos = PredictEnemyPos(rayShooter);
        startEnemyP = _enemyTr.position;
        predictEnemyP = enemyPos;
        float distanceToModel = Vector3.Distance(rayShooter.position, enemyPos);
        _aimedPosition = rayShooter.position + rayShooter.forward * distanceToModel;

        var layerMask = (1 << _groundLayer) | (1 << _forestLayer);
        Ray ray = new Ray(rayShooter.position, rayShooter.forward);

        // Stays the zero vector when there is no qualifying hit. It is only used when the stored
        // layer matches, and that happens only after a hit within 300 units was recorded.
        Vector3 forestRayHitP = new Vector3();
        if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, layerMask))
        {
            if (Vector3.Distance(rayShooter.position, hit.point) < 300f)
            {
                _rayHitLayer = hit.collider.gameObject.layer;
                forestRayHitP = hit.point;
            }
            else
            {
                _rayHitLayer = -1;
            }
        }
        else
        {
            _rayHitLayer = -1;
        }

        // Measured before any hit point replaces the aim, using the forward-projected point.
        _isFarRayHitPos = Vector3.Distance(_aimedPosition, enemyPos) > 15f;

        if (_rayHitLayer == _forestLayer)
        {
            _aimedPosition = forestRayHitP;
        }
        else if (_rayHitLayer == _groundLayer)
        {
            var angleDir = enemyPos - rayShooter.position;
            float angle = Vector3.Angle(rayShooter.forward, angleDir);
            float maxAngle = 2f;

            if (angle > maxAngle)
            {
                _aimedPosition = forestRayHitP;
            }
        }
    }

    /// <summary>
    /// Forecast time is distance × speedRate / ArrowSpeed, plus the rising duration for skill 1.
    /// The enemy is then extrapolated by its smoothed velocity. At distance 60 with skill 2 and
    /// arrow speed 40, that is 60 × 1.4 / 40 = 2.1 seconds. Skill numbers outside 0–2 throw.
    /// </summary>
    private Vector3 PredictEnemyPos(Transform rayShooterTr)
    {
        float distance = Vector3.Distance(rayShooterTr.position, _enemyTr.position);
        var skillNum = _skillSelectManager.SelectedSkillNum;
        float speedRate = skillNum switch
        {
            0 => 1.035f,
            1 => 0.8f,
            2 => 1.4f,
            _ => throw new ArgumentOutOfRangeException()
        };
        
        float forecastTime = distance * speedRate / _arrowController.ArrowSpeed;

        if (skillNum == 1)
        {
            forecastTime += _arrowController.RisingDuration;
        }
        
        var enemyVelocity = _enemyController.GetSmoothedVelocity();
        var predictEnemyPos = _enemyTr.position + enemyVelocity * forecastTime;
        // Clears the samples once they are used, so the next press starts from an empty history.
        _enemyController.ResetVelocitySamples();

        return predictEnemyPos;
    }

    /// <summary>
    /// Shaft height equals the button's distance from the anchored origin. A button at (30,-40)
    /// gives a height of 50.
    /// </summary>
    private void ChangeShaftHeight()
    {
        var magnitude = Vector2.Distance(_drawBtnRT.anchoredPosition, Vector2.zero);
        _arrowShaftRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, magnitude);
    }

    /// <summary>
    /// Stops the pending press hint if it has not fired yet, then hides the line and empties its
    /// fill instantly.
    /// </summary>
    private void HideCancelText()
    {
        if (_cancelTextCoroutine != null)
        {
            StopCoroutine(_cancelTextCoroutine);
            _cancelTextCoroutine = null;
        }

        _cancelLineTextUIPC.ChangeAlpha(0f, 0f, 0f);
        _cancelImageFillCtrl.ChangeHorizontalFillAmount(0f, "Left", 0f, 0f);
        _hasShownCancelText = false;
    }

    /// <summary>
    /// Prologue entry after a 0.5-second wait. The HUD fades in over 0.5 seconds. After another 0.5
    /// seconds the draw button appears and the buttons become interactable. The draw text, down
    /// arrows and blink start 2 seconds in.
    /// </summary>
    private IEnumerator SetUIFromPrologue()
    {
        yield return new WaitForSeconds(0.5f);

        _elementsContainerCanvasGroup.interactable = true;
        _elementsContainerCanvasGroup.blocksRaycasts = true;

        float insideInitAlpha = 0f;
        float insideTime = 0.5f;

        _drawBtnUIPC.ChangeLocalScale(0f, 1.5f);
        _skillRingContainerGroup.alpha = 1f;
        _skillRingUIPC.ChangeLocalScale(0f, 1f, 0.1f);
        _skillRingUIPC.ChangeAlpha(0f, 1f, 0f);
        _arrowTipUIPC.ChangeAlpha(insideInitAlpha, 1f, insideTime);
        _arrowShaftUIPC.ChangeAlpha(insideInitAlpha, 1f, insideTime);
        _featherUIPC.ChangeAlpha(insideInitAlpha, 1f, insideTime);

        _skillBtnRCGCtrl.ChangeAlpha(insideInitAlpha, 1f, insideTime);
        _skillBtnLCGCtrl.ChangeAlpha(insideInitAlpha, 1f, insideTime);
        _eyeRimUIPC.ChangeAlpha(insideInitAlpha, 1f, insideTime);
        _pauseBtnCGCtrl.ChangeAlpha(insideInitAlpha, 1f, insideTime);
        _manaContainerCGCtrl.ChangeAlpha(insideInitAlpha, 1f, insideTime);
        _skillTextContainerCGCtrl.ChangeAlpha(insideInitAlpha, 1f, insideTime);
        
        foreach (var skillIconUIPC in _skillIconUIPCList)
        {
            skillIconUIPC.ChangeAlpha(insideInitAlpha, 1f, insideTime);
        }

        _costCourseCGCtrl.ChangeAlpha(insideInitAlpha, 1f, insideTime);

        // The blink timer starts at 2, so the first glow-color change follows its wrap about a
        // second later.
        _countTime = 2f;

        float drawBtnTime = 0.5f;
        float appearInitValue = 0.5f;
        _drawBtnUIPC.ChangeLocalScale(appearInitValue, 1f, drawBtnTime, 1);
        _drawBtnUIPC.ChangeAlpha(appearInitValue, 1f, drawBtnTime, 1);
        _dbEventHandler.ChangeGlowColorFromPrologue();
        SwitchBtnsInteract(appearInitValue, true);

        _drawTextCGCtrl.ChangeAlpha(appearInitValue + 1.5f, 1f, 1f);
        _downArrowCGCtrl.ChangeAlpha(appearInitValue + 1.5f, 1f, 1f);

        var downArrowContainer = _downArrowCGCtrl.gameObject.GetComponent<RectTransform>();

        // Each direct child of the arrow container has a DownArrowController, started with the
        // same delay as the text.
        foreach (RectTransform downArrowRT in downArrowContainer)
        {
            var downArrowCtrl = downArrowRT.GetComponent<DownArrowController>();
            downArrowCtrl.PlayAnim(appearInitValue + 1.5f);
        }

        _drawTextUIBC.StartBlink(appearInitValue + 1.5f);
    }

    /// <summary>
    /// Continue entry. It works like the prologue path without the initial wait, and the buttons
    /// become interactable at once.
    /// </summary>
    private void SetUIFromContinue()
    {
        _elementsContainerCanvasGroup.interactable = true;
        _elementsContainerCanvasGroup.blocksRaycasts = true;

        _drawBtnUIPC.ChangeLocalScale(0f, 1.5f);
        SwitchBtnsInteract(0f, true);
        _skillRingContainerGroup.alpha = 1f;
        _skillRingUIPC.ChangeLocalScale(0f, 1f, 0.1f);
        _skillRingUIPC.ChangeAlpha(0f, 1f, 0f);
        _arrowTipUIPC.ChangeAlpha(0f, 1f, 0f);
        _arrowShaftUIPC.ChangeAlpha(0f, 1f, 0f);
        _featherUIPC.ChangeAlpha(0f, 1f, 0f);

        float appearTime = 0.5f;
        _skillTextContainerCGCtrl.ChangeAlpha(0f, 1f, appearTime, 1);
        _skillBtnRCGCtrl.ChangeAlpha(0f, 1f, appearTime, 1);
        _skillBtnLCGCtrl.ChangeAlpha(0f, 1f, appearTime, 1);
        _eyeRimUIPC.ChangeAlpha(0f, 1f, appearTime, 1);
        _pauseBtnCGCtrl.ChangeAlpha(0f, 1f, appearTime, 1);
        _manaContainerCGCtrl.ChangeAlpha(0f, 1f, appearTime, 1);
        
        foreach (var skillIconUIPC in _skillIconUIPCList)
        {
            skillIconUIPC.ChangeAlpha(0f, 1f, 0.5f, 1);
        }

        _costCourseCGCtrl.ChangeAlpha(0f, 1f, 0.5f, 1);

        // The timer starts at 2.5, so it wraps about half a second after the button begins to
        // appear.
        _countTime = 2.5f;
        _drawBtnUIPC.ChangeLocalScale(0f, 1f, 0.5f, 1);
        _drawBtnUIPC.ChangeAlpha(0f, 1f, 0.5f, 1);
        _dbEventHandler.ChangeGlowColorFromContinue();

        _drawTextCGCtrl.ChangeAlpha(1.5f, 1f, 1f, 1);
        _downArrowCGCtrl.ChangeAlpha(1.5f, 1f, 1f, 1);

        var downArrowContainer = _downArrowCGCtrl.gameObject.GetComponent<RectTransform>();

        foreach (RectTransform downArrowRT in downArrowContainer)
        {
            var downArrowCtrl = downArrowRT.GetComponent<DownArrowController>();
            downArrowCtrl.PlayAnim(1.5f);
        }

        _drawTextUIBC.StartBlink(1.5f);
    }

    /// <summary>
    /// Hides every HUD element instantly, clears the direction icon and disables all buttons. It is
    /// used at startup, on the shot and at the start of each battle phase.
    /// </summary>
    public void HideUI()
    {
        _elementsContainerCanvasGroup.interactable = false;
        _elementsContainerCanvasGroup.blocksRaycasts = false;
        _skillRingContainerGroup.alpha = 0f;
        _skillRingUIPC.ChangeLocalScale(0f, 0.5f);
        _skillRingUIPC.ChangeAlpha(0f, 0f, 0f);
        _skillBtnRCGCtrl.ChangeAlpha(0f, 0f, 0f);
        _skillBtnLCGCtrl.ChangeAlpha(0f, 0f, 0f);
        _skillTextContainerCGCtrl.ChangeAlpha(0f, 0f, 0f);
        _cancelledTextUIPC.ChangeAlpha(0f, 0f, 0f);
        HideCancelText();

        _eyeRimUIPC.ChangeAlpha(0f, 0f, 0f);
        _drawBtnUIPC.ChangeAlpha(0f, 0f, 0f);
        _arrowTipUIPC.ChangeAlpha(0f, 0f, 0f);
        _arrowShaftUIPC.ChangeAlpha(0f, 0f, 0f);
        _featherUIPC.ChangeAlpha(0f, 0f, 0f);
        _drawTextCGCtrl.ChangeAlpha(0f, 0f, 0f);
        _downArrowCGCtrl.ChangeAlpha(0f, 0f, 0f);
        _pauseBtnCGCtrl.ChangeAlpha(0f, 0f, 0f);
        _manaContainerCGCtrl.ChangeAlpha(0f, 0f, 0f);
        _outOfManaUIPC.ChangeAlpha(0f, 0f, 0f);
        
        foreach (var skillIconUIPC in _skillIconUIPCList)
        {
            skillIconUIPC.ChangeAlpha(0f, 0f, 0f);
        }

        _costCourseCGCtrl.ChangeAlpha(0f, 0f, 0f);

        _bowLimbsUIPC.ChangeLocalScale(0f, 0f, 0f, -1, UIParamChanger.Axis.X);
        _bowstringRImage.enabled = false;
        _bowstringLImage.enabled = false;
        _horizontalBowstringImage.enabled = false;

        _enableDirectionIcon = false;
        _directionIconImg.enabled = false;
        _hideLineController.HideHideLine();
        SwitchBtnsInteract(0f, false);
    }

    /// <summary>
    /// Stops any earlier pending switch so the latest call wins. For example, a disable issued
    /// during the prologue's 0.5-second delay stops the pending enable.
    /// </summary>
    private void SwitchBtnsInteract(float delaySeconds, bool interactable)
    {
        if (_btnIntaractCoroutine != null)
        {
            StopCoroutine(_btnIntaractCoroutine);
        }

        _btnIntaractCoroutine = StartCoroutine(SwitchBtnsInteractCoroutine(delaySeconds, interactable));
    }


    /// <summary>
    /// With no delay there is no yield, so the buttons change within the StartCoroutine call.
    /// </summary>
    private IEnumerator SwitchBtnsInteractCoroutine(float delaySeconds, bool interactable)
    {
        if (delaySeconds > 0)
            yield return new WaitForSeconds(delaySeconds);

        foreach (var button in _buttons)
        {
            button.interactable = interactable;
        }

        // Clears the handle so the next call does not stop a finished coroutine.
        _btnIntaractCoroutine = null;
    }

    // 時間差で、命令を実行するコルーチン
    private IEnumerator DelayCoroutine(float delaySeconds, Action act)
    {
        // 指定した秒数待機
        yield return new WaitForSeconds(delaySeconds);

        // 遅延して実行したい命令

        act?.Invoke();
    }

    /// <summary>
    /// Prepares a new battle phase. It restores transforms, hides the UI, starts the fade-in for
    /// the entry path, clears every draw flag, and refills both mana displays to 100 with the gauge
    /// full. On the prologue path the coroutine waits 0.5 seconds, so its fade-in starts after the
    /// rest of this method has run.
    /// </summary>
    public void ResetAtBattlePhaseStart(SceneController.GamePhase fromPhase)
    {
        _drawBtnRT.anchoredPosition = _drawBtnOriginAnchorPos;
        _drawBtnRT.localEulerAngles = new Vector3(0f, 0f, 0f);
        _crossRT.localEulerAngles = new Vector3(0f, 0f, 0f);
        _skillRingRT.localEulerAngles = new Vector3(0f, 0f, 0f);
        _elfIdleObj.SetActive(true);
        _arrowShaftRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _arrowShaftInitHeight);

        HideUI();

        _drawBtnImg.material.SetInt("_HasClicked", 0);
        _drawBtnUIPC.ChangeRotation(0f, new Vector3(0, 0, 0), 0f);
        _drawBtnUIPC.ChangeLocalScale(0f, 1f);

        // Coming from the prologue uses the delayed, staged fade-in. Any other phase uses the
        // continue path.
        if (fromPhase == SceneController.GamePhase.Prologue)
        {
            StartCoroutine(SetUIFromPrologue());
        }
        else
        {
            SetUIFromContinue();
        }

        _skillBtnRUIPC.ChangeAnchoredPosition(0f, _skillBtnROriginPos);
        _skillBtnLUIPC.ChangeAnchoredPosition(0f, _skillBtnLOriginPos);
        _skillTextContainerUIPC.ChangeAnchoredPosition(0f, new Vector2(0, 200));
        _arrowTipUIPC.ResetAnchoredPosition(0f, 0f);
        _pauseBtnCGCtrl.gameObject.GetComponent<UIParamChanger>().ChangeAnchoredPosition(0f, new Vector2(30, -155));
        _manaContainerCGCtrl.gameObject.GetComponent<UIParamChanger>().ChangeAnchoredPosition(0f, new Vector2(-50, 50));

        _hasShotRay = false;
        _hasDownedMouse = false;
        _hasDraggedMouse = false;
        _enableDirectionIcon = false;
        _directionIconImg.enabled = false;
        _currentDIconVel = 0f;
        _existsCancel = false;
        _canRedisplayUIOnPointerUp = true;
        _hasShownCancelText = false;

        // 100 mana matches the 0.01 gauge fill spent per unit in FillManaMeter.
        _scopeManaRMCtrl.SetManaAmount(100);
        _mainManaRMCtrl.SetManaAmount(100);
        _scopeManaGaugeImage.fillAmount = 1f;
        _costCourseCtrl.SetCostText(_skillSelectManager.SelectedSkillNum);
        // Resets to the level-0 cost for the selected skill, clearing the spend trigger and count.
        SetManaCost(0);
        _isManaGaugeInsideCanvas = false;
        _wasManaGaugeOutsideCanvas = false;
        _hasManaGaugeBeenOutsideCanvas = false;
    }
}
