/*
 * Shows a pause canvas and holds time still through the required TimeLock, disabling the player
 * HUD's input while it is up. Show takes effect at once, but Hide only starts the canvas close,
 * and the canvas's OnHidden event calls HideComplete to finish. Each button handler sets
 * exitOnClose before calling Hide. That flag decides whether closing resumes play, or hands over
 * to GameOverMenu and leaves the blacked-out canvas active. When the system pauses the app during
 * a running game, OnApplicationPause opens the menu.
 */
using UnityEngine;

[RequireComponent(typeof(TimeLock))]
public class PauseMenu : MonoBehaviour 
{
    public static PauseMenu Instance;

    public PauseCanvas canvas;
    public bool pausedBySystem = false;
	public GameObject FirstSelectedGO;

    public bool mVisible;
    bool mHiding;

    bool exitOnClose = false;

    TimeLock mTimeLock;


    void Awake() 
    {
        Instance = this;
        mTimeLock = GetComponent<TimeLock>();
        // The canvas starts inactive so that only Show makes it appear.
        canvas.gameObject.SetActive(false);

        canvas.OnShown += FadeInComplete;
        canvas.OnHidden += HideComplete;
        canvas.OnBackBtnClick += delegate {
            exitOnClose = true;
            Hide();
        };
        
        canvas.OnRestartBtnClick += delegate {
            MainMenu.StartQueued = true;
            exitOnClose = true;
            Hide();
        };

        canvas.OnResumeBtnClick += delegate {
            exitOnClose = false;
            Hide();
        };
    }

    void FadeInComplete(){
        GameScene.CacheInterstitial();
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(FirstSelectedGO);
    }

    void HideComplete()
    {
        DoClose();
        mHiding = false;
        mVisible = false;
        PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.interactable = true;
        PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.blocksRaycasts = true;
        if (!exitOnClose)
        {
            canvas.gameObject.SetActive(false);
        }
    }

    public void Show() 
    {
        // This keeps the pause menu from opening twice or on top of the game-over menu.
        if(mVisible || GameOverMenu.Instance.visible) {
            return;
        }
        DoShow();
        PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.interactable = false;
        PlayerHUD_uGUI.Instance.playerHUDCanvasGroup.blocksRaycasts = false;
        canvas.gameObject.SetActive(true);
        mVisible = true;
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(FirstSelectedGO);

        AnalyticsProvider.CustomEvent("menu.pause");
    }


    public void Hide()
    {
        // mHiding ignores further close requests while the canvas close is still running.
        if(!mVisible || mHiding)
        {
            return;
        }
        if(exitOnClose)
        {
            // The blackout stays on screen because HideComplete leaves the canvas active on exit
            // paths.
            canvas.blackOutFinal.SetActive(true);
        }
        mHiding = true;
        canvas.Close();
    }

    // The system pausing the application pauses a run that has started and isn't over.
    void OnApplicationPause(bool paused)
    {
        PlayerCar player = PlayerCar.active;
        if (paused && !mVisible && player != null && player.gameStarted && !player.GameOver)
        {
            pausedBySystem = true;
            Show();
        }
    }

    void DoShow()
    {
        ScreenLock.AllowSleep();
        mTimeLock.Lock();
    }

    void DoClose()
    {
        // On exit, time stays locked and pausedBySystem is not cleared; GameOverMenu's close takes
        // over from here.
        if(exitOnClose)
        {
            GameOverMenu.Instance.DoClose();
            return;
        }
        mTimeLock.Unlock();
		ScreenLock.StayAwake();
		pausedBySystem = false;
    }
    

}
