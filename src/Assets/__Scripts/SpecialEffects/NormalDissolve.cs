/*
 * Gives a UI Graphic its own copy of its material, with the dissolve amount and glow color set on
 * it. The Graphic asks GetModifiedMaterial for this material whenever it is marked dirty. The copy
 * is created once, refreshed from the base material on every call and destroyed on disable. The
 * property setters only store values, so SetMaterialDirty must be called before a change shows.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// UIのGraphicのマテリアルにディゾルブ量と光の色を渡すマテリアルモディファイア
/// 値の変更は NormalDissolveChanger から行う
/// </summary>
[RequireComponent(typeof(Graphic))]
[ExecuteAlways]
[DisallowMultipleComponent]
public class NormalDissolve : UIBehaviour, IMaterialModifier
{
    private readonly int _dissolveAmountID = Shader.PropertyToID("_DissolveAmount");
    private readonly int _glowColorID = Shader.PropertyToID("_GlowColor");

    // 0で全て表示、1で全て消える
    [SerializeField, Range(0f, 1f)] private float _dissolveAmount;
    public float DissolveAmount
    {
        get => _dissolveAmount;
        set => _dissolveAmount = value;
    }

    [SerializeField, ColorUsage(false, true)] private Color _glowColor = Color.white;
    public Color GlowColor
    {
        get => _glowColor;
        set => _glowColor = value;
    }

    [System.NonSerialized]
    private Graphic _graphic;

    [System.NonSerialized]
    private Material _dissolveMaterial;

    protected override void OnEnable()
    {
        base.OnEnable();
        _graphic = GetComponent<Graphic>();
        if (_graphic == null)
        {
            return;
        }
        _graphic.SetMaterialDirty(); //有効にされたときマテリアルをDirtyにしてマテリアルのアップデートを行う
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (_dissolveMaterial != null)
        {
            // DestroyImmediate is used because, with ExecuteAlways, this also runs in edit mode,
            // where Destroy cannot be used.
            DestroyImmediate(_dissolveMaterial);
        }
        _dissolveMaterial = null;

        if (_graphic != null)
        {
            // Dirtying the Graphic makes it rebuild; GetModifiedMaterial then returns the base
            // material, because the component is inactive.
            _graphic.SetMaterialDirty();
        }
    }

    protected override void OnDidApplyAnimationProperties()
    {
        base.OnDidApplyAnimationProperties();
        // Animation writes straight into the serialized fields, so the material must be rebuilt to
        // show the new values.
        SetMaterialDirty();
    }

    public Material GetModifiedMaterial(Material baseMaterial)
    {
        if (!IsActive() || !_graphic)
        {
            return baseMaterial;
        }

        if (!_dissolveMaterial)
        {
            _dissolveMaterial = new Material(baseMaterial)
            {
                hideFlags = HideFlags.HideAndDontSave
            };
        }

        // Recopied on every call, so changes to the base material reach the copy before the two
        // dissolve values are applied.
        _dissolveMaterial.CopyPropertiesFromMaterial(baseMaterial);
        _dissolveMaterial.SetFloat(_dissolveAmountID, _dissolveAmount);
        _dissolveMaterial.SetColor(_glowColorID, _glowColor);

        return _dissolveMaterial;
    }

    public void SetMaterialDirty()
    {
        if (!IsActive() || _graphic == null)
        {
            return;
        }
        _graphic.SetMaterialDirty();
    }
}
