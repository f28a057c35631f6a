// Stands in for the SplinePath / SplineController / SplineInterpolator scripts: a path of nodes
// (the SplinePath object's children, in order) that a controller moves its object along over
// Duration, through a Catmull-Rom curve of the node positions and a blend of their rotations.
using System.Collections.Generic;
using UnityEngine;

public class SplinePath : MonoBehaviour
{
    /// <summary>The path's nodes: its direct children, in order.</summary>
    internal List<Transform> GetNodes()
    {
        List<Transform> nodes = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
            nodes.Add(transform.GetChild(i));
        return nodes;
    }
}

public class SplineController : MonoBehaviour
{
    public SplinePath path;
    public float Duration = 10f;
    public bool AutoStart = true;
    public bool AutoClose = true;
    public bool HideOnExecute = true;
    public bool ForceAverageVelocity = false;

    void Start()
    {
        if (AutoStart && path != null)
            FollowSpline();
    }

    public void SetPath(SplinePath newPath)
    {
        path = newPath;
    }

    /// <summary>
    /// Starts the move along the path from its first node (its last when reversed). Each segment
    /// gets an equal share of Duration, or a share by its length with ForceAverageVelocity.
    /// </summary>
    public void FollowSpline(bool reversed = false)
    {
        List<Transform> nodes = path.GetNodes();
        if (reversed)
            nodes.Reverse();
        if (AutoClose && nodes.Count > 1)
            nodes.Add(nodes[0]);
        if (HideOnExecute)
            foreach (Renderer r in path.GetComponentsInChildren<Renderer>())
                r.enabled = false;

        int n = nodes.Count;
        Vector3[] points = new Vector3[n];
        Quaternion[] rotations = new Quaternion[n];
        float[] times = new float[n];
        for (int i = 0; i < n; i++)
        {
            points[i] = nodes[i].position;
            rotations[i] = nodes[i].rotation;
        }
        float total = 0f;
        for (int i = 1; i < n; i++)
        {
            total += ForceAverageVelocity ? (points[i] - points[i - 1]).magnitude : 1f;
            times[i] = total;
        }
        for (int i = 1; i < n; i++)
            times[i] = total > 0f ? times[i] / total * Duration : Duration;

        SplineInterpolator interp = GetComponent<SplineInterpolator>();
        if (interp == null)
            interp = gameObject.AddComponent<SplineInterpolator>();
        interp.StartInterpolation(points, rotations, times);
    }
}

public class SplineInterpolator : MonoBehaviour
{
    private Vector3[] mPoints;
    private Quaternion[] mRotations;
    private float[] mTimes;
    private float mTime;
    private bool mRunning;

    internal void StartInterpolation(Vector3[] points, Quaternion[] rotations, float[] times)
    {
        mPoints = points;
        mRotations = rotations;
        mTimes = times;
        mTime = 0f;
        mRunning = points.Length > 0;
        if (mRunning)
            Apply();
    }

    void Update()
    {
        if (!mRunning)
            return;
        mTime += Time.deltaTime;
        Apply();
    }

    /// <summary>Puts the object where the path is at the current time; stops at the end.</summary>
    private void Apply()
    {
        int last = mPoints.Length - 1;
        if (last == 0 || mTime >= mTimes[last])
        {
            transform.position = mPoints[last];
            transform.rotation = mRotations[last];
            mRunning = false;
            return;
        }
        int i = 0;
        while (mTime >= mTimes[i + 1])
            i++;
        float span = mTimes[i + 1] - mTimes[i];
        float t = span > 0f ? (mTime - mTimes[i]) / span : 1f;
        Vector3 p0 = mPoints[Mathf.Max(i - 1, 0)], p1 = mPoints[i];
        Vector3 p2 = mPoints[i + 1], p3 = mPoints[Mathf.Min(i + 2, last)];
        float t2 = t * t, t3 = t2 * t;
        transform.position = (p1 * 2f + (p2 - p0) * t + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * t2
            + (p1 * 3f - p0 - p2 * 3f + p3) * t3) * 0.5f;
        transform.rotation = Quaternion.Slerp(mRotations[i], mRotations[i + 1], t);
    }
}
