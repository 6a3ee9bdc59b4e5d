// Stand-in of UnityEngine.AudioSource, AudioClip, AudioListener, AudioRolloffMode and UnityEngine.Audio (AudioMixer, AudioMixerGroup).
// They keep what is set on them and return it when read; no sound is played. A source counts as playing from Play()
// until its clip's length has passed (a placeholder clip has length 0), or until Stop() for a looping one.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing, paused;
        float startedAt, pausedAt;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        float Clock => ignoreListenerPause ? Time.unscaledTime : Time.time;
        float Played => (paused ? pausedAt : Clock) - startedAt;
        public bool isPlaying
        {
            get
            {
                if (!playing || paused || clip == null || !isActiveAndEnabled) return false;
                if (loop) return true;
                float p = Math.Abs(pitch);
                return p > 0 && Played * p < clip.length;
            }
        }
        public float time
        {
            get => !playing || clip == null || clip.length <= 0 ? 0f : loop ? Played * Math.Abs(pitch) % clip.length : Math.Min(Played * Math.Abs(pitch), clip.length);
            set => startedAt = Clock - (Math.Abs(pitch) > 0 ? value / Math.Abs(pitch) : 0f);
        }

        public void Play() { playing = true; paused = false; startedAt = Clock; }
        public void Play(ulong delay) => Play();
        public void Stop() { playing = false; paused = false; }
        public void Pause() { if (playing && !paused) { paused = true; pausedAt = Clock; } }
        public void UnPause() { if (paused) { paused = false; startedAt += Clock - pausedAt; } }
        // a one-shot is not tracked by isPlaying, as in Unity
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        internal AudioMixer() { }
        readonly System.Collections.Generic.Dictionary<string, float> parameters = new System.Collections.Generic.Dictionary<string, float>();
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
        public AudioMixer audioMixer { get; internal set; }
    }
}
