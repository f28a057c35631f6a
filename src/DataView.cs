/*
 * Registers this GameObject as a data view with the DataObject on the assigned data object, adding
 * that component when it is missing. Registration happens in Awake for a reference set in the
 * inspector, or whenever the dataObject property is set. A new assignment unregisters from the old
 * object first, and OnDestroy unregisters.
 */
using UnityEngine;

///
/// The DataView component allows data views to register at their data object.
///
public class DataView : MonoBehaviour
{
    [SerializeField]
    private GameObject _dataObject;

    private bool _registered = false;

    ///
    /// The property 'dataObject' defines which object this data view provides data for.
    ///
    public GameObject dataObject
    {
        get { return _dataObject; }
        set
        {
            if (_registered)
            {
                // Setting the same object while registered does nothing, which avoids a duplicate
                // entry in the DataObject list.
                if (_dataObject == value)
                    return;

                this.Unregister();
            }

            _dataObject = value;
            // Assigning null leaves the view unregistered.
            if (_dataObject != null)
            {
                this.Register();
            }
        }
    }


    private void Unregister()
    {
        if (!_registered)
            return;

        if (_dataObject != null)
        {
            _dataObject.GetComponent<DataObject>().UnregisterDataView(this.gameObject);
        }
        _registered = false;
    }

    private void Register()
    {
        DataObject dataObjectComponent = _dataObject.GetComponent<DataObject>();
        if (dataObjectComponent == null)
        {
            // Adds the DataObject on demand, so a data object needs no setup before views
            // register.
            dataObjectComponent = _dataObject.AddComponent<DataObject>(); 
        }

        dataObjectComponent.RegisterDataView(this.gameObject);
        _registered = true;
    }

    void Awake()
    {
        if (_dataObject != null && !_registered)
        {
            this.Register();
        }
    }

    void OnDestroy()
    {
        this.Unregister();
    }
}
