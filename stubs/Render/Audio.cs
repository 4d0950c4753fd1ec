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
        public double lastOneShotTime;
        double _start = double.NaN; // the moment the clip's position 0 plays
        float _offset;
        List<(AudioClip clip, double end)> _shots = new List<(AudioClip, double)>();

        static double Now => Time.s_unscaled;
        bool ClipPlaying => !double.IsNaN(_start) && clip != null && (loop || (Now - _start) * pitch < clip.length);
        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                _shots.RemoveAll(s => s.end <= Now);
                return ClipPlaying || _shots.Count > 0;
            }
        }
        public float time { set { if (double.IsNaN(_start)) _offset = value; else _start = Now - value / pitch; } }
        public int timeSamples { set => time = value / (float)(clip != null ? clip.frequency : 44100); }

        public void Play() => PlayScheduled(Now);
        public void PlayScheduled(double dspTime) { _start = dspTime - _offset / pitch; _offset = 0; }
        public void Stop() { _start = double.NaN; _offset = 0; _shots.Clear(); }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            lastOneShotClip = clip; lastOneShotTime = Now;
            if (clip != null) _shots.Add((clip, Now + clip.length / pitch));
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _exposed = new Dictionary<string, float>();
        /// <summary>
        /// Any name is stored and true returned here, while Unity returns false for a name that is
        /// not an exposed parameter; GetFloat only knows values set through SetFloat.
        /// </summary>
        public bool SetFloat(string name, float value) { _exposed[name] = value; return true; }
        public bool GetFloat(string name, out float value) => _exposed.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object { }
}
