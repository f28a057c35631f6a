/*
 * While Active is set, moves its object from From toward To and back along a sine curve over
 * Length seconds.
 */
using UnityEngine;

public class SimpleAnimation : MonoBehaviour
{
	public bool Active = true;
	public float Length = 1f;
	public Vector3 From;
	public Vector3 To;

	private float curTime;

	void Start()
	{
		curTime = 0;
	}

	void Update()
	{
		if (!Active)
			return;
		
		curTime += Time.deltaTime;
		// The sine turns negative after Length, so the object then moves past From, away from To.
		float factor = curTime / Length * Mathf.PI;
		factor = Mathf.Sin(factor);
		
		transform.localPosition = From * (1f - factor) + To * factor;
	}
}
