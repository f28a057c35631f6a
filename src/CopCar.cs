/*
 * Drives police cars in two modes, chosen each frame by whether the object has a PlayerCar
 * component. As traffic, a cop watches the active player car. On the opposite side it switches on
 * its siren when close. On the player's side it chases from behind with a growing speed boost and
 * lane changes, and pays the player coins if it crashes while the player does not. As the player's
 * own car, it pushes or brakes cars ahead on the player's side, and on the opposite side brakes
 * oncoming cars and knocks close ones off the road. Both modes share the siren state, which blinks
 * the five halo lights and fades the sound.
 */
using UnityEngine;
using PathologicalGames;

public class CopCar : MonoBehaviour
{
	// sirene sound rhythm
	private static readonly bool[] msRythm = 
	{
		false,false,true,false,false,		//1
		false,true,true,true,false,			//2
		true,true,false,true,true,			//3
		true,false,false,false,true,		//4
	};
	
	/// <summary>
	/// Static, so every CopCar shares it: UpdatePlayer lowers it to 2 once the siren volume reaches
	/// zero, and each Awake sets it back to 6.
	/// </summary>
	private static float mSireneSoundDieTime = 6.0f;
	private static float mSirenDieTime = 3.0f;
	/// <summary>
	/// Volume restored whenever the player cop is pushing a car ahead or driving on the opposite
	/// side.
	/// </summary>
	private static float mSirenVolume = 0.4f;
	
	/// <summary>
	/// Seconds since the siren was enabled or last kept alive by a car close ahead; UpdatePlayer
	/// starts the volume fade from it.
	/// </summary>
	private float mSireneTimeEnabled = 0.0f;
	private bool mSireneEnabled = false;
	private float mSireneTime = 0.0f;
	private int mSireneIdx = 0;
	private Behaviour[] mLights = null;
	private bool mHandledGameStart = false;
	/// <summary>
	/// Grows only while a lane change waits on the 0.1 s gate and resets after a change; a blocked
	/// change leaves it past the gate, so the next frame tries again.
	/// </summary>
	private float mChangeLaneTimer = 0.0f;
	private float mChaseTimer = 0.0f;
	private bool mIsChasing = false;
	private Car mCar = null;
	private PlayerCar mPlayerCar = null;
	/// <summary>
	/// Cached together with the three fields below, so the Tank, CopCar and Hackervan lookups run
	/// only when the active player car changes.
	/// </summary>
	private PlayerCar mActivePlayerCar = null;
	private bool mActivePlayerCarIsCop = false;
	private bool mActivePlayerCarIsTank = false;

	public CoinsEarnedText chaseCrashEarnText;
	public SoundEffectSet chaseCrashEarnSound;
	public int chaseCrashEarnAmount;
	
	public GameObject h1 = null;
	public GameObject h2 = null;
	public GameObject h3 = null;
	public GameObject h4 = null;
	public GameObject h5 = null;
	public AudioSource siren = null;
	public AudioSource honk = null;
	private Hackervan mHVan = null;
	public float seekRange = 25f;
	public float duration = 0.25f;
	
	public bool IsNPC { get { return mPlayerCar == null; } }
	
	public void Awake()
	{
		mCar = GetComponent<Car>();
		mPlayerCar = GetComponent<PlayerCar>();
		
		if (h1 != null)
		{
			// Once h1 is set, h2 to h5 must be set too, since all five halos are fetched here by
			// component name.
			mLights = new Behaviour[]{ h1.GetComponent("Halo") as Behaviour, 
							h2.GetComponent("Halo") as Behaviour, 
							h3.GetComponent("Halo") as Behaviour,
							h4.GetComponent("Halo") as Behaviour,
							h5.GetComponent("Halo") as Behaviour };
		
			SetLights(null,0);
		}
		
		mSireneSoundDieTime = 6.0f;
	}

