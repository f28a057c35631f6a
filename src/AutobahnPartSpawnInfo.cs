/// <summary>
/// A copy of a piece's AutobahnPartInfo, queued until Autobahn lays the part.
/// </summary>
public class AutobahnPartSpawnInfo
{
    public bool curved;
    public bool bridge;
    public float length;
    public float posExtra;
    public float rot;
    public float curveDegree;
    public int bridgeGroup;

    public AutobahnPartSpawnInfo(AutobahnPartInfo info)
    {
        curved = info.curved;
        bridge = info.bridge;
        length = info.length;
        posExtra = info.posExtra;
        rot = info.rot;
        curveDegree = info.curveDegree;
        bridgeGroup = info.bridgeGroup;
    }
}
