/*
 * Drives the glow colour of a button effect by writing an HDR colour to the "_GlowColor" property
 * of its image's material, either at once or as a timed fade run in a coroutine. On non-mobile
 * platforms, pointer enter, exit, down and up brighten or reset the glow. Enter and exit are
 * ignored while the bow controller reports a held mouse, so pointer-up raycasts again to find out
 * where the cursor ended. Public methods flash the glow to full brightness and then fade it back.
 * Only one fade runs at a time, because each change stops the previous coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Application = UnityEngine.Device.Application;

/// <summary>
/// 指差し待機画面の大弓ボタン用 ポインターイベントハンドラ
/// </summary>
public class DrawBtnEventHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {
	/// <summary>
	/// ColorUsage(false, true) gives an HDR picker without alpha; this is the target colour every
	/// reset fades to.
	/// </summary>
	[SerializeField][ColorUsage(false, true)] 
	private Color _defaultGlowColor;
	[SerializeField][ColorUsage(false, true)] 
	private Color _enterGlowColor;
	
	/// <summary>
	/// These are exponents, not multipliers: CalclateHDRColor raises 2 to them, so 3 brightens the
	/// enter colour eightfold and 2 fourfold.
	/// </summary>
	[SerializeField] private float _intensity = 3f;
	[SerializeField] private float _intensityOnInterval = 2f;
	
	[Space]
	[SerializeField] private Image _drawBtnFXImage;
	[SerializeField] private DrawBowController _drawBowController;
	
	/// <summary>
	/// Assigned in Start, and every glow change writes to it, so no glow method works before Start
	/// has run.
	/// </summary>
	private Material _material;
	/// <summary>
	/// Created lazily on the first CheckOnPointer and reused after that, with only its position
	/// updated.
	/// </summary>
	private PointerEventData _pointer;
	private Coroutine _colorCoroutine;
	/// <summary>
	/// Reused raycast buffer, cleared before each raycast.
	/// </summary>
	private readonly List<RaycastResult> _results = new List<RaycastResult>();
	
	private void Start () {
		_material = _drawBtnFXImage.material;
	}

	public void OnPointerDown (PointerEventData pointerEventData) {
		if(Application.isMobilePlatform) return;
		
		// Zero delay and zero duration snap the glow back to default in the same frame, without a
		// coroutine.
		ResetGlowColor(0, 0);
	}
	
	public void OnPointerUp (PointerEventData pointerEventData) {
		if(Application.isMobilePlatform) return;
		
		// Enter and exit were ignored while the mouse was held, so the real cursor position
		// decides whether to restore the hover glow or fade back to default.
		if(CheckOnPointer()) {
			ChangeGlowColor(0, CalclateHDRColor(_intensity), 0.2f);
		}
		else ResetGlowColor(0, 0.2f);
	}

	public void OnPointerEnter (PointerEventData pointerEventData) {
		if(_drawBowController.HasDownedMouse) return;
		if(Application.isMobilePlatform) return;
		
		ChangeGlowColor(0, CalclateHDRColor(_intensity), 0.2f);
	}
	
	public void OnPointerExit (PointerEventData pointerEventData) {
		if(_drawBowController.HasDownedMouse) return;
		if(Application.isMobilePlatform) return;
		
		ResetGlowColor(0, 0.2f);
	}
	
	/// <summary>
	/// Raycasts through every raycaster of the current EventSystem at the mouse position and
	/// returns true only if a hit is this exact GameObject; hits on children or parents do not
	/// count.
	/// </summary>
	private bool CheckOnPointer () {
		bool isOverUI = false;
		
		if(_pointer == null) {
			_pointer = new PointerEventData(EventSystem.current);
		}
		_pointer.position = Input.mousePosition;
		
		_results.Clear();
		EventSystem.current.RaycastAll(_pointer, _results);
		
		for(int i = 0; i < _results.Count; i++) {
			if(_results[i].gameObject == gameObject) {
				isOverUI = true;
			}
		}
		
		return isOverUI;
	}
	
	private Color CalclateHDRColor (float intensity) {
		// Example: intensity 3 gives multiplier 8, so an enter colour of (0.5, 0.2, 0.1) becomes
		// (4, 1.6, 0.8); alpha is left at 1 by the three-argument constructor.
		float multiplier = Mathf.Pow(2, intensity);
		return new Color(
			_enterGlowColor.r * multiplier, 
			_enterGlowColor.g * multiplier, 
			_enterGlowColor.b * multiplier);
	}
	
	private void ChangeGlowColor (float delaySeconds, Color targetColor, float duration) {
		if(_colorCoroutine != null) {
			StopCoroutine(_colorCoroutine);
			_colorCoroutine = null;
		}
	
		// The running fade has already been stopped above, so an instant set cannot be overwritten
		// by a fade that is still in progress.
		if(delaySeconds == 0 && duration == 0) {
			_material.SetColor("_GlowColor", targetColor);
			return;
		}
		
		_colorCoroutine = StartCoroutine(ChangeGlowColorCoroutine(delaySeconds, targetColor, duration));
	}
	
	private IEnumerator ChangeGlowColorCoroutine (float delaySeconds, Color targetColor, float duration) {
		if(delaySeconds > 0)
			yield return new WaitForSeconds(delaySeconds);
		
		var elapsedTime = 0f;
		// The fade starts from the material's current colour, so a fade that cuts in continues
		// smoothly from wherever the last one stopped.
		Color startColor = _material.GetColor("_GlowColor");
		while(elapsedTime < duration) {
			// Example: duration 0.2 and elapsed 0.1 give t = 0.5; the loop exits before t reaches
			// 1, so the line after it writes the exact target.
			float t = Mathf.Clamp01(elapsedTime / duration);
			Color newColor = Color.Lerp(startColor, targetColor, t);
			_material.SetColor("_GlowColor", newColor);
			
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		_material.SetColor("_GlowColor", targetColor);
		
		_colorCoroutine = null;
	}
	
	private void ResetGlowColor (float delaySeconds, float duration) {
		ChangeGlowColor(delaySeconds, _defaultGlowColor, duration);
	}
	
	public void ChangeGlowColorFromPrologue () {
		ChangeGlowColor(0, CalclateHDRColor(_intensity), 0);
		
		// The instant flash above runs first, so this fade starts from full brightness and, after
		// 0.5 s, takes 1.5 s to return to default.
		ResetGlowColor(0.5f, 1.5f);
	}
	
	public void ChangeGlowColorFromContinue () {
		ChangeGlowColor(0, CalclateHDRColor(_intensity), 0);
		
		ResetGlowColor(0, 1.5f);
	}
	
	public void ChangeGlowColorOnInterval () {
		// Skipped while the cursor is over the button, so the periodic flash and its fade-out do
		// not replace the hover glow.
		if(CheckOnPointer()) return;
		
		ChangeGlowColor(0, CalclateHDRColor(_intensityOnInterval), 0);
		
		ResetGlowColor(0.5f, 0.5f);
	}
	
	/// <summary>
	/// Writes the default glow back to the material at once when the application quits.
	/// </summary>
	private void OnApplicationQuit () {
		ResetGlowColor(0, 0);
	}
}
