// Stand-in of UnityEngine.Animation, AnimationState, AnimationClip, Animator and RuntimeAnimatorController.
// They keep what is set on them and return it when read; nothing moves on screen. A played state runs on the game
// clock until its clip's length has passed, so isPlaying ends. Clips come with the scene that the host builds.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        public AnimationClip() { }
        // stand-in: Unity measures the length from the clip's curves; here the scene that builds the clip gives it
        public float length { get; set; }
    }

    // a view of one state of an Animation: the values sit in the Animation
    public sealed class AnimationState
    {
        readonly Animation owner;
        internal AnimationState(Animation owner, string name) { this.owner = owner; this.name = name; }
        Animation.State Data => owner.Get(name);
        public string name { get; }
        public AnimationClip clip => Data.clip;
        public float length => clip.length;
        public float weight { get => Data.weight; set => owner.Set(name, s => { s.weight = value; return s; }); }
        public float time { get => Data.Time; set => owner.Set(name, s => { s.t = value; s.at = Time.time; return s; }); }
        public float normalizedTime { get => length > 0 ? time / length : 0f; set => time = value * length; }
        public bool enabled
        {
            get => Data.Running;
            set => owner.Set(name, s => { if (s.Running == value) return s; s.t = s.Time; s.at = Time.time; s.on = value; return s; });
        }
    }

    public sealed class Animation : Behaviour
    {
        internal struct State
        {
            public string name;
            public AnimationClip clip;
            public float t, at, weight;
            public bool on;
            // a state that reaches the end of its clip stops and goes back to the start (WrapMode.Once)
            bool Ended => on && t + (UnityEngine.Time.time - at) >= clip.length;
            public bool Running => on && !Ended;
            public float Time => Ended ? 0f : on ? t + (UnityEngine.Time.time - at) : t;
        }

        // the array is replaced on every change, never changed in place, because Instantiate copies the field as it is
        State[] states = new State[0];
        internal State Get(string name) => states.First(s => s.name == name);
        internal void Set(string name, System.Func<State, State> change) => states = states.Select(s => s.name == name ? change(s) : s).ToArray();

        public AnimationState this[string name] => states.Any(s => s.name == name) ? new AnimationState(this, name) : null;

        public bool isPlaying => states.Any(s => s.Running);
        public bool Play(string animation)
        {
            if (this[animation] == null) { Debug.Log("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
            states = states.Select(s => { s.on = s.name == animation; s.t = s.on ? 0f : s.Time; s.at = Time.time; return s; }).ToArray();
            return true;
        }
        public void Rewind(string name) { if (this[name] != null) Set(name, s => { s.t = 0f; s.at = Time.time; return s; }); }
        public void Stop() => states = states.Select(s => { s.on = false; s.t = 0f; return s; }).ToArray();
        // poses nothing: there is no model to move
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
        // the table is replaced on every change, never changed in place, because Instantiate copies the field as it is
        Dictionary<int, float> floats = new Dictionary<int, float>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public static int StringToHash(string name)
        {
            unchecked { int h = (int)2166136261; foreach (char c in name) h = (h ^ c) * 16777619; return h; }
        }
        public void SetFloat(int id, float value) => floats = new Dictionary<int, float>(floats) { [id] = value };
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
    }
}
