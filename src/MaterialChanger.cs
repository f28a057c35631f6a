using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The paint of a car: one of the listed materials is put on the paint renderers. Traffic gets a
/// random one, the menu steps through them or picks one by name.
/// </summary>
public class MaterialChanger : MonoBehaviour
{
    public List<Material> materials = new List<Material>();
    public Renderer[] renderers = new Renderer[0];

    private int mIndex = 0;

    public string MaterialName
    {
        get { return materials.Count > 0 ? materials[mIndex].name : null; }
    }

    public void RandomizeMaterial()
    {
        SetMaterial(Random.Range(0, materials.Count));
    }

    /// <summary>
    /// A name not in the list leaves the paint as it is.
    /// </summary>
    public void ChangeMaterial(string name)
    {
        for (int i = 0; i < materials.Count; i++)
        {
            if (materials[i].name == name)
            {
                SetMaterial(i);
                return;
            }
        }
    }

    /// <summary>
    /// Moves delta places through the list, wrapping at either end.
    /// </summary>
    public void StepMaterial(int delta)
    {
        SetMaterial(((mIndex + delta) % materials.Count + materials.Count) % materials.Count);
    }

    private void SetMaterial(int index)
    {
        mIndex = index;
        foreach (Renderer r in renderers)
            r.sharedMaterial = materials[index];
    }
}
