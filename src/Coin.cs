/*
 * Spins a pooled coin's mesh while it is active. When it receives the OnCollected message, it adds
 * amount times the player's CoinsFact to the player's tally, plays a collect sound with Doppler
 * turned off, and stops spinning and animating.
 */
using UnityEngine;

public class Coin : MonoBehaviour
{
	public float SpinningSpeed = 360;
	public Transform CoinMesh;
	public int amount = 1;
	public SoundEffectSet Sounds;

	private Animator anim;
	private bool mActive = false;


	// pool
	void OnSpawned()
	{
		mActive = true;
		anim = GetComponent<Animator> ();
		if (anim != null)
		{
			anim.Play(0);
		}

	}
	void OnDespawned()
	{
		mActive = false;
		if (anim != null)
		{
			anim.StopPlayback();
		}
	}

	void OnCollected(PlayerCar player)
	{

		player.coinsCollected += amount * player.CoinsFact; 


		// Sounds
		SoundEffect se = Sounds.SpawnSoundEffect(transform.position);
		
		if (se != null)
		{
			se.GetComponent<AudioSource>().dopplerLevel = 0f;
		}

		mActive = false;
		if (anim != null)
		{
			anim.StopPlayback();
		}

	}

	void Update ()
	{
		if (mActive && CoinMesh != null)
		{
			CoinMesh.Rotate(0,Time.deltaTime*SpinningSpeed,0, Space.Self);
		}
	}
}
