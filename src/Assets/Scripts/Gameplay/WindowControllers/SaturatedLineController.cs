/*
 * Controls an image effect whose material _Intensity depends on the player level. The image starts
 * hidden, SetEffectEnabled shows or hides it, and alpha changes go through UIParamChanger.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaturatedLineController : MonoBehaviour
{
    [SerializeField] private ArrowController _arrowController;
    [SerializeField] private ArrowHitController _arrowHitController;
    [SerializeField] private TimeManager _timeManager;
    [SerializeField] private PlayerLevelManager _playerLevelManager;

    private Image _image;
    private UIParamChanger _uiPC;

    void Awake()
    {
        _image = GetComponent<Image>();
        _uiPC = GetComponent<UIParamChanger>();
    }

    void Start()
    {
        _image.enabled = false;
    }

    public void SetEffectEnabled(bool value)
    {
        _image.enabled = value;

        // Intensity is written even when disabling. A level outside 0 to 2 throws after the
        // image's enabled state has already been set.
        float intensity = _playerLevelManager.PlayerLevel switch
        {
            0 => 17f,
            1 => 15f,
            2 => 10f,
            _ => throw new System.ArgumentOutOfRangeException()
        };

        _image.material.SetFloat("_Intensity", intensity);
    }

    public void ChangeAlpha(float delaySeconds, float targetAlpha, float duration, int curveIndex = -1)
    {
        _uiPC.ChangeAlpha(delaySeconds, targetAlpha, duration, curveIndex);
    }

    public void ResetAtBattlePhaseStart()
    {
        // Alpha returns to 1 at once while the image is hidden, so the next enable shows it fully
        // opaque.
        _uiPC.ChangeAlpha(0f, 1f, 0f);
        _image.enabled = false;
    }
}
