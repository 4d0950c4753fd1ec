/*
 * Shows a colored reticle only at player level 2, tinted by skill number 0, 1 or 2; at any other
 * level it is set to zero alpha through UIParamChanger.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ReticleController : MonoBehaviour
{
    [Header("レティクルの色")]
    [SerializeField] private Color _reticleColorFire;
    [SerializeField] private Color _reticleColorLightning;
    [SerializeField] private Color _reticleColorWind;

    private UIParamChanger _uipc;

    void Awake()
    {
        GetComponent<Image>().enabled = true;
        _uipc = GetComponent<UIParamChanger>();
    }

    void Start()
    {
        _uipc.ChangeAlpha(0f, 0f, 0f);
    }

    public void SwitchReticle(int skillNum, int playerLv)
    {
        if (playerLv != 2)
        {
            _uipc.ChangeAlpha(0f, 0f, 0f);
        }
        else
        {
            // Skill numbers outside 0 to 2 throw before any color or alpha change is made.
            Color targetColor = skillNum switch
            {
                0 => _reticleColorFire,
                1 => _reticleColorLightning,
                2 => _reticleColorWind,
                _ => throw new ArgumentOutOfRangeException()
            };

            _uipc.ChangeColor(0f, targetColor, 0f);
            // The color is set with zero durations, then alpha goes to 1 with a 0.67 duration.
            _uipc.ChangeAlpha(0f, 1f, 0.67f);
        }
    }
}
