/*
 * Shows a remaining-mana count through SetNumberText and keeps _remainingManaValue in step with
 * the displayed number. SetManaAmount sets the value at once. SubtractManaAmount either subtracts
 * immediately or starts one coroutine that waits, then counts down over a duration along an
 * optional curve. Only one countdown runs at a time: each new call stops the old one, and
 * SubtractManaAmount carries its unfinished part into the new amount. Reaching zero switches the
 * text's submesh material to an empty color and power, and a nonzero SetManaAmount restores white
 * with power 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Mathematics;
using UnityEngine;

public class RemainingManaController : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _textMP;
    /// <summary>
    /// Easing curves picked by curveIndex in the countdown; an index outside this list means the
    /// countdown is linear.
    /// </summary>
    [SerializeField] private List<AnimationCurve> _curves = new List<AnimationCurve>
    {
        AnimationCurve.EaseInOut(0f, 0f, 1f, 1f),
        new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 2f, 0f)),
        new AnimationCurve(new Keyframe(0f, 0f, 0f, 2f), new Keyframe(1f, 1f, 0f, 0f))
    };
    [SerializeField] private SetNumberText _setNumberText;

    private Coroutine _textCoroutine;
    private int _textTargetValue; // 実行中の減算の目標値

    private int _remainingManaValue;
    public int RemainingManaValue => _remainingManaValue;

    public void SetManaAmount(int value)
    {
        if (_textCoroutine != null)
        {
            StopCoroutine(_textCoroutine);
            _textCoroutine = null;
        }

        _setNumberText.Value = value;
        _remainingManaValue = value;

        if (_remainingManaValue == 0)
        {
            SetEmptyColorSubMesh();
        }
        else
        {
            SetDefaultColorSubMesh();
        }
    }

    public void SubtractManaAmount(float delaySeconds, int value, float duration = 0f, int curveIndex = -1)
    {
        if (_textCoroutine != null)
        {
            StopCoroutine(_textCoroutine);
            _textCoroutine = null;
            // Example: a countdown from 50 toward 30 stopped at 42 leaves 12 undone, so a new
            // request of 10 becomes 22 and the display ends at 20.
            value += _setNumberText.Value - _textTargetValue; // 実行中の減算の残りも引く
        }

        // Once the value is zero, further subtractions are ignored.
        if (_remainingManaValue == 0)
        {
            return;
        }

        if (delaySeconds == 0 && duration == 0)
        {
            int result = _setNumberText.Value - value;
            result = result < 0 ? 0 : result;
            _setNumberText.Value = result;
            _remainingManaValue = result;

            if (_remainingManaValue == 0)
            {
                SetEmptyColorSubMesh();
            }
        }
        else
        {
            // The target is stored before the coroutine starts so that a later call can work out
            // how much of this subtraction is still pending.
            _textTargetValue = Mathf.Max(_setNumberText.Value - value, 0);
            _textCoroutine = StartCoroutine(SubtractManaAmountCoroutine(delaySeconds, value, duration, curveIndex));
        }
    }

    private IEnumerator SubtractManaAmountCoroutine(float delaySeconds, int value, float duration, int curveIndex = -1)
    {
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        float elapsedTime = 0f;
        bool canUseCurve = true;

        // Start and target are read after the delay, from whatever the display shows at that
        // moment.
        int startNum = _setNumberText.Value;
        int targetNum = startNum - value;

        targetNum = targetNum < 0 ? 0 : targetNum;

        if (curveIndex < 0 || curveIndex >= _curves.Count)
        {
            canUseCurve = false;
        }

        // Example without a curve: subtracting 40 from 100 over 1 second gives Lerp 80 at 0.5
        // seconds, and values are floored. With a zero duration the loop is skipped and the target
        // is set directly.
        while (elapsedTime < duration)
        {
            var valueNormalization = Mathf.Clamp01(elapsedTime / duration);

            if (canUseCurve)
            {
                valueNormalization = _curves[curveIndex].Evaluate(valueNormalization);
            }

            float currentNum = Mathf.Lerp(startNum, targetNum, valueNormalization);
            _setNumberText.Value = Mathf.FloorToInt(currentNum);
            _remainingManaValue = Mathf.FloorToInt(currentNum);

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The exact target is set after the loop, since the last floored frame value can stop
        // short of it.
        _setNumberText.Value = targetNum;
        _remainingManaValue = targetNum;

        if (_remainingManaValue == 0)
        {
            SetEmptyColorSubMesh();
        }

        _textCoroutine = null;
    }

    private void SetEmptyColorSubMesh()
    {
        var color = new Color(0.6f, 0f, 0f);
        var power = 3.0f;

        // Before TMP has created its submesh child there is nothing to recolor, so the change is
        // retried one frame later.
        if (transform.childCount > 0)
        {
            SetSubMeshColor(color, power);   
        }
        else
        {
            // SetText前にここの処理が実行されるので、コルーチンで１フレーム待つことで回避
            StartCoroutine(WaitAndSetSubMeshColor(color, power));
        }
    }

    private void SetDefaultColorSubMesh()
    {
        var color = Color.white;
        var power = 1.0f;

        if (transform.childCount > 0)
        {
            SetSubMeshColor(color, power);
        }
        else
        {
            // SetText前にここの処理が実行されるので、コルーチンで１フレーム待つことで回避
            StartCoroutine(WaitAndSetSubMeshColor(color, power));
        }
    }

    private void SetSubMeshColor(Color color, float power)
    {
        // The submesh's shared material is changed, so the color and power apply to every object
        // using that material, not only this text.
        var subMesh = transform.GetChild(0).GetComponent<TMPro.TMP_SubMeshUI>();

        Material material = subMesh.sharedMaterial;
        material.SetColor("_Color", color);
        material.SetFloat("_DiffusePower", power);
    }

    private IEnumerator WaitAndSetSubMeshColor(Color color, float power)
    {
        // If the child still does not exist after one frame, the color change is dropped.
        yield return null;

        if (transform.childCount > 0)
        {
            SetSubMeshColor(color, power);
        }
    }

    void OnApplicationQuit()
    {
        // Resets the shared material to white and power 1 on quit so the empty color is not left
        // on it.
        SetDefaultColorSubMesh();
    }
}
