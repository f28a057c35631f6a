/*
 * Forwards collision and trigger events received by this object to an assigned Car, and ignores
 * them while no Car is assigned.
 */
using UnityEngine;

public class CarBodyDelegate : MonoBehaviour
{
    public Car Delegate;
    
    public void OnCollisionEnter(Collision collision)
    {
        if (this.Delegate != null)
        {
            this.Delegate.OnCollisionEnter(collision);
        }
    }
    
    public void OnTriggerEnter(Collider other)
    {
        if (this.Delegate != null)
        {
            this.Delegate.OnTriggerEnter(other);
        }
    }
}
