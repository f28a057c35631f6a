using UnityEngine;

/// <summary>
/// On each road piece of a terrain section: what part Autobahn lays there. Curves give their
/// length, the extra length of the model, its turn about y and the angle the road turns; bridges
/// may belong to a group that the terrain seed switches on or off.
/// </summary>
public class AutobahnPartInfo : MonoBehaviour
{
    public bool curved;
    public bool bridge;
    public float length = 15f;
    public float posExtra;
    public float rot;
    public float curveDegree;
    public int bridgeGroup = -1;
}
