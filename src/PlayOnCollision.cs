/*
 * Plays the attached AudioSource once when a rigidbody-bearing object with the withTag tag
 * collides; OnSpawned re-arms it for reuse.
 */
using UnityEngine;

public class PlayOnCollision : MonoBehaviour 
{
    public string withTag;

    private bool mPlayed;

    private void OnSpawned()
    {
        mPlayed = false;
    }

    void OnCollisionEnter(Collision collision) 
    {
        if(mPlayed)
        {
            return;
        }

        if (collision.rigidbody!=null && (collision.gameObject.CompareTag(withTag)))
        {
            GetComponent<AudioSource>().Play();
            mPlayed = true;
        }
    }
}
