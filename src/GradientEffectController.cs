/*
 * Shows or hides two black gradient bands at the top and bottom by animating their vertical
 * anchors while fading their container. ShowGradient moves the top band's anchorMin.y from 1
 * toward 1−amount and the bottom band's anchorMax.y from 0 toward amount, so each band covers that
 * fraction of the height; amount 0.3 gives bands over 0.7–1 and 0–0.3. HideGradient animates from
 * the current anchors back to 1 and 0. Start hides the bands instantly.
 */
using UnityEngine;
using static SceneController;

/// <summary>
/// グラデーション用の画像調整を行うコントローラクラス
/// </summary>
public class GradientEffectController : MonoBehaviour
{
    [field: SerializeField]
    CanvasGroupController _gradientContainerCGC;
    [field: SerializeField]
    UIParamChanger _topBlackGradientUIPC;
    [field: SerializeField]
    UIParamChanger _bottomBlackGradientUIPC;

    private void Start()
    {
        HideGradient(0,0,-1,false);
    }

    /// <summary>
    /// グラデーションを表示する
    /// </summary>
    /// <param name="delaySeconds">スタートまでの待機秒数</param>
    /// <param name="amount">グラデーションの面積の割合</param>
    /// <param name="duration">かかる秒数</param>
    /// <param name="curveIndex">移動アニメーションに適用するカーブ</param>
    /// <param name="ignoreTimescale">timescaleの影響を無視するフラグ</param>
    public void ShowGradient(float delaySeconds, float amount, float duration = 0f,int curveIndex = -1, bool ignoreTimescale = false)
    {
        // Values outside 0–1 are clamped, so 1.5 acts as 1 and each band spans the full height.
        amount = Mathf.Clamp01(amount);
        _gradientContainerCGC.ChangeAlpha(delaySeconds,1f,duration, -1, ignoreTimescale);
        _topBlackGradientUIPC.ChangeAnchor(UIAnchorChanger.AnchorID.MinY, delaySeconds, 1f, 1-amount, duration, curveIndex, ignoreTimescale);
        _bottomBlackGradientUIPC.ChangeAnchor(UIAnchorChanger.AnchorID.MaxY, delaySeconds, 0f, amount, duration, curveIndex, ignoreTimescale);
    }

    /// <summary>
    /// グラデーションを遮蔽する
    /// </summary>
    /// <param name="delaySeconds">スタートまでの遅延秒数</param>
    /// <param name="duration">かかる秒数</param>
    /// <param name="curveIndex">移動アニメーションに適用するカーブ</param>
    /// <param name="ignoreTimescale">timescaleの影響を無視するフラグ</param>
    public void HideGradient(float delaySeconds = 0, float duration = 0, int curveIndex = -1,bool ignoreTimescale = false)
    {
        _gradientContainerCGC.ChangeAlpha(delaySeconds, 0f, duration, -1, ignoreTimescale);
        RectTransform topRT = _topBlackGradientUIPC.GetComponent<RectTransform>();
        RectTransform bottomRT = _bottomBlackGradientUIPC.GetComponent<RectTransform>();
        float topVal = topRT.anchorMin.y;
        float bottomVal = bottomRT.anchorMax.y;
        _topBlackGradientUIPC.ChangeAnchor(UIAnchorChanger.AnchorID.MinY, delaySeconds, topVal, 1f, duration, curveIndex,ignoreTimescale);
        _bottomBlackGradientUIPC.ChangeAnchor(UIAnchorChanger.AnchorID.MaxY, delaySeconds, bottomVal, 0f, duration, curveIndex, ignoreTimescale);
    }

    public void InPrologue()
    {
        // Delay 1 s, bands of 30% each, over 1 s with curve 2.
        ShowGradient(1, 0.3f, 1, 2);
    }

    public void ResetAtBattlePhaseStart(GamePhase fromPhase)
    {
        // Coming from the prologue, the bands retract over 1 s with curve 2; from any other phase
        // they are hidden immediately.
        if(fromPhase == GamePhase.Prologue)
        {
            HideGradient(0, 1, 2);
            return;
        }
        HideGradient();
    }

}
