/*
 * Runs the settings panel: four volume sliders and mute toggles that are stored in PlayerPrefs and
 * sent to the audio mixer, plus the buttons that open and close the panel. Start loads each
 * fader's saved state, applies it, and then hooks up the controls, so every later change is saved
 * at once and re-applied through ApplyVolume. Opening the panel hides the settings and ranking
 * buttons and adjusts the title or pause screen depending on the current game phase; closing it
 * undoes the same steps.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 設定ボタンと設定パネル（4つのフェーダーの音量スライダーとミュートトグル）を制御する
/// </summary>
public class SettingsCanvasController : MonoBehaviour
{
    #region 変数一覧

    [SerializeField] private Button _showSettingsBtn;
    [SerializeField] private Button _closeBtn;
    [SerializeField] private CanvasGroupController _settingsPanelCGC;
    [SerializeField] private Image _backGroundImage;
    [SerializeField] private Image _logoImage;
    [SerializeField] private Image _startTextImage;

    [Header("音量設定（0 Master, 1 BGM, 2 SFX, 3 UI）")]
    [SerializeField] private Slider[] _volumeSliders = new Slider[4];
    [SerializeField] private ToggleButton[] _muteToggleButtons = new ToggleButton[4];

    [Space]
    [SerializeField] private RankingCanvasController _rankingCanvasController;
    [SerializeField] private CanvasGroupController _pauseCanvasCGC;
    [SerializeField] private CanvasGroupController _pauseBGCanvasCGC;
    [SerializeField] private UIBlurChanger _uiBlurChanger;
    [SerializeField] private SoundController _soundController;
    [SerializeField] private SceneController _sceneController;
    [SerializeField] private PostFXController _uiPostFXController;

    // PlayerPrefsのキー名（"<Name>Volume", "<Name>MuteState"）
    private readonly string[] _faderNames = { "Master", "BGM", "SFX", "UI" };

    /// <summary>
    /// The pending delayed show or hide of the settings button; a newer call cancels it, so the
    /// last request wins.
    /// </summary>
    private Coroutine _settingsBtnCoroutine;

    #endregion

    private void Start()
    {
        _showSettingsBtn.onClick.AddListener(() => ShowSettingsPanel());
        _closeBtn.onClick.AddListener(() => HideSettingsPanel());

        // 保存された音量とミュート状態を反映してから、操作を受け付ける
        for (int i = 0; i < _faderNames.Length; i++)
        {
            // A copy per iteration, because the lambdas below would otherwise share the loop
            // variable and all see its final value.
            var index = i;
            // Missing keys default to toggle On and volume 1, so on a first run every fader is
            // audible at full level.
            bool isOn = PlayerPrefs.GetInt(_faderNames[i] + "MuteState", 1) == 1; // On -> 1, Off -> 0
            _volumeSliders[i].value = PlayerPrefs.GetFloat(_faderNames[i] + "Volume", 1f);
            _muteToggleButtons[i].SetState(isOn ? ToggleButton.State.On : ToggleButton.State.Off);
            // Values are loaded before the listeners are added, so loading does not save again or
            // play check sounds.
            ApplyVolume(i);

            _volumeSliders[i].onValueChanged.AddListener(value => OnVolumeChanged(index, value));
            _muteToggleButtons[i].onClick.AddListener(() => OnMuteToggled(index));
        }

        _settingsPanelCGC.ChangeAlpha(0f, 0f, 0f);
        _settingsPanelCGC.SetInteractableAndRaycast(false);
        _backGroundImage.enabled = false;
    }

    #region 音量設定

    /// <summary>
    /// スライダーを動かした時：保存してミキサーに反映し、確認音を鳴らす
    /// </summary>
    private void OnVolumeChanged(int index, float value)
    {
        // Saved on every slider step, not only when the panel closes.
        PlayerPrefs.SetFloat(_faderNames[index] + "Volume", value);
        PlayerPrefs.Save();

        ApplyVolume(index);
        if (IsOn(index)) _soundController.PlayAudioCheckSound(index, value);
    }

    /// <summary>
    /// ミュートトグルを押した時（押した後の状態が入っている）：保存してミキサーに反映する
    /// </summary>
    private void OnMuteToggled(int index)
    {
        // Toggle On is stored as 1 and means audible; Off is stored as 0.
        PlayerPrefs.SetInt(_faderNames[index] + "MuteState", IsOn(index) ? 1 : 0);
        PlayerPrefs.Save();

        ApplyVolume(index);
        _soundController.PlayBtnClickSound();
    }

    private bool IsOn(int index)
    {
        return _muteToggleButtons[index].CurrentState == ToggleButton.State.On;
    }

    // ミュート中は0、それ以外はスライダーの音量をフェーダーにかける
    private void ApplyVolume(int index)
    {
        // For example, a slider at 0.6 with the toggle Off sends 0; switching the toggle On sends
        // 0.6 without touching the slider.
        _soundController.SetMixerVolume(index, IsOn(index) ? _volumeSliders[index].value : 0f);
    }

    #endregion

    #region 設定ボタンと設定パネル

    /// <summary>
    /// 設定ボタンを表示する
    /// </summary>
    public void ShowSettingsButton(float delay, float duration)
    {
        SwitchSettingsButton(delay, 1f, true, duration);
    }

    /// <summary>
    /// 設定ボタンを非表示にする
    /// </summary>
    public void HideSettingsButton(float delay, float duration)
    {
        SwitchSettingsButton(delay, 0f, false, duration);
    }

    private void SwitchSettingsButton(float delay, float alpha, bool isEnable, float duration)
    {
        // Looked up on every call, so the show button must carry a CanvasGroupController.
        var settingsBtnCGC = _showSettingsBtn.gameObject.GetComponent<CanvasGroupController>();

        // もし実行中のコルーチンがあったら停止して参照も破棄
        if (_settingsBtnCoroutine != null)
        {
            StopCoroutine(_settingsBtnCoroutine);
            _settingsBtnCoroutine = null;
        }

        // A positive delay waits in a coroutine and then fades with no extra delay; otherwise the
        // fade starts now, with the delay (zero or less) passed through.
        if (delay > 0f)
        {
            _settingsBtnCoroutine = StartCoroutine(DelayCoroutine(delay, () =>
            {
                settingsBtnCGC.ChangeAlpha(0f, alpha, duration);
                settingsBtnCGC.SetInteractableAndRaycast(isEnable);
            }));
        }
        else
        {
            settingsBtnCGC.ChangeAlpha(delay, alpha, duration);
            settingsBtnCGC.SetInteractableAndRaycast(isEnable);
        }
    }

    private void ShowSettingsPanel()
    {
        HideSettingsButton(0f, 0.1f);
        _rankingCanvasController.HideRankingButton(0f, 0.1f);
        // Title and Battle each get their own extra steps; in other phases only the shared steps
        // below run.
        if (_sceneController.CurrentGamePhase == SceneController.GamePhase.Title)
        {
            _uiPostFXController.SetChromaticAberration(0f, 0f, 0f, 0f, 0.1f);
            _logoImage.enabled = false;
            _startTextImage.enabled = false;
        }
        if (_sceneController.CurrentGamePhase == SceneController.GamePhase.Battle)
        {
            ChangeAlphaPauseUI(0f, 0f, 0.1f);
        }
        _settingsPanelCGC.ChangeAlpha(0f, 1f, 0.2f, 0);
        _settingsPanelCGC.SetInteractableAndRaycast(true);
        _backGroundImage.enabled = true;
        _uiBlurChanger.ShowBlurWithResetColor(0f, 1f, 0.2f);
        _soundController.PlayBtnClickSound();
    }

    private void HideSettingsPanel()
    {
        // Mirrors ShowSettingsPanel step for step, restoring what it hid.
        ShowSettingsButton(0f, 0.1f);
        _rankingCanvasController.ShowRankingButton(0f, 0.1f);
        if (_sceneController.CurrentGamePhase == SceneController.GamePhase.Title)
        {
            _uiPostFXController.SetChromaticAberration(0.1f, 0.15f, 0f, 0.6f, 0.1f);
            _logoImage.enabled = true;
            _startTextImage.enabled = true;
        }
        if (_sceneController.CurrentGamePhase == SceneController.GamePhase.Battle)
        {
            ChangeAlphaPauseUI(0f, 1f, 0.1f);
        }
        _settingsPanelCGC.ChangeAlpha(0f, 0f, 0.2f, 0);
        _settingsPanelCGC.SetInteractableAndRaycast(false);
        _backGroundImage.enabled = false;
        _uiBlurChanger.HideBlur(0f, 0.2f);
        _soundController.PlayBtnCancelSound();
    }

    private void ChangeAlphaPauseUI(float delay, float targetAlpha, float duration)
    {
        _pauseCanvasCGC.ChangeAlpha(delay, targetAlpha, duration);
        _pauseBGCanvasCGC.ChangeAlpha(delay, targetAlpha, duration);
    }

    #endregion

    private IEnumerator DelayCoroutine(float delaySeconds, Action act)
    {
        // A zero or negative delay runs the action at once, inside StartCoroutine.
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }
        act?.Invoke();
    }
}
