/*
 * Explodes through the required Explosion component when a collider tagged Car or Player enters
 * the trigger, but only after the crate has existed for 0.5 seconds. OnSpawned resets that age, so
 * a reused crate gets the same grace period again.
 */
using UnityEngine;
using PathologicalGames;

[RequireComponent(typeof(Explosion))]
public class Crate : MonoBehaviour
{
    private float mLifetime = 0.0f;
    private float msPlayerImmuneFor = 0.5f;

    private void Awake ()
	{
		
	}

	private void OnSpawned()
	{
		mLifetime = 0.0f;
	}

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag != "Car")
        {
            if (other.gameObject.tag != "Player" || mLifetime < msPlayerImmuneFor)
                return;
        }

        if (mLifetime < msPlayerImmuneFor)
            return;

        GetComponent<Explosion>().Explode();
    }
	
	private void Update()
	{
		mLifetime += Time.deltaTime;
	}
}
