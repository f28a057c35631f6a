// Stands in for LeanTween (move/scale of a RectTransform over time, isTweening): the tweens are
// advanced each frame by a hidden DontDestroyOnLoad object carrying the LeanTween component.
using System.Collections.Generic;
using UnityEngine;

public class LeanTween : MonoBehaviour
{
    private static LeanTween msDriver;
    private static readonly List<LTDescr> msTweens = new List<LTDescr>();

    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
    {
        return Add(new LTDescr(rectTrans, true, rectTrans.anchoredPosition3D, to, time));
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time)
    {
        return Add(new LTDescr(rectTrans, false, rectTrans.localScale, to, time));
    }

    public static bool isTweening(GameObject gameObject)
    {
        foreach (LTDescr d in msTweens)
            if (d.target != null && d.target.gameObject == gameObject) return true;
        return false;
    }

    private static LTDescr Add(LTDescr tween)
    {
        if (msDriver == null)
        {
            // A fresh driver after the engine was reset: tweens of the old world are dropped.
            msTweens.Clear();
            GameObject go = new GameObject("~LeanTween");
            DontDestroyOnLoad(go);
            msDriver = go.AddComponent<LeanTween>();
        }
        msTweens.Add(tween);
        return tween;
    }

    void Update()
    {
        for (int i = 0; i < msTweens.Count; i++)
        {
            LTDescr d = msTweens[i];
            if (d.target == null || d.Advance(Time.deltaTime))
            {
                msTweens.RemoveAt(i);
                i--;
            }
        }
    }
}

/// <summary>One running tween: its target, what it changes, from, to, duration and time passed.</summary>
public class LTDescr
{
    internal RectTransform target;
    private readonly bool mMove;
    private readonly Vector3 mFrom, mTo;
    private readonly float mTime;
    private float mPassed;

    internal LTDescr(RectTransform target, bool move, Vector3 from, Vector3 to, float time)
    {
        this.target = target;
        mMove = move;
        mFrom = from;
        mTo = to;
        mTime = time;
    }

    /// <summary>Steps the tween (ease out quad); true once it has reached its end.</summary>
    internal bool Advance(float dt)
    {
        mPassed += dt;
        float t = mTime > 0f ? Mathf.Clamp01(mPassed / mTime) : 1f;
        Vector3 v = Vector3.Lerp(mFrom, mTo, t * (2f - t));
        if (mMove)
            target.anchoredPosition3D = v;
        else
            target.localScale = v;
        return t >= 1f;
    }
}
