using UnityEngine;

/// <summary>
/// A product in the 3D store; its meshes show only while the store is open.
/// </summary>
public class StoreItem : MonoBehaviour
{
    public string itemId;

    public void ShowMeshes()
    {
        SetMeshesEnabled(true);
    }

    public void HideMeshes()
    {
        SetMeshesEnabled(false);
    }

    void SetMeshesEnabled(bool value)
    {
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
        {
            renderer.enabled = value;
        }
    }
}