	/// <summary>
	/// A null b turns every light off; any other array lights light i from msRythm[i + offset], so
	/// offset must be a row start (0, 5, 10 or 15).
	/// </summary>
	void SetLights(bool[] b, int offset)
	{
		for (int i = 0; i < mLights.Length; i++)
			mLights[i].enabled = (b != null && msRythm[i + offset]);
	}
	
	void Update()
	{
		if (IsNPC)
			UpdateNPC();
		else
			UpdatePlayer();
		
		if (mSireneEnabled)
		{
			// blink with sirene
			mSireneTime += Time.deltaTime;
			while (mSireneTime >= duration)
			{
				// Steps through the four rows once per duration; the while loop catches up when a
				// frame spans several steps, e.g. a 0.6 s frame advances two rows and keeps 0.1 s.
				mSireneIdx = (mSireneIdx + 1) % (msRythm.Length / mLights.Length);
				mSireneTime -= duration;			
			}
			SetLights(msRythm, mSireneIdx * mLights.Length);
			
			// fade out
			if (mCar.HasCrashed)
			{
				siren.volume = 1.0f;
				// Pitch falls by 1/3 per second but stays at this floor, which drops to zero below
				// 3 m/s; the Min with the current pitch keeps it from rising. From 1.0 it holds
				// 0.75 after 0.75 s, then reaches zero about 2.25 s after the car slows, and the
				// siren switches off.
				float minPitch = 0.75f;
				
				// lower pitch up to velocity of 3 m/s
				if (GetComponent<Rigidbody>().velocity.sqrMagnitude < 9.0f)
					minPitch = 0.0f;
				
				// decrease sirene pitch to zero
				siren.pitch = Mathf.Min(Mathf.Max(minPitch, siren.pitch - Time.deltaTime / mSirenDieTime), siren.pitch);
				
				if (siren.pitch < Mathf.Epsilon)
					DisableSirene();
			}
		}
	}
	
