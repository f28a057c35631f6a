/*
 * Destroys its GameObject despawnTime seconds after Start.
 */
using UnityEngine;
using System.Collections;

public class AutoDestruct : MonoBehaviour
{
    public float despawnTime = 5f;
    
    IEnumerator Start()
    {
        yield return new WaitForSeconds(despawnTime);
        Destroy(gameObject);
    }
}
