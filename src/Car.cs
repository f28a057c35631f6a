/*
 * Drives one vehicle along the autobahn. While it is normal traffic, the car is kinematic and is
 * placed each frame from a bahn position, a lane and a speed. After a crash it becomes a free
 * rigidbody whose damage, altitude and camera interest are tracked. Init places the car, and
 * DoUpdate advances it through lane changes, spins and truck placement. Crash switches the car to
 * physics, removes it from the lane queues and starts CrashUpdateLoop, which then calls DoUpdate's
 * crashed branch every frame. Collision, trigger, explosion and water callbacks feed Crash and
 * ApplyDamageForBody, which credit damage to PlayerCar.active. OnSpawned and OnDespawned reset
 * per-life state so pooled instances can be reused.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using EasyEditor;

public class Car : MonoBehaviour
{
	/// <summary>
	/// Awake gives this priority to the engine sources of non-player cars; Unity treats higher
	/// numbers as less important, so traffic engines lose voices before sources at the default of
	/// 128.
	/// </summary>
	public static readonly int EngineSoundPriority = 196;
	public static readonly float DespawnLowerY = -10f;
	public static readonly float DespawnCameraDist = 150f;

	/// <summary>
	/// Equals 1/75 and turns raw damage (relative speed times mass) into credited damage. For
	/// example, a 1000 kg car hit at 15 gives 15000 raw and 200 credited, before the player and car
	/// multipliers.
	/// </summary>
	public static readonly float DamageFact = 0.013333334f;
	/// <summary>
	/// Seconds after the last accepted damage that CrashUpdateLoop keeps the damage label visible;
	/// player vehicles use the longer value below.
	/// </summary>
	public static readonly float DamageShowTime = 3f;
	public static readonly float DamageShowTimePlayer = 5f;
	/// <summary>
	/// Minimum body speed, compared squared, for a crashed body to earn camera interest in
	/// checkInterestValue.
	/// </summary>
	public static readonly float CameraFollowMinVelocity = 1f;

	/// <summary>
	/// Speed lost per second while braking in DoUpdate, down to a floor of half the initial speed.
	/// </summary>
	public static readonly float BreakVelocity = 10;

	public static readonly float FogStart = 100f;
	public static readonly float FogEnd = 250f;
	public static readonly float FogStartDisabled = 1000f;
	public static readonly float FogEndDisabled = 1100;

	/// <summary>
	/// Peak height above which a collision adds fall damage in OnCollisionEnter; only the height
	/// above this value counts.
	/// </summary>
	public static readonly float AltitudeDamageThreshold = 10f;
	public static readonly float AltitudeDamageFact = 10f;

	/// <summary>
	/// In SetUnderwaterFact, turns a rise in the underwater fraction into a relative velocity for
	/// ApplySimpleDamage.
	/// </summary>
	public static readonly float WaterDamageVelocityConstant = 1000f;

	/// <summary>
	/// Interleaved pairs read by the spin code in DoUpdate. The even entry of each pair is blended
	/// into the spin height and the odd entry is a pitch angle in degrees. The number of pairs also
	/// sets how long a spin lasts.
	/// </summary>
	private static readonly float[] ksSpinTable = {
		0f,
		0f,
		0.1191875f,
		4.627065f,
		0.2385665f,
		9.209998f,
		0.3578202f,
		13.76972f,
		0.4768344f,
		18.31664f,
		0.5955043f,
		22.86039f,
		0.5975416f,
		26.87816f,
		0.764148f,
		30.17549f,
		0.7671698f,
		31.74267f,
		0.9493791f,
		35.432f,
		0.9554611f,
		37.34692f,
		1.156682f,
		41.74133f,
		1.167192f,
		44.01277f,
		1.402658f,
		49.18697f,
		1.418638f,
		51.74374f,
		1.691355f,
		58.311f,
		1.723736f,
		62.26789f,
		2.033865f,
		71.09414f,
		2.318244f,
		79.1148f,
		2.60497f,
		87.1276f,
		2.892252f,
		95.13255f,
		3.17819f,
		103.1296f,
		3.460801f,
		111.1187f,
		3.738072f,
		119.0999f,
		4.007987f,
		127.0731f,
		4.26858f,
		135.0382f,
		4.517964f,
		142.9953f,
		4.754373f,
		150.9443f,
		4.976192f,
		158.8852f,
		5.181994f,
		166.818f,
		5.370562f,
		174.7427f,
		5.540912f,
		-177.3406f,
		5.692313f,
		-169.4319f,
		5.824301f,
		-161.531f,
		5.936685f,
		-153.638f,
		6.029548f,
		-145.7527f,
		6.103248f,
		-137.8751f,
		6.158411f,
		-130.0051f,
		6.195914f,
		-122.1426f,
		6.216868f,
		-114.2876f,
		6.222604f,
		-106.4401f,
		6.214635f,
		-98.60017f,
		6.19464f,
		-90.76769f,
		6.164423f,
		-82.94279f,
		6.125883f,
		-75.12549f,
		6.080982f,
		-67.31587f,
		6.031703f,
		-59.51403f,
		5.980019f,
		-51.72004f,
		5.927852f,
		-43.93395f,
		5.877047f,
		-36.15585f,
		5.829333f,
		-28.38581f,
		5.786293f,
		-20.62385f,
		5.749339f,
		-12.86999f,
		5.719689f,
		0f
	};


	[Inspector(group = "Car Settings")]
	public CarInfo carInfo;
	/// <summary>
	/// Reads through carInfo, so carInfo must be assigned before Awake, where SpawnRigidbody reads
	/// it.
	/// </summary>
	public CarInfo.BodyProperties bodyProperties { get { return carInfo.bodyProperties; } }
	public CarMesh carMesh;

	private Autobahn mAutobahn;
	private AutobahnPart mAutobahnPart;
	/// <summary>
	/// mBahnPos is the distance along the road. mScoredBahnPos follows it while driving, but the
	/// crashed branch of DoUpdate does not advance it, so it keeps the position where normal
	/// driving ended; UpdateCamera uses that.
	/// </summary>
	float mBahnPos;
	float mScoredBahnPos;
	bool mReversed;
	/// <summary>
	/// The lane-change code keeps the magnitude below 5 (below 4 in tank mode). Lane 0 gets special
	/// handling for shields, tank height and bridge spins, and negative lanes for the left-lane
	/// shield rule.
	/// </summary>
	int mLane = 1;
	/// <summary>
	/// Collects lane requests made while a change is running; when that change finishes, only the
	/// sign is used, for a single further step.
	/// </summary>
	int mLaneChangeQueue;
	bool mHasCrashed;
	bool mHasCrashedWithPlayer;
	/// <summary>
	/// OnSpawned sets this again, so the first DoUpdate after placement resets mLastFramePos to the
	/// placed position.
	/// </summary>
	bool mFirstFrame = true;
	Vector3 mLastFramePos;
	Vector3 mVelocityDir = Vector3.forward;
	Vector3 mVelocity = Vector3.zero;
	bool mBreaking;
	bool mBlinking;
	bool mDespawned;
	/// <summary>
	/// Lets one car be counted as crashed for PlayerCar.active at most once per life; OnDespawned
	/// clears it.
	/// </summary>
	bool mCrashCounted;
	
	/// <summary>
	/// Highest rigidbody y since the last fall-damage collision, which resets it; mMaxPeakAltitude
	/// is the highest over the whole crashed life.
	/// </summary>
	float mPeakAltitude = 0f;
	float mMaxPeakAltitude = 0f;

	/// <summary>
	/// Step being taken (sign gives direction) and progress from 0 to 1 of the current lane change.
	/// </summary>
	int mChangingLane = 0;
	float mChangingLanePos = 0f;

	/// <summary>
	/// mDamage is what the label shows and is cleared once the label expires. mDamageTotal keeps
	/// summing and raises the bar for later hits. mDamageTime is when damage was last accepted.
	/// </summary>
	float mDamage;
	float mDamageTotal;
	float mDamageTime;
	/// <summary>
	/// Damage per entry of Rigidbodies, in the same order; checkInterestValue reads it.
	/// </summary>
	float[] mDamagePerBody;
	Truck mTruck;
	PlayerCar mPlayerCar;
	Tank mTank;
	bool mShield;
	/// <summary>
	/// These flags only narrow the shield in the crash checks. The left-lane flag lets cars on
	/// negative lanes crash through a shield, and mShieldStatic being false lets a shielded car on
	/// lane 0 crash against static triggers.
	/// </summary>
	bool mShieldStatic;
	bool mShieldDisabledOnLeftLane;

	/// <summary>
	/// Prevents a second CrashUpdateLoop; the loop clears it when it ends.
	/// </summary>
	bool mCrashedUpdateRunning;

	float mInitialCrashVel;

	/// <summary>
	/// Largest underwater fraction seen so far; damage is applied only for increases above it.
	/// </summary>
	float mMaxUnderwaterFact = 0;

	Transform mTransform;
	Rigidbody mRigidbody;
	MaterialChanger mMaterialChanger;

	public bool HasShield { get { return mShield; } }
	public int ChangingLane { get { return mChangingLane; } }

	[HideInInspector]
	public Quaternion modelRotation = Quaternion.Euler(0, 180, 0);
	[HideInInspector]
	public Quaternion modelRotationReversed = Quaternion.identity;

	/// <summary>
	/// Shared empty result for a car with neither truck parts nor a rigidbody.
	/// </summary>
	static readonly Rigidbody[] ksNoBodies = new Rigidbody[0];

	public static readonly int DefaultLayer = 0;
	public static readonly int KinematicLayer = 10;
	public static readonly int WheelLayer = 13;
	public static readonly int WheelPlatformLayer = 15;
    
    /// <summary>
    /// Stored squared so OnCollisionEnter can compare against sqrMagnitude without a square root:
    /// above 3 spawns sparks, above 1 plays crash sounds.
    /// </summary>
    static readonly float mSparksMinVelDifference = 3f;
    static readonly float mSparksMinVelDifferenceSq = mSparksMinVelDifference * mSparksMinVelDifference;
    static readonly float mSoundMinVelDifference = 1f;
    static readonly float mSoundMinVelDifferenceSq = mSoundMinVelDifference * mSoundMinVelDifference;

	/// <summary>
	/// ApplyDamageForBody discards raw damage above this completely rather than clamping it.
	/// </summary>
	static readonly float ksMaxDamageBasePerCrash = 1e7f;

	/// <summary>
	/// A hit must exceed the larger of 50 and 1% of the car's total damage; for example, after
	/// 20000 total the bar is 200.
	/// </summary>
	static readonly float ksMinDamage = 50f;
	static readonly float ksMinRelDamageFact = 0.01f;

	public Vector3 VelocityDirection { get { return mVelocityDir; } }
	public PlayerCar playerCar { get { return mPlayerCar; } }

	public Vector3 ActualVelocity
	{
		get
		{
			// Dynamic bodies report their physics velocity; kinematic ones report the velocity
			// DoUpdate computed from road direction and speed.
			if (mRigidbody != null && !mRigidbody.isKinematic)
				return mRigidbody.velocity;
			else
				return mVelocity;
		}
	}

	Rigidbody[] mBodies;

	/// <summary>
	/// Lists the physics bodies: the car's own rigidbody, or for trucks the present tractor,
	/// trailer and hanger in that order. Once built, the cached array is returned as is, so its
	/// length and order are fixed at the first call; mDamagePerBody and checkInterestValue index by
	/// that order.
	/// </summary>
	public Rigidbody[] Rigidbodies
	{
		get
		{
			if (mBodies != null)
				return mBodies;
			if (mTruck == null && mRigidbody != null)
			{
				if (mBodies == null || mBodies.Length != 1)
					mBodies = new Rigidbody[1];
				mBodies[0] = mRigidbody;
				return mBodies;
			}
			if (mTruck != null)
			{
				// Counts only the truck parts that exist, e.g. a tractor with a trailer and no
				// hanger gives 2.
				int c = (mTruck.tractor != null ? 1 : 0) + (mTruck.trailer != null ? 1 : 0) + (mTruck.hanger != null ? 1 : 0);

				if (mBodies == null || mBodies.Length != c)
					mBodies = new Rigidbody[c];

				int i = 0;
				if (mTruck.tractor != null)
					mBodies[i++] = mTruck.tractor;
				if (mTruck.trailer != null)
					mBodies[i++] = mTruck.trailer;
				if (mTruck.hanger != null)
					mBodies[i++] = mTruck.hanger;

				return mBodies;
			}

			return ksNoBodies;
		}
	}

	/// <summary>
	/// Finds the Car that owns a body: either the component on the body itself, or the car a
	/// CarBodyDelegate on it points to. Returns null for a null body or when neither is found.
	/// </summary>
	public static Car GetCar(Rigidbody b)
	{
		if (b == null)
			return null;

		Car c = b.GetComponent<Car>();
		if (c == null)
		{
			CarBodyDelegate d = b.GetComponent<CarBodyDelegate>();
			if (d != null)
				c = d.Delegate;
		}

		return c;
	}

	public SoundEffect soundEffect { get { return carInfo.soundEffect; } }
	public SoundEffectSet crashSounds { get { return carInfo.crashSounds; } }

	public string carType { get { return carInfo.carType; } }

	/// <summary>
	/// Falls back to carType when no separate actual type is set; CarCrashed receives both.
	/// </summary>
	public string actualCarType { get { return (string.IsNullOrEmpty(carInfo.actualCarType)) ? carInfo.carType : carInfo.actualCarType; } }

	public float carSpawnFact { get { return carInfo.carSpawnFact; } }

	public float carDamageFact { get { return carInfo.carDamageFact; } }

	public float maxEngineVolume { get { return carInfo.maxEngineVolume; } }

	public float length { get { return carInfo.length; } }

	public ParticleEmitter sparks { get { return carInfo.sparks; } }

	#region Wheels
	[Inspector(group = "Prefab Settings")]
	public WheelCollider wheelFrontLeft;
	public WheelCollider wheelFrontRight;
	public WheelCollider wheelBackLeft;
	public WheelCollider wheelBackRight;
	#endregion

	#region Effects
	public Transform shadow;

	public Transform meshTransform;
	#endregion

	#region Indicators
	public GameObject indicatorFrontLeft;
	public GameObject indicatorFrontRight;
	public GameObject indicatorBackLeft;
	public GameObject indicatorBackRight;

	public GameObject breakLightBackLeft;
	public GameObject breakLightBackRight;
	#endregion

	#region Sounds
	public AudioSource engineAudioSource;
	#endregion

	float mSpeed;
	float mInitialSpeed;

	public float speed
	{
		get { return mSpeed; }
		set { mSpeed = value; }
	}

	public float initialSpeed { get { return mInitialSpeed; } }

	/// <summary>
	/// Tank behaviour applies to tank vehicles and to every car while the autobahn is in tutorial
	/// mode.
	/// </summary>
	public bool tankMode { get { return (mTank != null || (mAutobahn != null && mAutobahn.tutorialMode)); } }

	public float acceleration
	{
		get
		{
			if (mPlayerCar == null)
				return 0f;
			// Converts the gain per minute to per second, e.g. 120 gives 2.
			return mPlayerCar.speedGainPerMinute / 60f;
		}
	}

	public Lane.CarEntry LaneEntry;
	Lane.CarEntry mChangingEntry;
	public Lane.CarEntry ChangingEntry { get { return mChangingEntry; } }

	#region Body/Wheels

	public GameObject body;
	public GameObject wheels;
	#endregion

	#region Text
	public EasyFontTextMesh text;
	#endregion

	#region Functions
	/// <summary>
	/// Walks up from t, starting with t itself, and returns the nearest Car, or null.
	/// </summary>
	public static Car FindCarInParents(Transform t)
	{
		while (t != null)
		{
			Car car = t.GetComponent<Car>();
			if (car != null)
				return car;

			t = t.parent;
		}

		return null;
	}

	public Autobahn Autobahn { get { return mAutobahn; } }
	public AutobahnPart AutobahnPart { get { return mAutobahnPart; } }

	public float BahnPosition
	{
		get { return mBahnPos; }
		// Also resets the scored position, so placing a car moves both together.
		set
		{
			mBahnPos = value;
			mScoredBahnPos = value;
		}
	}

	/// <summary>
	/// Signed speed along the road; reversed cars move toward lower bahn positions.
	/// </summary>
	public float BahnSpeed { get { return (mReversed ? -speed : speed); } }
	public float ScoredBahnPosition { get { return mScoredBahnPos; } }

	public int Lane
	{
		get { return mLane; }
		set { mLane = value; }
	}

	[HideInInspector]
	public bool spinning = false;
	bool spinningStarted = false;
	float spinningPos = 0f;

	public float InitialCrashVel { get { return mInitialCrashVel; } set { mInitialCrashVel = value; } }

	public Vector3 LastFramePos { get { return mLastFramePos; } }

	public Vector3 Velocity { get { return mVelocity; } }

	public bool Reversed { get { return mReversed; } set { mReversed = value; } }
	public bool HasCrashed { get { return mHasCrashed; } }

	static void SetActive(GameObject go, bool active)
	{
		if (go != null)
			go.SetActive(active);
	}

	/// <summary>
	/// Caches components and creates a rigidbody from the body properties if there is none. Player
	/// cars start dynamic and all others kinematic on KinematicLayer; gravity stays off until Crash
	/// turns it on.
	/// </summary>
	void Awake()
	{
		mSpeed = carInfo.speed;

		mTransform = transform;
		mRigidbody = GetComponent<Rigidbody>();
		mTruck = GetComponent<Truck>();
		mPlayerCar = GetComponent<PlayerCar>();
		mTank = GetComponent<Tank>();

		mMaterialChanger = GetComponentInChildren<MaterialChanger>();

		AudioSource siren = GetComponent<AudioSource>();
		if (siren != null)
			siren.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;

		foreach (AudioSource s in GetComponentsInChildren<AudioSource>())
			s.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;

		SpawnRigidbody();

		if (mRigidbody != null)
		{
			mRigidbody.isKinematic = (mPlayerCar == null);
			mRigidbody.interpolation = RigidbodyInterpolation.None;
			mRigidbody.useGravity = false;
			gameObject.layer = (mRigidbody.isKinematic ? KinematicLayer : DefaultLayer);
		}
		// The player gets a shield only in tank mode.
		mShield = (mPlayerCar != null && tankMode);

		SetActive(indicatorFrontLeft, false);
		SetActive(indicatorFrontRight, false);
		SetActive(indicatorBackLeft, false);
		SetActive(indicatorBackRight, false);

		SetActive(breakLightBackLeft, false);
		SetActive(breakLightBackRight, false);

		if (mPlayerCar == null && engineAudioSource != null)
			engineAudioSource.priority = EngineSoundPriority;
	}

	/// <summary>
	/// Changes only direct children of body, and leaves children already on WheelPlatformLayer
	/// unchanged.
	/// </summary>
	void SetBodyLayer(int layer)
	{
		if (body == null)
			return;

		Transform t = body.transform;
		for (int i = 0, c = t.childCount; i < c; ++i)
		{
			Transform ct = t.GetChild(i);
			GameObject go = ct.gameObject;

			if (go.layer != WheelPlatformLayer)
				go.layer = layer;
		}
	}

	void SetWheelLayer(int layer)
	{
		if (wheels == null)
			return;

		Transform t = wheels.transform;
		for (int i = 0, c = t.childCount; i < c; ++i)
		{
			Transform ct = t.GetChild(i);
			GameObject go = ct.gameObject;
			go.layer = layer;
		}
	}

	/// <summary>
	/// Traffic cars hide their separate body and wheel objects until Crash shows them; the player's
	/// are shown at once on KinematicLayer.
	/// </summary>
	public void StartBodyAndWheels()
	{
		if (wheels != null) {
			if (mPlayerCar == null) {
				wheels.SetActive(false);
			} else {
				wheels.SetActive(true);
				SetWheelLayer(KinematicLayer);
			}
		}
		if (body != null) {
			if (mPlayerCar == null) {
				body.SetActive(false);
			} else {
				body.SetActive(true);
				SetBodyLayer(KinematicLayer);
			}
		}

	}

	void Start()
	{
		if (!mHasCrashed)
			StartBodyAndWheels();

		// A traffic car with no autobahn at Start was never given Init, so it is crashed at once
		// and then given its speed along local -Z, the travel direction.
		if (mAutobahn == null && mPlayerCar == null && !mHasCrashed)
		{
			// The car was spinning before, now it should travel straight through
			float initialVelocity = speed;
			InitWithCrash(mAutobahn, Vector3.zero);
			Rigidbody[] bodies = Rigidbodies;
			for (int i = 0; i < bodies.Length; ++i)
				if (bodies[i] != null)
					if (mTruck == null && spinning) {
						// Applying the velocity change at a point 10 units along local Z adds
						// rotation as well as the push.
						bodies [i].AddForceAtPosition (transform.TransformVector (new Vector3 (0f, 0f, -initialVelocity)), transform.TransformPoint (new Vector3 (0f, 0f, 10f)), ForceMode.VelocityChange);
					} else // Trucks need additional computation for spawning
						bodies[i].AddRelativeForce(new Vector3(0f, 0f, -initialVelocity), ForceMode.VelocityChange);
		}
	}

	/// <summary>
	/// Sets the autobahn and velocity that Crash and SetVelOneFrame rely on, then crashes with
	/// counting enabled.
	/// </summary>
	public void InitWithCrash(Autobahn autobahn, Vector3 velocity, float relVel = 0)
	{
		mAutobahn = autobahn;
		mVelocity = velocity;
		mLastFramePos = transform.position;

		Crash (relVel);
	}

	/// <summary>
	/// ClearDamage(false) drops the shown damage and the per-body damage but keeps the total.
	/// </summary>
	void ClearDamage(bool clearTotal)
	{
		mDamage = 0;

		if (clearTotal)
			mDamageTotal = 0;

		if (mDamagePerBody != null)
			for (int i = 0; i < mDamagePerBody.Length; ++i)
				mDamagePerBody[i] = 0;
	}

	/// <summary>
	/// Pool spawn reset. mCrashCounted and mPeakAltitude are reset in OnDespawned instead; the body
	/// returns to kinematic and its visuals to the driving state.
	/// </summary>
	void OnSpawned()
	{
		mAutobahn = null;
		mAutobahnPart = null;
		mHasCrashed = false;
		mHasCrashedWithPlayer = false;
		mFirstFrame = true;
		mBreaking = false;
		mBlinking = false;
		mDespawned = false;

		mWaterCamInterest = false;
		mWasUnderwater = false;
		
		mLane = 1;
		mBahnPos = 0f;
		mLaneChangeQueue = 0;

		mChangingLane = 0;
		mChangingLanePos = 0f;

		ClearDamage(true);
		mMaxUnderwaterFact = 0f;
		mDamageTime = 0;
		mInitialCrashVel = 0;
		mVelocity = Vector3.zero;
		mVelocityDir = Vector3.forward;

		if (mMaterialChanger != null)
			mMaterialChanger.RandomizeMaterial();

		if (mRigidbody != null)
			mRigidbody.isKinematic = true;

		gameObject.layer = (mRigidbody != null && mRigidbody.isKinematic ? KinematicLayer : DefaultLayer);
		StartBodyAndWheels();

		if (text != null)
			text.gameObject.SetActive(false);
		if (shadow != null)
			shadow.gameObject.SetActive(true);

		SetActive(indicatorFrontLeft, false);
		SetActive(indicatorFrontRight, false);
		SetActive(indicatorBackLeft, false);
		SetActive(indicatorBackRight, false);

		SetActive(breakLightBackLeft, false);
		SetActive(breakLightBackRight, false);
	}

	/// <summary>
	/// Fades the engine up linearly and a player's start sound down over time. With time 2, after
	/// one second the engine is at half of maxEngineVolume and the start sound at half its initial
	/// volume.
	/// </summary>
	System.Collections.IEnumerator DoStartEngineSoundOverTime(float time)
	{
		AudioSource start = null;
		if (GetComponent<PlayerCar>() != null)
			start = GetComponent<PlayerCar>().engineStartAudioSource;

		float startVolume = start != null ? start.volume : 0f;
		float cur = 0f;
		while (cur < time)
		{
			engineAudioSource.volume = cur / time * maxEngineVolume;
			if (start != null)
				start.volume = (1 - (cur / time)) * startVolume;
			cur += Time.deltaTime;

			yield return null;
		}
		engineAudioSource.volume = maxEngineVolume;
		if (start != null)
		{
			start.volume = 0;
			start.Stop();
		}
	}

	/// <summary>
	/// Starts the engine at silence so the coroutine's fade begins from zero.
	/// </summary>
	public void StartEngineSoundOverTime(float time)
	{
		if (engineAudioSource == null)
			return;

		engineAudioSource.volume = 0f;
		engineAudioSource.Play();
		StartCoroutine(DoStartEngineSoundOverTime(time));
	}

	public void ShutEngineSound()
	{
		if (engineAudioSource != null)
			engineAudioSource.Stop();
	}

	/// <summary>
	/// Must run before DoUpdate can move the car, because DoUpdate returns early while mAutobahn is
	/// null. It clears any lane change and sets both bahn positions, and OnCarInited lets other
	/// components react.
	/// </summary>
	public void Init(Autobahn bahn, AutobahnPart part, float bahnPos, int lane, float speed, bool reversed)
	{
		mAutobahn = bahn;
		mAutobahnPart = part;
		mChangingLane = 0;
		mChangingLanePos = 0;
		mLaneChangeQueue = 0;

		BahnPosition = bahnPos;
		Lane = lane;
		this.speed = speed;
		mInitialSpeed = speed;
		mReversed = reversed;

		gameObject.SendMessage("OnCarInited", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Starts a one-lane step if none is running; otherwise it adds the request to the queue. The
	/// step is taken over the following DoUpdate calls.
	/// </summary>
	public void ChangeLane(int rel)
	{
		if (rel == 0)
			return;
		if (mChangingLane == 0)
		{
			// In tank mode, moving onto lane 0 is refused while the current part is not open.
			if (tankMode && mAutobahnPart != null && mLane + rel == 0 && !mAutobahnPart.isOpen)
				return;

			mChangingLane = rel;
			mChangingLanePos = 0;

			if (mPlayerCar == null)
			{
				// Non-player cars reserve an entry in the target lane's queue right away; this
				// needs mAutobahn to be set.
				Lane nextLane = mAutobahn.GetLane(mLane + rel);
				if (nextLane != null)
					mChangingEntry = nextLane.InsertCarEntry(this);
				else
					mChangingEntry = null;
			}
		}
		else
			mLaneChangeQueue += rel;
	}



	/// <summary>
	/// Returns the sum of the truck parts' masses, otherwise the rigidbody mass, otherwise the
	/// configured mass, otherwise 0.
	/// </summary>
	public float GetBodyMass()
	{
		if (mTruck != null) {
			float f = 0f;
			if(mTruck.tractor != null) f += mTruck.tractor.mass;
			if(mTruck.trailer != null) f += mTruck.trailer.mass;
			if(mTruck.hanger != null) f += mTruck.hanger.mass;

			return f;
		}
		if (mRigidbody != null)
			return mRigidbody.mass;

		if (bodyProperties != null)
			return bodyProperties.mass;

		return 0;
	}

	/// <summary>
	/// Counts the first crash with the active player. It then sums damage over the contacts, adds
	/// fall damage, spawns sparks and sound, and crashes the car if it is unshielded, before
	/// crediting the damage.
	/// </summary>
	public void OnCollisionEnter(Collision collision)
	{
		GameObject go = collision.gameObject;
		if (go.CompareTag(Tags.Decor) || go.CompareTag(Tags.Collectable))
			return;

		// Count player collisions
		if (!mHasCrashedWithPlayer && go.CompareTag(Tags.Player) && collision.rigidbody != null && collision.rigidbody != null) {
			PlayerCar playerCar = collision.rigidbody.GetComponent<PlayerCar>();
			if (playerCar == PlayerCar.active) {
				playerCar.crashesWithPlayer++;
				mHasCrashedWithPlayer = true;
				playerCar.BroadcastMessage("OnCarCrashedWithPlayer", this, SendMessageOptions.DontRequireReceiver);
			}
		}

		// Before the game starts, a player car ignores collisions beyond the crash-with-player
		// count.
		if (mPlayerCar != null && !mPlayerCar.gameStarted)
			return;

		bool hasSpawnedSound = false;

		float damage = 0;
		float mass = GetBodyMass();
		ContactPoint[] contacts = collision.contacts;
		int count = contacts.Length;
		Rigidbody finalDmgBody = null;
		for (int i = 0; i < count; ++i)
		{
			ContactPoint ct = contacts[i];
			if (ct.thisCollider is WheelCollider || ct.otherCollider is WheelCollider)
				continue;
			// Skips contacts with bodies parented directly to this car, so its own parts do not
			// damage it.
			if (ct.otherCollider.attachedRigidbody == null || ct.otherCollider.attachedRigidbody.transform.parent != mTransform)
			{
				// Uses the relative velocity along the contact normal. Against another rigidbody,
				// a value below 1 is replaced by the full relative speed, so glancing hits between
				// bodies still count.
				float rel = Vector3.Dot(ct.normal, collision.relativeVelocity);
				if (rel < 1f && ct.otherCollider.attachedRigidbody != null)
					rel = collision.relativeVelocity.magnitude;

				// Uses this car's mass for every contact, so several contacts in one collision add
				// up.
				damage += Mathf.Abs(rel * mass);

				if (ct.thisCollider.attachedRigidbody != null)
					finalDmgBody = ct.thisCollider.attachedRigidbody;
			}
		}

		// Little jumping hack for low speed cars (should effect high speed cars)
		if (mPeakAltitude > AltitudeDamageThreshold)
		{
			float a = mPeakAltitude - AltitudeDamageThreshold;
			float v = Mathf.Sqrt(Mathf.Abs(2f * Physics.gravity.y * a));
			damage += v * v * mass;

			mPeakAltitude = 0;
		}

		// Only crashed cars spawn effects here, and only at the first non-wheel contact, because
		// the loop breaks after it.
		if (mHasCrashed && Autobahn.Instance != null)
		{
			for (int i = 0; i < count; ++i)
			{
				ContactPoint ct = contacts[i];
				if (ct.thisCollider.GetComponent<WheelCollider>() == null)
				{
					if (sparks != null)
					{
						if (collision.relativeVelocity.sqrMagnitude > mSparksMinVelDifferenceSq)
						{
							ParticleEmitter emitter = Autobahn.Instance.ParticlesPool.Spawn(sparks, ct.point, Quaternion.identity);
							if (emitter != null && ct.thisCollider.attachedRigidbody != null)
								emitter.worldVelocity = ct.thisCollider.attachedRigidbody.GetPointVelocity(ct.point);
						}
					}

                    if (collision.relativeVelocity.sqrMagnitude > mSoundMinVelDifferenceSq)
                    {
                        if (crashSounds != null)
                        {
                            // Crash sounds are suppressed below water level.
                            if (ct.point.y > WaterController.waterLevel)
                            {
                                crashSounds.SpawnSoundEffect(ct.point);
                            }
                        }
						hasSpawnedSound = true;
					}

					break;
				}
			}
		}
		
		// If the other collider sits under a truck, that truck's physics are spawned so it can
		// react.
		Truck parentTruck = null;

		if(collision.transform.parent != null) {
			parentTruck = collision.transform.parent.GetComponent<Truck>();
		}

		if(parentTruck != null) {
			parentTruck.SpawnPhysics();
		}

		// On the road, a hit with another car, or a child of one, crashes this car with counting,
		// unless a shield blocks it.
		if (mAutobahnPart != null && go != null)
		{
			if(	collision.gameObject.GetComponent<Car>() != null 
				|| 
				(
					collision.gameObject.transform.parent!=null 
					&& collision.gameObject.transform.parent.GetComponent<Car>() != null)
				) {

				Car otherCar = collision.gameObject.GetComponent<Car>();
				if(otherCar == null && collision.gameObject.transform.parent != null) {
					otherCar = collision.gameObject.transform.parent.GetComponent<Car>();
				}

				// Collision with shield active and disabled just with shield
				if (!mShield || (otherCar != null && otherCar.Lane < 0 && mShieldDisabledOnLeftLane)) {
					// Randomize crash effect direction
					if (mPlayerCar != null) {
						if (wheelFrontLeft!=null) wheelFrontLeft.steerAngle = UnityEngine.Random.Range(-20,20);
						if (wheelFrontRight!=null) wheelFrontRight.steerAngle = UnityEngine.Random.Range(-20,20);
					}

					if (!hasSpawnedSound) {
						if (mTransform.position.y > WaterController.waterLevel && crashSounds != null) {
							crashSounds.SpawnSoundEffect (mTransform.position);
						}
					}

					Crash(collision.relativeVelocity.magnitude);
				}
			}
		}

		// Any contact crashes an unshielded car. This call counts the crash only if the player has
		// already crashed, and Crash does nothing more if the car is already crashed.
		if (!mShield)
			Crash(collision.relativeVelocity.magnitude, false);

		// Runs after Crash, so the mHasCrashed check in ApplyDamageForBody passes for the hit that
		// caused the crash.
		ApplyDamageForBody(damage, finalDmgBody);
	}

	/// <summary>
	/// Scales raw damage by DamageFact and the player and car multipliers. It accepts the result
	/// only on a crashed car and above the minimum threshold, then adds it to the shown, total,
	/// per-body and player-caused totals.
	/// </summary>
	public void ApplyDamageForBody(float damage, Rigidbody body)
	{
		if (PlayerCar.active == null)
			return;

		if (damage > ksMaxDamageBasePerCrash)
			return;

		damage *= DamageFact * PlayerCar.active.DamageMultiplicator * carDamageFact;

		if (mHasCrashed && (damage > Mathf.Max(ksMinDamage, ksMinRelDamageFact * mDamageTotal)))
		{
			mDamage += damage;
			mDamageTotal += damage;
			mDamageTime = Time.time;

			Rigidbody[] bodies = Rigidbodies;
			if (body != null && bodies != null)
			{
				int bi = -1;
				for (int i = 0; i < bodies.Length; ++i)
					if (bodies[i] == body)
					{
						bi = i;
						break;
					}
				if (bi != -1)
				{
					// Resizes the per-body array to match the body list, which clears earlier
					// per-body damage.
					if (mDamagePerBody == null || mDamagePerBody.Length != mBodies.Length)
						mDamagePerBody = new float[mBodies.Length];

					mDamagePerBody[bi] += damage;
				}
			}

			PlayerCar.active.damageCaused += damage;
		}
	}

	void ApplyDamage(float damage)
	{
		ApplyDamageForBody(damage, null);
	}

	public void ApplyExplosionDamage(float damage, Rigidbody body)
	{
		// Don't damage car until it has crashed
		if (!mHasCrashed)
			return;

		ApplyDamageForBody(damage, body);
	}

	public void ApplySimpleDamage(float relVelocity, Rigidbody body)
	{
		// Don't damage car until it has crashed
		if (!mCrashCounted && mPlayerCar == null)
			return;

		float damage = relVelocity * GetBodyMass();
		ApplyDamageForBody(damage, body);
	}

	/// <summary>
	/// Handles trigger contacts of an uncrashed car. It crashes an unshielded other car, then
	/// crashes this one unless its shield holds.
	/// </summary>
	public void OnTriggerEnter(Collider other)
	{
		if(mPlayerCar != null && !mPlayerCar.gameStarted)
			return;

		if (mHasCrashed)
			return;

		if (other.gameObject.CompareTag(Tags.Decor) || other.gameObject.CompareTag(Tags.Collectable) || other.gameObject.CompareTag(Tags.Sensor))
			return;

		if (other.GetComponent<TruckTriggerDelegate>() != null)
		{
			other.GetComponent<TruckTriggerDelegate>().Delegate.SpawnPhysics();
		}

		Car otherCar = null;
		if (other.attachedRigidbody != null)
			otherCar = other.attachedRigidbody.GetComponent<Car>();
		if (otherCar == null && other.tag == Tags.Car)
			for(Transform t = other.transform; t != null && otherCar == null; otherCar = t.GetComponent<Car>(), t = t.parent) {}

		float relVel;
		// The other car crashes unless its shield holds; the relative speed of the two cars
		// becomes the crash speed and the damage speed.
		if (otherCar != null && (!otherCar.mShield || (otherCar.Lane < 0 && otherCar.mShieldDisabledOnLeftLane)))
		{
			relVel = (otherCar.ActualVelocity - ActualVelocity).magnitude;
			otherCar.Crash(relVel);
			otherCar.ApplySimpleDamage(relVel, other.attachedRigidbody);
		}
		else
			relVel = ActualVelocity.magnitude;

		// Stop processing if this car has already crashed
		if (mHasCrashed)
			return;

		if (crashSounds != null)
		{
			if (mTransform.position.y > WaterController.waterLevel) {
				crashSounds.SpawnSoundEffect (mTransform.position);
			}
		}

		// This car crashes without counting if it is unshielded, if it is on a negative lane with
		// the left-lane rule, or if it is on lane 0 with mShieldStatic false and the trigger has
		// no car or rigidbody.
		if (!mShield || (mLane < 0 && mShieldDisabledOnLeftLane) || (otherCar == null && other.GetComponent<Rigidbody>() == null && !mShieldStatic && mLane == 0))
		{
			Crash(relVel, false);
			ApplySimpleDamage(relVel, mRigidbody);
		}
	}

	/// <summary>
	/// Adds a rigidbody from the body properties for non-truck cars that have none, starting at
	/// mVelocity. When spinning, it also sets a roll about local X.
	/// </summary>
	void SpawnRigidbody()
	{
		if (mRigidbody == null)
		{
			if (bodyProperties != null && mTruck == null)	// No body for trucks
			{
				Rigidbody r = gameObject.AddComponent<Rigidbody>();
				mRigidbody = r;

				r.mass = bodyProperties.mass;
				r.drag = bodyProperties.drag;
				r.angularDrag = bodyProperties.angularDrag;
				r.velocity = mVelocity;
				r.interpolation = RigidbodyInterpolation.None;
			}
		}

		if (spinning)
		{
			Vector3 vel = mTransform.TransformDirection (new Vector3 (1f, 0f, 0f)) * -2.5f;
			mRigidbody.angularVelocity = vel;

			if (mAutobahnPart != null && mAutobahnPart.isBridge && mLane == 0) {
				// The upward push on bridge lane 0 falls off with spin progress: 30 at 0 degrees,
				// 0 at 180, -30 at 360.
				float d = Mathf.Cos (spinningPos / 360f * Mathf.PI) * 30f;
				mRigidbody.AddForce (new Vector3 (0f, d, 0f), ForceMode.VelocityChange);
			}
		}
	}

	public void Crash(float relVelocity)
	{
		Crash(relVelocity, true);
	}

	/// <summary>
	/// The counting step runs even for cars that have already crashed. A traffic car is counted
	/// once, when countCrash is set or when the player has crashed before this car. The rest runs
	/// only on the first crash: it keeps the highest crash speed, leaves the lane queues, switches
	/// to gravity physics and starts the crash loop.
	/// </summary>
	public void Crash(float relVelocity, bool countCrash)
	{
		if (!mCrashCounted && PlayerCar.active != null)
		{
			if (countCrash || (PlayerCar.active.car.HasCrashed && !mHasCrashed))
			{
				if (mPlayerCar == null)
				{
					mCrashCounted = true;
					PlayerCar.active.CarCrashed(carType, actualCarType);
				}
			}
		}

		if (mHasCrashed)
			return;

		if (relVelocity > mInitialCrashVel)
			mInitialCrashVel = relVelocity;

		if (mPlayerCar != null)
			mPlayerCar.UpdateStats();

		if (mTruck != null)
		{
			mTruck.SpawnPhysics();
		}

		if (shadow != null) shadow.gameObject.SetActive(false);

		if (LaneEntry != null)
		{
			// If the player has already crashed, the lane is told to crash before the entry is
			// removed.
			if (PlayerCar.active != null && PlayerCar.active.car.HasCrashed)
				LaneEntry.Lane.Crash();

			LaneEntry.Lane.RemoveCarEntry(LaneEntry);
			LaneEntry = null;
		}
		if (mChangingEntry != null)
		{
			if (PlayerCar.active != null && PlayerCar.active.car.HasCrashed)
				mChangingEntry.Lane.Crash();

			mChangingEntry.Lane.RemoveCarEntry(mChangingEntry);
			mChangingEntry = null;
		}

		SpawnRigidbody();

		if (mRigidbody != null)
		{
			// Turning kinematic off drops the scripted motion, so SetVelOneFrame applies mVelocity
			// one frame later.
			if (mRigidbody.isKinematic)
			{
				mRigidbody.isKinematic = false;
				StartCoroutine(SetVelOneFrame());
			}
			gameObject.layer = DefaultLayer;
			mRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
			mRigidbody.useGravity = true;
		}

		// DoUpdate may have moved the mesh under the autobahn's carMeshParent; here it goes back
		// under the car at zero offset so it follows the rigidbody.
		if (mTruck == null && meshTransform != null)
		{
			meshTransform.parent = mTransform;
			meshTransform.localPosition = Vector3.zero;
			meshTransform.localRotation = Quaternion.identity;
		}

		if (wheels != null)
		{
			wheels.SetActive(true);
			if (mPlayerCar != null)
				SetWheelLayer(WheelLayer);
		}

		if (body != null)
		{
			body.SetActive(true);
			if (mPlayerCar != null)
				SetBodyLayer(DefaultLayer);
		}

		mHasCrashed = true;

		ShutEngineSound();
		speed = 0;

		// Lets components on this object and its children react to the crash.
		gameObject.BroadcastMessage("OnCrashed", this, SendMessageOptions.DontRequireReceiver);

		if (!mCrashedUpdateRunning)
		{
			mCrashedUpdateRunning = true;
			StartCoroutine(CrashUpdateLoop());
		}
	}

	System.Collections.IEnumerator SetVelOneFrame()
	{
		yield return null;

		if (mRigidbody != null)
			mRigidbody.velocity = mVelocity;
	}

	/// <summary>
	/// A tank decides for itself; any other car crashes with zero relative speed, which still
	/// counts the crash. Returns whether the car crashed.
	/// </summary>
	public bool CrashByExplosion(float expDamage)
	{
		if (mTank != null)
			return mTank.CrashByExplosion(expDamage);
		else
		{
			Crash(0);
			return true;
		}
	}

	/// <summary>
	/// Toggles all four indicators every third of a second. It stops when the object is inactive or
	/// mBlinking is cleared (OnSpawned does that), then switches them off.
	/// </summary>
	System.Collections.IEnumerator Blink()
	{
		// Skip blinking if the required indicators were not set
		if (indicatorBackLeft == null || indicatorBackRight == null)
			yield break;

		bool blinkState = true;
		do
		{
			SetActive(indicatorFrontLeft, blinkState);
			SetActive(indicatorFrontRight, blinkState);
			SetActive(indicatorBackLeft, blinkState);
			SetActive(indicatorBackRight, blinkState);

			yield return new WaitForSeconds(0.33333334f);

			blinkState ^= true;

		} while (gameObject.activeInHierarchy && mBlinking);

		blinkState = false;
		SetActive(indicatorFrontLeft, blinkState);
		SetActive(indicatorFrontRight, blinkState);
		SetActive(indicatorBackLeft, blinkState);
		SetActive(indicatorBackRight, blinkState);
	}

	public void StartBlinking()
	{
		if (!mBlinking)
		{
			// The flag is set after the coroutine starts; the loop condition is first tested after
			// the first wait, when the flag is already true.
			StartCoroutine(Blink());
			mBlinking = true;
		}
	}

	/// <summary>
	/// Switches the brake lights on once and starts blinking; DoUpdate then slows the car while
	/// mBreaking is set.
	/// </summary>
	public void Break()
	{
		StartBlinking();

		if (!mBreaking)
		{
			SetActive(breakLightBackLeft, true);
			SetActive(breakLightBackRight, true);
		}

		mBreaking = true;
	}

	/// <summary>
	/// Clears braking and its lights but keeps the indicators blinking.
	/// </summary>
	public void Hunt()
	{
		StartBlinking();

		if (mBreaking)
		{
			SetActive(breakLightBackLeft, false);
			SetActive(breakLightBackRight, false);
		}

		mBreaking = false;
	}

	/// <summary>
	/// Only traffic wheels steer: up to 6 degrees for dir between -1 and 1, and 18 for trucks.
	/// </summary>
	public void SteerTo(float dir)
	{
		if (mPlayerCar == null)
		{
			float maxAngle = 6;
			if (mTruck != null)
				maxAngle *= 3f;

			if (wheelFrontLeft != null)
				wheelFrontLeft.steerAngle = maxAngle * dir;
			if (wheelFrontRight != null)
				wheelFrontRight.steerAngle = maxAngle * dir;
		}
	}

	/// <summary>
	/// Stops leftover motion, returns a detached mesh to the car after forwarding OnDespawned to
	/// it, and resets the crash state. mDespawned makes later DoUpdate calls return at once.
	/// </summary>
	void OnDespawned(PathologicalGames.SpawnPool spawnPool)
	{
		if (mRigidbody != null && !mRigidbody.isKinematic)
			mRigidbody.velocity = Vector3.zero;

		if (meshTransform != null && meshTransform.parent != mTransform)
		{
			meshTransform.gameObject.BroadcastMessage("OnDespawned", spawnPool, SendMessageOptions.DontRequireReceiver);
			meshTransform.parent = mTransform;
		}

		mHasCrashed = false;
		mHasCrashedWithPlayer = false;
		mCrashCounted = false;
		mCrashedUpdateRunning = false; // Just to be sure
		mDespawned = true;
		mPeakAltitude = 0f;
	}

	void OnDestroy()
	{
		/** If the mesh transform was moved out of this car, it has
		 * to be destroyed separately
		 **/
		if (meshTransform != null)
		{
			if (meshTransform.parent != mTransform)
				Destroy(meshTransform.gameObject);
		}
	}
	#endregion
    
	/// <summary>
	/// Waits one frame, then while the car stays crashed it updates the damage label, the avatar,
	/// DoUpdate and the peak altitude each frame.
	/// </summary>
	System.Collections.IEnumerator CrashUpdateLoop()
	{
		CarAvatar avatar = GetComponent<CarAvatar>();

		yield return null;

		while (mHasCrashed && mCrashedUpdateRunning)
		{
			float showUntil = mDamageTime;
			if (mPlayerCar != null)
				showUntil += Car.DamageShowTimePlayer;
			else
				showUntil += Car.DamageShowTime;

			// The label shows whole currency units with thousands separators, e.g. 12345.6 becomes
			// 12,345 $. crashesActive rises on every frame the label shows.
			if (text != null && mDamage >= 1f && Time.time < showUntil)
			{
				text.Text = string.Format("{0:#,0} $", (long)mDamage);
				text.gameObject.SetActive(true);
				text.transform.LookAt(GameCamera.mainCameraTransform);
				PlayerCar.active.crashesActive++;
			}
			else
			{
				if (text != null)
					text.gameObject.SetActive(false);

				// When the label expires, the next accepted hit starts a fresh shown amount while
				// the total threshold keeps growing.
				ClearDamage(false);
			}

			if (avatar != null)
				avatar.UpdatePosition();

			DoUpdate(Time.deltaTime);

			if (mTruck != null)
				mTruck.UpdatePeakAltitude();
			else if (mRigidbody != null)
			{
				float yPos = mRigidbody.position.y;
				if (yPos > mPeakAltitude)
				{
					mPeakAltitude = yPos;
					if (yPos > mMaxPeakAltitude)
					{
						mMaxPeakAltitude = yPos;
						if (PlayerCar.active != null && yPos > PlayerCar.active.globalMaxPeakAltitude)
						{
							// Unlocks only on the frame the global maximum first crosses the
							// SkyHigh height.
							if (PlayerCar.active.globalMaxPeakAltitude < AchievementCostants.SkyHigh && yPos >= AchievementCostants.SkyHigh)
								AchievementManager.UnlockAchievement("SkyHigh");
							
							PlayerCar.active.globalMaxPeakAltitude = yPos;
						}
					}
				}
			}

			yield return null;
		}

		mCrashedUpdateRunning = false;
	}

	public float GetSpinningPos(){
		return spinningPos;
	}

	public float peakAltitude { get { return mPeakAltitude; } }
    
	public void RemoveLaneEntry()
	{
		if (LaneEntry != null)
		{
			LaneEntry.Lane.RemoveCarEntry(LaneEntry);
			LaneEntry = null;
		}
		if (mChangingEntry != null)
		{
			mChangingEntry.Lane.RemoveCarEntry(mChangingEntry);
			mChangingEntry = null;
		}
	}

	/// <summary>
	/// Returns true if the car is or becomes despawned. This is checked only when the new part is
	/// missing or dummy, the old part was removed, or the car is before the new part's start, and
	/// the autobahn agrees. The active player car is kept; other player cars are destroyed, traffic
	/// returns to the pool, and lane entries are released.
	/// </summary>
	private bool CheckDespawn(AutobahnPart oldPart, AutobahnPart newPart)
	{
		if (mDespawned)
			return true;

		if (newPart == null || (oldPart != null && oldPart.Removed) || newPart.dummy || mBahnPos < newPart.Start)
			if (mAutobahn.CanDespawn(oldPart, newPart, mReversed, mBahnPos))
			{
				if (mPlayerCar != null)
				{
					if (mPlayerCar == PlayerCar.active)
						return false;

					Destroy(gameObject);
				}
				else
					Autobahn.Instance.VehiclesPool.Despawn(transform);

				RemoveLaneEntry();

				return true;
			}

		return false;
	}

	/// <summary>
	/// After the player has crashed, casts a lane-wide capsule backwards along the travel direction
	/// over one car length and wakes every rigidbody it touches.
	/// </summary>
	private void RaycastWake(Quaternion velocityRotation)
	{
		if (PlayerCar.active != null && PlayerCar.active.car.HasCrashed)
		{
			Vector3 dir = velocityRotation * Vector3.back;
			RaycastHit[] hits = Physics.CapsuleCastAll(mTransform.position, mTransform.position + dir * (length * 0.5f),
				AutobahnPart.LaneWidth * 0.5f, dir, length);
			foreach (RaycastHit h in hits)
				if (h.collider.attachedRigidbody != null)
					h.collider.attachedRigidbody.WakeUp();
		}
	}

	public void DespawnCar()
	{
		if (mPlayerCar == null)
			Autobahn.Instance.VehiclesPool.Despawn(transform);
	}

	/// <summary>
	/// Moves the car for one frame. Crashed cars only follow their road position and may despawn;
	/// driving cars brake, advance, change lane, spin and are placed on the road, then checked for
	/// rear-end crashes.
	/// </summary>
	public void DoUpdate(float deltaTime)
	{
		if (mDespawned)
			return;

		Vector3 pos = mTransform.position;

		// Check for despawn
		if (pos.y < WaterController.waterGroundLevel && mPlayerCar == null)
		{
			Autobahn.Instance.VehiclesPool.Despawn(transform);
			return;
		}

		if (mAutobahn == null)
			return;

		AutobahnPart oldPart = mAutobahnPart;

		if (mHasCrashed)
		{
			checkInterestValue();
			
			if (mAutobahnPart != null)
			{
				float relDist;
				float bahnPos;
				if (mTruck == null)
				{
					bahnPos = mAutobahnPart.GetBahnPosition(pos, out relDist);
					// In the crashed branch the position only moves forward. For trucks it takes
					// the furthest of the tractor and trailer positions.
					if (bahnPos > mBahnPos)
						mBahnPos = bahnPos;
				}
				else
				{
					bahnPos = mAutobahnPart.GetBahnPosition(mTruck.tractor.transform.position, out relDist);
					if (bahnPos > mBahnPos)
						mBahnPos = bahnPos;

					bahnPos = mAutobahnPart.GetBahnPosition(mTruck.trailer.transform.position, out relDist);
					if (bahnPos > mBahnPos)
						mBahnPos = bahnPos;
				}

				AutobahnPart newPart = mAutobahn.GetPart(mBahnPos, mAutobahnPart);
				if (newPart != null)
					mAutobahnPart = newPart;

				if (mPlayerCar == null)
					CheckDespawn(oldPart, newPart);
			}

			return;
		}


		if (mBreaking)
		{
			// Braking first eases an over-speed car back toward its initial speed. Then it drops
			// 10 per second: at an initial speed of 30 it reaches the floor of 15 after 1.5
			// seconds.
			if (speed > mInitialSpeed)
				speed = Mathf.Lerp(speed, mInitialSpeed, Time.deltaTime * 2);

			// Get slower
			speed -= BreakVelocity * deltaTime;
			if (speed < mInitialSpeed * 0.5f)
				speed = mInitialSpeed * 0.5f;
		}

		// Follow autobahn
		float invFactor = mReversed ? -1f : 1f;
		mBahnPos += invFactor * deltaTime * speed;
		mScoredBahnPos = mBahnPos;

		AutobahnPart nextPart = mAutobahn.GetPart(mBahnPos, mAutobahnPart);
		// The despawn check comes before the part is used, so a despawned car is not placed again.
		if (CheckDespawn(oldPart, nextPart))
			return;

		if (nextPart != null)
			mAutobahnPart = nextPart;

		// Read rotation of autobahn part
		Quaternion actRotation = (mReversed ? modelRotationReversed : modelRotation);
		// Needs mAutobahnPart to be set; Init or a found part provides it.
		Quaternion lRot = mAutobahnPart.GetCarRotation(mBahnPos);
		actRotation = (lRot * actRotation);

		// Keeps the pure road rotation, without lane-change yaw or spin pitch, for velocity and
		// for the player's rigidbody velocity.
		Quaternion roadRotation = actRotation;

		// Calculate lane
		bool darkCrash = false;

		if (mChangingLane != 0)
		{
			// Calculate lane pos
			int lBound = 5;
			// The target lane must stay below 5 in magnitude, or below 4 in tank mode; a change
			// outside that is cancelled below.
			if (tankMode)
				lBound = 4;
			
			if (Mathf.Abs(mLane + mChangingLane) < lBound)
			{
				// Progress grows by deltaTime × speed / 15, so a change takes 0.3 s at speed 50
				// and 0.6 s at speed 25.
				mChangingLanePos += deltaTime / (0.3f) / (50f / speed);

				// Yaws up to 10 degrees toward the new lane over the first quarter, holds it until
				// 0.75, then straightens over the last quarter, mirrored for reversed cars.
				if (mChangingLanePos < 0.25f)
					actRotation *= Quaternion.Euler(0f, (mChangingLanePos / 0.25f) * 10f * Mathf.Sign(mChangingLane) * invFactor, 0f);
				else if (mChangingLanePos < 0.75f)
					actRotation *= Quaternion.Euler(0f, 10f * Mathf.Sign(mChangingLane) * invFactor, 0f);
				else if (mChangingLanePos < 1f)
					actRotation *= Quaternion.Euler(0f, ((1f - mChangingLanePos) / 0.25f) * 10f * Mathf.Sign(mChangingLane) * invFactor, 0f);

				// Reaching lane ±4 crashes the car once 20% of the change is done; only the
				// non-tank bound of 5 allows ±4.
				if (mChangingLanePos >= 0.2f && Mathf.Abs(mLane + mChangingLane) > 3)
					darkCrash = true;

				if (mChangingLanePos >= 1f)
				{
					// On completion the reserved entry in the new lane replaces the old one. Any
					// queued requests become one further step in their net direction, and the rest
					// are dropped.
					mLane += mChangingLane;
					mChangingLane = 0;
					mChangingLanePos = 0;

					// Move "car queue" entries
					if (LaneEntry != null)
						LaneEntry.Lane.RemoveCarEntry(LaneEntry);
					LaneEntry = mChangingEntry;
					mChangingEntry = null;

					if (mLaneChangeQueue > 0)
					{
						mLaneChangeQueue = 0;
						ChangeLane(1);
					}
					else if (mLaneChangeQueue < 0)
					{
						mLaneChangeQueue = 0;
						ChangeLane(-1);
					}
				}
			}
			else
			{
				mChangingLane = 0;
				mChangingLanePos = 0;
			}
		}

		// Spins
		float spinningHeight = 0;

		if (spinning){

			// Start
			if (spinningStarted == false){
				if (sparks != null){

					ParticleEmitter emitter = Autobahn.Instance.ParticlesPool.Spawn(sparks, wheelFrontLeft.transform.position, Quaternion.identity);
					if (emitter != null)
						emitter.worldVelocity = mVelocity;
					emitter = Autobahn.Instance.ParticlesPool.Spawn(sparks, wheelFrontRight.transform.position, Quaternion.identity);
					if (emitter != null)
						emitter.worldVelocity = mVelocity;
				}
				if (shadow != null) shadow.gameObject.SetActive(false);

				spinningStarted = true;
			}

			// Spin
			spinningPos += deltaTime * 360f / (((float)ksSpinTable.Length / 2) * 0.02f);
			if (spinningPos >= 360f) {
				spinning = false;
				spinningStarted = false;
				spinningPos = 0f;
				if (shadow != null) shadow.gameObject.SetActive(true);
			} else {

				// Threshold
				float flIndex = spinningPos / 360f;
				if(flIndex > 1f) flIndex = 1f;

				flIndex *= ((float)ksSpinTable.Length / 2 - 1);
				float floor = Mathf.Floor (flIndex);
				float rest = flIndex - floor;
				int index = (int)floor;
				if (index < 0)
					index = 0;
				if (index >= ksSpinTable.Length / 2)
					index = ksSpinTable.Length / 2 - 1;
				int index2 = index + 1;
				if (index2 >= ksSpinTable.Length / 2)
					index2 = ksSpinTable.Length / 2 - 1;

				float xBi = ksSpinTable [index * 2 + 1];
				float xBi1 = ksSpinTable [index2 * 2 + 1];
				float yAi = ksSpinTable [index * 2];
				float yAi1 = ksSpinTable [index2 * 2];
				// Unwraps across the ±180 degree seam so the interpolation takes the short way;
				// for example, 170 and -170 become 170 and 190.
				if (xBi < 0f && xBi1 >= 90f) {
					xBi += 360f;
				} else if (xBi1 < 0f && xBi >= 90f)
					xBi1 += 360f;

				float interX = xBi * (1f - rest) + xBi1 * rest;
				actRotation *= Quaternion.Euler (-interX, 0f, 0f);

				float interY = yAi * (1f - rest) + yAi1 * rest;
				// Blends a sine arc peaking at 8.5 into the table height, weighted by the square
				// root of progress. At 90 degrees the weight is 0.5, and the arc value is about
				// 6.0.
				spinningHeight = Mathf.Sin (spinningPos / 360f * Mathf.PI) * 8.5f;

				float rootVal = Mathf.Sqrt (spinningPos / 360f);
				spinningHeight = interY * (1f - rootVal) + spinningHeight * rootVal;
			}
		}
		// Calc positions
		mLastFramePos = pos;

		if (mTruck != null)
		{
			// Places the truck by two points on the road. For length 16 and hanger length 6, the
			// front point is 3 ahead of mBahnPos and the second point 5 behind, mirrored when
			// reversed.
			float fmHP = mBahnPos + (mTruck.hangerLength * 0.5f) * invFactor;
			float sfHP = mBahnPos - (length - mTruck.hangerLength) * 0.5f * invFactor;
			AutobahnPart fp = mAutobahn.GetPart(fmHP, mAutobahnPart);
			AutobahnPart sp = mAutobahn.GetPart(sfHP, mAutobahnPart);

			// (existing comment applies) Missing parts fall back to the current part, whose
			// GetCarPosition and GetCarRotation are then asked about positions just outside it.
			if (fp == null)																				// Prevents range exception if the
				fp = mAutobahnPart;	                                                                    // truck was a little longer than
			if (sp == null)                                                                             // it is
				sp = mAutobahnPart;

			Vector3 frontRear = fp.GetCarPosition(fmHP, mLane);
			
			Quaternion frontModelRotation = mReversed ? modelRotationReversed : modelRotation;
			Quaternion fr = fp.GetCarRotation(fmHP);
			frontModelRotation = fr * frontModelRotation;
			mVelocity = frontModelRotation * Vector3.back * speed;
			mVelocityDir = frontModelRotation * Vector3.back;
			
			Quaternion secondModelRotation = mReversed ? modelRotationReversed : modelRotation;
			Quaternion sr = sp.GetCarRotation(sfHP);
			secondModelRotation = sr * secondModelRotation;
			Vector3 secondVel = secondModelRotation * Vector3.back * speed;

			mTruck.UpdateTransform(frontRear, actRotation, secondModelRotation);
			mTruck.SetVelocity(mVelocity, secondVel);
		}
		else
		{
			// calc lane pos
			float lane = mLane;
			if (mChangingLane != 0)
				lane += Mathf.Sqrt(mChangingLanePos) * mChangingLane;

			Vector3 destPos = mAutobahnPart.GetCarPosition(mBahnPos, lane);
			// The y from GetCarPosition is replaced by spinningHeight, which is 0 unless the car
			// is spinning.
			destPos.y = spinningHeight;

			if (tankMode){
				// In tank mode, lane 0 adds the part's centre height while on or moving to it.
				if (lane == 0 || lane+mChangingLane == 0) { // Driving tank on side strips
					destPos.y += mAutobahnPart.centerHeight;
				}
			}

			// Apply transform
			Vector3 spinForward = Vector3.back;
			if(spinning) {
				spinForward = mChangingLane > 0 ? new Vector3(Mathf.Sqrt(2), 0, -Mathf.Sqrt(2)) : new Vector3(-Mathf.Sqrt(2), 0, -Mathf.Sqrt(2));
			}

			mVelocity = roadRotation * spinForward * speed;
			mVelocityDir = roadRotation * Vector3.back;

			if (mRigidbody != null)
			{
				bool nonControlled = (mPlayerCar == null);
				// Only the player's rigidbody gets an explicit velocity; kinematic traffic is
				// moved by MovePosition and MoveRotation alone.
				if (!nonControlled)
					mRigidbody.velocity = roadRotation * Vector3.back * speed;

				mRigidbody.MovePosition(destPos);
				mRigidbody.MoveRotation(actRotation);

				if (meshTransform != null)
				{
					// Freeze transform with car in editor
					if (meshTransform.parent != mAutobahn.carMeshParent && Autobahn.Instance != null)
						meshTransform.parent = Autobahn.Instance.carMeshParent;

					if (meshTransform.parent != mAutobahn.carMeshParent)
					{
						meshTransform.position = destPos;
						meshTransform.rotation = actRotation;
					}
					else
					{
						meshTransform.localPosition = destPos;
						meshTransform.localRotation = actRotation;
					}
				}
			}
			else
			{
				// Without a rigidbody the car's own transform is set and the mesh stays at the
				// car's origin.
				mTransform.localPosition = destPos;
				mTransform.localRotation = actRotation;
				if (meshTransform != null)
				{
					meshTransform.localPosition = Vector3.zero;
					meshTransform.localRotation = Quaternion.identity;
				}
			}
		}

		if (mFirstFrame)
		{
			// Seeds the last position with the first placement so the first frame has no jump.
			mLastFramePos = mTransform.position;
			mFirstFrame = false;
		}

		// Check for dark crashes due to sharp breaks and lane changes
		if (mPlayerCar != null || speed > mInitialSpeed || mBreaking)	// Due to the initial speed conditions
		{
			if (!mReversed)
			{
				if (LaneEntry != null && LaneEntry.Next != null)
					CheckCrashWithNextCar(LaneEntry.Next.Car);
			}
			else if (LaneEntry != null)				// No enties are created for lane changing vehicles, therefore search for reverse crashes in stable lanes
			{
				if (LaneEntry.Prev != null && LaneEntry.Prev.Car != null)
					LaneEntry.Prev.Car.CheckCrashWithNextCar(this);
			}
		}

		if (darkCrash)
			Crash(0f);
	}

	/// <summary>
	/// Strict overlap of the car's length, centred on mBahnPos, with (lo, hi); intervals that only
	/// touch do not count.
	/// </summary>
	public bool InRange(float lo, float hi)
	{
		float min = mBahnPos - length * 0.5f;
		float max = mBahnPos + length * 0.5f;

		return lo < max && min < hi;
	}

	/// <summary>
	/// Only for the player: positions the camera for bahnPos on the matching part, or the current
	/// part if none matches. It uses the fractional lane of any change in progress, and the road
	/// position instead of the mesh once crashed.
	/// </summary>
	public void UpdateCameraToBahnPos(GameObject camera, float bahnPos, bool setRotation)
	{
		if(mPlayerCar == null)
			return;

		AutobahnPart ap = mAutobahn.GetPart(bahnPos, mAutobahnPart);
		if (ap == null) 	// The bahn pos might be out of any autobahn part thus the result of GetPart could be null
			ap = mAutobahnPart;
		
		float lane = mLane + Mathf.Sqrt(mChangingLanePos) * mChangingLane;
		Vector3 pos = meshTransform != null ? meshTransform.position : mTransform.position;
		pos.y = 0f;
		if (mHasCrashed)
			pos = ap.GetCarPosition(bahnPos, lane);
		float dist = mPlayerCar.cameraDistance;
		
		ap.UpdateCamera(camera, pos, mBahnPos, lane, setRotation, dist);
	}

	public void UpdateCamera(GameObject camera)
	{
		if (mAutobahn == null || mAutobahnPart == null || mPlayerCar == null)
			return;

		CrashCamController cam = CrashCamController.Instance;
		// While driving with speed control, the fog is off and the camera sits at the car.
		// Otherwise the target trails up to 25 units behind, but not behind the position where
		// normal driving ended. Its position is computed by moving the camera's parent and then
		// restoring it, so only the crash camera's target changes.
		if (!mHasCrashed && mPlayerCar.SpeedControlEnabled)
		{
			GameScene.DisableFog ();
			UpdateCameraToBahnPos(camera, mBahnPos, true);

			if (cam.targetSet)
				cam.targetPos = camera.transform.position;
		}
		else
		{
			GameScene.EnableFog (true);
			
			GameCamera.mainCamera.GetComponent<CameraRotate>().locked = false;
			float camBackDist = 25;
			float tBahnPos = Mathf.Max(mScoredBahnPos, mBahnPos - camBackDist);
			Vector3 oldCP = camera.transform.parent.position;
			UpdateCameraToBahnPos(camera, tBahnPos, false);
			cam.targetPos = camera.transform.parent.position;
			camera.transform.parent.position = oldCP;
		}
	}

	/// <summary>
	/// Predicts one frame ahead: if the next car's rear edge will be behind this car's front edge,
	/// both crash. The player is excluded on either side, and the relative speed is used for crash
	/// speed and damage.
	/// </summary>
	public void CheckCrashWithNextCar(Car nextCar)
	{
		float deltaT = Time.deltaTime;

		// Crash with next car
		if (nextCar != null && nextCar.BahnPosition - nextCar.length * 0.5f + nextCar.BahnSpeed * deltaT
			< BahnPosition + length * 0.5f + BahnSpeed * deltaT)
		{
			float relVel = (nextCar.ActualVelocity - ActualVelocity).magnitude;
			
			// This accounts for approacing a player vehicle in dark cool reverse lane
			if (nextCar.playerCar == null)
			{
				nextCar.Crash(relVel);
				nextCar.ApplySimpleDamage(relVel, nextCar.mRigidbody);
			}

			mInitialCrashVel = relVel;

			// This crashes the car before the player is in it and prevents it from crashing in the player
			// Due to the velocity dependency, the player might survive in it, but this should be prevented
			if (mPlayerCar == null)
			{
				Crash(relVel);
				ApplySimpleDamage(relVel, mRigidbody);
			}
		}
	}

	//- Supervision of cars and calculation of speed to change camera target -----------------------------------
	
	
	public bool wasUnderwater {
		get{
			return mWasUnderwater;
		}
	}
	
	/// <summary>
	/// Gives the car camera interest for 10 seconds after it hits the water, as checkInterestValue
	/// reads.
	/// </summary>
	public void setInWater(){
		mWaterCamInterest = true;
		mTimeHitWater = Time.time;
	}
	
	public void setUnderwater(){
		
		// The drowning is reported only the first time the car goes under.
		if(!mWasUnderwater && PlayerCar.active != null)
			PlayerCar.active.CarDrowned();
		
		mWasUnderwater = true;


		if (mPlayerCar != null && GetComponent<IceTruck>() != null)
			AchievementManager.UnlockAchievement ("FeedTheFish");

		if (mPlayerCar != null)
			mPlayerCar.CheckForDiveBuddy ();

    }
	
	public void SetUnderwaterFact(float fact, Rigidbody body)
    {
        // Damage only for increases; raising the fraction from 0.2 to 0.5 gives a relative
        // velocity of 300, which ApplySimpleDamage multiplies by mass.
        if (fact > mMaxUnderwaterFact)
        {
            float rawDamage = fact - mMaxUnderwaterFact;
            ApplySimpleDamage(WaterDamageVelocityConstant * rawDamage, body);
            
            mMaxUnderwaterFact = fact;
        }
    }
    
	float interestVal;
	bool mWaterCamInterest;
	bool mWasUnderwater;
	float mTimeHitWater;
	/// <summary>
	/// Scores how interesting this crashed car is for the crash camera, and switches the camera to
	/// its most interesting body when the score beats the current best.
	/// </summary>
	void checkInterestValue(){
		if(mHasCrashed){
			CrashCamController cam = CrashCamController.Instance;

			// The smoothed score decays by 5000 per second before the new scores are taken.
			interestVal-=5000*Time.deltaTime;
			
			int index=0;
			float allInterest=0;
			for(int i=0; i<Rigidbodies.Length; i++){
				
				float interest = 0;
				
				if(mDamagePerBody != null)
					interest += mDamagePerBody[i]*0.1f;
				if(Rigidbodies[i]!=null){
					// A body moving faster than 1 scores 50 × squared speed. It loses the squared
					// distance to the camera and 100 × squared height; a slower body scores 0,
					// which also drops its damage share.
					if(Rigidbodies[i].velocity.sqrMagnitude>CameraFollowMinVelocity*CameraFollowMinVelocity){
						interest+=Rigidbodies[i].velocity.sqrMagnitude*50; // movement
						
						interest-=(Rigidbodies[i].transform.position-GameCamera.mainCameraTransform.position).sqrMagnitude; // hand cam position
						
						interest-=Rigidbodies[i].transform.position.y*Rigidbodies[i].transform.position.y*100; // in the air

						if (Rigidbodies[i].velocity.sqrMagnitude == 0) {
							interest = 0;
						}
						
					}else{
						interest=0;
					}
				}
				
				if(mPlayerCar!=null){
					if(mRigidbody.velocity.sqrMagnitude>CameraFollowMinVelocity*CameraFollowMinVelocity)
						interest+=2000;
				}
				
				if(mWaterCamInterest){
					interest+=10000;
					if(Time.time-mTimeHitWater>10)
						mWaterCamInterest=false;
				}
				
				// Each score above the running value pulls it halfway up and marks that body; with
				// a running value of 1000 and a score of 3000, it becomes 2000.
				if(interest>interestVal){
					interestVal = (interest+interestVal)/2; // smoothen interest
					index=i;
				}
				
				allInterest += interest;
			}
			
			if(interestVal<0)
				interestVal=0;
			
			if(interestVal>100000)
				interestVal=100000;
			
			// After clamping to 0..100000, a value below the sum of all scores is replaced by
			// their average including itself: (value + sum) / (bodies + 1).
			if(interestVal<allInterest)
				interestVal = (interestVal+allInterest)/(Rigidbodies.Length+1);
			
			
			if(cam.carTarget==this){
				cam.mostInterstingVal = interestVal;
			}
			
			// If this car is already the target, it first sets the bar to its own value, so the
			// target is re-set when the score passes that bar.
			if(interestVal>cam.mostInterstingVal)
				cam.switchTarget(Rigidbodies[index].transform, interestVal, this);
		}
	}
}
