// Stand-in for Unity's Animator and its assets (not Unity's code): parameter stores and a current state per layer
// whose time runs with scaled game time x speed while the Animator is enabled; a state's length is the length of
// the controller's clip of the same name (1 s if none). There is no state graph: states change through Play.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length = 1f, frameRate = 60f;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
        // The behaviours attached to the controller's states (host-built).
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
    }

    public class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == shortNameHash || h == fullPathHash; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class Animator : Behaviour
    {
        class State { public string name; public float time; public double stamp; }
        readonly Dictionary<int, object> _params = new Dictionary<int, object>();
        readonly Dictionary<int, State> _layers = new Dictionary<int, State>();
        float _speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController;

        // A stable hash (FNV-1a), so names and hashes match across runs.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) { h ^= c; h *= 16777619; }
            return (int)h;
        }

        public float speed { set { foreach (var s in _layers.Values) Advance(s); _speed = value; } }

        void Advance(State s)
        {
            double now = Time.s_time;
            if (isActiveAndEnabled) s.time += (float)((now - s.stamp) * _speed);
            s.stamp = now;
        }
        State Layer(int layer)
        {
            // Layer -1 is taken as layer 0 here; Unity plays the first state of that name found on
            // any layer.
            if (layer < 0) layer = 0;
            if (!_layers.TryGetValue(layer, out var s)) _layers[layer] = s = new State { stamp = Time.s_time };
            Advance(s);
            return s;
        }
        AnimationClip Clip(string state)
        {
            if (runtimeAnimatorController != null && state != null)
                foreach (var c in runtimeAnimatorController.animationClips) if (c != null && c.name == state) return c;
            return null;
        }
        AnimatorStateInfo Info(State s)
        {
            var clip = Clip(s.name);
            float len = clip != null ? clip.length : 1f;
            return new AnimatorStateInfo
            {
                shortNameHash = s.name != null ? StringToHash(s.name) : 0, fullPathHash = s.name != null ? StringToHash("Base Layer." + s.name) : 0,
                length = len, normalizedTime = len > 0 ? s.time / len : 0
            };
        }

        /// <summary>
        /// The state changes at once here, and OnStateExit and OnStateEnter run inside Play; Unity
        /// applies Play at the next Animator update and calls the behaviours there, so state info
        /// read right after Play still shows the old state.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var s = Layer(layer);
            int li = layer < 0 ? 0 : layer;
            bool same = s.name == stateName;
            if (!same && s.name != null) foreach (var b in GetBehaviours<StateMachineBehaviour>()) b.OnStateExit(this, Info(s), li);
            if (!same || !float.IsNegativeInfinity(normalizedTime))
                s.time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * Info(new State { name = stateName }).length;
            s.name = stateName;
            if (!same) foreach (var b in GetBehaviours<StateMachineBehaviour>()) b.OnStateEnter(this, Info(s), li);
        }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            // The transition duration is ignored: the new state starts at once at fixedTimeOffset
            // seconds with no blend, where Unity blends from the old state over that time.
            Play(stateName, layer, 0f);
            Layer(layer).time = fixedTimeOffset;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => Info(Layer(layerIndex));
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clip = Clip(Layer(layerIndex).name);
            return clip != null ? new[] { new AnimatorClipInfo { clip = clip, weight = 1f } } : new AnimatorClipInfo[0];
        }
        protected internal override void OnComponentCloned(Component source)
        {
            foreach (var k in new List<int>(_layers.Keys)) { var s = _layers[k]; _layers[k] = new State { name = s.name, time = s.time, stamp = s.stamp }; }
        }
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            var list = new List<T>();
            if (runtimeAnimatorController != null) foreach (var b in runtimeAnimatorController.behaviours) if (b is T t) list.Add(t);
            return list.ToArray();
        }

        T Get<T>(int id) => _params.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetTrigger(string name) => _params[StringToHash(name)] = true;
        public void ResetTrigger(string name) => _params[StringToHash(name)] = false;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
    }
}
