/*
 * Extension helpers that find a data view component of type T registered with a GameObject's
 * DataObject, optionally filtered by tag. They throw rather than return null:
 * ArgumentNullException for a null input, KeyNotFoundException when there is no DataObject or no
 * match.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

///
///  Provides tools to easily locate registered data objects and attached data views.
///
public static class DataManager
{

    public static T GetDataView<T>(this GameObject dataObject, string tag=null) where T : Component
    {
        if (dataObject == null)
            throw new System.ArgumentNullException();

        T result = null;
        DataObject dataObjectComponent = dataObject.GetComponent<DataObject>();
        if (dataObjectComponent != null)
        {
            result = dataObjectComponent.GetDataView<T>(tag);
        }

        if (result == null)
            throw new System.Collections.Generic.KeyNotFoundException("No data view found for data object " + dataObject);

        return result;
    }

    /// <summary>
    /// Resolves the component's GameObject and uses the extension above, with the same exceptions.
    /// </summary>
    public static T GetDataView<T>(Component dataComponent, string tag=null) where T : Component
    {
        if (dataComponent == null)
            throw new System.ArgumentNullException();
        return GetDataView<T>(dataComponent.gameObject, tag);
    }

}
