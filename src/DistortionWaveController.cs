/*
 * Plays a one-shot distortion on an Image. After an optional delay, PlayDistortion shows the image
 * at a random rotation and starts a ChangeFloat on the _CountTime shader property. After _lifetime
 * seconds it hides the image and sets _CountTime to 0. A repeated play restarts the delayed start
 * and replaces the pending clear, so only the latest play's clear runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ShaderPropertyChanger))]
public class DistortionWaveController : MonoBehaviour
{
    [SerializeField] private float _delaySeconds;
    [SerializeField] private float _lifetime = 2f;
    private Image _image;
    private ShaderPropertyChanger _spc;
    private int _countTimeID;
    private Coroutine _delayCoroutine, _clearDistortionCoroutine;

    private void Awake()
    {
        _image = GetComponent<Image>();
        // Cached as an int ID once so every shader property call skips the string lookup.
        _countTimeID = Shader.PropertyToID("_CountTime");
    }

    private void Start()
    {
        _spc = GetComponent<ShaderPropertyChanger>();
        // With zero delay the clear runs without yielding, so the image is hidden as soon as Start
        // runs.
        ClearAfterDelay();
    }

    public void PlayDistortion()
    {
        if (_delayCoroutine != null)
        {
            StopCoroutine(_delayCoroutine);
            _delayCoroutine = null;
        }
        _delayCoroutine = StartCoroutine(PlayDistortionCoroutine(_delaySeconds));
    }

    private IEnumerator PlayDistortionCoroutine(float delaySeconds)
    {
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }
        _image.enabled = true;
        RectTransform rt = GetComponent<RectTransform>();
        // Random.value lies in 0..1, giving a Z rotation anywhere from 0 to 360 degrees for each
        // wave.
        float randAngle = Random.value * 360f;
        rt.localEulerAngles = new Vector3(0f, 0f, randAngle);
        _spc.ChangeFloat(_countTimeID, 0f, 0f, 1f, _lifetime, 3);
        ClearAfterDelay(_lifetime);
        _delayCoroutine = null;
    }

    private void ClearAfterDelay(float delaySeconds = 0f)
    {
        if (_clearDistortionCoroutine != null)
        {
            StopCoroutine(_clearDistortionCoroutine);
            _clearDistortionCoroutine = null;
        }
        _clearDistortionCoroutine = StartCoroutine(ClearCorotuine(delaySeconds));
    }

    private IEnumerator ClearCorotuine(float delaySeconds)
    {
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }
        _image.enabled = false;
        _spc.SetFloat(_countTimeID, 0f);
        _clearDistortionCoroutine = null;
    }
}
