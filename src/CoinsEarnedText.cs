/*
 * Shows a floating "+ N" coin label that tracks a target for followTime seconds and turns to face
 * the camera each frame. Once lifeTime has passed, it returns itself to the Text pool.
 */
using UnityEngine;
using PathologicalGames;

public class CoinsEarnedText : MonoBehaviour
{
    public Transform coin;
    public EasyFontTextMesh text;
    public float coinOffsetExtra;
    float mCoinOffsetX;

    Transform mTransform;
    float mTime;
    Transform mFollowTransform;
    Vector3 mFollowOffset = Vector3.zero;

    public float followTime = 2;
    public float lifeTime = 3;

    void Awake()
    {
        mCoinOffsetX = coin.localPosition.x;
        mTransform = transform;
    }

    public void Init(int coins, Transform follow, Vector3 offset)
    {
        text.Text = string.Format("+ {0}", coins);

        // Shifts the coin icon right once per extra digit, at most twice: 7 keeps the base offset,
        // 42 adds one coinOffsetExtra, and 250 adds two.
        float newOffset = mCoinOffsetX;
        if (coins >= 10) {
            newOffset += coinOffsetExtra;
        }
        if ( coins >= 100 ) {
            newOffset += coinOffsetExtra;
        }
        
        Vector3 cp = coin.localPosition;
        cp.x = newOffset;
        coin.localPosition = cp;

       	mFollowTransform = follow;
        mFollowOffset = offset;
        mTime = 0;
    }

    void LateUpdate()
    {
        mTime += Time.deltaTime;
        if (mTime > lifeTime)
        {
            PoolManager.Pools["Text"].Despawn(mTransform);
        }
        else
        {
            if (mTime < followTime && mFollowTransform != null)
            {
                Vector3 p = mFollowTransform.position + mFollowOffset;
                // The height comes from the offset alone, so the label stays at a fixed world
                // height rather than following the target's y.
                p.y = mFollowOffset.y;
                mTransform.position = p;
            }
            
            Quaternion q = GameCamera.mainCameraTransform.rotation;
            // Looking along the camera's back vector, with the camera's up vector, turns the label
            // to face the camera.
            mTransform.LookAt(mTransform.position + q*Vector3.back, q*Vector3.up);
        }
    }

    void OnDespawned()
    {
        mFollowTransform = null;
        mFollowOffset = Vector3.zero;
        mTime = 0;
    }
}
