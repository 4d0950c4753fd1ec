/*
 * Keeps a high-score table in PlayerPrefs as a single JSON string. SaveScore reads the stored list
 * through LoadScores, adds the new entry, sorts and trims it, then writes and saves it; the other
 * two readers only load. A missing or empty key gives a fresh ScoreEntryWrapper, and
 * DeleteAllScores removes the key so that the next read starts over.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// スコアをPlayerPrefsにJSONで保存し、ランキング用に読み出す
/// </summary>
public class ScoreManager : MonoBehaviour
{
    #region 変数一覧

    [SerializeField] private int _maxRankCount = 10;     // ランキングに残す件数（ランキングの行数）

    private const string ScoreKey = "ScoreEntries";      // PlayerPrefsのキー

    #endregion

    /// <summary>
    /// スコアを追加し、上位だけを保存する
    /// </summary>
    public void SaveScore(float score, int skillIndex)
    {
        var wrapper = LoadScores();
        wrapper.entries.Add(new ScoreEntry(score, skillIndex));
        wrapper.entries = SortAndCut(wrapper.entries);

        PlayerPrefs.SetString(ScoreKey, JsonUtility.ToJson(wrapper));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 高い順のスコア（最大でランキングの行数まで）
    /// </summary>
    public List<ScoreEntry> GetBestScores()
    {
        // The list is trimmed again on read, so a smaller _maxRankCount also limits entries that
        // were stored before it changed.
        return SortAndCut(LoadScores().entries);
    }

    public bool IsRankingEmpty()
    {
        return LoadScores().entries.Count == 0;
    }

    /// <summary>
    /// 保存されたスコアをすべて削除する
    /// </summary>
    public void DeleteAllScores()
    {
        PlayerPrefs.DeleteKey(ScoreKey);
        PlayerPrefs.Save();
    }

    private ScoreEntryWrapper LoadScores()
    {
        var json = PlayerPrefs.GetString(ScoreKey);
        if (string.IsNullOrEmpty(json)) return new ScoreEntryWrapper();

        return JsonUtility.FromJson<ScoreEntryWrapper>(json);
    }

    // 高い順に並べ（同点は先に保存された方が上）、ランキングの行数で切る
    private List<ScoreEntry> SortAndCut(List<ScoreEntry> entries)
    {
        // OrderByDescending is a stable sort, so tied scores keep their stored order. With a count
        // of 10, an eleventh entry drops the lowest score, and a count of 0 or less keeps nothing.
        return entries.OrderByDescending(e => e.score).Take(_maxRankCount).ToList();
    }
}
