/*
 * Gives the player's tank a cannon and an engine-damage model. Taps, swipes and TV controller
 * buttons all go through DoAction, which fires only for the active player car once the game has
 * started. A shot plays effects, starts the reload timer and explodes at the nearest qualifying
 * raycast hit. Collisions and explosions feed ApplyEngineDamage, which drives the smoke tint past
 * half of engineHitpoints and crashes the car once the total reaches them. The shoot tooltip is
 * shown until the first shot.
 */
using System;
using UnityEngine;

public class Tank : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key; a stored 1 means the player has already fired once, so the tooltip is not
	/// shown again.
	/// </summary>
	private static readonly string TooltipName = "ShootTooltip";
	
	private bool mDestroyed;
	
	public float engineHitpoints = 50000f;
	
	public float maxDamagePerHit = 10000f;
	
	public float minDamagePerHit = 300f;
	
	public float damageBlockTime = 0.5f;
	
	public float raycastHeight = 1f;
	
	public float postCrashDrag = 1f;
	
	public float postCrashAngularDrag = 0.05f;
	
	public float reloadTime = 2.5f;
	
	public GameObject smallExplosionWithSmoke;
	
	public Transform fireOrigin;
	
	public Transform fireExitPoint;
	
	public Explosion tankHit;
	
	public AudioSource shotAudioSource;
	
	public GameObject engineSmoke;
	
	public Material engineSmokeMaterial;
	
	public float smokeIntensity;
	
	public Explosion crashExplosion;

	private PlayerCar mPlayerCar;

	private float mEngineDamageFact = 0.004f;

	private float mEngineDamage;

	private GameObject mFireObject;

	private LightFlash mFireLight;

	private float mReloadStatus;

	/// <summary>
	/// Time until which OnCollisionEnter ignores hits, so the repeated contacts of one impact count
	/// only once per damageBlockTime.
	/// </summary>
	private float mDamageBlockedUntil;

	private Material mSmokeMaterial;

	private bool mTooltipShown;

	private int mCarsDestroyed;

	public AudioSource jumpSound;
	
	public bool Destroyed
	{
		get
		{
			return this.mDestroyed;
		}
	}
	
	private void Awake()
	{
		this.mPlayerCar = base.GetComponent<PlayerCar>();
		// The muzzle effect is created once and parented to the car mesh so it follows the tank;
		// Fire only replays it.
		this.mFireObject = UnityEngine.Object.Instantiate(this.smallExplosionWithSmoke, this.fireExitPoint.position, this.fireExitPoint.rotation) as GameObject;
		this.mFireObject.transform.parent = this.mPlayerCar.car.meshTransform;
		this.mFireLight = this.mFireObject.GetComponentInChildren<LightFlash>();
		this.engineSmoke.SetActive(false);
		// A copy of the smoke material, so tint changes made in Update affect only this tank; it
		// starts fully transparent.
		this.mSmokeMaterial = new Material(this.engineSmokeMaterial);
		this.mSmokeMaterial.SetColor("_TintColor", new Color(0f, 0f, 0f, 0f));
		foreach (Renderer r in this.engineSmoke.GetComponentsInChildren<Renderer>())
		{
			r.material = this.mSmokeMaterial;
		}
		if (PlayerPrefs.GetInt(Tank.TooltipName, 0) == 0)
		{
			if (GamePlatform.IsButtonRemoteTV)
			{
				Tooltip.Instance.tooltip = (Tank.TooltipName + "_TV").l();
			}
			else if (GamePlatform.isAppleTV)
			{
				Tooltip.Instance.tooltip = (Tank.TooltipName + "_ATV").l();
			}
			else
			{
				Tooltip.Instance.tooltip = Tank.TooltipName.l();
			}
			this.mTooltipShown = true;
		}
	}
	
	private void HideTooltip(bool success = true)
	{
		if (this.mTooltipShown)
		{
			// Only a shot counts as success. A crash removes the tooltip but leaves the key unset,
			// so the tooltip shows again in the next game.
			if (success)
			{
				PlayerPrefs.SetInt(Tank.TooltipName, 1);
			}
			Tooltip.DestroyTooltip();
			this.mTooltipShown = false;
		}
	}
	
	private void HandleTap()
	{
		this.DoAction();
	}

	private void OnSwipeUp()
	{
		this.DoAction();
	}

	private void DoAction()
	{
		if (this.mPlayerCar == null || this.mPlayerCar != PlayerCar.active || !this.mPlayerCar.gameStarted || this.mPlayerCar.car.Autobahn == null)
		{
			return;
		}
		this.Fire();
	}
	
	private void Fire()
	{
		// mReloadStatus is set to reloadTime on each shot and counted down in Update, so shots are
		// at least 2.5 seconds apart by default.
		if (this.mPlayerCar.car.HasCrashed || this.mReloadStatus > 0f)
		{
			return;
		}
		this.mFireObject.GetComponent<ParticleSystem>().Play();
		this.mFireLight.DoFlash();
		this.shotAudioSource.Play();
		this.mReloadStatus = this.reloadTime;
		Vector3 position = this.fireOrigin.position;
		// The ray starts at the fixed world height raycastHeight, not at the barrel's height, and
		// runs along the exit point's forward direction.
		position.y = this.raycastHeight;
		RaycastHit[] hits = Physics.RaycastAll(position, this.fireExitPoint.TransformDirection(Vector3.forward));
		RaycastHit hit = default(RaycastHit);
		bool hasHit = false;
		float nearestDistance = float.PositiveInfinity;
		// Keeps the nearest hit, skipping decor, collectables and this tank's own rigidbody; with
		// no hit, no explosion is spawned.
		foreach (RaycastHit raycastHit in hits)
		{
			if (raycastHit.distance < nearestDistance)
			{
				if (!raycastHit.collider.CompareTag(Tags.Decor) && !raycastHit.collider.CompareTag(Tags.Collectable))
				{
					if (raycastHit.rigidbody != base.GetComponent<Rigidbody>())
					{
						hasHit = true;
						hit = raycastHit;
						nearestDistance = raycastHit.distance;
					}
				}
			}
		}
		if (hasHit)
		{
			this.tankHit.ExplodeAt(hit.point, 1f);
		}
		this.HideTooltip(true);
	}
	
	private void Update()
	{
		// Keeps decreasing below zero; only its sign matters to Fire.
		this.mReloadStatus -= Time.deltaTime;
		if (this.mReloadStatus <= 0f)
		{
			this.mPlayerCar.hasAction = true;
		}
		if (this.mPlayerCar.car.HasCrashed)
		{
			this.smokeIntensity = 1f;
		}
		if (this.smokeIntensity > Mathf.Epsilon)
		{
			this.engineSmoke.SetActive(true);
			// Intensity 1 gives black smoke at alpha 0.5; intensity 0.5 gives grey 0.25 at alpha
			// 0.25.
			float grey = (1f - this.smokeIntensity) * 0.5f;
			this.mSmokeMaterial.SetColor("_TintColor", new Color(grey, grey, grey, this.smokeIntensity * 0.5f));
		}
		else
		{
			this.engineSmoke.SetActive(false);
		}
		if (GamePlatform.IsTV && (InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action1).WasPressed || InControl.InputManager.ActiveDevice.Action3.WasPressed || InControl.InputManager.ActiveControllerDevice.RightTrigger || Input.GetKeyDown(KeyCode.UpArrow)) && !PauseMenu.Instance.mVisible)
		{
			this.DoAction();
		}
		Car car = base.GetComponent<Car>();
		// In lane 0, where the road part is not open, the car is set spinning; the jump sound
		// plays only on the frame that starts the spin.
		if (car.Lane == 0 && !car.AutobahnPart.isOpen)
		{
			if (!car.spinning)
			{
				this.jumpSound.Play();
			}
			car.spinning = true;
		}
	}
	
	private void OnGUI()
	{
		if (Application.isEditor)
		{
			// Editor-only readout of accumulated engine damage.
			GUI.Label(new Rect(0f, 0f, 100f, 30f), ((long)this.mEngineDamage).ToString());
		}
	}

	public void OnCollisionEnter(Collision collision)
	{
		GameObject other = collision.gameObject;
		if (other.CompareTag(Tags.Decor) || other.CompareTag(Tags.Collectable))
		{
			return;
		}
		if (this.mDamageBlockedUntil > Time.time)
		{
			return;
		}
		float otherMass = 0f;
		// A collider without a rigidbody leaves the mass at 0, which yields no raw damage, though
		// ApplyEngineDamage still applies its minimum.
		if (collision.collider.attachedRigidbody != null)
		{
			otherMass += collision.collider.attachedRigidbody.mass;
		}
		float damage = 0f;
		foreach (ContactPoint contactPoint in collision.contacts)
		{
			// Per contact, damage is the impact speed along the contact normal times the other
			// body's mass, weighted by how directly fore or aft of the tank the contact lies.
			float normalSpeed = Vector3.Dot(contactPoint.normal, collision.relativeVelocity);
			Vector3 toContact = contactPoint.point - base.transform.position;
			toContact.y = 0f;
			toContact.Normalize();
			Vector3 rearDirection = base.transform.TransformDirection(Vector3.back);
			rearDirection.y = 0f;
			rearDirection.Normalize();
			// Squared cosine between the flattened rear direction and the direction to the
			// contact: 1 straight behind or ahead, 0.5 at 45 degrees, 0 at the sides.
			float rearWeight = Vector3.Dot(rearDirection, toContact);
			rearWeight *= rearWeight;
			damage += Mathf.Abs(normalSpeed * rearWeight * otherMass);
		}
		this.ApplyEngineDamage(damage);
	}

	private void OnCarCrashedWithPlayer(Car car)
	{
		// Counts cars destroyed by this tank; each achievement unlocks once the count reaches its
		// threshold, and the unlock call repeats on later kills.
		this.mCarsDestroyed++;
		if (this.mCarsDestroyed >= AchievementCostants.Military1)
		{
			AchievementManager.UnlockAchievement("Military1");
		}
		if (this.mCarsDestroyed >= AchievementCostants.Military2)
		{
			AchievementManager.UnlockAchievement("Military2");
		}
		if (this.mCarsDestroyed >= AchievementCostants.Military3)
		{
			AchievementManager.UnlockAchievement("Military3");
		}
	}
	
	private bool ApplyEngineDamage(float damage)
	{
		// Example: raw damage 100000 scales to 400. Results are clamped to 300..10000, so even a
		// tiny hit costs 300.
		damage *= this.mEngineDamageFact;
		if (damage > this.maxDamagePerHit)
		{
			damage = this.maxDamagePerHit;
		}
		if (damage < this.minDamagePerHit)
		{
			damage = this.minDamagePerHit;
		}
		this.mEngineDamage += damage;
		if (damage > 0f)
		{
			this.mDamageBlockedUntil = Time.time + this.damageBlockTime;
		}
		// With the default 50000 hitpoints, smoke starts above 25000 damage and 37500 gives
		// intensity 0.5. Reaching 50000 marks the tank destroyed and crashes the car.
		if (this.mEngineDamage > this.engineHitpoints * 0.5f)
		{
			if (this.mEngineDamage < this.engineHitpoints)
			{
				this.smokeIntensity = (this.mEngineDamage - this.engineHitpoints * 0.5f) / (this.engineHitpoints * 0.5f);
			}
			else
			{
				this.smokeIntensity = 1f;
				this.mDestroyed = true;
				this.mPlayerCar.car.Crash(0f);
				return true;
			}
		}
		return false;
	}
	
	public bool CrashByExplosion(float expDamage)
	{
		// Returns true only when this damage destroyed the tank.
		return this.ApplyEngineDamage(expDamage);
	}
	
	private void OnCrashed()
	{
		this.HideTooltip(false);
		// Rigidbody drag is switched to the post-crash values for the wreck.
		base.GetComponent<Rigidbody>().drag = this.postCrashDrag;
		base.GetComponent<Rigidbody>().angularDrag = this.postCrashAngularDrag;
		// The explosion is parented to the tank so it moves with the wreck.
		if (this.crashExplosion != null)
		{
			Explosion explosion = UnityEngine.Object.Instantiate(this.crashExplosion, base.transform.position, Quaternion.identity) as Explosion;
			explosion.transform.parent = base.transform;
		}
		// Crashing while in lane 0 unlocks this achievement.
		if (this.mPlayerCar.car.Lane == 0)
		{
			AchievementManager.UnlockAchievement("TankSmart");
		}
	}
}
