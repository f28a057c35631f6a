using UnityEngine; 

// A simple script that pulsates the scale of an object between a minimum and a maximum scale.
public class ScalePulsating : MonoBehaviour 
{
	float mCur;

	public float minScale = 1.0f;
	public float maxScale = 1.5f;
	public float interval = 1.0f;	// in seconds

	// Use this for initialization
	void Start () 
	{
		mCur = 0.0f;
	}
	
	// Update is called once per frame
	void Update () 
	{
		float scale = minScale;
		// mCur gains 2 per interval. From 0 to 1 it grows, from 1 to 2 it shrinks, from 2 to 3 it
		// holds minScale, then it wraps. With interval 1 a full cycle takes 1.5 s.
		mCur += Time.deltaTime / interval * 2.0f;

		if ( mCur > 3.0f )
		{
			mCur = 0.0f;
		}
		else if ( mCur < 1.0f )
		{
			scale = Mathf.Lerp(minScale, maxScale, mCur); 
		}
		else if ( mCur < 2.0f )
		{
			scale = Mathf.Lerp(maxScale, minScale, mCur - 1.0f);
		}

		transform.localScale = new Vector3(scale, scale, scale); 
	}
}
