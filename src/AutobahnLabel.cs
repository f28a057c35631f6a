using UnityEngine;

/// <summary>
/// A text shown on the road's centre strip at bahn position Position. A label that sticks to the
/// player is moved along with the player's car by Autobahn.
/// </summary>
public class AutobahnLabel
{
    public float Position;
    public bool Sticked;
    public float StickyTime;
    public bool StickToPlayer;

    private TextMesh mTextMesh;

    public bool Spawned
    {
        get { return mTextMesh != null; }
    }

    public void Spawn(AutobahnPart part, TextMesh prefab)
    {
        if (part == null)
            return;
        mTextMesh = (TextMesh)Object.Instantiate(prefab, part.GetCarPosition(Position, 0f), part.GetCarRotation(Position));
    }

    /// <summary>
    /// Moves the label to pos; a sticked label counts the time it has stuck.
    /// </summary>
    public void Update(AutobahnPart part, float pos)
    {
        Position = pos;
        if (Sticked)
            StickyTime += Time.deltaTime;
        if (mTextMesh != null && part != null)
        {
            mTextMesh.transform.position = part.GetCarPosition(pos, 0f);
            mTextMesh.transform.rotation = part.GetCarRotation(pos);
        }
    }

    public void Despawn()
    {
        if (mTextMesh != null)
            Object.Destroy(mTextMesh.gameObject);
        mTextMesh = null;
    }
}
