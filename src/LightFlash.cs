/*
 * Turns the attached Light on for duration, then off for duration, after an optional delay. This
 * runs once, or repeatedly when loop is set, starting on enable or through DoFlash.
 */
using UnityEngine;
using System.Collections;

public class LightFlash : MonoBehaviour {
	public bool playOnEnable;
	public bool loop;
	public float duration = 1.0f;
	public float delay;

	// Use this for initialization
	void Awake () {
		// The light stays off until a flash starts.
		GetComponent<Light>().enabled = false;
	}
	
	IEnumerator DoStart() {
		if(delay > 0.0f) {
			GetComponent<Light>().enabled = false;
			yield return new WaitForSeconds(delay);
		}
			
		do {
			GetComponent<Light>().enabled = true;
			yield return new WaitForSeconds(duration);
			GetComponent<Light>().enabled = false;
			yield return new WaitForSeconds(duration);
		} while(loop);
	}

	void OnEnable() {
		if(playOnEnable)
			StartCoroutine(DoStart());
	}
	
	/// <summary>
	/// Does nothing when loop is set, so looping runs only start from OnEnable.
	/// </summary>
	public void DoFlash() {
		if(loop)
			return;
		
		StartCoroutine(DoStart());
	}
}
