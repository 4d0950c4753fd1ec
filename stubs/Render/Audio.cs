// Stand-in for Unity's audio (AudioSource, AudioClip, AudioSettings, UnityEngine.Audio mixers; not Unity's code):
// playback state kept against unscaled game time, written from what the game calls. Nothing is heard.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
        public int frequency = 44100;
        public int samples => (int)Math.Round(length * frequency);
        public AudioClip() { }
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public static class AudioSettings
    {
        public static double dspTime => Time.s_unscaled;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, mute, playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;
        // What PlayOneShot played last (host reads these).
        public AudioClip lastOneShotClip;
        public float lastOneShotVolume;
        public double lastOneShotTime;
        double _start = double.NaN, _pausedAt; // _start: the moment the clip's position 0 plays
        float _offset;
        bool _paused;
        List<(AudioClip clip, double end)> _shots = new List<(AudioClip, double)>();

        static double Now => Time.s_unscaled;
        double Elapsed => ((_paused ? _pausedAt : Now) - _start) * pitch;
        bool ClipPlaying => !double.IsNaN(_start) && clip != null && (loop || Elapsed < clip.length);
        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled || _paused) return false;
                _shots.RemoveAll(s => s.end <= Now);
                return ClipPlaying || _shots.Count > 0;
            }
        }
        public float time
        {
            get
            {
                if (double.IsNaN(_start) || clip == null) return _offset;
                double e = Math.Max(0, Elapsed);
                return (float)(loop && clip.length > 0 ? e % clip.length : Math.Min(e, clip.length));
            }
            set { if (double.IsNaN(_start)) _offset = value; else _start = (_paused ? _pausedAt : Now) - value / pitch; }
        }
        public int timeSamples { get => (int)(time * (clip != null ? clip.frequency : 44100)); set => time = value / (float)(clip != null ? clip.frequency : 44100); }

        public void Play() => PlayScheduled(Now);
        public void PlayScheduled(double dspTime) { _start = dspTime - _offset / pitch; _offset = 0; _paused = false; }
        public void Stop() { _start = double.NaN; _offset = 0; _paused = false; _shots.Clear(); }
        public void Pause() { if (!_paused && isPlaying) { _paused = true; _pausedAt = Now; } }
        public void UnPause() { if (_paused) { _start += Now - _pausedAt; _paused = false; } }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            lastOneShotClip = clip; lastOneShotVolume = volumeScale; lastOneShotTime = Now;
            if (clip != null) _shots.Add((clip, Now + clip.length / pitch));
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _exposed = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { _exposed[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _exposed.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }
}
