/*
 * Moves the VisualEffect to a position, picks a color gradient by skill number, sets the level and
 * fires its burst event; Start triggers one play at the origin after 0.1 seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

public class VFXRaialBurstController : MonoBehaviour
{
    [SerializeField, GradientUsage(true)] private List<Gradient> _manaGradients;

    private VisualEffect _vfx;
    private Transform _tr;

    private void Awake()
    {
        _vfx = GetComponent<VisualEffect>();
        _tr = transform;
    }

    private void Start()
    {
        Invoke(nameof(Init), 0.1f);
    }

    private void Init()
    {
        PlayVFX(Vector3.zero, 0, 2);
    }

    public void PlayVFX(Vector3 position, int skillNum, int playerLv)
    {
        _tr.position = position;
        // skillNum must be a valid index into _manaGradients.
        _vfx.SetGradient("ManaGradient", _manaGradients[skillNum]);

        _vfx.SetInt("Level", playerLv);
        _vfx.SendEvent("Burst");
    }
}
