/*
 * Runs the player's car during a run. Each frame it advances the attached Car, ramps its speed
 * toward a cap, and turns keyboard, controller and touch input into lane changes, taps and
 * dynamite blasts. Crashes reported through CarCrashed feed per-type tallies, a hit list sorted by
 * count, and achievement checks. Once the player's car has crashed and come to rest, LateUpdate
 * ends the run a single time: it records damage, reports scores and achievements, then offers a
 * reward or shows the game-over menu. Only the instance registered by MakeActive reads input or
 * banks coins on destroy, and coinsProcessed keeps coins from being added twice.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using Fabric.Crashlytics;

using AnimationOrTween;

/// <summary>
/// Awake reads the required Car, and game over locks the required TimeLock, so both components must
/// be on the same object.
/// </summary>
[RequireComponent(typeof(Car), typeof(TimeLock))]
public class PlayerCar : MonoBehaviour
{
	/// <summary>
	/// cameraDistance eases toward cameraTargetDistance in LateUpdate, and the target is then reset
	/// to defaultCameraDistance, so any other distance must be set again every frame to hold.
	/// </summary>
	public static readonly float msDefaultCameraDistance = -8.5f;
	public float cameraDistance = msDefaultCameraDistance;
	public float defaultCameraDistance = msDefaultCameraDistance;
	[HideInInspector]
	public float cameraTargetDistance = msDefaultCameraDistance;

	private Car mCar;

	/// <summary>
	/// Seconds of play, counted only while gameStarted and this car is active. ProcessCoins adds
	/// them to the saved GameTime.
	/// </summary>
	private float mGameTime = 0;
	private bool mHasSteered;

	public UnlockableCarInfo unlockable;
	[HideInInspector]
	public bool gameStarted = false;
	private bool mGameOver = false;

	/// <summary>
	/// Touches that have begun but have not yet produced a swipe or tap, keyed by finger id.
	/// minMove is the swipe threshold in pixels and is compared squared.
	/// </summary>
	private List<TouchInfo> mTouches = new List<TouchInfo>();
	private float minMove = 15f;
	/// <summary>
	/// Taps are ignored for 0.3 s after the last swipe so that lifting a swiping finger doesn't
	/// also count as a tap.
	/// </summary>
	private float mLastSwipeAction;

	/// <summary>
	/// Generation counter for DoPlayStartEngineSound. A newer call makes an older coroutine skip
	/// its switch to the loop clip.
	/// </summary>
	private int soundId = 0;

	/// <summary>
	/// The car counts as at rest when its speed stays below mRestVel (2 units/s) for more than
	/// mRestMinTime (2 s).
	/// </summary>
	private float mRestCounter = 0;
	private float mRestVel = 2;
	private float mRestMinTime = 2;

	/// <summary>
	/// Last speed set while speed control was on. EnableSpeedControl restores it.
	/// </summary>
	private float mSpeed;
	private bool mSpeedControl = true;

	public bool crashGameMode = true;

	public bool treeCrashed = false;

	public Material material;

	public Explosion tntExplosion;

	public bool hasAction = false;

	private float materialDefaultBrightness = 0.75f;
	private float materialDeactiveBrightness = 0.3f;


	[HideInInspector]
	public float damageCaused = 0;
	[HideInInspector]
	public float globalMaxPeakAltitude = 0;

	[HideInInspector]
	public int carsInWater = 0;
	[HideInInspector]
	public int treesCrashed = 0;
	[HideInInspector]
	public int crashesWithPlayer = 0;
	/// <summary>
	/// How many crashes are still active?
	/// </summary>
	[HideInInspector]
	public int crashesActive = 0;
	/// <summary>
	/// How many crashes have happened total?
	/// </summary>
	[HideInInspector]
	public int crashesTotal = 0;
	/// <summary>
	/// Have collected coins been written to Vault? This is to determine
	/// whether the value should be written on destroy or not.
	/// </summary>
	private bool coinsProcessed = false;

	[HideInInspector]
	public ELong coinsCollected = 0;
	[HideInInspector]
	public long conesCollected = 0;
	[HideInInspector]
	public ELong coinsEarned = 0;
	[HideInInspector]
	public ELong coinsEarnedInGame = 0;
	[HideInInspector]
	public int policeEscape = 0;

	public AudioSource engineStartAudioSource;
	public AudioClip engineStartSound;
	public AudioClip engineLoopSound;
	public int engineLoopDelay = 0;
	public AudioClip raceStartSound;
	public float raceStartDuration = 2.6f;

	private bool mMoveTooltipShown = false;

	private float mTimeOfPlayerCrash;
	/// <summary>
	/// Snapshots taken in OnCrashed at the moment the player's car crashes.
	/// </summary>
	private CrashedCar[] mActualCarsCrashedPrePlayerCrash = null;
	private float mDamageCausedPrePlayerCrash;
	private int mDynamiteUsed;
	private bool mCheckForDive = false;

	private static PlayerCar msActive = null;
	/// <summary>
	/// Keyed by carType and kept sorted by count, highest first, for the hit list.
	/// mActualCarsCrashed is keyed by actualCarType and keeps insertion order.
	/// </summary>
	private List<CrashedCar> mCarsCrashed = new List<CrashedCar>();
	private List<CrashedCar> mActualCarsCrashed = new List<CrashedCar>();
	private static readonly string TooltipName = "MoveTooltip";

	private ELong numWoodTrucks = 0;
	private ELong numCarsUnderwater = 0;

	private bool horizontalSnap = false;



	/// <summary>
	/// Car types whose combined crash count is checked against the SpeedTrap threshold.
	/// </summary>
	private static string[] sportcars = { "Atilog", "Cubara", "Liga" };
	/// <summary>
	/// Candidates for PickRandomTestDriveCar and CanTestDriveCar.
	/// </summary>
	public static readonly string[] ksTestableCars = { "Coupe", "CopCar", "Pickup", "IceTruck", "Hackervan", "Hovercraft" };

	public string modelName
	{
		get
		{
			return unlockable.modelName;
		}
	}

	public int unlockPrice
	{
		get
		{
			return unlockable.unlockPrice;
		}
	}

	public bool GameOver
	{
		get
		{
			return mGameOver;
		}
	}

	public float speedGainPerMinute
	{
		get
		{
			return mCar.carInfo.speedGainPerMinute;
		}
	}

	public float maxSpeed
	{
		get
		{
			return mCar.carInfo.maxSpeed;
		}
	}

	public float damageMultiplicatorPosFact
	{
		get
		{
			return mCar.carInfo.damageMultiplicatorPosFact;
		}
	}

	public float DamageMultiplicator
	{
		get
		{
			// Grows with scored distance. For example, a ScoredBahnPosition of 1000 with a factor
			// of 0.001 gives 1 + 1 = 2.
			return 1 + mCar.ScoredBahnPosition * damageMultiplicatorPosFact;
		}
	}

	public int CoinsFact
	{
		get
		{
			// Doubled once the store's coin doubler (its only Entitlement) is bought.
			return PlayerVault.GetSet(Entitlement.ksVaultSet).Length > 0 ? 2 : 1;
		}
	}

	public bool SpeedControlEnabled
	{
		get
		{
			return mSpeedControl;
		}
	}

	public Car car 
	{ 
		get { return mCar;} 
	}
	
	public static PlayerCar active
	{
		get { return msActive; }
	}
	
	public float ControlledSpeed
	{
		get { return mSpeed; }
	}

	/// <summary>
	/// Cars with a zero price count as unlocked without a vault entry.
	/// </summary>
	public bool IsUnlocked
	{
		get { return unlockPrice == 0 || PlayerVault.IsInSet("UnlockedCars", modelName); }
	}

	/// <summary>
	/// Writes _Color on every material of every renderer under mesh. Does nothing if mesh or
	/// material is null.
	/// </summary>
	private void SetColor(GameObject mesh, Color c)
	{
		if (mesh != null)
		{
			if (material != null)
			{
				Renderer[] renderers = mesh.GetComponentsInChildren<Renderer>();
				foreach (Renderer renderer in renderers)
				{
				foreach (Material m in renderer.materials)
				{
					m.SetColor("_Color", c);
				}
				}
			}
		}
	}

	public void UpdateMaterial(GameObject mesh)
	{
		// Locked cars are tinted darker grey (0.3) than unlocked ones (0.75).
		float brightness = IsUnlocked ? materialDefaultBrightness : materialDeactiveBrightness;
		SetColor(mesh, new Color(brightness, brightness, brightness, 1f));
	}

	/// <summary>
	/// Counts every crash in crashesTotal, but an empty or null carType returns before any per-type
	/// tally, hit list or SmashUp check.
	/// </summary>
	public void CarCrashed(string carType, string actualCarType)
	{
		crashesTotal++;

		if (string.IsNullOrEmpty(carType))
		{
			return;
		}

		int idx = 0;
		// Linear search. idx ends equal to Count when the type is new, and the Add below then
		// makes idx point at the new entry.
		while (idx < mActualCarsCrashed.Count)
		{
			if (mActualCarsCrashed[idx].type == actualCarType)
			{
				break;
			}
			idx++;
		}
		if (idx < mActualCarsCrashed.Count)
		{
			// CrashedCar is a struct, so the list indexer returns a copy. The copy is changed and
			// written back.
			var elem = mActualCarsCrashed[idx];
			elem.num += 1;
			mActualCarsCrashed[idx] = elem;
		}
		else
		{
			CrashedCar elem;
			elem.type = actualCarType;
			elem.num = 1;

			mActualCarsCrashed.Add(elem);
		}

		//speeder achievement
		if (Array.Exists(sportcars, element => element == actualCarType))
		{
			// Recounts all sport-car crashes on each call. For example, Atilog ×2 plus Liga ×1
			// gives 3, which is compared with SpeedTrap.
			int countSportCars = 0;
			for (int i = 0; i < mActualCarsCrashed.Count; i++)
			{
				if (Array.Exists(sportcars, element => element == mActualCarsCrashed[i].type))
				{
					countSportCars += (int)mActualCarsCrashed[i].num;
				}
			}
			if (countSportCars >= AchievementCostants.SpeedTrap)
			{
				AchievementManager.UnlockAchievement("SpeedTrap");
			}
		}


		//safeTheForest
		if (actualCarType == "WoodTruck")
		{
			// Start loads this counter from the vault, so progress adds up across runs. It is
			// saved again at game over.
			numWoodTrucks += 1;
			AchievementManager.ProgressAchievement("SafeTheForest", (float)numWoodTrucks / (float)AchievementCostants.SafeTheForest);
		}


		// *** Hit List ***
		idx = 0;
		while (idx < mCarsCrashed.Count)
		{
			if (mCarsCrashed[idx].type == carType)
			{
				break;
			}
			idx++;
		}
		if (idx < mCarsCrashed.Count)
		{
			var elem = mCarsCrashed[idx];
			elem.num += 1;
			mCarsCrashed[idx] = elem;
		}
		else
		{
			CrashedCar elem;
			elem.type = carType;
			elem.num = 1;

			mCarsCrashed.Add(elem);
		}
		if (HitList.Instance != null)
		{
			// idx still points at this type's entry because the reordering happens below.
			HitList.Instance.UpdateHitList(carType, (int)mCarsCrashed[idx].num);
		}

		// Only one count grew by one, so bubbling that entry upward keeps the list sorted, highest
		// first. For counts [3,2,2] where the third becomes 3: it swaps past 2, stops at the equal
		// 3, and gives [3,3,2]. On a tie the earlier entry stays first.
		while (idx > 0 && mCarsCrashed[idx - 1].num < mCarsCrashed[idx].num)
		{
			var elem = mCarsCrashed[idx];
			mCarsCrashed[idx] = mCarsCrashed[idx - 1];
			mCarsCrashed[idx - 1] = elem;
			idx--;
		}

		if (HitList.Instance != null)
		{
			HitList.Instance.UpdateHitListOrder(mCarsCrashed);
		}
		// *** ***

		if (!car.tankMode)
		{
			if (crashesTotal >= AchievementCostants.SmashUp1)
			{
				AchievementManager.UnlockAchievement("SmashUp1");
				if (crashesTotal >= AchievementCostants.SmashUp2)
				{
					AchievementManager.UnlockAchievement("SmashUp2");
					if (crashesTotal >= AchievementCostants.SmashUp3)
					{
						AchievementManager.UnlockAchievement("SmashUp3");
						if (crashesTotal >= AchievementCostants.SmashUp4)
						{
							AchievementManager.UnlockAchievement("SmashUp4");
							if (crashesTotal >= AchievementCostants.SmashUp5)
							{
								AchievementManager.UnlockAchievement("SmashUp5");

							}
						}
					}
				}
			}

		}
	}

	/// <summary>
	/// Value type, so list entries must be copied out, changed and stored back.
	/// </summary>
	public struct CrashedCar
	{
		public string type;
		public ELong num;
	}


	/// <summary>
	/// Sets the global game mode from crashGameMode and shows the move tooltip until the
	/// PlayerPrefs flag records a successful steer.
	/// </summary>
	void Awake()
	{
		mCar = GetComponent<Car>();



		GameScene.GameMode = (crashGameMode ? GameMode.CrashRun : GameMode.InfinityRush);
		if (mCar.engineAudioSource != null)
		{
			mCar.engineAudioSource.volume = 0.25f;
		}

		if (PlayerPrefs.GetInt(TooltipName, 0) == 0)
		{
			if (GamePlatform.IsButtonRemoteTV)
			{
				Tooltip.Instance.tooltip = (TooltipName + "_TV").l();
			}
			else
			{
				Tooltip.Instance.tooltip = TooltipName.l();
			}
			mMoveTooltipShown = true;
		}

		// Starts from the saved total so that UpdateStats writes back a cumulative count.
		conesCollected = PlayerVault.GetLong("ConesCollected");
	}

	/// <summary>
	/// Passing false, as OnCrashed does, hides the tooltip without setting the flag, so it shows
	/// again next run.
	/// </summary>
	void HideTooltip(bool success = true)
	{
		if (mMoveTooltipShown)
		{
			if (success)
			{
				PlayerPrefs.SetInt(TooltipName, 1);
			}

			Tooltip.DestroyTooltip();
			mMoveTooltipShown = false;
		}
	}
	
	/// <summary>
	/// Resets per-run crash state and loads the cumulative wood-truck and underwater counts used
	/// for achievement progress.
	/// </summary>
	void Start()
	{
		cameraDistance = defaultCameraDistance;
		crashesActive = 0;
		crashesTotal = 0;
		treeCrashed = false;

		numWoodTrucks = PlayerVault.GetLong("numWoodTrucks");
		numCarsUnderwater = PlayerVault.GetLong("numCarsUnderwater");

	}

	/// <summary>
	/// Only the active car that has moved past position 0 logs a game end and banks unprocessed
	/// coins. msActive is cleared only in that branch.
	/// </summary>
	void OnDestroy()
	{
		if (msActive == this)
		{
			if (mCar.BahnPosition > 0)
			{
				if (!coinsProcessed)
				{
					object gamesPlayed = null;
					// GamesPlayed is reported only when the key exists or this is a first game;
					// otherwise gamesPlayed stays null.
					if (PlayerVault.KeyExists("GamesPlayed") || PlayerVault.GetLong("GameTime") == 0)
					{
						gamesPlayed = (int)PlayerVault.GetLong("GamesPlayed");
					}

					AnalyticsProvider.LogGameEnd("default", mCar.BahnPosition, false, "car", modelName, "num", gamesPlayed);
					ProcessCoins();
				}
				msActive = null;
			}
		}
	}

	/// <summary>
	/// The coinsProcessed guard makes this run at most once per car. It adds collected and earned
	/// coins to the spendable balance and to lifetime totals.
	/// </summary>
	public void ProcessCoins(bool saveVault = true)
	{
		
		if (coinsProcessed)
		{
			return;
		}
		
		long coins = PlayerVault.GetLong("Coins");
		coins += (long)coinsCollected;
		coins += (long)coinsEarned;
		PlayerVault.SetLong("Coins", coins);

		coinsProcessed = true;

		if ((long)coinsCollected > 0)
		{
			AnalyticsProvider.LogResourceEvent(AnalyticsProvider.ResourceFlowType.Source, "Coins", (int)coinsCollected, "Continuity", "coinsCollected");
		}
		if ((long)coinsEarned > 0)
		{
			AnalyticsProvider.LogResourceEvent(AnalyticsProvider.ResourceFlowType.Source, "Coins", (int)coinsEarned, "Continuity", "coinsEarned");
		}

		long totalCoins = PlayerVault.GetLong("CoinsEarned");

		// Track collected coins separately
		long totalCoinsCollected = PlayerVault.GetLong("CoinsCollected", totalCoins);
		totalCoinsCollected += (long)coinsCollected;
		PlayerVault.SetLong("CoinsCollected", totalCoinsCollected);

		totalCoins += (long)coinsCollected;
		totalCoins += (long)coinsEarned;
		PlayerVault.SetLong("CoinsEarned", totalCoins);

		long gameTime = PlayerVault.GetLong("GameTime");

		// GameTime is read before this run's time is added, so zero marks the first game. Later
		// games increment GamesPlayed only if the key already exists.
		if (gameTime == 0)
		{
			PlayerVault.SetLong("GamesPlayed", 1);
		}
		else
		{
			if (PlayerVault.KeyExists("GamesPlayed"))
			{
				long gamesPlayed = PlayerVault.GetLong("GamesPlayed");
				gamesPlayed++;
				PlayerVault.SetLong("GamesPlayed", gamesPlayed);
			}
		}

		// Time from tutorial runs, or runs with no Autobahn, is not added to GameTime.
		if (mCar.Autobahn != null)
		{
			if (!mCar.Autobahn.tutorialMode)
			{
				gameTime += (long)mGameTime;
			}
		}
		PlayerVault.SetLong("GameTime", gameTime);

		double coinsPerMinute = totalCoins / (gameTime / (double)60);

		// LateUpdate passes false because it saves the vault itself right after.
		if (saveVault)
		{
			PlayerVault.Save(false);
		}
	}

	public void MakeActive()
	{
		msActive = this;
	}

	/// <summary>
	/// Keeps Best as the maximum truncated score, adds the score to Total, and saves the cone
	/// count.
	/// </summary>
	public void UpdateStats()
	{
		long best = PlayerVault.GetLong("Best", 0);
		long score = (long)mCar.ScoredBahnPosition;


		if (score > best)
		{
			PlayerVault.SetLong("Best", score);
		}

		long total = PlayerVault.GetLong("Total", 0);
		total += score;
		PlayerVault.SetLong("Total", total);
		PlayerVault.SetLong("ConesCollected", conesCollected);
	}

	/// <summary>
	/// While control was off, Update neither ramped nor recorded speed, so the car resumes at the
	/// last controlled speed.
	/// </summary>
	public void EnableSpeedControl()
	{
		if (mSpeedControl)
		{
			return;
		}

		mCar.speed = mSpeed;
		mSpeedControl = true;
	}

	public void DisableSpeedControl()
	{
		mSpeedControl = false;
	}

	/// <summary>
	/// Works only after the player has crashed and while time is running. Each blast spends one
	/// vault dynamite at the crash camera's target, or at this car if the camera has none.
	/// </summary>
	void ExplodeTNT()
	{
		if (!car.HasCrashed)
		{
			return;
		}

		if(Time.timeScale == 0)
			return;

		long dynamite = PlayerVault.GetLong("Dynamite");
		if (dynamite > 0)
		{
			Transform target = transform;
			CrashCamController cam = CrashCamController.Instance;
			if (cam.target != null)
			{
				target = cam.target;
			}
			Instantiate(tntExplosion, target.position, Quaternion.identity);

			PlayerVault.SetLong("Dynamite", dynamite - 1);
			mDynamiteUsed++;

			AnalyticsProvider.CustomEvent("dynamite.used");
		}
		else
		{
			MasterAudio.PlaySound(MasterAudio.SoundType.FailedSound);
		}
	}

	/// <summary>
	/// Returns -1 when the finger id isn't tracked.
	/// </summary>
	int FindTouch(int touchId)
	{
		for (int i = 0, len = mTouches.Count; i < len; ++i)
		{
			if (mTouches[i].touchId == touchId)
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Replaces an existing entry with the same finger id so that a reused id never appears twice.
	/// </summary>
	void AddTouch(TouchInfo touch)
	{
		int idx = FindTouch(touch.touchId);
		if (idx != -1)
		{
			mTouches[idx] = touch;
		}
		else
		{
			mTouches.Add(touch);
		}
	}

	void RemoveTouch(int touchId)
	{
		for (int i = 0, len = mTouches.Count; i < len; ++i)
		{
			if (mTouches[i].touchId == touchId)
			{
				mTouches.RemoveAt(i);
				break;
			}
		}
	}


	/// <summary>
	/// The steer analytics event fires only on the first steer of this car.
	/// </summary>
	void HandleSteer()
	{
		HideTooltip();

		if (!mHasSteered)
		{
			AnalyticsProvider.CustomEvent("player.steered");
		}

		mHasSteered = true;
	}

	/// <summary>
	/// The Car is advanced for every instance, even inactive ones. Everything after the msActive
	/// check applies only to the active car.
	/// </summary>
	void Update()
	{
		mCar.DoUpdate(Time.deltaTime);

		if (msActive != this)
		{
			return;
		}

		if (gameStarted)
		{
			mGameTime += Time.deltaTime;
		}

		if (mCar.Autobahn != null && !mCar.HasCrashed && mSpeedControl)
		{
			// Gain is per minute, so it is divided by 60 and scaled by frame time. For example, 6
			// per minute with a 0.5 s frame adds 0.05, clamped to maxSpeed.
			mCar.speed = mCar.speed + (speedGainPerMinute / 60) * Time.deltaTime;
			if (mCar.speed > maxSpeed)
			{
				mCar.speed = maxSpeed;
			}

			mSpeed = mCar.speed;
		}

		// No input is read until the car has moved past position 0 or while the game is paused.
		if (mCar.BahnPosition <= 0)
		{
			return;
		}
		
		if (TimeManager.IsPaused)
		{
			return;
		}

		if (
			(Input.GetKeyDown(KeyCode.A)
			|| Input.GetKeyDown(KeyCode.LeftArrow)
			|| InControl.InputManager.ActiveControllerDevice.GetControl(InControl.InputControlType.DPadLeft).WasPressed
			|| InControl.InputManager.ActiveControllerDevice.LeftStickLeft.WasPressed
        	)
		   )
		{
			if (!PauseMenu.Instance.mVisible)
			{
				horizontalSnap = true;
				mCar.ChangeLane(-1);
				HandleSteer();
			}
		}
		if (
			(Input.GetKeyDown(KeyCode.D)
			|| Input.GetKeyDown(KeyCode.RightArrow)
			|| InControl.InputManager.ActiveControllerDevice.GetControl(InControl.InputControlType.DPadRight).WasPressed
			|| InControl.InputManager.ActiveControllerDevice.LeftStickRight.WasPressed
			)
           )
		{
			if (!PauseMenu.Instance.mVisible)
			{
				horizontalSnap = true;
				mCar.ChangeLane(+1);
				HandleSteer();
			}
		}
		if (Input.GetAxis("Horizontal") == 0)
		{
			horizontalSnap = false;
		}

		if (
			(Input.GetKeyDown(KeyCode.Space)
			|| Input.GetKeyDown(KeyCode.UpArrow)
			|| InControl.InputManager.ActiveControllerDevice.GetControl(InControl.InputControlType.DPadUp).WasPressed
			|| InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action1).WasPressed
			|| InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action3).WasPressed
			|| InControl.InputManager.ActiveControllerDevice.RightTrigger.WasPressed
			)
			)
		{
			if (!PauseMenu.Instance.mVisible)
			{
				// Action1, Action3 and RightTrigger also appear in the TNT block below, so one
				// press sends HandleTap and calls ExplodeTNT. ExplodeTNT acts only after a crash.
				SendMessage("HandleTap", SendMessageOptions.DontRequireReceiver);
			}
		}


		if (
			(Input.GetKeyDown(KeyCode.Return)
			|| InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action1).WasPressed
			|| InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action3).WasPressed
			|| InControl.InputManager.ActiveControllerDevice.RightTrigger.WasPressed
			)
			)
		{
			if (!PauseMenu.Instance.mVisible)
			{
				ExplodeTNT();
			}
		}

		// Touch handling is skipped on TV platforms other than Apple TV.
		if (!GamePlatform.IsTV || GamePlatform.isAppleTV)
		{
		for (int i = 0; i < Input.touchCount; ++i)
		{
			Touch touch = Input.GetTouch(i);
			if (touch.phase == TouchPhase.Began)
			{
				float timeClock = Time.realtimeSinceStartup;
				AddTouch(new TouchInfo(touch.fingerId, touch.position, timeClock));
			}
			else if (touch.phase == TouchPhase.Moved)
			{
				int idx = FindTouch(touch.fingerId);
				if (idx != -1)
				{
					TouchInfo info = mTouches[idx];
					Vector2 delta = touch.position - info.startPos;
					// Past 15 px (squared 225), or any movement on Apple TV, the touch resolves:
					// horizontal moves change lane, upward moves send OnSwipeUp, and downward
					// moves do nothing. The touch is removed either way, so one swipe fires once.
					if ((delta.sqrMagnitude > minMove * minMove) || (GamePlatform.isAppleTV && delta.sqrMagnitude > 0))
					{
						if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
						{
							if (delta.x < 0)
							{
								mCar.ChangeLane(-1);
							}
							else
							{
								mCar.ChangeLane(+1);
							}
							HideTooltip();
						}
						else if (delta.y > 0)
						{
							SendMessage("OnSwipeUp", SendMessageOptions.DontRequireReceiver);
						}

						mTouches.RemoveAt(idx);
						mLastSwipeAction = Time.realtimeSinceStartup;
					}
				}
			}
			else if (touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended)
			{
				int idx = FindTouch(touch.fingerId);
				if (idx != -1)
				{
					TouchInfo info = mTouches[idx];

					// Taps that start in the top or bottom 20% of the screen are ignored. For
					// example, on a 1000 px high screen, y must lie between 200 and 800. Apple TV
					// skips this check.
					float ignoreTopBotom = 0.2f;
					float ignoreLeftRight = 0f;

					if (GamePlatform.isAppleTV
						|| (info.startPos.x > Screen.width * ignoreLeftRight && info.startPos.x < (Screen.width * (1 - ignoreLeftRight))
						&& 	info.startPos.y > Screen.height * ignoreTopBotom && info.startPos.y < (Screen.height * (1 - ignoreTopBotom)))
					)
					{
						float timeClock = Time.realtimeSinceStartup;

						// A tap must last under 0.3 s and come more than 0.3 s after the last
						// swipe. tapCount 2 sends HandleDoubleTap instead.
						if (timeClock - info.startTime < 0.3f && timeClock - mLastSwipeAction > 0.3f)
						{
							if (touch.tapCount == 2)
							{
								SendMessage("HandleDoubleTap", SendMessageOptions.DontRequireReceiver);
							}
							else
							{
								SendMessage("HandleTap", SendMessageOptions.DontRequireReceiver);
							}
						}
					}

					mTouches.RemoveAt(idx);
				}
			}
		}

		// Entries whose finger is no longer reported are dropped. The loop runs backward so that
		// RemoveAt doesn't skip elements.
		if (mTouches.Count > Input.touchCount)
		{
			// sometimes the messages are lost for some reason
			for (int i = mTouches.Count - 1; i >= 0; --i)
			{
				int touchId = mTouches[i].touchId;
				bool found = false;
				for (int j = 0; !found && j < Input.touchCount; ++j)
				{
					Touch touch = Input.GetTouch(j);
					if (touch.fingerId == touchId)
					{
						found = true;
					}
				}

				if (!found)
				{
					mTouches.RemoveAt(i);
				}
			}
		}
		}
	}

	/// <summary>
	/// Hashtable.Add throws on a duplicate key. CarCrashed merges entries by type, so the list
	/// arrays it builds hold each type once.
	/// </summary>
	Hashtable GetCrashedCarList(CrashedCar[] lst)
	{
		Hashtable crashedCarTypes = new Hashtable();
		for (int i=0; i<lst.Length; ++i)
		{
			crashedCarTypes.Add(lst[i].type, (long)lst[i].num);
		}
		return crashedCarTypes;
	}

	/// <summary>
	/// Cars with a Tank component keep a separate best-crash record.
	/// </summary>
	string GetBestCrashKey()
	{
		if (GetComponent<Tank>() != null)
		{
			return "BestCrashSecret";
		}

		return "BestCrash";
	}

	void LateUpdate()
	{
		// Moves a fraction dt × 0.75 of the remaining gap each frame. For example, dt = 0.02
		// closes 1.5% of it.
		cameraDistance = Mathf.Lerp(cameraDistance, cameraTargetDistance, Time.deltaTime * 0.75f);
		cameraTargetDistance = defaultCameraDistance;

		// The crash check against the car ahead in the current lane runs only while the car isn't
		// crashed and isn't changing lane.
		if (mCar.Autobahn != null && !mCar.HasCrashed && mCar.ChangingLane == 0)
		{
			Lane lane = mCar.Autobahn.GetLane(mCar.Lane);
			if (lane != null)
			{
				Car next = lane.GetNextCar(mCar.BahnPosition);
				mCar.CheckCrashWithNextCar(next);
			}
		}

		// check achivemnet while playing
		if (!mCar.HasCrashed && damageCaused >= AchievementCostants.SecretAgent)
		{
            AchievementManager.UnlockAchievement("SecretAgent");
		}


		if (car.HasCrashed && crashGameMode)
		{
			// Any speed at or above mRestVel (squared, 4) restarts the rest timer.
			float vel2 = GetComponent<Rigidbody>().velocity.sqrMagnitude;
			if (vel2 >= mRestVel * mRestVel)
			{
				mRestCounter = 0;
			}
			else
			{
				mRestCounter += Time.deltaTime;
			}

			bool forceEnd = false;

				if (!mGameOver)
				{
					// Requires no active crashes, over 2 s at rest, no queued notification, and a
					// crash camera value under 30000. mGameOver makes this block run once per run.
					if (crashesActive == 0 && mRestCounter > mRestMinTime && !NotificationPanel.NotificationQueuedOrShowing && CrashCamController.Instance.mostInterstingVal < 30000 || forceEnd)
					{
						
						Crashlytics.SetKeyValue("gameState", "gameOver");
						object gamesPlayed = null;
						if (PlayerVault.KeyExists("GamesPlayed") || PlayerVault.GetLong("GameTime") == 0)
						{
							gamesPlayed = (int)PlayerVault.GetLong("GamesPlayed");
						}

						AnalyticsProvider.LogGameEnd("default", mCar.BahnPosition, false, "car", modelName, "num", gamesPlayed);
						GameScene.LogEvent("GameOver", new string[] { "car", modelName, "coins", coinsCollected.ToString() });

						string bestCrashKey = GetBestCrashKey();

						long damage = (long)damageCaused;
						
						// bestCrash keeps the larger of the saved and current damage. It is
						// written back only after the achievement checks.
						long bestCrash = PlayerVault.GetLong(bestCrashKey, 0);
						if (damage > bestCrash)
						{
							bestCrash = damage;
						}

						string reportKey = GameScene.gpgHighestDamage;
						if (GetComponent<Tank>() != null)
						{
							reportKey = GameScene.gpgHighestDamageSecret;
						}
						

						// Scores are reported only when signed in and outside the editor.
						if (Social.localUser.authenticated && !Application.isEditor)
						{
							Social.ReportScore(bestCrash, reportKey, (bool success) => { });
						}


						// NatureBoy needs a tree crash with no car crash at all.
						if (crashesTotal == 0 && treeCrashed)
						{
							AchievementManager.UnlockAchievement("NatureBoy");
						}

						if (damage == 0)
						{
							AchievementManager.UnlockAchievement("Zero");
						}

						if (mCheckForDive && crashesTotal == 1)
						{
							AchievementManager.UnlockAchievement("LetsGoDiving");
						}

						if (!car.tankMode)
						{
							if (damage >= AchievementCostants.CrashMaster1)
							{
								AchievementManager.UnlockAchievement("CrashMaster1");
								if (damage >= AchievementCostants.CrashMaster2)
								{
									AchievementManager.UnlockAchievement("CrashMaster2");
									if (damage >= AchievementCostants.CrashMaster3)
									{
										AchievementManager.UnlockAchievement("CrashMaster3");
										if (damage >= AchievementCostants.CrashMaster4)
										{
											AchievementManager.UnlockAchievement("CrashMaster4");
											if (damage >= AchievementCostants.CrashMaster5)
											{
												AchievementManager.UnlockAchievement("CrashMaster5");

											}
										}
									}
								}
							}
						}


						PlayerVault.SetLong(bestCrashKey, bestCrash);

						long totalCrashValue = PlayerVault.GetLong("TotalCrashValue", 0);
						totalCrashValue += damage;
						PlayerVault.SetLong("TotalCrashValue", totalCrashValue);
						AchievementManager.ProgressAchievement("Vandal1", (float)totalCrashValue / AchievementCostants.Vandal1);
						AchievementManager.ProgressAchievement("Vandal2", (float)totalCrashValue / AchievementCostants.Vandal2);
						AchievementManager.ProgressAchievement("Vandal3", (float)totalCrashValue / AchievementCostants.Vandal3);
						AchievementManager.ProgressAchievement("Vandal4", (float)totalCrashValue / AchievementCostants.Vandal4);
						AchievementManager.ProgressAchievement("Vandal5", (float)totalCrashValue / AchievementCostants.Vandal5);

						PlayerVault.SetLong("numWoodTrucks", numWoodTrucks);
						// This run's drowned cars are added to the loaded total when saved.
						PlayerVault.SetLong("numCarsUnderwater", (int)numCarsUnderwater + carsInWater);

						// Keeps the run's earnings before achievement coins are added.
						coinsEarnedInGame = coinsEarned;
						long addedcoins = AchievementManager.processCoins();
						coinsEarned = (long)coinsEarned + addedcoins;

						// # ShowPostGame
						GameOverMenu gameOverMenu = GameOverMenu.Instance;

						GameScene.TVBeforeStart = false; //this will be used only from within HUD/TVPanel
						// Defaults only. CheckForPostGameRewardOffer overwrites both through out
						// parameters.
						int rewardAmount = 3;
						RewardConstants.RewardType rewardType = RewardConstants.RewardType.Dynamite;
						bool shownAdPg = RewardConstants.CheckForPostGameRewardOffer((int)coinsCollected, out rewardType, out rewardAmount);
						Debug.Log("RewardConst said PostGame: " + shownAdPg);
            

						// In the reward-panel branch ProcessCoins is not called here, so
						// coinsProcessed stays false and OnDestroy can still bank the coins.
						if (shownAdPg && GameScene.IsRewardedVideoAvailable(rewardType == RewardConstants.RewardType.Dynamite ? "dynamite" : "coins")) {
							if (!GameOverMenu.Instance.canvas.AchievementsQueued) {
								GameOverMenu.Instance.dontAskForReview = true;
								RewardConstants.PostGameRewardOfferShown();
								String location = "postgame";
								String type = (rewardType == RewardConstants.RewardType.Coins ? "coins" : "dynamite");
								AnalyticsProvider.CustomEvent("reward.offered", "location", location, "type", type);
								TVPanel.reward = rewardAmount;
								TVPanel.type = rewardType;
								TVPanel.instance.gameObject.SetActive(true);
							}
							else {
								ProcessCoins (false);
								gameOverMenu.Show ();
							}
						}
						else {
							ProcessCoins (false);
							gameOverMenu.Show ();
						}

						GetComponent<TimeLock>().Lock();

						//reset new crashesTotal
						crashesTotal = 0;
						treeCrashed = false;
						mGameOver = true;

						AchievementManager.SafeToVault();

						GameScene.CacheInterstitial();

                        // lets make sure that we already wrote this to
                        // disk, and in case user quits in tv panel it will
                        // be at least counted
                        PlayerVault.Save (false);
                        PlayerPrefs.Save();
					}
				}
			crashesActive = 0;
		}
	}

	/// <summary>
	/// Handles the player's own crash. It hides the tooltip without marking it seen, snapshots run
	/// stats, starts the crash camera at this position, and queues a delayed screenshot.
	/// </summary>
	void OnCrashed()
	{
		HideTooltip(false);

		mTimeOfPlayerCrash = mGameTime;
		mDamageCausedPrePlayerCrash = damageCaused;
		mActualCarsCrashedPrePlayerCrash = mActualCarsCrashed.ToArray();

        AnalyticsProvider.CustomEvent("player.crashed");
		GameScene.LogEvent("PlayerCrashed");

		CrashCamController c = CrashCamController.Instance;
		c.crashStarted = true;
		c.playerPosition = transform.position;

		StartCoroutine(TakeScreenshot());
	}

	/// <summary>
	/// Waits five physics steps, for example 0.1 s at a fixedDeltaTime of 0.02, before flagging the
	/// screenshot.
	/// </summary>
	private IEnumerator TakeScreenshot()
	{
		yield return new WaitForSeconds(Time.fixedDeltaTime * 5);

		GameCamera gameCamera = GameCamera.Instance;
		if (gameCamera != null)
		{
			gameCamera.screenshotQueued = true;
		}
	}

	/// <summary>
	/// Plays the engine-start clip, then switches to the looping clip after engineLoopDelay / 44100
	/// seconds. For example, 22050 gives 0.5 s.
	/// </summary>
	private IEnumerator DoPlayStartEngineSound()
	{
		AudioListener.volume = GameSettings.MaxVolume;
		yield return new WaitForSeconds(0.5f);
		AudioListener.volume = GameSettings.MaxVolume;

		if (!gameStarted)
		{
			int sid = ++soundId;

			GetComponent<AudioSource>().volume = 0.25f;
			GetComponent<AudioSource>().loop = false;
			GetComponent<AudioSource>().clip = engineStartSound;
			GetComponent<AudioSource>().Play();
			yield return new WaitForSeconds(engineLoopDelay / 44100.0f);
			// The switch is skipped if the game has started or a newer call has incremented
			// soundId.
			if (sid == soundId && !gameStarted)
			{
				engineStartAudioSource.volume = 0.25f;
				engineStartAudioSource.loop = true;
				engineStartAudioSource.clip = engineLoopSound;
				engineStartAudioSource.Play();

				// The shared AudioSource is stopped only if it still holds the start clip, so a
				// race-start sound set meanwhile isn't cut off.
				if (GetComponent<AudioSource>().clip == engineStartSound)
				{
					GetComponent<AudioSource>().Stop();
				}
			}
		}
	}

	public void PlayStartEngineSound()
	{
		StartCoroutine(DoPlayStartEngineSound());
	}

	public void StopEngineStartEngineSound()
	{
		engineStartAudioSource.Stop();
	}

	public void PlayStartRaceSound()
	{
		GetComponent<AudioSource>().volume = 1;
		GetComponent<AudioSource>().loop = false;
		GetComponent<AudioSource>().clip = raceStartSound;
		GetComponent<AudioSource>().Play();
	}

	public void CheckForDiveBuddy()
	{
		mCheckForDive = true;
	}

	/// <summary>
	/// carsInWater is per run and is added to the saved total at game over. Achievement progress
	/// combines it with the loaded total.
	/// </summary>
	public void CarDrowned()
	{
		//store drowned cars in carsInWater variable, for saving in playervault when game is lost in LateUpdate
		carsInWater++;

		AchievementManager.ProgressAchievement("RisingWaterLevels", (float)(carsInWater + (int)numCarsUnderwater) / AchievementCostants.RisingWaterLevels);
		
	}

	/// <summary>
	/// True when at least one testable car is still locked.
	/// </summary>
	public static bool CanTestDriveCar()
	{
		for (int i = 0; i < ksTestableCars.Length; ++i)
		{
			if (!PlayerVault.IsInSet("UnlockedCars", ksTestableCars[i]))
			{
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Weights each locked testable car by 1/unlockPrice, so cheaper cars are picked more often.
	/// For prices 100 and 400 the weights are 0.01 and 0.0025, so the first is picked 80% of the
	/// time. With none locked the sum is 0 and any testable car is picked uniformly.
	/// </summary>
	public static PlayerCar PickRandomTestDriveCar()
	{
		double sum = 0;
		for (int i = 0; i < ksTestableCars.Length; ++i)
		{
			if (!PlayerVault.IsInSet("UnlockedCars", ksTestableCars[i]))
			{
				sum += (1.0/MainMenu.Instance.GetCarPrefab(ksTestableCars[i], true).unlockPrice);
			}
		}

		double rnd = UnityEngine.Random.value * sum;

		if (sum <= 0)
		{
			return MainMenu.Instance.GetCarPrefab(ksTestableCars[UnityEngine.Random.Range(0,ksTestableCars.Length)], true);
		}

		double val = 0;
		for (int i = 0; i < ksTestableCars.Length; ++i)
		{
			if (!PlayerVault.IsInSet("UnlockedCars", ksTestableCars[i]))
			{
				PlayerCar c = MainMenu.Instance.GetCarPrefab(ksTestableCars[i], true);
				val += (1.0/c.unlockPrice);
				if (val >= rnd)
				{
					return c;
				}
			}
		}

		// Reached only if rounding leaves val just below rnd. It falls back to a uniform pick.
		return MainMenu.Instance.GetCarPrefab(ksTestableCars[UnityEngine.Random.Range(0,ksTestableCars.Length)], true);
	}

	/// <summary>
	/// Where and when a finger first touched, used to tell swipes from taps.
	/// </summary>
	struct TouchInfo
	{
		public int touchId;
		public Vector2 startPos;
		public float startTime;

		public TouchInfo(int touchId, Vector2 startPos, float startTime)
		{
			this.touchId = touchId;
			this.startPos = startPos;
			this.startTime = startTime;
		}
	}
}
