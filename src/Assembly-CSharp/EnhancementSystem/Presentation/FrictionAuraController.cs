/*
 * Controls how an aura mesh looks. SetTransform places and scales it for a skill number,
 * SetProperty writes a colour and fixed shader values for that skill through a
 * ShaderPropertyChanger, and the alpha methods change the shader's _Alpha. Components are fetched
 * in Awake and Start then applies skill 0, so both components must be on the same object.
 * ResetAtBattlePhaseStart restores the default transform, sets alpha to 1 and hides the mesh.
 */
using System;
using UnityEngine;

/// <summary>
/// 摩擦オーラを制御するクラス
/// </summary>
public class FrictionAuraController: MonoBehaviour
{
    // 摩擦オーラの色
    [ColorUsage(false, true)][SerializeField] private Color[] _auraColors = new Color[3];
    
    private MeshRenderer _meshRenderer;
    private ShaderPropertyChanger _shaderPC;

    private void Awake()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
        _shaderPC = GetComponent<ShaderPropertyChanger>();
    }
    private void Start()
    {
        // Applies skill 0's look at startup, after Awake has cached _shaderPC.
        SetProperty(0);
    }

    /// <summary>
    /// 摩擦オーラのオブジェクトのTransformを切り替えるメソッド
    /// </summary>
    /// <param name="skillNum">強化項目の番号</param>
    public void SetTransform(int skillNum)
    {
        Transform trans = transform;

        // 各スキルのTransformを設定
        switch(skillNum)
        {
            // Only 0, 1 and 2 are handled; any other number leaves position and scale unchanged.
            case 0: // 飛行ブースター：何もしない
                trans.localPosition = new Vector3(0, 0, 0.02f);
                trans.localScale = new Vector3(0.75f, 0.75f, 2);
                break;
            case 1: // 矢の修復(全修復）：weaponAuraを縮小して初期化
                trans.localPosition = new Vector3(0, 0, 0.011f);
                trans.localScale = new Vector3(1.5f, 1.5f, 4);
                break;
            case 2: // 矢の修復(一部修復)：weaponAuraを少し縮小して初期化
                trans.localPosition = new Vector3(0, 0, 0.015f);
                trans.localScale = new Vector3(0.75f, 0.75f, 3);
                break;
        }
    }
    /// <summary>
    /// Same position and scale as skill 2 in SetTransform.
    /// </summary>
    private void ResetTransform()
    {
        Transform trans = transform;
        trans.localPosition = new Vector3(0, 0, 0.015f);
        trans.localScale = new Vector3(0.75f, 0.75f, 3);
    }

    /// <summary>
    /// ゲーム開始時やSkipボタンクリック時に呼ぶ。各種マテリアルのプロパティを現在の状態に合わせる
    /// </summary>
    /// <param name="skillNum">強化項目の番号</param>
    public void SetProperty(int skillNum)
    {
        // 色を設定
        Color col = _auraColors[skillNum];

        // その他のプロパティを設定
        float chromaValue = skillNum switch
        {
            0 => 0.2f,
            1 => 0.134f,
            2 => 0.134f,
            _ => throw new ArgumentOutOfRangeException()
        };
        // skillNum must be 0, 1 or 2. An index outside _auraColors throws when the colour is read,
        // and any other unmatched value throws ArgumentOutOfRangeException in these switches.
        // Skills 1 and 2 share all three values.
        float chromaHue = skillNum switch
        {
            0 => 178f,
            1 => 187f,
            2 => 187f,
            _ => throw new ArgumentOutOfRangeException()
        };
        float saturation = skillNum switch
        {
            0 => 0.69f,
            1 => 0.87f,
            2 => 0.87f,
            _ => throw new ArgumentOutOfRangeException()
        };
        // Dissolve, wave scroll and alpha are the same for every skill.
        float dissolve = 0.463f;
        float waveScroll = 0f;
        float alpha = 1f;

        // Shaderのプロパティをセットする
        _shaderPC.SetColor("_Color", col);
        // Every float gets the same number in both value arguments, with 0 and -1 for the rest,
        // unlike IncreaseAlpha and DecreaseAlpha, which pass differing values and a duration.
        _shaderPC.ChangeFloat("_ChromaValue", 0, chromaValue, chromaValue, 0, -1);
        _shaderPC.ChangeFloat("_ChromaHue", 0, chromaHue, chromaHue, 0, -1);
        _shaderPC.ChangeFloat("_Saturation", 0, saturation, saturation, 0, -1);
        _shaderPC.ChangeFloat("_Dissolve",0, dissolve, dissolve, 0, -1);
        _shaderPC.ChangeFloat("_WaveScroll", 0, waveScroll, waveScroll, 0, -1);
        _shaderPC.ChangeFloat("_Alpha", 0, alpha, alpha, 0, -1);
    }

    /// <summary>
    /// オーラ不透明度を上げる
    /// </summary>
    /// <param name="duration">遷移時間[秒]</param>
    public void IncreaseAlpha(float duration)
    {
        // The current _Alpha is read first so the change begins from the present value, for
        // example partway through a fade-out.
        float currAlpha = _shaderPC.GetFloat("_Alpha");
        _shaderPC.ChangeFloat("_Alpha", 0.0f, currAlpha, 1f, duration, 0);
    }

    /// <summary>
    /// オーラの不透明度を下げて消す
    /// </summary>
    /// <param name="duration">遷移時間[秒]</param>
    public void DecreaseAlpha(float duration)
    {
        float currAlpha = _shaderPC.GetFloat("_Alpha");
        _shaderPC.ChangeFloat("_Alpha", 0.0f, currAlpha, 0f, duration, 0);
    }

    /// <summary>
    /// オーラを表示する
    /// </summary>
    public void Show()
    {
        _meshRenderer.enabled = true;
    }

    /// <summary>
    /// オーラを非表示にする
    /// </summary>
    public void Hide()
    {
        _meshRenderer.enabled = false;
    }

    /// <summary>
    /// 選択シーン開始時の初期化でオーラのオブジェクトのTransformとAlphaの値をリセットするメソッド
    /// </summary>
    public void ResetAtBattlePhaseStart()
    {
        ResetTransform();

        // Alpha goes back to 1 while the mesh stays hidden, so a later Show displays the aura
        // fully opaque.
        _shaderPC.ChangeFloat("_Alpha", 0.0f, 1f, 1f, 0f, -1);
        _meshRenderer.enabled = false;
    }
}
