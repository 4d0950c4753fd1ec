/*
 * Shrinks each listed UIParamChanger to _scaleOnDown when the slider is pressed and restores them
 * on release.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SliderHandleScaler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private Slider _slider;
    [SerializeField] private float _scaleOnDown = 0.9f;
    [SerializeField] private float _scaleOnDownDuration = 0.1f;
    [SerializeField] private float _scaleOnUpDuration = 0.1f;
    [SerializeField] private List<UIParamChanger> _scalingTargetUIPCs = new List<UIParamChanger>();

    public void OnPointerDown(PointerEventData eventData)
    {
        // The press is ignored while the slider is not interactable.
        if(!_slider.interactable) return;
        if(_scalingTargetUIPCs != null)
        {
            foreach(var pc in _scalingTargetUIPCs)
            {
                pc.ChangeLocalScale(0f, _scaleOnDown, _scaleOnDownDuration);
            }
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Release has no interactable check, so targets shrunk before the slider was disabled
        // still get restored.
        if(_scalingTargetUIPCs != null)
        {
            foreach(var pc in _scalingTargetUIPCs)
            {
                pc.ResetLocalScale(0f, _scaleOnUpDuration);
            }
        }
    }
}
