using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SoundController : MonoBehaviour
{
    [SerializeField]
    private AnimationCurve _fadeCurve = AnimationCurve.EaseInOut(
        timeStart: 0f, valueStart: 0f,
        timeEnd: 1f, valueEnd: 1f
    );

    [Header("AudioMixers")]

    [SerializeField]
    private AudioMixer _audioMixer;

    [SerializeField]
    private AudioMixerGroup _bgmMixerGroup;

    [SerializeField]
    private AudioMixerGroup _sfxMixerGroup;

    [SerializeField]
    private AudioMixerGroup _uiMixerGroup;

    [SerializeField]
    private AudioMixerGroup _audioSettingMixerGroup;

    [Header("AudioSources")]

    [SerializeField]
    private AudioSource[] _bgmAudioSources = new AudioSource[2];

    [SerializeField]
    private AudioSource _subBGMAudioSource;

    [SerializeField]
    private AudioSource _uiAudioSource;

    [SerializeField]
    private AudioSource _uiOneShotAudioSource;

    [SerializeField]
    private AudioSource _audioSettingAudioSource;

    [SerializeField]
    private AudioSource[] _soundAudioSources = new AudioSource[2];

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

    [Header("Lv1 Shot AudioClip")]

    [SerializeField]
    private List<AudioClip> _shotLv1AudioClips = new List<AudioClip>();

    [Header("Lv2 Shot AudioClip")]

    [SerializeField]
    private List<AudioClip> _shotLv2AudioClips = new List<AudioClip>();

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

    [Header("Lightning Strike AudioClip")]

    [SerializeField]
    private List<AudioClip> _lightningStrikeAudioClips = new List<AudioClip>();

    [Header("Enemy AudioClip")]

    [SerializeField]
    private AudioClip _enemyExplosionAudioClip;

    [Space]

    [SerializeField]
    private DetectionMeterController _detectionMeterController;

    [Header("Arrow Hit AudioClip")]

    [SerializeField]
    private List<AudioClip> _arrowHitAudioClips = new List<AudioClip>();

    [SerializeField]
    private AudioClip _hitEnemyAudioClip;

    [SerializeField]
    private AudioClip _criticalHitEnemyAudioClip;

    private Coroutine[] _bgmFadeCoroutines = new Coroutine[3];
    private Coroutine _uiSoundFadeCoroutine;
    private Coroutine[] _soundFadeCoroutines = new Coroutine[2];

    private Coroutine[] _mixerVolumeCoroutines = new Coroutine[4];

    private Coroutine _enemyExplosionCoroutine;

    private Coroutine _resultDelayCoroutine;

    private Coroutine _loopBGMDelayCoroutine;

    private Coroutine _swirlBGMDelayCoroutine;

    private Coroutine _prologueBattleBGMDelayCoroutine;

    private bool _hasPlayedBattleBGMInPrologue = false;

    private int _currentBGMIndex = 0;
    private int _currentSoundIndex = 0;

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
    /// ŽŸ‚ÌBGM‚ðƒtƒF[ƒhƒCƒ“‚µ‚ÄÄ¶‚·‚é
    /// </summary>
    /// <param name="audioClip">ŽŸ‚ÌBGM‚Ì‰¹º</param>
    /// <param name="volume">ƒ{ƒŠƒ…[ƒ€</param>
    /// <param name="fadeInDuration">ŽŸ‚ÌBGM‚Ìƒtƒ@ƒCƒ“‚Ì’·‚³</param>
    /// <param name="fadeOutDuration">—¬‚µ‚Ä‚¢‚éBGM‚Ìƒtƒ@ƒCƒ“‚Ì’·‚³</param>
    /// <param name="enableLoop">ƒ‹[ƒv‚³‚¹‚é‚©‚Ç‚¤‚©</param>
    public bool CrossfadeBGM(AudioClip audioClip, float volume = 1.0f, float fadeInDuration = 1f, float fadeOutDuration = 1f, bool enableLoop = true)
    {
        if (volume <= 0f)
        {
            return false;
        }

        // Œ»Ý—¬‚µ‚Ä‚¢‚éBGM‚ÌAudioSource‚Ì”Ô†‚ð‹t“]
        if (_bgmAudioSources[_currentBGMIndex].isPlaying)
        {
            StopBGM(_currentBGMIndex, fadeOutDuration);
            _currentBGMIndex = 1 - _currentBGMIndex;
        }
        else
        {
            _currentBGMIndex = 0;
        }

        if (_bgmFadeCoroutines[_currentBGMIndex] != null)
        {
            StopCoroutine(_bgmFadeCoroutines[_currentBGMIndex]);
            _bgmFadeCoroutines[_currentBGMIndex] = null;
        }

        _bgmAudioSources[_currentBGMIndex].loop = enableLoop;

        // fadeInDuration > 0 ‚Ìê‡‚ÍAƒ{ƒŠƒ…[ƒ€‚ð 0 ‚É‚·‚é
        float trueVolume = fadeInDuration > 0f ? 0f : volume;

        // ‰¹éÄ¶
        _bgmAudioSources[_currentBGMIndex].Play(audioClip, trueVolume);

        if (fadeInDuration > 0f)
        {
            // ƒtƒ‰ƒOƒR[ƒ‹ƒo[ƒVƒ‡ƒ“‚ª 0 ˆÈŠO‚Ìê‡‚ÍAƒtƒF[ƒhƒCƒ“
            _bgmFadeCoroutines[_currentBGMIndex] = StartCoroutine(FadeInBGM(_currentBGMIndex, volume, fadeInDuration));
        }

        return true;
    }

    /// <summary>
    /// BGM‚ðÄ¶‚·‚é
    /// </summary>
    /// <param name="audioClip">ŽŸ‚ÌBGM‚Ì‰¹º</param>
    /// <param name="volume">ƒ{ƒŠƒ…[ƒ€</param>
    /// <param name="duration">ƒtƒ@ƒCƒ“‚Ì’·‚³</param>
    /// <param name="enableLoop">ƒ‹[ƒv‚³‚¹‚é‚©‚Ç‚¤‚©</param>
    public bool PlayBGM(AudioClip audioClip, float volume = 1.0f, float duration = 0f, bool enableLoop = true)
    {
        if (volume <= 0f)
        {
            return false;
        }

        // Œ»Ý—¬‚µ‚Ä‚¢‚éBGM‚ÌAudioSource‚Ì”Ô†‚ð‹t“]
        if (_bgmAudioSources[_currentBGMIndex].isPlaying)
        {
            _currentBGMIndex = 1 - _currentBGMIndex;
        }
        else
        {
            _currentBGMIndex = 0;
        }

        if (_bgmFadeCoroutines[_currentBGMIndex] != null)
        {
            StopCoroutine(_bgmFadeCoroutines[_currentBGMIndex]);
            _bgmFadeCoroutines[_currentBGMIndex] = null;
        }

        _bgmAudioSources[_currentBGMIndex].loop = enableLoop;

        // duration > 0 ‚Ìê‡‚ÍAƒ{ƒŠƒ…[ƒ€‚ð 0 ‚É‚·‚é
        float trueVolume = duration > 0f ? 0f : volume;

        // ‰¹éÄ¶
        _bgmAudioSources[_currentBGMIndex].Play(audioClip, trueVolume);

        if (duration > 0f)
        {
            // ƒtƒ‰ƒOƒR[ƒ‹ƒo[ƒVƒ‡ƒ“‚ª 0 ˆÈŠO‚Ìê‡‚ÍAƒtƒF[ƒhƒCƒ“
            _bgmFadeCoroutines[_currentBGMIndex] = StartCoroutine(FadeInBGM(_currentBGMIndex, volume, duration));
        }

        return true;
    }

    /// <summary>
    /// BGM‚ðÄ¶‚·‚é
    /// </summary>
    /// <param name="audioClip">ŽŸ‚ÌBGM‚Ì‰¹º</param>
    /// <param name="volume">ƒ{ƒŠƒ…[ƒ€</param>
    /// <param name="duration">ƒtƒ@ƒCƒ“‚Ì’·‚³</param>
    /// <param name="enableLoop">ƒ‹[ƒv‚³‚¹‚é‚©‚Ç‚¤‚©</param>
    public bool PlaySubBGM(AudioClip audioClip, float volume = 1.0f, float duration = 0f, bool enableLoop = false)
    {
        if (volume <= 0f)
        {
            return false;
        }

        if (_bgmFadeCoroutines[2] != null)
        {
            StopCoroutine(_bgmFadeCoroutines[2]);
            _bgmFadeCoroutines[2] = null;
        }

        _subBGMAudioSource.loop = enableLoop;

        // duration > 0 ‚Ìê‡‚ÍAƒ{ƒŠƒ…[ƒ€‚ð 0 ‚É‚·‚é
        float trueVolume = duration > 0f ? 0f : volume;

        // ‰¹éÄ¶
        _subBGMAudioSource.Play(audioClip, trueVolume);

        if (duration > 0f)
        {
            // ƒtƒ‰ƒOƒR[ƒ‹ƒo[ƒVƒ‡ƒ“‚ª 0 ˆÈŠO‚Ìê‡‚ÍAƒtƒF[ƒhƒCƒ“
            _bgmFadeCoroutines[2] = StartCoroutine(FadeInBGM(2, volume, duration));
        }

        return true;
    }

    /// <summary>
    /// BGM‚ð’âŽ~‚·‚é
    /// </summary>
    /// <param name="duration">ƒtƒ@ƒCƒ“‚Ì’·‚³</param>
    public void StopBGM(int sourceIndex, float duration = 0f)
    {
        AudioSource audioSource = sourceIndex switch
        {
            0 => _bgmAudioSources[0],
            1 => _bgmAudioSources[1],
            2 => _subBGMAudioSource,
            _ => throw new ArgumentOutOfRangeException()
        };

        if (_bgmFadeCoroutines[sourceIndex] != null)
        {
            StopCoroutine(_bgmFadeCoroutines[sourceIndex]);
            _bgmFadeCoroutines[sourceIndex] = null;
        }

        if (!audioSource.isPlaying) return;

        if (duration > 0f)
        {
            _bgmFadeCoroutines[sourceIndex] = StartCoroutine(FadeOutBGM(sourceIndex, 0f, duration));
        }
        else
        {
            audioSource.Stop();
        }
    }

    /// <summary>
    /// ‘S‚Ä‚ÌBGM‚ð’âŽ~‚·‚é
    /// </summary>
    /// <param name="duration">ƒtƒ@ƒCƒ“‚Ì’·‚³</param>
    public void StopAllBGM(float duration = 0f)
    {
        for (int i = 0; i < _bgmAudioSources.Length; i++)
        {
            if (_bgmFadeCoroutines[i] != null)
            {
                StopCoroutine(_bgmFadeCoroutines[i]);
                _bgmFadeCoroutines[i] = null;
            }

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
    /// BGM‚ðƒtƒF[ƒhƒCƒ“‚³‚¹‚é
    /// </summary>
    /// <param name="sourceIndex">ControlingCoroutine‚ÌŽw’è(0`2)</param>
    /// <param name="volume">‰¹—Ê</param>
    /// <param name="duration">ƒtƒF[ƒhŠÔ(sec.)</param>
    private IEnumerator FadeInBGM(int sourceIndex, float volume = 1f, float duration = 1f)
    {
        float elapsedTime = 0f; // Œo‰ßŽžŠÔ

        AudioSource audioSource = sourceIndex switch
        {
            0 => _bgmAudioSources[0],
            1 => _bgmAudioSources[1],
            2 => _subBGMAudioSource,
            _ => throw new ArgumentOutOfRangeException()
        };

        float startVolume = audioSource.volume; // ƒtƒF[ƒhƒCƒ“‚Ì‰¹—Ê‚ÌŠJŽnŒ³

        // ƒ{ƒŠƒ…[ƒ€‚ð‚¾‚ñ‚¾‚ñ‘‚â‚µ‚Ä‚¢‚­ˆ—
        while (elapsedTime < duration)
        {
            // ŠÔ•âŠÔ‚µ‚½l‚ð0`1‚É‚·‚é
            float t = Mathf.Clamp01(elapsedTime / duration);

            // t‚ðƒtƒF[ƒhM†‚É’u‚«Š·‚¦‚é
            t = _fadeCurve.Evaluate(t);

            // t‚ÌŠ„‡‚ÅŒ»Ý‚Ì‰¹—Ê‚ð•âŠÔ‚·‚éA‚±‚ê‚ÉŠî‚¿‚¢‚Ät‚Ì’l‚ð•Ï‚¦‚é
            float currentVolume = Mathf.Lerp(startVolume, volume, t);

            // ‰¹—ÊƒZƒbƒg
            audioSource.volume = currentVolume;

            elapsedTime += Time.unscaledDeltaTime;

            yield return null;
        }

        // ŒãŽnññ
        audioSource.volume = volume;
        _bgmFadeCoroutines[sourceIndex] = null;
    }

    /// <summary>
    /// BGM‚ðƒtƒF[ƒhƒAƒEƒg‚³‚¹‚é
    /// </summary>
    /// <param name="sourceIndex">ControlingCoroutine‚ÌŽw’è(0`2)</param>
    /// <param name="duration">ƒtƒF[ƒhŠÔ(sec.)</param>
    private IEnumerator FadeOutBGM(int sourceIndex, float volume = 0f, float duration = 1f)
    {
        float elapsedTime = 0f; // Œo‰ßŽžŠÔ

        AudioSource audioSource = sourceIndex switch
        {
            0 => _bgmAudioSources[0],
            1 => _bgmAudioSources[1],
            2 => _subBGMAudioSource,
            _ => throw new ArgumentOutOfRangeException()
        };

        float startVolume = audioSource.volume; // ƒtƒF[ƒhƒAƒEƒg‚Ì‰¹—Ê‚ÌŠJŽnŒ³

        // ƒ{ƒŠƒ…[ƒ€‚ð‚¾‚ñ‚¾‚ñ‘‚â‚µ‚Ä‚¢‚­ˆ—
        while (elapsedTime < duration)
        {
            // ŠÔ•âŠÔ‚µ‚½l‚ð0`1‚É‚·‚é
            float t = Mathf.Clamp01(elapsedTime / duration);

            // ƒtƒF[ƒhƒAƒEƒg‚puŽ¸¨0v‚ÌÏŽZ‚ÅŠî‚¿‚¢‚Ä t ‚Ì’l‚ð•Ï‚¦‚é
            t = Mathf.Clamp01(1f - t);

            // t‚ðƒtƒF[ƒhM†‚É’u‚«Š·‚¦‚é
            t = _fadeCurve.Evaluate(t);

            // t‚ÌŠ„‡‚ÅŒ»Ý‚Ì‰¹—Ê‚ð•âŠÔ‚·‚éA‚±‚ê‚ÉŠî‚¿‚¢‚Ät‚Ì’l‚ð•Ï‚¦‚é
            float currentVolume = Mathf.Lerp(volume, startVolume, t);

            // ‰¹—ÊƒZƒbƒg
            audioSource.volume = currentVolume;

            elapsedTime += Time.unscaledDeltaTime;

            yield return null;
        }

        // ŒãŽnññ
        audioSource.volume = volume;
        if (audioSource.volume == 0f)
        {
            audioSource.Stop();
        }
        _bgmFadeCoroutines[sourceIndex] = null;
    }

    /// <summary>
    /// ƒCƒ“ƒXƒ^ƒ“ƒXŽg—p‚·‚é
    /// </summary>
    /// <param name="sourceIndex">ControlingCoroutine‚ÌŽw’è(0`2)</param>
    /// <param name="volume">‰¹—Ê</param>
    /// <param name="duration">ƒtƒF[ƒhŠÔ(sec.)</param>
    public void ChangeBGMVolume(int sourceIndex, float volume, float duration = 0f)
    {
        AudioSource audioSource = sourceIndex switch
        {
            0 => _bgmAudioSources[0],
            1 => _bgmAudioSources[1],
            2 => _subBGMAudioSource,
            _ => throw new ArgumentOutOfRangeException()
        };

        if (_bgmFadeCoroutines[sourceIndex] != null)
        {
            StopCoroutine(_bgmFadeCoroutines[sourceIndex]);
            _bgmFadeCoroutines[sourceIndex] = null;
        }

        if (duration > 0f)
        {
            float currentVolume = audioSource.volume;

            if (volume == currentVolume)
            {
                return;
            }
            else if (volume < currentVolume)
            {
                _bgmFadeCoroutines[sourceIndex] = StartCoroutine(FadeOutBGM(sourceIndex, volume, duration));
            }
            else
            {
                _bgmFadeCoroutines[sourceIndex] = StartCoroutine(FadeInBGM(sourceIndex, volume, duration));
            }
        }
        else
        {
            audioSource.volume = volume;
        }
    }

    #endregion

    #region BGM—p

    private bool BGMLoopPlay(AudioClip introClip, AudioClip loopClip, float volume,
        float fadeInDuration = 1f, float fadeOutDuration = 1f)
    {
        if (volume <= 0f)
        {
            return false;
        }

        // Œ»Ý—¬‚µ‚Ä‚¢‚éBGM‚ÌAudioSource‚Ì”Ô†‚ð‹t“]
        if (_bgmAudioSources[_currentBGMIndex].isPlaying)
        {
            StopBGM(_currentBGMIndex, fadeOutDuration);
            _currentBGMIndex = 1 - _currentBGMIndex;
        }
        else
        {
            _currentBGMIndex = 0;
        }

        if (_bgmFadeCoroutines[_currentBGMIndex] != null)
        {
            StopCoroutine(_bgmFadeCoroutines[_currentBGMIndex]);
            _bgmFadeCoroutines[_currentBGMIndex] = null;
        }

        // introClip‚ÌÄ¶
        _bgmAudioSources[_currentBGMIndex].loop = false;

        // fadeInDuration > 0 ‚Ìê‡‚ÍAƒ{ƒŠƒ…[ƒ€‚ð 0 ‚É‚·‚é
        float trueVolume = fadeInDuration > 0f ? 0f : volume;

        // ‰¹—ÊƒZƒbƒg
        _bgmAudioSources[_currentBGMIndex].volume = trueVolume;

        _bgmAudioSources[_currentBGMIndex].clip = introClip;

        double baseDspTime = AudioSettings.dspTime;
        baseDspTime += 0.1;

        _bgmAudioSources[_currentBGMIndex].PlayScheduled(baseDspTime);

        if (fadeInDuration > 0f)
        {
            // ƒtƒ‰ƒOƒR[ƒ‹ƒo[ƒVƒ‡ƒ“‚ª 0 ˆÈŠO‚Ìê‡‚ÍAƒtƒF[ƒhƒCƒ“
            _bgmFadeCoroutines[_currentBGMIndex] = StartCoroutine(FadeInBGM(_currentBGMIndex, volume, fadeInDuration));
        }

        // loopClip‚ÌÄ¶
        if (_bgmFadeCoroutines[1 - _currentBGMIndex] != null)
        {
            StopCoroutine(_bgmFadeCoroutines[1 - _currentBGMIndex]);
            _bgmFadeCoroutines[1 - _currentBGMIndex] = null;
        }

        _bgmAudioSources[1 - _currentBGMIndex].loop = true;

        // ‰¹—ÊƒZƒbƒg
        _bgmAudioSources[1 - _currentBGMIndex].volume = volume;

        _bgmAudioSources[1 - _currentBGMIndex].clip = loopClip;

        double loopClipFireDspTime =
            baseDspTime + ((double)introClip.samples / (double)introClip.frequency);

        _bgmAudioSources[1 - _currentBGMIndex].PlayScheduled(loopClipFireDspTime);

        // loopClipŒöŽÀ—p
        if (_loopBGMDelayCoroutine != null)
        {
            StopCoroutine(_loopBGMDelayCoroutine);
            _loopBGMDelayCoroutine = null;
        }

        float delaySeconds =
            (float)introClip.samples / (float)introClip.frequency;

        _loopBGMDelayCoroutine = StartCoroutine(
            SetLoopAudioSource(delaySeconds, loopClip, volume)
        );

        return true;
    }

    private IEnumerator SetLoopAudioSource(float delaySeconds, AudioClip loopClip, float volume)
    {
        yield return new WaitForSecondsRealtime(delaySeconds);

        _currentBGMIndex = 1 - _currentBGMIndex;

        _loopBGMDelayCoroutine = null;
    }

    // ƒI[ƒvƒjƒ“ƒOBGM‚ÌÄ¶
    public void PlayOpeningBGM()
    {
        PlayBGM(_openingAudioClip, 1f, 0f, true);
    }

    // ƒ^ƒCƒgƒ‹ƒXƒNƒŠ[ƒ“BGM‚ÌÄ¶
    public void PlayTitleBGM()
    {
        PlayBGM(_titleScreenAudioClip, 1f, 0f, true);
    }

    public void CrossfadeTitleBGM(float fadeInDuration, float fadeOutDuration)
    {
        CrossfadeBGM(_titleScreenAudioClip, 1f, fadeInDuration, fadeOutDuration, true);
    }

    // ‘Oqƒpƒgƒ[ƒ‹ƒp[ƒgBGM‚ÌÄ¶
    public void PlayPrologueWindBGM()
    {
        // •—‰¹
        PlayBGM(_flyingLv1AudioClips[2], 1f, 2f, true);
    }

    // ‘Oqƒpƒgƒ[ƒ‹ƒp[ƒgBGM‚ÌÄ¶
    public void PlayPrologueForestBGM()
    {
        // ‰J“úŒø‰Ê‰¹
        CrossfadeBGM(_ambienceAudioClip, 1f, 0.3f, 0.3f, true);
    }

    // ‘Oqƒpƒgƒ[ƒ‹ƒp[ƒgBGM‚ÌÄ¶
    public void PlaySwirlBGM()
    {
        _swirlBGMDelayCoroutine = StartCoroutine(PlaySwirlBGMCoroutine());
    }

    private IEnumerator PlaySwirlBGMCoroutine()
    {
        yield return new WaitForSeconds(0.7f);

        // ‰J“úŒø‰Ê‰¹‚Ìƒtƒ@ƒCƒ“ƒAƒEƒg
        StopBGM(_currentBGMIndex, 2f);

        // —¢‘Ö‰¹†
        PlaySubBGM(_swirlAudioClip, 1f, 0f, false);

        // í“¬BGM‚ÌÄ¶
        _prologueBattleBGMDelayCoroutine = StartCoroutine(PlayBattleBGMInPrologueCoroutine());
    }

    private IEnumerator PlayBattleBGMInPrologueCoroutine()
    {
        yield return new WaitForSeconds(2.5f);

        BGMLoopPlay(_battleBGMIntroAudioClip, _battleBGMLoopAudioClip, 1f, 0f, 5f);

        _hasPlayedBattleBGMInPrologue = true;

        _prologueBattleBGMDelayCoroutine = null;
    }

    // í“¬BGM‚ÌÄ¶
    private void PlayBattleBGM(float fadeInDuration, float fadeOutDuration)
    {
        BGMLoopPlay(_battleBGMIntroAudioClip, _battleBGMLoopAudioClip, 1f, fadeInDuration, fadeOutDuration);
    }

    // í“¬BGM‚Ì‰¹—Ê‚ðŒ¸‚ç‚·
    public void FadeOutBattleBGM()
    {
        ChangeBGMVolume(_currentBGMIndex, 0.3f);
    }

    // ƒŠƒUƒ‹ƒgBGM‚ÌÄ¶(—‚×Œ¾‚¢‚½‚¢)
    public void PlaySuccessBGM()
    {
        PlayBGM(_missionCompleteAudioClip, 1f, 0f, false);

        // ØŒã‚É”wŒiBGM‚ðÄ¶‚·‚é
        _resultDelayCoroutine = StartCoroutine(
            DelayCoroutine(2f, () =>
            {
                PlayBGM(_ambienceAudioClip, 1f, 5f, true);
            })
        );
    }

    // ƒŠƒUƒ‹ƒgBGM‚ÌÄ¶(‰É‚¢Œ¾‚¢‚½‚¢)
    public void PlayFailedBGM()
    {
        PlayBGM(_missionFailedAudioClip, 1f, 0f, false);

        if (_detectionMeterController.HasDetected) return;

        // ØŒã‚É”wŒiBGM‚ðÄ¶‚·‚é
        _resultDelayCoroutine = StartCoroutine(
            DelayCoroutine(2f, () =>
            {
                PlayBGM(_ambienceAudioClip, 1f, 5f, true);
            })
        );
    }
    #endregion

    #region UI ŽT—p

    /// <summary>
    /// UI‰¹º‚ðÄ¶‚·‚é
    /// </summary>
    /// <param name="audioClip">UI‰¹º</param>
    /// <param name="fadeInDuration">UI‰¹º‚Ìƒtƒ@ƒCƒ“‚Ì’·‚³</param>
    /// <param name="volume">ƒ{ƒŠƒ…[ƒ€</param>
    public bool PlayUISound(AudioClip audioClip, float fadeInDuration = 0f, float volume = 1.0f)
    {
        if (volume <= 0f)
        {
            return false;
        }

        // ‰¹‚ÌƒtƒF[ƒh‚³‚¹‚Ä‚¢‚éƒRƒ‹[ƒ`ƒ“‚ðÁ‚·
        if (_uiSoundFadeCoroutine != null)
        {
            StopCoroutine(_uiSoundFadeCoroutine);
            _uiSoundFadeCoroutine = null;
        }

        // fadeInDuration > 0 ‚Ìê‡‚ÍAƒ{ƒŠƒ…[ƒ€‚ð 0 ‚É‚·‚é
        float trueVolume = fadeInDuration > 0f ? 0f : volume;

        // ‰¹éÄ¶
        _uiAudioSource.Play(audioClip, trueVolume);

        if (fadeInDuration > 0f)
        {
            // ƒtƒ‰ƒOƒR[ƒ‹ƒo[ƒVƒ‡ƒ“‚ª 0 ˆÈŠO‚Ìê‡‚ÍAƒtƒF[ƒhƒCƒ“
            _uiSoundFadeCoroutine = StartCoroutine(FadeInUISound(volume, fadeInDuration));
        }

        return true;
    }

    /// <summary>
    /// ƒ{ƒ^ƒ“‚Ìƒƒbƒ`‰¹‚È‚Ç‚ðÄ¶‚·‚é
    /// </summary>
    /// <param name="audioClip">UI‰¹º</param>
    /// <param name="volume">ƒ{ƒŠƒ…[ƒ€</param>
    public bool PlayOneShotUISound(AudioClip audioClip, float volume = 1.0f)
    {
        if (volume <= 0f)
        {
            return false;
        }

        // ’P”­‰¹Äƒ‹[ƒv¶¬‚³‚¹‚È‚¢A—¬‚³‚¹‚é‚Æ‚«‚àŽ~‚Ü‚ç‚¹‚È‚¢‚½‚ßAƒtƒF[ƒhƒCƒ“‚à‚³‚¹‚È‚¢
        _uiOneShotAudioSource.PlayOneShot(audioClip, volume);


        return true;
    }

    /// <summary>
    /// ƒ{ƒ^ƒ“‚Ìƒƒbƒ`‰¹‚È‚Ç‚ðÄ¶‚·‚é
    /// </summary>
    /// <param name="audioClip">UI‰¹º</param>
    /// <param name="volume">ƒ{ƒŠƒ…[ƒ€</param>
    public bool PlayOneShotAudioCheckSound(AudioClip audioClip, float volume = 1.0f)
    {
        if (volume <= 0f)
        {
            return false;
        }

        // ’P”­‰¹Äƒ‹[ƒv¶¬‚³‚¹‚È‚¢A—¬‚³‚¹‚é‚Æ‚«‚àŽ~‚Ü‚ç‚¹‚È‚¢‚½‚ßAƒtƒF[ƒhƒCƒ“‚à‚³‚¹‚È‚¢
        _audioSettingAudioSource.PlayOneShot(audioClip, volume);


        return true;
    }

    /// <summary>
    /// UI‰¹º‚ð’âŽ~‚·‚é
    /// </summary>
    /// <param name="fadeDuration">UI‰¹º‚Ìƒtƒ@ƒCƒ“‚Ì’·‚³</param>
    public void StopUISound(float fadeDuration = 0f)
    {
        if (_uiSoundFadeCoroutine != null)
        {
            StopCoroutine(_uiSoundFadeCoroutine);
            _uiSoundFadeCoroutine = null;
        }

        if (!_uiAudioSource.isPlaying) return;

        if (fadeDuration > 0f)
        {
            _uiSoundFadeCoroutine = StartCoroutine(FadeOutUISound(0f, fadeDuration));
        }
        else
        {
            _uiAudioSource.Stop();
        }
    }

    /// <summary>
    /// UI‰¹º‚ðƒtƒF[ƒhƒCƒ“‚³‚¹‚é
    /// </summary>
    private IEnumerator FadeInUISound(float volume = 1f, float duration = 1f)
    {
        float elapsedTime = 0f; // Œo‰ßŽžŠÔ

        AudioSource audioSource = _uiAudioSource;

        float startVolume = audioSource.volume; // ƒtƒF[ƒhƒCƒ“‚Ì‰¹—Ê‚ÌŠJŽnŒ³

        // ƒ{ƒŠƒ…[ƒ€‚ð‚¾‚ñ‚¾‚ñ‘‚â‚µ‚Ä‚¢‚­ˆ—
        while (elapsedTime < duration)
        {
            // t‚ÌŠ„‡‚ÅŒ»Ý‚Ì‰¹—Ê‚ð•âŠÔ‚·‚éA‚±‚ê‚ÉŠî‚¿‚¢‚Ät‚Ì’l‚ð•Ï‚¦‚é
            float t = _fadeCurve.Evaluate(Mathf.Clamp01(elapsedTime / duration));

            float currentVolume = Mathf.Lerp(startVolume, volume, t);

            audioSource.volume = currentVolume;

            elapsedTime += Time.unscaledDeltaTime;

            yield return null;
        }

        // ŒãŽnññ
        audioSource.volume = volume;
        _uiSoundFadeCoroutine = null;
    }

    /// <summary>
    /// UI‰¹º‚ðƒtƒF[ƒhƒAƒEƒg‚³‚¹‚é
    /// </summary>
    private IEnumerator FadeOutUISound(float volume = 0f, float duration = 1f)
    {
        float elapsedTime = 0f; // Œo‰ßŽžŠÔ

        AudioSource audioSource = _uiAudioSource;

        float startVolume = audioSource.volume; // ƒtƒF[ƒhƒAƒEƒg‚Ì‰¹—Ê‚ÌŠJŽnŒ³

        // ƒ{ƒŠƒ…[ƒ€‚ð‚¾‚ñ‚¾‚ñ‘‚â‚µ‚Ä‚¢‚­ˆ—
        while (elapsedTime < duration)
        {
            // ŠÔ•âŠÔ‚µ‚½l‚ð0`1‚É‚·‚é
            float t = Mathf.Clamp01(elapsedTime / duration);

            // ƒtƒF[ƒhƒAƒEƒg‚puŽ¸¨0v‚ÌÏŽZ‚ÅŠî‚¿‚¢‚Ä t ‚Ì’l‚ð•Ï‚¦‚é
            t = Mathf.Clamp01(1f - t);

            // t‚ðƒtƒF[ƒhM†‚É’u‚«Š·‚¦‚é
            t = _fadeCurve.Evaluate(t);

            // t‚ÌŠ„‡‚ÅŒ»Ý‚Ì‰¹—Ê‚ð•âŠÔ‚·‚éA‚±‚ê‚ÉŠî‚¿‚¢‚Ät‚Ì’l‚ð•Ï‚¦‚é
            float currentVolume = Mathf.Lerp(volume, startVolume, t);

            // ‰¹—ÊƒZƒbƒg
            audioSource.volume = currentVolume;

            elapsedTime += Time.unscaledDeltaTime;

            yield return null;
        }

        // ŒãŽnññ
        audioSource.volume = volume;
        if (audioSource.volume == 0f)
        {
            audioSource.Stop();
        }
        _uiSoundFadeCoroutine = null;
    }


    #endregion

    #region UI‰¹ŒÊŠÖ˜A

    /// <summary>
    /// ‚Í‚¶‚ß‚é‚ÆŒ¾‚¤ÛA‚È‚Ç‚Ìƒƒbƒ`‰¹‚ðÄ¶‚·‚é
    /// </summary>
    public void PlayStartBtnSound()
    {
        PlayOneShotUISound(_startBtnClickAudioClip);
    }

    /// <summary>
    /// —Z’j‚Ì“ÁŽêƒXƒLƒ‹Žg—p‚ÉÀs‚µ‚½ÛA‚È‚Ç‚Ìƒƒbƒ`‰¹‚ðÄ¶‚·‚é
    /// </summary>
    public void PlaySkillSelectSound()
    {
        PlayOneShotUISound(_skillSelectAudioClip);
    }


    /// <summary>
    /// ‚Í‚¶‚ß‚é‚ÆŒ¾‚¤ÛA‚È‚Ç‚Ìƒƒbƒ`‰¹‚ðÄ¶‚·‚é
    /// </summary>
    public void PlayBtnClickSound()
    {
        PlayOneShotUISound(_btnClickAudioClip);
    }

    // ‰¹—Ê’²®SE‚ÌÄ¶j`k
    public void PlayAudioCheckSound(int mixerIndex, float volume)
    {
        switch (mixerIndex)
        {
            case 2:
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
        PlayOneShotUISound(_btnCancelAudioClip);
    }

    /// <summary>
    /// ”»’èƒ`ƒƒ[ƒWSE‚ÌÄ¶iYŽè“®Š®—¹z)`jj
    /// </summary>
    public void PlayHoldBtnResetSound()
    {
        PlayOneShotUISound(_holdBtnResetAudioClip);
    }

    /// <summary>
    /// ”»’èƒ`ƒƒ[ƒWSE‚ÌÄ¶iY”»’è‚²‚­ˆê•”—ˆ‚ß‚é‚Æ‚«)`j
    /// </summary>
    public void PlayHoldBtnFullSound()
    {
        PlayOneShotUISound(_holdBtnFullAudioClip);
    }

    /// <summary>
    /// ƒ‚[ƒ_ƒ‹‚ðŠJ‚­ÛA‚È‚Ç‚Ìƒƒbƒ`‰¹‚ðÄ¶‚·‚é
    /// </summary>
    public void PlayModalAppearSound()
    {
        PlayOneShotUISound(_modalAppearAudioClip);
    }

    public void PlayNotificationSound()
    {
        PlayOneShotUISound(_notificationAudioClip);
    }

    public void PlayBowDrawSound()
    {
        PlayOneShotUISound(_bowDrawAudioClip);
    }

    public void PlayBowAppearSound()
    {
        PlayUISound(_bowAppearAudioClip, 0);
    }

    public void StopBowAppearSound(float duration = 0.2f)
    {
        StopUISound(duration);
    }

    #endregion

    #region –î—ÍŒÊŠÖ˜Aiarrow, charge, detectionj

    public bool PlayArrowSFX(AudioClip audioClip, float volume = 1.0f)
    {
        if (volume <= 0f)
        {
            return false;
        }

        // ’P”­‰¹Äƒ‹[ƒv¶¬‚³‚¹‚È‚¢A—¬‚³‚¹‚é‚Æ‚«‚àŽ~‚Ü‚ç‚¹‚È‚¢‚½‚ßAƒtƒF[ƒhƒCƒ“‚à‚³‚¹‚È‚¢
        _arrowSFXSource.PlayOneShot(audioClip, volume);

        return true;
    }

    /// <summary>
    /// –î‚ð”­ŽËiLv0j
    /// </summary>
    public void PlayShotSound(int playerLv, int skillNum, float volume = 1.0f)
    {
        AudioClip clip = playerLv switch
        {
            0 => _shotLv0AudioClip,
            1 => _shotLv1AudioClips[skillNum],
            2 => _shotLv2AudioClips[skillNum],
            _ => throw new ArgumentOutOfRangeException()
        };

        PlayArrowSFX(clip, volume);
    }

    public void PlayShortLightningSound(int playerLv, float delay = 0f, float volume = 1.0f)
    {
        AudioClip clip = playerLv switch
        {
            0 => _shortReleaseShortLightningAudioClip,
            1 => _shortReleaseShortLightningAudioClip,
            2 => _shortLightningAudioClip,
            _ => throw new ArgumentOutOfRangeException()
        };

        if (delay > 0f)
        {
            StartCoroutine(DelayCoroutine(delay, () =>
            {
                PlayArrowSFX(clip, volume);
            }));
        }
        else
        {
            PlayArrowSFX(clip, volume);
        }
    }

    public void PlayMiddleLightningSound(int playerLv, float delay = 0f, float volume = 1.0f)
    {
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
            StartCoroutine(DelayCoroutine(delay, () =>
            {
                PlayArrowSFX(clip, volume);
            }));
        }
        else
        {
            PlayArrowSFX(clip, volume);
        }
    }

    /// <summary>
    /// –“dî•ñ‚ÌR‚Ì“_–ÅSEiLv0j
    /// </summary>
    public void PlayLightningStrikeSound(int playerLv)
    {
        AudioClip clip = _lightningStrikeAudioClips[playerLv];

        PlayArrowSFX(clip);
    }

    public void PlayArrowHitGroundSound(int playerLv)
    {
        AudioClip clip = _arrowHitAudioClips[playerLv];

        PlayArrowSFX(clip);
    }

    public void PlayArrowHitEnemySound(int soundIndex)
    {
        AudioClip clip = soundIndex switch
        {
            0 => _hitEnemyAudioClip,
            1 => _criticalHitEnemyAudioClip,
            _ => throw new ArgumentOutOfRangeException()
        };

        PlayArrowSFX(clip);
    }

    /// <summary>
    /// –î‚Ì”ò‚ñ‚Å‚¢‚é‰¹‚ðÄ¶
    /// </summary>
    public void PlayFlyingSound(int playerLv, int skillNum, float volume = 1.0f)
    {
        // Œ»Ý‚·‚éƒV[ƒP[ƒgƒŒƒxƒ‹‚É‚æ‚Á‚Ä—¬‚·‰¹‚ð•ÏX‚·‚é
        AudioClip clip = playerLv switch
        {
            0 => _flyingLv0AudioClip,
            1 => _flyingLv1AudioClips[skillNum],
            2 => _flyingLv2AudioClips[skillNum],
            _ => throw new ArgumentOutOfRangeException()
        };

        float fadeInDuration = 0.4f;
        float fadeOutDuration = 1f;

        PlaySound(clip, fadeInDuration, fadeOutDuration, volume, true, true);
    }

    /// <summary>
    /// –î‚ð\‚¦‚é‰¹‚ðÄ¶
    /// </summary>
    public void PlayDrawChargeSound(int playerLv, float volume = 1.0f)
    {
        AudioClip clip = playerLv switch
        {
            0 => _drawChargeLv0AudioClip,
            1 => _drawChargeLv1AudioClip,
            2 => _drawChargeLv2AudioClip,
            _ => throw new ArgumentOutOfRangeException()
        };
        float fadeInDuration = 0.4f;

        // ‰¹‚ÌƒtƒF[ƒhƒAƒEƒg’·‚³‚ðƒŒƒxƒ‹‚²‚Æ‚É•ÏŽw‚·‚é
        float fadeOutDuration = playerLv == 0 ? 5 : fadeInDuration;

        PlaySound(clip, fadeInDuration, fadeOutDuration, volume, true, true);
    }

    /// <summary>
    /// –The¨’†é‚Ì‰¹‚ðÄ¶
    /// </summary>
    public void PlayDrawCancelSound(float volume = 1.0f)
    {
        float fadeOutDuration = 0.4f;
        int fadeInDuration = 0;

        PlaySound(_drawCancelAudioClip, fadeInDuration, fadeOutDuration, volume);
    }

    /// <summary>
    /// –ÚÝˆ÷“Ç‚Ì‰¹‚ðÄ¶
    /// </summary>
    public void PlayDetectionSound(float volume = 1.0f)
    {
        _soundAudioSources[1 - _currentSoundIndex].PlayOneShot(_drawCancelAudioClip, volume);

        float fadeOutDuration = 0.4f;
        int fadeInDuration = 0;

        PlaySound(_onDetectionAudioClip, fadeInDuration, fadeOutDuration, volume);

        StopBowAppearSound();
    }

    /// <summary>
    /// “G‚¢‚½É‚É‚«‚çê‚ð‹N‚±‚·‰¹‚ðÄ¶
    /// </summary>
    public void PlayEnemyExplosionSound(float delay, float volume = 1.0f)
    {
        AudioClip clip = _enemyExplosionAudioClip;
        float fadeOutDuration = 0.4f;
        int fadeInDuration = 0;

        if (delay > 0f)
        {
            _enemyExplosionCoroutine = StartCoroutine(DelayCoroutine(delay, () =>
            {
                PlaySound(clip, fadeInDuration, fadeOutDuration, volume);
            }));
        }
        else
        {
            PlaySound(clip, fadeInDuration, fadeOutDuration, volume);
        }
    }

    #endregion

    #region SE‰¹ŒÊŠÖ˜A

    /// <summary>
    /// AudioClipÅÄ¶â~‚ðŠÇ—‚·‚éŠÖ”
    /// </summary>
    public bool PlaySound(AudioClip audioClip, float fadeInDuration, float fadeOutDuration, float volume = 1.0f, bool enableLoop = false, bool enableRandom = false)
    {
        if (volume <= 0f)
        {
            return false;
        }

        // Œ»Ý—¬‚µ‚Ä‚¢‚éSE‚ÌAudioSource‚Ì”Ô†‚ð‹t“]
        if (_soundAudioSources[_currentSoundIndex].isPlaying)
        {
            StopSound(_currentSoundIndex, fadeOutDuration);
            _currentSoundIndex = 1 - _currentSoundIndex;
        }
        else
        {
            _currentSoundIndex = 0;
        }

        if (_soundFadeCoroutines[_currentSoundIndex] != null)
        {
            StopCoroutine(_soundFadeCoroutines[_currentSoundIndex]);
            _soundFadeCoroutines[_currentSoundIndex] = null;
        }

        _soundAudioSources[_currentSoundIndex].loop = enableLoop;

        // AudioClip‚ðŽw’è
        _soundAudioSources[_currentSoundIndex].clip = audioClip;

        // ƒ‰ƒ“ƒ_ƒ€‚ÉŒø‰Ê‰¹‚ðÄ¶‚·‚é
        if (enableRandom)
        {
            // ‘—M‚³‚ê‚½ƒNƒŠƒbƒv‚Ì’·‚³‚ðŽæ“¾
            int clipLength = _soundAudioSources[_currentSoundIndex].clip.samples;

            // ƒ‰ƒ“ƒ_ƒ€‚É—”‚ðŽæ“¾
            int randomStartOffset = UnityEngine.Random.Range(0, clipLength);

            // —”‚ðÄ¶ŠJŽnˆÊ’u‚ÉÝ’è
            _soundAudioSources[_currentSoundIndex].timeSamples = randomStartOffset;
        }

        // fadeInDuration > 0 ‚Ìê‡‚ÍAƒ{ƒŠƒ…[ƒ€‚ð 0 ‚É‚·‚é
        float volumeValue = fadeInDuration > 0f ? 0f : volume;

        // ‰¹—ÊƒZƒbƒg
        _soundAudioSources[_currentSoundIndex].volume = volumeValue;

        // Ä¶
        _soundAudioSources[_currentSoundIndex].Play();

        if (fadeInDuration > 0f)
        {
            // ƒtƒ‰ƒOƒR[ƒ‹ƒo[ƒVƒ‡ƒ“‚ª 0 ˆÈŠO‚Ìê‡‚ÍAƒtƒF[ƒhƒCƒ“
            _soundFadeCoroutines[_currentSoundIndex] = StartCoroutine(FadeInSound(_currentSoundIndex, volume, fadeInDuration));
        }

        return true;
    }

    /// <summary>
    /// SE‰¹‚ð’âŽ~‚·‚é
    /// </summary>
    private void StopSound(int sourceIndex,
        float duration = 0.5f)
    {
        // ƒR[ƒ‹ƒo[ƒVƒ‡ƒ“‚ÌŽw’è‚ª ‚È‚¢ ê‡‚É‚ÍA‘—M‚³‚ê‚½AudioClip‚ÉŠ„‚è“–‚Ä‚ç‚ê‚é‚·‚×‚Ä‚ÌƒR[ƒ‹ƒo[ƒVƒ‡ƒ“‚ðÄ¶‚·‚é
        if (_soundFadeCoroutines[sourceIndex] != null)
        {
            StopCoroutine(_soundFadeCoroutines[sourceIndex]);
            _soundFadeCoroutines[sourceIndex] = null;
        }

        if (!_soundAudioSources[sourceIndex].isPlaying) return;

        if (duration > 0f)
        {
            _soundFadeCoroutines[sourceIndex] = StartCoroutine(FadeOutSound(sourceIndex, 0f, duration));
        }
        else
        {
            _soundAudioSources[sourceIndex].Stop();
        }
    }

    /// <summary>
    /// ‘S‚Ä‚ÌŒø‰Ê‰¹‚ð’âŽ~‚·‚é
    /// </summary>
    /// <param name="duration">ƒtƒ@ƒCƒ“‚Ì’·‚³</param>
    public void StopAllSound(float duration = 0.5f)
    {
        for (int i = 0; i < _soundAudioSources.Length; i++)
        {
            if (_soundFadeCoroutines[i] != null)
            {
                StopCoroutine(_soundFadeCoroutines[i]);
                _soundFadeCoroutines[i] = null;
            }

            if (duration > 0f)
            {
                if (_soundAudioSources[i].isPlaying)
                {
                    _soundFadeCoroutines[i] = StartCoroutine(FadeOutSound(i, 0f, duration));
                }
            }
            else
            {
                _soundAudioSources[i].Stop();
            }
        }
    }

    /// <summary>
    /// SE‰¹‚ðƒtƒF[ƒhƒCƒ“‚³‚¹‚é
    /// </summary>
    /// <param name="sourceIndex">ControlingCoroutine‚ÌŽw’è(0`2)</param>
    /// <param name="volume">‰¹—Ê</param>
    /// <param name="duration">ƒtƒF[ƒhŠÔ(sec.)</param>
    private IEnumerator FadeInSound(int sourceIndex, float volume = 1f, float duration = 1f)
    {
        float elapsedTime = 0f; // Œo‰ßŽžŠÔ

        // ÄŽæ“¾
        AudioSource audioSource = _soundAudioSources[sourceIndex];

        float startVolume = audioSource.volume; // ƒtƒF[ƒhƒCƒ“‚Ì‰¹—Ê‚ÌŠJŽnŒ³

        // ƒ{ƒŠƒ…[ƒ€‚ð‚¾‚ñ‚¾‚ñ‘‚â‚µ‚Ä‚¢‚­ˆ—
        while (elapsedTime < duration)
        {
            // t‚ÌŠ„‡‚ÅŒ»Ý‚Ì‰¹—Ê‚ð•âŠÔ‚·‚éA‚±‚ê‚ÉŠî‚¿‚¢‚Ät‚Ì’l‚ð•Ï‚¦‚é
            float t = _fadeCurve.Evaluate(Mathf.Clamp01(elapsedTime / duration));
            float currentVolume = Mathf.Lerp(startVolume, volume, t);

            // ‰¹—ÊƒZƒbƒg
            audioSource.volume = currentVolume;

            elapsedTime += Time.unscaledDeltaTime;

            yield return null;
        }

        // ŒãŽnññ
        audioSource.volume = volume;
        _soundFadeCoroutines[sourceIndex] = null;
    }

    /// <summary>
    /// Œø‰Ê‰¹‚ðƒtƒF[ƒhƒAƒEƒg‚³‚¹‚é
    /// </summary>
    /// <param name="sourceIndex">ControlingCoroutine‚ÌŽw’è(0`2)</param>
    /// <param name="duration">ƒtƒF[ƒhŠÔ(sec.)</param>
    private IEnumerator FadeOutSound(int sourceIndex, float volume = 0f, float duration = 1f)
    {
        float elapsedTime = 0f; // Œo‰ßŽžŠÔ

        // ÄŽæ“¾
        AudioSource audioSource = _soundAudioSources[sourceIndex];

        float startVolume = audioSource.volume; // ƒtƒF[ƒhƒAƒEƒg‚Ì‰¹—Ê‚ÌŠJŽnŒ³

        // ƒ{ƒŠƒ…[ƒ€‚ð‚¾‚ñ‚¾‚ñ‘‚â‚µ‚Ä‚¢‚­ˆ—
        while (elapsedTime < duration)
        {
            // ŠÔ•âŠÔ‚µ‚½l‚ð0`1‚É‚·‚é
            float t = Mathf.Clamp01(elapsedTime / duration);

            // ƒtƒF[ƒhƒAƒEƒg‚puŽ¸¨0v‚ÌÏŽZ‚ÅŠî‚¿‚¢‚Ä t ‚Ì’l‚ð•Ï‚¦‚é
            t = Mathf.Clamp01(1f - t);

            // t‚ðƒtƒF[ƒhM†‚É’u‚«Š·‚¦‚é
            t = _fadeCurve.Evaluate(t);

            // t‚ÌŠ„‡‚ÅŒ»Ý‚Ì‰¹—Ê‚ð•âŠÔ‚·‚éA‚±‚ê‚ÉŠî‚¿‚¢‚Ät‚Ì’l‚ð•Ï‚¦‚é
            float currentVolume = Mathf.Lerp(volume, startVolume, t);

            // ‰¹—ÊƒZƒbƒg
            audioSource.volume = currentVolume;

            elapsedTime += Time.unscaledDeltaTime;

            yield return null;
        }

        // ŒãŽnññ
        audioSource.volume = volume;
        if (audioSource.volume == 0f)
        {
            audioSource.Stop();
        }
        _soundFadeCoroutines[sourceIndex] = null;
    }

    /// <summary>
    /// Œ»Ý‚Ì—¬‚µ‚Ä‚¢‚éŒø‰Ê‰¹‚ðƒtƒF[ƒhƒCƒ“‚³‚¹‚é
    /// </summary>
    /// <param name="volume">‰¹—Ê</param>
    /// <param name="duration">ƒtƒF[ƒhŠÔ</param>
    public bool FadeInCurrentSound(float volume = 1f, float duration = 1f)
    {
        if (_soundAudioSources[_currentSoundIndex].clip == null) return false;

        if (_soundFadeCoroutines[_currentSoundIndex] != null)
        {
            StopCoroutine(_soundFadeCoroutines[_currentSoundIndex]);
            _soundFadeCoroutines[_currentSoundIndex] = null;
        }

        if (duration > 0f)
        {
            if (!_soundAudioSources[_currentSoundIndex].isPlaying) _soundAudioSources[_currentSoundIndex].Play();
            _soundFadeCoroutines[_currentSoundIndex] = StartCoroutine(FadeInSound(_currentSoundIndex, volume, duration));
        }
        else
        {
            _soundAudioSources[_currentSoundIndex].volume = volume;
            _soundAudioSources[_currentSoundIndex].Play();
        }

        return true;
    }

    /// <summary>
    /// Œ»Ý‚Ì—¬‚µ‚Ä‚¢‚éŒø‰Ê‰¹‚ðƒtƒF[ƒhƒAƒEƒg‚³‚¹‚é
    /// </summary>
    /// <param name="volume">‰¹—Ê</param>
    /// <param name="duration">ƒtƒF[ƒhŠÔ</param>
    public bool FadeOutCurrentSound(float volume = 0f, float duration = 1f)
    {
        if (_soundAudioSources[_currentSoundIndex].clip == null) return false;

        if (_soundFadeCoroutines[_currentSoundIndex] != null)
        {
            StopCoroutine(_soundFadeCoroutines[_currentSoundIndex]);
            _soundFadeCoroutines[_currentSoundIndex] = null;
        }

        if (duration > 0f)
        {
            _soundFadeCoroutines[_currentSoundIndex] = StartCoroutine(FadeOutSound(_currentSoundIndex, volume, duration));
        }
        else
        {
            _soundAudioSources[_currentSoundIndex].volume = volume;
            if (volume == 0f) _soundAudioSources[_currentSoundIndex].Stop();
        }

        return true;
    }

    #endregion

    #region ãƒŽ¹Šg–‡

    /// <summary>
    /// AudioMixer‚ÌExposedParameterNameŽw’è‚Å‰¹—Ê‚ð•Ï‚¦‚éB
    /// </summary>
    public void SetMixerVolume(int index, float volume, float duration = 0f)
    {
        if (_mixerVolumeCoroutines[index] != null) return;

        volume = Mathf.Clamp01(volume);

        if (duration > 0f)
        {
            _mixerVolumeCoroutines[index] = StartCoroutine(SetMixerVolumeCoroutine(index, volume, duration));
        }
        else
        {
            const float dbMin = -80f;

            float dbValue = dbMin;

            if (volume > 0f)
            {
                dbValue = 20f * Mathf.Log10(volume);

                dbValue = Mathf.Max(dbValue, dbMin);
            }

            string exposedParameterName = index switch
            {
                0 => "MasterFader",
                1 => "BGMFader",
                2 => "SFXFader",
                3 => "UIFader",
                _ => throw new ArgumentOutOfRangeException()
            };

            _audioMixer.SetFloat(exposedParameterName, dbValue);
        }
    }

    /// <summary>
    /// AudioMixer‚Ì‰¹—Ê•ÏX‚ðÅŽn‚©‚çƒtƒF[ƒhƒCƒ“‚³‚¹‚é
    /// </summary>
    private IEnumerator SetMixerVolumeCoroutine(int index, float targetVolume, float duration)
    {
        string exposedParameterName = index switch
        {
            0 => "MasterFader",
            1 => "BGMFader",
            2 => "SFXFader",
            3 => "UIFader",
            _ => throw new ArgumentOutOfRangeException()
        };

        float elapsedTime = 0f;

        const float dbMin = -80f;

        // Œ»ÝŽæ“¾‚µ‚Ä‚¢‚é‚à‚Ì‚ª dB ‚Ì¯à•ÏŠ·‚³‚ê‚Ä‚¢‚é
        _audioMixer.GetFloat(exposedParameterName, out float startDb);

        // Œ»Ý‚Ì‰¹—Ê‚ðŠî‚É‚·‚é
        float startVolume = Mathf.Pow(10f, startDb / 20f);

        while (elapsedTime < duration)
        {
            float t = Mathf.Clamp01(elapsedTime / duration);

            float volume = Mathf.Lerp(startVolume, targetVolume, t);

            float dbValue = 20f * Mathf.Log10(volume);
            dbValue = Mathf.Max(dbValue, dbMin);

            _audioMixer.SetFloat(exposedParameterName, dbValue);

            elapsedTime += Time.deltaTime;

            yield return null;
        }

        float finalDb = 20f * Mathf.Log10(targetVolume);
        finalDb = Mathf.Max(finalDb, dbMin);

        _audioMixer.SetFloat(exposedParameterName, finalDb);

        _mixerVolumeCoroutines[index] = null;
    }

    #endregion

    #region ƒV[ƒ“‘JˆÚ‚É‚æ‚éBGMØ‚è‘Ö‚¦

    public void ResetAtBattlePhaseStart(SceneController.GamePhase fromPhase)
    {
        // ReportPhaseŽž
        if (_enemyExplosionCoroutine != null)
        {
            StopCoroutine(_enemyExplosionCoroutine);
            _enemyExplosionCoroutine = null;
        }

        // Result‚Ì¡”²”»’èã‚Ì‰ñ‚¯
        if (_resultDelayCoroutine != null)
        {
            StopCoroutine(_resultDelayCoroutine);
            _resultDelayCoroutine = null;
        }

        if (_swirlBGMDelayCoroutine != null)
        {
            StopCoroutine(_swirlBGMDelayCoroutine);
            _swirlBGMDelayCoroutine = null;
        }

        if (_prologueBattleBGMDelayCoroutine != null)
        {
            StopCoroutine(_prologueBattleBGMDelayCoroutine);
            _prologueBattleBGMDelayCoroutine = null;
        }

        // –”²’uí“¬”wŒiBGM‚ð—¬‚µ‘±‚¯‚é
        if (fromPhase == SceneController.GamePhase.Prologue && _hasPlayedBattleBGMInPrologue)
        {
            return;
        }

        // Result‚Ì‰¹‚Æ‚©‚ð¡”²”»’èã‚É—¬‚·‚à’ì‚¦‚ÄŒÂX‚ÉÄ¶‚·‚é‚½‚ß
        // ŒøŽv‚¢‚Â‚¢‚½
        StopAllSound(0.4f);
        StopAllBGM(0.4f);

        StartCoroutine(DelayCoroutine(0.4f, () =>
        {
            PlayBattleBGM(0f, 1f);
        }));
    }

    private IEnumerator DelayCoroutine(float delaySeconds, Action act)
    {
        yield return new WaitForSeconds(delaySeconds);

        act?.Invoke();
    }
    #endregion
}
