/*
 * Starts the elf Animator's idle clip from one of three configured frames: the title frame after a
 * delay, the prologue frame at once, or the skip frame after a delay. Start disables the Animator,
 * and it stays frozen until a play method enables it; StopAnimator disables it again. Each delayed
 * path keeps its own coroutine, and calling it again cancels only its own pending run, so a
 * pending title play and a pending skip play do not cancel each other.
 */
using UnityEngine;

/// <summary>
/// Elf_BtmydのAnimator用クラス
/// 呼び出し元：(タイトルCS)DelaySetActiveExecutor
///           (エルフCS)OnGetPrologueBtnClicked
///           (監獄CS)OnClickedHeaderBtn
/// 呼び出し先：Animator
/// </summary>
public class ElfAnimationTimingAdjuster : MonoBehaviour {
    [Space]
    [SerializeField] private Animator _animator;
    [SerializeField] private AnimationClip _idleClip;
    [SerializeField] private float _startFrameOnTitle;
    [SerializeField] private float _startFrameOnPrologue;
    [SerializeField] private float _startFrameOnSkip;

    /// <summary>
    /// Passed with the clip and start frame to AnimatorClipPlayer.PlayFromFrames.
    /// </summary>
    private string _idleStateName = "Idle";
    private Coroutine _titleCoroutine;
    private Coroutine _skipCoroutine;
    
    private void Start () {
        StopAnimator();
    }
    
    public void StopAnimator () {
        _animator.enabled = false;
    }

    public void PlayOnTitle (float delay) {
        if(_titleCoroutine != null) {
            StopCoroutine(_titleCoroutine);
            _titleCoroutine = null;
        }
        
        _titleCoroutine = StartCoroutine(PlayOnTitleCoroutine(delay));
    }

    private System.Collections.IEnumerator PlayOnTitleCoroutine (float delay) {
        yield return new WaitForSeconds(delay);
        
        // The Animator is enabled only after the delay, so the model stays frozen while waiting.
        _animator.enabled = true;
        AnimatorClipPlayer.PlayFromFrames(_animator, _idleClip, _idleStateName, _startFrameOnTitle);
        
        _titleCoroutine = null;
    }

    public void PlayOnPrologue () {
        // Plays at once and cancels neither delayed coroutine, so a pending title or skip play can
        // still restart the clip from its own frame later.
        _animator.enabled = true;
        AnimatorClipPlayer.PlayFromFrames(_animator, _idleClip, _idleStateName, _startFrameOnPrologue);
    }
    
    public void SkipPrologue (float delay) {
        if(_skipCoroutine != null) {
            StopCoroutine(_skipCoroutine);
            _skipCoroutine = null;
        }
        
        _skipCoroutine = StartCoroutine(SkipPrologueCoroutine(delay));
    }

    private System.Collections.IEnumerator SkipPrologueCoroutine (float delay) {
        yield return new WaitForSeconds(delay);
        
        _animator.enabled = true;
        AnimatorClipPlayer.PlayFromFrames(_animator, _idleClip, _idleStateName, _startFrameOnSkip);
        
        _skipCoroutine = null;
    }
}
