/*
 * Drives a VisualEffect ring backdrop that a dedicated camera renders into a RawImage. Start
 * schedules Init by name 0.1 seconds later to play the ring once with both arcs at 3.14 and the
 * first gradient, then turns the camera and image off at 0.5 seconds. PlayCancelVFX switches them
 * back on, sizes the arcs from the mana meter for the given level, picks the gradient by skill,
 * scales and positions the image over the scope container, and sends either an out-of-mana or a
 * normal play event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VFX;

public class RingBGVFXController : MonoBehaviour
{
    [SerializeField][GradientUsage(true)] private List<Gradient> _manaGradients;
    [Space]
    [SerializeField] private Camera _skillRingBGCamera;
    [SerializeField] private RawImage _skillRingBGRenderRawImage;
    [SerializeField] private RectTransform _scopeContainerRT;
    [SerializeField] private PlayerLevelManager _playerLevelManager;
    [SerializeField] private ManaMeterSetting _manaMeterSetting;

    private VisualEffect _vfx;
    private RectTransform _skillRingBGRenderRT;

    void Awake()
    {
        _vfx = GetComponent<VisualEffect>();
        _skillRingBGRenderRT = _skillRingBGRenderRawImage.GetComponent<RectTransform>();
    }

    void Start()
    {
        // ちょっとここをシリアライズにするのが面倒だったので、VFXできるまでの間待って初期化することに。むむむ。
        Invoke("Init", 0.1f);
        // Invoke finds methods by their string names, so renaming Init or DisableRignBGVFX
        // silently stops these calls.
        Invoke("DisableRignBGVFX", 0.5f);
    }

    void Init()
    {
        _skillRingBGCamera.enabled = true;
        _skillRingBGRenderRawImage.enabled = true;
        _vfx.SetFloat("ArcM", 3.14f);
        _vfx.SetFloat("ArcL", 3.14f);
        _vfx.SetGradient("ManaGradient", _manaGradients[0]);   // 炎用の初期グラデーションに設定
        _vfx.SendEvent("RingBGOnPlay");
    }

    public void PlayCancelVFX(int skillNum, int playerLv)
    {
        _skillRingBGCamera.enabled = true;
        _skillRingBGRenderRawImage.enabled = true;

        Vector2 meterVals = _manaMeterSetting.GetMeterValue(playerLv);
        // Example: meter values of 0.5 and 0.25 give arcs of 3.14 and 1.57.
        float m = 6.28f * meterVals.x;
        float l = 6.28f * meterVals.y;

        _vfx.SetFloat("ArcM", m);
        _vfx.SetFloat("ArcL", l);
        // skillNum indexes _manaGradients directly, so the list needs an entry for every skill
        // number passed in.
        _vfx.SetGradient("ManaGradient", _manaGradients[skillNum]);

        float scaleArc = playerLv switch
        {
            0 => 1.0f,
            1 => 1.0f,
            2 => 1.5f,
            _ => throw new ArgumentOutOfRangeException()
        };

        _skillRingBGRenderRT.localScale = Vector3.one * scaleArc;
        _skillRingBGRenderRawImage.GetComponent<RectTransform>().anchoredPosition = _scopeContainerRT.anchoredPosition;

        // The out-of-mana event needs all three conditions: the manager reports no mana, the level
        // is 0, and the M arc is exactly zero.
        if (_playerLevelManager.IsOutOfMana && playerLv == 0 && m == 0f)
        {
            _vfx.SendEvent("OnOutOfMana");
        }
        else
        {
            _vfx.SendEvent("RingBGOnPlay");
        }
    }

    /// <summary>
    /// Turns off the camera and image that Init and PlayCancelVFX turn on.
    /// </summary>
    public void DisableRignBGVFX()
    {
        _skillRingBGCamera.enabled = false;
        _skillRingBGRenderRawImage.enabled = false;
    }
}
