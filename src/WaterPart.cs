using UnityEngine;

/// <summary>
/// Marks a terrain piece with water. While the piece is active it keeps its water surface shown,
/// since the surface hides itself in any frame no part has activated it.
/// </summary>
public class WaterPart : MonoBehaviour
{
    public WaterSurface surface;

    void Update()
    {
        if (surface != null)
            surface.ActivateByPart(this);
    }
}
