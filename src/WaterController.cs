using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world's water: its levels, and on the active controller the effects and sounds for
/// splashes, explosions in water and ripples.
/// </summary>
public class WaterController : MonoBehaviour
{
    // Height of the water under the road (at 0); crash sounds play only above it.
    public static float waterLevel = -3f;
    // Anything that sinks below this is gone: traffic there returns to its pool.
    public static float waterGroundLevel = -10f;
    // Explosions less deep than this under the surface throw up the heavy water effect.
    public static readonly float ksWaterExplosionThreshold = 2f;
    private static readonly float ksRippleBurstTime = 0.5f;

    public static WaterController active;

    public GameObject waterExplosionHeavy;
    public GameObject waterExplosionLight;
    public GameObject splashEffect;
    public SoundEffectSet splashSounds;
    public SoundEffectSet splashSoundsSmall;
    public SoundEffectSet bubbleSounds;
    public ParticleEmitter ripplePrefab;

    // A ripple whose emitter was switched off by its user is free to be handed out again.
    private List<ParticleEmitter> mRipples = new List<ParticleEmitter>();

    void Awake()
    {
        active = this;
    }

    void OnDestroy()
    {
        if (active == this)
            active = null;
    }

    /// <summary>
    /// An emitting ripple for the caller to place each frame and switch off when done.
    /// </summary>
    public ParticleEmitter AddRipple()
    {
        ParticleEmitter ripple = null;
        foreach (ParticleEmitter r in mRipples)
        {
            if (!r.emit)
            {
                ripple = r;
                break;
            }
        }
        if (ripple == null)
        {
            ripple = Instantiate(ripplePrefab);
            ripple.transform.SetParent(transform, true);
            mRipples.Add(ripple);
        }
        ripple.emit = true;
        return ripple;
    }

    /// <summary>
    /// A short burst of ripples at pos.
    /// </summary>
    public void EmmitRipple(Vector3 pos)
    {
        ParticleEmitter ripple = AddRipple();
        ripple.transform.position = pos;
        StartCoroutine(StopRipple(ripple));
    }

    private IEnumerator StopRipple(ParticleEmitter ripple)
    {
        yield return new WaitForSeconds(ksRippleBurstTime);
        ripple.emit = false;
    }
}
