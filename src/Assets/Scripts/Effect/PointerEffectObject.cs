/*
 * Plays one pooled pointer effect for one second of unscaled time, tinting its Image along a
 * gradient and passing the same elapsed time to a per-instance material. Initialize must run
 * before each play to reset the timer and set the callback fired when the second is up. SetCanvas
 * supplies the two canvases that ChangeParent switches between.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PointerEffectObject : MonoBehaviour
{
    [SerializeField] private Gradient gradient;

    private Image _image;
    private Material _newMaterial;

    private float _countTime;
    private float _effectTime;

    private Action _onDisable;

    private Canvas _pointerCanvas;
    private Canvas _modalCanvas;
    private bool _hasChangedToModal;
    private bool _hasChangedToDefault;

    private void Start()
    {
        _countTime = 0;
        _effectTime = 0;

        _image = GetComponent<Image>();
        // Copying the material lets each instance set _EffectTime without changing others that
        // share the original; OnDestroy frees the copy.
        _newMaterial = new Material(_image.material);
        _image.material = _newMaterial;
    }

    private void OnDestroy()
    {
        Destroy(_newMaterial);
    }

    private void Update()
    {
        if (_countTime < 1f)
        {
            ChangeParent();

            // Unscaled time keeps the effect running when Time.timeScale is zero.
            _countTime += Time.unscaledDeltaTime;

            if (_countTime < 1f)
            {
                _image.color = gradient.Evaluate(_countTime);
                _effectTime = _countTime;
                _newMaterial.SetFloat("_EffectTime", _effectTime);
            }
            else
            {
                // Once the count reaches 1 (for example, 0.98 plus a 0.03 frame), the callback
                // runs first and then the object hides. Update then idles until Initialize resets
                // the count.
                _onDisable?.Invoke();
                gameObject.SetActive(false);
            }
        }
    }

    public void Initialize(Action onDisable)
    {
        _onDisable = onDisable;
        _countTime = 0;
        _effectTime = 0;
    }

    public void SetCanvas(Canvas pointerCanvas, Canvas modalCanvas)
    {
        _pointerCanvas = pointerCanvas;
        _modalCanvas = modalCanvas;
    }

    private void ChangeParent()
    {
        if (_modalCanvas.enabled)
        {
            // The two flags limit reparenting to once per change of the modal canvas state rather
            // than every frame.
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
}
