/*
 * Scrolls a material's main texture offset each frame by a per-axis speed, starting from the
 * offset it has at Awake. When the sine option is on, each axis speed is first replaced by a
 * cosine of time, so the texture sways back and forth instead of drifting.
 */
using UnityEngine;

/// <summary>
/// UVをスクロールするコンポーネント
/// </summary>
public class UVScroller : MonoBehaviour
{
    [SerializeField] private Material   _targetMaterial;
    
    [SerializeField]                    private bool    _useSinWave;
    [SerializeField]                    private float   _scrollX;
    [SerializeField]                    private float   _scrollY;
    
    [SerializeField]                    private float   _sinTimeX           = 1;
    [SerializeField]                    private float   _sinFrequencyX      = 1;
    [SerializeField]                    private float   _sinFactorX         = 1;

    [SerializeField]                    private float   _sinTimeY           = 1;
    [SerializeField]                    private float   _sinFrequencyY      = 1;
    [SerializeField]                    private float   _sinFactorY         = 1;

    private Vector2 _offset;
    private void Awake()
    {
        _offset = _targetMaterial.mainTextureOffset;
    }

    // Update is called once per frame
    private void Update()
    {
        if (_useSinWave)
        {
            CalcSinWaveX();
            CalcSinWaveY();
        }
        
        // Speed is in UV units per second, and the offset accumulates without wrapping.
        _offset.x += _scrollX * Time.deltaTime;
        _offset.y += _scrollY * Time.deltaTime;

        _targetMaterial.mainTextureOffset = _offset;
    }

    private void CalcSinWaveX()
    {
        // Cycles per second is frequency divided by time. For example, frequency 1 and time 2 give
        // a 2-second period, with the speed swinging between plus and minus the factor.
        var sinPower = _sinFrequencyX / _sinTimeX;
        var input = Mathf.Cos(2.0f * Mathf.PI * sinPower * Time.time);
        _scrollX = input * _sinFactorX;

        // A zero time value makes sinPower infinite and the cosine NaN, so the speed is zeroed for
        // that frame.
        if (float.IsInfinity(_scrollX) || float.IsNaN(_scrollX))
        {
            _scrollX = 0f;
        }
    }

    private void CalcSinWaveY()
    {
        var sinPower = _sinFrequencyY / _sinTimeY;
        var input = Mathf.Cos(2.0f * Mathf.PI * sinPower * Time.time);
        _scrollY = input * _sinFactorY;

        if (float.IsInfinity(_scrollY) || float.IsNaN(_scrollY))
        {
            _scrollY = 0f;
        }
    }
}
