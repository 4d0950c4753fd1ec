/*
 * Writes a _GlowColor shader colour into a Graphic's rendered material without touching the shared
 * material. The Graphic's material rebuild calls GetModifiedMaterial, which returns a cached
 * private copy of the base material with the glow colour set. Enabling the component, animation
 * property changes and SetMaterialDirty all trigger that rebuild. OnDisable destroys the copy and
 * marks the material dirty, so the Graphic falls back to its base material.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
[ExecuteAlways]
[DisallowMultipleComponent]
public class UIGlowColor : UIBehaviour,IMaterialModifier
{
    public readonly int glowColorPropertyId = Shader.PropertyToID("_GlowColor");

    /// <summary>
    /// Setting the colour through GlowColor does not refresh the material by itself, so callers
    /// follow it with SetMaterialDirty.
    /// </summary>
    [SerializeField,ColorUsage(false,true)] private Color _glowColor;
    public Color GlowColor
    {
        get => _glowColor;
        set => _glowColor = value;
    }
    
    [System.NonSerialized]
    private Graphic _graphic;
    public Graphic graphic
    {
        get
        {
            if (!_graphic)
            {
                return _graphic = GetComponent<Graphic>();
            }

            return _graphic;
        }
    }
    
    [System.NonSerialized]
    private Material _glowColorMaterial;

    protected override void OnEnable()
    {
        base.OnEnable();
        if (graphic == null)
        {
            return; 
        }
        _graphic.SetMaterialDirty(); //有効にされたときマテリアルをDirtyにしてマテリアルのアップデートを行う
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (_glowColorMaterial != null)
        {
            // DestroyImmediate is used because ExecuteAlways also runs this component in edit
            // mode.
            DestroyImmediate(_glowColorMaterial);
        }
        _glowColorMaterial = null;

        if (graphic != null)
        {
            _graphic.SetMaterialDirty();
        }
    }
    
    protected override void OnDidApplyAnimationProperties()
    {
        base.OnDidApplyAnimationProperties();
        if (!IsActive() || graphic == null)
        {
            return;
        }
        graphic.SetMaterialDirty();
    }

    public Material GetModifiedMaterial(Material baseMaterial)
    {
        // Base materials whose shader lacks _GlowColor pass through unchanged.
        if (!IsActive() || !_graphic || !baseMaterial.HasProperty(glowColorPropertyId))
        {
            return baseMaterial;
        }

        if (!_glowColorMaterial)
        {
            _glowColorMaterial = new Material(baseMaterial)
            {
                hideFlags = HideFlags.HideAndDontSave
            };
        }
        
        // Properties are copied again on every rebuild so that changes to the base material still
        // show, and then the glow colour overrides them.
        _glowColorMaterial.CopyPropertiesFromMaterial(baseMaterial);
        _glowColorMaterial.SetColor(glowColorPropertyId, _glowColor);
        
        return _glowColorMaterial;
    }

    public void SetMaterialDirty()
    {
        if (!IsActive() || graphic == null)
        {
            return;
        }
        graphic.SetMaterialDirty();
    }
}
