/*
 * Plays and stops a circular lightning effect through the VisualEffect on the same GameObject, and
 * tints it per skill from a serialized HDR color list. Awake caches the VisualEffect, so the three
 * public methods depend on it having run first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// 円形の稲妻（VisualEffect）の表示・非表示とスキルごとの色を制御するクラス
/// </summary>
[RequireComponent(typeof(VisualEffect))]
public class CircleLightningController : MonoBehaviour
{
    #region 変数一覧

    // スキルごとの稲妻の色 0:炎 1:雷 2:風
    [SerializeField, ColorUsage(true, true)] private List<Color> _skillColors = new List<Color>
    {
        new Color(2f, 0.6f, 0.1f),
        new Color(0.6f, 0.8f, 2f),
        new Color(0.4f, 2f, 0.8f)
    };

    private VisualEffect _vfx;

    #endregion

    private void Awake()
    {
        _vfx = GetComponent<VisualEffect>();
    }

    public void ShowLightning()
    {
        _vfx.SendEvent("OnPlay");
    }

    public void HideLightning()
    {
        _vfx.SendEvent("OnStop");
    }

    /// <param name="skillNum">スキルの番号(0~2)</param>
    public void ChangeColor(int skillNum)
    {
        // skillNum is used directly as a list index, so any value outside 0..Count-1 throws. The
        // Color is passed through its implicit Vector4 conversion, so HDR components above 1 (for
        // example the 2f red of fire) reach the graph without clamping.
        _vfx.SetVector4("LightningColor", _skillColors[skillNum]);
    }
}
