/*
 * Shows and hides bars at the top and bottom of the screen by tweening the anchors of two UI
 * panels and setting the alpha of their shared container. The bars start hidden, are shown by
 * InPrologue and are hidden again when the battle phase starts.
 */
using UnityEngine;
using static UIAnchorChanger;

public class LetterBoxController : MonoBehaviour
{
    [SerializeField] private CanvasGroupController _letterBoxContainerCGC;
    [SerializeField] private UIParamChanger _topLetterBoxUIPC;
    [SerializeField] private UIParamChanger _bottomLetterBoxUIPC;

    void Start()
    {
        HideLetterBox(0, 0);
    }

    /**
    * @param amount 1つの上下LetterBoxの高さが、player viewを分けた時の比率。
    */
    private void ShowLetterBox(float delaySeconds,
                                float amount,
                                float duration,
                                int curveIndex = -1,
                                bool ignoreTimescale = false)
    {
        // Example: amount 0.1 moves the top bar's anchorMin.y from 1 to 0.9 and the bottom bar's
        // anchorMax.y from 0 to 0.1, so each bar covers a tenth of the height.
        amount = Mathf.Clamp01(amount);
        _letterBoxContainerCGC.ChangeAlpha(delaySeconds, 1, 0);
        _topLetterBoxUIPC.ChangeAnchor(AnchorID.MinY, delaySeconds, 1, 1-amount, duration, curveIndex, ignoreTimescale);
        _bottomLetterBoxUIPC.ChangeAnchor(AnchorID.MaxY, delaySeconds, 0, amount, duration, curveIndex, ignoreTimescale);
    }

    private void HideLetterBox(float delaySeconds = 0,
                                float duration = 0,
                                int curveIndex = -1,
                                bool ignoreTimescale = false)
    {
        RectTransform topRT = _topLetterBoxUIPC.GetComponent<RectTransform>();
        RectTransform bottomRT = _bottomLetterBoxUIPC.GetComponent<RectTransform>();
        // Hiding starts from the current anchors, so the bars collapse from wherever they are,
        // even partway through being shown.
        float startMinY = topRT.anchorMin.y;
        float startMaxY = bottomRT.anchorMax.y;
        // anchorMinがanchorMaxの値を超えないように、
        // initialと逆の処理にしている。
        _topLetterBoxUIPC.ChangeAnchor(AnchorID.MinY, delaySeconds, startMinY, 1, duration, curveIndex, ignoreTimescale);
        _bottomLetterBoxUIPC.ChangeAnchor(AnchorID.MaxY, delaySeconds, startMaxY, 0, duration, curveIndex, ignoreTimescale);
        // The container's alpha drops only after the delay plus the duration, so the bars stay
        // visible while they collapse.
        _letterBoxContainerCGC.ChangeAlpha(delaySeconds+duration, 0, 0);
    }

    public void InPrologue(){
        // Waits 1 s, then grows each bar to 10% of the height over 1 s using curve index 2.
        ShowLetterBox(1, 0.1f, 1, 2);
    }

    public void ResetAtBattlePhaseStart(SceneController.GamePhase fromPhase){
        if (fromPhase == SceneController.GamePhase.Prologue){
            // Coming from the prologue, the bars slide away over 1 s with curve 1; from any other
            // phase they are removed at once.
            HideLetterBox(0, 1, 1);
        }else{
            HideLetterBox();
        }
    }
}
