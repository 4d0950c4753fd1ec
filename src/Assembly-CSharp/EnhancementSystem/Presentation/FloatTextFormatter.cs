/*
 * Renders a non-negative float as a row of TextMeshPro sprite tags, one sprite per digit,
 * truncated to _decimalPlaces. The Value setter stores the number and rebuilds the text. Digits
 * are split out of a scaled integer, padded with zeros, and emitted integer part first, then a
 * half-size lowered decimal point and the fraction digits.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// 整数を小数点表示にして、TMPにstring型で格納するクラス
/// </summary>
public class FloatTextFormatter : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _tmp;
    /// <summary>
    /// The display refreshes only when the value is written through Value; editing this field alone
    /// does not rebuild the text.
    /// </summary>
    [Min(0f)][SerializeField] float _value;
    // 小数点以下の桁数
    [SerializeField] private int _decimalPlaces;

    public float Value
    {
        get => _value;
        set
        {
            _value = value;
            OnUpdateValue(value);
        }
    }

    private void OnUpdateValue(float value)
    {
        if (_tmp == null) return;

        // 0 もしくは負の値は小数点表示にしない
        if (value <= 0f)
        {
            // Zero and below skip the decimal layout; TMP puts value in place of {0}, so 0 shows a
            // single sprite with index 0.
            _tmp.SetText("<sprite index={0} tint=1>", value);
            return;
        }

        // 指定桁数で切り捨てる
        float roundedValue = RoundToDecimalPlaces(value, _decimalPlaces, RoundingMethod.Floor); // 0.12 -> 0.**1**2

        // 小数点までを調べる
        // 10倍した数字を整数化して1度ずつ切り出す
        float powBase = Mathf.Pow(10, _decimalPlaces);
        // Traced with _decimalPlaces 2 and value 3.456: floored to 3.45, then scaled to 345.
        // Rounding here, not truncating, keeps float error such as 344.9999 from losing a digit.
        int calcedValue = Mathf.RoundToInt(roundedValue * powBase); // float型を使うとおかしい値が入る
        List<int> separatedNum = new();
        // Digits come out least significant first: 345 gives [5, 4, 3].
        while (0 < calcedValue)
        {
            separatedNum.Add(calcedValue % 10); // 10で割った余りを取る
            calcedValue /= 10; // 10で割る。整数型なので小数切り捨て
        }

        // 足りない桁には0を追加する
        while (separatedNum.Count <= _decimalPlaces)
        {
            // Pads to at least _decimalPlaces + 1 digits, so there is always one integer digit:
            // for 0.05 the list [5] becomes [5, 0, 0], shown as 0.05.
            separatedNum.Add(0);
        }

        // 変換表で表示する
        string spriteText = ""; 

        // 整数の間
        for (int i = separatedNum.Count - 1; _decimalPlaces <= i; i--)
        {
            // Walks from the top index down to _decimalPlaces, emitting the integer digits in
            // reading order.
            spriteText += "<sprite index=" + separatedNum[i].ToString() + " tint=1>";
        }

        //Voffsetの値は表示幅に左右される: TMPのFont Styleに注意
        // 小数点
        spriteText += "<size=50%><voffset=-0.4em><sprite index=10 tint=1>";

        // 小数点の後
        for (int i = _decimalPlaces - 1; i >= 0; i--)
        {
            spriteText += "<sprite index=" + separatedNum[i].ToString() + " tint=1>";
        }
        spriteText += "</voffset></size>";

        _tmp.SetText(spriteText, true);
    }

    /// <summary>
    /// Scales by 10^decimalPlaces, applies the chosen rounding and scales back; with Floor the
    /// shown number never exceeds the value.
    /// </summary>
    private float RoundToDecimalPlaces(float value, int decimalPlaces, RoundingMethod method)
    {
        float multiplier = Mathf.Pow(10, decimalPlaces);

        switch (method)
        {
            case RoundingMethod.Round:
                return Mathf.Round(value * multiplier) / multiplier;
            case RoundingMethod.Floor:
                return Mathf.Floor(value * multiplier) / multiplier;
            case RoundingMethod.Ceil:
                return Mathf.Ceil(value * multiplier) / multiplier;
            default:
                return value;
        }
    }

    public enum RoundingMethod
    {
        Round,
        Floor,
        Ceil
    }
}
