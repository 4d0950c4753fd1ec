/*
 * Drives pointer feedback for a button: a press shrinks every scaling target and tints this
 * object's UIParamChanger and each extra target, and release, enter and exit restore or re-tint
 * them. Start looks for a Button first and falls back to a HoldButton, and GetBtnInteractable
 * reads whichever was found, so press, release and enter do nothing while the button is disabled.
 * _hasDowned is set on press and cleared on release, and while it is set enter and exit are
 * ignored, so hover tints cannot overwrite the pressed look. On mobile, hover is skipped entirely
 * and the press uses its own tint rules.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Device = UnityEngine.Device.Application;

/// <summary>
/// TipとButtonにアタッチしておき、Buttonに当たり判定の検知をさせ、UIParamChangerに色の変更をさせるクラス
/// OnPointerUpは二つアタッチされているとき反応してくれない(たぶん自発的な反応を止めるから？)ので一つの時は使うな
/// </summary>
/// <remarks>
/// Tixとかにアタッチするスクリプト
/// </remarks>
public class UIEventHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Colour handed to MultiplyColor on press; on mobile it is used only when both
    /// _resetColorOnPress and _invertDownColorOnMobile are false.
    /// </summary>
    [Header("色関連"), SerializeField] private Color _downColor = new(0.7f, 0.7f, 0.7f, 1f);
    /// <summary>
    /// Colour handed to ScreenColor for hover on desktop, and for the press tint on mobile when
    /// _invertDownColorOnMobile is set and _resetColorOnPress is not.
    /// </summary>
    [SerializeField] private Color _enterColor = new(0.3f, 0.3f, 0.3f, 1f);
    [SerializeField] private bool _invertDownColorOnMobile = true;
    [SerializeField, Space, Header("変更にかかる時間")] private float _downDuration;
    [SerializeField] private float _upDuration = 0.2f;
    [SerializeField] private float _enterDuration = 0.2f;
    [SerializeField] private float _exitDuration = 0.2f;
    /// <summary>
    /// When true, a desktop press skips re-applying the hover ScreenColor before the multiply, and
    /// a mobile press only resets the colour without any tint.
    /// </summary>
    [SerializeField, Header("DownしたときにEnterの色をリセットするかどうか")] private bool _resetColorOnPress;
    /// <summary>
    /// Target scale for every _scalingTargetUIPCs entry on press; release calls ResetLocalScale
    /// instead of scaling back to a stored value.
    /// </summary>
    [Header("スケール関連"), SerializeField] private float _scaleOnDown = 0.9f;
    [SerializeField] private float _scaleOnDownDuration = 0.1f;
    [SerializeField] private float _scaleOnUpDuration = 0.1f;
    /// <summary>
    /// Forwarded to every timed UIParamChanger call; the instant calls that pass a zero duration
    /// pass false instead.
    /// </summary>
    [SerializeField, Header("timescaleを無視するかどうか")] private bool _ignoreTimescale;
    
    /// <summary>
    /// Extra UIParamChangers that receive the same colour calls as _uiPC, in the same order, in
    /// every handler; they are scaled only if they are also listed in _scalingTargetUIPCs.
    /// </summary>
    [Space, SerializeField] private List<UIParamChanger> _otherTargetUIPCs = new();
    [SerializeField] private List<UIParamChanger> _scalingTargetUIPCs = new();
    
    /// <summary>
    /// True only when there is no Button and a HoldButton exists; it decides which interactable
    /// flag GetBtnInteractable reads.
    /// </summary>
    private bool _isHoldBtn;
    
    private Button _btn;
    private HoldButton _holdBtn;
    private UIParamChanger _uiPC;
    
    /// <summary>
    /// Created on the first CheckOnPointer call and reused, like _results, so a release does not
    /// allocate new objects each time.
    /// </summary>
    private PointerEventData _pointer;
    private readonly List<RaycastResult> _results = new();
    
    /// <summary>
    /// Stays true from a press until the next release, even if the pointer leaves the object in
    /// between.
    /// </summary>
    private bool _hasDowned;

    private void Start()
    {
        _uiPC = GetComponent<UIParamChanger>();
        _btn = GetComponent<Button>();

        // Button takes precedence: if one is present, HoldButton is never looked up and _isHoldBtn
        // stays false.
        if (_btn != null) return;
        _holdBtn = GetComponent<HoldButton>();

        if(_holdBtn == null) return;
        _isHoldBtn = true;
    }

    /// <summary>
    /// マウスが押下されたときに実行される処理
    /// </summary>
    /// <param name="pointerEventData">ポインターデータの情報</param>
    public void OnPointerDown(PointerEventData pointerEventData)
    {
        // A press on a disabled button leaves _hasDowned false, so hover handling keeps working.
        if (!GetBtnInteractable()) return;

        _hasDowned = true;
        
        if(_scalingTargetUIPCs != null)
        {
            foreach (var uiPC in _scalingTargetUIPCs)
            {
                uiPC.ChangeLocalScale(0f, _scaleOnDown, _scaleOnDownDuration, -1, UIParamChanger.Axis.XYZ, _ignoreTimescale);
            }
        }

        // Mobile has no hover state, so a press picks one of three tints: a plain reset, a screen
        // with the enter colour, or a multiply with the down colour. The checks run in that order,
        // so _resetColorOnPress wins over _invertDownColorOnMobile.
        if (Device.isMobilePlatform)
        {
            if (_resetColorOnPress)
            {
                _uiPC.ResetColor(0f, 0f, -1);
            }
            else if (_invertDownColorOnMobile)
            {
                _uiPC.ScreenColor(0f, _enterColor, _downDuration, _ignoreTimescale);
            }
            else
            {
                _uiPC.MultiplyColor(0f, _downColor, _downDuration, _ignoreTimescale);
            }
        }
        else
        {
            // Desktop rebuilds the look in order: an instant reset, then an instant screen with
            // the hover colour unless _resetColorOnPress is set, then the multiply over
            // _downDuration. This way the multiply follows the hover tint, not the base colour.
            _uiPC.ResetColor(0f, 0f, -1, false);
            if (!_resetColorOnPress)
            {
                _uiPC.ScreenColor(0f, _enterColor, 0f, false);
            }
            _uiPC.MultiplyColor(0f, _downColor, _downDuration, _ignoreTimescale);
        }

        if (_otherTargetUIPCs != null)
        {
            // Each extra target repeats the same branches as _uiPC above, so any change to the
            // press rules has to be made in both places.
            foreach (var target in _otherTargetUIPCs)
            {
                if (Device.isMobilePlatform)
                {
                    if (_resetColorOnPress)
                    {
                        target.ResetColor(0f, 0f, -1);
                    }
                    else if (_invertDownColorOnMobile)
                    {
                        target.ScreenColor(0f, _enterColor, _downDuration, _ignoreTimescale);
                    }
                    else
                    {
                        target.MultiplyColor(0f, _downColor, _downDuration, _ignoreTimescale);
                    }
                }
                else
                {
                    target.ResetColor(0f, 0f, -1, false);
                    if (!_resetColorOnPress)
                    {
                        target.ScreenColor(0f, _enterColor, 0f, false);
                    }
                    target.MultiplyColor(0f, _downColor, _downDuration, _ignoreTimescale);
                }
            }
        }
    }

    /// <summary>
    /// マウスが押下状態から離されたときに実行される処理
    /// </summary>
    /// <param name="pointerEventData">ポインターデータの情報</param>
    public void OnPointerUp(PointerEventData pointerEventData)
    {
        // _hasDowned is cleared before the interactable check, so a button that is disabled while
        // held does not leave enter and exit blocked.
        _hasDowned = false;
        if (!GetBtnInteractable()) return;

        if (_scalingTargetUIPCs != null)
        {
            foreach (var uiPC in _scalingTargetUIPCs)
            {
                uiPC.ResetLocalScale(0f, _scaleOnUpDuration, -1, UIParamChanger.Axis.XYZ, _ignoreTimescale);
            }
        }

        // Mobile always fades back to the base colour over _upDuration, because there is no hover
        // state to return to.
        if (Device.isMobilePlatform)
        {
            _uiPC.ResetColor(0f, _upDuration, -1, _ignoreTimescale);

            if (_otherTargetUIPCs != null)
            {
                foreach (var target in _otherTargetUIPCs)
                {
                    target.ResetColor(0f, _upDuration, -1, _ignoreTimescale);
                }
            }
            return;
        }

        // On desktop, a release over this object snaps straight back to the hover tint with an
        // instant reset and screen, while a release elsewhere fades out over _upDuration. Exit was
        // ignored during the hold, so the colour leaves the pressed state here.
        if (CheckOnPointer())
        {
            _uiPC.ResetColor(0f, 0f, -1, false);
            _uiPC.ScreenColor(0f, _enterColor, 0f, false);
            
            if (_otherTargetUIPCs != null)
            {
                foreach (var target in _otherTargetUIPCs)
                {
                    target.ResetColor(0f, 0f, -1, false);
                    target.ScreenColor(0f, _enterColor, 0f, false);
                }
            }
        }
        else
        {
            _uiPC.ResetColor(0f, _upDuration, -1, _ignoreTimescale);
            
            if (_otherTargetUIPCs != null)
            {
                foreach (var target in _otherTargetUIPCs)
                {
                    target.ResetColor(0f, _upDuration, -1, _ignoreTimescale);
                }
            }
        }
    }

    /// <summary>
    /// オブジェクトにポインタが入ったときに実行される処理
    /// </summary>
    /// <param name="pointerEventData">ポインターデータの情報</param>
    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        // Ignored while pressed, so dragging back over the object during a hold does not replace
        // the pressed tint.
        if (_hasDowned) return;
        if (!GetBtnInteractable()) return;
        if (Device.isMobilePlatform) return;

        // An instant reset comes first, so the screen tint does not start from whatever tint was
        // applied last.
        _uiPC.ResetColor(0f, 0f, -1, false);
        _uiPC.ScreenColor(0f, _enterColor, _enterDuration, _ignoreTimescale);

        if(_otherTargetUIPCs != null)
        {
            foreach(var target in _otherTargetUIPCs)
            {
                target.ResetColor(0f, 0f, -1, false);
                target.ScreenColor(0f, _enterColor, _enterDuration, _ignoreTimescale);
            }
        }
    }

    /// <summary>
    /// オブジェクトからポインタが出たときに実行される処理
    /// </summary>
    /// <param name="pointerEventData">ポインターデータの情報</param>
    public void OnPointerExit(PointerEventData pointerEventData)
    {
        // Unlike the other handlers there is no interactable check here, so a hover tint applied
        // before the button was disabled still fades out.
        if (_hasDowned) return;
        if (Device.isMobilePlatform) return;

        _uiPC.ResetColor(0f, _exitDuration, -1, _ignoreTimescale);

        if(_otherTargetUIPCs != null)
        {
            foreach(var target in _otherTargetUIPCs)
            {
                target.ResetColor(0f, _exitDuration, -1, _ignoreTimescale);
            }
        }
    }

    /// <summary>
    /// マウスがオブジェクト上にあるかどうか判定する
    /// </summary>
    /// <returns>オブジェクト上にあるかどうか</returns>
    private bool CheckOnPointer()
    {
        // Raycasts all UI raycasters at the legacy Input.mousePosition and returns true only if
        // one hit is this exact GameObject; a hit on a child graphic alone does not count.
        bool isOnPointer = false;

        // Built against whichever EventSystem is current at the first call.
        _pointer ??= new PointerEventData(EventSystem.current);

        _pointer.position = Input.mousePosition;
        _results.Clear();
        EventSystem.current.RaycastAll(_pointer, _results);
            
        for (int i = 0; i < _results.Count; i++)
        {
            if (_results[i].gameObject == gameObject)
            {
                isOnPointer = true;
            }
        }

        return isOnPointer;
    }

    /// <summary>
    /// ボタンがアクティブかどうか確認する
    /// </summary>
    /// <returns>アクティブかどうか</returns>
    private bool GetBtnInteractable()
    {
        // Reads HoldButton.Interactable when Start selected the hold button, and
        // Button.interactable otherwise.
        if (_isHoldBtn)
        {
            return _holdBtn.Interactable;
        }
        
        return _btn.interactable;
    }
}
