/*
 * Sets the gauge colour from a serialized table of colours per skill and per level, and tweens it
 * through UIParamChanger.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UIParamChanger))]
public class ManaGaugeColorSetting : MonoBehaviour
{
    [SerializeField] private List<SkillColor> _skillColorList = new List<SkillColor>();
    
    void Start()
    {
        // Starts with skill 0 at level 0, applied instantly.
        ChangeGaugeColor(0, 0, 0);
    }

    /// <param name="skillNum">スキルのIDです(0~2)</param> 
    /// <param name="playerLv">プレイヤーレベル(0～2)</param>
    /// <param name="duration">色の変化時間</param>
    public void ChangeGaugeColor(int skillNum, int playerLv, float duration) {
        // A skill index beyond the end of the list is ignored and the colour is left as it is.
        if (skillNum > _skillColorList.Count - 1){
            return;
        }
        Color newColor = _skillColorList[skillNum].lvColors[playerLv];
        GetComponent<UIParamChanger>().ChangeColor(0, newColor, duration);
    }

    [Serializable]
    private class SkillColor{
        /// <summary>
        /// One colour for each player level from 0 to 2.
        /// </summary>
        public Color[] lvColors = new Color[3];
    }
}
