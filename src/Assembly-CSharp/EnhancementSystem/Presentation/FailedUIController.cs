/*
 * Runs the failure result screen: two rings, two texts and two buttons fade in on a fixed
 * schedule, with an optional gradient effect, failure music, and a skip button that compresses the
 * schedule. Timed steps use two mechanisms: a coroutine for switching button interactability, and
 * Task.Delay waits guarded by CancellationTokenSources for the skip button, music and particles.
 * ResetAtBattlePhaseStart cancels and disposes every pending wait and then hides everything, as
 * Start also does once, so the screen begins blank with its buttons disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// スキル失敗時のUIを制御するクラス
/// </summary>
public class FailedUIController : MonoBehaviour
{
    // 左のリング用のUIParamChanger
    [SerializeField] private UIParamChanger _resultRingLUIPC;
    // 右のリング用のUIParamChanger
    [SerializeField] private UIParamChanger _resultRingRUIPC;
    // 失敗用のテキスト用のUIParamChanger
    [SerializeField] private UIParamChanger _failedTextUIPC;
    // 任務のテキスト用のUIParamChanger
    [SerializeField] private UIParamChanger _missionTextUIPC;
    // タイトルバックボタン用のUIParamChanger
    [SerializeField] private UIParamChanger _titleBtnUIPC;
    // コンティニューボタン用のUIParamChanger
    [SerializeField] private UIParamChanger _continueBtnUIPC;
    // グラデーション用のGradientEffectController
    [SerializeField] private GradientEffectController _gradientEffectController;
    // 失敗状態に移行する際のキャンバス全体のFadeController
    [SerializeField] private FadeController _failedFadeController;
    // 失敗状態に移行する際のパーティクルの親オブジェクト
    [SerializeField] private GameObject _faildParticleObj;
    // 選択シーンのSoundControllerコンポーネント
    [SerializeField] private SoundController _soundController;
    // リザルト演出をスキップするボタン
    [SerializeField] private Button _skipResultAnimBtn;
    // 矢のController
    [SerializeField] private ArrowController _arrowController;
    // 探知メーターのController
    [SerializeField] private DetectionMeterController _detectionMeterController;

    /// <summary>
    /// CanvasGroupControllers of the title and continue buttons, collected in Awake;
    /// SwitchBtnsInteract toggles them together.
    /// </summary>
    private List<CanvasGroupController> _buttonsCGC = new List<CanvasGroupController>();
    /// <summary>
    /// Handle of the pending interactability switch; a new switch stops it, so only the latest
    /// request takes effect.
    /// </summary>
    private Coroutine _btnIntaractCoroutine = null;
    private CancellationTokenSource _cts = null; //非同期処理のキャンセル用
    /// <summary>
    /// Guards the timer that disables the skip button when the schedule reaches the buttons;
    /// replaced on every ShowResult.
    /// </summary>
    private CancellationTokenSource _skipBtnDisableCTS = null;
    /// <summary>
    /// Guards the delayed particle activation started by FadeOutOnDetection.
    /// </summary>
    private CancellationTokenSource _particleDelayCTS = null;
    /// <summary>
    /// Compared with the arrow's CollidedLayer to decide whether the gradient effect plays.
    /// </summary>
    private readonly int _groundLayer = 9;

    private void Awake()
    {
        _buttonsCGC.Add(_titleBtnUIPC.GetComponent<CanvasGroupController>());
        _buttonsCGC.Add(_continueBtnUIPC.GetComponent<CanvasGroupController>());
        // The skip button starts disabled; CallShowResult enables it after one second.
        _skipResultAnimBtn.onClick.AddListener(() => SkipResultAnimation());
        _skipResultAnimBtn.interactable = false;
        _faildParticleObj.SetActive(false);
    }

    private void Start()
    {
        // Runs after Awake, which HideResult depends on because it switches the button controllers
        // Awake collected.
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
        // Traced with these values: the rings run from 1 s to 4 s. textDelay = 1 + 3 - 2 = 2, so
        // the texts run from 2 s to 4 s and finish together with the rings.
        float textDelay = startDelay + ringDuration - textDuration;
        float btnDuration = 1.0f;

        // btnDelay = 1 + 2 + 2 = 5, so the buttons fade in from 5 s to 6 s and become interactable
        // at 5.2 s.
        float btnDelay = 1f + textDelay + textDuration;

        ShowResult(startDelay, ringDuration, textDelay, textDuration, btnDelay, btnDuration);

        _cts = new CancellationTokenSource();
        // Skip becomes usable at 1 s and is disabled at 5 s by the timer set in ShowResult, so it
        // is available only while the schedule is still running.
        _ = WaitForAsync(1f, () => 
        {
            _skipResultAnimBtn.interactable = true;
        }, _cts.Token);
        // Failure music starts together with the rings.
        _ = WaitForAsync(startDelay, () => _soundController.PlayFailedBGM(), _cts.Token);
    }

    /// <summary>
    /// リザルト表示をコントロールする
    /// </summary>
    private void ShowResult(float ringDelay, float ringDuration, float textDelay, float textDuration, float btnDelay, float btnDuration)
    {
        // 地面に衝突した or 探知された ならグラデーション発動
        if (_arrowController.CollidedLayer == _groundLayer || _detectionMeterController.HasDetected)
        {
            // The gradient plays only when the arrow's last collision was on the ground layer or
            // the detection meter has detected.
            _gradientEffectController.ShowGradient(ringDelay, 0.5f, ringDuration, 0, true);
        }
        _resultRingLUIPC.ChangeAlpha(ringDelay, 1.0f, ringDuration);
        _resultRingRUIPC.ChangeAlpha(ringDelay, 1.0f, ringDuration);
        _resultRingLUIPC.ChangeAnchoredPosition(ringDelay, new Vector2(-100.0f, 0.0f), ringDuration);
        _resultRingRUIPC.ChangeAnchoredPosition(ringDelay, new Vector2(100.0f, 0.0f), ringDuration);
        _failedTextUIPC.ChangeAlpha(textDelay, 1.0f, textDuration);
        _missionTextUIPC.ChangeAlpha(textDelay, 1.0f, textDuration);
        _missionTextUIPC.GetComponent<NormalDissolveChanger>().ChangeDissolveAmount(textDelay, 0.0f, textDuration); // Dissolveで徐々に表示
        _failedTextUIPC.GetComponent<NormalDissolveChanger>().ChangeDissolveAmount(textDelay, 0.0f, textDuration); // Dissolveで徐々に表示
        _titleBtnUIPC.ChangeAlpha(btnDelay, 1.0f, btnDuration);
        _continueBtnUIPC.ChangeAlpha(btnDelay, 1.0f, btnDuration);
        // Buttons accept input 0.2 s after they begin fading in.
        SwitchBtnsInteract(btnDelay + 0.2f, true);

        // The older disable timer is cancelled so that a repeated ShowResult, such as from a skip,
        // leaves only one timer pending.
        _skipBtnDisableCTS?.Cancel(); // 前回の無効化タイマーを止める
        _skipBtnDisableCTS?.Dispose();
        _skipBtnDisableCTS = new CancellationTokenSource();
        _ = WaitForAsync(btnDelay, () => _skipResultAnimBtn.interactable = false, _skipBtnDisableCTS.Token);

    }

    /// <summary>
    /// リザルト演出をスキップ
    /// </summary>
    private void SkipResultAnimation()
    {
        // Replays the schedule with no delays: the rings get zero duration, the texts and buttons
        // fade in over 0.2 s, and the buttons become interactable at 0.2 s.
        ShowResult(0, 0, 0, 0.2f, 0, 0.2f);

        // Cancels the disable timer that ShowResult just created and turns the skip button off
        // directly, so it cannot be pressed twice.
        if (_skipBtnDisableCTS != null)
        {
            _skipBtnDisableCTS.Cancel();
            _skipBtnDisableCTS.Dispose();
            _skipBtnDisableCTS = null;
        }
        _skipResultAnimBtn.interactable = false; //スキップボタンを無効化
    }

    /// <summary>
    /// リザルト画面のオブジェクトが所定の位置から隠れるようにする
    /// </summary>
    public void FadeOutOnDetection(float delay, float duration)
    {
        // Curve 0 shapes the darkening of the whole UI.
        _failedFadeController.FadeOut(delay, duration, 0);

        _particleDelayCTS = new CancellationTokenSource();
        // Particles appear when the fade finishes; for example, delay 0.5 and duration 1 show them
        // at 1.5 s.
        _ = WaitForAsync(delay + duration, () => _faildParticleObj.SetActive(true), _particleDelayCTS.Token);
    }

    /// <summary>
    /// 結果表示を非表示
    /// </summary>
    private void HideResult()
    {
        _resultRingLUIPC.ChangeAlpha(0.0f, 0.0f, 0.0f);
        _resultRingRUIPC.ChangeAlpha(0.0f, 0.0f, 0.0f);
        _failedTextUIPC.ChangeAlpha(0.0f, 0.0f, 0.0f);
        _missionTextUIPC.ChangeAlpha(0.0f, 0.0f, 0.0f);
        _titleBtnUIPC.ChangeAlpha(0.0f, 0.0f,0.0f);
        _continueBtnUIPC.ChangeAlpha(0.0f, 0.0f, 0.0f);
        // Dissolve goes to 1 with zero delay and duration, the opposite end of the 0 that
        // ShowResult drives the texts to.
        _missionTextUIPC.GetComponent<NormalDissolveChanger>().ChangeDissolveAmount(0.0f, 1.0f, 0.0f); 
        _failedTextUIPC.GetComponent<NormalDissolveChanger>().ChangeDissolveAmount(0.0f, 1.0f, 0.0f); 

        _resultRingLUIPC.ResetAnchoredPosition(0.0f, 0.0f);
        _resultRingRUIPC.ResetAnchoredPosition(0.0f, 0.0f);
        _faildParticleObj.SetActive(false);


        //FailedUI全体を暗くするオブジェクトを消灯
        _failedFadeController.Hide();

        // Switching with zero delay also stops any pending delayed enable, so a hide during the
        // schedule cannot let the buttons come back on later.
        SwitchBtnsInteract(0.0f, false);

        if (_skipBtnDisableCTS != null)
        {
            _skipBtnDisableCTS.Cancel();
            _skipBtnDisableCTS.Dispose();
            _skipBtnDisableCTS = null;
        }
        _skipResultAnimBtn.interactable = false; //スキップボタンを無効化
    }

    /// <summary>
    /// ボタンの操作可否を切り替えるコルーチンを実行
    /// </summary>
    private void SwitchBtnsInteract(float delaySeconds, bool isEnable)
    {
        //実行中なら停止
        if (_btnIntaractCoroutine != null)
        {
            StopCoroutine(_btnIntaractCoroutine);
        }
        _btnIntaractCoroutine = StartCoroutine(SwitchBtnsInteractCoroutine(delaySeconds, isEnable));
    }
    /// <summary>
    /// ボタンの操作可否を切り替えるコルーチン
    /// </summary>
    private IEnumerator SwitchBtnsInteractCoroutine(float delaySeconds, bool isEnable)
    {
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        foreach (CanvasGroupController cgc in _buttonsCGC)
        {
            cgc.SetInteractableAndRaycast(isEnable);
        }

        _btnIntaractCoroutine = null;
    }

    /// <summary>
    /// 指定秒数待機後に指定したデリゲートを呼び出す
    /// </summary>
    private async Task WaitForAsync(float delaySeconds, Action action, CancellationToken cancellationToken)
    {
        // delaySeconds must not be negative: Task.Delay rejects negative spans other than -1 ms,
        // and only cancellation is caught here.
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(delaySeconds), cancellationToken);

            // キャンセルされていない場合のみ実行
            if (!cancellationToken.IsCancellationRequested)
            {
                // The token is checked again because cancellation can arrive after the delay
                // completes but before this continuation runs.
                action();
            }
        }
        catch (TaskCanceledException)
        {
            // キャンセル時は何もしない
        }
    }

    /// <summary>
    /// バトルフェーズの開始時に呼び出される
    /// </summary>
    public void ResetAtBattlePhaseStart()
    {
        // すべてのCancellationTokenSourceを正しくキャンセルおよび破棄
        if (_cts != null)
        {
            // Cancel comes before Dispose so that any pending wait ends through its catch instead
            // of running its action.
            _cts.Cancel();  // 実行中の非同期処理をキャンセル
            _cts.Dispose(); // リソースを解放
            _cts = null;    // 参照をクリア
        }     

        if (_skipBtnDisableCTS != null)
        {
            _skipBtnDisableCTS.Cancel();
            _skipBtnDisableCTS.Dispose();
            _skipBtnDisableCTS = null;
        }

        if(_particleDelayCTS != null)
        {
            _particleDelayCTS.Cancel();
            _particleDelayCTS.Dispose();
            _particleDelayCTS = null;
        }

        // 結果関連のUI表示をリセット
        HideResult();
    }
}
