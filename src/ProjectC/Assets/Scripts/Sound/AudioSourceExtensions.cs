/*
 * Replaces an AudioSource's clip and volume and then starts playing it.
 */
using UnityEngine;

/// <summary>
/// AudioSourceにクリップと音量を渡して再生する拡張メソッド (SoundControllerから呼ばれる)
/// </summary>
public static class AudioSourceExtensions
{
    public static void Play(this AudioSource audioSource, AudioClip audioClip, float volume)
    {
        audioSource.clip = audioClip;
        audioSource.volume = volume;
        audioSource.Play();
    }
}
