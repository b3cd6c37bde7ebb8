// Part of the stand-in for the Unity engine: Animator and legacy Animation as plain state holders (no clips are played);
// an Animator follows its controller's transitions between states.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // A controller asset (a Resources .asset file of this type) holds its state machine: the state it starts in and
    // the transitions, tried in order once a frame.
    public class RuntimeAnimatorController : Object
    {
        public string defaultState;
        public List<AnimatorTransition> transitions = new List<AnimatorTransition>();
    }

    // From a state (none: from any state) to another when each condition holds: a parameter set, or "!name" unset;
    // a trigger that a transition takes is used up.
    public class AnimatorTransition
    {
        public string from;
        public string to;
        public string[] conditions = new string[0];
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public AnimatorOverrideController() { }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClipPair[] clips { get; set; } = new AnimationClipPair[0];

        readonly System.Collections.Generic.Dictionary<string, AnimationClip> overrides = new System.Collections.Generic.Dictionary<string, AnimationClip>();

        // The clip that plays in place of the controller's clip of that name (null: the original).
        public AnimationClip this[string name]
        {
            get { AnimationClip c; return overrides.TryGetValue(name, out c) ? c : null; }
            set { overrides[name] = value; }
        }
    }

    public class AnimationClipPair { }

    public struct AnimatorStateInfo
    {
        internal int hash;
        internal float time;

        public int nameHash => hash;
        public float normalizedTime => time;
        public float length => 1f;

        public bool IsName(string name) => hash != 0 && Animator.StringToHash(name) == hash;
        public bool IsTag(string tag) => false;
    }

    public struct AnimatorTransitionInfo
    {
        public bool IsUserName(string name) => false;
    }

    // Keeps the parameters and the state last played; a state's normalized time runs with game time (one second long).
    public class Animator : Behaviour
    {
        static readonly List<Animator> all = new List<Animator>();
        readonly HashSet<string> triggers = new HashSet<string>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        int stateHash;
        double stateStart;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public int layerCount => 1;
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;

        public Animator() => all.Add(this);

        public void SetTrigger(string name) { bools[name] = true; triggers.Add(name); }
        public void ResetTrigger(string name) { bools[name] = false; triggers.Remove(name); }
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var b) && b;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0f;
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            stateHash = stateNameHash;
            stateStart = Time.timeD - normalizedTime;
        }

        public void CrossFade(string stateName, float transitionDuration) => Play(stateName, 0);
        public void CrossFade(string stateName, float transitionDuration, int layer) => Play(stateName, layer);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { hash = stateHash, time = stateHash == 0 ? 0f : (float)(Time.timeD - stateStart) * speed };
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;

        // The engine's animation step: each active animator with a controller takes its first transition that holds.
        internal static void Step()
        {
            all.RemoveAll(a => a.destroyed);
            foreach (var a in all.ToArray())
            {
                var c = a.runtimeAnimatorController;
                if (c == null || !a.isEnabled || a.gameObject == null || !a.gameObject.live) continue;
                if (a.stateHash == 0 && !string.IsNullOrEmpty(c.defaultState)) a.Play(c.defaultState, 0);
                foreach (var t in c.transitions)
                {
                    if (!string.IsNullOrEmpty(t.from) && StringToHash(t.from) != a.stateHash) continue;
                    if (!t.conditions.All(n => n.StartsWith("!") ? !a.GetBool(n.Substring(1)) : a.GetBool(n))) continue;
                    foreach (var n in t.conditions) if (a.triggers.Remove(n)) a.bools[n] = false;
                    a.Play(t.to, 0);
                    break;
                }
            }
        }

        internal static void Reset() => all.Clear();

        // A stable id for a name (FNV-1a).
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "") h = (h ^ c) * 16777619;
            return (int)h;
        }
    }

    public sealed class AnimationEvent
    {
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
    }

    public class Motion : Object { }

    public sealed class AnimationClip : Motion
    {
        public float length => 0f;
    }

    public class TrackedReference
    {
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
    }

    public sealed class AnimationState : TrackedReference
    {
        internal string name;

        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1f;
        public float length => 0f;
    }

    // Legacy animation: remembers the states asked for and the one playing; clips hold no frames, so none lasts.
    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        string playing;

        public AnimationClip clip { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                var s = states.Find(x => x.name == name);
                if (s == null) states.Add(s = new AnimationState { name = name });
                return s;
            }
        }

        public bool Play() => clip != null && Play(clip.name);

        public bool Play(string animation)
        {
            var s = this[animation];
            s.time = 0f;
            playing = animation;
            return true;
        }

        public void Stop() => playing = null;
        public bool IsPlaying(string name) => playing == name && this[name].length > 0f;
        public AnimationClip GetClip(string name) => clip != null && clip.name == name ? clip : null;
        public IEnumerator GetEnumerator() => states.ToArray().GetEnumerator();
    }
}
