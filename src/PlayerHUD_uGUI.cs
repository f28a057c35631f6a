/*
 * Runs the uGUI in-game HUD for the active player car. On each frame it fades the whole canvas
 * group out when no started game has a car. Otherwise it picks which of the dynamite and action
 * buttons to show and toggles the pause and ice-truck sound buttons. It also refreshes the score
 * labels the same way as the NGUI panel, caching the last values. The click handlers act on
 * PlayerCar.active through SendMessage or open the pause menu, and the static Instance points at
 * the most recently awakened HUD.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerHUD_uGUI : MonoBehaviour {

    public GameObject actionButton;
    public GameObject dynamiteButton;
    public GameObject playerHUD;
    public GameObject SoundIceButton;
    public GameObject pauseButton;
    public CanvasGroup playerHUDCanvasGroup;

    static PlayerHUD_uGUI msInstance;

    bool mIceTruck = false;
    /// <summary>
    /// False until the IceTruck lookup has run for the current car. It is reset whenever the car
    /// changes, so GetComponent runs once per car rather than on every frame.
    /// </summary>
    bool mIceTruckCheck = false;

    // The player car that we're currently showing HUD for
    PlayerCar mPlayerCar = null;
    Pickup mPlayerCarPickup = null;

    public GameObject playerHUDInGame;

    public Text multiplicatorLabel;
    public Text coinsLabel;
    public Text dynamiteLabel;
    public Text scoreLabel;

    long mLastScore = -1;
    long mLastCoins = -1;
    long mLastMultiplicator = -1;
    long mLastDynamite = -1;

    static readonly string damageFormatString = "{0:#,0}";
    static readonly string multiplicatorFormatString = "{0:0.00}";

    public static PlayerHUD_uGUI Instance
    {
        get
        {
            return msInstance;
        }
    }

    void Awake ()
    {
        msInstance = this;
    }

    void OnDestroy ()
    {
        // Only the registered instance clears the static. If an older HUD is destroyed after a
        // newer one has awoken, Instance keeps pointing at the newer one.
        if (msInstance == this)
        {
            msInstance = null;
        }
    }
    
    void Start () {
    }
	
	// Update is called once per frame
	void Update ()
    {
        PlayerCar playerCar = PlayerCar.active;

        // no active car: don't show this display
        if (playerCar == null || !playerCar.gameStarted)
        {
            // Alpha 0 together with interactable false hides the HUD and blocks its buttons, while
            // the GameObjects stay active.
            playerHUDCanvasGroup.alpha = 0;
            playerHUDCanvasGroup.interactable = false;
            return;
        }
        else
        {
            // compare to the last player car we remembered
            if (playerCar != mPlayerCar)
            {
                // remember our new player car and pickup component
                mPlayerCar = playerCar;
                // Cached per car so GetComponent is not called on every frame; it is null when the
                // car has no Pickup.
                mPlayerCarPickup = playerCar.GetComponent<Pickup>();
                mIceTruckCheck = false;
            }

           playerHUDCanvasGroup.alpha = 1;
           playerHUDCanvasGroup.interactable = true;
        }
        bool actionAvailable = false;
        bool dynamiteButtonActive = false;
        // Dynamite shows in two cases: a crashed car while the vault holds dynamite, or an
        // uncrashed car on an Autobahn that has a Pickup. The action button is only the else
        // branch, so the two buttons are never shown together.
        if ((mPlayerCar.car.HasCrashed && PlayerVault.GetLong("Dynamite") > 0) || (mPlayerCarPickup != null && mPlayerCar.car.Autobahn != null && !mPlayerCar.car.HasCrashed))
        {
            dynamiteButtonActive = true;
        }
        else if (mPlayerCar.car.Autobahn != null && mPlayerCar.hasAction && !mPlayerCar.car.HasCrashed)
        {
            actionAvailable = true;
        }
        // On TV platforms the action button, the pause button and the ice sound button are all
        // hidden. Nothing here ever reactivates the pause button.
        actionButton.SetActive(actionAvailable && !GamePlatform.IsTV);
        dynamiteButton.SetActive(dynamiteButtonActive);

        if (GamePlatform.IsTV)
            pauseButton.SetActive(false);

        if (!mIceTruckCheck)
        {
           mIceTruck = playerCar.GetComponent<IceTruck>() != null;
           mIceTruckCheck = true;
        }
        // The ice sound button also needs a started game in MainMenu, a track position above zero,
        // unmuted sound and an uncrashed car.
        if (playerCar != null && MainMenu.Instance.GameStarted && playerCar.car.BahnPosition > 0 && !GameSettings.Muted && !playerCar.car.HasCrashed && mIceTruck && !GamePlatform.IsTV)
        {
            SoundIceButton.SetActive(true);
        }
        else
        {
            SoundIceButton.SetActive(false);
        }

        // no active car: don't show this display
        if (playerCar == null || !playerCar.gameStarted)
        {
            playerHUDInGame.SetActive(false);
            return;
        }

        // must have a position to show the player
        Car car = playerCar.car;
        float pos = Mathf.Floor(car.ScoredBahnPosition);

        if (pos <= 0)
        {
            playerHUDInGame.SetActive(false);
        }
        else
        {
            playerHUDInGame.SetActive(true);

            // Update the player's HUD info
            long damage = (long)playerCar.damageCaused;
            // This uses the same hundredths comparison as the NGUI panel: going from 1.234 to
            // 1.236 keeps 123 and skips the refresh.
            long multiplicator = (long)(playerCar.DamageMultiplicator * 100);
            long dynamite = PlayerVault.GetLong(Tags.Dynamite);
            long coins = (long)playerCar.coinsCollected;

            // only force a refresh if we've changed any value
            if (damage == mLastScore && multiplicator == mLastMultiplicator && dynamite == mLastDynamite && coins == mLastCoins)
            {
                return;
            }

            mLastScore = damage;
            mLastMultiplicator = multiplicator;
            mLastDynamite = dynamite;
            mLastCoins = coins;

            string multiplicatorText = string.Empty;
            string scoreText;
            string coinsText;
            string dynamiteText;

            coinsText = coins.ToString();
            dynamiteText = dynamite.ToString();
            scoreText = string.Format(damageFormatString, damage);
            multiplicatorText = string.Format(multiplicatorFormatString, playerCar.DamageMultiplicator);

            multiplicatorLabel.text = multiplicatorText;
            coinsLabel.text = coinsText;
            dynamiteLabel.text = dynamiteText;
            scoreLabel.text = scoreText;
        }
    }

    public void OnPauseButtonClicked()
    {
        PlayerCar playerCar = PlayerCar.active;

        if (playerCar == null || !playerCar.gameStarted)
        {
            // The pause menu only opens while a started game has an active car.
            return;
        }

        PauseMenu.Instance.Show();
    }

    public void OnActionButtonClicked()
    {
        if (!PlayerCar.active.hasAction)
        {
            return;
        }

        // Only allow one action at this time
        PlayerCar.active.hasAction = false;
        // hasAction is cleared before sending, so repeat clicks do nothing until something sets it
        // again. DontRequireReceiver avoids an error if no component handles DoAction.
        PlayerCar.active.SendMessage("DoAction", SendMessageOptions.DontRequireReceiver);
    }

    public void OnDynamiteButtonClicked()
    {
        // A crashed car gets ExplodeTNT, matching the vault-dynamite case that shows the button;
        // an uncrashed car gets Explode, matching the Pickup case. The dynamite count is not
        // changed here.
        if (PlayerCar.active.car.HasCrashed == true)
        {
            PlayerCar.active.SendMessage("ExplodeTNT", SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            PlayerCar.active.SendMessage("Explode", SendMessageOptions.DontRequireReceiver);
        }
    }
}
