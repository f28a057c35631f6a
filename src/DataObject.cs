/*
 * Keeps the GameObjects that DataView registers for this object and answers lookups by scanning
 * them in registration order.
 */
using UnityEngine;
using System.Collections.Generic;

///
/// The DataObject component allows data views to register at the dataObject to provide 
/// information about the data.
///
public class DataObject : MonoBehaviour
{
    private List<GameObject> dataViews = new List<GameObject>();

    public void RegisterDataView(GameObject dataView)
    {
        // Null is ignored, but a duplicate is stored again; Remove drops only the first
        // occurrence.
        if (dataView == null) return;
        dataViews.Add(dataView);
    }

    public void UnregisterDataView(GameObject dataView)
    {
        dataViews.Remove(dataView);
    }

    public T GetDataView<T>(string tag=null) where T : Component
    {
        T result = null;

        int dataViewsCount = dataViews.Count;
        for (int i=0; i<dataViewsCount; i++)
        {
            // Views destroyed without unregistering compare equal to null under Unity's overloaded
            // equality and are skipped.
            if (dataViews[i] != null)
            {
                if (tag == null || dataViews[i].CompareTag(tag))
                {
                    T component = dataViews[i].GetComponent<T>();
                    if (component != null)
                    {
                        // The first match in registration order wins, so later views carrying the
                        // same component are never returned.
                        return component;
                    }
                }
            }            
        }

        // Null when nothing matches; DataManager turns that into an exception.
        return result;        
    }

}
