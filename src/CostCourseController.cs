/*
 * Shows the mana cost of the selected skill and its arrow-trajectory icon. Costs sit in a
 * serialized per-skill list indexed by skill number. GetLevelCost picks the cost of the next
 * charge step from the player level, and SetCostText uses it to fill the two cost labels.
 * SetCourseIcon swaps the sprite using the same skill index.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 選択中スキルのマナコスト（次のレベルまでに使うマナ）と矢の軌道アイコンを表示する
/// </summary>
public class CostCourseController : MonoBehaviour
{
    #region 変数一覧

    [Header("スキル別のコスト（マナ満タンは100）")]
    [SerializeField] private List<SkillCost> _skillCostList = new List<SkillCost>
    {
        new SkillCost { toLv1 = 10, toLv2 = 20 },   // 炎
        new SkillCost { toLv1 = 15, toLv2 = 25 },   // 雷
        new SkillCost { toLv1 = 10, toLv2 = 30 }    // 風
    };
    [Header("スキル別の軌道アイコン")]
    [SerializeField] private Sprite[] _courseIconSprites = new Sprite[3];
    [Space]
    [SerializeField] private TextMeshProUGUI _lv1CostText;
    [SerializeField] private TextMeshProUGUI _lv2CostText;
    [SerializeField] private Image _courseIconImage;

    #endregion

    /// <summary>
    /// そのレベルから次のレベルまでに使うマナ
    /// Lv2から先は溜めないので、Lv2までのコストを返す
    /// </summary>
    /// <param name="skillNum">スキル番号(0～2)</param>
    /// <param name="playerLv">プレイヤーレベル(0～2)</param>
    public int GetLevelCost(int skillNum, int playerLv)
    {
        var cost = _skillCostList[skillNum];
        // Any level other than 0 gives the Lv1→Lv2 cost, so level 2 also returns toLv2. For
        // example, skill 1 (thunder) gives 15 at level 0 and 25 at both level 1 and level 2.
        return playerLv == 0 ? cost.toLv1 : cost.toLv2;
    }

    /// <summary>
    /// スキルのコストを表示する
    /// </summary>
    public void SetCostText(int skillNum)
    {
        // Levels 0 and 1 are passed explicitly, so the two labels always show the full cost of
        // each step whatever the player's current level is.
        _lv1CostText.text = GetLevelCost(skillNum, 0).ToString();
        _lv2CostText.text = GetLevelCost(skillNum, 1).ToString();
    }

    /// <summary>
    /// スキルの軌道アイコンを表示する
    /// </summary>
    public void SetCourseIcon(int skillNum)
    {
        // The sprite array is indexed by skill number just like the cost list, so a skill number
        // past the array's end throws.
        _courseIconImage.sprite = _courseIconSprites[skillNum];
    }

    [Serializable]
    private class SkillCost
    {
        [Min(1)] public int toLv1 = 10;   // Lv0 → Lv1
        [Min(1)] public int toLv2 = 20;   // Lv1 → Lv2
    }
}
