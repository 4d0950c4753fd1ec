/*
 * Drives float, color and int properties on this object's own material, taken from its Renderer
 * or, failing that, its UI Graphic. Float changes can run after a delay along one of the
 * serialized curves. Each runs as a coroutine stored under its shader property ID, so a new change
 * to the same property stops the previous one. Color and int writes, and float reads, go straight
 * to the material.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 同じオブジェクトの Renderer または UI の Graphic のマテリアルのプロパティを変更するスクリプト
/// VFXParamChanger のマテリアル版
/// </summary>
public class ShaderPropertyChanger : MonoBehaviour
{
    #region 変数一覧

    /// <summary>
    /// Values for curveIndex: 0 is ease-in-out, 1 is ease-in (flat start, slope 2 at the end), 2 is
    /// ease-out (slope 2 at the start), and 3 is linear.
    /// </summary>
    [SerializeField] private List<AnimationCurve> _curves = new()
    {
        AnimationCurve.EaseInOut(0, 0, 1, 1),
        new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 2, 0)),  // ease-in
        new AnimationCurve(new Keyframe(0, 0, 0, 2), new Keyframe(1, 1, 0, 0)),  // ease-out
        AnimationCurve.Linear(0, 0, 1, 1)
    };

    private Material _material;
    /// <summary>
    /// Holds at most one running coroutine per property ID; an entry is removed when its change is
    /// replaced or finishes.
    /// </summary>
    private Dictionary<int, Coroutine> _coroutineDic = new();

    #endregion

    private void Awake()
    {
        // Renderer ならそのインスタンスのマテリアル、UI の Graphic なら複製したマテリアルを差し替えて使う
        if (TryGetComponent(out Renderer renderer))
        {
            // Reading Renderer.material gives this renderer its own material instance, so edits
            // don't reach other objects sharing the asset.
            _material = renderer.material;
        }
        else
        {
            // Without a Renderer, a Graphic must be present; its material is copied and assigned
            // back so edits stay on this element.
            Graphic graphic = GetComponent<Graphic>();
            _material = new Material(graphic.material);
            graphic.material = _material;
        }
    }

    private void OnDestroy()
    {
        Destroy(_material);
    }

    #region Shader Property

    public void SetFloat(int propertyID, float value)
    {
        // Going through ChangeFloat with no delay or duration also cancels any running change of
        // this property.
        ChangeFloat(propertyID, 0, value, value, 0);
    }

    public float GetFloat(int propertyID)
    {
        return _material.GetFloat(propertyID);
    }

    public float GetFloat(string propertyName)
    {
        return _material.GetFloat(propertyName);
    }

    public void SetColor(string propertyName, Color value)
    {
        _material.SetColor(propertyName, value);
    }

    public void SetInt(string propertyName, int value)
    {
        _material.SetInt(propertyName, value);
    }

    #endregion

    #region ChangeFloat

    /// <summary>
    /// 指定された待機秒数の後、start から target まで duration かけて値を変更する。
    /// 同じプロパティで実行中の変更は止めて置き換える。待機秒数とdurationが0以下だと即座にtargetの値になる
    /// curveIndexが範囲外だと線形で変更する
    /// </summary>
    public void ChangeFloat(int propertyID, float delaySeconds, float start, float target, float duration, int curveIndex = -1)
    {
        if (_coroutineDic.TryGetValue(propertyID, out Coroutine running))
        {
            StopCoroutine(running);
            _coroutineDic.Remove(propertyID);
        }
        // Only when both are zero or less. A delay with zero duration still waits, then skips the
        // loop and sets the target.
        if (delaySeconds <= 0 && duration <= 0)
        {
            _material.SetFloat(propertyID, target);
            return;
        }
        _coroutineDic[propertyID] = StartCoroutine(ChangeFloatCoroutine(propertyID, delaySeconds, start, target, duration, curveIndex));
    }

    public void ChangeFloat(string propertyName, float delaySeconds, float start, float target, float duration, int curveIndex = -1)
    {
        ChangeFloat(Shader.PropertyToID(propertyName), delaySeconds, start, target, duration, curveIndex);
    }

    private IEnumerator ChangeFloatCoroutine(int propertyID, float delaySeconds, float start, float target, float duration, int curveIndex)
    {
        if (delaySeconds > 0)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        float elapsed = 0;
        // Any other index, including the default -1, gives linear progress.
        bool canUseCurve = 0 <= curveIndex && curveIndex < _curves.Count;
        while (elapsed < duration)
        {
            float time = Mathf.Clamp01(elapsed / duration);
            if (canUseCurve)
            {
                time = _curves[curveIndex].Evaluate(time);
            }
            // Unclamped because curve values may leave 0..1. The passed start is used, not the
            // current value. Example: start 2, target 6, duration 1, elapsed 0.25, linear gives 3.
            _material.SetFloat(propertyID, Mathf.LerpUnclamped(start, target, time));

            elapsed += Time.deltaTime;
            yield return null;
        }

        // Sets the exact target after the last frame, then drops the finished entry.
        _material.SetFloat(propertyID, target);
        _coroutineDic.Remove(propertyID);
    }

    #endregion
}
