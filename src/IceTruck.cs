/*
 * Gives the player car a jump. Space, or on TV the Up arrow and pad Action1/Action3 while the
 * pause menu is hidden, calls DoAction, which sets the car spinning. While spinning, Update checks
 * whether the next lane entry is within reach. When the spin ends without a crash after such a
 * pass, it pays coins and counts jumps toward achievements. It also starts music at game start,
 * winds the music down after a crash and shows a jump tooltip until a jump succeeds.
 */
using UnityEngine;
using PathologicalGames;
using InControl;

[RequireComponent(typeof(PlayerCar))]
public class IceTruck : MonoBehaviour {
	public AudioSource music;
	public AudioSource jumpSound;
	public CoinsEarnedText coinsEarnedText;
	public GameObject Mesh;
	public int jumpEarnAmount = 5;
	public SoundEffectSet jumpEarnSound;
	
	private PlayerCar mPlayerCar;
	private bool mHandledGameStart = false;
	private bool mMusicEnabled = false;
	private bool mWasSpinning = false;
	private bool mCarPassed = false;

	private static float mMusicDieTime = 3f;

	private bool mTooltipShown = false;
	private static readonly string TooltipName = "JumpTooltip";

	// Use this for initialization
	void Awake () {
		mPlayerCar = GetComponent<PlayerCar>();
		// The tooltip appears only while the saved flag is still 0.
		if(PlayerPrefs.GetInt(TooltipName, 0) == 0) {

			if(GamePlatform.IsButtonRemoteTV)
				Tooltip.Instance.tooltip = (TooltipName + "_TV").l();
			else
				Tooltip.Instance.tooltip = TooltipName.l();

			mTooltipShown = true;
		}

		if(MainMenu.hasTestDrive)
			Mesh.SetActive(false);
	}
	
	/// <summary>
	/// Only a successful jump saves the flag; a crash hides the tooltip without saving, so it shows
	/// again next run.
	/// </summary>
	void HideTooltip(bool success = true) {
		if(mTooltipShown) {
			if(success)
				PlayerPrefs.SetInt(TooltipName, 1);
			Tooltip.DestroyTooltip();
			mTooltipShown = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(!mHandledGameStart && mPlayerCar.gameStarted) {
			EnableMusic();
			mHandledGameStart = true;
		}

		if(mMusicEnabled && mPlayerCar.car.HasCrashed) {
			music.volume = 1f;
			
			float target = 0f;
			// Pitch drops by deltaTime/3 per frame and never rises, so from 1 it reaches 0 in
			// about 3 seconds, then the music stops.
			music.pitch = Mathf.Min(Mathf.Max(target, music.pitch - Time.deltaTime/mMusicDieTime), music.pitch);
			if(music.pitch < Mathf.Epsilon)
				DisableMusic();
		}

		if(MainMenu.CrateAnimStarted){
			Mesh.SetActive(true);

		}

		if(mPlayerCar.car.spinning && !mCarPassed) {
			Car playerCar = mPlayerCar.car;
			Lane lane = playerCar.Autobahn.GetLane(playerCar.Lane);
			if(lane != null) {
				// pos is the player's rear. The entry counts as passed when the point one car
				// length past the player's front is beyond that entry's rear, e.g. length 4 at 100
				// reaches 104, past a rear at 103.
				float pos = playerCar.BahnPosition - playerCar.length*0.5f;
				Lane.CarEntry entry = lane.GetNext(pos);
				if(entry != null) {
					if(pos + playerCar.length*1.5f > entry.Position - entry.Length*0.5f) {
						mCarPassed = true;
					}
				}
			}
		}
			
		// The jump is settled when spinning stops or GetSpinningPos exceeds 180; mWasSpinning
		// makes the payout happen once per jump.
		if(!mPlayerCar.car.spinning || mPlayerCar.car.GetSpinningPos() > 180.0f) {
			if(mWasSpinning) {
				if(!mPlayerCar.car.HasCrashed && mCarPassed) {
					int amount = jumpEarnAmount * mPlayerCar.CoinsFact;
					mPlayerCar.coinsCollected += amount;
					
					SoundEffect sound =  jumpEarnSound.SpawnSoundEffect(transform.position);
					if(sound != null)
						sound.GetComponent<AudioSource>().dopplerLevel = 0f;

					CoinsEarnedText coinsText = PoolManager.Pools["Text"].Spawn(coinsEarnedText.transform).GetComponent<CoinsEarnedText>();
					coinsText.Init(amount, mPlayerCar.car.meshTransform, new Vector3(0.0f, 5f, 0.0f));

					// The jump count lives only in this component and restarts at 0 with each new
					// instance.
					mCarJumps ++;
					if(mCarJumps >= AchievementCostants.JollyJumper1) {
						AchievementManager.UnlockAchievement("JollyJumper1");
					}
					if(mCarJumps >= AchievementCostants.JollyJumper2) {
						AchievementManager.UnlockAchievement("JollyJumper2");
					}
					if(mCarJumps >= AchievementCostants.JollyJumper3) {
						AchievementManager.UnlockAchievement("JollyJumper3");
					}
				}
				
				mWasSpinning = false;
			}
		}
		
		// Space jumps on every platform, the arrow key and pad buttons only on TV platforms; none
		// of them while the pause menu is visible.
		if((Input.GetKeyDown(KeyCode.Space) || (Input.GetKeyDown(KeyCode.UpArrow) || InputManager.ActiveDevice.GetControl(InputControlType.Action1).WasPressed || InputManager.ActiveDevice.GetControl(InputControlType.Action3).WasPressed) && GamePlatform.IsTV) && !PauseMenu.Instance.mVisible) {
			OnSwipeUp();
		}

		// The action becomes available again whenever the car isn't spinning.
		if(!mPlayerCar.car.spinning)
			mPlayerCar.hasAction = true;
	}
	
	void OnCrashed() {
		HideTooltip(false);
	}
	
	void OnSwipeUp() {
		DoAction();
	}
	
	int mCarJumps = 0;

	void DoAction() {
		// No jump while already spinning, off the road or crashed.
		if(mPlayerCar.car.spinning || mPlayerCar.car.Autobahn == null || mPlayerCar.car.HasCrashed)
			return;

		mPlayerCar.hasAction = false;
		
		mPlayerCar.car.spinning = true;
		mWasSpinning = true;
		// Each jump must detect its own pass before it pays.
		mCarPassed = false;
		
		jumpSound.Play();
		
		HideTooltip();
	}

	public void EnableMusic() {
		// Does nothing if already playing or after a crash.
		if(mMusicEnabled || mPlayerCar.car.HasCrashed)
			return;
		
		mMusicEnabled = true;
		music.pitch = 1f;
		music.Play();
	}
	
	
	public void DisableMusic() {
		if(!mMusicEnabled)
			return;
		
		mMusicEnabled = false;
		music.Stop();
	}
}
