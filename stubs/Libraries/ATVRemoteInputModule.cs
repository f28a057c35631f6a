// Stands in for the Apple TV remote input module plug-in: a UI input module whose button tilt
// (CurButtonTilt, from the remote's touch surface) stays at rest here.
using UnityEngine;
using UnityEngine.EventSystems;

public class ATVRemoteInputModule : BaseInputModule
{
    public static Vector2 CurButtonTilt = Vector2.zero;
}
