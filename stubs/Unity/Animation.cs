// Stand-in for the Unity engine's animation (Animator, states, animation events, particles): only what the scripts use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class StateMachineBehaviour
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct AnimatorStateInfo
    {
        readonly string _name;
        internal AnimatorStateInfo(string name) { _name = name; }
        public override string ToString() => $"AnimatorStateInfo({_name})";
    }

    public class Animator : Behaviour
    {
        class State
        {
            public string name; public float length; public StateMachineBehaviour[] behaviours;
            public List<(float time, string method, int? arg)> events = new List<(float, string, int?)>();
        }

        readonly Dictionary<string, object> _params = new Dictionary<string, object>();
        readonly List<State> _states = new List<State>();
        State _state;
        float _time;
        readonly HashSet<int> _fired = new HashSet<int>();

        internal string currentState => _state?.name;

        public void SetInteger(string name, int value) => _params[name] = value;
        public int GetInteger(string name) => _params.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => _params[name] = value;
        public float GetFloat(string name) => _params.TryGetValue(name, out var v) && v is float f ? f : 0;
        public void SetBool(string name, bool value) => _params[name] = value;
        public bool GetBool(string name) => _params.TryGetValue(name, out var v) && v is bool b && b;

        // FNV-1a over the UTF-16 code units: stable across runs.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) { h ^= c; h *= 16777619; }
            return (int)h;
        }

        /// <summary>
        /// The layer argument is ignored in this stub, and a state anywhere in the animator
        /// matches; Unity looks only in the given layer.
        /// </summary>
        public bool HasState(int layer, int stateHash) => _states.Any(s => StringToHash(s.name) == stateHash);

        public void Play(string stateName)
        {
            var s = _states.FirstOrDefault(x => x.name == stateName);
            if (s == null) { Debug.Log($"Warning: Animator on {name} has no state '{stateName}'"); return; }
            Enter(s);
        }

        internal void AddState(string name, float length, params StateMachineBehaviour[] behaviours) =>
            _states.Add(new State { name = name, length = length, behaviours = behaviours });

        internal void AddEvent(string state, float time, string method, int? arg = null) =>
            _states.First(s => s.name == state).events.Add((time, method, arg));

        void Enter(State s)
        {
            _state = s; _time = 0; _fired.Clear();
            foreach (var b in s.behaviours) b.OnStateEnter(this, new AnimatorStateInfo(s.name), 0);
        }

        void Update()
        {
            if (_state == null)
            {
                if (_states.Count == 0) return;
                Enter(_states[0]);
            }
            var s = _state;
            // Time stops at the state's length here, with no looping and no transitions, so each
            // event fires at most once per entry; in Unity a looping clip fires its events again
            // on every loop.
            _time = Math.Min(_time + Time.deltaTime, s.length);
            for (int i = 0; i < s.events.Count && _state == s; i++)
                if (s.events[i].time <= _time + 1e-5f && _fired.Add(i)) Fire(s.events[i].method, s.events[i].arg);
        }

        // Like Unity's animation events: call the method on every component of this GameObject that has it.
        void Fire(string method, int? arg)
        {
            foreach (var c in gameObject.GetComponents<Component>())
                if (arg.HasValue) Engine.Call(c, method, arg.Value); else Engine.Call(c, method);
        }
    }

    public class ParticleSystem : Component
    {
        internal bool isPlaying;
        public void Play() => isPlaying = true;
    }
}
