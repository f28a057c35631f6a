using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One piece of road. Autobahn lays it at bahn position Start (the distance along the road) for
/// Length; its centreline begins at StartPos heading along Rotation's forward. A straight part
/// runs straight on; a curved part turns by curveDegree (positive to the right) on a circular arc
/// over its length. Lanes 1..3 carry the traffic in bahn direction, right of the centre strip
/// (lane 0), and lanes -1..-3 the oncoming traffic on the left; a lane's centre lies
/// lane * LaneWidth to the right of the centreline, at road height (StartPos.y). Fractional lanes
/// are the places between, for cars changing lanes.
/// The part keeps the collectables and trees it spawned and hands them back in Despawn.
/// </summary>
public class AutobahnPart : IReusable
{
    public const float LaneWidth = 3.5f;
    // The outer edge of the road, half a lane beyond lane 3; trees keep their distance from it.
    private const float ksRoadEdge = 3.5f * LaneWidth;
    // Height of the centre strip over the road; open parts have none.
    private const float ksCenterHeight = 0.5f;

    private int mId;
    private float mStart;
    private float mLength;
    private Vector3 mStartPos;
    private Quaternion mRotation = Quaternion.identity;
    private GameObject mObject;

    public float centerHeight = ksCenterHeight;
    public bool isOpen;
    public bool isBridge;
    public bool curved;
    public bool dummy;
    public float curveDegree;
    public bool Removed;
    public AutobahnPart Prev;
    public AutobahnPart Next;

    private List<Collectable> mCollectables = new List<Collectable>();
    private List<Transform> mTrees = new List<Transform>();

    public int Id { get { return mId; } }
    public float Start { get { return mStart; } }
    public float Length { get { return mLength; } }
    public Vector3 StartPos { get { return mStartPos; } }
    public Quaternion Rotation { get { return mRotation; } }
    public GameObject Object { get { return mObject; } }

    public void Init(int id, float start, float length, Vector3 pos, Quaternion rot, GameObject obj)
    {
        mId = id;
        mStart = start;
        mLength = length;
        mStartPos = pos;
        mRotation = rot;
        mObject = obj;
    }

    public void Reset()
    {
        Init(0, 0f, 0f, Vector3.zero, Quaternion.identity, null);
        centerHeight = ksCenterHeight;
        isOpen = isBridge = curved = dummy = Removed = false;
        curveDegree = 0f;
        Prev = Next = null;
        mCollectables.Clear();
        mTrees.Clear();
    }

    /// <summary>
    /// Returns the collectables and trees spawned on this part to their pools. The road object
    /// itself goes back to the Bahn pool through Autobahn.
    /// </summary>
    public void Despawn()
    {
        Autobahn bahn = Autobahn.Instance;
        foreach (Collectable c in mCollectables)
        {
            // Released first, so its despawn does not call back into this list.
            c.ReleaseFromPart();
            // A collected one is inactive and would miss OnDespawned, which takes it off its lane.
            c.gameObject.SetActive(true);
            bahn.CollectablesPool.Despawn(c.transform);
        }
        mCollectables.Clear();
        foreach (Transform t in mTrees)
            bahn.VegetationPool.Despawn(t);
        mTrees.Clear();
    }

    private bool IsArc
    {
        get { return curved && curveDegree != 0f; }
    }

    // Signed arc radius (the arc's centre lies this far to the right of StartPos), as Autobahn
    // uses it when it lays the next part.
    private float Radius
    {
        get { return (180f / Mathf.PI) / curveDegree * mLength; }
    }

    public Quaternion GetCarRotation(float bahnPos)
    {
        if (!IsArc)
            return mRotation;
        return mRotation * Quaternion.Euler(0f, curveDegree * (bahnPos - mStart) / mLength, 0f);
    }

    public Vector3 GetCarDirection(float bahnPos)
    {
        return GetCarRotation(bahnPos) * Vector3.forward;
    }