	void UpdateNPC()
	{
        PlayerCar carRef = PlayerCar.active;
		
		// Nothing happens until an active player car exists and its game has started.
		if (carRef == null || !carRef.gameStarted)
		{
			return;
		}
		
		if (carRef != mActivePlayerCar)
		{
			mActivePlayerCar = carRef;
		    mActivePlayerCarIsTank = carRef.GetComponent<Tank>() != null;
            mActivePlayerCarIsCop = carRef.GetComponent<CopCar>() != null;
			mHVan = carRef.GetComponent<Hackervan>();
		}
		bool isTank = mActivePlayerCarIsTank;
		
		// The reward is paid once per chase, because mIsChasing is cleared first and later frames
		// of the same crashed cop skip this block; a tank player gets nothing.
		if (mIsChasing && mCar.HasCrashed && !carRef.car.HasCrashed && !isTank)
		{
			mIsChasing = false;
			
			PlayerCar ref_ = PlayerCar.active;
			// E.g. amount 50 with CoinsFact 2 pays 100; a product of zero or less pays nothing and
			// counts no escape.
			int coins = chaseCrashEarnAmount * ref_.CoinsFact;
			if (coins > 0)
			{
				ref_.coinsCollected = (ELong) ((int)ref_.coinsCollected + coins);
				
				// Sound
				if (chaseCrashEarnSound != null)
				{
					SoundEffect effect = chaseCrashEarnSound.SpawnSoundEffect(transform.position);
					if (effect != null)
						effect.GetComponent<AudioSource>().dopplerLevel = 0.0f;
				}
				
				// Text
				if (chaseCrashEarnText != null)
				{
					CoinsEarnedText earnedText = PathologicalGames.PoolManager.Pools["Text"].
	                	Spawn(chaseCrashEarnText.transform).
								GetComponent<CoinsEarnedText>();
					
					earnedText.Init(coins, carRef.car.meshTransform, new Vector3(0.0f, 3.0f, 0.0f));
				}

				ref_.policeEscape++;
				if (ref_.policeEscape >= AchievementCostants.HotPursuit) AchievementManager.UnlockAchievement("HotPursuit");
			}
		}
		
		if (mCar.HasCrashed)
			return;
		
		Car refCar = carRef.car;		
		if (refCar.BahnPosition < 0 || refCar.Autobahn == null)
			return;

		// Sum of the player's lane and its ChangingLane value, so a cop aims where a changing
		// player car is heading.
		int laneOffset = refCar.Lane + refCar.ChangingLane;		
		if (mCar.Lane < 0)
		{
			// don't follow on wrong side :)
			if (refCar.Lane > 0)
				return;
			
			// pass by with sirene
			if (mCar.BahnPosition - refCar.BahnPosition < 60.0f)
			{
				// The 60 m test is a signed difference, so cops already behind the player also
				// qualify; against a tank, an oncoming cop also steers one lane toward the player.
				if (isTank && laneOffset != mCar.Lane)
				{
					int direction = (laneOffset - mCar.Lane > 0) ? 1 : -1;
					if (mCar.ChangingLane == 0)
						mCar.ChangeLane(direction);
				}
				
			    EnableSirene();
			}
		}
		else
		{
			// don't follow on wrong side :)
			if (refCar.Lane < 0 || mActivePlayerCarIsCop)
				return;

            // hunt down player!
		    float distThreshold = 30.0f;
            // Tanks are chased from twice as far, 60 m, and from either direction, because the
            // ahead test below is skipped for them.
            if (isTank)
                distThreshold *= 2f;
            
			if (refCar.BahnPosition > mCar.BahnPosition || isTank)
			if (Mathf.Abs(refCar.BahnPosition - mCar.BahnPosition) < distThreshold && !refCar.HasCrashed && refCar.BahnPosition > 20f) // player might crash in bahn position 0..20!
			{
				// Stays set after the player leaves range; only the crash reward or OnDespawned
				// clears it.
				mIsChasing = true;
				
				if (mCar.Lane == refCar.Lane)
					mChaseTimer += Time.deltaTime;
				else
					mChaseTimer = 0.0f;
				
				// The boost grows while the cop holds the player's lane: 0.95 at first, 1.0625
				// after 2.5 s, capped at 1.175 after 5 s; any lane mismatch resets it.
				float multiplier = 0.95f + Mathf.Clamp01(mChaseTimer / 5.0f) * (1.225f-1f);
				mCar.Hunt();
				float targetSpeed;
				
				// get break path
				float dist = refCar.BahnPosition - refCar.length * 0.5f - mCar.BahnPosition - mCar.length;				
				// The closing factor is 1.0 for a gap of 0 or less and 1.25 from a gap of 3.75 up,
				// so with full boost a cop targets up to about 1.47 times the player's speed, or
				// 0.75 of that against a tank.
				targetSpeed = refCar.speed * multiplier * 
						Mathf.Clamp((dist+15.0f)/15.0f, 1.0f, 1.25f);
			
                if (isTank) 
                    targetSpeed *= 0.75f;
                    
				// Eases the speed toward the target at a rate of 1.5 per second instead of
				// snapping to it.
				mCar.speed = Mathf.Lerp(mCar.speed, targetSpeed, Time.deltaTime * 1.5f);
			
                // Pulls the player camera to -17 during a chase, except against a tank or while
                // the hacker van is hacking.
                if (!isTank && (mHVan == null || !mHVan.IsHacking))
				carRef.cameraTargetDistance = -17.0f;

				// change lane!
				if (mCar.Lane != laneOffset && laneOffset > 0)
				{
					// Chases only into positive lanes, one lane per change toward the target.
					int direction = (laneOffset - mCar.Lane > 0) ? 1 : -1;

					// free to change?
					if (mCar.ChangingLane == 0)
					{
						// only change lane every some time
						if (mChangeLaneTimer >= 0.1f || isTank)
						{
							// check free space
							float carStart = mCar.BahnPosition - mCar.length * 0.75f;
							float carEnd = mCar.BahnPosition + mCar.length * 0.75f;

							// yes? then go!
							bool change = !refCar.InRange(carStart, carEnd);
							// The change is skipped when the player car is inside the cop's span
							// of 1.5 car lengths, or when the neighbouring lane has a car there.
							Lane destinyLane = mCar.Autobahn.GetLane(mCar.Lane + direction);
							if (destinyLane != null)
								if (destinyLane.HasCarInRange(carStart, carEnd))
									change = false;
							
							if (change)
							{
								mCar.ChangeLane(direction);
								mChangeLaneTimer = 0.0f;
							}
						}
						else
						{
							mChangeLaneTimer += Time.deltaTime;
						}
					}
				}
				
				EnableSirene();
			}
		}
	}
	
