/*
 * Runs the title scene from its first frame to teardown. Awake links a 1024-square render texture
 * between the logo VFX camera and a RawImage and locks the start and skip buttons. Start sets the
 * post-processing volumes and launches a timed opening built from DelayCoroutine steps and calls
 * on fade, UI, VFX and post FX helpers. The skip button replaces that schedule with a shorter one,
 * first cancelling the pending steps held in the Coroutine fields. DisappearLogo plays the exit
 * effects and six seconds later stops those same coroutines and destroys the title cameras,
 * canvases, lights and render texture, while SetVolumesOnTitleExit switches the volumes to their
 * level settings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.VFX;

public class TitlePhaseController : MonoBehaviour
{
	#region Fields

	[SerializeField, Space(10)] private Canvas _firstTitleCanvas = null;
	[SerializeField] private Canvas _secondTitleCanvas = null;
	[SerializeField] private SoundController _soundController = null;
	[SerializeField] private UIParamChanger _logoUIPC = null;
	[SerializeField] private UIParamChanger _nameUIPC = null;
	[SerializeField] private UIParamChanger _startTextUIPC = null;
	[SerializeField] private Button _startButton = null;
	[SerializeField] private Canvas _effectCanvas = null;
	[SerializeField] private FadeController _titleFadeController = null;
	[SerializeField] private UIBlurChanger _uiBlurChanger = null;
	[SerializeField] private PostFXController _globalPostFXController = null;
	[SerializeField] private PostFXController _uiPostFXController = null;
	[SerializeField] private PostFXController _titlePostFXController = null;
	[SerializeField] private GameObject _playerVolumeObj = null;
	[SerializeField] private SettingsCanvasController _settingsCanvasController = null;
	[SerializeField] private RankingCanvasController _rankingCanvasController = null;
	[SerializeField] private Animator _logoAnimator = null;
	[SerializeField] private Animator _nameAnimator = null;
	[SerializeField] private Camera _titleCamera = null;
	[SerializeField] private Camera _logoVFXCamera = null;
	[SerializeField] private Camera _playerCamera = null;
	[SerializeField] private VisualEffect _logoVFX = null;
	[SerializeField] private RawImage _logoVFXRawImage = null;
	[SerializeField] private Button _openingSkipBtn = null;
	[SerializeField] private AudioSource _openingJingleAudioSource = null;
	[SerializeField] private ManaAuraPramChanger _manaAuraPC = null;
	[SerializeField] private ElfAnimationTimingAdjuster _elfAnimationTimingAdjuster = null;

	/// <summary>
	/// Seconds after the opening starts before the title BGM crossfade; with the default 9.6 it
	/// lands between the 9 s player camera switch and the 10 s start button unlock.
	/// </summary>
	[SerializeField] private float _titleBGMDelay = 9.60f;
	/// <summary>
	/// Seconds after a skip before PlayTitleBGM is called, replacing the normal crossfade.
	/// </summary>
	[SerializeField] private float _titleBGMDelayAfterSkip = 1.20f;
	/// <summary>
	/// Switched on in Awake and destroyed in the teardown coroutine, where null entries are
	/// skipped.
	/// </summary>
	[SerializeField] private List<GameObject> _logoLightObjs = new List<GameObject>();

	/// <summary>
	/// Taken from the logo VFX object in Awake; every parameter curve on the logo particles goes
	/// through it.
	/// </summary>
	private VFXParamChanger _logoVFXPC;
	/// <summary>
	/// Created in Awake and shared by the logo VFX camera and the RawImage; released and destroyed
	/// in the teardown coroutine.
	/// </summary>
	private RenderTexture _logoVFXRenderTexture;

	/// <summary>
	/// Handles of pending opening steps, kept so SkipOpening and the teardown coroutine can stop
	/// them; each is nulled once stopped so a second stop is skipped.
	/// </summary>
	Coroutine _nameAnimCoroutine;
	Coroutine _logoVFXSendEventCoroutine;
	Coroutine _logoVFXCameraActiveCoroutine;
	Coroutine _logoAnimCoroutine;
	Coroutine _startBtnCoroutine;
	Coroutine _openingJingleCoroutine;
	Coroutine _titleBGMCoroutine;
	Coroutine _openingUnmuteCoroutine;
	Coroutine _playerCameraCoroutine;

	#endregion


	private void Awake()
	{
		// The camera writes into this texture and the RawImage shows it, so the logo particles
		// appear inside the UI.
		_logoVFXRenderTexture = CreateRenderTexture();
		_logoVFXCamera.targetTexture = _logoVFXRenderTexture;
		_logoVFXRawImage.texture = _logoVFXRenderTexture;
		_logoVFXCamera.enabled = true;
		// The culling mask is a bitmask, so 1 << 12 (4096) makes this camera draw only objects on
		// layer 12.
		_logoVFXCamera.cullingMask = 1 << 12;
		_effectCanvas.enabled = true;
		// The player camera stays off until the opening reaches 9 s, or 0.6 s after a skip.
		_playerCamera.enabled = false;
		// Both buttons stay locked until their timers in StartOpening or SkipOpening unlock them.
		_startButton.interactable = false;
		_openingSkipBtn.interactable = false;
		_nameAnimator.enabled = true;
		_logoAnimator.enabled = true;
		SetActiveLogoLights(true);

		// GetComponent: the logo VFX object must carry a VFXParamChanger, or every later parameter
		// call fails.
		_logoVFXPC = _logoVFX.gameObject.GetComponent<VFXParamChanger>();

		_openingSkipBtn.onClick.AddListener(() =>
		{
			// The button is hidden right after skipping, so the skip cannot run a second time.
			SkipOpening();
			_openingSkipBtn.gameObject.SetActive(false);
		});
	}

	private void Start()
	{
		// Post FX components are set to their title values before StartOpening schedules changes
		// on the same controllers.
		SetVolumesOnTitleStart();
		StartOpening();
		_manaAuraPC.SetEnabled(true);
		_manaAuraPC.SetTilingX();
	}

	private void StartOpening()
	{
		// Set UI
		// Setting UI Settings To Off Works Strangely So Tricked By Image Component
		_nameUIPC.gameObject.SetActive(true);
		_logoUIPC.gameObject.SetActive(true);
		_startTextUIPC.gameObject.SetActive(true);
		_nameUIPC.gameObject.GetComponent<Image>().enabled = true;
		_logoUIPC.gameObject.GetComponent<Image>().enabled = true;
		_startTextUIPC.gameObject.GetComponent<Image>().enabled = true;

		// Set Initial States
		_uiBlurChanger.HideBlurImmediate();

		// Every UI element starts fully transparent so the timed calls below can fade it in.
		_nameUIPC.ChangeAlpha(0f, 0f, 0f);
		_logoUIPC.ChangeAlpha(0f, 0f, 0f);
		_startTextUIPC.ChangeAlpha(0f, 0f, 0f);

		_settingsCanvasController.HideSettingsButton(0f, 0f);
		_rankingCanvasController.HideRankingButton(0f, 0f);

		// Runs before any sound starts, so the optional unmute timer is counted from the start of
		// the opening.
		MuteAndUnMuteAudioSource();

		// Play
		_titleFadeController.FadeInOut(0f, 0f, 9f, 2f);

		_nameUIPC.FadeInOut(1f, 1f, 2f, 1f);

		// Timeline of the delayed steps below: 1 s opening BGM, 1.5 s skip button usable, 2.9 s
		// logo particles start, 3 s name dissolve, 6 s logo appears, 7.8 s skip button hidden, 9 s
		// player camera, 9.6 s title BGM by default, 10 s logo VFX camera off and start button
		// usable, 11.8 s start text blinks.
		_openingJingleCoroutine = StartCoroutine(DelayCoroutine(1f, () => { _soundController.PlayOpeningBGM(); }));
		StartCoroutine(DelayCoroutine(1.5f, () => { _openingSkipBtn.interactable = true; }));

		_nameAnimCoroutine = StartCoroutine(DelayCoroutine(3f, () => { _nameAnimator.SetTrigger("StartDissolve"); }));

		// Read before the curves below change Alpha, so the value handed to the Alpha curve is the
		// asset's starting value.
		float initAlpha = _logoVFX.GetFloat("Alpha");
		_logoVFXSendEventCoroutine = StartCoroutine(DelayCoroutine(2.9f, () =>
		{
			_logoVFX.SendEvent("OnPlay");
			// Nulling the handle once the event fires lets SkipOpening tell whether OnPlay has
			// already been sent.
			_logoVFXSendEventCoroutine = null;
		}));

		_logoVFXPC.SetFloat("StickDistance", 0f);
		_logoVFXPC.MultiplyParamAndCurve("AttractionForce", 2.9f, 1f, 2f, 2);
		_logoVFXPC.MultiplyParamAndCurve("VelocityFactor", 2.9f, 1f, 1f, 6);
		// When the Alpha curve finishes, the particle parameters are snapped to fixed values, the
		// simulation runs at 20x speed for one second and then freezes at play rate 0.
		_logoVFXPC.MultiplyParamAndCurve("Alpha", 2.9f, initAlpha, 6.1f, 1, false, () =>
		{
			_logoVFXPC.ChangeParam("StickDistance", 0f, 0.01f, 0.01f, 0f);
			_logoVFXPC.ChangeParam("AttractionForce", 0f, 100f, 100f, 0f);
			_logoVFXPC.ChangeParam("VelocityFactor", 0f, 1f, 1f, 0f);
			_logoVFX.playRate = 20f;
			StartCoroutine(DelayCoroutine(1f, () => _logoVFX.playRate = 0f));
		});

		// Stops rendering the logo particles once the frozen frame is no longer needed, until
		// DisappearLogo turns the camera back on.
		_logoVFXCameraActiveCoroutine = StartCoroutine(DelayCoroutine(10f, () => { _logoVFXCamera.enabled = false; }));

		_logoUIPC.ChangeAlpha(6f, 1f, 1f);
		_logoAnimCoroutine = StartCoroutine(DelayCoroutine(6f, () => { _logoAnimator.SetTrigger("Appear"); }));
		_elfAnimationTimingAdjuster.PlayOnTitle(8.5f);

		_settingsCanvasController.ShowSettingsButton(9f, 2f);
		_rankingCanvasController.ShowRankingButton(9f, 2f);
		_uiBlurChanger.FadeInOutBlur(9f, 0f, 1f, 0.2f, 2f);
		_titlePostFXController.SetBloom(1f, 20f, 0.553f, 2f, 9f);
		_titlePostFXController.SetChromaticAberration(0f, 0.25f, 0f, 0.6f, 2f, 9f);

		_playerCameraCoroutine = StartCoroutine(DelayCoroutine(9f, () => { _playerCamera.enabled = true; }));

		_titleBGMCoroutine = StartCoroutine(DelayCoroutine(_titleBGMDelay, () =>
		{
			_soundController.CrossfadeTitleBGM(0f, 1f);
		}));

		_startTextUIPC.ChangeAlpha(10f, 1f, 1.4f);
		StartCoroutine(DelayCoroutine(7.8f, () => { _openingSkipBtn.gameObject.SetActive(false); }));
		_startBtnCoroutine = StartCoroutine(DelayCoroutine(10f, () => _startButton.interactable = true));
		// The start text becomes visible from 10 s, so blinking starts 1.8 s later; the skip path
		// keeps the same gap (1.6 s and 3.4 s).
		BlinkStartText(11.8f);
	}

	private void SkipOpening()
	{
		// Cancels every pending opening step that has a stored handle; the steps started without
		// one (skip button unlock and hide) are left to run.
		if (_nameAnimCoroutine != null)
		{
			StopCoroutine(_nameAnimCoroutine);
			_nameAnimCoroutine = null;
		}
		if (_logoVFXCameraActiveCoroutine != null)
		{
			StopCoroutine(_logoVFXCameraActiveCoroutine);
			_logoVFXCameraActiveCoroutine = null;
		}
		if (_logoAnimCoroutine != null)
		{
			StopCoroutine(_logoAnimCoroutine);
			_logoAnimCoroutine = null;
		}
		if (_startBtnCoroutine != null)
		{
			StopCoroutine(_startBtnCoroutine);
			_startBtnCoroutine = null;
		}
		if (_openingJingleCoroutine != null)
		{
			StopCoroutine(_openingJingleCoroutine);
			_openingJingleCoroutine = null;
		}
		if (_titleBGMCoroutine != null)
		{
			StopCoroutine(_titleBGMCoroutine);
			_titleBGMCoroutine = null;
		}
		if (_openingUnmuteCoroutine != null)
		{
			StopCoroutine(_openingUnmuteCoroutine);
			_openingUnmuteCoroutine = null;
		}
		if (_playerCameraCoroutine != null)
		{
			StopCoroutine(_playerCameraCoroutine);
			_playerCameraCoroutine = null;
		}
		// If OnPlay has not been sent yet, the particles are started now with Alpha 0 so they
		// appear without the normal fade-in.
		if (_logoVFXSendEventCoroutine != null)
		{
			StopCoroutine(_logoVFXSendEventCoroutine);
			_logoVFXSendEventCoroutine = null;

			_logoVFX.SendEvent("OnPlay");
			_logoVFXPC.SetFloat("Alpha", 0f);
		}

		// The skip schedule uses two short spans adding up to 0.6 s, the point where the title
		// view is revealed.
		float remainTime1 = 0.4f;
		float remainTime2 = 0.2f;
		float totalJumpTime = remainTime1 + remainTime2;

		// Unmutes the jingle source at once, because the pending unmute timer was just stopped.
		_openingJingleAudioSource.mute = false;
		_nameUIPC.ChangeAlpha(0f, 0f, remainTime1);
		_logoUIPC.ChangeAlpha(0f, 0f, remainTime1);
		// The BGM stop runs over remainTime1 + 2, which is 2.4 s with the values here.
		_soundController.StopBGM(0, remainTime1 + 2f);

		// Read after any Alpha reset above, so the fade to zero starts from the current particle
		// alpha.
		float initAlpha = _logoVFX.GetFloat("Alpha");
		_logoVFXPC.ChangeParam("Alpha", 0f, initAlpha, 0f, remainTime1);
		// These four steps run at 0.4 s and repeat the snap-and-fast-forward done by the normal
		// Alpha curve callback, then play rate and camera are shut off at 1.6 s.
		StartCoroutine(DelayCoroutine(remainTime1, () => _logoVFXPC.ChangeParam("StickDistance", 0f, 0.01f, 0.01f, 0f)));
		StartCoroutine(DelayCoroutine(remainTime1, () => _logoVFXPC.ChangeParam("AttractionForce", 0f, 100f, 100f, 0f)));
		StartCoroutine(DelayCoroutine(remainTime1, () => _logoVFXPC.ChangeParam("VelocityFactor", 0f, 1f, 1f, 0f)));
		StartCoroutine(DelayCoroutine(remainTime1, () => _logoVFX.playRate = 20f));
		StartCoroutine(DelayCoroutine(1.6f, () => _logoVFX.playRate = 0f));
		StartCoroutine(DelayCoroutine(1.6f, () => _logoVFXCamera.enabled = false));

		// With a total of 0.6 s this passes max(0.6 - 0.5, 0) = 0.1, and Max keeps the delay from
		// going below zero if the spans shrink.
		_elfAnimationTimingAdjuster.PlayOnTitle(Mathf.Max(totalJumpTime - 0.5f, 0f));

		StartCoroutine(DelayCoroutine(totalJumpTime, () => _playerCamera.enabled = true));

		_logoUIPC.ChangeAlpha(totalJumpTime, 1f, 0f);
		// Jumps the logo animation to 0.6 of its normalized length instead of playing the appear
		// trigger from the start.
		StartCoroutine(DelayCoroutine(totalJumpTime, () => { _logoAnimator.Play("AppearLogoDissolveAnimation", 0, 0.6f); }));
		_titleFadeController.FadeInOut(totalJumpTime, 0f, 0f, 2f);

		_settingsCanvasController.ShowSettingsButton(totalJumpTime, 2f);
		_rankingCanvasController.ShowRankingButton(totalJumpTime, 2f);
		_uiBlurChanger.FadeInOutBlur(totalJumpTime, 0f, 1f, 0f, 2f);
		_titlePostFXController.SetBloom(1f, 20f, 0.553f, 2f, totalJumpTime);
		_titlePostFXController.SetChromaticAberration(0f, 0.25f, 0f, 0.6f, 2f, totalJumpTime);

		StartCoroutine(DelayCoroutine(_titleBGMDelayAfterSkip, () =>
		{
			_soundController.PlayTitleBGM();
		}));

		// Start text and button become usable at 1.6 s, in place of 10 s in the normal opening.
		_startTextUIPC.ChangeAlpha(1.6f, 1f, 1.4f);
		StartCoroutine(DelayCoroutine(1.6f, () => _startButton.interactable = true));

		BlinkStartText(3.4f);
	}

	/// <summary>
	/// Blinks between the text's original color and the same color at alpha 0.3; for opaque white
	/// that is alpha 1 against 0.3.
	/// </summary>
	private void BlinkStartText(float delay)
	{
		var originalColor = _startTextUIPC.OriginalColor;
		var blinkColor = new Color(originalColor.r, originalColor.g, originalColor.b, 0.3f);
		_startTextUIPC.StartPingPongColor(delay, 0f, originalColor, blinkColor, 1.2f, 3);
	}

	/// <summary>
	/// Plays the logo exit effects and hides the start text and side buttons, then schedules
	/// teardown of the title objects after 6 s.
	/// </summary>
	public void DisappearLogo()
	{
		_startTextUIPC.ResetColor(0, 0.1f);
		_startTextUIPC.ChangeAlpha(0, 1, 0);
		_startTextUIPC.GetComponent<NormalDissolveChanger>().ChangeDissolveAmount(0, 1f, 3f, 0, null);

		_settingsCanvasController.HideSettingsButton(0, 1f);
		_rankingCanvasController.HideRankingButton(0, 1f);

		_logoAnimator.SetTrigger("Disappear");

		// The logo particles were frozen at play rate 0 with their camera off at the end of the
		// opening, so both are turned back on here.
		_logoVFX.playRate = 1f;
		_logoVFXCamera.enabled = true;
		_logoVFXPC.MultiplyParamAndCurve("Alpha", 0f, 4f, 0.6f, 8);
		_logoVFXPC.MultiplyParamAndCurve("ColorBlend", 0f, 1f, 4f, 11);
		_logoVFXPC.MultiplyParamAndCurve("AttractionForce", 0f, 1f, 1f, 3);
		_logoVFXPC.ChangeParam("StickDistance", 3f, 0.01f, 0f, 0.5f);
		_logoVFXPC.MultiplyParamAndCurve("ForceDrag", 1.5f, 0.3f, 1f, 12);
		_logoVFXPC.MultiplyParamAndCurve("TurbulenceDrag", 0f, 0.1f, 4f, 7);
		// A second Alpha curve starts 4 s in, after the first one set at the same moment.
		StartCoroutine(DelayCoroutine(4f, () => _logoVFXPC.MultiplyParamAndCurve("Alpha", 0f, 3f, 2f, 4)));

		// The 6 s teardown leaves time for the 4 s delayed Alpha curve to play out.
		StartCoroutine(DestroyTtitleObjectsCoroutine(6f));
	}

	/// <summary>
	/// Mute AudioSource From Save Data To Hide Noise
	/// </summary>
	private void MuteAndUnMuteAudioSource()
	{
		// Defaults of 1f and 1 apply when nothing has been saved, and with them no unmute is
		// scheduled.
		float prefsOpeningBGMVol = PlayerPrefs.GetFloat("BGMVolume", 1f);
		int prefsOpeningBGMMuteState = PlayerPrefs.GetInt("BGMMuteState", 1); // On -> 1, Off -> 0
		if (prefsOpeningBGMVol == 0f || prefsOpeningBGMMuteState == 0)
		{
			// The handle is kept so SkipOpening, which unmutes at once, and the teardown can
			// cancel this timer.
			_openingUnmuteCoroutine = StartCoroutine(DelayCoroutine(3f, () => { _openingJingleAudioSource.mute = false; }));
		}
	}

	/// <summary>
	/// At Title Scene, Only There Is Post FX Controller Component To Change Post FX. Other PostFX Controllers Does Not Exist.
	/// </summary>
	private void SetVolumesOnTitleStart()
	{
		// Global
		_globalPostFXController.SetComponentActive<DepthOfField>(true);
		// The global volume keeps depth of field and a zeroed chromatic aberration; its other
		// effects are switched off further down.
		_globalPostFXController.SetDepthOfFieldBokeh(0.1f, 12f, 2f, 0f, 0f);

		_globalPostFXController.SetComponentActive<ChromaticAberration>(true);
		_globalPostFXController.SetChromaticAberration(0f, 0f, 0f, 0f, 0f, 0f);

		_uiPostFXController.SetComponentActive<ChromaticAberration>(true);
		_uiPostFXController.SetChromaticAberration(0.1f, 0.15f, 0f, 0.6f, 0f, 0f);

		_titlePostFXController.SetComponentActive<ChromaticAberration>(true);
		_titlePostFXController.SetChromaticAberration(0f, 0.5f, 0f, 0.6f, 0f, 0);

		_uiPostFXController.SetComponentActive<Bloom>(true);
		_uiPostFXController.SetBloom(1, 4.640f, 0.553f, 0f, 0);
		_titlePostFXController.SetComponentActive<Bloom>(true);
		_titlePostFXController.SetBloom(1, 4.640f, 0.553f, 0f, 0); // Set Title Bloom To Turn Off Level Post VFX

		_globalPostFXController.SetComponentActive<MotionBlur>(false);
		_globalPostFXController.SetComponentActive<Bloom>(false);
		_globalPostFXController.SetComponentActive<Vignette>(false);
		_globalPostFXController.SetComponentActive<ColorAdjustments>(false);
		_globalPostFXController.SetComponentActive<ShadowsMidtonesHighlights>(false);
		_globalPostFXController.SetComponentActive<SplitToning>(false);
	}

	/// <summary>
	/// Public entry point: after delaySeconds, switches the volumes to their level settings and
	/// removes the title-only volume objects.
	/// </summary>
	public void SetVolumesOnTitleExit(float delaySeconds)
	{
		StartCoroutine(DelayCoroutine(delaySeconds, SetVolumesOnTitleExitCoroutine));
	}

	/// <summary>
	/// When Player Start Level Scene From Title Scene, Set Post FX Controllers
	/// </summary>
	private void SetVolumesOnTitleExitCoroutine()
	{
		// The global effects that were off during the title are turned back on, while motion blur
		// and depth of field end up off.
		_globalPostFXController.SetComponentActive<ChromaticAberration>(true);
		_globalPostFXController.SetChromaticAberration(0f, 0.2f, 0f, 0f, 0f, 0f);

		_globalPostFXController.SetComponentActive<Bloom>(true);
		_globalPostFXController.SetComponentActive<Vignette>(true);
		_globalPostFXController.SetComponentActive<ColorAdjustments>(true);
		_globalPostFXController.SetComponentActive<ShadowsMidtonesHighlights>(true);
		_globalPostFXController.SetComponentActive<SplitToning>(true);

		_globalPostFXController.SetComponentActive<MotionBlur>(false);
		_globalPostFXController.SetComponentActive<DepthOfField>(false);

		_uiPostFXController.SetChromaticAberration(0f, 0f, 0f, 0f, 0.5f, 0f);

		// The title and UI effects are eased toward zero; the 0.5 s destroy delay below matches
		// the 0.5 passed in these calls.
		_titlePostFXController.SetBloom(1, 0f, 0.553f, 0.5f, 0f);
		_titlePostFXController.SetChromaticAberration(0f, 0f, 0f, 0f, 0.5f, 0f);

		StartCoroutine(DelayCoroutine(0.5f, () => Destroy(_titlePostFXController.gameObject)));
		StartCoroutine(DelayCoroutine(0.5f, () => Destroy(_playerVolumeObj)));
	}

	/// <summary>
	/// Waits delaySeconds, stops every stored opening coroutine so none fires on a destroyed
	/// object, then destroys the title-only cameras, VFX, lights, canvases and render texture.
	/// </summary>
	private IEnumerator DestroyTtitleObjectsCoroutine(float delaySeconds)
	{
		yield return new WaitForSeconds(delaySeconds);

		// Stop Running Coroutines
		if (_nameAnimCoroutine != null)
		{
			StopCoroutine(_nameAnimCoroutine);
			_nameAnimCoroutine = null;
		}
		if (_logoVFXCameraActiveCoroutine != null)
		{
			StopCoroutine(_logoVFXCameraActiveCoroutine);
			_logoVFXCameraActiveCoroutine = null;
		}
		if (_logoAnimCoroutine != null)
		{
			StopCoroutine(_logoAnimCoroutine);
			_logoAnimCoroutine = null;
		}
		if (_startBtnCoroutine != null)
		{
			StopCoroutine(_startBtnCoroutine);
			_startBtnCoroutine = null;
		}
		if (_openingJingleCoroutine != null)
		{
			StopCoroutine(_openingJingleCoroutine);
			_openingJingleCoroutine = null;
		}
		if (_titleBGMCoroutine != null)
		{
			StopCoroutine(_titleBGMCoroutine);
			_titleBGMCoroutine = null;
		}
		if (_openingUnmuteCoroutine != null)
		{
			StopCoroutine(_openingUnmuteCoroutine);
			_openingUnmuteCoroutine = null;
		}
		if (_playerCameraCoroutine != null)
		{
			StopCoroutine(_playerCameraCoroutine);
			_playerCameraCoroutine = null;
		}
		if (_logoVFXSendEventCoroutine != null)
		{
			StopCoroutine(_logoVFXSendEventCoroutine);
			_logoVFXSendEventCoroutine = null;
		}

		// Destroy Gameobject
		if (_titleCamera != null)
		{
			// The title camera is taken out of the main camera's URP camera stack before it is
			// destroyed, so the stack does not keep a destroyed camera.
			var cameraData = UnityEngine.Camera.main.GetUniversalAdditionalCameraData();
			if (cameraData != null)
			{
				var list = cameraData.cameraStack;
				if (list.Contains(_titleCamera))
				{
					list.Remove(_titleCamera);
				}
			}
			if (_titleCamera.gameObject != null)
			{
				Destroy(_titleCamera.gameObject);
			}
		}
		if (_logoVFXCamera.gameObject != null)
		{
			// The camera's target is cleared before the render texture it draws into is released.
			if (_logoVFXCamera.targetTexture != null)
			{
				_logoVFXCamera.targetTexture = null;
			}
			Destroy(_logoVFXCamera.gameObject);
		}
		if (_logoVFXRenderTexture != null)
		{
			// Release frees the GPU memory; Destroy then removes the texture object itself.
			_logoVFXRenderTexture.Release();
			Destroy(_logoVFXRenderTexture);
		}
		if (_logoVFX.gameObject != null)
		{
			Destroy(_logoVFX.gameObject);
		}
		foreach (var lightObj in _logoLightObjs)
		{
			if (lightObj != null)
			{
				Destroy(lightObj);
			}
		}
		if (_firstTitleCanvas.gameObject != null)
		{
			Destroy(_firstTitleCanvas.gameObject);
		}
		if (_secondTitleCanvas.gameObject != null)
		{
			Destroy(_secondTitleCanvas.gameObject);
		}
	}

	private void SetActiveLogoLights(bool isActive)
	{
		foreach (var lightObj in _logoLightObjs)
		{
			lightObj.SetActive(isActive);
		}
	}

	/// <summary>
	/// Makes a 1024x1024 sRGB RGBA8 texture with a 32-bit depth and 8-bit stencil buffer, no
	/// mipmaps and no MSAA; Create allocates it at once, before the camera and RawImage use it.
	/// </summary>
	private RenderTexture CreateRenderTexture()
	{
		var rtDesc = new RenderTextureDescriptor()
		{
			width = 1024,
			height = 1024,
			msaaSamples = 1,
			volumeDepth = 1,
			mipCount = 0,
			graphicsFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB,
			depthStencilFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.D32_SFloat_S8_UInt,
			dimension = UnityEngine.Rendering.TextureDimension.Tex2D,
			sRGB = true,
			useMipMap = false,
			autoGenerateMips = false,
			enableRandomWrite = false,
		};

		var rt = new RenderTexture(rtDesc)
		{
			wrapMode = TextureWrapMode.Clamp,
			filterMode = FilterMode.Bilinear
		};
		rt.Create();

		return rt;
	}

	/// <summary>
	/// Waits in scaled time, so a time scale of 0 would hold every delayed step; a null action is
	/// skipped.
	/// </summary>
	IEnumerator DelayCoroutine(float delaySeconds, System.Action act)
	{
		yield return new WaitForSeconds(delaySeconds);
		act?.Invoke();
	}
}
