// Stand-in of UnityEngine.AudioSource, AudioClip, AudioListener, AudioRolloffMode and the namespace UnityEngine.Audio (AudioMixer).
// They keep what is set on them and return it when read; no sound is played. A source counts as playing from Play()
// until its clip's length has passed on the game clock (a placeholder clip has length 0), or until Stop() when it loops.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
        public float length { get; private set; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing;
        float startedAt;
        public AudioClip clip { get; set; }
        float vol = 1f;
        // Unity keeps a source's volume between 0 and 1
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }

        float Played => (Time.time - startedAt) * Math.Abs(pitch);
        public bool isPlaying => playing && clip != null && isActiveAndEnabled && (loop || Played < clip.length);
        public float time
        {
            get => !playing || clip == null || clip.length <= 0 ? 0f : loop ? Played % clip.length : Math.Min(Played, clip.length);
            set => startedAt = Time.time - (pitch != 0 ? value / Math.Abs(pitch) : 0f);
        }

        public void Play() { playing = true; startedAt = Time.time; }
        public void Stop() => playing = false;
        // no sound, and nothing to track: the clip is not kept
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        internal AudioMixer() { }
    }
}
