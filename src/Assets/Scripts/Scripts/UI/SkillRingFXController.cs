/*
 * Animates shader parameters on the ring effect images of up to three skills. Awake collects each
 * child Image's material in hierarchy order, and a skill number picks the material by index.
 * ChangeParameterWithPlayerLv maps a skill number and player level, each 0 to 2, to target
 * intensity, speed, scale, offset and duration. ChangeParameter then either sets these at once or
 * starts a coroutine that eases intensity, scale and offset along _curve and sets speed at the
 * end. A new transition stops the previous one. When a transition finishes while DrawBowController
 * reports HasShotRay, ResetParameter returns all three materials to defaults.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillRingFXController : MonoBehaviour
{
    /// <summary>
    /// Remaps linear progress before interpolation; the default eases in and out.
    /// </summary>
    [SerializeField] private AnimationCurve _curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    [SerializeField] private DrawBowController _drawBowController;

    private float _currentIntensityVel;
    private float _currentScaleVel;
    private Vector2 _currentOffsetVel;
    /// <summary>
    /// One entry per child, in hierarchy order, so a child's position is its skill number.
    /// </summary>
    private List<Material> _materials = new();
    private Coroutine _coroutine;
    /// <summary>
    /// Stored so the coroutine reads the same material the call selected.
    /// </summary>
    private int _skillNum;

    private void Awake()
    {
        _skillNum = 0;
        foreach (RectTransform child in GetComponent<RectTransform>())
        {
            Material mat = child.GetComponent<Image>().material;
            _materials.Add(mat);
        }
    }

    public void ChangeParameterWithPlayerLv(int skillNum, int playerLv)
    {
        _skillNum = skillNum;

        // A skill number or level outside 0 to 2 matches no case, so nothing is called and any
        // running transition continues.
        if (_skillNum == 0)
        {
            switch (playerLv)
            {
                case 0:
                    // Arguments are delay, intensity, speed, scale, offset, duration; e.g. skill 0
                    // at level 2 eases to intensity 4, scale 10 and offset (0.01, -0.18) over 0.2
                    // s, then sets speed 3.
                    ChangeParameter(0f, 1f, 1f, 1f, Vector2.zero, 1.5f);
                    break;
                case 1:
                    ChangeParameter(0f, 2f, 1.5f, 2f, Vector2.zero, 0.5f);
                    break;
                case 2:
                    ChangeParameter(0f, 4f, 3f, 10f, new Vector2(0.01f, -0.18f), 0.2f);
                    break;
            }
        }
        else if (_skillNum == 1)
        {
            switch (playerLv)
            {
                case 0:
                    ChangeParameter(0f, 1f, 1f, 1f, Vector2.zero, 0.5f);
                    break;
                case 1:
                    ChangeParameter(0f, 2.5f, 2f, 2f, Vector2.zero, 0.5f);
                    break;
                case 2:
                    ChangeParameter(0f, 5f, 3f, 12f, Vector2.zero, 0.1f);
                    break;
            }
        }
        else if (_skillNum == 2)
        {
            switch (playerLv)
            {
                case 0:
                    ChangeParameter(0f, 1f, 1f, 1f, Vector2.zero, 0.5f);
                    break;
                case 1:
                    ChangeParameter(0f, 3f, 2f, 2f, Vector2.zero, 0.5f);
                    break;
                case 2:
                    ChangeParameter(0f, 2f, 3f, 16f, Vector2.zero, 0.1f);
                    break;
            }
        }
    }

    private void ChangeParameter(float delaySeconds, float targetIntensity, float targetSpeed, float targetScale, Vector2 targetOffset, float duration)
    {
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }

        // The stop above still runs first, so an out-of-range skill number cancels the previous
        // transition without starting a new one.
        if (_skillNum > _materials.Count - 1)
        {
            return;
        }

        if (delaySeconds == 0f && duration == 0f)
        {
            Material mat = _materials[_skillNum];
            mat.SetFloat("_Intensity", targetIntensity);
            mat.SetFloat("_Scale", targetScale);
            // The instant path writes zero into the z and w of _Offset, while the animated path
            // keeps the existing ones.
            Vector4 targetOffsetVec4 = new(targetOffset.x, targetOffset.y, 0f, 0f);
            mat.SetVector("_Offset", targetOffsetVec4);
            mat.SetFloat("_Speed", targetSpeed);
            _coroutine = null;
            return;
        }

        // The coroutine takes scale before offset and speed last, so the arguments are reordered
        // here.
        _coroutine = StartCoroutine(ChangeParameterCoroutine(delaySeconds, targetIntensity, targetScale, targetOffset, targetSpeed, duration));
    }

    private IEnumerator ChangeParameterCoroutine(float delaySeconds, float targetIntensity, float targetScale, Vector2 targetOffset, float targetSpeed, float duration)
    {
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        // Start values are read after the delay so they reflect whatever an earlier transition
        // left behind.
        Material mat = _materials[_skillNum];
        float elapsedTime = 0f;
        float startIntensity = mat.GetFloat("_Intensity");
        float startScale = mat.GetFloat("_Scale");
        Vector4 startOffset4 = mat.GetVector("_Offset");
        Vector2 startOffset = new(startOffset4.x, startOffset4.y);

        while (elapsedTime < duration)
        {
            float normalizedTime = Mathf.Clamp01(elapsedTime / duration);
            // E.g. the default ease-in-out curve moves slowly near 0 and 1 and fastest around the
            // middle.
            normalizedTime = _curve.Evaluate(normalizedTime);
            float currentIntensity = Mathf.Lerp(startIntensity, targetIntensity, normalizedTime);
            mat.SetFloat("_Intensity", currentIntensity);
            float currentScale = Mathf.Lerp(startScale, targetScale, normalizedTime);
            mat.SetFloat("_Scale", currentScale);
            Vector2 currentOffset = Vector2.Lerp(startOffset, targetOffset, normalizedTime);
            Vector4 currentOffsetVec4 = new(currentOffset.x, currentOffset.y, startOffset4.z, startOffset4.w);
            mat.SetVector("_Offset", currentOffsetVec4);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        mat.SetFloat("_Intensity", targetIntensity);
        mat.SetFloat("_Scale", targetScale);
        Vector4 targetOffsetVec4 = new(targetOffset.x, targetOffset.y, startOffset4.z, startOffset4.w);
        mat.SetVector("_Offset", targetOffsetVec4);
        // Speed is not interpolated; it jumps to its target once the other values arrive.
        mat.SetFloat("_Speed", targetSpeed);

        // If the shot has already happened by the time the transition ends, the effect reverts
        // immediately.
        if (_drawBowController.HasShotRay)
        {
            ResetParameter();
        }

        _coroutine = null;
    }

    /// <summary>
    /// Restores intensity, scale and speed to 1 and offset to zero on the first three materials, so
    /// it needs at least three child Images.
    /// </summary>
    public void ResetParameter()
    {
        _materials[0].SetFloat("_Intensity", 1f);
        _materials[0].SetFloat("_Scale", 1f);
        _materials[0].SetVector("_Offset", Vector4.zero);
        _materials[0].SetFloat("_Speed", 1f);
        _materials[1].SetFloat("_Intensity", 1f);
        _materials[1].SetFloat("_Scale", 1f);
        _materials[1].SetVector("_Offset", Vector4.zero);
        _materials[1].SetFloat("_Speed", 1f);
        _materials[2].SetFloat("_Intensity", 1f);
        _materials[2].SetFloat("_Scale", 1f);
        _materials[2].SetVector("_Offset", Vector4.zero);
        _materials[2].SetFloat("_Speed", 1f);
    }
}
