/*
 * Shows a message banner that fades and slides in, stays for a while, then fades and slides out
 * and disables its Image. Showing and hiding share one coroutine slot, so a new message cancels
 * the pending hide of the previous one and restarts the timing. Start hides the banner at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class NotificationController : MonoBehaviour
{
    [Header("通知の表示タイミング関係")]
    [SerializeField] private float _noticeShowDuration = 0.3f;
    [SerializeField] private float _noticeGlowDelay = 0.04f;
    [SerializeField] private float _noticeGlowDuration = 0.2f;
    [SerializeField] private float _noticeKeepTime = 2f;
    [SerializeField] private float _noticeHideDuration = 0.3f;

    [Space]
    [SerializeField] private List<UIGlowColorChanger> _notificationUIGCList = new();
    
    [SerializeField] private TextMeshProUGUI _textMP;
    [SerializeField] private SoundController _soundController;
    
    private UnityEngine.UI.Image _img;
    private CanvasGroupController _cgc;
    private UIParamChanger _uipc;
    
    private Coroutine _notificationCoroutine;
    
    private void Awake()
    {
        _img = GetComponent<UnityEngine.UI.Image>();
        _cgc = GetComponent<CanvasGroupController>();
        _uipc = GetComponent<UIParamChanger>();
    }

    private void Start()
    {
        HideNotification(0f, 0f);
    }

    public void ShowAndHideNotification(string message)
    {
        if (_notificationCoroutine != null)
        {
            StopCoroutine(_notificationCoroutine);
            _notificationCoroutine = null;
        }

        // Each parameter is first snapped, with zero times, to the hidden state at y 80. The show
        // animation therefore always starts from the same place, even if the previous message was
        // still animating.
        _textMP.text = message;
        _img.enabled = true;
        _cgc.ChangeAlpha(0, 0, 0);
        _uipc.ChangeAnchoredPosition(0f, new Vector2(0f, 80f), 0);

        for (int i = 0; i < _notificationUIGCList.Count; i++)
        {
            _notificationUIGCList[i].ChangeGlowColorWithColorList(0,0, 0);
        }
        
        
        // With the defaults the banner moves to y 100 in 0.3 s and the glow reset starts at 0.34 s
        // and lasts 0.2 s. The hide starts at 2.3 s, all measured from this call.
        float delayTime = _noticeShowDuration;
        _cgc.ChangeAlpha(0f, 1f, delayTime);
        _uipc.ChangeAnchoredPosition(0f, new Vector2(0f, 100f), delayTime, 3);

        for (int i = 0; i < _notificationUIGCList.Count; i++)
        {
            _notificationUIGCList[i].ResetGlowColor(delayTime + _noticeGlowDelay, _noticeGlowDuration);
        }
        
        _soundController.PlayNotificationSound();

        _notificationCoroutine = StartCoroutine(HideNotificationCoroutine(_noticeKeepTime + delayTime, _noticeHideDuration));
    }

    public void HideNotification(float delaySeconds, float duration)
    {
        if (_notificationCoroutine != null)
        {
            StopCoroutine(_notificationCoroutine);
            _notificationCoroutine = null;
        }
    
        _notificationCoroutine = StartCoroutine(HideNotificationCoroutine(delaySeconds, duration));
    }
    
    /// <summary>
    /// Moves toward y 110 while hiding. The Image is disabled only after the hide duration has
    /// passed, and with zero delay and duration all of this happens inside the StartCoroutine call.
    /// </summary>
    private IEnumerator HideNotificationCoroutine(float delaySeconds, float duration)
    {
        if (delaySeconds > 0)
        {
            yield return new WaitForSeconds(delaySeconds);
        }
        
        _cgc.ChangeAlpha(0f, 0f, duration);
        _uipc.ChangeAnchoredPosition(0f, new Vector2(0f, 110f), duration, 2);
        
        if (duration > 0)
        {
            yield return new WaitForSeconds(duration);
        }
        
        _notificationCoroutine = null;
        _img.enabled = false;
    }
}
