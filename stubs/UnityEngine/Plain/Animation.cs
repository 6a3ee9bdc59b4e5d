// Stand-in of UnityEngine.Animation, AnimationState, AnimationClip, WrapMode, Animator and RuntimeAnimatorController.
// They keep what is set on them and return it when read; nothing is animated on screen. A played state runs on the
// game clock until its clip's length has passed, so isPlaying ends. Clips come with the scene (the host builds them).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    public sealed class AnimationClip : Object
    {
        public AnimationClip() { }
        // stand-in: Unity measures the length from the clip's curves; here the scene that builds the clip sets it
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
    }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }
        float t, at, w = 1f;
        bool on;
        public AnimationClip clip { get; }
        public string name { get; set; }
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float length => clip.length;
        bool Loops => wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.Default && clip.wrapMode == WrapMode.Loop;
        public float time
        {
            get => on ? t + (Time.time - at) * speed : t;
            set { t = value; at = Time.time; }
        }
        public float normalizedTime { get => length > 0 ? time / length : 0f; set => time = value * length; }
        public float weight { get => w; set => w = value; }
        public bool enabled
        {
            get => on;
            set { if (on == value) return; t = time; at = Time.time; on = value; }
        }
        internal bool Running => on && (Loops || (speed >= 0 ? time < length : time > 0));
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);
        public void AddClip(AnimationClip clip, string newName) { RemoveClip(newName); states.Add(new AnimationState(clip, newName)); }
        public void RemoveClip(string clipName) => states.RemoveAll(s => s.name == clipName);
        public int GetClipCount() => states.Count;
        public IEnumerator GetEnumerator() => states.ToArray().GetEnumerator();

        public bool isPlaying => states.Any(s => s.Running);
        public bool IsPlaying(string name) => this[name]?.Running == true;
        public bool Play() => clip != null && Play(clip.name);
        public bool Play(string animation)
        {
            var s = this[animation];
            if (s == null) { Debug.Log("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
            foreach (var o in states) if (o != s) o.enabled = false;
            s.enabled = true;
            s.time = s.speed >= 0 ? 0f : s.length;
            return true;
        }
        public void Rewind() { foreach (var s in states) s.time = 0f; }
        public void Rewind(string name) { var s = this[name]; if (s != null) s.time = 0f; }
        public void Stop() { foreach (var s in states) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { var s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        // poses nothing: there is no skeleton to move
        public void Sample() { }
    }

    public class RuntimeAnimatorController : Object
    {
        // stand-in: in Unity the controller is an asset; here the scene that builds it gives its clips
        public RuntimeAnimatorController() { }
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            unchecked { int h = (int)2166136261; foreach (char c in name) h = (h ^ c) * 16777619; return h; }
        }
        public void SetFloat(int id, float value) => floats[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public void SetInteger(int id, int value) => ints[id] = value;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public int GetInteger(string name) => ints.TryGetValue(StringToHash(name), out var v) ? v : 0;
        public void SetBool(int id, bool value) => bools[id] = value;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public bool GetBool(string name) => bools.TryGetValue(StringToHash(name), out var v) && v;
    }
}
