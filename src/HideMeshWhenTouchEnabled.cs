/*
 * Turns off this object's MeshRenderer at start whenever GamePlatform reports no key input.
 */
using UnityEngine;

public class HideMeshWhenTouchEnabled : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        MeshRenderer mr = GetComponent<MeshRenderer>();
        if (mr != null && !GamePlatform.HasKeyInput)
        {
            mr.enabled = false;
        }
    }
}
