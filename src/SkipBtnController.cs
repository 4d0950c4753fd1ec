/*
 * Fades a skip button and its text between a dim resting alpha and full alpha through two
 * UIParamChanger components. On mobile only a press brightens it; on desktop hovering does too,
 * and on release a UI raycast at the mouse position decides whether it stays bright. _hasDowned is
 * set between pointer down and up and stops enter and exit from overriding the pressed look. A
 * disabled button ignores all these events except the clearing of that flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Application = UnityEngine.Device.Application;

public class SkipBtnController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    [Header("目立たない状態のAlpha値")]
    [SerializeField] private float _btnFadedAlpha = 0.15f;
    [SerializeField] private float _textFadedAlpha = 0.4f;
    [Header("Alphaの変更にかかる時間")]
    [SerializeField] private float _downDuration;
    [SerializeField] private float _upDuration = 0.2f;
    [SerializeField] private float _enterDuration = 0.2f;
    [SerializeField] private float _exitDuration = 0.2f;
    [Space]
    [SerializeField] private UIParamChanger _skipBtnUIPC;
    [SerializeField] private UIParamChanger _skipTextUIPC;

    private Button _btn;
    readonly List<RaycastResult> _results = new List<RaycastResult>();
    private PointerEventData _pointer;
    private bool _hasDowned;

    void Start()
    {
        // Cached in Start; every pointer handler reads interactable from it.
        _btn = GetComponent<Button>();
    }

    /// <summary>
    /// Prologue開始と共に画像のアルファ値をフェードさせ、目立たなくしたい時に使用する
    /// </summary>
    public void InPrologue()
    {
        _skipBtnUIPC.ChangeAlpha(2.4f, _btnFadedAlpha, 0.4f);
        _skipTextUIPC.ChangeAlpha(2.4f, _textFadedAlpha, 0.4f);
    }

    /// <summary>
    /// Prologueから離脱する瞬間に使用する
    /// </summary>
    public void OutPrologue()
    {
        // Disabling the button makes every pointer handler return early, so hover or release
        // cannot undo the fade to 0.
        _btn.interactable = false;
        _skipBtnUIPC.ChangeAlpha(0f, 0f, 0.4f);
        _skipTextUIPC.ChangeAlpha(0f, 0f, 0.4f);
    }

    public void OnPointerDown(PointerEventData pointerEventData)
    {
        if (!_btn.interactable) return;
        _hasDowned = true;
        if (Application.isMobilePlatform)
        {
            _skipBtnUIPC.ChangeAlpha(0f, 1f, _downDuration);
            _skipTextUIPC.ChangeAlpha(0f, 1f, _downDuration);
        }
    }
    public void OnPointerUp(PointerEventData pointerEventData)
    {
        // Cleared before the interactable check so the flag cannot stay set when the button was
        // disabled while held.
        _hasDowned = false;
        if (!_btn.interactable) return;
        if (Application.isMobilePlatform)
        {
            _skipBtnUIPC.ChangeAlpha(0f, _btnFadedAlpha, _upDuration);
            _skipTextUIPC.ChangeAlpha(0f, _textFadedAlpha, _upDuration);
        }
        else
        {
            // On desktop the look after release depends on whether the mouse is still over the
            // button: bright if so, dim otherwise.
            if (CheckOnPointer())
            {
                _skipBtnUIPC.ChangeAlpha(0f, 1f, _upDuration);
                _skipTextUIPC.ChangeAlpha(0f, 1f, _upDuration);
            }
            else
            {
                _skipBtnUIPC.ChangeAlpha(0f, _btnFadedAlpha, _upDuration);
                _skipTextUIPC.ChangeAlpha(0f, _textFadedAlpha, _upDuration);
            }
        }
    }
    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        if (_hasDowned) return;
        if (!_btn.interactable) return;
        if (Application.isMobilePlatform) return;
        _skipBtnUIPC.ChangeAlpha(0f, 1f, _enterDuration);
        _skipTextUIPC.ChangeAlpha(0f, 1f, _enterDuration);
    }
    public void OnPointerExit(PointerEventData pointerEventData)
    {
        if (!_btn.interactable) return;
        if (Application.isMobilePlatform) return;
        if (_hasDowned) return;
        _skipBtnUIPC.ChangeAlpha(0f, _btnFadedAlpha, _exitDuration);
        _skipTextUIPC.ChangeAlpha(0f, _textFadedAlpha, _exitDuration);
    }

    private bool CheckOnPointer()
    {
        bool isPointerOnBtn = false;

        if (_pointer == null) _pointer = new PointerEventData(EventSystem.current);//イベント情報を入れる型を生成する。
        //UIの左下が(0,0)、右上が(Screen.width, Screen.height)。座標系が違いすぎて直接取れない。
        _pointer.position = Input.mousePosition;//ここでマウスのポジションを取得する。ポインターはマウスではない。
        // The reused list is cleared so earlier hits are not counted; only a hit on this exact
        // GameObject counts, not a hit on a child.
        _results.Clear();
        EventSystem.current.RaycastAll(_pointer, _results);

        for (int i = 0; i < _results.Count; i++)
        {
            if (_results[i].gameObject == gameObject)
            {
                isPointerOnBtn = true;
            }
        }
        return isPointerOnBtn;
    }
}
