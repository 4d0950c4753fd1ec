/*
 * Shows or hides a sweat part on a Live2D model: ShowSweat sets a flag, ResetAtBattlePhaseStart
 * clears it, and LateUpdate writes the flag to the part's opacity every frame, so the sweat is
 * hidden until ShowSweat is called.
 */
using Live2D.Cubism.Core;
using UnityEngine;

/// <summary>
/// エルフのLive2Dモデル パラメータ設定用クラス
/// 呼び出し元：(エルフCS)SetSweatEffect
/// 呼び出し先：各パーツ・パラメータ
/// </summary>
public class ElfIdleParameterController : MonoBehaviour {
    [SerializeField] private CubismModel _model;
    
    private CubismPart _partSweat;
    
    private bool _enableSweat;
    
    private void Start () {
        _partSweat = _model.Parts.FindById("PartSweat");
    }
    
    private void LateUpdate () {
        _partSweat.Opacity = (_enableSweat) ? 1 : 0;
    }

    public void ShowSweat () {
        _enableSweat = true;
    }

    public void ResetAtBattlePhaseStart () {
        _enableSweat = false;
	}
}
