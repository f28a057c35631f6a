using UnityEngine;

/// <summary>
/// On bridge road parts: the joint pieces at either end show only where the part before or after
/// is a bridge too.
/// </summary>
public class BridgePart : MonoBehaviour
{
    public GameObject lastTransition;
    public GameObject nextTransition;

    public void SetTransition(bool last, bool next)
    {
        if (lastTransition != null)
            lastTransition.SetActive(last);
        if (nextTransition != null)
            nextTransition.SetActive(next);
    }
}
