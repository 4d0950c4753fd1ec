/*
 * Shows the shockwave image tinted with the skill's glow color and dissolves it away through the
 * NormalDissolveChanger on the same object. Start hides the image and sets the dissolve to fully
 * gone. PlayDissolve re-enables the image, snaps the dissolve back to 0 and animates it to 1,
 * hiding the image again in the completion callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// マナメーターの衝撃波（レベル2到達時）をスキルの色でディゾルブさせて消すクラス
/// </summary>
[RequireComponent(typeof(NormalDissolveChanger))]
public class ShockwaveController : MonoBehaviour
{
    #region 変数一覧

    // スキルごとの光の色 0:炎 1:雷 2:風
    [SerializeField, ColorUsage(false, true)] private List<Color> _skillGlowColors = new List<Color>
    {
        new Color(2f, 0.6f, 0.1f),
        new Color(0.6f, 0.8f, 2f),
        new Color(0.4f, 2f, 0.8f)
    };
    [SerializeField] private float _dissolveDuration = 0.8f;
    [SerializeField] private int _dissolveCurveIndex = 2;

    private Image _image;
    private NormalDissolveChanger _dissolveChanger;

    #endregion

    private void Awake()
    {
        _image = GetComponent<Image>();
        _dissolveChanger = GetComponent<NormalDissolveChanger>();
    }

    private void Start()
    {
        _image.enabled = false;
        // A dissolve amount of 1 with zero duration leaves the effect fully dissolved until the
        // first play.
        _dissolveChanger.ChangeDissolveAmount(0f, 1f, 0f);
    }

    /// <summary>
    /// スキルの色で衝撃波を表示し、ディゾルブさせて消す
    /// </summary>
    /// <param name="skillNum">スキルの番号(0~2)</param>
    public void PlayDissolve(int skillNum)
    {
        _image.enabled = true;
        _dissolveChanger.ChangeGlowColor(0f, _skillGlowColors[skillNum], 0f);
        // This is set to 0 with zero duration so that the animated dissolve below starts from
        // fully shown.
        _dissolveChanger.ChangeDissolveAmount(0f, 0f, 0f);
        // The callback hides the image when the dissolve finishes, which restores the hidden state
        // that Start sets.
        _dissolveChanger.ChangeDissolveAmount(0f, 1f, _dissolveDuration, _dissolveCurveIndex, () => _image.enabled = false);
    }
}
