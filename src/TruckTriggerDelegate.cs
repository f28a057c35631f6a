/*
 * Forwards trigger entries on this object to the assigned Truck, if any.
 */
using UnityEngine;

public class TruckTriggerDelegate : MonoBehaviour {

    public Truck Delegate;
    public void OnTriggerEnter(Collider other) {
        if (Delegate != null) {
            Delegate.OnTriggerEnter(other);
        }
    }
}
