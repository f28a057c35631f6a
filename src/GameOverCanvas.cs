/*
 * Drives the game-over screen. It shows queued achievement panels one at a time, then brings up
 * the bottom panel with the coin count and buttons. OnEnable starts the queue. Tap either speeds
 * up the current panel's animation or plays its hide animation, and OnAchievementPanelHidden waits
 * a frame before moving the queue on. The private handlers raise C# events, and GameOverMenu
 * subscribes to them. A thumbnail texture can be cropped to 16:9 and shown in its own panel.
 */
using System.Collections.Generic;
using System.Collections;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GameOverCanvas : MonoBehaviour
{
	public delegate void AnimationEvent();
	public delegate void AnimationEventBool(bool hasElementsInQueue);

	/// <summary>
	/// Index of the next queued entry. The entry currently shown is at mNextAchievement - 1.
	/// </summary>
	private int mNextAchievement;
	/// <summary>
	/// True while a show or hide animation plays. Tap uses it to choose between fast-forwarding and
	/// hiding.
	/// </summary>
	private bool mAchievementAnimationInProgress;
	private bool mAchievementShowing;

	public GameObject blackOutFinal;
	public GameObject panelBottom;
	public GameObject tapToContinue;
	public AchievementPanel achievementPanel;
	public CanvasGroup contentPanel;
	public GameInfoPanel gameInfoPanel;
	public RectTransform kamcordPanel;
	public Image kamcordImage;
	public RectTransform spacingPanel;

	public AudioSource stampSound;
	public AudioSource coinSound;
	public Image meButton;
	public Sprite meDefaultSprite;
	public Sprite meKamcordSprite;
	public Text CoinsEarned;
	private long coins;
	private Texture2D mKamcordTexture;
	private List<string> mQueuedAchievements = new List<string>();

	public GameObject TVOfferTryCar;

	public event AnimationEventBool OnShown;
	public event AnimationEvent OnHidden;
	public event AnimationEvent OnBackBtnClick;
	public event AnimationEvent OnPlayBtnClick;
	public event AnimationEvent OnMeBtnClick;
	public event AnimationEvent OnKamcordPlayBtnClick;

	private void Awake()
	{
		tapToContinue.GetComponent<LocalizedText>().addTVSuffix = true;
		achievementPanel.gameObject.SetActive(false);
		tapToContinue.SetActive(false);
		contentPanel.gameObject.SetActive(false);
		// isKamcordEnabled is false here, so the default sprite stays and the spacing panel shows.
		// UpdateKamcordTexture can still activate kamcordPanel later.
		bool isKamcordEnabled = false;
		meButton.sprite = meDefaultSprite;
		isKamcordEnabled = false;
		kamcordPanel.gameObject.SetActive(false);
		spacingPanel.gameObject.SetActive(!isKamcordEnabled);

		if (isKamcordEnabled)
		{
			meButton.sprite = meKamcordSprite;
		}

		foreach (AudioSource audioSource in GetComponentsInChildren<AudioSource>())
		{
			// When sound is on, these sources ignore the listener's volume and pause state, so
			// they still play while the listener is paused.
			if (!GameSettings.Muted)
			{
				audioSource.ignoreListenerVolume = true;
				audioSource.ignoreListenerPause = true;
			}
			audioSource.playOnAwake = false;
		}
	}

	private void MoveNextInQueue()
	{
		if (mNextAchievement < mQueuedAchievements.Count)
		{
			achievementPanel.SetAchievement(mQueuedAchievements[mNextAchievement]);
			achievementPanel.gameObject.SetActive(true);
			mAchievementAnimationInProgress = true;
			mAchievementShowing = true;
			++mNextAchievement;
		}
		else if (!contentPanel.gameObject.activeSelf)
		{
			panelBottom.GetComponent<Animator>().enabled = true;
			// Toggling the panel off and on restarts its Animator from the default state.
			panelBottom.SetActive(false);
			panelBottom.SetActive(true);
			contentPanel.gameObject.SetActive(true);
			if (kamcordPanel.gameObject.activeSelf)
			{
				// Shrinks the layout when a thumbnail panel is shown.
				GetComponent<Animator>().Play("PanelReduce");
			}
			EventSystem.current.SetSelectedGameObject(GameOverMenu.Instance.firstSelectedButton);
		}
	}

	private void OnEnable()
	{
		MoveNextInQueue();
		// Needs PlayerCar.active to be set before the canvas is enabled.
		coins = (long)PlayerCar.active.coinsCollected + PlayerCar.active.coinsEarnedInGame;
		UpdateKamcordTexture();
	}

	private void OnShownAnimationCompleted()
	{
		if (OnShown != null)
		{
			// Reports whether any achievement was queued at all, not whether any remain.
			OnShown(mQueuedAchievements.Count != 0);
		}
	}

	private void Disable()
	{
		if (OnHidden != null)
		{
			OnHidden();
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	private void PlayStampSound()
	{
		stampSound.Play();
	}

	private void PlayCoinSound()
	{
		// For a normal achievement, the coin amount is parsed from the panel's label. int.Parse
		// throws if that text is not a plain integer. A "_Reward" entry adds coins only when the
		// TV reward type is coins.
		if (mQueuedAchievements[mNextAchievement - 1] != "_Reward")
		{
			coinSound.Play();
			coins += int.Parse(achievementPanel.coinsLabel.text);
		}
		else if (TVPanel.type == RewardConstants.RewardType.Coins)
		{
			coinSound.Play();
			coins += TVPanel.reward;
		}
	}

	private void OnAchievementPanelShown()
	{
		mAchievementAnimationInProgress = false;
		tapToContinue.SetActive(true);
		achievementPanel.GetComponent<Animator>().speed = 1f;
	}

	private IEnumerator OnAchievementPanelHidden()
	{
		mAchievementAnimationInProgress = false;
		mAchievementShowing = false;
		achievementPanel.GetComponent<Animator>().speed = 1f;
		achievementPanel.gameObject.SetActive(false);
		yield return null;
		MoveNextInQueue();
	}

	private void Update()
	{
		// Back is Escape, a release of the controller's Action2, or a Pause press not already
		// marked as handled.
		if (Input.GetKeyUp(KeyCode.Escape)
			|| InputManager.ActiveControllerDevice.Action2.WasReleased
			|| (InputManager.ActiveDevice.GetControl(InputControlType.Pause).WasPressed
				&& !GameScene.BackKeyHandled))
		{
			GameScene.BackKeyHandled = true;
			if (mAchievementShowing)
			{
				Tap();
			}
			else if (OnBackBtnClick != null)
			{
				OnBackBtnClick();
			}
		}
		CoinsEarned.text = coins.ToString();
		if (InputManager.ActiveDevice.GetControl(InputControlType.Action1).WasReleased
			|| InputManager.ActiveDevice.GetControl(InputControlType.Action3).WasReleased
			|| Input.GetKeyDown(KeyCode.UpArrow)
			|| Input.GetKeyDown(KeyCode.DownArrow)
			|| Input.GetKeyDown(KeyCode.LeftArrow)
			|| Input.GetKeyDown(KeyCode.RightArrow))
		{
			// On TV, confirm or arrow input advances the achievement one frame later.
			if (GamePlatform.IsTV && mAchievementShowing)
			{
				StartCoroutine(WaitAndTap());
			}
		}
	}

	private IEnumerator WaitAndTap()
	{
		yield return null;
		Tap();
	}

	public void Close()
	{
		GetComponent<Animator>().Play("PanelHide");
	}

	public void Tap()
	{
		tapToContinue.SetActive(false);
		if (mAchievementShowing)
		{
			// A tap during an animation plays it at 100x speed. A tap after the panel is fully
			// shown starts the hide.
			if (mAchievementAnimationInProgress)
			{
				achievementPanel.GetComponent<Animator>().speed = 100f;
			}
			else
			{
				achievementPanel.GetComponent<Animator>().speed = 1f;
				achievementPanel.GetComponent<Animator>().Play("AchievementHide");
				mAchievementAnimationInProgress = true;
				// When the last achievement is being hidden, the content panel comes up at once.
				// The later call from OnAchievementPanelHidden then finds it already active and
				// does nothing.
				if (mNextAchievement == mQueuedAchievements.Count)
				{
					MoveNextInQueue();
				}
			}
		}
	}

	public void BackBtnClick()
	{
		if (OnBackBtnClick != null)
		{
			OnBackBtnClick();
		}
	}

	public void MeBtnClick()
	{
		if (OnMeBtnClick != null)
		{
			OnMeBtnClick();
		}
	}

	public void PlayBtnClick()
	{
		// If a pre-game reward offer is due and a "car" rewarded video is available, the try-car
		// offer is shown instead of starting the next game.
		bool flag = RewardConstants.CheckForPreGameRewardOffer();
		if (flag && GameScene.IsRewardedVideoAvailable("car"))
		{
			TVPanelDriveCar.shownFromGameOverScreen = true;
			TVOfferTryCar.SetActive(true);
			RewardConstants.PreGameRewardOfferShown();
			AnalyticsProvider.CustomEvent("reward.offered", "location", "pregame", "type", "car");
		}
		else
		{
		    GameOverMenu.Instance.StartNewGame();
        }
    }

	public void KamcordPlayBtnBlick()
	{
		if (OnKamcordPlayBtnClick != null)
		{
			OnKamcordPlayBtnClick();
		}
	}

	public void QueueAchievement(string name)
	{
		if (name == "_Reward")
		{
			// "_Reward" goes to the front of the queue, so it is shown before the achievements
			// queued with it.
			mQueuedAchievements.Insert(0, name);
		}
		else
		{
			mQueuedAchievements.Add(name);
		}
	}

	public bool AchievementsQueued
	{
		get { return mQueuedAchievements.Count > 0; }
	}

	public void SetKamcordTexture(Texture2D texture)
	{
		if (texture != null)
		{
			mKamcordTexture = texture;
			if (gameObject.activeInHierarchy)
			{
				UpdateKamcordTexture();
			}
		}
	}

	private void UpdateKamcordTexture()
	{
		Texture2D texture = mKamcordTexture;
		if (texture == null
			|| (kamcordImage.sprite != null
				&& kamcordImage.sprite.texture == texture))
		{
			return;
		}
		int height = texture.height;
		// Takes the widest 16:9 band centered vertically. A 1280x1024 texture gives cropHeight 720
		// and a y offset of (1024 - 720) >> 1 = 152, because subtraction binds tighter than the
		// shift. For a 1280x600 texture, cropHeight is clamped to 600 with offset 0. cropHeight is
		// zero only for a zero-width texture.
		int cropHeight = Mathf.RoundToInt((float)texture.width / 16f * 9f);
		if (cropHeight != 0)
		{
			if (cropHeight > height)
			{
				cropHeight = height;
			}
			kamcordPanel.gameObject.SetActive(true);
			kamcordImage.sprite = Sprite.Create(texture, new Rect(0f, height - cropHeight >> 1, texture.width, cropHeight), new Vector2(0.5f, 0.5f));
			kamcordImage.color = Color.white;
			// Flips the image vertically.
			kamcordImage.rectTransform.localScale = new Vector3(1f, -1f, 1f);
		}
	}
}
