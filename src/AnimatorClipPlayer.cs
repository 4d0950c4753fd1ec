using UnityEngine;

/// <summary>
/// Animatorのステートを、クリップの指定フレームから再生するためのユーティリティ
/// </summary>
public static class AnimatorClipPlayer
{
    /// <summary>
    /// stateName のステートを clip の startFrame フレーム目から再生する
    /// </summary>
    public static void PlayFromFrames(Animator animator, AnimationClip clip, string stateName, float startFrame)
    {
        float totalFrames = clip.length * clip.frameRate;
        // Example: a 2 s clip at 30 fps has 60 frames, so frame 15 plays from 0.25; a zero-length
        // clip starts at 0.
        float normalizedTime = totalFrames > 0f ? startFrame / totalFrames : 0f;
        animator.Play(stateName, 0, normalizedTime);
    }
}
