using UnityEngine;

public static class ObjectUtils
{
    /// <summary>
    /// Destroys every child at once, last first, so the parent is empty on return.
    /// </summary>
    public static void DestroyAllChildren(Transform parent)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
            Object.DestroyImmediate(parent.GetChild(i).gameObject);
    }
}
