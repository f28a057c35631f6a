using UnityEngine;

public class SoundEffect : MonoBehaviour 
{
	AudioSource mAudioSource;
	
	void OnSpawned()
	{
		// Restores the defaults on each spawn, since SoundEffectSet overrides these values per
		// spawned instance.
		mAudioSource = GetComponent<AudioSource>();
		// Remember to make these end up as floats (with the "f" postfix)
		mAudioSource.volume = 1f;
		mAudioSource.dopplerLevel = 1f;
		mAudioSource.minDistance = 10f;
		mAudioSource.maxDistance = 250f;
	}

	// Spawn an initialized sound effect instance - of the given AudioClip
	public SoundEffect SpawnSoundEffect(Vector3 pos, AudioClip clip)
	{
		// Spawns a copy of this object, from the pool when Autobahn exists and otherwise by plain
		// instantiation.
		Transform t;
		if(Autobahn.Instance != null)
		{
			t = Autobahn.Instance.SoundEffectsPool.Spawn(transform, pos, Quaternion.identity);
		}
		else
		{
			t = (Transform)Instantiate(transform, pos, Quaternion.identity);
			t.GetComponent<SoundEffect>().OnSpawned();
		}

		if (t == null) 
		{
			return null;
		}

		var result = t.GetComponent<SoundEffect>();
		result.GetComponent<AudioSource>().clip = clip;
		result.GetComponent<AudioSource>().Play();
		return result;
	}
	
	void Update()
	{
		// Released the same way it was created once playback ends or no source is cached.
		if (mAudioSource == null || !mAudioSource.isPlaying) 
		{
			if(Autobahn.Instance != null)
			{
				Autobahn.Instance.SoundEffectsPool.Despawn(transform);
			}
			else
			{
				Destroy(this.gameObject);
			}
		}
	}
}
