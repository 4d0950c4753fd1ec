/*
 * Spawns a short pooled effect at the pointer on each left click, or when the first touch begins
 * on mobile platforms. Start caches this object's Canvas, RectTransform and world camera, then
 * builds a pool. The pool's Get callback parents the effect to the modal canvas when that canvas
 * is enabled and to the pointer canvas otherwise, then places, rotates and activates it. Each
 * effect receives a callback that returns it to the pool, so the effect itself decides when it is
 * released.
 */
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;

public class PointerEffectController : MonoBehaviour
{
    [SerializeField] private PointerEffectObject _effectPrefab;
    [SerializeField] private Canvas _modalCanvas;

    private ObjectPool<PointerEffectObject> _objectPool;
    private Canvas _pointerCanvas;
    private RectTransform _pointerCanvasRT;
    private Camera _uiCamera;

    private void Start()
    {
        _pointerCanvas = GetComponent<Canvas>();
        _pointerCanvasRT = GetComponent<RectTransform>();
        _uiCamera = _pointerCanvas.worldCamera;

        // Get creates a new object whenever none is waiting in the pool, so more than three
        // effects can be alive at once. maxSize only caps how many released ones are kept; any
        // released beyond that go to OnDestroyObject.
        _objectPool = new ObjectPool<PointerEffectObject>(
            createFunc: () => OnCreateObject(),
            actionOnGet: (obj) => OnGetObject(obj),
            actionOnRelease: (obj) => OnReleaseObject(obj),
            actionOnDestroy: (obj) => OnDestroyObject(obj),
            defaultCapacity: 3,
            maxSize: 3
        );
    }

    private PointerEffectObject GetEffect() => _objectPool.Get();

    private PointerEffectObject OnCreateObject() => Instantiate(_effectPrefab, transform);

    private void OnGetObject(PointerEffectObject effectObject)
    {
        if (_modalCanvas.enabled)
        {
            effectObject.transform.SetParent(_modalCanvas.transform, false);
            effectObject.gameObject.layer = 15;
        }
        else
        {
            effectObject.transform.SetParent(_pointerCanvas.transform, false);
            effectObject.gameObject.layer = 5;
        }

        RectTransform effectObjectRT = effectObject.GetComponent<RectTransform>();
        effectObjectRT.anchoredPosition = GetMousePositon();

        // One of four quarter turns is picked. For example, Random.Range(0, 4) returning 2 gives
        // 180 degrees.
        float[] angles = { 0f, 90f, 180f, 270f };
        int index = Random.Range(0, angles.Length);
        float randomAngle = angles[index];
        effectObjectRT.localRotation = Quaternion.Euler(0f, 0f, randomAngle);

        effectObject.Initialize(() => _objectPool.Release(effectObject));
        effectObject.SetCanvas(_pointerCanvas, _modalCanvas);

        effectObject.gameObject.SetActive(true);
    }
    /// <summary>
    /// Nothing is done here because the effect deactivates itself right after it invokes the
    /// release callback.
    /// </summary>
    private void OnReleaseObject(PointerEffectObject effectObject) { }

    private void OnDestroyObject(PointerEffectObject effectObject) { Destroy(effectObject.gameObject); }

    private void Update()
    {
        if (UnityEngine.Device.Application.isMobilePlatform)
        {
            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);
                TouchPhase phase = touch.phase;

                switch (phase)
                {
                    case TouchPhase.Began:
                        GetEffect();
                        break;
                }
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0)) GetEffect();
        }
    }

    private Vector2 GetMousePositon()
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_pointerCanvasRT, Input.mousePosition, _uiCamera, out Vector2 pos);
        return pos;
    }
}
