using UnityEngine;

/// <summary>
/// Holds static pools of skid trails and smoke shared by all cars; it disables itself on legacy
/// devices.
/// </summary>
public class CarEffectsManager : MonoBehaviour
{
	private static ComponentPool<SkidTrail> msTrails;
	private static ComponentPool<SkidParticles> msParticles;

	// Here we configure our static instance
	private static CarEffectsManager msInstance = null;
	public static CarEffectsManager Instance { get { return msInstance; } }

	public SkidTrail skidTrailPrefab;
	public int skidTrailCount;

	public SkidParticles skidParticlesPrefab;
	public int skidParticlesCount;

	public int minQualityLevel = 1;

	void Start()
	{
		// Skip on legacy devices
		if (GameSession.IsLegacyDevice())
			return;

		// Intialize our static reference to ourself
		msInstance = this;

		// Create skid trail pool
		msTrails = new ComponentPool<SkidTrail>(skidTrailPrefab, transform, skidTrailCount);

		// Create skid particle pool
		msParticles = new ComponentPool<SkidParticles>(skidParticlesPrefab, transform, skidParticlesCount);
	}

	void Update()
	{
		// Only the registered instance drives the pools, so extra managers do nothing.
		if(msInstance != this) return;

		// Update skid trails
		msTrails.DoUpdate();

		// Update skid particles
		msParticles.DoUpdate();
	}

	public static SkidTrail StartTrail(Vector3 pos)
	{
        // Skids are skipped below the quality level and on legacy devices.
        if (msInstance == null || QualitySettings.GetQualityLevel() < msInstance.minQualityLevel) return null;

		// Pull a component from the pool
		var trail = msTrails.ActivateComponent();

		// Pop the trail at the specified location
		if(trail != null) trail._StartTrail(pos);

		// Give back the trail so the user can stop the trail
		return trail;
	}

	public static SkidParticles StartSmoke(Vector3 pos, Quaternion rot)
	{
        if (msInstance == null || QualitySettings.GetQualityLevel() < msInstance.minQualityLevel) return null;

		// Pull a component from the pool
		var parts = msParticles.ActivateComponent();

		// Kickoff smoke particles at the specified location
		if(parts != null) parts._Start(pos, rot);

		// Give back the particles so the user can stop smoking
		return parts;
	}
}
