/*
 * Builds a ring of 48 thin rays in a container, spins the container slowly and grows the rays from
 * zero length in four staggered waves. Awake must fill the ray list before any grow, since the
 * coroutine indexes rays 0 to 47. ResetAtBattlePhaseStart collapses every ray and starts a grow,
 * and ScaleSunLine keeps at most one grow running at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SunburstController : MonoBehaviour
{
    #region SerializeField

    [SerializeField] private RectTransform _sunContainerRT;
    [SerializeField] private RectTransform _sunLinePrefabRT;

    #endregion

    #region Private

    private List<RectTransform> _sunLineRTList = new List<RectTransform>();
    private float _sunlineHeightEven; // 偶数番目の光線の長さ
    private float _sunlineHeightOdd; // 奇数番目の光線の長さ
    private Coroutine _coroutine;

    #endregion

    private void Awake()
    {
        _sunlineHeightEven = 128f;
        _sunlineHeightOdd = 106f;

        for (var r = 0; r < 48; r++)
        {
            // Rays come in pairs 5 degrees apart, with a pair every 15 degrees: r=0 gives 0, r=1
            // gives -5 (355 after Repeat), r=2 gives -15 and r=3 gives -20, so 24 pairs fill the
            // full circle.
            var angle = r % 2 == 0 ? r * (360f / 48) * -1 : (r - 1) * (360f / 48) * -1 - 5f; // -0.0f, -5.0f, -15.0f, -20.0f, -30.0f, -35.0f, ...
            angle = Mathf.Repeat(angle, 360f); // 0~360未満に収める
            var rot = Quaternion.Euler(0f, 0f, angle);
            var newSunLine = Instantiate(_sunLinePrefabRT, Vector3.zero, rot, _sunContainerRT);
            // Resetting localPosition centres every ray on the container, whatever world-space
            // point it was spawned at.
            newSunLine.localPosition = Vector3.zero;
            _sunLineRTList.Add(newSunLine);

            var sunlineHeight = r % 2 == 0 ? _sunlineHeightEven : _sunlineHeightOdd;
            newSunLine.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sunlineHeight);
            newSunLine.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 1.6f);
            // A y scale of 0 keeps each ray invisible until a grow raises it.
            newSunLine.localScale = new Vector3(1f, 0f, 1f);
        }
    }

    private void Update()
    {
        // Scaled delta time makes this -5 degrees per second, so the spin slows along with
        // Time.timeScale.
        _sunContainerRT.Rotate(0f, 0f, -5f * Time.deltaTime);
    }

    public void ScaleSunLine(float delaySeconds, float targetValue, float duration)
    {
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }

        _coroutine = StartCoroutine(ScaleSunLineCoroutine(delaySeconds, targetValue, duration));
    }

    private IEnumerator ScaleSunLineCoroutine(float delaySeconds, float targetValue, float duration)
    {
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        // Wave i moves the 12 rays whose index is i modulo 4, spaced 30 degrees apart; waves run
        // one after another, so a whole grow lasts four durations, 0.4 seconds for a duration of
        // 0.1.
        for (var i = 0; i < 4; i++)
        {
            var elapsedTime = 0f;
            var startY = _sunLineRTList[i].localScale.y;
            // A duration of zero or less skips this loop, so only ray i gets set to the target
            // below.
            while (elapsedTime < duration)
            {
                elapsedTime += Time.deltaTime;
                var t = Mathf.Clamp01(elapsedTime / duration);
                var newScaleY = Mathf.Lerp(startY, targetValue, t);
                _sunLineRTList[i].localScale = new Vector3(1f, newScaleY, 1f);
                _sunLineRTList[i + 4].localScale = new Vector3(1f, newScaleY, 1f);
                _sunLineRTList[i + 8].localScale = new Vector3(1f, newScaleY, 1f);
                _sunLineRTList[i + 12].localScale = new Vector3(1f, newScaleY, 1f);
                _sunLineRTList[i + 16].localScale = new Vector3(1f, newScaleY, 1f);
                _sunLineRTList[i + 20].localScale = new Vector3(1f, newScaleY, 1f);
                _sunLineRTList[i + 24].localScale = new Vector3(1f, newScaleY, 1f);
                _sunLineRTList[i + 28].localScale = new Vector3(1f, newScaleY, 1f);
                _sunLineRTList[i + 32].localScale = new Vector3(1f, newScaleY, 1f);
                _sunLineRTList[i + 36].localScale = new Vector3(1f, newScaleY, 1f);
                _sunLineRTList[i + 40].localScale = new Vector3(1f, newScaleY, 1f);
                _sunLineRTList[i + 44].localScale = new Vector3(1f, newScaleY, 1f);
                yield return null;
            }

            _sunLineRTList[i].localScale = new Vector3(1f, targetValue, 1f);
        }

        _coroutine = null;
    }

    /// <summary>
    /// Every ray restarts from zero; coming from the prologue each wave takes 0.1 seconds,
    /// otherwise 0.06, giving 0.4 or 0.24 seconds in all.
    /// </summary>
    public void ResetAtBattlePhaseStart(SceneController.GamePhase fromPhase)
    {
        for (var i = 0; i < _sunLineRTList.Count; i++)
        {
            _sunLineRTList[i].localScale = new Vector3(1f, 0f, 1f);
        }

        if (fromPhase == SceneController.GamePhase.Prologue)
        {
            ScaleSunLine(0f, 1f, 0.1f);
        }
        else
        {
            ScaleSunLine(0f, 1f, 0.06f);
        }
    }
}
