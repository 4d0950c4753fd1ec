/*
 * Animator state behaviour that runs registered callbacks when its state exits. SetStateExitEvent
 * adds to a multicast delegate, so registering the same action twice makes it run twice on each
 * exit, and nothing removes callbacks. IsExistOnStateExitListener reports whether any callback is
 * registered.
 */
using UnityEngine;

/// <summary>
/// 敵キャラの敵登場画面Animationの状態管理用
/// 呼び出し元：(ロアキャラ)ActivateAnimation
/// </summary>
public class EnemyAnimStateController : StateMachineBehaviour {
    private System.Action OnStateExitListener;

    /// <summary>
    /// アニメーション終了時に行う処理を設定
    /// </summary>
    /// <param name="action">設定する動作</param>
    public void SetStateExitEvent (System.Action action) {
        OnStateExitListener += action;
	}
    /// <summary>
    /// RoarCharacterScript以外から呼ばれたとき用
    /// </summary>
    public bool IsExistOnStateExitListener () {
        if(OnStateExitListener != null) {
			return true;
		}
        else {
            return false;
		}
    }
 
    /// <summary>
    /// ステート終了時にやりたい処理をオーバーライドして記述
    /// </summary>
    public override void OnStateExit (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if(OnStateExitListener != null) {
            // Invokes every registered callback in the order it was added, before the base exit
            // logic runs.
            OnStateExitListener();
        }

		base.OnStateExit(animator, stateInfo, layerIndex);
    }
}
