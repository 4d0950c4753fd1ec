/*
 * Drives two confirmation windows, one with OK and one with yes/no, which share a full-screen
 * background image that blocks the UI behind while a window is open. The show methods set the
 * message, fade the window in, make it clickable and play a sound. Every button closes its window
 * before doing anything else. The yes/no window remembers the id passed when it was shown, and on
 * yes, OnYes carries out the matching action.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 確認用のモーダルウィンドウ（OKのみ / はい・いいえ）を制御する
/// </summary>
public class ModalCanvasController : MonoBehaviour
{
    #region 変数一覧

    [Header("表示と非表示の時間")]
    [SerializeField] private float _showDuration = 0.2f;
    [SerializeField] private float _hideDuration = 0.1f;

    [Header("ボタン1つのウィンドウ")]
    [SerializeField] private CanvasGroupController _oneBtnWindowCGC;
    [SerializeField] private TextMeshProUGUI _oneBtnMessageText;
    [SerializeField] private Button _okBtn;

    [Header("ボタン2つのウィンドウ")]
    [SerializeField] private CanvasGroupController _twoBtnWindowCGC;
    [SerializeField] private TextMeshProUGUI _twoBtnMessageText;
    [SerializeField] private Button _yesBtn;
    [SerializeField] private Button _noBtn;

    [Space]
    [SerializeField] private Image _backGroundImage;                        // 後ろのUIを押せなくする背景
    [SerializeField] private ScoreManager _scoreManager;
    [SerializeField] private RankingCanvasController _rankingCanvasController;
    [SerializeField] private NotificationController _notificationController;
    [SerializeField] private SoundController _soundController;

    /// <summary>
    /// Kept until the next ShowTwoBtnModalWindow call and read only when yes is pressed.
    /// </summary>
    private int _currentModalId;                                            // 2ボタンウィンドウの用件（0 = スコア全削除）

    #endregion

    private void Start()
    {
        _okBtn.onClick.AddListener(() =>
        {
            HideWindow(_oneBtnWindowCGC);
            _soundController.PlayBtnClickSound();
        });

        _yesBtn.onClick.AddListener(() =>
        {
            // Closing first means the window is already unclickable when OnYes runs.
            HideWindow(_twoBtnWindowCGC);
            OnYes(_currentModalId);
            _soundController.PlayBtnClickSound();
        });

        _noBtn.onClick.AddListener(() =>
        {
            HideWindow(_twoBtnWindowCGC);
            _soundController.PlayBtnCancelSound();
        });

        _oneBtnWindowCGC.ChangeAlpha(0f, 0f, 0f);
        _oneBtnWindowCGC.SetInteractableAndRaycast(false);
        _twoBtnWindowCGC.ChangeAlpha(0f, 0f, 0f);
        _twoBtnWindowCGC.SetInteractableAndRaycast(false);
        _backGroundImage.enabled = false;
    }

    /// <summary>
    /// メッセージとOKボタンのウィンドウを表示する
    /// </summary>
    public void ShowOneBtnModalWindow(string message)
    {
        _oneBtnMessageText.text = message;
        ShowWindow(_oneBtnWindowCGC);
    }

    /// <summary>
    /// メッセージと はい・いいえ ボタンのウィンドウを表示する
    /// </summary>
    /// <param name="id"> はいを押した時の用件（0 = スコア全削除） </param>
    public void ShowTwoBtnModalWindow(int id, string message)
    {
        _currentModalId = id;
        _twoBtnMessageText.text = message;
        ShowWindow(_twoBtnWindowCGC);
    }

    private void ShowWindow(CanvasGroupController windowCGC)
    {
        windowCGC.ChangeAlpha(0f, 1f, _showDuration);
        windowCGC.SetInteractableAndRaycast(true);
        _backGroundImage.enabled = true;
        _soundController.PlayModalAppearSound();
    }

    private void HideWindow(CanvasGroupController windowCGC)
    {
        windowCGC.ChangeAlpha(0f, 0f, _hideDuration);
        // Input is cut off at once, while the fade-out still plays over _hideDuration.
        windowCGC.SetInteractableAndRaycast(false);
        // The blocker is shared, so hiding either window turns it off.
        _backGroundImage.enabled = false;
    }

    /// <summary>
    /// はいを押した時の処理
    /// </summary>
    private void OnYes(int id)
    {
        // Only id 0 has an action; any other id just closes the window. For id 0 the scores are
        // deleted before the ranking is redrawn, so the redraw reflects the deletion.
        switch (id)
        {
            case 0:
                _scoreManager.DeleteAllScores();
                _rankingCanvasController.SetRanking();
                _notificationController.ShowAndHideNotification("すべてのスコアを削除しました");
                break;
        }
    }
}
