/*
 * Runs the game-over flow around GameOverCanvas. Show locks time, turns off HUD input and
 * activates the canvas one frame later. Hide plays the canvas's hide animation. When the canvas
 * reports it is hidden, DoClose blanks the camera, queues an ad unless a new game is queued, and
 * restarts the scene. StartNewGame sets MainMenu.StartQueued before hiding, which is how DoClose
 * skips the ad. A thumbnail file can be loaded asynchronously into the canvas.
 */
using InControl;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TimeLock))]
public class GameOverMenu : MonoBehaviour
{
	public static readonly float kMinTimeBeforeAllowingSleep = 10f;
	private static GameOverMenu msInstance;
	public GameOverCanvas canvas;
	public Texture2D kamcordPlayButtonTexture;
	public GameObject firstSelectedButton;
	public bool dontAskForReview = false;
	private bool mVisible;
	private bool mHiding;
	private TimeLock mTimeLock;
	private float status;
	private float lastTime;
	private bool fadingOut;
	private bool handledFadeIn;
	private float fadeInTime = 0.5f;
	private float visibleFor;
	private bool hasAllowedSleep;

	public static GameOverMenu Instance
	{
		get { return msInstance; }
	}

	public bool visible
	{
		get { return mVisible; }
	}

	private void Awake()
	{
		msInstance = this;
		dontAskForReview = false;
		mTimeLock = GetComponent<TimeLock>();
		canvas.gameObject.SetActive(false);
		canvas.OnShown += FadeInComplete;
		// Because OnHidden has a subscriber, the canvas raises this event instead of deactivating
		// itself.
		canvas.OnHidden += HideComplete;
		canvas.OnBackBtnClick += delegate
		{
			Hide();
		};
		canvas.OnPlayBtnClick += delegate
		{
			StartNewGame();
		};
		// With this flag false, the Me button always opens the achievements screen.
		bool isKamcordEnabled = false;
		canvas.OnMeBtnClick += delegate
		{
			if (isKamcordEnabled)
			{
			}
			else
			{
				MainMenu.Instance.OnAchievementPressed();
			}
		};
	}

	public void StartNewGame(bool start=true)
	{
		MainMenu.StartQueued = start;
		Hide();
	}

	private void OnDestroy()
	{
	}

	public void VideoThumbnailReadyAtFilePath(string filepath)
	{
		if (File.Exists(filepath))
		{
			SetThumbnailTextureToFilepath(filepath);
		}
	}

	private IEnumerator WaitForLoadToFinishAndThenSetThumbnail(WWW loader)
	{
		// Yielding the WWW object suspends the coroutine until the load finishes.
		yield return loader;
		if (loader.error == null)
		{
			canvas.SetKamcordTexture(loader.texture);
		}
	}

	private void SetThumbnailTextureToFilepath(string filepath)
	{
		WWW loader = new WWW("file://" + filepath);
		StartCoroutine(WaitForLoadToFinishAndThenSetThumbnail(loader));
	}

	private void Start()
	{
		lastTime = Time.realtimeSinceStartup;
	}

	private void FadeInComplete(bool hasElementsInQueue)
	{
		// A review is requested only when no achievements were queued and dontAskForReview is not
		// set.
		if (!hasElementsInQueue && !dontAskForReview)
		{
			GameScene.AskForReview();
		}
	}

	private void HideComplete()
	{
		DoClose();
		mHiding = false;
		mVisible = false;
		PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.interactable = true;
		PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.blocksRaycasts = true;
	}

	public void DoClose()
	{
		GameCamera.mainCamera.backgroundColor = Color.black;
		GameCamera.mainCamera.clearFlags = CameraClearFlags.SolidColor;
		GameCamera.mainCamera.cullingMask = 0;
		if (!MainMenu.StartQueued)
		{
			GameScene.MayShowInterstitial = true;
			MainMenu.AdQueued = true;
		}
		GameScene.Restart();
	}

	private void DoShow()
	{
		mTimeLock.Lock();
	}

	private IEnumerator DoSetActive()
	{
		// Activation waits one frame after time is locked in DoShow.
		yield return null;
		canvas.gameObject.SetActive(true);
		ScreenLock.AllowSleep();
	}

	public void Show()
	{
		if (!mVisible)
		{
			DoShow();
			StartCoroutine(DoSetActive());
			mVisible = true;
			PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.interactable = false;
			PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.blocksRaycasts = false;
			AnalyticsProvider.CustomEvent("menu.gameover");
		}
	}

	public void Hide()
	{
		// Ignored while hidden or already hiding. Both flags are cleared only in HideComplete,
		// after the hide animation ends.
		if (mVisible && !mHiding)
		{
			canvas.blackOutFinal.SetActive(true);
			mHiding = true;
			canvas.Close();
		}
	}
}
