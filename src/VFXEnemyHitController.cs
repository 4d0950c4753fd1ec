/*
 * Drives a hit-spray effect through its spawn rate. Play moves the spawn point and sets the rate
 * to 333, Stop sets it to 0 so existing particles finish, and the battle-phase reset also clears
 * them with Reinit.
 */
using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// 敵が技でぼこぼこにされてる演出 再生
/// </summary>
public class VFXEnemyHitController : MonoBehaviour
{
    private VisualEffect _vfx;
    private void Start()
    {
        _vfx = GetComponent<VisualEffect>();
        _vfx.enabled = true;
        
        //演出を停止しておく
        Stop();
    }

    public void Play(Vector3 position)
    {
        _vfx.SetVector3("SpawnPosition", position);
        _vfx.SetFloat("Rate", 333f);
    }
    
    public void Stop()
    {
        _vfx.SetFloat("Rate", 0f);
    }

    public void ResetAtBattlePhaseStart()
    {
        Stop();
        _vfx.Reinit();
    }
}
