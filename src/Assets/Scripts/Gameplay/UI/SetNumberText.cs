/*
 * Shows an integer in a TextMeshPro text as a row of sprite glyphs, one per digit, each time Value
 * is set.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// 整数を数字のスプライトにして、TMPにstring型で格納するクラス（FloatTextFormatter の整数版）
/// </summary>
public class SetNumberText : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _tmp;
    [Min(0)][SerializeField] private int _value;

    public int Value
    {
        get => _value;
        set
        {
            _value = value;
            OnUpdateValue(value);
        }
    }

    private void OnUpdateValue(int value)
    {
        if (_tmp == null) return;

        // 1桁ずつスプライトに変換する
        string spriteText = "";
        // Each digit character becomes the sprite with that index, so 205 gives sprites 2, 0 and
        // 5.
        foreach (char digit in value.ToString())
        {
            spriteText += "<sprite index=" + digit + " tint=1>";
        }
        _tmp.SetText(spriteText, true);
    }
}