	void UpdatePlayer()
	{
		// first frame scene is loaded and actually running!
		if (!mHandledGameStart && mPlayerCar.gameStarted)
		{
			// Runs once, on the first frame the player car reports gameStarted.
			EnableSirene();
			mHandledGameStart = true;
		}
		
		if (mSireneEnabled)
		{
			mSireneTimeEnabled += Time.deltaTime;
		}
		
		// On the player's side the siren starts fading after mSireneSoundDieTime; the Lerp weight
		// grows 0.2 per second past that, so the target -0.5 is reached five seconds later,
		// passing zero on the way.
		if (mSireneTimeEnabled >= mSireneSoundDieTime && siren.volume != 0.0f && mCar.Lane >= 0)
		{
			siren.volume = Mathf.Lerp(siren.volume, -0.5f, 
										(mSireneTimeEnabled-mSireneSoundDieTime) * 0.2f);
		}
		
		// Once silent, the shared die time drops to 2 s for later runs until an Awake resets it.
		if (siren.volume <= 0.0f)
			mSireneSoundDieTime = 2.0f;
		
		// just do stuff when we are still active
		if (PlayerCar.active == mPlayerCar)
		{
			Car refCar = mPlayerCar.car;
			int laneOffset = refCar.Lane + refCar.ChangingLane;
			
			if (!refCar.HasCrashed && refCar.Autobahn != null && mSireneEnabled)
			{
				// player on right side
				if (refCar.Lane >= 0)
				{	
					// Lanes 1 to 3 are fetched without a null check, so each must exist on the
					// Autobahn.
					for (int lane = 1; lane <= 3; lane++)
					{
						Car carWithWay = refCar.Autobahn.GetLane(lane).GetNextCar(refCar.BahnPosition);
						if (carWithWay == null) continue;

						float dist = carWithWay.BahnPosition - carWithWay.length * 0.5f - refCar.BahnPosition - refCar.length;

						if (carWithWay != null && dist < 25.0f && !carWithWay.HasCrashed)
						{
							// if police behind player, hunt down!
							if (carWithWay.Lane == laneOffset && carWithWay.GetComponent<Truck>() == null)
							{
								carWithWay.Hunt();
								
								// The target runs from 1.05 times the player's speed at a gap of 5
								// m or less to the car's initial speed at 25 m; a 15 m gap gives
								// the midpoint.
								float targetSpeed = Mathf.Lerp(refCar.speed * 1.05f, 
													carWithWay.initialSpeed, 
													Mathf.Clamp01((dist-5.0f)/20.0f));
								
								// adapt speed smoothly
								carWithWay.speed = Mathf.Lerp(carWithWay.speed, targetSpeed, 
															Time.deltaTime * 3.0f);
								
								// don't disable sound while close by
								mSireneTimeEnabled = 0.0f;
								// Keeps the siren audible and restarts its fade timer while a car
								// is being pushed ahead.
								siren.volume = mSirenVolume;
							}
							else
							{
								// Cars outside the player's target lane, and trucks in any lane,
								// only brake.
								carWithWay.Break();
							}
						}
					}
				}
				else // player on wrong side!
				{					
					// On the opposite side the volume is reset to the set level every frame, so it
					// does not stay faded.
					siren.volume = mSirenVolume;
					
					// Oncoming cars within 120 m brake; non-truck, non-pickup cars within 55 m may
					// be knocked off the road.
					for (int lane = -3; lane < 0; lane++)
					{
						Car carApproaching = refCar.Autobahn.GetLane(lane).GetNextCar(refCar.BahnPosition);
					
						// break for players
						if (carApproaching != null && carApproaching.BahnPosition - 
							   carApproaching.length * 0.5f < 
							   refCar.BahnPosition + refCar.length + 120.0f && 
							   !carApproaching.HasCrashed)
						{
							carApproaching.Break();
						}
						
						if (carApproaching != null && carApproaching.BahnPosition - 
							   carApproaching.length * 0.5f < 
							   refCar.BahnPosition + refCar.length + 55.0f && 
							   !carApproaching.HasCrashed &&
							   carApproaching.GetComponent<Truck>() == null &&
							   carApproaching.GetComponent<Pickup>() == null)
						{						
							// crash players who do not adapt
							if (!carApproaching.AutobahnPart.isOpen &&
								!refCar.AutobahnPart.isOpen ||
								laneOffset < -1)
							{
								// The condition above groups as (neither road part open) or
								// (laneOffset below -1). sign is a random steer strength from 0.95
								// to 1.15, flipped for lane -2 when lane -3 has a car within 50 m
								// or laneOffset is -1.
								float sign = Random.Range(0.95f, 1.15f);
								
								// check against oncoming traffic on other lane
								if (carApproaching.Lane == -2)
								{
									if (refCar.Autobahn.GetLane(-3).HasCarInRange(carApproaching.BahnPosition-50.0f, carApproaching.BahnPosition+50.0f) || laneOffset == -1)
										sign = -sign;
								}
								
								carApproaching.Crash(0.0f, false);
								carApproaching.SteerTo((lane == -3) ? sign : -sign);
								
								// Crash in the middle of the vehicle: youch
								Vector3 impulseDir = Vector3.Cross(carApproaching.transform.position - transform.position,
								                                   Vector3.up);
								Vector3 forcePos = ((lane == -3) ? impulseDir : -impulseDir) + 
									transform.position;
								// The sideways impulse comes from the cross product with up, its
								// side chosen by lane, scaled to 9000; an upward 5000 impulse and
								// a torque follow.
								impulseDir.Normalize();
								impulseDir *= 9000f;
								carApproaching.Rigidbodies[0].AddForce(
									(lane == -3) ? impulseDir : -impulseDir, ForceMode.Impulse);
								
								// HAX, add torque
								carApproaching.Rigidbodies[0].AddForce(Vector3.up * 5000f, ForceMode.Impulse);
								carApproaching.Rigidbodies[0].AddTorque((carApproaching.transform.position - transform.position) 
										* -60000f * ((lane == -3) ? 1.0f : -1.0f), ForceMode.Impulse);

								// Damage bodies!
								float damage = Random.Range(100.0f*188.0f, 500.0f*120.0f);
								// Damage is random between 18800 and 60000.
								carApproaching.ApplyDamageForBody(damage, carApproaching.Rigidbodies[0]);
							}
						}
					}
				}
			}
		}
	}
	
	public void EnableSirene()
	{
		// Does nothing while the siren is already on, which keeps the blink phase running, or once
		// the cop has crashed, so a wreck never restarts its siren.
		if (mSireneEnabled || mCar.HasCrashed)
			return;

		mSireneTimeEnabled = 0.0f;
		mSireneTime = 0.0f;
		mSireneIdx = 0;
		mSireneEnabled = true;
		siren.pitch = 1.0f;
		siren.Play();
	}
	
	public void DisableSirene()
	{
		if (!mSireneEnabled)
			return;
		
		mSireneEnabled = false;
		SetLights(null, 0);
		siren.Stop();
	}
	
	/// <summary>
	/// Called when the pool despawns the cop; it clears siren and chase state so a reused cop
	/// starts quiet.
	/// </summary>
	void OnDespawned()
	{
		DisableSirene();
		mIsChasing = false;
	}
}
