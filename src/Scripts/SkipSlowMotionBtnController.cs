/*
 * Shows a skip button once slow time has run at least _waitTime and the arrow is past the enemy
 * without having hit it, polling these conditions in Update. Showing waits _passedEnemyDelay in
 * unscaled seconds before making the button clickable, and HideBtn cancels that pending reveal if
 * it is still waiting. A click restores normal time, runs a chained motion blur change, adjusts
 * chromatic aberration, disables depth of field and fades the current sound. The pointer handlers
 * only change alpha, and _hasDowned stops enter and exit from doing so while the button is held.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkipSlowMotionBtnController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private ArrowController _arrowController = null;
    [SerializeField] private TimeManager _timeManager = null;
    [SerializeField] private PostFXController _globalPostFXController = null;
    [SerializeField] private SoundController _soundController = null;
    [Space]
    [SerializeField] private float _waitTime = 2f;
    [SerializeField] private float _passedEnemyDelay = 1f;

    private CanvasGroupController _cgc = null;
    private bool _hasShown = false;
    private bool _hasDowned = false;
    private Coroutine _showBtnCoroutine = null;
    private PointerEventData _pointer = null;
    private readonly List<RaycastResult> _results = new List<RaycastResult>();

    private void Awake()
    {
        _cgc = GetComponent<CanvasGroupController>();
        GetComponent<Button>().onClick.AddListener(() => { SkipSlowMotion(); });
    }

    private void Start()
    {
        _cgc.SetInteractableAndRaycast(false);
        _cgc.ChangeAlpha(0f, 0f, 0f);
    }

    private void Update()
    {
        // Once shown, Update only watches for the enemy hit. After HideBtn clears _hasShown, the
        // checks below can show the button again if they still pass.
        if (_hasShown)
        {
            if(_arrowController.HasCalledOnEnemyHit)
            {
                HideBtn();
                return;
            }
            return;
        }
        if(_timeManager.ElapsedSlowTime < _waitTime) return;
        // A hit already registered blocks showing, even if the arrow also counts as beyond the
        // enemy.
        if(_arrowController.HasCalledOnEnemyHit) return;
        if(_arrowController.IsBeyondEnemy)
        {
            ShowBtn();
        }
    }

    private void ShowBtn()
    {
        _hasShown = true;
        // The handle is kept so HideBtn can stop a reveal that has not fired yet. Without that,
        // the button could turn interactive after it was hidden.
        _showBtnCoroutine = StartCoroutine(DelayCoroutine(_passedEnemyDelay,() =>
        {
            _cgc.SetInteractableAndRaycast(true);
            _cgc.ChangeAlpha(0f, 0.65f, 0.5f, ignoreTimeScale: true);
            // Clearing the handle here tells HideBtn there is nothing left to stop.
            _showBtnCoroutine = null;
        }));
    }

    public void HideBtn(float duration = 0f)
    {
        // This is reset before the _hasShown check so a held state never survives a hide, even
        // when the button was never shown.
        _hasDowned = false;
        if(!_hasShown) return;
        if(_showBtnCoroutine != null)
        {
            StopCoroutine(_showBtnCoroutine);
            _showBtnCoroutine = null;
        }
        _cgc.SetInteractableAndRaycast(false);
        _cgc.ChangeAlpha(0f, 0f, duration, ignoreTimeScale: true);
        _hasShown = false;
    }

    private void SkipSlowMotion()
    {
        _timeManager.SetNormalTime();
        _globalPostFXController.SetComponentActive<MotionBlur>(true);
        // The outer completion callback starts the second SetFloatProperty step, and its own
        // callback turns MotionBlur off. That makes the two steps run in order and removes the
        // component only after both finish.
        _globalPostFXController.SetFloatProperty<MotionBlur>(
            mb => mb.intensity,
            1f,
            0f,
            0f,
            0,
            false,
            () =>
            {
                _globalPostFXController.SetFloatProperty<MotionBlur>(
                    mb => mb.intensity,
                    0f,
                    1f,
                    0f,
                    0,
                    false,
                    () =>
                    {
                        _globalPostFXController.SetComponentActive<MotionBlur>(false);
                    }
                );
            }
        );
        _globalPostFXController.SetChromaticAberration(0f, 0.2f);
        _globalPostFXController.SetComponentActive<DepthOfField>(false);

        _soundController.FadeOutCurrentSound(1f);
        _soundController.PlayBtnClickSound();
    }

    public void OnPointerDown(PointerEventData pointerEventData)
    {
        if(!_hasShown) return;
        _hasDowned = true;
    }

    public void OnPointerUp(PointerEventData pointerEventData)
    {
        if(!_hasShown) return;
        _hasDowned = false;

        // Releasing outside the button returns it to the 0.65 resting value used by pointer exit.
        // Releasing over it leaves the alpha as it is.
        if(!CheckOnPointer())
            _cgc.ChangeAlpha(0f, 0.65f, 0.2f, ignoreTimeScale: true);
    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        if(!_hasShown) return;
        // While the button is held, enter and exit leave alpha alone, so dragging off and back
        // does not flicker it.
        if(_hasDowned) return;

        _cgc.ChangeAlpha(0f, 1f, 0.1f, ignoreTimeScale: true);
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        if(!_hasShown) return;
        if(_hasDowned) return;

        _cgc.ChangeAlpha(0f, 0.65f, 0.2f, ignoreTimeScale: true);
    }

    /// <summary>
    /// The PointerEventData and result list are cached and reused, so repeated checks do not
    /// allocate new ones. The method reads the legacy Input.mousePosition.
    /// </summary>
    private bool CheckOnPointer()
    {
        bool isOnPointer = false;
        if (_pointer == null)
        {
            _pointer = new PointerEventData(EventSystem.current);
        }
        _pointer.position = Input.mousePosition;

        _results.Clear();

        EventSystem.current.RaycastAll(_pointer, _results);

        for (int i = 0; i < _results.Count; i++)
        {
            // Only a hit on this exact GameObject counts. A hit on a child graphic of the button
            // returns false.
            if (_results[i].gameObject == gameObject)
            {
                isOnPointer = true;
            }
        }
        return isOnPointer;
    }

    private IEnumerator DelayCoroutine(float delaySeconds, System.Action act)
    {
        // A realtime wait counts unscaled seconds, so Time.timeScale does not stretch the delay
        // during slow motion.
        yield return new WaitForSecondsRealtime(delaySeconds);
        act?.Invoke();
    }
}
