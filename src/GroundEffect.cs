using UnityEngine;

/// <summary>
/// A ground marker that follows a transform, offset in that transform's own frame.
/// </summary>
public class GroundEffect : MonoBehaviour
{
    public Transform toFollow;
    public Vector3 offset;

    void LateUpdate()
    {
        if (toFollow != null)
            transform.position = toFollow.position + toFollow.rotation * offset;
    }
}
