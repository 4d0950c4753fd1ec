/*
 * Tweens the horizontal fill of the Image on this GameObject, either at once or through a
 * coroutine that waits, sets the fill origin and interpolates fillAmount frame by frame.
 * ChangeHorizontalFillAmount checks the Image setup, stops any tween held in _fillAmountCoroutine,
 * and then either applies the values directly or starts the coroutine, so only one tween runs at a
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Live2D.Cubism.Framework.MouthMovement;
using System.Linq;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Image))]
public class ImageFillController : MonoBehaviour
{
	/// <summary>
	/// Handle of the running tween. It is stopped before any new request and cleared when the tween
	/// finishes or when values are applied instantly.
	/// </summary>
	private Coroutine _fillAmountCoroutine;
	[SerializeField] private List<AnimationCurve> _curves = new List<AnimationCurve>(){
		AnimationCurve.EaseInOut(0,0,1,1)
	};

	/// <summary>
	/// Imageコンポーネントの、横方向の塗りつぶし割合を変更する。
	/// <para>Typeの値がFilledの時のみ可能。</para>
	/// <para>Fill Methodの値がHorizontalの時のみ可能。</para>
	/// </summary>
	/// <param name="origin"> Fill Originの値を文字列で指定する。</param>
	public void ChangeHorizontalFillAmount(float delaySeconds, string origin, float targetAmount, float duration, int curveIndex = -1)
	{
		Image img = GetComponent<Image>();
		if (img.type != Image.Type.Filled){
			return;
		}
		if (img.fillMethod != Image.FillMethod.Horizontal){
			return;
		}
		if (_fillAmountCoroutine != null){
			StopCoroutine(_fillAmountCoroutine);
		}
		// The change is applied in this frame only when both delay and duration are zero. A delay
		// with zero duration still goes through the coroutine, which skips its loop and sets the
		// target after waiting.
		if (delaySeconds == 0 && duration == 0){
			int newOrigin;
			try{
				newOrigin = origin switch
				{
					"Left" => 0,
					"Right" => 1,
					_ => throw new System.InvalidOperationException()
				};
			}catch(System.Exception){
				// Any origin string other than "Left" or "Right" falls back to 0, the Left origin.
				newOrigin = 0;
			}
			img.fillOrigin = newOrigin;
			img.fillAmount = targetAmount;
			_fillAmountCoroutine = null;
			return;
		}

		_fillAmountCoroutine = StartCoroutine(ChangeHorizontalFillAmountCoroutine(delaySeconds, origin, targetAmount, duration, curveIndex));
	}

	private IEnumerator ChangeHorizontalFillAmountCoroutine(float delaySeconds, string origin, float targetAmount, float duration, int curveIndex = -1)
	{

		if (delaySeconds > 0){
			yield return new WaitForSeconds(delaySeconds);
		}

		float elapsedTime = 0f;
		Image img = GetComponent<Image>();
		// The tween starts from whatever fill the Image has after the delay, so a stopped tween is
		// continued without a jump.
		float startAmount = img.fillAmount;
		bool canUseCurve = true;
		// A negative or out-of-range curveIndex means plain linear interpolation.
		if (curveIndex < 0){
			canUseCurve = false;
		}else if (curveIndex >= _curves.Count){
			canUseCurve = false;
		}
		int newOrigin;
		try{
			newOrigin = origin switch
			{
				"Left" => 0,
				"Right" => 1,
				_ => throw new System.InvalidOperationException()
			};
		}catch(System.Exception){
			newOrigin = 0;
		}
		img.fillOrigin = newOrigin;

		while (elapsedTime < duration){
			float t = Mathf.Clamp01(elapsedTime / duration);
			if (canUseCurve){
				t = _curves[curveIndex].Evaluate(t);
			}
			// Example: with start 0.2, target 1, half the duration elapsed and the default
			// ease-in-out curve, t is 0.5 and the fill is 0.6.
			float newAmount = Mathf.Lerp(startAmount, targetAmount, t);
			img.fillAmount = newAmount;

			elapsedTime += Time.deltaTime;
			yield return null;
		}
		// The loop can end before t reaches 1, so the exact target is written last.
		img.fillAmount = targetAmount;
		_fillAmountCoroutine = null;
	}
}
