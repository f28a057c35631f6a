using UnityEngine;

/// <summary>
/// On the game camera: holds whether the camera's rotation is locked to the road; a crash
/// unlocks it so the crash camera may turn it.
/// </summary>
public class CameraRotate : MonoBehaviour
{
    public bool locked = true;
}
