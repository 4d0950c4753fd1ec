/*
 * Holds the bow's charge level (0 to 2) and the out-of-mana flag. Each level change is fanned out
 * to the camera, detection, reticle, ring, gauge, glow, bow, mana-VFX and sound controllers.
 * ChangePlayerLv is the only place in this class that sets the level. The flag is set by
 * SetOutOfMana and cleared by the battle-phase reset, and it decides whether level-ups still
 * update the mana VFX. Other classes read the level, the flag and the two charge times through
 * read-only properties.
 */
using UnityEngine;

/// <summary>
/// プレイヤーレベル（弓の溜め段階 0～2）とマナ切れを管理し、
/// レベルが変わるとレベルに応じて見た目を変えるクラスへ新しいレベルを渡す
/// </summary>
public class PlayerLevelManager : MonoBehaviour
{
    #region 変数一覧

    [Header("次のレベルまでの溜め時間（秒）")]
    [SerializeField] private float _toLv1Duration = 1.5f;
    [SerializeField] private float _toLv2Duration = 2f;
    [Header("レベル変化時の色の遷移時間（秒）")]
    [SerializeField] private float _lvChangeDuration = 0.67f;

    [Header("プレイヤーレベルを渡すクラス")]
    [SerializeField] private ScopeCameraController _scopeCameraController;
    [SerializeField] private MainCameraController _mainCameraController;
    [SerializeField] private DetectionMeterController _detectionMeterController;
    [SerializeField] private ReticleController _reticleController;
    [SerializeField] private SkillRingFXController _skillRingFXController;
    [SerializeField] private ManaGaugeColorSetting _manaGaugeColorSetting;
    [SerializeField] private UIGlowColorChanger _uiGlowColorChanger;
    [SerializeField] private DrawBowController _drawBowController;
    [SerializeField] private VFXManaController _vfxManaController;
    [SerializeField] private SoundController _soundController;
    [SerializeField] private SkillSelectManager _skillSelectManager;

    private int _playerLevel;
    private bool _isOutOfMana;

    #endregion

    #region 外部から読み取れる変数一覧

    public int PlayerLevel => _playerLevel;
    public bool IsOutOfMana => _isOutOfMana;
    public float ToLv1Duration => _toLv1Duration;
    public float ToLv2Duration => _toLv2Duration;

    #endregion

    /// <summary>
    /// プレイヤーレベルを変更し、レベルに応じた演出を各クラスへ渡す
    /// Lv0（ドラッグ開始時）のマナVFXと溜め音はDrawBowControllerが鳴らすので、ここではレベルアップ時のみ
    /// </summary>
    /// <param name="playerLv">新しいプレイヤーレベル(0～2)</param>
    public void ChangePlayerLv(int playerLv)
    {
        // The level is stored before any controller is called, so a controller that reads
        // PlayerLevel during these calls already sees the new value.
        _playerLevel = playerLv;
        // The selected skill is read fresh on every change, so a skill switch made between levels
        // takes effect at the next change.
        int skillNum = _skillSelectManager.SelectedSkillNum;

        _scopeCameraController.ChangeScopeLv(playerLv);
        _mainCameraController.ChangeSwingLv(playerLv);
        _detectionMeterController.SetDetectionSpeedWithPlayerLv(playerLv);
        _reticleController.SwitchReticle(skillNum, playerLv);
        _skillRingFXController.ChangeParameterWithPlayerLv(skillNum, playerLv);
        _manaGaugeColorSetting.ChangeGaugeColor(skillNum, playerLv, _lvChangeDuration);
        _uiGlowColorChanger.ChangeGlowColorWithPlayerLv(playerLv, 0f, _lvChangeDuration);
        _drawBowController.DisapearDirectionIcon(playerLv);

        // A change to level 0, including the reset at battle phase start, still gets every visual
        // update above. It gets no charge sound and no mana VFX call from this class.
        if (playerLv == 0) return;

        // マナが尽きているときは、マナVFXはフェードアウトしたままにする
        if (!_isOutOfMana) _vfxManaController.ChangeParamOnDrag(playerLv);
        // The charge sound plays on every level-up, even when mana has run out.
        _soundController.PlayDrawChargeSound(playerLv);
    }

    /// <summary>
    /// マナ切れにする（マナVFXをフェードアウト）
    /// </summary>
    public void SetOutOfMana()
    {
        // The level is left as it is. Within this class, only ResetAtBattlePhaseStart clears the
        // flag again.
        _isOutOfMana = true;
        _vfxManaController.SetOutOfMana();
    }

    /// <summary>
    /// バトルフェーズ開始時のリセット：Lv0に戻し、マナ切れを解除
    /// </summary>
    public void ResetAtBattlePhaseStart(SceneController.GamePhase fromPhase)
    {
        // The flag is cleared before the level change, so level-ups in the new phase update the
        // mana VFX again.
        _isOutOfMana = false;
        ChangePlayerLv(0);
    }
}
