/*
 * Types text out one character at a time on a TMP_Text, either from a given string or from
 * _textList by index. Starting a new text or hiding stops any reveal in progress, so at most one
 * reveal runs.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TextController : MonoBehaviour
{
    #region SerializeField

    [SerializeField] private float _delayDuration = 0.1f;
    [SerializeField] private List<string> _textList;
    [SerializeField] private TMP_Text _text;

    #endregion

    #region Private

    private Coroutine _showCoroutine;

    #endregion


    private void Start()
    {
        HideText();
    }

    public void SetAndShowText(string text)
    {
        InternalSetText(text);
    }

    /// <summary>
    /// テキストを表示する
    /// </summary>
    public void SetAndShowText(int textListIndex)
    {
        // Out-of-range indexes are ignored and leave the current text as it is.
        if (textListIndex < 0 || textListIndex >= _textList.Count)
        {
            return;
        }
        InternalSetText(_textList[textListIndex]);
    }

    private void InternalSetText(string text)
    {
        if (_showCoroutine != null)
        {
            StopCoroutine(_showCoroutine);
            _showCoroutine = null;
        }
        _showCoroutine = StartCoroutine(ShowCoroutine(text));
    }

    private IEnumerator ShowCoroutine(string text)
    {
        _text.maxVisibleCharacters = 0;
        _text.SetText(text);
        // Forcing a mesh update makes textInfo.characterCount reflect the new text within this
        // same frame.
        _text.ForceMeshUpdate();
        var total = _text.textInfo.characterCount;
        var delay = new WaitForSeconds(_delayDuration);
        // Each step shows i characters and then waits, so "abc" at 0.1 seconds shows 0, 1 and 2
        // characters, then all 3 at 0.3 seconds; WaitForSeconds uses scaled time, so
        // Time.timeScale stretches the reveal.
        for (var i = 0; i < total; i++)
        {
            _text.maxVisibleCharacters = i;
            yield return delay;
        }

        _text.maxVisibleCharacters = total;
        _showCoroutine = null;
    }

    /// <summary>
    /// テキストを非表示にする
    /// </summary>
    public void HideText()
    {
        if (_showCoroutine != null)
        {
            StopCoroutine(_showCoroutine);
            _showCoroutine = null;
        }
        _text.SetText("");
    }
}
