/*
 * Marks a pickup registered with a road part and a lane. The first player car to enter its trigger
 * sends OnCollected to this object's components, and the object then hides. Despawning unregisters
 * it from both the part and the lane.
 */
using UnityEngine;

public class Collectable : MonoBehaviour
{
    public float length = 30.0f;
    public float distributionFact = 1.0f;

    AutobahnPart mPart;
    Lane.Entry<Collectable> mEntry;
    bool mCollected;
    





    void OnSpawned()
    {
        mCollected = false;
    }
    void OnDespawned()
    {
        if (mPart != null)
        {
            mPart.RemoveCollectable(this);
            mPart = null;
        }
        if (mEntry != null)
        {
            mEntry.Lane.Collectables.Remove(mEntry);
            mEntry = null;
        }
    }
    public void Init(AutobahnPart part, Lane.Entry<Collectable> entry)
    {
        mPart = part;
        mEntry = entry;
    }
    /// <summary>
    /// With the part cleared, OnDespawned will not call RemoveCollectable on it.
    /// </summary>
    public void ReleaseFromPart()
    {
        mPart = null;
    }
    public void DoCollect()
    {
        gameObject.SetActive(false);
        mCollected = true;
    }
    
    public void OnTriggerEnter(Collider other)
    {
        // Stops further trigger contacts from collecting the pickup a second time.
        if (mCollected)
        {
            return;
        }
        
        PlayerCar playerCar = other.GetComponent<PlayerCar>();
        if (playerCar == null)
        {
            return;
        }
        
        gameObject.SendMessage("OnCollected", playerCar, SendMessageOptions.DontRequireReceiver);
        DoCollect();
    }
}
