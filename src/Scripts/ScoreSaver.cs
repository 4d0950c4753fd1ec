/*
 * A score paired with a skill index, and a wrapper holding a list of them; both are marked
 * Serializable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct ScoreEntry
{
    public float score;
    public int skillIndex;
    public ScoreEntry(float score, int skillIndex)
    {
        this.score = score;
        this.skillIndex = skillIndex;
    }
}

[Serializable]
public class ScoreEntryWrapper
{
    public List<ScoreEntry> entries = new List<ScoreEntry>();
}
