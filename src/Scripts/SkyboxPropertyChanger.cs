/*
 * Copies the scene skybox material at Start, so exposure changes touch only the copy and not the
 * shared asset. It then animates the "_Exposure" value toward either _lowExposure or the value
 * remembered at Start. Only one animation runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkyboxPropertyChanger : MonoBehaviour
{
    [SerializeField] private float _lowExposure = 0.6f;
    [SerializeField] private AnimationCurve _exposureCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    private Material _skyboxMaterialInstance;
    private Coroutine _exposureCoroutine;

    private float _originalExposure;

    private void Start()
    {
        if (RenderSettings.skybox != null)
        {
            // マテリアルのインスタンスを作成
            _skyboxMaterialInstance = new Material(RenderSettings.skybox);
            // RenderSettingsのスカイボックスを、作成したインスタンスに変更
            RenderSettings.skybox = _skyboxMaterialInstance;

            // ResetExposure later returns to this value. If no skybox was set, it stays 0 and
            // every exposure call is ignored.
            _originalExposure = _skyboxMaterialInstance.GetFloat("_Exposure");
        }
        else
        {
            Debug.LogWarning("No skybox material assigned.");
        }
    }

    private void ChangeExposure(float to, float duration)
    {
        if (_skyboxMaterialInstance == null) return;
        // A new request stops the running one, and the new animation starts from whatever exposure
        // value it had reached.
        if (_exposureCoroutine != null)
        {
            StopCoroutine(_exposureCoroutine);
            _exposureCoroutine = null;
        }
        _exposureCoroutine = StartCoroutine(ChangeExposureCoroutine(to, duration));
    }

    public void FadeOutExposure(float duration)
    {
        ChangeExposure(_lowExposure, duration);
    }

    public void ResetExposure(float duration)
    {
        ChangeExposure(_originalExposure, duration);
    }

    private IEnumerator ChangeExposureCoroutine(float to, float duration)
    {
        float elapsedTime = 0f;
        float from = _skyboxMaterialInstance.GetFloat("_Exposure");

        // A duration of zero or less skips the loop and jumps straight to the target. With the
        // default curve, going from 1 to 0.6 over 2 seconds gives t 0.5 at 1 second, so the value
        // is 0.8. Time.deltaTime is scaled, so a slower timeScale lengthens the fade.
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float t = Mathf.Clamp01(elapsedTime / duration);

            t = _exposureCurve.Evaluate(t);

            float value = Mathf.Lerp(from, to, t);
            _skyboxMaterialInstance.SetFloat("_Exposure", value);
            yield return null;
        }

        _skyboxMaterialInstance.SetFloat("_Exposure", to);
        _exposureCoroutine = null;
    }
}
