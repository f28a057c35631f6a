/*
 * Draws a skid mark with a TrailRenderer at a fixed height. _StartTrail records a start point and
 * MoveTo updates the latest point. DoUpdate shows the trail only once it is long enough, then
 * follows the latest point. After StopTrail it waits for the trail to fade before hiding the
 * object and returning false.
 */
using UnityEngine;

[RequireComponent(typeof(TrailRenderer))]
public class SkidTrail : IPoolable
{
#region Static
	static float ksTrailPosY = .25f;
	static float ksMinTrailLength = .5f;
#endregion

	// our references
	TrailRenderer mTrailRenderer;

	// our variables
	bool mRendererActive;
	bool mStopped;
	float mRenderTime;
	float mInactiveTime;
	Vector3 mStartPos;
	Vector3 mLastPos;

	void Awake()
	{
		mTrailRenderer = GetComponent<TrailRenderer>();
	}

	public void _StartTrail( Vector3 pos )
	{
		// A call while the trail is already running is ignored.
		if (mActive)
			return;

		// All positions are flattened to y 0.25 so the mark sits at one height.
		pos.y = ksTrailPosY;

		mActive = true;
		mStopped = false;
		mStartPos = pos;
		mLastPos = pos;
		mRenderTime = 0f;
		mInactiveTime = 0f;
	}

	public void MoveTo(Vector3 pos)
	{
		pos.y = ksTrailPosY;
		mLastPos = pos;
	}

	public void StopTrail()
	{
		mStopped = true;
	}

	// return active status
	public override bool DoUpdate()
	{
		if (!mActive)
			return false;

		if (!mRendererActive)
		{
			if (!mStopped)
			{
				// Shown only once the latest point is at least 0.5 units from the start (0.25
				// squared); a trail stopped before that ends without ever appearing.
				if ( (mLastPos - mStartPos).sqrMagnitude >= (ksMinTrailLength * ksMinTrailLength) )
				{
					mRendererActive = true;

					// new trail, reset position
					transform.localPosition = mStartPos;

					gameObject.SetActive(true);
				}
			}
			else
				mActive = false;
		}
		else
		{
			if (!mStopped)
			{
				mRenderTime += Time.deltaTime;
				transform.localPosition = mLastPos;
			}
			else
			{
				// continue update until trails fade out
				mInactiveTime += Time.deltaTime;

				// TrailRenderer.time is how long trail points last, so waiting that long after
				// stopping lets the whole trail fade before the object is hidden.
				if (mInactiveTime > mTrailRenderer.time)
				{
					gameObject.SetActive(false);

					mRendererActive = false;
					mActive = false;
				}
			}
		}

		return mActive;
	}
}
