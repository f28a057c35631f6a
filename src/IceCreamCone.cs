/*
 * Collectible cone that spins while spawned. When collected it pays coins, advances three cone
 * achievements, plays a sound and shows floating coin text from the "Text" pool.
 */
using UnityEngine;
using System.Collections;
using PathologicalGames;

public class IceCreamCone : MonoBehaviour {
	public CoinsEarnedText coinsEarnedText;
	public Transform ConeMesh;
	public float SpinningSpeed = 360f;
	public SoundEffectSet Sounds;
	public int amount = 10;

	private bool mActive = false;

	IEnumerator UpdateLoop() {
		// The loop ends one frame after mActive is cleared by despawn or collection.
		while(mActive) {
			yield return null;
			
			if(ConeMesh != null)
				ConeMesh.Rotate(0.0f, Time.deltaTime*SpinningSpeed, 0.0f, Space.Self);
		}
	}
	
	void OnSpawned() {
		mActive = true;
		StartCoroutine(UpdateLoop());
	}
	
	void OnDespawned() {
		mActive = false;
	}
	
	void OnCollected(PlayerCar player) {
		
		player.coinsCollected += amount * player.CoinsFact;
		player.conesCollected += 1;


		// Progress is a fraction of each threshold, e.g. 5 cones against a threshold of 10 gives
		// 0.5.
		AchievementManager.ProgressAchievement("IceCream1", (player.conesCollected/(float)AchievementCostants.IceCones1));
		AchievementManager.ProgressAchievement("IceCream2", (player.conesCollected/(float)AchievementCostants.IceCones2));
		AchievementManager.ProgressAchievement("IceCream3", (player.conesCollected/(float)AchievementCostants.IceCones3));

		SoundEffect sound =  Sounds.SpawnSoundEffect(transform.position);
		// Zero doppler keeps the pickup sound's pitch from shifting with the car's motion.
		if(sound != null)
			sound.GetComponent<AudioSource>().dopplerLevel = 0f;

		CoinsEarnedText text = PoolManager.Pools["Text"].Spawn(coinsEarnedText.transform).GetComponent<CoinsEarnedText>();
		text.Init(amount * player.CoinsFact, player.car.meshTransform, new Vector3(0.0f, 5f, 0.0f));
		
		mActive = false;
	}
}
