/*
 * Plays the success result screen. The rings fade in and slide outward, then the success, mission
 * and score texts fade in and un-dissolve, then the title and continue buttons fade in and become
 * clickable. CallShowResult sets the timing, copies the arrow's shot score into the score text and
 * starts the timers for the skip button and the success BGM. ShowResult schedules every tween, and
 * the skip button reuses it with near-zero times. Each delayed step runs through DelayCoroutine,
 * and its handle is kept in a field so HideResult and ResetAtBattlePhaseStart can cancel it before
 * the next battle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// スキル成功時のUIを制御するクラス（FailedUIControllerの対）
/// </summary>
public class SuccessUIController : MonoBehaviour
{
    // 左のリング用のUIParamChanger
    [SerializeField] private UIParamChanger _resultRingLUIPC;
    // 右のリング用のUIParamChanger
    [SerializeField] private UIParamChanger _resultRingRUIPC;
    // 成功用のテキスト用のUIParamChanger
    [SerializeField] private UIParamChanger _successTextUIPC;
    // 任務のテキスト用のUIParamChanger
    [SerializeField] private UIParamChanger _missionTextUIPC;
    // スコアのテキスト用のUIParamChanger
    [SerializeField] private UIParamChanger _scoreTextUIPC;
    // スコアの数字を表示するFloatTextFormatter
    [SerializeField] private FloatTextFormatter _scoreFormatter;
    // タイトルバックボタン用のUIParamChanger
    [SerializeField] private UIParamChanger _titleBtnUIPC;
    // コンティニューボタン用のUIParamChanger
    [SerializeField] private UIParamChanger _continueBtnUIPC;
    // 選択シーンのSoundControllerコンポーネント
    [SerializeField] private SoundController _soundController;
    // リザルト演出をスキップするボタン
    [SerializeField] private Button _skipResultAnimBtn;
    // 矢のController（スコアを取得）
    [SerializeField] private ArrowController _arrowController;

    /// <summary>
    /// Canvas groups of the title and continue buttons, filled in Awake; SwitchBtnsInteract always
    /// toggles them together.
    /// </summary>
    private List<CanvasGroupController> _buttonsCGC = new List<CanvasGroupController>();
    /// <summary>
    /// Handles of pending delayed actions, kept so they can be stopped; the interact and
    /// skip-disable handles are stopped before they are replaced.
    /// </summary>
    private Coroutine _btnIntaractCoroutine = null;
    private Coroutine _skipBtnEnableCoroutine = null;
    private Coroutine _skipBtnDisableCoroutine = null;
    private Coroutine _bgmCoroutine = null;

    private void Awake()
    {
        // Expects each button object to carry a CanvasGroupController beside its UIParamChanger.
        _buttonsCGC.Add(_titleBtnUIPC.GetComponent<CanvasGroupController>());
        _buttonsCGC.Add(_continueBtnUIPC.GetComponent<CanvasGroupController>());
        // The skip button starts disabled and in this class is only enabled by CallShowResult's
        // one-second timer.
        _skipResultAnimBtn.onClick.AddListener(() => SkipResultAnimation());
        _skipResultAnimBtn.interactable = false;
    }

    private void Start()
    {
        // Starts with every result element transparent, dissolved and unclickable, so nothing
        // shows until CallShowResult.
        HideResult();
    }

    /// <summary>
    /// リザルト表示を呼び出す
    /// </summary>
    public void CallShowResult()
    {
        float startDelay = 1.0f;
        float ringDuration = 3.0f;
        float textDuration = 2.0f;
        // The text ends exactly when the rings do: 1 + 3 - 2 = 2, so the text fades from 2 s to 4
        // s.
        float textDelay = startDelay + ringDuration - textDuration;
        float btnDuration = 1.0f;

        // The buttons wait one second after the text ends: 1 + 2 + 2 = 5, so they fade in over 5–6
        // s and become clickable at 5.2 s.
        float btnDelay = 1f + textDelay + textDuration;

        _scoreFormatter.Value = _arrowController.ShotScore;

        ShowResult(startDelay, ringDuration, textDelay, textDuration, btnDelay, btnDuration);

        // Skip is allowed from 1 s and is turned off again at btnDelay by ShowResult, which leaves
        // a 1–5 s window.
        _skipBtnEnableCoroutine = StartCoroutine(DelayCoroutine(1f, () => _skipResultAnimBtn.interactable = true));
        _bgmCoroutine = StartCoroutine(DelayCoroutine(startDelay, () => _soundController.PlaySuccessBGM()));
    }

    /// <summary>
    /// リザルト表示をコントロールする
    /// </summary>
    private void ShowResult(float ringDelay, float ringDuration, float textDelay, float textDuration, float btnDelay, float btnDuration)
    {
        // Both rings fade in and slide to ±100 on x over the same span.
        _resultRingLUIPC.ChangeAlpha(ringDelay, 1.0f, ringDuration);
        _resultRingRUIPC.ChangeAlpha(ringDelay, 1.0f, ringDuration);
        _resultRingLUIPC.ChangeAnchoredPosition(ringDelay, new Vector2(-100.0f, 0.0f), ringDuration);
        _resultRingRUIPC.ChangeAnchoredPosition(ringDelay, new Vector2(100.0f, 0.0f), ringDuration);
        _successTextUIPC.ChangeAlpha(textDelay, 1.0f, textDuration);
        _missionTextUIPC.ChangeAlpha(textDelay, 1.0f, textDuration);
        _scoreTextUIPC.ChangeAlpha(textDelay, 1.0f, textDuration);
        _missionTextUIPC.GetComponent<NormalDissolveChanger>().ChangeDissolveAmount(textDelay, 0.0f, textDuration); // Dissolveで徐々に表示
        _successTextUIPC.GetComponent<NormalDissolveChanger>().ChangeDissolveAmount(textDelay, 0.0f, textDuration); // Dissolveで徐々に表示
        _titleBtnUIPC.ChangeAlpha(btnDelay, 1.0f, btnDuration);
        _continueBtnUIPC.ChangeAlpha(btnDelay, 1.0f, btnDuration);
        SwitchBtnsInteract(btnDelay + 0.2f, true);

        // Drops any disable timer left from an earlier call, so only the newest one fires.
        StopCoroutineIfRunning(ref _skipBtnDisableCoroutine);
        _skipBtnDisableCoroutine = StartCoroutine(DelayCoroutine(btnDelay, () => _skipResultAnimBtn.interactable = false));
    }

    /// <summary>
    /// リザルト演出をスキップ
    /// </summary>
    private void SkipResultAnimation()
    {
        // Reruns the show with no delays: the rings jump to their end state at once, the texts and
        // buttons fade over 0.2 s, and the buttons become clickable at 0.2 s, replacing the
        // pending interact timer.
        ShowResult(0, 0, 0, 0.2f, 0, 0.2f);

        // With btnDelay 0 the disable already ran inside ShowResult; this clears the finished
        // handle and turns the button off.
        StopCoroutineIfRunning(ref _skipBtnDisableCoroutine);
        _skipResultAnimBtn.interactable = false; //スキップボタンを無効化
    }

    /// <summary>
    /// 結果表示を非表示
    /// </summary>
    private void HideResult()
    {
        _resultRingLUIPC.ChangeAlpha(0.0f, 0.0f, 0.0f);
        _resultRingRUIPC.ChangeAlpha(0.0f, 0.0f, 0.0f);
        _successTextUIPC.ChangeAlpha(0.0f, 0.0f, 0.0f);
        _missionTextUIPC.ChangeAlpha(0.0f, 0.0f, 0.0f);
        _scoreTextUIPC.ChangeAlpha(0.0f, 0.0f, 0.0f);
        _titleBtnUIPC.ChangeAlpha(0.0f, 0.0f, 0.0f);
        _continueBtnUIPC.ChangeAlpha(0.0f, 0.0f, 0.0f);
        // A dissolve amount of 1 hides the texts fully, so ShowResult can dissolve them in from
        // that point.
        _missionTextUIPC.GetComponent<NormalDissolveChanger>().ChangeDissolveAmount(0.0f, 1.0f, 0.0f);
        _successTextUIPC.GetComponent<NormalDissolveChanger>().ChangeDissolveAmount(0.0f, 1.0f, 0.0f);

        _resultRingLUIPC.ResetAnchoredPosition(0.0f, 0.0f);
        _resultRingRUIPC.ResetAnchoredPosition(0.0f, 0.0f);

        // With zero delay the buttons are disabled at once, and any pending enable is cancelled.
        SwitchBtnsInteract(0.0f, false);

        StopCoroutineIfRunning(ref _skipBtnDisableCoroutine);
        _skipResultAnimBtn.interactable = false; //スキップボタンを無効化
    }

    /// <summary>
    /// ボタンの操作可否を切り替えるコルーチンを実行
    /// </summary>
    private void SwitchBtnsInteract(float delaySeconds, bool isEnable)
    {
        // The latest call wins: a pending enable or disable is dropped before the new one is
        // scheduled.
        StopCoroutineIfRunning(ref _btnIntaractCoroutine);
        _btnIntaractCoroutine = StartCoroutine(DelayCoroutine(delaySeconds, () =>
        {
            foreach (CanvasGroupController cgc in _buttonsCGC)
            {
                cgc.SetInteractableAndRaycast(isEnable);
            }
        }));
    }

    /// <summary>
    /// 指定秒数待機後に指定したデリゲートを呼び出す
    /// </summary>
    private IEnumerator DelayCoroutine(float delaySeconds, Action act)
    {
        // With a zero or negative delay nothing yields, so the action runs synchronously inside
        // StartCoroutine before it returns.
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }
        act?.Invoke();
    }

    private void StopCoroutineIfRunning(ref Coroutine coroutine)
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }
    }

    /// <summary>
    /// バトルフェーズの開始時に呼び出される
    /// </summary>
    public void ResetAtBattlePhaseStart()
    {
        // 実行中の遅延処理をすべて止める
        StopCoroutineIfRunning(ref _skipBtnEnableCoroutine);
        // HideResult cancels the interact and skip-disable timers, so after this call no delayed
        // result action is left pending.
        StopCoroutineIfRunning(ref _bgmCoroutine);

        // 結果関連のUI表示をリセット
        HideResult();
    }
}
