/*
 * Moves a particle effect to the pointer and plays it while the pointer is held, animating a
 * circle and a cross image on press and release. On mobile platforms the first touch drives it:
 * every frame with a touch moves the effect, Began starts playback and the image animation, and
 * Ended or Canceled stops them. On other platforms the left mouse button does the same, and
 * _isTouching limits dragging to presses that began with a button-down seen here. While particles
 * play, the object moves between the modal and pointer canvases as the modal canvas is enabled or
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ParticleSystemController))]
public class PointerParticleController : MonoBehaviour
{
    [Space]
    [SerializeField] private Canvas _pointerCanvas;
    [SerializeField] private Canvas _modalCanvas;
    [SerializeField] private Image _circleImage;
    [SerializeField] private Image _crossImage;
    [SerializeField] private float _pingPongSpeed = 0.1f;

    private RectTransform _pointerCanvasRT;
    private ParticleSystemController _psc;
    private RectTransform _particleRT;
    private Camera _camera;

    private bool _isTouching;

    private UIParamChanger _circleImageUIPC;
    private UIParamChanger _crossImageUIPC;

    private bool _hasChangedToModal;
    private bool _hasChangedToDefault;

    private void Awake()
    {
        _pointerCanvasRT = _pointerCanvas.GetComponent<RectTransform>();
        _psc = GetComponent<ParticleSystemController>();
        _particleRT = GetComponent<RectTransform>();
        // ScreenPointToLocalPointInRectangle expects a null camera for Screen Space Overlay
        // canvases, so the world camera is used only for the other render modes.
        _camera = (_pointerCanvas.renderMode == RenderMode.ScreenSpaceOverlay) ? null : _pointerCanvas.worldCamera;
        _circleImageUIPC = _circleImage.GetComponent<UIParamChanger>();
        _crossImageUIPC = _crossImage.GetComponent<UIParamChanger>();
        // Both images stay hidden until the first press enables them.
        _circleImage.enabled = false;
        _crossImage.enabled = false;
    }

    private void Update()
    {
        // Reparenting is checked only during playback, and the flags in ChangeParent keep it to
        // one SetParent per change of the modal canvas state.
        if (_psc.IsPlaying)
        {
            ChangeParent();
        }

        if (UnityEngine.Device.Application.isMobilePlatform)
        {
            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);
                _particleRT.anchoredPosition = GetMousePositon();
                TouchPhase phase = touch.phase;

                switch (phase)
                {
                    // タッチ開始
                    case TouchPhase.Began:
                        Play();
                        StartPingPongImageScale();
                        break;

                    // タッチ終了
                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        Stop();
                        StopPingPongImageScale();
                        break;
                }
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                //クリックした位置先にパーティクルを移動
                _particleRT.anchoredPosition = GetMousePositon();

                Play();
                StartPingPongImageScale();
                _isTouching = true;
            }
            else if (Input.GetMouseButton(0) && _isTouching)
            {
                //クリックして移動している間のパーティクルの移動
                _particleRT.anchoredPosition = GetMousePositon();
            }
            else if (Input.GetMouseButtonUp(0))
            {
                Stop();
                StopPingPongImageScale();
                _isTouching = false;
            }
        }
    }

    private void Play()
    {
        _psc.Play(0f);
    }

    private void Stop()
    {
        _psc.Stop(0f);
    }

    private void ChangeParent()
    {
        if (_modalCanvas.enabled)
        {
            if (!_hasChangedToModal)
            {
                _hasChangedToModal = true;
                _hasChangedToDefault = false;
                transform.SetParent(_modalCanvas.transform, false);
                gameObject.layer = 15;
            }
        }
        else
        {
            if (!_hasChangedToDefault)
            {
                _hasChangedToModal = false;
                _hasChangedToDefault = true;
                transform.SetParent(_pointerCanvas.transform, false);
                gameObject.layer = 5;
            }
        }
    }

    /// <summary>
    /// Converts the screen pointer position into a point local to the pointer canvas's
    /// RectTransform, which is then used directly as the particle's anchoredPosition.
    /// </summary>
    private Vector2 GetMousePositon()
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_pointerCanvasRT, Input.mousePosition, _camera, out Vector2 pos);
        return pos;
    }

    private void StartPingPongImageScale()
    {
        //ping pong させる画像
        _circleImageUIPC.ChangeLocalScale(0f, 0.9f, 0f, -1, UIParamChanger.Axis.XYZ, false);
        _circleImageUIPC.StartPingPongScale(0f, 0f, 0.9f, 1f, _pingPongSpeed, 1, UIParamChanger.Axis.XYZ, true);
        _circleImage.enabled = true;

        //画像の拡大・消滅
        _crossImageUIPC.ResetLocalScale(0, 0, -1, UIParamChanger.Axis.XYZ, false);
        _crossImageUIPC.ChangeLocalScale(0f, 0.35f, 0.3f, 2, UIParamChanger.Axis.XYZ, true);
        _crossImage.enabled = true;
    }

    /// <summary>
    /// Only the circle image is animated on release. The cross image keeps the scale change started
    /// on press, and neither image is disabled here.
    /// </summary>
    private void StopPingPongImageScale()
    {
        //画像の拡大・消滅
        _circleImageUIPC.ChangeLocalScale(0f, 0, 0.3f, 2, UIParamChanger.Axis.XYZ, true);
    }
}
