/*
 * Counts tree crashes for the active player car. Each collision that touches at least one of this
 * object's colliders not hit before adds one to treesCrashed. A Player-tagged hit also sets
 * treeCrashed, and Sensor hits are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreesCollider : MonoBehaviour {

    public static readonly float treeRadius = 0.6f;
    /// <summary>
    /// Static initializers run in declaration order, so treeRadius (0.6) is set first and this
    /// becomes 0.36.
    /// </summary>
    public static readonly float treeRadiusSq = treeRadius * treeRadius;

    bool mDidCollide = false;
    List<Collider> mColliders = new List<Collider>();  

    void OnCollisionEnter(Collision col)
    {
        if (col.collider.CompareTag("Sensor"))
        {
            return;
        }
                
        if (col.gameObject.CompareTag("Player")) {
            PlayerCar.active.treeCrashed = true;
        }
        bool isStillColliding = false;
        Collider lastCollider = null;
        int len = col.contacts.Length;

        for (int i = 0; i < len; i++){
            Collider collider = col.contacts[i].thisCollider;

            // Once hit, a collider is remembered for good; several new colliders in one collision
            // still add only one.
            if (collider != lastCollider && !mColliders.Contains(collider))
            {                
                mColliders.Add(collider);
                isStillColliding = true;
                lastCollider = collider;
            }
        }

        if (!isStillColliding)
        {
            return;
        }
                
        if (PlayerCar.active != null) {
            PlayerCar.active.treesCrashed++;
        }
        mDidCollide = true;
    }
    
}
