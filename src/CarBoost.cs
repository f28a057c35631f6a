using UnityEngine;
using InControl;

[RequireComponent(typeof(PlayerCar))]
public class CarBoost : MonoBehaviour
{
	/// <summary>
	/// Used both as the PlayerPrefs key that remembers the tooltip was used and as the localization
	/// key.
	/// </summary>
	private static readonly string TooltipName = "BoostTooltip";

	public GameObject nitroTrail;
	public ParticleSystem nitroSmoke;
	public AudioSource nitroAudio;

	public Explosion crashExplosion;

	private Car mCar;
	private PlayerCar mPlayerCar;

	private bool mNitroEffectActive;

	private bool mNitroActive;
	private float mNitroMaxSpeedTime;
	
	private Vector3 mNitroTrailStartPos;
	private Quaternion mNitroTrailStartRot;

	private bool mTooltipShown;

	private float mNitroEffectMinSpeed = 5f;
	private float mNitroAcceleration = 250f;
	private float mNitroDecceleration = 150f;
	private float mNitroMaxSpeed = 250f;
	/// <summary>
	/// Seconds the car may stay at the capped speed before decelerating; the timer only runs while
	/// above the cap.
	/// </summary>
	private float mNitroMaxSpeedDuration = 0.1f;
	
	public void Awake()
	{
		mCar = GetComponent<Car>();
		mPlayerCar = GetComponent<PlayerCar>();

		if(nitroTrail != null)
		{
			// Turn off nitro trail
			nitroTrail.SetActive(false);

			// Save our starting position and rotation
			mNitroTrailStartPos = nitroTrail.transform.localPosition;
			mNitroTrailStartRot = nitroTrail.transform.localRotation;
		}

		// Show a tooltip on how to use nitro
		if (PlayerPrefs.GetInt(TooltipName, 0) == 0)
        {
            if (GamePlatform.IsButtonRemoteTV) 
            {
				// TV remotes get their own tooltip text, keyed by the "_TV" suffix.
				Tooltip.Instance.tooltip = (TooltipName + "_TV").l();
            }
            else 
            {
				Tooltip.Instance.tooltip = TooltipName.l();
            }

            // Only a shown tooltip gets destroyed or marked as done later.
            mTooltipShown = true;
        }
	}

	private void HideTooltip(bool success = true)
    {
        if (mTooltipShown)
        {
            if (success)
            {
                // Only a real boost marks the tooltip as learned; a crash hides it without saving,
                // so it returns next session.
                PlayerPrefs.SetInt(TooltipName, 1);
            }

            Tooltip.DestroyTooltip();
            mTooltipShown = false;
        }
    }

	private void Update()
	{
		if(mNitroActive)
		{
			// Check if we are still accelerating
			if(mNitroMaxSpeedTime < mNitroMaxSpeedDuration)
			{
				// Accelerate...
				mCar.speed += mNitroAcceleration * Time.deltaTime;

				// Ensure we don't exceed the max speed
				if(mCar.speed > mNitroMaxSpeed)
				{
					// Time only counts while the cap is hit, so a boost that never reaches 250
					// keeps accelerating until that happens.
					mNitroMaxSpeedTime += Time.deltaTime;

					// Cap out our speed and detach the fire
					mCar.speed = mNitroMaxSpeed;
					// Detaching leaves the fire trail behind in world space once top speed is
					// reached.
					nitroTrail.transform.parent = null;
				}
			}
			else
			{
				// Decellerate...
				mCar.speed -= mNitroDecceleration * Time.deltaTime;

				// Check if we have come back down to the original speed
				if(mCar.speed < mPlayerCar.ControlledSpeed)
				{
					// Switch back to controlled speed
					mCar.speed = mPlayerCar.ControlledSpeed;
					// Speed control is handed back only once the speed falls to the controlled
					// speed, so the boost never ends with a sudden drop.
					mPlayerCar.EnableSpeedControl();
					mNitroActive = false;
					
					// Mark that we have done a boost
					mPlayerCar.hasAction = true;

					// If we don't have a crash, stop the particle effect and handle achievement
					if (!mCar.HasCrashed)
					{
						nitroSmoke.Stop();
						// Reached only when a boost finishes without a crash.
						AchievementManager.UnlockAchievement("BoostPro");
					}
				}
			}
		}

		// Runs every frame after a crash, so the trail stays detached even if it had been
		// reattached.
		if(mCar.HasCrashed)
		{
			// Detach nitro trail so it persists to fade out
			nitroTrail.transform.parent = null;
		}

		// Stop the nitro effect when its not going fast
		if(mNitroEffectActive)
		{
			// Check if its time to stop
			if (GetComponent<Rigidbody>().velocity.sqrMagnitude < mNitroEffectMinSpeed * mNitroEffectMinSpeed)
			{
				nitroSmoke.Stop();
				mNitroEffectActive = false;
			}
		}

		// Space fires on every platform; the other buttons only count on TV platforms, and nothing
		// fires while the pause menu is visible.
		if ((Input.GetKeyDown(KeyCode.Space) ||
            (GamePlatform.IsTV &&
             (InputManager.ActiveDevice.GetControl(InputControlType.Action1).WasPressed ||
             InputManager.ActiveDevice.GetControl(InputControlType.Action3).WasPressed ||
             Input.GetKeyDown (KeyCode.UpArrow)||
             InputManager.ActiveControllerDevice.RightTrigger.WasPressed))) 
             && !PauseMenu.Instance.mVisible)
		{
			FireNitro();
		}
	}
	
	private void DoAction()
	{
		FireNitro();
	}

	private void HandleDoubleTap()
	{
		FireNitro();
	}
	
	private void OnSwipeUp()
	{
		FireNitro();
	}
	
	public void FireNitro()
	{
		// Only the active player car, after the game starts and on a road, can boost.
		if(mPlayerCar == null || mPlayerCar != PlayerCar.active || !mPlayerCar.gameStarted
			|| mPlayerCar.car.Autobahn == null) return;
		// Blocks a second boost while one is running, which would otherwise reset the speed timer.
		if(mCar.HasCrashed || mCar.tankMode || mNitroActive) return;

		CrashCamController.Instance.target = mCar.meshTransform;

		// Enable nitro acceleration
		mNitroActive = true;
		mNitroEffectActive = true;
		
		// Re-attach the nitro trail
		nitroTrail.transform.parent = transform;
		nitroTrail.transform.localPosition = mNitroTrailStartPos;
		nitroTrail.transform.localRotation = mNitroTrailStartRot;
		nitroTrail.SetActive(true);

		// Enable particle effect and audio
		nitroSmoke.Play();
		nitroAudio.Play();
		
		// Reset the amount of time we've gone over the speed limit
		mNitroMaxSpeedTime = 0f;

		// Disable regular speed control
		mPlayerCar.DisableSpeedControl();

		HideTooltip();
	}

	private void OnCrashed()
	{
		HideTooltip(false);

		// Check if a crash explosion exists and nitro is active
		if(crashExplosion == null || !mNitroActive) return;

		// Generate an explosion and center it on the car
		var expl = ((GameObject)Instantiate(crashExplosion.gameObject, transform.position, Quaternion.identity)).GetComponent<Explosion>();
		expl.transform.parent = transform;

		// Check if we're speeding into the opposite lane
		if (mCar.Lane == 0)
			AchievementManager.UnlockAchievement("Unsmart");
	}
}
