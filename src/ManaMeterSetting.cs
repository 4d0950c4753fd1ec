/*
 * Draws the two-arc mana meter around the reticle by writing material properties through a
 * ShaderPropertyChanger. Property IDs are cached in Awake, and every other method relies on them.
 * The player level decides which arc is filling: level 0 fills the M arc, and any higher level
 * fills the L arc. Color comes from the per-skill array and intensity from the per-level array.
 * Intensity and arc changes are animated by ChangeFloat, starting from the value read back from
 * the material at call time.
 */
using UnityEngine;

/// <summary>
/// 照準の周りのマナメーター（2本の弧）をShaderPropertyChanger経由で描く
/// 弧M: Lv0からLv1までの溜め、弧L: Lv1からLv2までの溜め（どちらも0～1）
/// </summary>
public class ManaMeterSetting : MonoBehaviour
{
    #region 変数一覧

    [Header("スキル別のメーターの色")]
    [SerializeField, ColorUsage(false, true)] private Color[] _skillColors = new Color[3];
    [Header("レベル別のメーターの強さ")]
    [SerializeField] private float[] _lvIntensities = { 1f, 2f, 4f };
    [SerializeField] private float _lvChangeDuration = 0.67f;   // レベルアップ時の遷移時間
    [SerializeField] private float _decreasePowerDuration = 1f; // 見つかった時に力を失う時間
    [Space]
    [SerializeField] private ShaderPropertyChanger _manaMeterSPC;
    [SerializeField] private SkillSelectManager _skillSelectManager;

    private int[] _arcIDs;   // 0: 弧M, 1: 弧L
    private int _intensityID;

    #endregion

    private void Awake()
    {
        // The IDs are resolved once here. Any method called before Awake would index a null
        // _arcIDs array.
        _arcIDs = new[] { Shader.PropertyToID("_ArcM"), Shader.PropertyToID("_ArcL") };
        _intensityID = Shader.PropertyToID("_Intensity");
    }

    /// <summary>
    /// そのレベルで溜めている弧のID（Lv0は弧M、Lv1以上は弧L）
    /// </summary>
    private int ArcID(int playerLv) => _arcIDs[playerLv == 0 ? 0 : 1];

    #region メーターの値

    /// <summary>
    /// そのレベルで溜めている弧の値（0～1）
    /// </summary>
    public float GetCurrentMeterValue(int playerLv)
    {
        return _manaMeterSPC.GetFloat(ArcID(playerLv));
    }

    /// <summary>
    /// そのレベルで溜めている弧の値を設定する（0～1に収める）
    /// </summary>
    public void SetCurrentMeterValue(int playerLv, float value)
    {
        // Clamp01 keeps the stored fill inside 0..1. For example, 1.3 is stored as 1 and -0.2 as
        // 0.
        _manaMeterSPC.SetFloat(ArcID(playerLv), Mathf.Clamp01(value));
    }

    /// <summary>
    /// 2本の弧の値 (x: 弧M, y: 弧L)。どのレベルでも両方を返す
    /// </summary>
    public Vector2 GetMeterValue(int playerLv)
    {
        // playerLv is not read here. x is always the M arc and y is always the L arc.
        return new Vector2(_manaMeterSPC.GetFloat(_arcIDs[0]), _manaMeterSPC.GetFloat(_arcIDs[1]));
    }

    #endregion

    #region 見た目

    /// <summary>
    /// スキルの色とレベルの強さをメーターに設定する（レベルアップ時）
    /// </summary>
    public void SetManaMeterParams(int skillNum, int playerLv)
    {
        // This overload uses no delay and the serialized level-change time (0.67 s by default).
        SetManaMeterParams(skillNum, playerLv, 0f, _lvChangeDuration);
    }

    /// <summary>
    /// スキルの色とレベルの強さをメーターに設定する
    /// </summary>
    /// <param name="skillNum">スキル番号(0～2)</param>
    /// <param name="playerLv">プレイヤーレベル(0～2)</param>
    /// <param name="delaySeconds">遅延時間</param>
    /// <param name="duration">強さの遷移時間</param>
    public void SetManaMeterParams(int skillNum, int playerLv, float delaySeconds, float duration)
    {
        _manaMeterSPC.SetColor("_Color", _skillColors[skillNum]);
        float current = _manaMeterSPC.GetFloat(_intensityID);
        // The animation starts from the intensity currently read from the material, not from a
        // stored previous-level value. playerLv indexes the intensity array, so with the defaults
        // level 2 moves towards 4 and level 0 towards 1.
        _manaMeterSPC.ChangeFloat(_intensityID, delaySeconds, current, _lvIntensities[playerLv], duration);
    }

    /// <summary>
    /// マナ切れ：溜めていた弧が落ちる
    /// </summary>
    public void ManaDown(int playerLv, float delaySeconds, float duration)
    {
        int arcID = ArcID(playerLv);
        // Only the arc belonging to this level drops to 0. At level 1 or 2 that is the L arc, and
        // the M arc keeps whatever value it has.
        _manaMeterSPC.ChangeFloat(arcID, delaySeconds, _manaMeterSPC.GetFloat(arcID), 0f, duration);
    }

    /// <summary>
    /// キャンセル時：両方の弧を空にして、Lv0の見た目に戻す
    /// </summary>
    public void ResetManaMeter(int skillNum)
    {
        // Zero delay, zero start, zero end and zero duration set both arcs to 0 immediately.
        foreach (var arcID in _arcIDs) _manaMeterSPC.ChangeFloat(arcID, 0f, 0f, 0f, 0f);
        // A zero duration snaps the color and intensity straight to the level 0 values (intensity
        // 1 with the defaults).
        SetManaMeterParams(skillNum, 0, 0f, 0f);
    }

    /// <summary>
    /// 見つかった時：メーターが力を失う
    /// </summary>
    public void DecreasePower(int skillNum)
    {
        _manaMeterSPC.SetColor("_Color", _skillColors[skillNum]);
        float current = _manaMeterSPC.GetFloat(_intensityID);
        // Unlike a level change, intensity falls all the way to 0 over the separate found
        // duration. The color is set again first so it matches the skill passed in.
        _manaMeterSPC.ChangeFloat(_intensityID, 0f, current, 0f, _decreasePowerDuration);
    }

    #endregion

    public void ResetAtBattlePhaseStart(SceneController.GamePhase fromPhase)
    {
        // The meter is reset using whichever skill is selected at the moment the battle phase
        // starts.
        ResetManaMeter(_skillSelectManager.SelectedSkillNum);
    }
}
