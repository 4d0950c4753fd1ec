/*
 * Adjusts shader properties on this UI element through ShaderPropertyChanger: the alpha, the
 * horizontal tiling and the queue offset, plus the Image's enabled flag.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ShaderPropertyChanger))]
public class ManaAuraPramChanger : MonoBehaviour
{
    [SerializeField] private float _initialAlpha = 1f;
    [SerializeField] private float _tilingXFactor = 1;
    private ShaderPropertyChanger _spc;
    
    void Awake()
    {
        _spc = GetComponent<ShaderPropertyChanger>();
        
    }

    void Start()
    {   
        // Applies the serialized initial alpha with zero duration.
        ChangeAlpha(_initialAlpha, 0);
    }

    /// <summary>
    /// <para>なぜかacrossModeを使用するとflickerが発生したので、perObjectで間接的にアクロスさせている</para>
    /// <para>_tilingXFactorの値が1のとき、横長の楕円のサイズに対し、サークルのマニュアルが２個強入る。</para>
    /// </summary>
    public void SetTilingX() {
        RectTransform rt = GetComponent<RectTransform>();
        RectTransform parentRt = rt.parent as RectTransform;
        // With no RectTransform parent, or a parent of zero width, the tiling is left unchanged.
        if (parentRt == null){
            return;
        }
        float parentW = parentRt.rect.width;
        if (parentW == 0){
            return;
        }
        float aspectRatio = parentW / rt.rect.height;
        if (rt.rect.height == 0){
            return;
        }
        // Tiling = parent width / own height × factor. For example, a parent 800 wide, an own
        // height of 200 and a factor of 1 give 4.
        float newTilingX = aspectRatio * _tilingXFactor;
        _spc.ChangeFloat("_TilingX", 0, newTilingX, newTilingX, 0);
    }


    /// <summary>
    /// 範囲は0-1
    /// </summary>
    public void ChangeAlpha(float target, float duration)
    {
        // Reading the current value as the start lets a new fade continue from wherever a previous
        // one left off.
        float initialValue = _spc.GetFloat("_Alpha");
        _spc.ChangeFloat("_Alpha", 0, initialValue, target, duration, 1);
    }

    public void ChangeSortingPriority(int value = 1) {
        _spc.SetInt("_QueueOffset", value);
    }

    public void SetEnabled(bool enabled){
        GetComponent<Image>().enabled = enabled;
    }
}
