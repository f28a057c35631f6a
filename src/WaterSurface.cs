/*
 * Simulates a box-shaped water volume. Rigidbodies whose colliders enter its trigger are tracked
 * per collider and splashed and slowed on entry. On each physics step they get drag, an underwater
 * fraction for cars, ripple particles and a one-time submerge effect. A static registry of the
 * live surfaces answers point-depth queries. Entries for one body stay adjacent in mColliders, so
 * FixedUpdate handles each body as one run and drops it once every collider is above the level.
 * When controlledByParts is set, ActivateByPart must be called each frame before LateUpdate, or
 * LateUpdate reparents and deactivates the surface.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaterSurface : MonoBehaviour
{
    /// <summary>
    /// Every awake surface, added in Awake and removed in OnDestroy; IsBelowSurface scans it in
    /// order.
    /// </summary>
    private static List<WaterSurface> msSurfaces = new List<WaterSurface>();
    /// <summary>
    /// Ripples are placed only for colliders whose x/z bounds ratio lies between 1/1.5 and 1.5: a 2
    /// by 1.5 footprint gives 1.33 and qualifies, 2 by 1 gives 2 and does not.
    /// </summary>
    private static readonly float ksMaxAxisFactForSurfaceEstimate = 1.5f;
    private static readonly float ksMaxInvAxisFactForSurfaceEstimate = 1.0f / ksMaxAxisFactForSurfaceEstimate;
    /// <summary>
    /// Ripple particles are lifted this far above the water level.
    /// </summary>
    private static readonly float ksParticleOffset = 0.05f;
    /// <summary>
    /// Entry speed above which the big splash sound plays; it is squared and compared against
    /// sqrMagnitude.
    /// </summary>
    private static readonly float ksBigSplashSoundThreshold = 5.0f;
    /// <summary>
    /// Both thresholds are squared and used with a strict less-than against squared speeds, so at 0
    /// no body counts as still.
    /// </summary>
    private static readonly float ksRippleLinearVelThreshold = 0.0f;
    private static readonly float ksRippleAngularVelThreshold = 0.0f;

    /// <summary>
    /// World height of the surface, taken from the transform in Start; every depth and submersion
    /// test compares against it.
    /// </summary>
    private float mWaterLevel;
    private bool mActivated = false;
    /// <summary>
    /// Set by ActivateByPart and cleared at the end of each LateUpdate, so it records whether
    /// activation happened during the current frame.
    /// </summary>
    private bool mActivatedByPart = false;
    /// <summary>
    /// Captured together with the local pose on the first ActivateByPart, and used to restore the
    /// parent on deactivation.
    /// </summary>
    private Transform mOriginalParent;
    private Vector3 mOriginalLocalPos;
    private Quaternion mOriginalLocalRot;
    /// <summary>
    /// Damage per unit of entry speed applied to cars on first contact.
    /// </summary>
    private float waterDamageFact = 10f;
    private BoxCollider mCollider;
    /// <summary>
    /// Shared by reference among all entries of one body, so the submerge flag is per body, not per
    /// collider.
    /// </summary>
    private class BodyWaterData
    {
        public bool wasUnderwater;
    }

    /// <summary>
    /// A struct, so changes to a copy read from mColliders must be written back by index.
    /// </summary>
    private struct ColliderItem
    {
        public Rigidbody body;
        public Collider collider;
        public ParticleEmitter rippleEffect;
        public BodyWaterData data;

        public ColliderItem(Rigidbody body, Collider collider, BodyWaterData data)
        {
            this.body = body;
            this.collider = collider;
            this.rippleEffect = null;
            this.data = data;
        }
    }

    /// <summary>
    /// Kept ordered so entries of the same rigidbody are adjacent; OnTriggerEnter inserts after a
    /// body's run and FixedUpdate relies on that grouping.
    /// </summary>
    private List<ColliderItem> mColliders = new List<ColliderItem>();

    public bool controlledByParts = true;

    private void Awake()
    {
        mCollider = GetComponent<BoxCollider>();
        msSurfaces.Add(this);
    }

    private void OnDestroy()
    {
        msSurfaces.Remove(this);
    }

    private void Start()
    {
        mWaterLevel = transform.position.y;
    }


    public void ActivateByPart(WaterPart part)
    {
        if (!controlledByParts)
            return;

        mActivatedByPart = true;

        Transform transf = transform;

        // The pose is recorded only on the first activation, so later reparenting cannot overwrite
        // it.
        if (mOriginalParent == null)
        {
            mOriginalParent = transf.parent;
            mOriginalLocalPos = transf.localPosition;
            mOriginalLocalRot = transf.localRotation;
        }

        if (!mActivated)
        {
            // Walks up to the nearest ancestor tagged as a terrain root; if there is none, the
            // surface keeps its current parent.
            Transform localRoot = part.transform.parent;

            while (localRoot != null && !localRoot.CompareTag(TerrainPart.RootTag))
                localRoot = localRoot.parent;

            if (localRoot != null && transf.parent != localRoot)
            {
                // Store old transform and reset. this has to be done in case it is done before terrain stamping
                transf.parent = localRoot;
                transf.localPosition = mOriginalLocalPos;
                transf.localRotation = mOriginalLocalRot;
            }

            gameObject.SetActive(true);

            mActivated = true;
        }
    }

    /// <summary>
    /// Depth is assigned before the early exit so the out value is set on every path; a positive
    /// depth is not enough, because the point must also lie inside the box collider's bounds.
    /// </summary>
    private bool _IsBelowSurface(Vector3 point, out float depth)
    {
        depth = mWaterLevel - point.y;

        if (!mActivated || mCollider == null || depth < 0.0f)
            return false;

        depth = mWaterLevel - point.y;

        return mCollider.bounds.Contains(point);
    }

    /// <summary>
    /// Returns the depth from the first registered surface that contains the point; when none does,
    /// depth is -1.
    /// </summary>
    public static bool IsBelowSurface(Vector3 point, out float depth)
    {
        for (int j = msSurfaces.Count, i = 0; i < j; ++i)
        {
            if (msSurfaces[i]._IsBelowSurface(point, out depth))
                return true;
        }

        depth = -1.0f;

        return false;
    }

    private void OnTriggerEnter(Collider other)
    {
// Ignore triggers and wheel colliders
        if ((other.isTrigger) || other is WheelCollider)
            return;

        Rigidbody attachedBody = other.attachedRigidbody;

        int insertIndex;
        int i;
        bool nextBodyFound = false;
        BodyWaterData bodyData = null;

        // Scans for a duplicate collider, which is ignored, and for the body's existing run. On
        // leaving that run the loop breaks, so i ends just after it, or at Count for a new body.
        // Example: [A,A,B] with a new A collider breaks at i = 2 and yields [A,A,A,B].
        for (insertIndex = mColliders.Count, nextBodyFound = false, bodyData = null, i = 0; i < insertIndex; ++i)
        {
            ColliderItem colInfo = mColliders[i];

            if (colInfo.collider == other)
            {
                nextBodyFound = true;
                return;
            }

            colInfo = mColliders[i];

            if (colInfo.body == attachedBody)
            {
                if (!nextBodyFound)
                {
                    // Copy body data for water surface check
                    nextBodyFound = true;

                    colInfo = mColliders[i];

                    // Reusing the run's data keeps wasUnderwater shared across the body's
                    // colliders.
                    bodyData = colInfo.data;
                }

                continue;
            }

            if (nextBodyFound)
                break;
        }

        if (bodyData == null)
            bodyData = new BodyWaterData();

        mColliders.Insert(i, new ColliderItem(attachedBody, other, bodyData));

        // Only a body seen for the first time gets damage, dampening and a splash, so extra
        // colliders of the same body do not repeat them.
        if (!nextBodyFound)
        {
            Car c = Car.GetCar(attachedBody);

            if (c != null)
            {
                // Damage scales with entry speed: entering at 3 units per second gives 3 * 10 =
                // 30.
                c.ApplySimpleDamage(attachedBody.velocity.magnitude * waterDamageFact, attachedBody);
                c.setInWater();
            }

            // Removes 75% of the vertical velocity only; x and z are zeroed so horizontal motion
            // is kept.
            Vector3 vertDampenVec = attachedBody.velocity * (-0.75f);
            vertDampenVec.x = vertDampenVec.z = 0.0f;
            attachedBody.AddForce(vertDampenVec, ForceMode.VelocityChange);

            Vector3 angDampenVec = attachedBody.angularVelocity * (-0.75f);
            attachedBody.AddTorque(angDampenVec, ForceMode.VelocityChange);

            if (WaterController.active != null)
            {
                Vector3 splashpoint = other.bounds.center;
                splashpoint.y = mWaterLevel;

                if (WaterController.active.splashEffect != null)
                    Instantiate(WaterController.active.splashEffect, splashpoint, Quaternion.identity);

                float sqrVel = attachedBody.velocity.sqrMagnitude;
                // Colliders tagged as decor splash silently. Others pick the sound by speed: 6
                // units per second gives 36 > 25 and the big sound, while 4 gives the small one.
                if (!other.CompareTag(Tags.Decor))
                {
                    if (sqrVel > ksBigSplashSoundThreshold * ksBigSplashSoundThreshold)
                    {
                        if (WaterController.active.splashSounds != null)
                            WaterController.active.splashSounds.SpawnSoundEffect(splashpoint);
                    }
                    else if (WaterController.active.splashSoundsSmall != null)
                        WaterController.active.splashSoundsSmall.SpawnSoundEffect(splashpoint);
                }
            }
        }
    }

    /// <summary>
    /// Walks mColliders one body run at a time, and the extra pass at i == count flushes the last
    /// run. For [A,A,B], A is updated with 0..1 at i = 2 and B with 2..2 at i = 3. When UpdateBody
    /// returns false the whole run is removed, which is how bodies leave the list.
    /// </summary>
    private void FixedUpdate()
    {
        Rigidbody currentBody = null;

        int insertIndex = 0;
        int count = mColliders.Count;

        for (int i = 0; i <= count; ++i)
        {
            if (i != count)
            {
                if (mColliders[i].body == currentBody)
                    continue;
            }

            if (currentBody != null)
            {
                if (!UpdateBody(currentBody, insertIndex, i - 1))
                {
                    mColliders.RemoveRange(insertIndex, i - insertIndex);
                    count = mColliders.Count;
                    // The next body's entries moved down to where the removed ones began.
                    i = insertIndex;
                }
            }

            if (i < count)
            {
                insertIndex = i;
                currentBody = mColliders[i].body;
            }
        }
    }

    /// <summary>
    /// Sets mActivated first. A part-controlled surface that was not activated this frame then gets
    /// its original parent back and its GameObject deactivated, and it stops updating until
    /// ActivateByPart enables it again.
    /// </summary>
    private void LateUpdate()
    {
        mActivated = true;

        if (controlledByParts && !mActivatedByPart)
        {
            if (mOriginalParent != null)
                transform.parent = mOriginalParent;

            gameObject.SetActive(false);

            mActivated = false;
        }

        mActivatedByPart = false;
    }

    /// <summary>
    /// Processes one body's run [startIdx, endIdx], treating each collider as its world bounds.
    /// Returns false only when every collider's bottom is at or above the water, which makes
    /// FixedUpdate drop the run; a sleeping body returns true early and keeps its entries.
    /// </summary>
    private bool UpdateBody(Rigidbody body, int startIdx, int endIdx)
    {
        float fullVolume = 0.0f;
        float volPortion = 0.0f;

        bool underwater = true;
        bool above = true;

        bool sleeping = body.IsSleeping();

        float bodyLinVelSqr = 0.0f;
        float bodyAngVelSqr = 0.0f;
        bool bodyStill = true;

        {
            bodyLinVelSqr = body.velocity.sqrMagnitude;
            bodyAngVelSqr = body.angularVelocity.sqrMagnitude;

            bodyStill = bodyLinVelSqr < ksRippleLinearVelThreshold * ksRippleLinearVelThreshold && bodyAngVelSqr < ksRippleAngularVelThreshold * ksRippleAngularVelThreshold;
        }

        for (int i = startIdx; i <= endIdx; ++i)
        {
            ColliderItem item = mColliders[i];
            Collider col = item.collider;
            Bounds bounds = col.bounds;
            Vector3 size = bounds.size;
            // Bounds volume stands in for collider volume.
            float volume = size.x * size.y * size.z;
            fullVolume += volume;

            if (bounds.max.y > mWaterLevel)
                underwater = false;

            if (bounds.min.y < mWaterLevel)
                above = false;

            // The submerged part is a linear share by height: bounds from y 0 to 2 with water at
            // 0.5 add a quarter of the volume.
            if (bounds.max.y < mWaterLevel)
            {
                volPortion += volume;
            }
            else if (bounds.min.y < mWaterLevel)
            {
                float h = mWaterLevel - bounds.min.y;
                volPortion += volume * (h / size.y);
            }

            {
                /* detect particle emitting conditions */
                float sizeAxisFact = (size.x / size.z);
                bool axisIsInvalid = sizeAxisFact < ksMaxInvAxisFactForSurfaceEstimate || sizeAxisFact > ksMaxAxisFactForSurfaceEstimate;

                // Ripples exist only on colliders that cross the surface; in any other case the
                // emitter is stopped and released.
                if (bounds.max.y < mWaterLevel || bounds.min.y >= mWaterLevel || axisIsInvalid || bodyStill)
                {
                    if (item.rippleEffect)
                    {
                        item.rippleEffect.emit = false;
                        item.rippleEffect = null;
                        mColliders[i] = item;
                    }
                }
                else if (bounds.min.y < mWaterLevel)
                {
                    float surfaceH = mWaterLevel - bounds.min.y;
                    // Moves along the bounds diagonal by the submerged fraction, then pins y just
                    // above the water: min (0,0,0), size (2,2,2) and water at 0.5 give (0.5, 0.55,
                    // 0.5).
                    Vector3 particlePos = bounds.min + size * (surfaceH / size.y);
                    particlePos.y = mWaterLevel + ksParticleOffset;

                    if (item.rippleEffect == null && WaterController.active != null)
                    {
                        item.rippleEffect = WaterController.active.AddRipple();
                        mColliders[i] = item;
                    }

                    if (item.rippleEffect != null)
                        item.rippleEffect.transform.position = particlePos;
                }
            }
        }

        Car c = Car.GetCar(body);

        if (underwater)
        {
            // Check for first entry

            BodyWaterData bodyData = mColliders[startIdx].data;

            if (!bodyData.wasUnderwater)
            {
                if (c != null)
                    c.setUnderwater();

                Vector3 pos = body.transform.position;
                pos.y = mWaterLevel;

                if (WaterController.active != null && WaterController.active.bubbleSounds != null)
                    WaterController.active.bubbleSounds.SpawnSoundEffect(pos);

                if (WaterController.active != null)
                    WaterController.active.EmmitRipple(pos);

                bodyData.wasUnderwater = true;
            }
        }

        // Sleeping bodies get no forces and no underwater-fraction update.
        if (sleeping)
            return true;

        // Passes the fraction of the body's summed bounds volume that is below the water, from 0
        // to 1.
        if (c != null)
            c.SetUnderwaterFact(volPortion / fullVolume, body);

        if (above)
            return false;

        float damping = 5.0f;
        float angularDamping = 5.0f;

        // Drag is proportional to velocity and mass, with a coefficient of 5 for both the linear
        // and the angular part.
        Vector3 forceVec = body.velocity * (-damping * body.mass);
        Vector3 torqueVec = body.angularVelocity * (-angularDamping * body.mass);

        body.AddTorque(torqueVec);

        // A fully submerged body takes the whole drag at its center of mass. A partly submerged
        // one has it split among colliders at their centers, weighted by submerged volume over
        // fullVolume, so it gets less drag the less of it is under water.
        if (underwater)
        {
            body.AddForce(forceVec);
        }
        else if (fullVolume > 0.0f)
        {
            for (int i = startIdx; i <= endIdx; ++i)
            {
                Collider col = mColliders[i].collider;
                Bounds bounds = col.bounds;
                Vector3 compPos = bounds.center;
                compPos.y = bounds.min.y;

                if (compPos.y < mWaterLevel)
                {
                    Vector3 boundsSize = bounds.size;

                    float boundsArea = boundsSize.x * boundsSize.z;
                    // Depth is capped at the collider height, so a fully submerged collider counts
                    // its whole volume.
                    float submergedVolume = Mathf.Min(mWaterLevel - compPos.y, boundsSize.y) * boundsArea;
                    float relativeForce = submergedVolume / fullVolume;

                    body.AddForceAtPosition(forceVec * relativeForce, bounds.center);
                }
            }
        }

        return true;
    }
}
