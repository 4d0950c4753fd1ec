/*
 * Controls a mana particle effect through a VisualEffect on the same GameObject. Most writes go
 * through the required VFXParamChanger by property name, while gradients and flags are written to
 * the VisualEffect directly. Start applies defaults and then the title look. During play,
 * ChangeParamOnDrag reads per-level values from the inspector lists, ChangeGradient swaps the
 * colour, and SetOutOfMana fades the particles out; ResetParameter restores the defaults and full
 * alpha.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

[RequireComponent(typeof(VFXParamChanger))]
public class VFXManaController : MonoBehaviour
{
    
    [Header("グラデーション")]
    [SerializeField, GradientUsage(true)] private Gradient _gradientInTitle;
    [SerializeField, GradientUsage(true)] private Gradient _defaultGradient;
    /// <summary>
    /// Indexed by skillNum in ChangeGradient; an index at or past Count is ignored.
    /// </summary>
    [SerializeField, GradientUsage(true)] private List<Gradient> _skillGradients = new List<Gradient>();
    //----------
    [Header("Lvによって変化する引きつけるスピード")]
    [SerializeField] private float _defaultAttractionSpeed;
    /// <summary>
    /// Indexed by player level. Entries for levels 0 and 1 are optional because their indexes are
    /// checked; level 2 is indexed without a check, so each list needs at least three entries for
    /// it.
    /// </summary>
    [SerializeField] private List<float> _attracitonSpeedList = new List<float>();
    //----------
    [Header("Lvによって変化する乱気流の強さ")]
    [SerializeField] private float _defaultTurbulenceIntensity;
    [SerializeField] private List<float> _turbulenceIntensityList = new List<float>();
    
    [SerializeField] private float _defaultTurbulenceDrag;
    [SerializeField] private List<float> _turbulenceDragList = new List<float>();
    //----------
    [Header("Lvによって変化するマナを集めるポジション")]
    [SerializeField] private Vector3 _defaultSpherePosition;
    [SerializeField] private List<Vector3> _spherePositionList = new List<Vector3>();
    //----------
    
    private VisualEffect _vfx;
    private VFXParamChanger _vfxPC;

    /// <summary>
    /// Runs before Start, so the cached components are ready for every public call made after
    /// Awake.
    /// </summary>
    private void Awake()
    {
        _vfx = GetComponent<VisualEffect>();
        _vfxPC = GetComponent<VFXParamChanger>();
    }

    /// <summary>
    /// ResetParameter reinitialises the particles once. The title gradient and flag are then
    /// applied, and a second Reinit restarts the particles in the title state.
    /// </summary>
    private void Start()
    {
        ResetParameter();
        SetSortingOrder(90);
        
        SetParamInTitle();
        
        // マナの再初期化
        _vfx.Reinit();
    }

    public void ChangeGradient(int skillNum)
    {
        // skillNum番目のグラデーションに変更する

        if (skillNum >= _skillGradients.Count)
        {
            return;
        }
        
        Gradient gradient = _skillGradients[skillNum];
        _vfx.SetGradient("GradientOverLife", gradient);
    }
    
    // ドラッグ開始時のVFXのパラメータを変更
    public void ChangeParamOnDrag(int playerLv)
    {
        // Levels 0 and 1 tween each value from its current value over 0.5 s. Level 2 first snaps
        // the values to their defaults, moves the sphere over 0.5 s, and then, after a 1 s delay,
        // ramps from the defaults to the level-2 values over 3 s. Levels above 2 change nothing.
        if (playerLv < 2)
        {
            if (playerLv < _attracitonSpeedList.Count)
            {
                float oldAttracitonSpeed = _vfx.GetFloat("AttractionSpeed");
                _vfxPC.ChangeParam("AttractionSpeed", 0f, oldAttracitonSpeed, _attracitonSpeedList[playerLv], 0.5f);
            }

            if (playerLv < _turbulenceIntensityList.Count)
            {
                float oldTurbulenceIntensity = _vfx.GetFloat("TurbulenceIntensity");
                _vfxPC.ChangeParam("TurbulenceIntensity", 0f, oldTurbulenceIntensity, _turbulenceIntensityList[playerLv], 0.5f);
            }

            if (playerLv < _turbulenceDragList.Count)
            {
                float oldTurbulenceDrag = _vfx.GetFloat("TurbulenceDrag");
                _vfxPC.ChangeParam("TurbulenceDrag", 0f, oldTurbulenceDrag, _turbulenceDragList[playerLv], 0.5f);
            }
        }
        else if (playerLv == 2)
        {
            // Lvが2かつドラッグ中はマナに渦巻き状の動きを追加する

            // マナの変数を初期化する
            SetDefaultParam();
            
            Vector3 oldSPherePosition = _vfx.GetVector3("SpherePosition");
            _vfxPC.ChangeVetor3("SpherePosition", 0f, oldSPherePosition, _spherePositionList[playerLv], 0.5f);

            float delaySeconds = 1f;
            float duration = 3f;
            
            // The start values are the defaults instead of the current values, matching the snap
            // made by SetDefaultParam above.
            _vfxPC.ChangeParam("AttractionSpeed", delaySeconds, _defaultAttractionSpeed, _attracitonSpeedList[playerLv], duration);
            _vfxPC.ChangeParam("TurbulenceIntensity", delaySeconds, _defaultTurbulenceIntensity, _turbulenceIntensityList[playerLv], duration);
            _vfxPC.ChangeParam("TurbulenceDrag", delaySeconds, _defaultTurbulenceDrag, _turbulenceDragList[playerLv], duration);
        }
    }
    
    // マナの変数を初期化する
    public void ResetParameter()
    {
        _vfx.SetGradient("GradientOverLife", _defaultGradient);
        // Passing equal start and end values with zero duration sets each value at once through
        // the changer. Alpha is written from 0 to 1, restoring full visibility after an
        // out-of-mana fade.
        _vfxPC.ChangeParam("AttractionSpeed", 0f, _defaultAttractionSpeed, _defaultAttractionSpeed, 0f);
        _vfxPC.ChangeParam("TurbulenceIntensity", 0f, _defaultTurbulenceIntensity, _defaultTurbulenceIntensity, 0f);
        _vfxPC.ChangeParam("TurbulenceDrag", 0f, _defaultTurbulenceDrag, _defaultTurbulenceDrag, 0f);
        _vfxPC.ChangeVetor3("SpherePosition", 0f, _defaultSpherePosition, _defaultSpherePosition, 0f);
        _vfxPC.ChangeParam("Alpha", 0f, 0f, 1f, 0f);
        
        // マナの再初期化
        _vfx.Reinit();
    }
    
    // vfxの変数をdefault値にする
    public void SetDefaultParam()
    {
        _vfxPC.ChangeParam("AttractionSpeed", 0f, _defaultAttractionSpeed, _defaultAttractionSpeed, 0f);
        _vfxPC.ChangeParam("TurbulenceIntensity", 0f, _defaultTurbulenceIntensity, _defaultTurbulenceIntensity, 0f);
        _vfxPC.ChangeParam("TurbulenceDrag", 0f, _defaultTurbulenceDrag, _defaultTurbulenceDrag, 0f);
        _vfxPC.ChangeVetor3("SpherePosition", 0f, _defaultSpherePosition, _defaultSpherePosition, 0f);
    }

    public void SetDefaultGradient()
    {
        _vfx.SetGradient("GradientOverLife", _defaultGradient);
    }

    // マナが尽きたときの処理
    public void SetOutOfMana()
    {
        // Snaps the motion back to the defaults, then fades Alpha from its current value to 0 over
        // 1 second.
        _vfxPC.ChangeParam("AttractionSpeed", 0f, _defaultAttractionSpeed, _defaultAttractionSpeed, 0f);
        _vfxPC.ChangeParam("TurbulenceIntensity", 0f, _defaultTurbulenceIntensity, _defaultTurbulenceIntensity, 0f);
        _vfxPC.ChangeParam("TurbulenceDrag", 0f, _defaultTurbulenceDrag, _defaultTurbulenceDrag, 0f);
        _vfxPC.ChangeVetor3("SpherePosition", 0f, _defaultSpherePosition, _defaultSpherePosition, 0f);
        
        // マナをフェードアウトさせる
        float oldAlpha = _vfx.GetFloat("Alpha");
        _vfxPC.ChangeParam("Alpha", 0f, oldAlpha, 0f, 1f);
    }

    private void SetSortingOrder(int index)
    {
        // Needs a Renderer on this GameObject; the order is 90 during the title and 10 afterwards.
        GetComponent<Renderer>().sortingOrder = index;
    }

    private void SetParamInTitle()
    {
        _vfx.SetGradient("GradientOverLife", _gradientInTitle);
        _vfx.SetBool("IsTitle", true);
    }
    
    public void FinishTitleParam()
    {
        // After clearing the title flag, the Reinit restarts the particles with gameplay settings.
        _vfx.SetBool("IsTitle", false);
        SetSortingOrder(10);
        
        // マナの再初期化
        _vfx.Reinit();
    }

    public void ResetAtBattlePhaseStart()
    {
        ResetParameter();
    }

    private void OnApplicationQuit()
    {
        // Restores the defaults and clears the title state when the application quits.
        ResetParameter();
        FinishTitleParam();
    }
}
