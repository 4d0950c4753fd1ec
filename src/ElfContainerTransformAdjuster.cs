/*
 * Sets the rotation of the elf container through a TransformTweener: Start puts it at zero Euler
 * angles, and AdjustElfRotation tilts it to 3 degrees about X after a delay. Calling it again
 * cancels a pending tilt and restarts the wait. ResetAtBattlePhaseStart applies the same tilt with
 * zero delay, still through the coroutine.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 対決画面にエルフを配置する親オブジェクトのTransform調整用クラス
/// 呼び出し元：(タイトルCS)DelaySetActiveExecutor
///           (エルフCS)OnGetPrologueBtnClicked
///           (監獄CS)OnClickedHeaderBtn
/// 呼び出し先：エルフ配置用オブジェクト(ElfPlacementContainer)
/// </summary>
public class ElfContainerTransformAdjuster : MonoBehaviour {
    [SerializeField] private TransformTweener _elfTrTweener;

    private Coroutine _rotationAdjustCoroutine;
    
    private void Start () {
        // The extra arguments are passed through to TransformTweener.SetEulerAngles unchanged and
        // are the same for both the reset and the tilt.
        _elfTrTweener.SetEulerAngles(new Vector3(0, 0, 0), 0, 0, -1, false);
    }

    public void AdjustElfRotation (float delay) {
        if(_rotationAdjustCoroutine != null) {
            StopCoroutine(_rotationAdjustCoroutine);
            _rotationAdjustCoroutine = null;
        }
        
        _rotationAdjustCoroutine = StartCoroutine(AdjustElfRotationCoroutine(delay));
    }
    
    private IEnumerator AdjustElfRotationCoroutine (float delay) {
        yield return new WaitForSeconds(delay);
        
        _elfTrTweener.SetEulerAngles(new Vector3(3, 0, 0), 0, 0, -1, false);
        
        _rotationAdjustCoroutine= null;
    }
    
    public void ResetAtBattlePhaseStart () {
        AdjustElfRotation(0f);
    }
}
