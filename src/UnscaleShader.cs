/*
 * Publishes its own clock to shaders as the global _UnscaledTime, advanced by real frame time so
 * it keeps running when the time scale is zero. During slow motion it advances at the multiplier's
 * rate, for example 0.3 s per real second.
 */
using UnityEngine;

/// <summary>
/// 時間停止などを無視して動くシェーダーのサポート
/// </summary>
public class UnscaleShader : MonoBehaviour
{
    [SerializeField] private float      _slowMotionMultiplier = 0.3f;
    
    private float       _countTime;
    private bool        _enableSlowMotion;
    
    
    // Update is called once per frame
    private void Update()
    {
        if (!_enableSlowMotion)
        {
            _countTime += Time.unscaledDeltaTime;
        }
        else
        {
            _countTime += Time.unscaledDeltaTime * _slowMotionMultiplier;
        }

        Shader.SetGlobalFloat("_UnscaledTime", _countTime);
    }

    public void StartSlowMotion()
    {
        _enableSlowMotion = true;
    }

    public void StopSlowMotion()
    {
        _enableSlowMotion = false;
    }
}
