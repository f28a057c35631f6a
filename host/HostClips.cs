// The animation clips of the scene's UI animators with their animation events (clip data, part of
// the scene's assets): Setup gives the Animator its states (the first is the default one); when
// the Animator enters one, each event of that clip is sent to the object's components once its
// time has passed. UI clips run on unscaled time, at the Animator's speed.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class HostClips : MonoBehaviour
{
    /// <summary>
    /// The events: "State:time:Method" or "State:time:Method:argument".
    /// </summary>
    public string[] clips = new string[0];

    float mTime;
    readonly List<string[]> mPending = new List<string[]>();

    /// <summary>
    /// Tells this object's clips that the Animator entered a state.
    /// </summary>
    public class Enter : StateMachineBehaviour
    {
        public string state;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            HostClips c = animator.GetComponent<HostClips>();
            if (c != null)
            {
                c.Begin(state);
            }
        }
    }

    public static HostClips Setup(GameObject go, params string[] clips)
    {
        Animator animator = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
        List<string> states = new List<string>();
        foreach (string clip in clips)
        {
            string state = clip.Split(':')[0];
            if (!states.Contains(state))
            {
                states.Add(state);
                Enter enter = new Enter();
                enter.state = state;
                animator.AddState(state, 1f, null, null, enter);
            }
        }
        HostClips c = go.AddComponent<HostClips>();
        c.clips = clips;
        return c;
    }

    void Begin(string state)
    {
        mTime = 0f;
        mPending.Clear();
        foreach (string clip in clips)
        {
            string[] parts = clip.Split(':');
            if (parts[0] == state)
            {
                mPending.Add(parts);
            }
        }
    }

    void Update()
    {
        Animator animator = GetComponent<Animator>();
        mTime += Time.unscaledDeltaTime * (animator != null ? animator.speed : 1f);
        while (mPending.Count > 0 && float.Parse(mPending[0][1], CultureInfo.InvariantCulture) <= mTime)
        {
            string[] e = mPending[0];
            mPending.RemoveAt(0);
            if (e.Length > 3)
            {
                SendMessage(e[2], e[3], SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                SendMessage(e[2], SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