    private Vector3 GetCenterPosition(float bahnPos)
    {
        float s = bahnPos - mStart;
        if (!IsArc)
            return mStartPos + mRotation * new Vector3(0f, 0f, s);
        float a = curveDegree * s / mLength * Mathf.Deg2Rad;
        float r = Radius;
        return mStartPos + mRotation * new Vector3((1f - Mathf.Cos(a)) * r, 0f, Mathf.Sin(a) * r);
    }

    public Vector3 GetCarPosition(float bahnPos, float lane)
    {
        return GetCenterPosition(bahnPos) + GetCarRotation(bahnPos) * new Vector3(lane * LaneWidth, 0f, 0f);
    }

    public float GetBahnPosition(Vector3 pos)
    {
        float sideways;
        return GetBahnPosition(pos, out sideways);
    }

    /// <summary>
    /// Projects pos onto the centreline; positions before or past the part run on along its line
    /// or arc. sideways is the distance right of the centreline.
    /// </summary>
    public float GetBahnPosition(Vector3 pos, out float sideways)
    {
        Vector3 local = pos - mStartPos;
        float x = Vector3.Dot(local, mRotation * Vector3.right);
        float z = Vector3.Dot(local, mRotation * Vector3.forward);
        if (!IsArc)
        {
            sideways = x;
            return mStart + z;
        }
        float r = Radius;
        float cx = x - r;
        float angle = Mathf.Atan2(z / r, -cx / r);
        sideways = r - Mathf.Sign(r) * Mathf.Sqrt(cx * cx + z * z);
        return mStart + angle / Mathf.Deg2Rad / curveDegree * mLength;
    }

    /// <summary>
    /// Places a collectable on the lane at bahnPos and enters it in the lane's list. No lane
    /// (lane id 0 while coins are stopped) places nothing.
    /// </summary>
    public void SpawnCollectable(Collectable prefab, float bahnPos, Lane lane)
    {
        if (lane == null)
            return;
        Transform t = Autobahn.Instance.CollectablesPool.Spawn(prefab.transform, GetCarPosition(bahnPos, lane.LaneId), GetCarRotation(bahnPos));
        Collectable c = t.GetComponent<Collectable>();
        Lane.Entry<Collectable> entry = lane.Collectables.SpawnEntry();
        entry.Init(lane, bahnPos, c.length, c);
        lane.Collectables.Insert(entry);
        c.Init(this, entry);
        mCollectables.Add(c);
    }

    /// <summary>
    /// A cone (the ice truck's) is collected like any collectable.
    /// </summary>
    public void SpawnCone(float bahnPos, Lane lane, GameObject prefab)
    {
        SpawnCollectable(prefab.GetComponent<Collectable>(), bahnPos, lane);
    }

    public void RemoveCollectable(Collectable c)
    {
        mCollectables.Remove(c);
    }

    /// <summary>
    /// Plants a tree distFromRoad beyond the road's edge, on the right for a positive distance
    /// and on the left for a negative one.
    /// </summary>
    public void SpawnTree(Transform prefab, float bahnPos, float distFromRoad)
    {
        float x = Mathf.Sign(distFromRoad) * ksRoadEdge + distFromRoad;
        Quaternion rot = GetCarRotation(bahnPos);
        Vector3 pos = GetCenterPosition(bahnPos) + rot * new Vector3(x, 0f, 0f);
        mTrees.Add(Autobahn.Instance.VegetationPool.Spawn(prefab, pos, rot));
    }

    /// <summary>
    /// Puts the camera's parent (the camera rig) dist along the road from pos (behind it for a
    /// negative dist), and turns it to the road's direction at bahnPos when setRotation is set.
    /// </summary>
    public void UpdateCamera(GameObject camera, Vector3 pos, float bahnPos, float lane, bool setRotation, float dist)
    {
        Transform rig = camera.transform.parent;
        Quaternion rot = GetCarRotation(bahnPos);
        rig.position = pos + rot * new Vector3(0f, 0f, dist);
        if (setRotation)
            rig.rotation = rot;
    }
}
