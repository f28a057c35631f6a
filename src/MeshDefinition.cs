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
        GameObject instance = UnityEngine.Object.Instantiate(meshObject);
        instance.name = meshObject.name;
        Transform t = instance.transform;
        t.SetParent(parent, false);
        t.localPosition = localPosition;
        t.localRotation = localRotation;
        return t;
    }
}
