/*
 * Tracks the outcome of one shot. OnEnemyHit marks the hit, picks HIT or CRITICAL from the score
 * and starts a count; the count ends only after the text's display time has passed and
 * PlayCollisionEffects has run, and IsHitCountDone then reports true. PlayCollisionEffects plays
 * the skill's impact effects, the dust and the ground sound when the arrow stops, and if no hit
 * has been recorded by then, it schedules the Failed phase. ResetAtBattlePhaseStart clears all
 * three flags for the next shot.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 矢が敵に当たったかを保持し、着弾時の演出とヒット後のカウントを管理する
/// </summary>
public class ArrowHitController : MonoBehaviour
{
    #region 変数一覧

    [Header("ヒットの設定")]
    [SerializeField] private float _criticalScore = 90f;                    // このスコア以上ならクリティカル
    /// <summary>
    /// Indexed by the text index from OnEnemyHit, so it needs at least two entries.
    /// </summary>
    [SerializeField] private float[] _hitCountDurations = { 4f, 4.1f };     // ヒット文字（0=HIT 1=CRITICAL）の演出が終わるまでの秒数（リアルタイム）
    [SerializeField] private float _failedPhaseDelay = 3f;                  // 外れた時に失敗フェーズへ移るまでの遅延

    [Space]
    [SerializeField] private SkillSelectManager _skillSelectManager;
    [SerializeField] private PlayerLevelManager _playerLevelManager;
    [SerializeField] private SceneController _sceneController;
    [SerializeField] private SoundController _soundController;
    [SerializeField] private HitTextController _hitTextController;
    [SerializeField] private VFXArrowHitController _vfxArrowHitController;
    [SerializeField] private VFXFireShot _vfxFireShot;
    [SerializeField] private VFXLightningShot _vfxLightningShot;
    [SerializeField] private VFXWindShot _vfxWindShot;

    private bool _hasHitEnemy;                  // 敵に当たったかどうか
    private bool _isHitCountDone;               // ヒット後のカウントが終わったかどうか
    private bool _hasPlayedCollisionEffects;    // 着弾演出を再生したかどうか
    private Coroutine _hitCountCoroutine;

    #endregion

    #region 外部から読み取れる変数一覧

    public bool HasHitEnemy => _hasHitEnemy;
    public bool IsHitCountDone => _isHitCountDone;

    #endregion

    /// <summary>
    /// 矢が敵に当たった時に一度だけ呼ばれる。ヒット文字とヒット音を出し、カウントを始める
    /// </summary>
    /// <param name="score"> この矢のスコア </param>
    public void OnEnemyHit(float score)
    {
        _hasHitEnemy = true;

        // For example, a score of 90 or more gives CRITICAL (index 1, 4.1 s), while 89.9 gives HIT
        // (index 0, 4 s).
        int textIndex = score >= _criticalScore ? 1 : 0;
        _hitTextController.ShowHitText(textIndex);
        _soundController.PlayArrowHitEnemySound(textIndex);

        // A second hit restarts the count with the new duration instead of running two counts.
        if (_hitCountCoroutine != null) StopCoroutine(_hitCountCoroutine);
        _hitCountCoroutine = StartCoroutine(HitCountCoroutine(_hitCountDurations[textIndex]));
    }

    /// <summary>
    /// ヒット文字の演出時間を数え、矢が止まって着弾演出が済んだらカウント完了にする
    /// </summary>
    private IEnumerator HitCountCoroutine(float duration)
    {
        // Uses real time, so changes to Time.timeScale do not stretch or shorten this wait.
        yield return new WaitForSecondsRealtime(duration);
        // If the arrow has already landed, this passes at once.
        yield return new WaitUntil(() => _hasPlayedCollisionEffects);

        _hitTextController.HideHitText();
        _isHitCountDone = true;
        _hitCountCoroutine = null;
    }

    /// <summary>
    /// 矢が止まった時（当たり・外れとも）の着弾演出。外れなら失敗フェーズへ移る
    /// </summary>
    public void PlayCollisionEffects()
    {
        int skillNum = _skillSelectManager.SelectedSkillNum;
        int playerLv = _playerLevelManager.PlayerLevel;

        // Skill numbers other than 0–2 get no skill effect, only the dust and the ground sound
        // below.
        switch (skillNum)
        {
            case 0:
                _vfxFireShot.PlayOnCollision(playerLv);
                _vfxFireShot.HideBlaze();
                break;
            case 1:
                _vfxLightningShot.PlayOnCollision(playerLv);
                _vfxLightningShot.HideDischarge();
                break;
            case 2:
                _vfxWindShot.PlayOnCollision();
                _vfxWindShot.HideTornado();
                break;
        }

        _vfxArrowHitController.PlayDustVFX(playerLv, skillNum);
        _soundController.PlayArrowHitGroundSound(playerLv);
        _hasPlayedCollisionEffects = true;

        // A hit counts only if OnEnemyHit ran before this call; otherwise the shot is treated as a
        // miss.
        if (!_hasHitEnemy)
        {
            _sceneController.ChangeGamePhase(SceneController.GamePhase.Failed, _failedPhaseDelay);
        }
    }

    /// <summary>
    /// バトルフェーズ開始時のリセット
    /// </summary>
    public void ResetAtBattlePhaseStart()
    {
        if (_hitCountCoroutine != null)
        {
            StopCoroutine(_hitCountCoroutine);
            _hitCountCoroutine = null;
        }

        _hasHitEnemy = false;
        _isHitCountDone = false;
        _hasPlayedCollisionEffects = false;

        _hitTextController.HideHitText();
        _vfxArrowHitController.ResetVFX();
    }
}
