// Stand-in for Unity's audio (AudioSource, AudioListener, AudioClip) and animation (Animator,
// AnimatorStateInfo, StateMachineBehaviour, legacy Animation/AnimationClip/AnimationState).
// Nothing is heard or moved: sources and animators keep their state and timing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A placeholder clip lasts one second unless made with Create.
    public sealed class AudioClip : Object
    {
        [SerializeField] float m_Length = 1f;
        public float length { get { return m_Length; } }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // Only the name and a length of lengthSamples over frequency are kept here; channels
            // and stream are ignored and there is no sample data, whereas Unity's clip also
            // reports its channels, frequency and samples.
            return new AudioClip { name = name, m_Length = (float)lengthSamples / frequency };
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    // Plays (in unscaled time) until Stop, the clip's end unless looping, or the object's disabling.
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] bool m_IgnoreListenerVolume, m_IgnoreListenerPause;
        [SerializeField] AudioVelocityUpdateMode m_VelocityUpdateMode;
        [SerializeField] int m_Priority = 128;
        [SerializeField] float m_DopplerLevel = 1f;
        [SerializeField] float m_MinDistance = 1f;
        [SerializeField] float m_MaxDistance = 500f;
        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_Start;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool ignoreListenerVolume { get { return m_IgnoreListenerVolume; } set { m_IgnoreListenerVolume = value; } }
        public bool ignoreListenerPause { get { return m_IgnoreListenerPause; } set { m_IgnoreListenerPause = value; } }
        public AudioVelocityUpdateMode velocityUpdateMode { get { return m_VelocityUpdateMode; } set { m_VelocityUpdateMode = value; } }
        public int priority { get { return m_Priority; } set { m_Priority = value; } }
        public float dopplerLevel { get { return m_DopplerLevel; } set { m_DopplerLevel = value; } }
        public float minDistance { get { return m_MinDistance; } set { m_MinDistance = value; } }
        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = value; } }
        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Clip == null) return false;
                return m_Loop || (Time.realtimeSinceStartup - m_Start) * Mathf.Abs(m_Pitch) < m_Clip.length;
            }
        }

        public void Play()
        {
            if (!isActiveAndEnabled) return;
            m_Playing = true;
            m_Start = Time.realtimeSinceStartup;
        }
        public void Stop() { m_Playing = false; }
        void OnEnable() { if (m_PlayOnAwake) Play(); }
        void OnDisable() { m_Playing = false; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>
    /// This struct has no members here, while Unity's reports the state's hashes, length and
    /// normalized time, so a behaviour gets nothing from the value it is handed.
    /// </summary>
    public struct AnimatorStateInfo { }

    // States are given by the host (AddState): the first is entered when the animator is enabled;
    // a state with a trigger (or bool parameter) name is entered when it is set; after its length a
    // state goes on to its next one. Behaviours of a state get OnStateEnter/OnStateExit. As in
    // Unity, Play and enabling take effect at the animator's next update (each frame, scaled time).
    public class Animator : Behaviour
    {
        [Serializable]
        public class State
        {
            public string name;
            public float length = 1f;
            public string next;
            public string trigger;
            public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        }

        [SerializeField] float m_Speed = 1f;
        [SerializeField] List<State> m_States = new List<State>();
        [NonSerialized] readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        [NonSerialized] readonly HashSet<string> m_Triggers = new HashSet<string>();
        [NonSerialized] State m_Current, m_Pending;
        [NonSerialized] float m_Time;

        public float speed { get { return m_Speed; } set { m_Speed = value; } }

        public void AddState(string name, float length, string next, string trigger, params StateMachineBehaviour[] behaviours)
        {
            m_States.Add(new State { name = name, length = length, next = next, trigger = trigger, behaviours = new List<StateMachineBehaviour>(behaviours) });
        }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (char ch in name ?? "")
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public void SetBool(string name, bool value) { m_Bools[name] = value; }
        public bool GetBool(string name) { bool b; return m_Bools.TryGetValue(name, out b) && b; }
        public void SetTrigger(string name) { m_Triggers.Add(name); }

        // An unknown state name is taken as a state of its own (no length, no behaviours); an
        // unknown hash restarts the first state.
        public void Play(string stateName)
        {
            // For a name that matches no state, Unity warns that the state could not be found and
            // leaves the animator as it was.
            m_Pending = m_States.Find(x => x.name == stateName) ?? new State { name = stateName, length = 0f };
        }
        public void Play(int stateNameHash)
        {
            m_Pending = m_States.Find(x => StringToHash(x.name) == stateNameHash) ?? (m_States.Count > 0 ? m_States[0] : null);
        }
        /// <summary>
        /// This does nothing here; in Unity it ends the animator's recorder playback mode.
        /// </summary>
        public void StopPlayback() { }

        void Enter(State s)
        {
            State old = m_Current;
            if (old != null)
                foreach (StateMachineBehaviour b in old.behaviours.ToArray())
                    if (b != null) b.OnStateExit(this, new AnimatorStateInfo(), 0);
            m_Current = s;
            m_Time = 0f;
            foreach (StateMachineBehaviour b in s.behaviours.ToArray())
                if (b != null && m_Current == s) b.OnStateEnter(this, new AnimatorStateInfo(), 0);
        }

        void OnEnable()
        {
            m_Current = null;
            if (m_Pending == null && m_States.Count > 0) m_Pending = m_States[0];
        }

        void Update()
        {
            if (m_Current == null && m_Pending == null && m_States.Count > 0) m_Pending = m_States[0];
            if (m_Pending != null) { State p = m_Pending; m_Pending = null; Enter(p); }
            float dt = Time.deltaTime;
            foreach (State s in m_States)
            {
                if (string.IsNullOrEmpty(s.trigger) || s == m_Current) continue;
                if (m_Triggers.Remove(s.trigger) || GetBool(s.trigger)) { Enter(s); return; }
            }
            if (m_Current == null) return;
            m_Time += dt * m_Speed;
            if (!string.IsNullOrEmpty(m_Current.next) && m_Time >= m_Current.length)
            {
                State n = m_States.Find(x => x.name == m_Current.next);
                if (n != null) Enter(n);
            }
        }
    }

    public sealed class AnimationClip : Object
    {
        [SerializeField] float m_Length = 1f;
        public float length { get { return m_Length; } set { m_Length = value; } }
        /// <summary>
        /// This does nothing here; Unity poses the object as the clip stands at that time.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
    }

    public sealed class AnimationState
    {
        public string name;
        public AnimationClip clip;
        /// <summary>
        /// Animation never advances this value here, whereas in Unity a playing state's time runs
        /// on.
        /// </summary>
        public float time { get; set; }
        public float speed { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
    }

    // Legacy animation: plays its clip for the clip's length (scaled time).
    public sealed class Animation : Behaviour
    {
        [SerializeField] AnimationClip m_Clip;
        [SerializeField] bool m_PlayAutomatically = true;
        [NonSerialized] readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_Start;

        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public bool isPlaying { get { return m_Playing && m_Clip != null && Time.time - m_Start < m_Clip.length; } }
        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                if (!m_States.TryGetValue(name, out s) && m_Clip != null && m_Clip.name == name)
                    m_States[name] = s = new AnimationState { name = name, clip = m_Clip, speed = 1f };
                return s;
            }
        }
        public bool Play()
        {
            if (m_Clip == null || !isActiveAndEnabled) return false;
            m_Playing = true;
            m_Start = Time.time;
            return true;
        }
        public void Stop() { m_Playing = false; }
        void OnEnable() { if (m_PlayAutomatically) Play(); }
    }
}
