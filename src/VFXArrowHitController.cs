/*
 * Configures and fires an arrow-impact visual effect graph. PlayDustVFX looks up scale, lifetimes,
 * particle count, sizes and delay for player level 0, 1 or 2, pushes them and any per-skill colors
 * into exposed graph properties, then sends the play event. ResetVFX returns the scale and dust
 * lifetimes to their level-0 values and reinitializes the graph.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// 矢：地面に刺さる演出の再生
/// </summary>
public class VFXArrowHitController : MonoBehaviour
{
    [SerializeField]    [ColorUsage(false, true)]   private List<Color>     _manaColorList      = new();
    [SerializeField]    [ColorUsage(false, true)]   private List<Color>     _impactColorList    = new();
    [SerializeField]    [GradientUsage(true)]       private List<Gradient>  _ballGradientList   = new();
    
    private Transform   _tr;
    private VisualEffect _vfx;

    private void Awake()
    {
        _tr     = GetComponent<Transform>();
        _vfx    = GetComponent<VisualEffect>();
    }

    private void Start()
    {
        // Fires once when the component starts, using whatever property values the graph already
        // holds.
        _vfx.SendEvent("DustOnPlay");
    }

    /// <summary>
    /// Every lookup runs before any property is set, so a level outside 0 to 2 throws with the
    /// graph and scale unchanged. Example: level 1 gives scale 1.5, dust lifetime 3 to 8, 200 mana
    /// particles and ball size 0.8.
    /// </summary>
    public void PlayDustVFX(int playerLv, int skillNum)
    {
        //Scale
        var baseScale = playerLv switch
        {
            0 => Vector3.one,
            1 => Vector3.one * 1.5f,
            2 => Vector3.one * 2.5f,
            _ => throw new ArgumentOutOfRangeException()
        };
        
        //DustLifeTime
        var dustLifeTimeMin = playerLv switch
        {
            0 => 2f,
            1 => 3f,
            2 => 5f,
            _ => throw new ArgumentOutOfRangeException()
        };
        var dustLifeTimeMax = playerLv switch
        {
            0 => 6f,
            1 => 8f,
            2 => 10f,
            _ => throw new ArgumentOutOfRangeException()
        };
        var manaCount = playerLv switch
        {
            0 => 100,
            1 => 200,
            2 => 1000,
            _ => throw new ArgumentOutOfRangeException()
        };
        var manaLifeMax = playerLv switch
        {
            0 => 6f,
            1 => 8f,
            2 => 12f,
            _ => throw new ArgumentOutOfRangeException()
        };
        var backFireSize = playerLv switch
        {
            0 => 0.4f,
            1 => 1f,
            2 => 5f,
            _ => throw new ArgumentOutOfRangeException()
        };
        var ballSize = playerLv switch
        {
            0 => 0f,
            1 => 0.8f,
            2 => 4f,
            _ => throw new ArgumentOutOfRangeException()
        };
        var delay = playerLv switch
        {
            0 => 0f,
            1 => 0.05f,
            2 => 0.1f,
            _ => throw new ArgumentOutOfRangeException()
        };
        
        _tr.localScale = baseScale;
        _vfx.SetFloat("DustLifetimeMin", dustLifeTimeMin);
        _vfx.SetFloat("DustLifetimeMax", dustLifeTimeMax);
        _vfx.SetInt("ManaCount", manaCount);
        _vfx.SetFloat("ManaLifeMax", manaLifeMax);
        _vfx.SetFloat("BackFireSize", backFireSize);
        _vfx.SetFloat("BallSize", ballSize);
        _vfx.SetFloat("Delay", delay);
        
        // A skill with no entry in a list leaves that graph property at its previous value, and
        // the three lists are checked independently.
        if (skillNum < _manaColorList.Count)
        {
            var manaColor       = _manaColorList[skillNum];
            // The HDR color converts to a Vector4 of its RGBA components for the exposed vector
            // property.
            _vfx.SetVector4("ManaColor", manaColor);
        }

        if (skillNum < _impactColorList.Count)
        {
            var impactColor     = _impactColorList[skillNum];
            _vfx.SetVector4("ImpactColor", impactColor);
        }

        if (skillNum < _ballGradientList.Count)
        {
            var ballGradient    = _ballGradientList[skillNum];
            _vfx.SetGradient("BallGradient", ballGradient);
        }
        
        _vfx.SendEvent("DustOnPlay");
    }
    
    public void ResetVFX()
    {
        _tr.localScale = Vector3.one;
        _vfx.SetFloat("DustLifetimeMin", 2f);
        _vfx.SetFloat("DustLifetimeMax", 6f);
        // Only scale and dust lifetimes are restored; the mana, size, delay and color properties
        // keep their last values through Reinit.
        _vfx.Reinit();
    }
}
