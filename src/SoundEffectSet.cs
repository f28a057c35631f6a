using System.Collections.Generic;
using UnityEngine;

public class SoundEffectSet : MonoBehaviour
{
	public SoundEffect soundEffect;

	public float dopplerLevel = 1f;
	public float minDistance = 10f;
	public float maxDistance = 250f;
	public float volume = 1f;
	
	// Select between these audio clips at random for each effect
	public List<AudioClip> audioClips = new List<AudioClip>();

	// Spawn instance of a sound effect
	// Pick an AudioClip at random from the AudioClip set
	public SoundEffect SpawnSoundEffect(Vector3 pos)
	{
		if (soundEffect == null || audioClips.Count == 0) 
		{
			return null;
		}
		// The int overload's upper bound is exclusive, so every clip can be picked.
		AudioClip clip = audioClips[Random.Range(0, audioClips.Count)]; // Pick any random clip
		SoundEffect result = soundEffect.SpawnSoundEffect(pos, clip);
		if (result != null) 
		{
			// Applied after spawning and after playback has started, replacing the defaults set on
			// spawn.
			result.GetComponent<AudioSource>().volume = volume;
			result.GetComponent<AudioSource>().dopplerLevel = dopplerLevel;
			result.GetComponent<AudioSource>().minDistance = minDistance;
			result.GetComponent<AudioSource>().maxDistance = maxDistance;
		}
		return result;
	}	
}
