/*
 * Shows and hides a swirl effect: ShowSwirl grows this object and a shockwave transform and starts
 * skybox, lightning and music effects, and HideSwirl shrinks them while spinning faster. Each ID's
 * scale tween is stored in _namedCoroutines, so a new tween for that ID stops the old one, while
 * rotation speed has its own single coroutine. Update spins both transforms at _rotateSpeed once
 * ShowSwirl enables rotation, and the Y and U keys trigger show and hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SwirlController : MonoBehaviour
{
    #region Enum

    public enum ID
    {
        Container = 0,
        Shockwave = 1,
    }

    #endregion

    #region SerializeField

    [Header("Scale")]
    [SerializeField] private float _containerTargetScale = 1f;
    [SerializeField] private float _shockwaveTargetScale = 50f;

    [Header("Rotation")]
    [SerializeField] private float _showRotSpeedMax = 200f;
    [SerializeField] private float _hideRotSpeedMax = 200f;

    [Header("Duration")]
    [SerializeField] private float _showDuration = 4f;
    [SerializeField] private float _hideDuration = 2f;

    /// <summary>
    /// Easing curves picked by index: 0 eases in and out, 1 starts flat and ends steep (end
    /// in-tangent 2), and 2 starts steep and ends flat. An out-of-range index means plain linear
    /// interpolation.
    /// </summary>
    [SerializeField] private List<AnimationCurve> _curves = new List<AnimationCurve>()
    {
        AnimationCurve.EaseInOut(0, 0, 1, 1),
        new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 2, 0)),
        new AnimationCurve(new Keyframe(0, 0, 0, 2), new Keyframe(1, 1, 0, 0))
    };

    [SerializeField] private List<CircleLightningController> _swirlLightningController = new List<CircleLightningController>();

    [Space]
    [Header("Transform")]
    [SerializeField] private Transform _swirlTr;
    [SerializeField] private Transform _shockwaveTr;

    [SerializeField] private SkyboxPropertyChanger _skyboxPropertyChanger;

    [SerializeField] private SoundController _soundController;

    #endregion

    #region Private

    /// <summary>
    /// Holds the running scale coroutine for each ID, or null; InitNamedCoroutines adds a key for
    /// every ID in Awake.
    /// </summary>
    private Dictionary<ID, Coroutine> _namedCoroutines = new Dictionary<ID, Coroutine>();
    private bool _isRotationEnabled;
    private float _rotateSpeed;
    private Coroutine _changeRotateSpeedCoroutine;
    private CameraBillboard _cameraBillboard;

    #endregion

    private void Awake()
    {
        // 生成直後はスケールゼロだけど、手動でスケールを設定した場合でもそのままの大きさで（0~1）スケール調整するようにする
        transform.localScale = Vector3.zero;

        InitNamedCoroutines();
        _cameraBillboard = GetComponent<CameraBillboard>();
        // The GameObject needs a CameraBillboard component, which stays off until ShowSwirl
        // enables it.
        _cameraBillboard.enabled = false;
    }
    
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Y))
        {
            ShowSwirl();
        }

        if (Input.GetKeyDown(KeyCode.U))
        {
            HideSwirl();
        }
        
        if (_isRotationEnabled)
        {
            RotateSwirlAndShockwave();
        }
    }

    public void ShowSwirl()
    {
        _skyboxPropertyChanger.FadeOutExposure(_showDuration);
        _cameraBillboard.enabled = true;
        // With curve 0 over 4 seconds by default, the container grows from its current scale to 1
        // and the shockwave to 50, while the spin slows from 200 to 0 degrees per second.
        ChangeScale(ID.Container, _containerTargetScale, _showDuration, 0);
        ChangeScale(ID.Shockwave, _shockwaveTargetScale, _showDuration, 0);
        _isRotationEnabled = true;
        ChangeRotateSpeed(_showRotSpeedMax, 0f, _showDuration, 0);

        foreach (var controller in _swirlLightningController)
        {
            controller.ShowLightning();
        }

        _soundController.PlaySwirlBGM();
    }

    public void HideSwirl()
    {
        _skyboxPropertyChanger.ResetExposure(_hideDuration);
        // Curve 1 starts slow and finishes fast; the shockwave ends at 21 rather than 0, and
        // rotation stays enabled while the spin rises from 0 to 200.
        ChangeScale(ID.Container, 0f, _hideDuration, 1);
        ChangeScale(ID.Shockwave, 21f, _hideDuration, 1);
        ChangeRotateSpeed(0f, _hideRotSpeedMax, _hideDuration, 1);
    }

    public void DestroySwirl()
    {
        // A zero duration snaps the container to scale 0 at once instead of starting a coroutine.
        ChangeScale(ID.Container, 0f, 0f, -1);
        StopAndClearAllNamedCoroutines();
        if (_changeRotateSpeedCoroutine != null)
        {
            StopCoroutine(_changeRotateSpeedCoroutine);
            _changeRotateSpeedCoroutine = null;
        }
        Destroy(gameObject);
    }
    
    private void RotateSwirlAndShockwave()
    {
        // Speed is in degrees per second of scaled time, and the same delta goes to both
        // transforms so they turn together.
        var zRot = new Vector3(0f, 0f, Time.deltaTime * _rotateSpeed);
        _swirlTr.localEulerAngles += zRot;
        _shockwaveTr.localEulerAngles += zRot;
    }

    private void ChangeRotateSpeed(float from, float to, float duration, int curveIndex)
    {
        if (_changeRotateSpeedCoroutine != null)
        {
            StopCoroutine(_changeRotateSpeedCoroutine);
            _changeRotateSpeedCoroutine = null;
        }

        // A zero duration sets the speed directly and leaves no coroutine running.
        if (duration == 0f)
        {
            _rotateSpeed = to;
        }
        else
        {
            _changeRotateSpeedCoroutine = StartCoroutine(ChangeRotateSpeedCoroutine(from, to, duration, curveIndex));
        }
    }

    private IEnumerator ChangeRotateSpeedCoroutine(float from, float to, float duration, int curveIndex)
    {
        var elapsedTime = 0f;
        var canUseCurve = true;
        if (curveIndex < 0 || curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        while (elapsedTime < duration)
        {
            // t is computed before elapsedTime advances, so the first frame uses t = 0; with curve
            // 0, halfway through a 200-to-0 change gives t = 0.5 and a speed of 100.
            var t = Mathf.Clamp01(elapsedTime / duration);
            if (canUseCurve)
            {
                t = _curves[curveIndex].Evaluate(t); // curveを適用する
            }
            _rotateSpeed = Mathf.Lerp(from, to, t);

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The loop can end before t reaches 1, so the exact end value is set here.
        _rotateSpeed = to;
        _changeRotateSpeedCoroutine = null;
    }

    private void ChangeScale(ID id, float scaleFact, float duration, int curveIndex = -1)
    {
        StopNamedCoroutine(id);

        if (duration == 0f)
        {
            GetTransform(id).localScale = Vector3.one * scaleFact;
            _namedCoroutines[id] = null;
            return;
        }

        _namedCoroutines[id] = StartCoroutine(ChangeScaleCoroutine(id, scaleFact, duration, curveIndex));
    }

    private IEnumerator ChangeScaleCoroutine(ID id, float scaleFact, float duration, int curveIndex = -1)
    {
        var elapsedTime = 0f;
        var tr = GetTransform(id);
        // Starting from the current scale lets a tween that interrupts another one continue from
        // wherever that one stopped.
        var startScale = tr.localScale;
        var targetScale = Vector3.one * scaleFact;
        var canUseCurve = true;
        if (curveIndex < 0 || curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        while (elapsedTime < duration)
        {
            var t = Mathf.Clamp01(elapsedTime / duration);
            if (canUseCurve)
            {
                t = _curves[curveIndex].Evaluate(t); // curveを適用する
            }
            tr.localScale = Vector3.Lerp(startScale, targetScale, t);

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        tr.localScale = targetScale;
        // Clears this ID's entry so a later call finds no running coroutine to stop.
        StopNamedCoroutine(id);
    }

    private void InitNamedCoroutines()
    {
        foreach (ID enumId in Enum.GetValues(typeof(ID)))
        {
            _namedCoroutines[enumId] = null;
        }
    }

    private void StopNamedCoroutine(ID id)
    {
        // dictionaryにidがある＋nullでない、という条件でcoroutineを止める
        if (_namedCoroutines.TryGetValue(id, out var namedCoroutine) && namedCoroutine != null)
        {
            StopCoroutine(namedCoroutine);
            _namedCoroutines[id] = null;
        }
    }

    /// <summary>
    /// StopAllCoroutines()だとidの保持などの管理処理がおかしくなるので、クリアするときはこれを使うこと
    /// </summary>
    public void StopAndClearAllNamedCoroutines()
    {
        // The keys are copied to a list first because StopNamedCoroutine writes to the dictionary
        // during the loop.
        foreach (var key in _namedCoroutines.Keys.ToList())
        {
            StopNamedCoroutine(key);
        }
    }

    private Transform GetTransform(ID id)
    {
        // Container maps to this object's own transform, while only _swirlTr and _shockwaveTr are
        // rotated; an ID with no case here throws.
        return id switch
        {
            ID.Container => transform,
            ID.Shockwave => _shockwaveTr,
            _            => throw new ArgumentOutOfRangeException()
        };
    }
}
