/*
 * Central audio hub for a Unity scene. It routes a fixed set of inspector-assigned AudioSources to
 * mixer groups, then plays background music, UI sounds and effects on them with curve-shaped
 * volume fades run as coroutines. Main BGM and looping effects each alternate between two sources,
 * tracked by _currentBGMIndex and _currentSoundIndex, so a new clip can start while the previous
 * one fades out; a third BGM slot drives a separate sub source. Fade coroutines are kept in slot
 * fields matching their source, and the methods that start a fade first stop the slot's previous
 * one. Higher-level methods pick clips by player level or skill index and call these primitives,
 * mixer faders are written in decibels through exposed parameters, and a battle-phase reset
 * cancels pending delayed playback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// MonoBehaviour that owns every mixer, source and clip reference; the serialized arrays and lists
/// are indexed directly by the numbers callers pass in, so their lengths must cover those numbers.
/// </summary>
public class SoundController : MonoBehaviour
{
    /// <summary>
    /// Shapes every BGM, UI and effect fade, while mixer fades stay linear. The default eases from
    /// (0,0) to (1,1). Its output is fed to Mathf.Lerp, which clamps t to 0..1, so an edited curve
    /// cannot push a volume past the start or target value.
    /// </summary>
    [SerializeField]
    private AnimationCurve _fadeCurve = AnimationCurve.EaseInOut(
        timeStart: 0f, valueStart: 0f,
        timeEnd: 1f, valueEnd: 1f
    );

    /// <summary>
    /// _audioMixer must expose parameters named MasterFader, BGMFader, SFXFader and UIFader, which
    /// SetMixerVolume writes in decibels; the groups below are assigned to the sources in Awake.
    /// </summary>
    [Header("AudioMixers")]

    [SerializeField]
    private AudioMixer _audioMixer;

    [SerializeField]
    private AudioMixerGroup _bgmMixerGroup;

    [SerializeField]
    private AudioMixerGroup _sfxMixerGroup;

    [SerializeField]
    private AudioMixerGroup _uiMixerGroup;

    /// <summary>
    /// Own group for the volume-check one-shots, so they route apart from the regular UI and SFX
    /// groups.
    /// </summary>
    [SerializeField]
    private AudioMixerGroup _audioSettingMixerGroup;

    /// <summary>
    /// _bgmAudioSources holds the two main BGM sources that alternate; _currentBGMIndex picks the
    /// active one, and _bgmFadeCoroutines slots 0 and 1 belong to them.
    /// </summary>
    [Header("AudioSources")]

    [SerializeField]
    private AudioSource[] _bgmAudioSources = new AudioSource[2];

    /// <summary>
    /// Third BGM source, addressed as index 2 by StopBGM, ChangeBGMVolume and the BGM fade
    /// coroutines; it never alternates.
    /// </summary>
    [SerializeField]
    private AudioSource _subBGMAudioSource;

    /// <summary>
    /// Plays one restartable UI sound at a time and is the only source FadeInUISound and
    /// FadeOutUISound act on.
    /// </summary>
    [SerializeField]
    private AudioSource _uiAudioSource;

    /// <summary>
    /// One-shots here overlap each other and are not affected by StopUISound, which acts only on
    /// _uiAudioSource.
    /// </summary>
    [SerializeField]
    private AudioSource _uiOneShotAudioSource;

    [SerializeField]
    private AudioSource _audioSettingAudioSource;

    /// <summary>
    /// Two effect sources used alternately by PlaySound, indexed by _currentSoundIndex and mirrored
    /// by _soundFadeCoroutines.
    /// </summary>
    [SerializeField]
    private AudioSource[] _soundAudioSources = new AudioSource[2];

    /// <summary>
    /// Shot, lightning and hit sounds go here through PlayArrowSFX, so they do not stop or replace
    /// the looping sounds on _soundAudioSources.
    /// </summary>
    [SerializeField]
    private AudioSource _arrowSFXSource;

    [Header("BGM AudioClips")]

    [SerializeField]
    private AudioClip _openingAudioClip;

    [SerializeField]
    private AudioClip _titleScreenAudioClip;

    [SerializeField]
    private AudioClip _battleBGMIntroAudioClip;

    [SerializeField]
    private AudioClip _battleBGMLoopAudioClip;

    [SerializeField]
    private AudioClip _missionCompleteAudioClip;

    [SerializeField]
    private AudioClip _missionFailedAudioClip;

    [SerializeField]
    private AudioClip _ambienceAudioClip;

    [SerializeField]
    private AudioClip _swirlAudioClip;

    [Header("UI SE AudioClips")]

    [SerializeField]
    private AudioClip _startBtnClickAudioClip;

    [SerializeField]
    private AudioClip _skillSelectAudioClip;

    [SerializeField]
    private AudioClip _btnClickAudioClip;

    [SerializeField]
    private AudioClip _btnCancelAudioClip;

    [SerializeField]
    private AudioClip _holdBtnResetAudioClip;

    [SerializeField]
    private AudioClip _holdBtnFullAudioClip;

    [SerializeField]
    private AudioClip _modalAppearAudioClip;

    [SerializeField]
    private AudioClip _notificationAudioClip;

    [SerializeField]
    private AudioClip _bowDrawAudioClip;

    [SerializeField]
    private AudioClip _bowAppearAudioClip;

    /// <summary>
    /// Indexed by skillNum in PlayShotSound when the player level is 1.
    /// </summary>
    [Header("Lv1 Shot AudioClip")]

    [SerializeField]
    private List<AudioClip> _shotLv1AudioClips = new List<AudioClip>();

    [Header("Lv2 Shot AudioClip")]

    [SerializeField]
    private List<AudioClip> _shotLv2AudioClips = new List<AudioClip>();

    /// <summary>
    /// Indexed by skillNum in PlayFlyingSound at level 1; entry 2 is also played as looping BGM by
    /// PlayPrologueWindBGM, so the list needs at least three entries.
    /// </summary>
    [Header("Lv1 Flying AudioClip")]

    [SerializeField]
    private List<AudioClip> _flyingLv1AudioClips = new List<AudioClip>();

    [Header("Lv2 Flying AudioClip")]

    [SerializeField]
    private List<AudioClip> _flyingLv2AudioClips = new List<AudioClip>();

    [Header("DrawCharge AudioClips")]

    [SerializeField]
    private AudioClip _drawChargeLv0AudioClip;

    [SerializeField]
    private AudioClip _drawChargeLv1AudioClip;

    [SerializeField]
    private AudioClip _drawChargeLv2AudioClip;

    [Header("DrawCancel AudioClip")]

    [SerializeField]
    private AudioClip _drawCancelAudioClip;

    [Header("Detection AudioClip")]

    [SerializeField]
    private AudioClip _onDetectionAudioClip;

    /// <summary>
    /// Level 0 has this single clip, so PlayShotSound ignores skillNum for it.
    /// </summary>
    [Header("Lv0 Shot AudioClip")]

    [SerializeField]
    private AudioClip _shotLv0AudioClip;

    [Header("Lv0 Flying AudioClip")]

    [SerializeField]
    private AudioClip _flyingLv0AudioClip;

    [Header("Lightning SFX AudioClips")]

    [SerializeField]
    private AudioClip _shortLightningAudioClip;

    [SerializeField]
    private AudioClip _middleLightningAudioClip;

    [SerializeField]
    private AudioClip _shortReleaseShortLightningAudioClip;

    [SerializeField]
    private AudioClip _shortReleaseMiddleLightningAudioClip;

    /// <summary>
    /// Indexed by player level in PlayLightningStrikeSound, so levels 0 to 2 need three entries.
    /// </summary>
    [Header("Lightning Strike AudioClip")]

    [SerializeField]
    private List<AudioClip> _lightningStrikeAudioClips = new List<AudioClip>();

    [Header("Enemy AudioClip")]

    [SerializeField]
    private AudioClip _enemyExplosionAudioClip;

    /// <summary>
    /// Read only in PlayFailedBGM, through HasDetected, to decide whether ambience follows the
    /// failure jingle.
    /// </summary>
    [Space]

    [SerializeField]
    private DetectionMeterController _detectionMeterController;

    /// <summary>
    /// Indexed by player level in PlayArrowHitGroundSound; entry 0 doubles as the SFX sample in
    /// PlayAudioCheckSound.
    /// </summary>
    [Header("Arrow Hit AudioClip")]

    [SerializeField]
    private List<AudioClip> _arrowHitAudioClips = new List<AudioClip>();

    [SerializeField]
    private AudioClip _hitEnemyAudioClip;

    [SerializeField]
    private AudioClip _criticalHitEnemyAudioClip;

    /// <summary>
    /// Slots 0 and 1 hold fades for _bgmAudioSources and slot 2 the fade for _subBGMAudioSource;
    /// each fade coroutine clears its own slot when it finishes.
    /// </summary>
    private Coroutine[] _bgmFadeCoroutines = new Coroutine[3];
    /// <summary>
    /// Single slot because only _uiAudioSource is faded.
    /// </summary>
    private Coroutine _uiSoundFadeCoroutine;
    /// <summary>
    /// One slot per entry of _soundAudioSources.
    /// </summary>
    private Coroutine[] _soundFadeCoroutines = new Coroutine[2];

    /// <summary>
    /// One slot per mixer parameter index 0 to 3; a non-null slot makes SetMixerVolume ignore
    /// further calls for that index until the timed change ends.
    /// </summary>
    private Coroutine[] _mixerVolumeCoroutines = new Coroutine[4];

    /// <summary>
    /// Kept so ResetAtBattlePhaseStart can cancel a delayed explosion; only the most recent delayed
    /// call is held.
    /// </summary>
    private Coroutine _enemyExplosionCoroutine;

    /// <summary>
    /// Pending ambience start after a result jingle, cancelled by ResetAtBattlePhaseStart.
    /// </summary>
    private Coroutine _resultDelayCoroutine;

    /// <summary>
    /// Pending index flip from intro to loop source started by BGMLoopPlay.
    /// </summary>
    private Coroutine _loopBGMDelayCoroutine;

    /// <summary>
    /// Pending swirl sequence, cancelled by ResetAtBattlePhaseStart.
    /// </summary>
    private Coroutine _swirlBGMDelayCoroutine;

    /// <summary>
    /// Pending prologue battle-music start, cancelled by ResetAtBattlePhaseStart.
    /// </summary>
    private Coroutine _prologueBattleBGMDelayCoroutine;

    /// <summary>
    /// Becomes true in PlayBattleBGMInPrologueCoroutine; ResetAtBattlePhaseStart then keeps that
    /// music running instead of restarting it when leaving the Prologue phase.
    /// </summary>
    private bool _hasPlayedBattleBGMInPrologue = false;

    /// <summary>
    /// Which of the two main BGM sources counts as current; toggled by the play methods with 1 -
    /// index and, after an intro, by SetLoopAudioSource.
    /// </summary>
    private int _currentBGMIndex = 0;
    /// <summary>
    /// Which of the two effect sources counts as current for PlaySound and the current-sound fades.
    /// </summary>
    private int _currentSoundIndex = 0;

    /// <summary>
    /// Runs before this component's play methods are used, so every source is routed to its mixer
    /// group and the faders set by SetMixerVolume apply to it. The arrays are walked as given, so
    /// each entry must be assigned in the inspector.
    /// </summary>
    private void Awake()
    {
        foreach (var audioSource in _bgmAudioSources)
        {
            audioSource.outputAudioMixerGroup = _bgmMixerGroup;
        }

        _subBGMAudioSource.outputAudioMixerGroup = _bgmMixerGroup;

        _uiAudioSource.outputAudioMixerGroup = _uiMixerGroup;
        _uiOneShotAudioSource.outputAudioMixerGroup = _uiMixerGroup;

        _arrowSFXSource.outputAudioMixerGroup = _sfxMixerGroup;

        _audioSettingAudioSource.outputAudioMixerGroup = _audioSettingMixerGroup;

        foreach (var audioSource in _soundAudioSources)
        {
            audioSource.outputAudioMixerGroup = _sfxMixerGroup;
        }
    }

    #region BGM—p‚ÌƒƒOH“äg‚Ýc‚µ‚то

    /// <summary>
    /// 次のBGMをフェードインして再生する
    /// </summary>
    /// <param name="audioClip">次のBGMの音声</param>
    /// <param name="volume">ボリューム</param>
    /// <param name="fadeInDuration">次のBGMのファインの長さ</param>
    /// <param name="fadeOutDuration">流しているBGMのファインの長さ</param>
    /// <param name="enableLoop">ループさせるかどうか</param>
    public bool CrossfadeBGM(AudioClip audioClip, float volume = 1.0f, float fadeInDuration = 1f, float fadeOutDuration = 1f, bool enableLoop = true)
    {
        // A non-positive volume returns false before any source is touched, so the current music
        // is not stopped either.
        if (volume <= 0f)
        {
            return false;
        }

        // 現在流しているBGMのAudioSourceの番号を逆転
        if (_bgmAudioSources[_currentBGMIndex].isPlaying)
        {
            // The outgoing source fades for fadeOutDuration while the other source takes the new
            // clip; 1 - index toggles between 0 and 1.
            StopBGM(_currentBGMIndex, fadeOutDuration);
            _currentBGMIndex = 1 - _currentBGMIndex;
        }
        else
        {
            // When the current source is idle, slot 0 is chosen even if source 1 was current; if
            // source 0 is still fading out, that fade is cut off by the cancel below.
            _currentBGMIndex = 0;
        }

        // Cancels a fade still running on the chosen source, such as a fade-out from an earlier
        // switch, so the new fade-in does not compete with it.
        if (_bgmFadeCoroutines[_currentBGMIndex] != null)
        {
            StopCoroutine(_bgmFadeCoroutines[_currentBGMIndex]);
            _bgmFadeCoroutines[_currentBGMIndex] = null;
        }

        _bgmAudioSources[_currentBGMIndex].loop = enableLoop;

        // fadeInDuration > 0 の場合は、ボリュームを 0 にする
        float trueVolume = fadeInDuration > 0f ? 0f : volume;

        // 音声再生
        _bgmAudioSources[_currentBGMIndex].Play(audioClip, trueVolume);

        // The fade starts from the 0 set above; e.g. volume 0.8 over 2 s gives curve value 0.5 at
        // 1 s and so a volume of 0.4.
        if (fadeInDuration > 0f)
        {
            // フラグコールバーションが 0 以外の場合は、フェードイン
            _bgmFadeCoroutines[_currentBGMIndex] = StartCoroutine(FadeInBGM(_currentBGMIndex, volume, fadeInDuration));
        }

        // true only means the clip was started, not that any fade has finished.
        return true;
    }

    /// <summary>
    /// BGMを再生する
    /// </summary>
    /// <param name="audioClip">次のBGMの音声</param>
    /// <param name="volume">ボリューム</param>
    /// <param name="duration">ファインの長さ</param>
    /// <param name="enableLoop">ループさせるかどうか</param>
    public bool PlayBGM(AudioClip audioClip, float volume = 1.0f, float duration = 0f, bool enableLoop = true)
    {
        // Same guard and slot choice as CrossfadeBGM, but the previous source is neither stopped
        // nor faded, so it keeps sounding next to the new clip until stopped elsewhere.
        if (volume <= 0f)
        {
            return false;
        }

        // 現在流しているBGMのAudioSourceの番号を逆転
        if (_bgmAudioSources[_currentBGMIndex].isPlaying)
        {
            // Toggles to the other main source while the current one keeps playing.
            _currentBGMIndex = 1 - _currentBGMIndex;
        }
        else
        {
            // An idle current source resets the choice to source 0.
            _currentBGMIndex = 0;
        }

        if (_bgmFadeCoroutines[_currentBGMIndex] != null)
        {
            StopCoroutine(_bgmFadeCoroutines[_currentBGMIndex]);
            _bgmFadeCoroutines[_currentBGMIndex] = null;
        }

        // Set before playback so a non-looping result jingle ends on its own.
        _bgmAudioSources[_currentBGMIndex].loop = enableLoop;

        // duration > 0 の場合は、ボリュームを 0 にする
        float trueVolume = duration > 0f ? 0f : volume;

        // 音声再生
        _bgmAudioSources[_currentBGMIndex].Play(audioClip, trueVolume);

        // duration defaults to 0, so callers that pass 0 start at full volume at once.
        if (duration > 0f)
        {
            // フラグコールバーションが 0 以外の場合は、フェードイン
            _bgmFadeCoroutines[_currentBGMIndex] = StartCoroutine(FadeInBGM(_currentBGMIndex, volume, duration));
        }

        // Returns true once playback has been started.
        return true;
    }

    /// <summary>
    /// BGMを再生する
    /// </summary>
    /// <param name="audioClip">次のBGMの音声</param>
    /// <param name="volume">ボリューム</param>
    /// <param name="duration">ファインの長さ</param>
    /// <param name="enableLoop">ループさせるかどうか</param>
    public bool PlaySubBGM(AudioClip audioClip, float volume = 1.0f, float duration = 0f, bool enableLoop = false)
    {
        // Only one sub source exists, so a new call restarts it with the new clip instead of
        // alternating; its fade lives in slot 2.
        if (volume <= 0f)
        {
            return false;
        }

        if (_bgmFadeCoroutines[2] != null)
        {
            StopCoroutine(_bgmFadeCoroutines[2]);
            _bgmFadeCoroutines[2] = null;
        }

        // Defaults to non-looping, unlike the main BGM.
        _subBGMAudioSource.loop = enableLoop;

        // duration > 0 の場合は、ボリュームを 0 にする
        float trueVolume = duration > 0f ? 0f : volume;

        // 音声再生
        _subBGMAudioSource.Play(audioClip, trueVolume);

        if (duration > 0f)
        {
            // フラグコールバーションが 0 以外の場合は、フェードイン
            _bgmFadeCoroutines[2] = StartCoroutine(FadeInBGM(2, volume, duration));
        }

        return true;
    }

    /// <summary>
    /// BGMを停止する
    /// </summary>
    /// <param name="duration">ファインの長さ</param>
    public void StopBGM(int sourceIndex, float duration = 0f)
    {
        // Maps the slot number to a source; any value other than 0, 1 or 2 throws before any state
        // changes.
        AudioSource audioSource = sourceIndex switch
        {
            0 => _bgmAudioSources[0],
            1 => _bgmAudioSources[1],
            2 => _subBGMAudioSource,
            _ => throw new ArgumentOutOfRangeException()
        };

        // Cancelled even when the source is idle, so an old fade cannot later raise its volume
        // again.
        if (_bgmFadeCoroutines[sourceIndex] != null)
        {
            StopCoroutine(_bgmFadeCoroutines[sourceIndex]);
            _bgmFadeCoroutines[sourceIndex] = null;
        }

        // An idle source needs no stop and gets no fade coroutine.
        if (!audioSource.isPlaying) return;

        // The fade targets 0, and FadeOutBGM stops the source only when it lands exactly on 0.
        if (duration > 0f)
        {
            _bgmFadeCoroutines[sourceIndex] = StartCoroutine(FadeOutBGM(sourceIndex, 0f, duration));
        }
        else
        {
            // With no duration the stop is immediate and the volume is left as it was.
            audioSource.Stop();
        }
    }

    /// <summary>
    /// 全てのBGMを停止する
    /// </summary>
    /// <param name="duration">ファインの長さ</param>
    public void StopAllBGM(float duration = 0f)
    {
        // The loop index doubles as the fade slot and the FadeOutBGM index, which map 0 and 1 to
        // the two main sources; the sub source in slot 2 is handled after the loop.
        for (int i = 0; i < _bgmAudioSources.Length; i++)
        {
            if (_bgmFadeCoroutines[i] != null)
            {
                StopCoroutine(_bgmFadeCoroutines[i]);
                _bgmFadeCoroutines[i] = null;
            }

            // With a duration, idle sources get no fade; with duration 0 every main source is
            // stopped at once.
            if (duration > 0)
            {
                if (_bgmAudioSources[i].isPlaying)
                {
                    _bgmFadeCoroutines[i] = StartCoroutine(FadeOutBGM(i, 0f, duration));
                }
            }
            else
            {
                _bgmAudioSources[i].Stop();
            }
        }

        // Same cancel, fade-or-stop handling for the sub source.
        if (_bgmFadeCoroutines[2] != null)
        {
            StopCoroutine(_bgmFadeCoroutines[2]);
            _bgmFadeCoroutines[2] = null;
        }

        if (duration > 0)
        {
            if (_subBGMAudioSource.isPlaying)
            {
                _bgmFadeCoroutines[2] = StartCoroutine(FadeOutBGM(2, 0f, duration));
            }
        }
        else
        {
            _subBGMAudioSource.Stop();
        }
    }

    /// <summary>
    /// BGMをフェードインさせる
    /// </summary>
    /// <param name="sourceIndex">ControlingCoroutineの指定(0～2)</param>
    /// <param name="volume">音量</param>
    /// <param name="duration">フェード間(sec.)</param>
    private IEnumerator FadeInBGM(int sourceIndex, float volume = 1f, float duration = 1f)
    {
        // Fades a source from its present volume to the target along _fadeCurve; the caller stores
        // the returned coroutine in the slot matching sourceIndex.
        float elapsedTime = 0f; // 経過時間

        // Same slot-to-source mapping as StopBGM; an invalid index throws when the coroutine first
        // runs.
        AudioSource audioSource = sourceIndex switch
        {
            0 => _bgmAudioSources[0],
            1 => _bgmAudioSources[1],
            2 => _subBGMAudioSource,
            _ => throw new ArgumentOutOfRangeException()
        };

        // Starting from the current volume rather than 0 lets ChangeBGMVolume raise a track that
        // is already audible, e.g. from 0.3 to 1.
        float startVolume = audioSource.volume; // フェードインの音量の開始元

        // ボリュームをだんだん増やしていく処理
        while (elapsedTime < duration)
        {
            // 間補間した値を0～1にする
            float t = Mathf.Clamp01(elapsedTime / duration);

            // tをフェード信号に置き換える
            t = _fadeCurve.Evaluate(t);

            // tの割合で現在の音量を補間する、これに基ちいてtの値を変える
            float currentVolume = Mathf.Lerp(startVolume, volume, t);

            // 音量セット
            audioSource.volume = currentVolume;

            // Unscaled time keeps the fade moving while Time.timeScale is 0 or slowed.
            elapsedTime += Time.unscaledDeltaTime;

            // One volume step per frame.
            yield return null;
        }

        // 後始末
        audioSource.volume = volume;
        // Reached only when the fade runs to its end; callers that stop the coroutine clear the
        // slot themselves.
        _bgmFadeCoroutines[sourceIndex] = null;
    }

    /// <summary>
    /// BGMをフェードアウトさせる
    /// </summary>
    /// <param name="sourceIndex">ControlingCoroutineの指定(0～2)</param>
    /// <param name="duration">フェード間(sec.)</param>
    private IEnumerator FadeOutBGM(int sourceIndex, float volume = 0f, float duration = 1f)
    {
        // Fades a source from its present volume down (or toward any lower target) and stops it if
        // the target is 0.
        float elapsedTime = 0f; // 経過時間

        AudioSource audioSource = sourceIndex switch
        {
            0 => _bgmAudioSources[0],
            1 => _bgmAudioSources[1],
            2 => _subBGMAudioSource,
            _ => throw new ArgumentOutOfRangeException()
        };

        // Captured once, so the fade always ends at the target no matter how long it runs.
        float startVolume = audioSource.volume; // フェードアウトの音量の開始元

        // ボリュームをだんだん増やしていく処理
        while (elapsedTime < duration)
        {
            // 間補間した値を0～1にする
            float t = Mathf.Clamp01(elapsedTime / duration);

            // フェードアウトＱ「失→0」の積算で基ちいて t の値を変える
            t = Mathf.Clamp01(1f - t);

            // tをフェード信号に置き換える
            t = _fadeCurve.Evaluate(t);

            // tの割合で現在の音量を補間する、これに基ちいてtの値を変える
            float currentVolume = Mathf.Lerp(volume, startVolume, t);

            // 音量セット
            audioSource.volume = currentVolume;

            // Reversing t before the curve means elapsed 0 gives curve 1 and so startVolume, and
            // the end gives curve 0 and so the target; e.g. 1 to 0 over 2 s is 0.5 at 1 s.
            elapsedTime += Time.unscaledDeltaTime;

            yield return null;
        }

        // 後始末
        audioSource.volume = volume;
        // Stopping only at exactly 0 lets ChangeBGMVolume lower a track to 0.3 and keep it
        // playing.
        if (audioSource.volume == 0f)
        {
            audioSource.Stop();
        }
        // Frees the slot for the next fade on this source.
        _bgmFadeCoroutines[sourceIndex] = null;
    }

    /// <summary>
    /// インスタンス使用する
    /// </summary>
    /// <param name="sourceIndex">ControlingCoroutineの指定(0～2)</param>
    /// <param name="volume">音量</param>
    /// <param name="duration">フェード間(sec.)</param>
    public void ChangeBGMVolume(int sourceIndex, float volume, float duration = 0f)
    {
        // Same slot-to-source mapping as StopBGM; an invalid index throws before any change.
        AudioSource audioSource = sourceIndex switch
        {
            0 => _bgmAudioSources[0],
            1 => _bgmAudioSources[1],
            2 => _subBGMAudioSource,
            _ => throw new ArgumentOutOfRangeException()
        };

        // The running fade is cancelled first, even when the target equals the current volume and
        // the method returns early, so the source stays at whatever level the cancelled fade had
        // reached.
        if (_bgmFadeCoroutines[sourceIndex] != null)
        {
            StopCoroutine(_bgmFadeCoroutines[sourceIndex]);
            _bgmFadeCoroutines[sourceIndex] = null;
        }

        // Duration 0 sets the level at once; otherwise the direction of change picks the fade
        // coroutine.
        if (duration > 0f)
        {
            float currentVolume = audioSource.volume;

            if (volume == currentVolume)
            {
                return;
            }
            else if (volume < currentVolume)
            {
                // Lowering uses FadeOutBGM, which also stops the source if the target is 0.
                _bgmFadeCoroutines[sourceIndex] = StartCoroutine(FadeOutBGM(sourceIndex, volume, duration));
            }
            else
            {
                // Raising uses FadeInBGM from the current level.
                _bgmFadeCoroutines[sourceIndex] = StartCoroutine(FadeInBGM(sourceIndex, volume, duration));
            }
        }
        else
        {
            // Instant set; a target of 0 here silences the source without stopping it.
            audioSource.volume = volume;
        }
    }

    #endregion

    #region BGM用

    /// <summary>
    /// Plays an intro clip once and then a looping clip without a gap, using both main sources: the
    /// intro on the newly chosen source and the loop on the other, both scheduled on the DSP clock.
    /// Returns false for a non-positive volume.
    /// </summary>
    private bool BGMLoopPlay(AudioClip introClip, AudioClip loopClip, float volume,
        float fadeInDuration = 1f, float fadeOutDuration = 1f)
    {
        if (volume <= 0f)
        {
            return false;
        }

        // 現在流しているBGMのAudioSourceの番号を逆転
        if (_bgmAudioSources[_currentBGMIndex].isPlaying)
        {
            // As in CrossfadeBGM, the playing source fades out for fadeOutDuration and the index
            // toggles.
            StopBGM(_currentBGMIndex, fadeOutDuration);
            _currentBGMIndex = 1 - _currentBGMIndex;
        }
        else
        {
            // An idle current source resets the choice to source 0.
            _currentBGMIndex = 0;
        }

        // Clears any fade left on the source that will play the intro.
        if (_bgmFadeCoroutines[_currentBGMIndex] != null)
        {
            StopCoroutine(_bgmFadeCoroutines[_currentBGMIndex]);
            _bgmFadeCoroutines[_currentBGMIndex] = null;
        }

        // introClipの再生
        _bgmAudioSources[_currentBGMIndex].loop = false;

        // fadeInDuration > 0 の場合は、ボリュームを 0 にする
        float trueVolume = fadeInDuration > 0f ? 0f : volume;

        // 音量セット
        _bgmAudioSources[_currentBGMIndex].volume = trueVolume;

        // The clip is assigned directly because PlayScheduled plays the source's assigned clip.
        _bgmAudioSources[_currentBGMIndex].clip = introClip;

        // Both start times derive from this one DSP timestamp, so the loop's start lines up with
        // the intro's end.
        double baseDspTime = AudioSettings.dspTime;
        // Scheduling 0.1 s ahead keeps the intro's start time in the future when PlayScheduled is
        // called.
        baseDspTime += 0.1;

        // The intro starts at the scheduled DSP time.
        _bgmAudioSources[_currentBGMIndex].PlayScheduled(baseDspTime);

        // A fade-in, when requested, begins now on the intro source.
        if (fadeInDuration > 0f)
        {
            // フラグコールバーションが 0 以外の場合は、フェードイン
            _bgmFadeCoroutines[_currentBGMIndex] = StartCoroutine(FadeInBGM(_currentBGMIndex, volume, fadeInDuration));
        }

        // loopClipの再生
        if (_bgmFadeCoroutines[1 - _currentBGMIndex] != null)
        {
            // The loop goes on the other main source, which StopBGM may have just begun fading out
            // above; cancelling that fade keeps it from lowering or stopping the loop clip.
            StopCoroutine(_bgmFadeCoroutines[1 - _currentBGMIndex]);
            _bgmFadeCoroutines[1 - _currentBGMIndex] = null;
        }

        // Only the loop source repeats; the intro source was set to non-looping above.
        _bgmAudioSources[1 - _currentBGMIndex].loop = true;

        // 音量セット
        _bgmAudioSources[1 - _currentBGMIndex].volume = volume;

        // The loop source is set straight to the target volume with no fade of its own.
        _bgmAudioSources[1 - _currentBGMIndex].clip = loopClip;

        // Intro length in seconds is samples / frequency; e.g. 441000 samples at 44100 Hz is 10 s,
        // so the loop is scheduled at base + 10 s, right as the intro ends.
        double loopClipFireDspTime =
            baseDspTime + ((double)introClip.samples / (double)introClip.frequency);

        // The loop starts at that DSP time on the other source.
        _bgmAudioSources[1 - _currentBGMIndex].PlayScheduled(loopClipFireDspTime);

        // loopClip公実用
        if (_loopBGMDelayCoroutine != null)
        {
            // A pending flip from an earlier intro is cancelled so the index is not toggled twice.
            StopCoroutine(_loopBGMDelayCoroutine);
            _loopBGMDelayCoroutine = null;
        }

        // Same intro length as a float; the wait begins now, about 0.1 s before the intro itself
        // starts.
        float delaySeconds =
            (float)introClip.samples / (float)introClip.frequency;

        // The flip coroutine is stored so a later BGMLoopPlay can cancel it.
        _loopBGMDelayCoroutine = StartCoroutine(
            SetLoopAudioSource(delaySeconds, loopClip, volume)
        );

        // Returns true once both clips have been scheduled.
        return true;
    }

    /// <summary>
    /// After the intro's length in real time, makes the loop source current so later StopBGM,
    /// ChangeBGMVolume or FadeOutBattleBGM calls reach the source that is sounding. loopClip and
    /// volume are not used here.
    /// </summary>
    private IEnumerator SetLoopAudioSource(float delaySeconds, AudioClip loopClip, float volume)
    {
        // Realtime wait, like the DSP clock, is unaffected by Time.timeScale.
        yield return new WaitForSecondsRealtime(delaySeconds);

        // Toggles from the intro source to the loop source.
        _currentBGMIndex = 1 - _currentBGMIndex;

        // Marks that no flip is pending any longer.
        _loopBGMDelayCoroutine = null;
    }

    // オープニングBGMの再生
    public void PlayOpeningBGM()
    {
        // Full volume, no fade, looping; a BGM already playing on the other source is left
        // running, as in PlayBGM.
        PlayBGM(_openingAudioClip, 1f, 0f, true);
    }

    // タイトルスクリーンBGMの再生
    public void PlayTitleBGM()
    {
        // Same immediate start as the opening BGM.
        PlayBGM(_titleScreenAudioClip, 1f, 0f, true);
    }

    public void CrossfadeTitleBGM(float fadeInDuration, float fadeOutDuration)
    {
        // Thin wrapper that fixes the title clip at full volume with looping.
        CrossfadeBGM(_titleScreenAudioClip, 1f, fadeInDuration, fadeOutDuration, true);
    }

    // 前述パトロールパートBGMの再生
    public void PlayPrologueWindBGM()
    {
        // 風音
        PlayBGM(_flyingLv1AudioClips[2], 1f, 2f, true);
    }

    // 前述パトロールパートBGMの再生
    public void PlayPrologueForestBGM()
    {
        // 雨日効果音
        CrossfadeBGM(_ambienceAudioClip, 1f, 0.3f, 0.3f, true);
    }

    // 前述パトロールパートBGMの再生
    public void PlaySwirlBGM()
    {
        // Stored so ResetAtBattlePhaseStart can cancel the whole swirl sequence.
        _swirlBGMDelayCoroutine = StartCoroutine(PlaySwirlBGMCoroutine());
    }

    /// <summary>
    /// Timed sequence in scaled seconds: after 0.7 s the current BGM fades out over 2 s and the
    /// swirl clip plays once on the sub source, then 2.5 s later the battle music starts, 3.2 s
    /// after PlaySwirlBGM.
    /// </summary>
    private IEnumerator PlaySwirlBGMCoroutine()
    {
        // Scaled time, so this wait stalls while Time.timeScale is 0.
        yield return new WaitForSeconds(0.7f);

        // 雨日効果音のファインアウト
        StopBGM(_currentBGMIndex, 2f);

        // —¢‘Ö‰¹†
        PlaySubBGM(_swirlAudioClip, 1f, 0f, false);

        // 戦闘BGMの再生
        _prologueBattleBGMDelayCoroutine = StartCoroutine(PlayBattleBGMInPrologueCoroutine());
    }

    /// <summary>
    /// 2.5 s after the swirl begins, the battle intro starts with no fade-in, and any main BGM
    /// still playing fades out over 5 s.
    /// </summary>
    private IEnumerator PlayBattleBGMInPrologueCoroutine()
    {
        yield return new WaitForSeconds(2.5f);

        // Volume 1 with fade-in 0, so the intro starts at full level.
        BGMLoopPlay(_battleBGMIntroAudioClip, _battleBGMLoopAudioClip, 1f, 0f, 5f);

        // Lets ResetAtBattlePhaseStart keep this music when the Prologue phase ends.
        _hasPlayedBattleBGMInPrologue = true;

        // Marks the delayed start as done.
        _prologueBattleBGMDelayCoroutine = null;
    }

    // 戦闘BGMの再生
    private void PlayBattleBGM(float fadeInDuration, float fadeOutDuration)
    {
        // Called from the delayed start in ResetAtBattlePhaseStart.
        BGMLoopPlay(_battleBGMIntroAudioClip, _battleBGMLoopAudioClip, 1f, fadeInDuration, fadeOutDuration);
    }

    // 戦闘BGMの音量を減らす
    public void FadeOutBattleBGM()
    {
        // Duration 0 makes this an instant drop to 0.3; after an intro, the index points at the
        // intro source until SetLoopAudioSource flips it to the loop source.
        ChangeBGMVolume(_currentBGMIndex, 0.3f);
    }

    // ƒŠƒUƒ‹ƒgBGM‚ÌÄ¶(—‚×Œ¾‚¢‚½‚¢)
    public void PlaySuccessBGM()
    {
        // The jingle plays once at full volume; two scaled seconds later ambience fades in over 5
        // s, on the other main source if the jingle is still playing or on source 0 otherwise.
        PlayBGM(_missionCompleteAudioClip, 1f, 0f, false);

        // ØŒã‚É”wŒiBGM‚ðÄ¶‚·‚é
        _resultDelayCoroutine = StartCoroutine(
            DelayCoroutine(2f, () =>
            {
                // Ambience loops and fades in over 5 s.
                PlayBGM(_ambienceAudioClip, 1f, 5f, true);
            })
        );
    }

    // リザルトBGMの再生(暇い言いたい)
    public void PlayFailedBGM()
    {
        // Same jingle-then-ambience pattern as PlaySuccessBGM, with the failure clip.
        PlayBGM(_missionFailedAudioClip, 1f, 0f, false);

        // When the detection controller reports HasDetected, the failure jingle plays without the
        // ambience follow-up.
        if (_detectionMeterController.HasDetected) return;

        // ØŒã‚É”wŒiBGM‚ðÄ¶‚·‚é
        _resultDelayCoroutine = StartCoroutine(
            DelayCoroutine(2f, () =>
            {
                // Ambience loops and fades in over 5 s after the 2 s delay.
                PlayBGM(_ambienceAudioClip, 1f, 5f, true);
            })
        );
    }
    #endregion

    #region UI 撒用

    /// <summary>
    /// UI音声を再生する
    /// </summary>
    /// <param name="audioClip">UI音声</param>
    /// <param name="fadeInDuration">UI音声のファインの長さ</param>
    /// <param name="volume">ボリューム</param>
    public bool PlayUISound(AudioClip audioClip, float fadeInDuration = 0f, float volume = 1.0f)
    {
        // One restartable UI track on _uiAudioSource, unlike the one-shot methods; a non-positive
        // volume returns false.
        if (volume <= 0f)
        {
            return false;
        }

        // 音のフェードさせているコルーチンを消す
        if (_uiSoundFadeCoroutine != null)
        {
            // Stops any fade still acting on the UI source so it cannot override the new volume.
            StopCoroutine(_uiSoundFadeCoroutine);
            _uiSoundFadeCoroutine = null;
        }

        // fadeInDuration > 0 の場合は、ボリュームを 0 にする
        float trueVolume = fadeInDuration > 0f ? 0f : volume;

        // 音声再生
        _uiAudioSource.Play(audioClip, trueVolume);

        // With a fade-in the source starts at 0 and rises to volume.
        if (fadeInDuration > 0f)
        {
            // フラグコールバーションが 0 以外の場合は、フェードイン
            _uiSoundFadeCoroutine = StartCoroutine(FadeInUISound(volume, fadeInDuration));
        }

        // Returns true once playback has started.
        return true;
    }

    /// <summary>
    /// ボタンのタッチ音などを再生する
    /// </summary>
    /// <param name="audioClip">UI音声</param>
    /// <param name="volume">ボリューム</param>
    public bool PlayOneShotUISound(AudioClip audioClip, float volume = 1.0f)
    {
        // A non-positive volume returns false; otherwise PlayOneShot scales the clip by volume and
        // repeated clicks overlap on the same source.
        if (volume <= 0f)
        {
            return false;
        }

        // 単発音再ループ生成させない、流させるときも止まらせないため、フェードインもさせない
        _uiOneShotAudioSource.PlayOneShot(audioClip, volume);


        // Returns true once the one-shot is triggered.
        return true;
    }

    /// <summary>
    /// ボタンのタッチ音などを再生する
    /// </summary>
    /// <param name="audioClip">UI音声</param>
    /// <param name="volume">ボリューム</param>
    public bool PlayOneShotAudioCheckSound(AudioClip audioClip, float volume = 1.0f)
    {
        // Same as the UI one-shot but on the source routed to _audioSettingMixerGroup in Awake.
        if (volume <= 0f)
        {
            return false;
        }

        // 単発音再ループ生成させない、流させるときも止まらせないため、フェードインもさせない
        _audioSettingAudioSource.PlayOneShot(audioClip, volume);


        // Returns true once the one-shot is triggered.
        return true;
    }

    /// <summary>
    /// UI音声を停止する
    /// </summary>
    /// <param name="fadeDuration">UI音声のファインの長さ</param>
    public void StopUISound(float fadeDuration = 0f)
    {
        // Same cancel, fade-or-stop order as StopBGM, applied to the single UI source.
        if (_uiSoundFadeCoroutine != null)
        {
            StopCoroutine(_uiSoundFadeCoroutine);
            _uiSoundFadeCoroutine = null;
        }

        // An idle source needs no stop and gets no fade coroutine.
        if (!_uiAudioSource.isPlaying) return;

        // A fade target of 0 makes FadeOutUISound stop the source at the end.
        if (fadeDuration > 0f)
        {
            _uiSoundFadeCoroutine = StartCoroutine(FadeOutUISound(0f, fadeDuration));
        }
        else
        {
            // Immediate stop when no fade duration is given.
            _uiAudioSource.Stop();
        }
    }

    /// <summary>
    /// UI音声をフェードインさせる
    /// </summary>
    private IEnumerator FadeInUISound(float volume = 1f, float duration = 1f)
    {
        // Same curve fade as FadeInBGM, fixed to _uiAudioSource and its single slot.
        float elapsedTime = 0f; // 経過時間

        AudioSource audioSource = _uiAudioSource;

        // Captured once so the fade interpolates from a fixed start.
        float startVolume = audioSource.volume; // フェードインの音量の開始元

        // ボリュームをだんだん増やしていく処理
        while (elapsedTime < duration)
        {
            // tの割合で現在の音量を補間する、これに基ちいてtの値を変える
            float t = _fadeCurve.Evaluate(Mathf.Clamp01(elapsedTime / duration));

            // e.g. start 0, volume 1, duration 0.5 s: at 0.25 s the curve gives 0.5 and the source
            // plays at 0.5.
            float currentVolume = Mathf.Lerp(startVolume, volume, t);

            audioSource.volume = currentVolume;

            // Unscaled time keeps UI fades running while Time.timeScale is 0.
            elapsedTime += Time.unscaledDeltaTime;

            yield return null;
        }

        // 後始末
        audioSource.volume = volume;
        // Reached only when the fade completes; cancelling callers clear the field themselves.
        _uiSoundFadeCoroutine = null;
    }

    /// <summary>
    /// UI音声をフェードアウトさせる
    /// </summary>
    private IEnumerator FadeOutUISound(float volume = 0f, float duration = 1f)
    {
        // Mirror of FadeOutBGM for the UI source.
        float elapsedTime = 0f; // 経過時間

        AudioSource audioSource = _uiAudioSource;

        float startVolume = audioSource.volume; // フェードアウトの音量の開始元

        // ボリュームをだんだん増やしていく処理
        while (elapsedTime < duration)
        {
            // 間補間した値を0～1にする
            float t = Mathf.Clamp01(elapsedTime / duration);

            // フェードアウトＱ「失→0」の積算で基ちいて t の値を変える
            t = Mathf.Clamp01(1f - t);

            // tをフェード信号に置き換える
            t = _fadeCurve.Evaluate(t);

            // tの割合で現在の音量を補間する、これに基ちいてtの値を変える
            float currentVolume = Mathf.Lerp(volume, startVolume, t);

            // 音量セット
            audioSource.volume = currentVolume;

            // Unscaled time, as in the fade-in.
            elapsedTime += Time.unscaledDeltaTime;

            yield return null;
        }

        // 後始末
        audioSource.volume = volume;
        // Stops the source only when the target is exactly 0.
        if (audioSource.volume == 0f)
        {
            audioSource.Stop();
        }
        // Frees the UI fade slot.
        _uiSoundFadeCoroutine = null;
    }


    #endregion

    #region UI音弧関連

    /// <summary>
    /// はじめると言う際、などのタッチ音を再生する
    /// </summary>
    public void PlayStartBtnSound()
    {
        // Every button sound goes through PlayOneShotUISound at volume 1, so clicks overlap
        // instead of cutting each other off.
        PlayOneShotUISound(_startBtnClickAudioClip);
    }

    /// <summary>
    /// 融男の特殊スキル使用に実行した際、などのタッチ音を再生する
    /// </summary>
    public void PlaySkillSelectSound()
    {
        // Skill selection also uses the overlapping UI one-shot source.
        PlayOneShotUISound(_skillSelectAudioClip);
    }


    /// <summary>
    /// はじめると言う際、などのタッチ音を再生する
    /// </summary>
    public void PlayBtnClickSound()
    {
        // Generic click, also played by PlayAudioCheckSound for mixer index 3.
        PlayOneShotUISound(_btnClickAudioClip);
    }

    // ‰¹—Ê’²®SE‚ÌÄ¶j`k
    public void PlayAudioCheckSound(int mixerIndex, float volume)
    {
        // mixerIndex follows SetMixerVolume's numbering: 2 (SFX) plays the first arrow-hit clip
        // and 3 (UI) the click; 0, 1 and any other value play nothing.
        switch (mixerIndex)
        {
            case 2:
                // volume becomes the PlayOneShot scale, and a value of 0 or less is rejected by
                // PlayOneShotAudioCheckSound.
                PlayOneShotAudioCheckSound(_arrowHitAudioClips[0], volume);
                break;
            case 3:
                PlayOneShotAudioCheckSound(_btnClickAudioClip, volume);
                break;
        }
    }


    /// <summary>
    /// yŽè“®Š®—¹z‚Ì‚±‚Æ‚íŽè, [»]‚ÌŽžA‚È‚Ç‚Ìƒƒbƒ`‰¹‚ðÄ¶‚·‚é
    /// </summary>
    public void PlayBtnCancelSound()
    {
        // Cancel click on the overlapping UI one-shot source.
        PlayOneShotUISound(_btnCancelAudioClip);
    }

    /// <summary>
    /// ”»’èƒ`ƒƒ[ƒWSE‚ÌÄ¶iYŽè“®Š®—¹z)`jj
    /// </summary>
    public void PlayHoldBtnResetSound()
    {
        // Hold-button reset sound, as an overlapping UI one-shot.
        PlayOneShotUISound(_holdBtnResetAudioClip);
    }

    /// <summary>
    /// ”»’èƒ`ƒƒ[ƒWSE‚ÌÄ¶iY”»’è‚²‚­ˆê•”—ˆ‚ß‚é‚Æ‚«)`j
    /// </summary>
    public void PlayHoldBtnFullSound()
    {
        // Hold-button full sound, as an overlapping UI one-shot.
        PlayOneShotUISound(_holdBtnFullAudioClip);
    }

    /// <summary>
    /// モーダルを開く際、などのタッチ音を再生する
    /// </summary>
    public void PlayModalAppearSound()
    {
        // Modal-open sound, as an overlapping UI one-shot.
        PlayOneShotUISound(_modalAppearAudioClip);
    }

    public void PlayNotificationSound()
    {
        // Notification sound, as an overlapping UI one-shot.
        PlayOneShotUISound(_notificationAudioClip);
    }

    public void PlayBowDrawSound()
    {
        // Bow draw on the UI one-shot source, separate from the looping draw-charge sound in
        // PlayDrawChargeSound.
        PlayOneShotUISound(_bowDrawAudioClip);
    }

    public void PlayBowAppearSound()
    {
        // Uses the restartable UI source with fade-in 0 and volume 1, so StopBowAppearSound can
        // fade it out later.
        PlayUISound(_bowAppearAudioClip, 0);
    }

    public void StopBowAppearSound(float duration = 0.2f)
    {
        // Fades whatever is on _uiAudioSource, not only the bow clip; 0.2 s by default.
        StopUISound(duration);
    }

    #endregion

    #region 矢力弧関連（arrow, charge, detection）

    /// <summary>
    /// Plays on _arrowSFXSource as an overlapping one-shot, separate from the two looping effect
    /// sources used by PlaySound; a non-positive volume returns false.
    /// </summary>
    public bool PlayArrowSFX(AudioClip audioClip, float volume = 1.0f)
    {
        if (volume <= 0f)
        {
            return false;
        }

        // 単発音再ループ生成させない、流させるときも止まらせないため、フェードインもさせない
        _arrowSFXSource.PlayOneShot(audioClip, volume);

        return true;
    }

    /// <summary>
    /// 矢を発射（Lv0）
    /// </summary>
    public void PlayShotSound(int playerLv, int skillNum, float volume = 1.0f)
    {
        // Level 0 has a single clip and ignores skillNum; levels 1 and 2 index their list by
        // skillNum, which must lie within it; other levels throw ArgumentOutOfRangeException.
        AudioClip clip = playerLv switch
        {
            0 => _shotLv0AudioClip,
            1 => _shotLv1AudioClips[skillNum],
            2 => _shotLv2AudioClips[skillNum],
            _ => throw new ArgumentOutOfRangeException()
        };

        // The shot plays as an overlapping one-shot.
        PlayArrowSFX(clip, volume);
    }

    public void PlayShortLightningSound(int playerLv, float delay = 0f, float volume = 1.0f)
    {
        // Levels 0 and 1 share the short-release clip; only level 2 uses the other short clip;
        // other levels throw.
        AudioClip clip = playerLv switch
        {
            0 => _shortReleaseShortLightningAudioClip,
            1 => _shortReleaseShortLightningAudioClip,
            2 => _shortLightningAudioClip,
            _ => throw new ArgumentOutOfRangeException()
        };

        // The delayed play is not stored, so ResetAtBattlePhaseStart does not cancel it;
        // DelayCoroutine waits in scaled time.
        if (delay > 0f)
        {
            StartCoroutine(DelayCoroutine(delay, () =>
            {
                PlayArrowSFX(clip, volume);
            }));
        }
        else
        {
            // No delay plays the clip at once.
            PlayArrowSFX(clip, volume);
        }
    }

    public void PlayMiddleLightningSound(int playerLv, float delay = 0f, float volume = 1.0f)
    {
        // Same level mapping as PlayShortLightningSound, with the middle-length clips.
        AudioClip clip = playerLv switch
        {
            0 => _shortReleaseMiddleLightningAudioClip,
            1 => _shortReleaseMiddleLightningAudioClip,
            2 => _middleLightningAudioClip,
            _ => throw new ArgumentOutOfRangeException()
        };

        // –‚“dî•ñ‚ÌR‚Ì“_–Å‚Ì•b”‚Ì’²®
        if (delay > 0f)
        {
            // Delayed in scaled time and not stored for cancelling, as in the short variant.
            StartCoroutine(DelayCoroutine(delay, () =>
            {
                PlayArrowSFX(clip, volume);
            }));
        }
        else
        {
            // No delay plays the clip at once.
            PlayArrowSFX(clip, volume);
        }
    }

    /// <summary>
    /// –“dî•ñ‚ÌR‚Ì“_–ÅSEiLv0j
    /// </summary>
    public void PlayLightningStrikeSound(int playerLv)
    {
        // playerLv indexes the list directly, so an index outside it throws from the list.
        AudioClip clip = _lightningStrikeAudioClips[playerLv];

        PlayArrowSFX(clip);
    }

    public void PlayArrowHitGroundSound(int playerLv)
    {
        // Same list as the SFX sample in PlayAudioCheckSound, which uses entry 0.
        AudioClip clip = _arrowHitAudioClips[playerLv];

        PlayArrowSFX(clip);
    }

    public void PlayArrowHitEnemySound(int soundIndex)
    {
        // 0 selects the normal hit clip and 1 the critical one; other values throw.
        AudioClip clip = soundIndex switch
        {
            0 => _hitEnemyAudioClip,
            1 => _criticalHitEnemyAudioClip,
            _ => throw new ArgumentOutOfRangeException()
        };

        // Played at the default volume of 1.
        PlayArrowSFX(clip);
    }

    /// <summary>
    /// 矢の飛んでいる音を再生
    /// </summary>
    public void PlayFlyingSound(int playerLv, int skillNum, float volume = 1.0f)
    {
        // 現在するシーケートレベルによって流す音を変更する
        AudioClip clip = playerLv switch
        {
            0 => _flyingLv0AudioClip,
            1 => _flyingLv1AudioClips[skillNum],
            2 => _flyingLv2AudioClips[skillNum],
            _ => throw new ArgumentOutOfRangeException()
        };

        // The flying clip fades in over 0.4 s, loops and starts at a random point in the clip.
        float fadeInDuration = 0.4f;
        // Applies to the effect being replaced, e.g. a draw-charge loop, which fades over 1 s
        // while this clip fades in.
        float fadeOutDuration = 1f;

        // Looping and random start are both enabled.
        PlaySound(clip, fadeInDuration, fadeOutDuration, volume, true, true);
    }

    /// <summary>
    /// 矢を構える音を再生
    /// </summary>
    public void PlayDrawChargeSound(int playerLv, float volume = 1.0f)
    {
        // One clip per level 0 to 2; other levels throw.
        AudioClip clip = playerLv switch
        {
            0 => _drawChargeLv0AudioClip,
            1 => _drawChargeLv1AudioClip,
            2 => _drawChargeLv2AudioClip,
            _ => throw new ArgumentOutOfRangeException()
        };
        // The charge loop fades in over 0.4 s and starts at a random point.
        float fadeInDuration = 0.4f;

        // 音のフェードアウト長さをレベルごとに変指する
        float fadeOutDuration = playerLv == 0 ? 5 : fadeInDuration;

        // In PlaySound the fade-out duration acts on the sound being replaced, so at level 0 the
        // previous effect lingers for 5 s while at levels 1 and 2 it fades in 0.4 s.
        PlaySound(clip, fadeInDuration, fadeOutDuration, volume, true, true);
    }

    /// <summary>
    /// –The¨’†é‚Ì‰¹‚ðÄ¶
    /// </summary>
    public void PlayDrawCancelSound(float volume = 1.0f)
    {
        // Cancel plays once at full level with no fade-in, while the looping charge or flying
        // sound it replaces fades over 0.4 s.
        float fadeOutDuration = 0.4f;
        int fadeInDuration = 0;

        PlaySound(_drawCancelAudioClip, fadeInDuration, fadeOutDuration, volume);
    }

    /// <summary>
    /// –ÚÝˆ÷“Ç‚Ì‰¹‚ðÄ¶
    /// </summary>
    public void PlayDetectionSound(float volume = 1.0f)
    {
        // The cancel clip is fired as a one-shot on the other effect source, chosen from the index
        // before PlaySound toggles it.
        _soundAudioSources[1 - _currentSoundIndex].PlayOneShot(_drawCancelAudioClip, volume);

        float fadeOutDuration = 0.4f;
        int fadeInDuration = 0;

        // Detection clip replaces the current effect, which fades over 0.4 s.
        PlaySound(_onDetectionAudioClip, fadeInDuration, fadeOutDuration, volume);

        // Also fades out _uiAudioSource, such as the bow-appear sound, over the default 0.2 s.
        StopBowAppearSound();
    }

    /// <summary>
    /// “G‚¢‚½É‚É‚«‚çê‚ð‹N‚±‚·‰¹‚ðÄ¶
    /// </summary>
    public void PlayEnemyExplosionSound(float delay, float volume = 1.0f)
    {
        // Explosion plays once at full level, replacing the current effect with a 0.4 s fade-out.
        AudioClip clip = _enemyExplosionAudioClip;
        float fadeOutDuration = 0.4f;
        int fadeInDuration = 0;

        if (delay > 0f)
        {
            // Only the latest delayed explosion is kept in the field, and ResetAtBattlePhaseStart
            // cancels that one.
            _enemyExplosionCoroutine = StartCoroutine(DelayCoroutine(delay, () =>
            {
                PlaySound(clip, fadeInDuration, fadeOutDuration, volume);
            }));
        }
        else
        {
            // No delay plays it at once.
            PlaySound(clip, fadeInDuration, fadeOutDuration, volume);
        }
    }

    #endregion

    #region SE音弧関連

    /// <summary>
    /// AudioClipÅÄ¶â~‚ðŠÇ—‚·‚éŠÖ”
    /// </summary>
    public bool PlaySound(AudioClip audioClip, float fadeInDuration, float fadeOutDuration, float volume = 1.0f, bool enableLoop = false, bool enableRandom = false)
    {
        // Two-source alternation for effects: a non-positive volume returns false; if the current
        // source is busy it fades out over fadeOutDuration and the other source takes the new
        // clip, otherwise source 0 is used.
        if (volume <= 0f)
        {
            return false;
        }

        // 現在流しているSEのAudioSourceの番号を逆転
        if (_soundAudioSources[_currentSoundIndex].isPlaying)
        {
            // The outgoing effect is handed to StopSound before the index toggles.
            StopSound(_currentSoundIndex, fadeOutDuration);
            _currentSoundIndex = 1 - _currentSoundIndex;
        }
        else
        {
            // An idle current source resets the choice to source 0.
            _currentSoundIndex = 0;
        }

        // Clears a fade still running on the chosen source, such as a fade-out from the previous
        // switch.
        if (_soundFadeCoroutines[_currentSoundIndex] != null)
        {
            StopCoroutine(_soundFadeCoroutines[_currentSoundIndex]);
            _soundFadeCoroutines[_currentSoundIndex] = null;
        }

        // Loop, clip, start position and volume are all set before Play(); with enableRandom the
        // start sample is drawn from 0 up to but excluding the sample count, e.g. 0 to 88199 for
        // an 88200-sample clip, so repeated loops do not all begin at the same point.
        _soundAudioSources[_currentSoundIndex].loop = enableLoop;

        // AudioClipを指定
        _soundAudioSources[_currentSoundIndex].clip = audioClip;

        // ランダムに効果音を再生する
        if (enableRandom)
        {
            // 送信されたクリップの長さを取得
            int clipLength = _soundAudioSources[_currentSoundIndex].clip.samples;

            // ランダムに乱数を取得
            int randomStartOffset = UnityEngine.Random.Range(0, clipLength);

            // 乱数を再生開始位置に設定
            _soundAudioSources[_currentSoundIndex].timeSamples = randomStartOffset;
        }

        // fadeInDuration > 0 の場合は、ボリュームを 0 にする
        float volumeValue = fadeInDuration > 0f ? 0f : volume;

        // 音量セット
        _soundAudioSources[_currentSoundIndex].volume = volumeValue;

        // 再生
        _soundAudioSources[_currentSoundIndex].Play();

        // With a fade-in the source started at 0 and rises to volume.
        if (fadeInDuration > 0f)
        {
            // フラグコールバーションが 0 以外の場合は、フェードイン
            _soundFadeCoroutines[_currentSoundIndex] = StartCoroutine(FadeInSound(_currentSoundIndex, volume, fadeInDuration));
        }

        // Returns true once playback has started.
        return true;
    }

    /// <summary>
    /// SE音を停止する
    /// </summary>
    private void StopSound(int sourceIndex,
        float duration = 0.5f)
    {
        // コールバーションの指定が ない 場合には、送信されたAudioClipに割り当てられるすべてのコールバーションを再生する
        if (_soundFadeCoroutines[sourceIndex] != null)
        {
            // Cancelled first so an old fade cannot fight the stop; the default fade is 0.5 s.
            StopCoroutine(_soundFadeCoroutines[sourceIndex]);
            _soundFadeCoroutines[sourceIndex] = null;
        }

        // An idle source needs no stop and gets no fade coroutine.
        if (!_soundAudioSources[sourceIndex].isPlaying) return;

        // A target of 0 makes FadeOutSound stop the source at the end.
        if (duration > 0f)
        {
            _soundFadeCoroutines[sourceIndex] = StartCoroutine(FadeOutSound(sourceIndex, 0f, duration));
        }
        else
        {
            // Immediate stop when no duration is given.
            _soundAudioSources[sourceIndex].Stop();
        }
    }

    /// <summary>
    /// 全ての効果音を停止する
    /// </summary>
    /// <param name="duration">ファインの長さ</param>
    public void StopAllSound(float duration = 0.5f)
    {
        // Covers only the two looping effect sources; one-shots on _arrowSFXSource and the UI
        // sources are untouched.
        for (int i = 0; i < _soundAudioSources.Length; i++)
        {
            if (_soundFadeCoroutines[i] != null)
            {
                StopCoroutine(_soundFadeCoroutines[i]);
                _soundFadeCoroutines[i] = null;
            }

            // Idle sources get no fade; with duration 0 every effect source stops at once.
            if (duration > 0f)
            {
                if (_soundAudioSources[i].isPlaying)
                {
                    _soundFadeCoroutines[i] = StartCoroutine(FadeOutSound(i, 0f, duration));
                }
            }
            else
            {
                // Immediate stop for each effect source.
                _soundAudioSources[i].Stop();
            }
        }
    }

    /// <summary>
    /// SE音をフェードインさせる
    /// </summary>
    /// <param name="sourceIndex">ControlingCoroutineの指定(0～2)</param>
    /// <param name="volume">音量</param>
    /// <param name="duration">フェード間(sec.)</param>
    private IEnumerator FadeInSound(int sourceIndex, float volume = 1f, float duration = 1f)
    {
        // Same curve fade as FadeInBGM, for one of the two effect sources.
        float elapsedTime = 0f; // 経過時間

        // 再取得
        AudioSource audioSource = _soundAudioSources[sourceIndex];

        float startVolume = audioSource.volume; // フェードインの音量の開始元

        // ボリュームをだんだん増やしていく処理
        while (elapsedTime < duration)
        {
            // tの割合で現在の音量を補間する、これに基ちいてtの値を変える
            float t = _fadeCurve.Evaluate(Mathf.Clamp01(elapsedTime / duration));
            // e.g. start 0, target 1, duration 0.4 s: at 0.2 s the curve gives 0.5 and the volume
            // is 0.5.
            float currentVolume = Mathf.Lerp(startVolume, volume, t);

            // 音量セット
            audioSource.volume = currentVolume;

            // Unscaled time keeps effect fades running while Time.timeScale is 0.
            elapsedTime += Time.unscaledDeltaTime;

            yield return null;
        }

        // 後始末
        audioSource.volume = volume;
        // Frees the slot when the fade completes.
        _soundFadeCoroutines[sourceIndex] = null;
    }

    /// <summary>
    /// 効果音をフェードアウトさせる
    /// </summary>
    /// <param name="sourceIndex">ControlingCoroutineの指定(0～2)</param>
    /// <param name="duration">フェード間(sec.)</param>
    private IEnumerator FadeOutSound(int sourceIndex, float volume = 0f, float duration = 1f)
    {
        // Mirror of FadeOutBGM for an effect source.
        float elapsedTime = 0f; // 経過時間

        // 再取得
        AudioSource audioSource = _soundAudioSources[sourceIndex];

        float startVolume = audioSource.volume; // フェードアウトの音量の開始元

        // ボリュームをだんだん増やしていく処理
        while (elapsedTime < duration)
        {
            // 間補間した値を0～1にする
            float t = Mathf.Clamp01(elapsedTime / duration);

            // フェードアウトＱ「失→0」の積算で基ちいて t の値を変える
            t = Mathf.Clamp01(1f - t);

            // tをフェード信号に置き換える
            t = _fadeCurve.Evaluate(t);

            // tの割合で現在の音量を補間する、これに基ちいてtの値を変える
            float currentVolume = Mathf.Lerp(volume, startVolume, t);

            // 音量セット
            audioSource.volume = currentVolume;

            // Unscaled time, as in FadeInSound.
            elapsedTime += Time.unscaledDeltaTime;

            yield return null;
        }

        // 後始末
        audioSource.volume = volume;
        // Stops the source only when the target is exactly 0.
        if (audioSource.volume == 0f)
        {
            audioSource.Stop();
        }
        // Frees the slot for the next fade.
        _soundFadeCoroutines[sourceIndex] = null;
    }

    /// <summary>
    /// 現在の流している効果音をフェードインさせる
    /// </summary>
    /// <param name="volume">音量</param>
    /// <param name="duration">フェード間</param>
    public bool FadeInCurrentSound(float volume = 1f, float duration = 1f)
    {
        // Returns false when the current effect source has no clip; otherwise it brings that clip
        // back.
        if (_soundAudioSources[_currentSoundIndex].clip == null) return false;

        // Clears a running fade so the new one starts from the present level.
        if (_soundFadeCoroutines[_currentSoundIndex] != null)
        {
            StopCoroutine(_soundFadeCoroutines[_currentSoundIndex]);
            _soundFadeCoroutines[_currentSoundIndex] = null;
        }

        if (duration > 0f)
        {
            // A stopped source is restarted first so the fade is heard; the fade starts from the
            // level the source was left at, which is 0 after a fade-out that stopped it.
            if (!_soundAudioSources[_currentSoundIndex].isPlaying) _soundAudioSources[_currentSoundIndex].Play();
            _soundFadeCoroutines[_currentSoundIndex] = StartCoroutine(FadeInSound(_currentSoundIndex, volume, duration));
        }
        else
        {
            // Without a fade, Play is called whether or not the source is already playing.
            _soundAudioSources[_currentSoundIndex].volume = volume;
            _soundAudioSources[_currentSoundIndex].Play();
        }

        // Returns true once the fade or volume change has been applied.
        return true;
    }

    /// <summary>
    /// 現在の流している効果音をフェードアウトさせる
    /// </summary>
    /// <param name="volume">音量</param>
    /// <param name="duration">フェード間</param>
    public bool FadeOutCurrentSound(float volume = 0f, float duration = 1f)
    {
        // Returns false when the current effect source has no clip.
        if (_soundAudioSources[_currentSoundIndex].clip == null) return false;

        // Clears a running fade so the new one starts from the present level.
        if (_soundFadeCoroutines[_currentSoundIndex] != null)
        {
            StopCoroutine(_soundFadeCoroutines[_currentSoundIndex]);
            _soundFadeCoroutines[_currentSoundIndex] = null;
        }

        if (duration > 0f)
        {
            // A target of 0 makes FadeOutSound stop the source at the end.
            _soundFadeCoroutines[_currentSoundIndex] = StartCoroutine(FadeOutSound(_currentSoundIndex, volume, duration));
        }
        else
        {
            _soundAudioSources[_currentSoundIndex].volume = volume;
            // Only a target of exactly 0 stops the source; a non-zero target keeps it playing.
            if (volume == 0f) _soundAudioSources[_currentSoundIndex].Stop();
        }

        // Returns true once the fade or volume change has been applied.
        return true;
    }

    #endregion

    #region ãƒŽ¹Šg–‡

    /// <summary>
    /// AudioMixerのExposedParameterName指定で音量を変える。
    /// </summary>
    public void SetMixerVolume(int index, float volume, float duration = 0f)
    {
        // While a timed change for this index runs, the call is ignored entirely, immediate sets
        // included; an index outside 0 to 3 throws IndexOutOfRangeException here.
        if (_mixerVolumeCoroutines[index] != null) return;

        // Linear volume is held to 0..1, so its decibel value is at most 0 dB.
        volume = Mathf.Clamp01(volume);

        if (duration > 0f)
        {
            // A timed change runs in SetMixerVolumeCoroutine and occupies this index's slot until
            // done.
            _mixerVolumeCoroutines[index] = StartCoroutine(SetMixerVolumeCoroutine(index, volume, duration));
        }
        else
        {
            // -80 dB is the floor used for silence.
            const float dbMin = -80f;

            float dbValue = dbMin;

            if (volume > 0f)
            {
                // Amplitude to decibels: 0.5 gives about -6.02 dB and 0.1 gives -20 dB; 0.00001
                // would give -100 and is raised to -80 below.
                dbValue = 20f * Mathf.Log10(volume);

                dbValue = Mathf.Max(dbValue, dbMin);
            }

            // Index order 0 Master, 1 BGM, 2 SFX, 3 UI is shared with SetMixerVolumeCoroutine and
            // PlayAudioCheckSound.
            string exposedParameterName = index switch
            {
                0 => "MasterFader",
                1 => "BGMFader",
                2 => "SFXFader",
                3 => "UIFader",
                _ => throw new ArgumentOutOfRangeException()
            };

            // The names must match exposed parameters on _audioMixer.
            _audioMixer.SetFloat(exposedParameterName, dbValue);
        }
    }

    /// <summary>
    /// AudioMixerの音量変更を最始からフェードインさせる
    /// </summary>
    private IEnumerator SetMixerVolumeCoroutine(int index, float targetVolume, float duration)
    {
        // Same index-to-parameter mapping as SetMixerVolume.
        string exposedParameterName = index switch
        {
            0 => "MasterFader",
            1 => "BGMFader",
            2 => "SFXFader",
            3 => "UIFader",
            _ => throw new ArgumentOutOfRangeException()
        };

        // Elapsed time drives a linear t from 0 to 1.
        float elapsedTime = 0f;

        // Same -80 dB floor as the immediate path.
        const float dbMin = -80f;

        // Œ»ÝŽæ“¾‚µ‚Ä‚¢‚é‚à‚Ì‚ª dB ‚Ì¯à•ÏŠ·‚³‚ê‚Ä‚¢‚é
        _audioMixer.GetFloat(exposedParameterName, out float startDb);

        // 現在の音量を基にする
        float startVolume = Mathf.Pow(10f, startDb / 20f);

        // startDb is turned back into amplitude, e.g. -6.02 dB gives 0.5 and the -80 dB floor
        // gives 0.0001, so the fade starts from the level the mixer already holds.
        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);

            // Interpolation is linear in amplitude and does not use _fadeCurve; e.g. 0.5 to 1 at t
            // = 0.5 gives 0.75, about -2.5 dB.
            float volume = Mathf.Lerp(startVolume, targetVolume, t);

            // A volume of 0 makes Log10 return negative infinity, which Max turns into -80 dB.
            float dbValue = 20f * Mathf.Log10(volume);
            dbValue = Mathf.Max(dbValue, dbMin);

            _audioMixer.SetFloat(exposedParameterName, dbValue);

            // Scaled deltaTime, unlike the BGM, UI and effect fades, so this fade follows
            // Time.timeScale.
            elapsedTime += Time.deltaTime;

            yield return null;
        }

        // The final value is written after the loop because the last frame inside it stops short
        // of t = 1.
        float finalDb = 20f * Mathf.Log10(targetVolume);
        finalDb = Mathf.Max(finalDb, dbMin);

        _audioMixer.SetFloat(exposedParameterName, finalDb);

        // Clearing the slot lets SetMixerVolume accept calls for this index again.
        _mixerVolumeCoroutines[index] = null;
    }

    #endregion

    #region シーン遷移によるBGM切り替え

    /// <summary>
    /// Takes the phase being left. Cancels the pending explosion, result ambience, swirl and
    /// prologue battle-music timers, then either keeps battle music started in the prologue or
    /// fades everything out and restarts the battle track.
    /// </summary>
    public void ResetAtBattlePhaseStart(SceneController.GamePhase fromPhase)
    {
        // ReportPhase時
        if (_enemyExplosionCoroutine != null)
        {
            // Drops a delayed explosion that has not played yet.
            StopCoroutine(_enemyExplosionCoroutine);
            _enemyExplosionCoroutine = null;
        }

        // Result‚Ì¡”²”»’èã‚Ì‰ñ‚¯
        if (_resultDelayCoroutine != null)
        {
            // Drops the ambience follow-up to a result jingle.
            StopCoroutine(_resultDelayCoroutine);
            _resultDelayCoroutine = null;
        }

        if (_swirlBGMDelayCoroutine != null)
        {
            // Drops the swirl sequence if it has not finished its 0.7 s wait.
            StopCoroutine(_swirlBGMDelayCoroutine);
            _swirlBGMDelayCoroutine = null;
        }

        if (_prologueBattleBGMDelayCoroutine != null)
        {
            // Drops the prologue battle-music start if it is still waiting.
            StopCoroutine(_prologueBattleBGMDelayCoroutine);
            _prologueBattleBGMDelayCoroutine = null;
        }

        // –”²’uí“¬”wŒiBGM‚ð—¬‚µ‘±‚¯‚é
        if (fromPhase == SceneController.GamePhase.Prologue && _hasPlayedBattleBGMInPrologue)
        {
            // Battle music started during the prologue keeps playing, and the effects are not
            // faded in this case either.
            return;
        }

        // Result‚Ì‰¹‚Æ‚©‚ð¡”²”»’èã‚É—¬‚·‚à’ì‚¦‚ÄŒÂX‚ÉÄ¶‚·‚é‚½‚ß
        // 効思いついた
        StopAllSound(0.4f);
        // Both fades take 0.4 s, and the battle track starts after the same 0.4 s scaled delay,
        // with no fade-in and a 1 s fade-out for any BGM still sounding.
        StopAllBGM(0.4f);

        // This delayed start is not stored, so a later reset does not cancel it.
        StartCoroutine(DelayCoroutine(0.4f, () =>
        {
            PlayBattleBGM(0f, 1f);
        }));
    }

    /// <summary>
    /// Scaled-time delay helper shared by the delayed play methods.
    /// </summary>
    private IEnumerator DelayCoroutine(float delaySeconds, Action act)
    {
        yield return new WaitForSeconds(delaySeconds);

        // A null action is skipped.
        act?.Invoke();
    }
    #endregion
}
