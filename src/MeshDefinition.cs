using System;
using UnityEngine;

/// <summary>
/// One visible piece of a car (body or wheel): the object to copy and its place under the parent.
/// </summary>
[Serializable]
public class MeshDefinition
{
    public GameObject meshObject;
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;

    public Transform SpawnObject(Transform parent)
    {
        GameObject obj = UnityEngine.Object.Instantiate(meshObject);
        obj.name = meshObject.name;
        Transform t = obj.transform;
        t.SetParent(parent, false);
        t.localPosition = localPosition;
        t.localRotation = localRotation;
        return t;
    }
}
