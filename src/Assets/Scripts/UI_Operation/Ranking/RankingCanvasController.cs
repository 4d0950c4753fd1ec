/*
 * Runs the ranking panel. Start wires the show, OK and hold-to-reset buttons and hides the panel.
 * Showing fills the score rows from ScoreManager's best scores, hides the ranking and settings
 * buttons, changes the title or battle-pause UI depending on the scene phase, slides the rows in
 * with a stagger, and turns on the background and blur. Hiding reverses these steps and restores
 * the buttons. Ranking-button fades go through one tracked coroutine, so a newer show or hide
 * cancels a pending delayed one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RankingCanvasController : MonoBehaviour
{
    [SerializeField] private Sprite _rankPanelDefaultSprite;

    [Space]
    [SerializeField] private ScoreManager _scoreManager;
    [SerializeField] private List<ScoreSetter> _scoreSetterList = new List<ScoreSetter>();
    [SerializeField] private List<Sprite> _rankPanelSpriteList = new List<Sprite>();
    [SerializeField] private List<Sprite> _iconSpriteList = new List<Sprite>();
    [SerializeField] private List<Color> _iconColorList = new List<Color>();
    [SerializeField] private CanvasGroupController _layoutGroupCGCtrl;
    [SerializeField] private Button _showRankingBtn;
    [SerializeField] private HoldButton _resetHoldBtn;
    [SerializeField] private Button _okBtn;
    [SerializeField] private Image _backGroundImage;
    [SerializeField] private Image _logoImage;
    [SerializeField] private Image _startTextImage;
    [SerializeField] private NotificationController _notificationController;
    [SerializeField] private SettingsCanvasController _settingsCanvasController;
    [SerializeField] private ModalCanvasController _modalCanvasController;
    [SerializeField] private CanvasGroupController _pauseCanvasCGC;
    [SerializeField] private CanvasGroupController _pauseBGCanvasCGC;
    [SerializeField] private UIBlurChanger _uiBlurChanger;
    [SerializeField] private SoundController _soundController;
    [SerializeField] private SceneController _sceneController;
    [SerializeField] private PostFXController _uiPostFXController;

    private Coroutine _rankingBtnCoroutine;

    private void Start()
    {
        _showRankingBtn.onClick.AddListener(() =>
        {
            // SetRanking runs before the panel opens, so the rows show current scores each time
            // the panel is shown.
            SetRanking();
            ShowRankingPanel();
        });

        _okBtn.onClick.AddListener(() =>
        {
            HideRankingPanel();
            _notificationController.HideNotification(0f, 0.1f);
        });

        _resetHoldBtn.onClick.AddListener(() =>
        {
            // Reset only opens a modal here: an empty ranking gets a one-button notice, otherwise
            // the two-button confirmation is opened with 0.
            if (_scoreManager.IsRankingEmpty())
            {
                var message = "スコアが保存されていません";
                _modalCanvasController.ShowOneBtnModalWindow(message);
            }
            else
            {
                var message = "すべてのスコアを削除しますがよろしいでしょうか？";
                _modalCanvasController.ShowTwoBtnModalWindow(0, message);
            }
            _soundController.PlayBtnClickSound();
        });

        // The panel starts invisible and ignores raycasts, so it cannot catch clicks before it is
        // shown.
        _layoutGroupCGCtrl.ChangeAlpha(0f, 0f, 0f);
        _layoutGroupCGCtrl.SetInteractableAndRaycast(false);
        _backGroundImage.enabled = false;
    }

    public void SetRanking()
    {
        List<ScoreEntry> bestScores = _scoreManager.GetBestScores();

        // Every row slot is written whether or not a score exists for it. Example: with 5 slots
        // and 2 scores, rows 0 and 1 show scores and rows 2 to 4 show no record with the default
        // sprite.
        for (int i = 0; i < _scoreSetterList.Count; i++)
        {
            if (i < bestScores.Count)
            {
                var score = bestScores[i].score;
                // skillIndex indexes both the icon list and the color list, so both need an entry
                // for every skill index stored in the scores.
                var icon = _iconSpriteList[bestScores[i].skillIndex];
                var iconColor = _iconColorList[bestScores[i].skillIndex];

                _scoreSetterList[i].SetScoreAndIcon(score, icon, iconColor);

                // Only the first three ranks get their own panel sprite; rows past rank three that
                // have a score keep whatever sprite they already had.
                if (i < 3)
                {
                    _scoreSetterList[i].GetComponent<Image>().sprite = _rankPanelSpriteList[i];
                }
            }
            else
            {
                _scoreSetterList[i].ShowNoRecord();
                _scoreSetterList[i].GetComponent<Image>().sprite = _rankPanelDefaultSprite;
            }
        }
    }

    /// <summary>
    /// ランキング開始ボタンを表示する
    /// </summary>
    public void ShowRankingButton(float delay, float duration)
    {
        SwitchRankingButton(delay, 1f, true, duration);
    }

    /// <summary>
    /// ランキング開始ボタンを非表示にする
    /// </summary>
    public void HideRankingButton(float delay, float duration)
    {
        SwitchRankingButton(delay, 0f, false, duration);
    }

    private void SwitchRankingButton(float delay, float alpha, bool isEnable, float duration)
    {
        // The fade acts on the CanvasGroupController attached to the button's own GameObject.
        var rankingBtnCGC = _showRankingBtn.gameObject.GetComponent<CanvasGroupController>();

        // もし実行中のコルーチンがあったら停止して参照も破棄
        if (_rankingBtnCoroutine != null)
        {
            StopCoroutine(_rankingBtnCoroutine);
            _rankingBtnCoroutine = null;
        }

        if (delay > 0f)
        {
            // With a delay, the fade and the interactable change wait inside the tracked coroutine
            // so that a later call can cancel them; the fade itself then starts with no further
            // delay.
            _rankingBtnCoroutine = StartCoroutine(DelayCoroutine(delay, () =>
            {
                rankingBtnCGC.ChangeAlpha(0f, alpha, duration);
                rankingBtnCGC.SetInteractableAndRaycast(isEnable);
            }));
        }
        else
        {
            // Here the delay is zero or negative and is passed on unchanged.
            rankingBtnCGC.ChangeAlpha(delay, alpha, duration);
            rankingBtnCGC.SetInteractableAndRaycast(isEnable);
        }
    }

    private void ShowRankingPanel()
    {
        HideRankingButton(0f, 0.1f);
        _settingsCanvasController.HideSettingsButton(0f, 0.1f);
        // Title and battle phases are checked separately; in any other phase neither block runs.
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
        _layoutGroupCGCtrl.GetComponent<UIParamChanger>().ChangeStretchOffset(UIStretchOffsetChanger.OffsetID.Top, 0f, 100f, 0f, 0.4f, 2, false);
        _layoutGroupCGCtrl.ChangeAlpha(0f, 1f, 0.2f, 0);
        for (int i = 0; i < _scoreSetterList.Count; i++)
        {
            var uipc = _scoreSetterList[i].gameObject.GetComponent<UIParamChanger>();
            // Each row is moved down 40 units per index and then animated back to its original
            // position, so lower rows travel further. Example: row 2 starts 80 units below its
            // original y.
            float targetPos = uipc.OriginalAnchoredPos.y - 40 * i;
            uipc.ChangeAnchoredPositionY(0f, targetPos);
            uipc.ResetAnchoredPosition(0f, 0.4f, 2, false);
        }
        // Interaction is enabled right away, while the alpha fade is still running.
        _layoutGroupCGCtrl.SetInteractableAndRaycast(true);
        _backGroundImage.enabled = true;
        _uiBlurChanger.ShowBlurWithResetColor(0f, 1f, 0.2f);
        _soundController.PlayBtnClickSound();
    }

    private void HideRankingPanel()
    {
        ShowRankingButton(0f, 0.1f);
        _settingsCanvasController.ShowSettingsButton(0f, 0.1f);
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
        _layoutGroupCGCtrl.ChangeAlpha(0f, 0f, 0.2f, 0);
        // Interaction is disabled at once, so the fading panel no longer takes clicks.
        _layoutGroupCGCtrl.SetInteractableAndRaycast(false);
        _backGroundImage.enabled = false;
        _uiBlurChanger.HideBlur(0f, 0.2f);
        _soundController.PlayBtnCancelSound();
    }

    private void ChangeAlphaPauseUI(float delay, float targetAlpha, float duration)
    {
        _pauseCanvasCGC.ChangeAlpha(delay, targetAlpha, duration);
        _pauseBGCanvasCGC.ChangeAlpha(delay, targetAlpha, duration);
    }

    private IEnumerator DelayCoroutine(float delaySeconds, Action act)
    {
        // Only a positive delay waits; act may be null, in which case nothing runs.
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }
        act?.Invoke();
    }
}
