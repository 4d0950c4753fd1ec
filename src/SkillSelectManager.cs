/*
 * Runs the skill-selection screen. Awake caches the child images, UIParamChanger components and
 * scales of the ring, header and icon containers. Every selection, whether from the left/right
 * buttons or from clicking an icon, then goes through one shared sequence: it restyles the icons,
 * restarts the ring and header effects and passes the new skill index to the cost, aura, mana and
 * lightning controllers. _selectedSkillNum is the state all of these read. The ring and header
 * effects are coroutines kept in fields so a new selection can stop the previous one. The header
 * fade chains into a zoom coroutine that owns a temporary clone, which any restart or phase reset
 * must destroy.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;
public class SkillSelectManager : MonoBehaviour
{
    [Header("スキルアイコンの設定")]
    [SerializeField] private Color _unselectedColor;
    [SerializeField] private float _iconScale = 1.2f;
    [Header("スクリプトを割り当てるButton")]
    [SerializeField] private Button _skillSelectBtnR;
    [SerializeField] private Button _skillSelectBtnL;

    [Header("オーラの設定")]
    [SerializeField] private FrictionAuraController _frictionAuraController;
    [Header("スキル別のVFX用GameObject")]
    [SerializeField] private GameObject[] _vfxObjects = new GameObject[3]; // スキル別のVFX用GameObject
    [Space]
    [SerializeField] private GameObject _LightningTargetObj;
    [SerializeField] private RectTransform _SkillRingFXContainer;
    [SerializeField] private RectTransform _SkillHeaderContainer; // スキルヘッダー用RT
    [Header("スキルヘッダーのズームアニメーションに使用するカーブ")]
    [SerializeField] private AnimationCurve _skillHeaderZoomCurve = new AnimationCurve(new Keyframe(0f, 0f, 0, 2f), new Keyframe(1f, 1f, 0f, 0f));
    [SerializeField] private RectTransform _iconContainerRT;
    [SerializeField] private SkillRingFXController _skillRingFXController;
    [SerializeField] private ManaMeterSetting _manaMeterSetting;
    [SerializeField] private ManaGaugeColorSetting _manaGaugeColorSetting;
    [SerializeField] private CircleLightningController _circleLightningController;
    [SerializeField] private CostCourseController _costCourseController;
    [SerializeField] private SoundController _soundController;

    /// <summary>
    /// Target alpha of the header fade for every selection and phase reset; Awake sets it to 1, so
    /// a value set in the inspector is overwritten.
    /// </summary>
    public float _skillHeaderBaseAlpha;

    // Logの際にGetComponent呼び出しにより、GCが発生。
    // 初回処理でキャッシュしておく。
    private List<Image> _skillRingFXImgList = new List<Image>();
    private List<UIParamChanger> _skillRingFXUIPCList = new List<UIParamChanger>();
    private List<Image> _skillHeaderImgList = new List<Image>();
    /// <summary>
    /// Per header, the localScale read in Awake. The header effects shrink and regrow relative to
    /// these stored values rather than the live scale, so an interrupted animation cannot shift the
    /// baseline.
    /// </summary>
    private List<Vector3> _skillHeaderScaleList = new List<Vector3>();
    private List<RectTransform> _iconRTList = new List<RectTransform>();
    private List<Image> _iconImageList = new List<Image>();
    /// <summary>
    /// Each icon's own color, captured in Awake before it is replaced by _unselectedColor, and
    /// restored whenever that icon is selected.
    /// </summary>
    private List<Color> _selectedColorList = new List<Color>();
    /// <summary>
    /// Skill numbers in on-screen order: position 0 holds skill 1, position 1 holds skill 0,
    /// position 2 holds skill 2. SkillShift steps through these positions, not through skill
    /// numbers.
    /// </summary>
    private List<int> _iconSiblingIndexes = new List<int>();
    private List<UIParamChanger> _skillIconUIPCList = new List<UIParamChanger>();

    private Coroutine _skillHeaderFXCoroutine;
    private Coroutine _skillHeaderZoomAnimCoroutine;
    private Coroutine _skillRingFXCoroutine;
    /// <summary>
    /// Exists only while the zoom coroutine runs; StartSkillHeaderFX and ResetAtBattlePhaseStart
    /// destroy it when a restart cuts that coroutine short.
    /// </summary>
    private GameObject _skillHeaderClone; // ヘッダー拡大アニメ用

    private int _selectedSkillNum;
    public int SelectedSkillNum => _selectedSkillNum;


    private void Awake()
    {
        _selectedSkillNum = 0;
        _skillHeaderBaseAlpha = 1f;

        // Every VFX object is activated here; hiding them is left to SetActiveVFXObjects(false).
        foreach (var vfxObj in _vfxObjects) vfxObj.SetActive(true);
        _skillSelectBtnR.onClick.AddListener(() => SkillShift(1));
        _skillSelectBtnL.onClick.AddListener(() => SkillShift(-1));


        // - スキルリング
        // - ヘッダー
        foreach (RectTransform rt in _SkillRingFXContainer)
        {
            var go = rt.gameObject;
            go.SetActive(true);

            var img = go.GetComponent<Image>();
            _skillRingFXImgList.Add(img);

            var uip = go.GetComponent<UIParamChanger>();
            _skillRingFXUIPCList.Add(uip);
            // Each ring gets the same reset that ChangeSkillRingFX applies to all rings before it
            // shows one.
            uip.ChangeAlpha(0, 0, 0);
        }
        foreach (RectTransform rt in _SkillHeaderContainer)
        {
            rt.gameObject.SetActive(true);

            var img = rt.gameObject.GetComponent<Image>();
            _skillHeaderImgList.Add(img);

            // 最大拡大したScaleを把握しておく
            var scale = rt.localScale;
            _skillHeaderScaleList.Add(scale);

            // Headers stay hidden until SkillHeaderFXCoroutine enables the chosen one.
            img.enabled = false;
        }

        foreach (RectTransform rt in _iconContainerRT)
        {
            _iconRTList.Add(rt);

            // The UIParamChanger added here is the one ScaleSkillIcon later drives, kept in the
            // same order as _iconRTList.
            var uipc = rt.AddComponent<UIParamChanger>();
            _skillIconUIPCList.Add(uipc);

            var skillIconEventHandler = rt.AddComponent<SkillIconEventHandler>();
            skillIconEventHandler.UnselectedColor = _unselectedColor;
        }

        for (int i = 0; i < _iconRTList.Count; i++) // スキルアイコン用ボタン
        {
            // Copied into a local so each lambda captures its own index; the shared loop variable
            // would equal the icon count by the time any button is clicked.
            int index = i;
            _iconRTList[index].GetComponent<Button>().onClick.AddListener(() => SelectSkillDirectly(index));
        }

        for (int i = 0; i < _iconRTList.Count; i++)
        {
            _iconImageList.Add(_iconRTList[i].GetComponent<Image>());
            _selectedColorList.Add(_iconImageList[i].color);
            _iconImageList[i].color = _unselectedColor;
        }

        // Assumes at least three icons: skill 1 comes first in sibling order, skill 0 in the
        // middle and skill 2 last, matching _iconSiblingIndexes below.
        _iconRTList[0].transform.SetSiblingIndex(1);
        _iconRTList[1].transform.SetSiblingIndex(0);
        _iconRTList[2].transform.SetSiblingIndex(2);

        _iconSiblingIndexes.Add(1);
        _iconSiblingIndexes.Add(0);
        _iconSiblingIndexes.Add(2);

        // Skill 0 is the initial selection, so its button is disabled and its own color restored.
        _iconRTList[0].GetComponent<Button>().interactable = false;
        _iconImageList[0].color = _selectedColorList[0];
        _iconRTList[0].localScale = Vector3.one * 1.5f;

        _iconContainerRT.GetComponent<GridLayoutGroup>().constraintCount = _iconRTList.Count;
        var cellWidth = _iconContainerRT.GetComponent<GridLayoutGroup>().cellSize.x;
        var spacingWidth = _iconContainerRT.GetComponent<GridLayoutGroup>().spacing.x;
        // Fits the icons exactly with no trailing gap; for example, 3 icons of width 100 with
        // spacing 20 give 3 × 120 − 20 = 340.
        float newlayoutWidth = (_iconRTList.Count * (cellWidth + spacingWidth)) - spacingWidth;
        _iconContainerRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newlayoutWidth);

        ScaleSkillIcon();
    }

    /// <summary>
    /// Moves the selection one place along the display order and wraps at both ends. With skill 0
    /// selected (position 1), +1 reaches position 2 and selects skill 2, while −1 reaches position
    /// 0 and selects skill 1. From skill 2, +1 wraps to position 0, which is skill 1.
    /// </summary>
    private void SkillShift(int amount)
    {
        int currentIndex = _iconSiblingIndexes.IndexOf(_selectedSkillNum);
        int nextIndex = currentIndex + amount;

        if (nextIndex < 0) nextIndex = _iconSiblingIndexes.Count - 1;
        else if (nextIndex > _iconSiblingIndexes.Count - 1) nextIndex = 0;

        _selectedSkillNum = _iconSiblingIndexes[nextIndex];
        // Keeps the chosen number inside the range of _vfxObjects, wrapping the same way as the
        // position step.
        if (_selectedSkillNum < 0) _selectedSkillNum = _vfxObjects.Length - 1;
        else if (_selectedSkillNum > _vfxObjects.Length - 1) _selectedSkillNum = 0;

        // This sequence is identical in SelectSkillDirectly; every step reads the updated
        // _selectedSkillNum, so the number must be set first.
        ChangeSkillRingFX(_selectedSkillNum, 0f, 0.3f, 1f);

        ScaleSkillIcon();
        ChangeColorSkillIcon();
        SwitchSkillIconBtnIntaractable();
        ChangeSkillHeaderImg(_selectedSkillNum, 0f, true, _skillHeaderBaseAlpha, 0.5f, true);
        _costCourseController.SetCostText(_selectedSkillNum);
        _costCourseController.SetCourseIcon(_selectedSkillNum);
        _frictionAuraController.SetProperty(_selectedSkillNum);
        _manaMeterSetting.SetManaMeterParams(_selectedSkillNum, 0, 0f, 0f);
        _manaGaugeColorSetting.ChangeGaugeColor(_selectedSkillNum, 0, 0f);
        _circleLightningController.ChangeColor(_selectedSkillNum);
        _soundController.PlaySkillSelectSound();
    }

    /// <summary>
    /// Selects the clicked icon's skill. The number is only capped at the last VFX index, with no
    /// wrap, because icon indexes are never negative.
    /// </summary>
    private void SelectSkillDirectly(int num)
    {
        _selectedSkillNum = num;
        if (_selectedSkillNum > _vfxObjects.Length - 1) _selectedSkillNum = _vfxObjects.Length - 1;

        ChangeSkillRingFX(_selectedSkillNum, 0f, 0.3f, 1f);

        ScaleSkillIcon();
        ChangeColorSkillIcon();
        SwitchSkillIconBtnIntaractable();
        ChangeSkillHeaderImg(_selectedSkillNum, 0f, true, _skillHeaderBaseAlpha, 0.5f, true);
        _costCourseController.SetCostText(_selectedSkillNum);
        _costCourseController.SetCourseIcon(_selectedSkillNum);
        _frictionAuraController.SetProperty(_selectedSkillNum);
        _manaMeterSetting.SetManaMeterParams(_selectedSkillNum, 0, 0f, 0f);
        _manaGaugeColorSetting.ChangeGaugeColor(_selectedSkillNum, 0, 0f);
        _circleLightningController.ChangeColor(_selectedSkillNum);
        _soundController.PlaySkillSelectSound();
    }

    /// <summary>
    /// With false, hides every skill VFX and the lightning target. With true, shows only the
    /// selected skill's VFX and does not hide the others, so they stay visible if they were not
    /// hidden before.
    /// </summary>
    public void SetActiveVFXObjects(bool value = true)
    {
        if (!value)
        {
            foreach (var obj in _vfxObjects) obj.SetActive(false);
            _LightningTargetObj.SetActive(false);
        }
        else
        {
            if(_selectedSkillNum <= _vfxObjects.Length - 1) _vfxObjects[_selectedSkillNum].SetActive(true);
            if(_selectedSkillNum == 1) _LightningTargetObj.SetActive(true);
            else _LightningTargetObj.SetActive(false);
        }
    }

    private void ChangeSkillRingFX(int skillNum, float delaySeconds, float duration, float targetIntensity)
    {
        // 先にすべてのImageを初期化。一部over runでAlphaが変更されるのを防ぐ。
        foreach (var uipc in _skillRingFXUIPCList) uipc.ChangeAlpha(0, 0, 0);
        ShowSkillRingFX(skillNum, delaySeconds, duration, targetIntensity);
    }

    public void ShowSkillRingFX(int skillNum, float delaySeconds, float duration, float targetIntensity)
    {
        // The previous ring coroutine is stopped before the range check, so an out-of-range number
        // still cancels a running ramp without starting a new one.
        if (_skillRingFXCoroutine != null) StopCoroutine(_skillRingFXCoroutine);
        if (skillNum > _skillRingFXImgList.Count - 1)
        {
            return;
        }
        _skillRingFXCoroutine = StartCoroutine(SkillRingFXCoroutine(skillNum, delaySeconds, duration, targetIntensity));
    }

    /// <summary>
    /// Waits for the delay, makes the ring visible, then raises the material's _Intensity linearly
    /// from 0 to targetIntensity; for example, duration 0.3 and target 1 give 0.5 after 0.15 s.
    /// With duration 0 the loop is skipped and only the final value is written.
    /// </summary>
    private IEnumerator SkillRingFXCoroutine(int skillNum, float delaySeconds, float duration, float targetIntensity)
    {
        var targetImg = _skillRingFXImgList[skillNum];
        var mat = targetImg.material;
        float elapsedTime = 0f;

        // 開始前に遅延
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        _skillRingFXUIPCList[skillNum].ChangeAlpha(0f, 1, 0f);

        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float t = Mathf.Clamp01(elapsedTime / duration);

            // 表示するSkillRingFXにおいて、Materialに対するIntensityのみ設定
            float currentIntensity = t * targetIntensity;
            mat.SetFloat("_Intensity", currentIntensity);

            yield return null;
        }

        // 強制最終値（浮動小数点演算誤差のカバー）
        mat.SetFloat("_Intensity", targetIntensity);
        _skillRingFXCoroutine = null;
    }

    private void ScaleSkillIcon()
    {
        if (_selectedSkillNum > _iconRTList.Count - 1)
        {
            return;
        }
        foreach (var uipc in _skillIconUIPCList)
        {
            // Compares by reference with the selected icon's UIParamChanger; only that icon grows
            // to _iconScale, and every other icon returns to 1.
            if (uipc == _skillIconUIPCList[_selectedSkillNum])
            {
                uipc.ChangeLocalScale(0f, _iconScale, 0.05f, 2);
            }
            else
            {
                uipc.ChangeLocalScale(0f, 1, 0f);
            }
        }
    }

    private void ChangeColorSkillIcon()
    {
        if (_selectedSkillNum > _iconImageList.Count - 1)
        {
            return;
        }
        for (int i = 0; i < _iconImageList.Count; i++)
        {
            if (i == _selectedSkillNum)
            {
                _iconImageList[i].color = _selectedColorList[i];
            }
            else
            {
                _iconImageList[i].color = _unselectedColor;
            }
        }
    }

    private void SwitchSkillIconBtnIntaractable()
    {
        if (_selectedSkillNum > _iconRTList.Count - 1)
        {
            return;
        }
        // Walks the container's live children rather than the cache. Only the selected icon's
        // button is disabled, so it cannot be picked again, and all others become clickable.
        foreach (RectTransform rt in _iconContainerRT)
        {
            if (rt == _iconRTList[_selectedSkillNum])
            {
                rt.GetComponent<Button>().interactable = false;
            }
            else
            {
                rt.GetComponent<Button>().interactable = true;
            }
        }
    }

    /// <summary>
    /// Hides every header first, so a skill number past the end of the list leaves no header shown
    /// and starts no effect.
    /// </summary>
    private void ChangeSkillHeaderImg(int skillNum, float delaySeconds, bool isZeroStart, float targetAlpha, float duration, bool isChangeScale = false)
    {
        // まずはすべてのImageをfalse
        for (int i = 0; i < _skillHeaderImgList.Count; i++)
        {
            _skillHeaderImgList[i].enabled = false;
        }

        // MaxLengthを超える場合は処理を抜ける
        if (skillNum > _skillHeaderImgList.Count - 1)
        {
            return;
        }

        StartSkillHeaderFX(skillNum, delaySeconds, isZeroStart, targetAlpha, duration, isChangeScale);
    }

    public void StartSkillHeaderFX(int skillNum, float delaySeconds, bool isZeroStart, float targetAlpha, float duration, bool isChangeScale = false)
    {
        if (_skillHeaderFXCoroutine != null)
        {
            StopCoroutine(_skillHeaderFXCoroutine);
        }
        // A zoom cut short would leave its clone on screen, so the clone is destroyed here
        // together with the coroutine.
        if (_skillHeaderZoomAnimCoroutine != null)
        {
            StopCoroutine(_skillHeaderZoomAnimCoroutine);
            _skillHeaderZoomAnimCoroutine = null;
            if (_skillHeaderClone != null) Destroy(_skillHeaderClone);
        }

        _skillHeaderFXCoroutine = StartCoroutine(SkillHeaderFXCoroutine(skillNum, delaySeconds, isZeroStart, targetAlpha, duration, isChangeScale));
    }

    /// <summary>
    /// Over duration it drives _Factor from 1 to 0 and _Alpha from startAlpha to targetAlpha; when
    /// isChangeScale is set it also shrinks the header by 0.02 per axis from its stored scale. The
    /// final values are then written exactly, and with isChangeScale the zoom coroutine continues
    /// from the shrunk scale.
    /// </summary>
    private IEnumerator SkillHeaderFXCoroutine(int skillNum, float delaySeconds, bool isZeroStart, float targetAlpha, float duration, bool isChangeScale = false)
    {
        var mat = _skillHeaderImgList[skillNum].material;

        float elapsedTime = 0f;

        // 開始Alphaは、isZeroStart=true で 0、false なら現在の _Alpha を用いる
        float startAlpha = isZeroStart ? 0f : mat.GetFloat("_Alpha");
        // もしisZeroSartがtrueならAlphaの開始値を0、falseの場合は現在のAlpha値で開始。
        // 演出的にextendの最後を捍んでから切り替わるようにしたいから、画像が切り替わってから、alpha値を切り替えている。

        // RectTransformを取得し、拡大開始時と最終時のスケールを定義
        var rt = _skillHeaderImgList[skillNum].GetComponent<RectTransform>();
        // Read from the stored list, not from rt.localScale, so the shrink always starts from the
        // Awake scale even after an interrupted zoom.
        var startScale = _skillHeaderScaleList[skillNum];
        var targetScale = startScale - (Vector3.one * 0.02f);

        // 開始前に遅延
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        // The image is enabled only after the delay; ChangeSkillHeaderImg has already hidden all
        // headers, so none is visible during the wait.
        _skillHeaderImgList[skillNum].enabled = true;

        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float t = Mathf.Clamp01(elapsedTime / duration);


            // スケールの変更（isChangeScale=trueの場合のみ）
            if (isChangeScale)
            {
                Vector3 currentScale = Vector3.Lerp(startScale, targetScale, t);
                rt.localScale = currentScale;
            }

            // シェーダーの_Factorを線形補間で0へ
            float currentFactor = 1f - t;
            mat.SetFloat("_Factor", currentFactor);

            // _Alphaを開始値から目標値へ線形補間
            float currentAlpha = Mathf.Lerp(startAlpha, targetAlpha, t);
            mat.SetFloat("_Alpha", currentAlpha);

            yield return null;
        }

        if (isChangeScale)
        {
            rt.localScale = targetScale;
        }
        mat.SetFloat("_Factor", 0f);
        mat.SetFloat("_Alpha", targetAlpha);

        _skillHeaderFXCoroutine = null;
        // The zoom starts only after _skillHeaderFXCoroutine is cleared, so StartSkillHeaderFX can
        // stop it on its own.
        if (isChangeScale)
        {
            _skillHeaderZoomAnimCoroutine = StartCoroutine(SkillHeaderZoomAnimationCoroutine(skillNum));
        }
    }


    /// <summary>
    /// Runs for 0.75 s with t shaped by the curve. The real header grows back from stored scale −
    /// 0.02 to the stored scale. A copy under the same parent grows by 0.08 per axis while its
    /// alpha fades from 0.5 to 0, and the copy is then destroyed.
    /// </summary>
    private IEnumerator SkillHeaderZoomAnimationCoroutine(int skillNum)
    {
        // Logするのにだーーーーっとコードが長いので、結局変数にしている。。。
        var realGO = _skillHeaderImgList[skillNum].gameObject;
        var parentRT = _skillHeaderImgList[skillNum].rectTransform.parent.GetComponent<RectTransform>();
        _skillHeaderClone = Object.Instantiate(realGO, parentRT);
        _skillHeaderClone.transform.SetParent(parentRT, false);

        float duration = 0.75f;
        float elapsedTime = 0f;

        RectTransform originalRT = _skillHeaderImgList[skillNum].GetComponent<RectTransform>();
        Vector3 originalStartScale = _skillHeaderScaleList[skillNum] - (Vector3.one * 0.02f);
        Vector3 originalTargetScale = _skillHeaderScaleList[skillNum];

        RectTransform cloneRT = _skillHeaderClone.GetComponent<RectTransform>();
        CanvasRenderer cloneCR = _skillHeaderClone.GetComponent<CanvasRenderer>();
        // The copy is made after the fade has finished, so it starts at the shrunk scale.
        Vector3 cloneStartScale = cloneRT.localScale;
        Vector3 cloneTargetScale = cloneRT.localScale + (Vector3.one * 0.08f);

        // With no material the copy falls back to the default UI material, so the shader's _Factor
        // and _Alpha do not apply to it and only the CanvasRenderer alpha fades it.
        _skillHeaderClone.GetComponent<Image>().material = null;

        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float t = Mathf.Clamp01(elapsedTime / duration);

            // Springのような挙動でScaleを変化させる
            t = _skillHeaderZoomCurve.Evaluate(t);

            Vector3 currentScale = Vector3.Lerp(originalStartScale, originalTargetScale, t);
            originalRT.localScale = currentScale;

            Vector3 cloneCurrentScale = Vector3.Lerp(cloneStartScale, cloneTargetScale, t);
            cloneRT.localScale = cloneCurrentScale;

            float currentCloneAlpha = Mathf.Lerp(0.5f, 0, t);
            cloneCR.SetAlpha(currentCloneAlpha);

            yield return null;
        }

        originalRT.localScale = originalTargetScale;
        Object.Destroy(_skillHeaderClone);
        _skillHeaderZoomAnimCoroutine = null;
    }

    /// <summary>
    /// Restores the ring and header effects when the battle phase begins. Coming from the prologue,
    /// it shows skill 0 after 0.5 s with 0.5 s fades and leaves _selectedSkillNum unchanged.
    /// Otherwise it shows the current selection at once; the header uses duration 0, so its final
    /// values are written on the first frame and the zoom follows.
    /// </summary>
    public void ResetAtBattlePhaseStart(SceneController.GamePhase fromPhase)
    {
        if (_skillHeaderClone != null)
        {
            // The zoom coroutine is not stopped here; StartSkillHeaderFX, reached through
            // ChangeSkillHeaderImg below when the index is in range, stops it in the same call.
            Destroy(_skillHeaderClone);
        }
        _skillRingFXController.ResetParameter();
        if (fromPhase == SceneController.GamePhase.Prologue)
        {
            ChangeSkillRingFX(0, 0.5f, 0.5f, 1f);
            ChangeSkillHeaderImg(0, 0.5f, true, _skillHeaderBaseAlpha, 0.5f, true);
        }
        else
        {
            ChangeSkillRingFX(_selectedSkillNum, 0f, 1f, 1f);
            ChangeSkillHeaderImg(_selectedSkillNum, 0f, true, _skillHeaderBaseAlpha, 0f, true);
        }
    }
}
