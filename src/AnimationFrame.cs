/*
 * Poses the object once at Start at relPosition times its Animation clip's length.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AnimationFrame : MonoBehaviour
{
    public float relPosition = 1f;
	
	void Start ()
    {
        GetComponent<Animation>().clip.SampleAnimation(gameObject, GetComponent<Animation>().clip.length * relPosition);
	}
}
