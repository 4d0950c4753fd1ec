/*
 * Controls the camera that renders inside the scope. The camera starts disabled, turns toward a UI
 * target each frame while the bow is being dragged, and is switched off once a shot ray exists.
 * ChangeScopeLv runs one animation at a time: level 0 turns the camera off and snaps to its
 * targets, while levels 1 and 2 turn it on and animate field of view and mask scale over 0.67 s.
 * Title setup and the battle reset set the container's position and scale directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 照準内のカメラの制御を行う
/// ズームレベル・レンズの向き
/// </summary>
public class ScopeCameraController : MonoBehaviour
{
    [Space]
    [SerializeField] private Canvas _scopeCanvas;
    [SerializeField] private RectTransform _zoomTargetUI;
    [SerializeField] private RectTransform _scopeContainerRT;
    [SerializeField] private UIParamChanger _scopeContainerUIPC;
    [SerializeField] private RectTransform _scopeGroupRT;
    [SerializeField] private RectTransform _scopeMaskRT;
    [SerializeField] private GameObject _manaGaugeObj;
    [SerializeField] private PlayerLevelManager _playerLevelManager;
    [SerializeField] private Camera _screenToWorldCamera;
    [SerializeField] private DrawBowController _drawBowController;
    [SerializeField] private ManaMeterSetting _manaMeterSetting;

    /// <summary>
    /// ChangeScopeLvCoroutine reads index 3, so this list needs at least four curves; the default
    /// holds three.
    /// </summary>
    [SerializeField] private List<AnimationCurve> _curves = new List<AnimationCurve>
    {
        AnimationCurve.EaseInOut(0f, 0f, 1f, 1f),
        new AnimationCurve(
            new Keyframe(0f, 0f, 0f, 0f),
            new Keyframe(1f, 1f, 2f, 0f)
        ),
        new AnimationCurve(
            new Keyframe(0f, 0f, 0f, 2f), 
            new Keyframe(1f, 1f, 0f, 0f)
        )
    };
    /// <summary>
    /// A smaller field of view zooms in further, so level 2 (0.5) magnifies more than level 1 (2).
    /// </summary>
    [Header("プレイヤーレベル1のとき")] [SerializeField, Range(0f, 179f)] private float _targetFOVLv1 = 2f;
    [Header("プレイヤーレベル2のとき")] [SerializeField, Range(0f, 179f)] private float _targetFOVLv2 = 0.5f;
    
    private Transform _transform;
    private Camera _scopeCamera;   // 照準内のカメラ（親は殆ど使用しない）
    /// <summary>
    /// Captured in Awake and used as the level 0 target.
    /// </summary>
    private float _initialFOV;   // FOVの初期値
    private Coroutine _scopeCoroutine;
    
    #region 初期設定

    private void Awake()
    {
        _transform = GetComponent<Transform>();
        _scopeCamera = GetComponent<Camera>();
        _scopeCamera.enabled = false;
        _initialFOV = _scopeCamera.fieldOfView;
    }

    private void Start()
    {
        HideScope();
        SetOnTitlePhase();
    }
    
    #endregion

    /// <summary>
    /// A shot ray takes priority and turns the camera off every frame before any aiming happens.
    /// </summary>
    private void Update()
    {
        // 矢の発射時
        if (_drawBowController.HasShotRay)
        {
            _scopeCamera.enabled = false;
            return;
        }
        
        // 左クリックをドラッグしていなければ何もしない
        if (_drawBowController.HasDraggedMouse == false) return;
        
        LookTarget();
    }
    
    /// <summary>
    /// 照準の目標の方向へ回転する
    /// </summary>
    private void LookTarget()
    {
        // The UI target is projected to screen space through the canvas camera. The other camera
        // then treats the returned z as its own depth when it converts the point back to the
        // world.
        var worldPos = _scopeCanvas.worldCamera.WorldToScreenPoint(_zoomTargetUI.position);
        worldPos = _screenToWorldCamera.ScreenToWorldPoint(worldPos);
        _transform.LookAt(worldPos);
    }

    /// <summary>
    /// プレイヤーレベルに応じて、ズームレベルと照準の拡大率を変更する
    /// 0～1の中間はアニメーション処理で
    /// </summary>
    /// <param name="targetLv"></param>
    public void ChangeScopeLv(int targetLv)
    {
        // Stopping the running animation keeps two animations from writing field of view and mask
        // scale at once.
        if (_scopeCoroutine != null)
        {
            StopCoroutine(_scopeCoroutine);
            _scopeCoroutine = null;
        }
        _scopeCoroutine = StartCoroutine(ChangeScopeLvCoroutine(targetLv));
    }
    
    private IEnumerator ChangeScopeLvCoroutine(int targetLv)
    {
        float elapsedTime = 0;
        bool canUseCurve = true;
        int curveIndex = 3;
        float duration = 0.67f;
        
        // カメラが映っていない間に、FOVやLocalScaleを変えておきたい
        _scopeCamera.enabled = (targetLv == 0) ? false : true;
        
        float startFOV = _scopeCamera.fieldOfView;
        // Any level other than 0 to 2 throws, after the camera's enabled state has already been
        // set.
        float targetFOV = targetLv switch
        {
            0 => _initialFOV,
            1 => _targetFOVLv1,
            2 => _targetFOVLv2,
            _ => throw new ArgumentOutOfRangeException()
        };
        
        var startMaskScale = _scopeMaskRT.localScale;
        Vector3 targetMaskScale = targetLv switch
        {
            0 => Vector3.zero,
            1 => Vector3.one,
            2 => Vector3.one,
            _ => throw new ArgumentOutOfRangeException()
        };
        
        // For level 0 this just repeats the current x scale; the container animation runs only for
        // other levels.
        float targetContainerScale = targetLv switch
        {
            0 => _scopeContainerRT.localScale.x,
            1 => 1.2f,
            2 => 1.6f,
            _ => throw new ArgumentOutOfRangeException()
        };
        
        // 遷移開始前に、スコープグループのスケールを調整
        _scopeGroupRT.localScale = targetLv == 0 ? Vector3.zero : Vector3.one;
        
        // Level 0 skips the animation and goes straight to the final values.
        if (targetLv != 0)
        {
            _scopeContainerUIPC.ChangeLocalScale(0f, targetContainerScale, duration, curveIndex);
            
            while (elapsedTime < duration)
            {
                // Example: at 0.335 s of 0.67 s, t is 0.5 before the curve reshapes it.
                float t = Mathf.Clamp01(elapsedTime / duration);
            
                if (canUseCurve)
                {
                    t = _curves[curveIndex].Evaluate(t);
                }
            
                // The unclamped lerp lets a curve that overshoots 1 push the field of view past
                // its target.
                var lerpedFOV = Mathf.LerpUnclamped(startFOV, targetFOV, t);
                _scopeCamera.fieldOfView = lerpedFOV;
                var lerpedMask = Vector3.LerpUnclamped(startMaskScale, targetMaskScale, t);
                _scopeMaskRT.localScale = lerpedMask;
            
                elapsedTime += Time.deltaTime;
                yield return null;
            }   
        }

        // The loop stops with t just below 1, so the exact targets are written here.
        _scopeCamera.fieldOfView = targetFOV;
        _scopeMaskRT.localScale = targetMaskScale;
        _scopeCoroutine = null;
    }
    
    public void ShowScopeContainer()
    {
        // Uses the same duration and curve index as the scope level animation.
        _scopeContainerUIPC.ChangeLocalScale(0f, 1.0f, 0.67f, curveIndex:3);
    }
    
    public void HideScope()
    {
        ChangeScopeLv(0);
        InitializeScopePosAndScale();
    }
    
    public void InitializeScopePosAndScale()
    {
        _scopeContainerUIPC.ChangeAnchoredPosition(0f, Vector2.zero);
        _scopeContainerUIPC.ChangeLocalScale(0f, 0f, 0f);
        _scopeGroupRT.localScale = Vector3.one;
    }
    
    /// <summary>
    /// タイトルシーン時の設定
    /// </summary>
    private void SetOnTitlePhase()
    {
        // The title state starts the container at scale 2.12 and hides the mana gauge.
        _scopeContainerUIPC.ChangeLocalScale(0f, 2.12f, 0f);
        _manaGaugeObj.SetActive(false);
    }

    /// <summary>
    /// Puts the container back to zero position and scale and shows the mana gauge again.
    /// </summary>
    public void ResetAtBattlePhaseStart()
    {
        InitializeScopePosAndScale();
        _manaGaugeObj.SetActive(true);
    }
}
