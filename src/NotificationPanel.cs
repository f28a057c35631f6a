using UnityEngine;

/// <summary>
/// Panel for in-game notifications. None is ever queued here, so the game over screen never
/// waits for one.
/// </summary>
public class NotificationPanel : MonoBehaviour
{
    public static bool NotificationQueuedOrShowing
    {
        get { return false; }
    }
}
