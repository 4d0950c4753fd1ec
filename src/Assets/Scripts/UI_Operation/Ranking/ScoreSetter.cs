/*
 * Shows one ranking row either as a score with a tinted skill icon or as a no-record label. Each
 * method sets all three parts, so the row stays consistent whichever method was called last, and
 * the score is hidden by deactivating its whole object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ランキングの1行分：スコアとスキルアイコン、または記録なしを表示する
/// </summary>
public class ScoreSetter : MonoBehaviour
{
    [SerializeField] private FloatTextFormatter _scoreFormatter;    // スコアの数字（子オブジェクト）
    [SerializeField] private Image _iconImage;                      // スキルアイコン
    [SerializeField] private TextMeshProUGUI _noRecordText;         // 記録なしの文字

    /// <summary>
    /// スコアとアイコンを表示する
    /// </summary>
    public void SetScoreAndIcon(float score, Sprite icon, Color iconColor)
    {
        _scoreFormatter.gameObject.SetActive(true);
        _scoreFormatter.Value = score;

        _iconImage.sprite = icon;
        _iconImage.color = iconColor;
        _iconImage.enabled = true;

        _noRecordText.enabled = false;
    }

    /// <summary>
    /// 記録なしを表示する
    /// </summary>
    public void ShowNoRecord()
    {
        _scoreFormatter.gameObject.SetActive(false);
        _iconImage.enabled = false;
        _noRecordText.enabled = true;
    }
}
