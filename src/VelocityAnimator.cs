/*
 * Moves the object along a fixed direction at a speed set by SetVelocity, each frame slowing it by
 * air resistance times the square of the speed, until OnDespawned stops it.
 */
using UnityEngine;

public class VelocityAnimator : MonoBehaviour
{
    bool mEnabled;

    float mVelocity;
    Vector3 mVelocityDir;
    float mAirResistance;

    void Update()
    {
        if (!mEnabled) return;

        if (mVelocity > Mathf.Epsilon)
        {
            transform.Translate(mVelocityDir * mVelocity * Time.deltaTime, Space.World);
            if (mAirResistance > 0f)
            {
                var decay = mVelocity * mVelocity * Time.deltaTime * mAirResistance;
                mVelocity -= decay;
            }
        }
    }

    void OnDespawned()
    {
        mEnabled = false;
    }

    public void SetVelocity(Vector3 velocity, float airResistance)
    {
        mEnabled = true;
        mVelocity = velocity.magnitude;
        if (mVelocity > Mathf.Epsilon)
        {
            // The direction is updated only for speeds above Epsilon; a near-zero velocity keeps
            // the old direction, and Update then does not move the object.
            mVelocityDir = velocity / mVelocity;
        }
        mAirResistance = airResistance;
    }
}
