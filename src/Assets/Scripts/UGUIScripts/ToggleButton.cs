/*
 * Makes a Button act as an On/Off switch. A left click flips the state before the base handler
 * raises onClick, so listeners read the new CurrentState. The change is animated by a coroutine
 * that moves the fill image between _fillMin and _fillMax and the handle's horizontal anchor
 * between 0 and 1 along _animCurve over _toggleDuration. While it runs the button is not
 * interactable and clicks are ignored; SetState changes the state from code with the same
 * animation.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ToggleButton : Button
{
	[SerializeField] bool _defaultEnabled = false;

	[SerializeField] Image _fillImage;
	[SerializeField] float _fillMin;
	[SerializeField] float _fillMax = 1f;

	[SerializeField] RectTransform _handleRT;

	[SerializeField] float _toggleDuration = 0.1f;
	/// <summary>
	/// Maps progress 0..1 to eased progress; the default starts with slope 2 and flattens to slope
	/// 0 at the end.
	/// </summary>
	[SerializeField] AnimationCurve _animCurve = new AnimationCurve(new Keyframe(0f, 0f, 0, 2), new Keyframe(1f, 1f, 0, 0));

	public enum State
	{
		On,
		Off,
	}
	State _currentState;

	public State CurrentState => _currentState;

	private Coroutine _toggleChangeCoroutine;

	protected override void Awake()
	{
		base.Awake();

		// The initial state is applied without animation, using the same end values the coroutine
		// writes.
		_currentState = _defaultEnabled ? State.On : State.Off;
		_fillImage.fillAmount = _defaultEnabled ? _fillMax : _fillMin;
		float handleAnchorX = _defaultEnabled ? 1f : 0f;
		// Equal min and max x pin the handle to the left edge (0) or right edge (1) at full
		// height.
		_handleRT.anchorMin = new Vector2(handleAnchorX, 0f);
		_handleRT.anchorMax = new Vector2(handleAnchorX, 1f);
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		// Ignore Clicking While Animation Executing
		if (_toggleChangeCoroutine != null) return;		
		// Ignore Clicks The Base Handler Skips (Not Left Button, Not Interactable)
		if (eventData.button != PointerEventData.InputButton.Left || !IsInteractable()) return;

		// The state flips before base.OnPointerClick so onClick listeners already see the new
		// value.
		_currentState = _currentState == State.On ? State.Off : State.On;
		base.OnPointerClick(eventData);

		ChangeToggleValues(_currentState);
	}

	private void ChangeToggleValues(State state)
	{
		// A running animation is stopped first, so SetState during an animation restarts from the
		// fixed start value.
		if (_toggleChangeCoroutine != null) StopCoroutine(_toggleChangeCoroutine);
		_toggleChangeCoroutine = StartCoroutine(ChangeToggleValuesCoroutine(state, _toggleDuration));
	}

	private System.Collections.IEnumerator ChangeToggleValuesCoroutine(State state, float duration)
	{
		float elapsedTime = 0f;
		// Start and end values are fixed by the target state, not read from the current visuals.
		float nextValue = state == State.On ? 1f : 0f;
		float startValue = state == State.On ? 0f : 1f;

		interactable = false;

		while (elapsedTime < duration)
		{
			// Animation Curve Value
			float progress = Mathf.Clamp01(elapsedTime / duration);
			progress = _animCurve.Evaluate(progress);

			// UI Animation
			float val = Mathf.Lerp(startValue, nextValue, progress); // 0 ~ 1
			// val is 0..1 and maps into the fill range; for example _fillMin 0.2, _fillMax 1 and
			// val 0.5 give fill 0.6.
			_fillImage.fillAmount = Mathf.Lerp(_fillMin, _fillMax, val);

			float handleAnchorX = Mathf.Lerp(startValue, nextValue, progress);
			_handleRT.anchorMin = new Vector2(handleAnchorX, 0f);
			_handleRT.anchorMax = new Vector2(handleAnchorX, 1f);

			elapsedTime += Time.deltaTime;
			yield return null;
		}

		// The last loop pass can end short of progress 1, so the exact end values are written
		// here; with a duration of 0 the loop is skipped and only these run.
		_fillImage.fillAmount = Mathf.Lerp(_fillMin, _fillMax, nextValue);

		_handleRT.anchorMin = new Vector2(nextValue, 0f);
		_handleRT.anchorMax = new Vector2(nextValue, 1f);

		interactable = true;
		_toggleChangeCoroutine = null;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Animation Stopped By Deactivation: Finish It At Once
		if (_toggleChangeCoroutine != null) ChangeToggleValuesCoroutine(_currentState, 0f).MoveNext();
	}

	public void SetState(State state)
	{
		// Setting the current state again is a no-op and starts no animation.
		if (_currentState == state) return;

		_currentState = state;
		ChangeToggleValues(state);
	}
}
