// Stand-in for TextMesh Pro's text components (not TextMesh Pro's code): written from what the game calls.
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string _text = "";
        public int maxVisibleCharacters = 99999;
        public TMP_TextInfo textInfo { get; private set; } = new TMP_TextInfo();

        public string text { get => _text; set { _text = value ?? ""; ForceMeshUpdate(); } }

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;

        // {0} takes the number as it is, {0:n} with n decimals.
        public void SetText(string sourceText, float arg0)
            => text = Regex.Replace(sourceText, @"\{0(?::(\d+))?\}", m => m.Groups[1].Success
                ? arg0.ToString("F" + m.Groups[1].Value, CultureInfo.InvariantCulture) : arg0.ToString(CultureInfo.InvariantCulture));

        // Counts the characters shown: rich-text tags take no place, a <sprite> takes one.
        public void ForceMeshUpdate()
        {
            var shown = Regex.Replace(Regex.Replace(_text, @"<sprite[^>]*>", "\u25A0"), @"<[^>]+>", "");
            textInfo = new TMP_TextInfo { characterCount = shown.Length };
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    // The extra mesh that draws the sprites and fallback glyphs of its parent text.
    public class TMP_SubMeshUI : MaskableGraphic
    {
        Material _sharedMaterial;
        public Material sharedMaterial { get => _sharedMaterial != null ? _sharedMaterial : (_sharedMaterial = new Material { name = "TMP SubMesh Material" }); }
    }
}
