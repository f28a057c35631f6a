/*
 * Runs the game's front menu: it spawns the player's chosen car at a spawn point, moves the camera
 * along spline paths between the default view, the car park (Garage) and the store (Shop), and
 * starts a race. Navigation goes through MoveTo, which sets mTransitioning and runs the
 * DoMoveToMode coroutine; that coroutine calls the enter and leaving hooks, flips mMode halfway
 * through the camera move, then calls the entered and left hooks and clears the flag. Update polls
 * the static queues (MoveToQueued, AdQueued, StartQueued), reads back keys and taps on the ground
 * plane, and keeps the menu groups' active state in line with mMode. StartGame saves the car
 * choice, hides the UI and runs DoStartGame, which drives car and camera along start splines,
 * hands the car to the autobahn and deactivates this object. A test drive, read from the
 * PlayerVault key "TestDrive", puts a locked car under a crate whose animation has to play before
 * the race is queued.
 */
using System.Collections;
using System.Collections.Generic;
using Fabric.Crashlytics;
using InControl;
using MoreMountains.NiceVibrations;
using PathologicalGames;
using Soomla.Profile;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// main menu of the game
/// including the road network with cars driving for background animation
/// garage, store
/// car preview
/// game start
public class MainMenu : MonoBehaviour
{

    /// <summary>
    /// When assigned, a copy of this effect is spawned from the "Shuriken" pool at every ground
    /// point the player taps in Update.
    /// </summary>
    public ParticleSystem explosionTest;

    /// <summary>
    /// None is never the menu's own mode; it marks "nothing queued" in mQueuedChange and
    /// MoveToQueued.
    /// </summary>
    public enum MenuMode
    {
        None,
        Default,
        Garage,
        Shop
    }

    private static int kMenuSleepTimeout = -1;

    /// <summary>
    /// Assigned only in StartGame. Once true, Update hides every menu group and returns early, and
    /// later StartGame calls stop after their first few lines.
    /// </summary>
    private bool mGameStarted;
    /// <summary>
    /// A mode to move to once the running transition ends. MoveTo fills it when a Default/Shop move
    /// is routed through Garage, and the back keys fill it in Update; Update passes it to MoveTo
    /// when mTransitioning is false and then resets it to None.
    /// </summary>
    private MenuMode mQueuedChange;
    /// <summary>
    /// Set by MoveTo and cleared by DoMoveToMode. While it is true, MoveTo returns without effect,
    /// queued starts and queued changes wait, and Update leaves the menu groups as they are.
    /// </summary>
    private bool mTransitioning;
    /// <summary>
    /// Fraction of the camera move done, from 0 up to just under 1; with a 2 s path, t = 0.5 s
    /// gives 0.25.
    /// </summary>
    private float mTransitionPos;

    public MenuMode mode
    {
        get { return mMode; }
    }

    public bool GameStarted
    {
        get { return mGameStarted; }
    }

    /// <summary>
    /// The mode that the latest transition left. DoMoveToMode uses it to choose the leaving and
    /// left hooks.
    /// </summary>
    private MenuMode mLastMode = MenuMode.Default;
    /// <summary>
    /// Changed only inside DoMoveToMode, on the first frame at or past half of the camera path.
    /// </summary>
    private MenuMode mMode = MenuMode.Default;

    private PlayerCar playerCar;
        
    /// <summary>
    /// Filled lazily by AwakeParkingSpaces, including inactive children, so GetCarPrefab also works
    /// before Awake has run.
    /// </summary>
    private ParkingSpace[] mParkingSpaces;
    /// <summary>
    /// Space picked in the garage. buyOrStartPressed buys or starts with it, and OnLeavingGarage
    /// swaps the shown car to it when that car is unlocked.
    /// </summary>
    private ParkingSpace mSelectedParkingSpace;
    private StoreItem[] mStoreItems;
    private Animation[] mStoreAnimations;
    private bool mRecordingQueued;
    /// <summary>
    /// Ground-plane distance within which a tap hits the colour buttons or the dynamite button;
    /// Update compares it squared, so 5 becomes 25.
    /// </summary>
    public float buttonHitRadius = 5f;
    /// <summary>
    /// The nearest parking space counts as tapped only within this distance; it is compared
    /// squared, so 8 becomes 64.
    /// </summary>
    public float carHitRadius = 8f;

    /// <summary>
    /// Static so that other objects can ask for a race. Update starts the game only once mode is
    /// Default and no transition runs; until then it stays set. Start also reads it to decide on
    /// sleep, Crashlytics state and interstitials.
    /// </summary>
    public static bool StartQueued;
    /// <summary>
    /// Update shows one interstitial for it, unless a start is queued, and clears it either way.
    /// </summary>
    public static bool AdQueued;

    /// <summary>
    /// Coins taken per stick in BuyDynamite; on a shortfall the missing amount goes to AskToBuy.
    /// </summary>
    public int dynamiteCosts = 50;

    /// <summary>
    /// Set in Awake; OnDestroy clears it only while it still points at this object.
    /// </summary>
    public static MainMenu Instance;
    /// <summary>
    /// Request for a mode change from outside. The next Update passes it to MoveTo and resets it to
    /// None even if MoveTo ignored it because a transition was running.
    /// </summary>
    public static MenuMode MoveToQueued = MenuMode.None;

    public PlayerCar defaultPlayerCarPrefab;
    public SpawnPos spawnPos;
    public Autobahn autobahn;
    public GameObject carPark;
    public GameObject store;
    public AudioClip cashSound;
    public SplinePath cameraPathStart;
    public SplinePath cameraPathCarPark;
    public SplinePath cameraPathStore;
    public Transform tapToRaceText;
    public Transform carUpBtn;
    public Transform carDownBtn;
    public EasyFontTextMesh bestScoreLabel;
    public Checkbox buyDynamiteButton;
    public GameObject buyDynamiteLabel;
    public GameObject tntCrate;
    public GameObject canvas;

    public GameObject MainMenuGroup;
    public GameObject GarageMenuGroup;
    public GameObject ATVGarageMenuGroup;
    public GameObject GarageMenuItemsGroup;
    public GameObject ShopMenuGroup;
    public GameObject ATVShopMenuGroup;
    public GameObject ShopMenuItemsGroup;
    public GameObject OffersButton;
    public GameObject KamcordButton;
    public GameObject SoundButton;
    public GameObject BuyDynamiteButton;
    public RectTransform DynamiteLabel;
    public GameObject ShopHint;
    public GameObject GoButton;
    public GameObject BuyStartButton;
    public GameObject BuyStartButtonATV;
    public GameObject AchievementBackButton;
    
    /// <summary>
    /// Child 1 of whichever start button fits the platform; it shows the unlock price of a locked
    /// car.
    /// </summary>
    private Text BuyOrGoText;
    /// <summary>
    /// Child 0 of the same button; it is shown instead of the price when the selected car can be
    /// driven.
    /// </summary>
    private GameObject BuyOrGoIcon;

    /// <summary>
    /// Duration of every LeanTween slide of the menu groups.
    /// </summary>
    public float mButtonsAnimTime;

    public Rotating padLock;
    public GameObject TVOfferTryCar;
    public GameObject CrateForTestDrivePrefab;
    /// <summary>
    /// Created by CreateCar during a test drive with its animator disabled; enabling the animator
    /// plays the crate animation.
    /// </summary>
    private Animator CrateForTestDrive;
    /// <summary>
    /// Set by CrateAnimFinished; after that startPressed queues the race directly instead of
    /// playing the crate again.
    /// </summary>
    private bool crateDestroyed = false;
    /// <summary>
    /// Reset in Start and set when CrateAnimFinished begins.
    /// </summary>
    public static bool CrateAnimStarted = false;

    public GameObject UIAchievements;
    /// <summary>
    /// Flipped together with the UIAchievements panel in OnAchievementPressed.
    /// </summary>
    public bool showAchievements = false;

    /// <summary>
    /// Static test-drive state. Start sets it from PlayerVault, CreateCar reads it to add the crate
    /// and pick the crate start path, and StartGame or accepting the warning in PSpacePressed
    /// clears it.
    /// </summary>
    public static bool hasTestDrive = false;

    #region public functions

    /// <summary>
    /// Instance is set first so that other objects can reach the menu from their own Start. Store
    /// items and animations are cached once here; GetComponentsInChildren without an argument
    /// leaves out inactive children.
    /// </summary>
    void Awake()
    {
        Instance = this;
        AwakeParkingSpaces();
        mStoreItems = store.GetComponentsInChildren<StoreItem>();
        mStoreAnimations = store.GetComponentsInChildren<Animation>();
    }

    void AwakeParkingSpaces()
    {
        // Runs only once; GetCarPrefab may call it before Awake.
        if (mParkingSpaces != null) return;
        mParkingSpaces = carPark.GetComponentsInChildren<ParkingSpace>(true);
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// The player is sent to the shop either through a dialog offering "Visit" or, on Apple TV, at
    /// once.
    /// </summary>
    private void AskToBuy(long missingCoins)
    {
        GameScene.LogEvent("AskToBuy");
        if (!GamePlatform.isAppleTV)
        {
            AnalyticsProvider.CustomEvent("menu.asktobuy.offered");
            GameScene.ShowMessageBoxOKCancel("NotEnoughCoins".l(),
                string.Format("YouNeedXMoreCoins".l(), missingCoins),
                "Visit".l(),
                "Cancel".l(),
                delegate(string button)
                {
                    // The callback receives the label of the pressed button, so it is compared
                    // with the same localized string that was passed in.
                    if (button == "Visit".l())
                    {
                        AnalyticsProvider.CustomEvent("menu.asktobuy.accepted");
                        moveToShop();
                    }
                    else
                    {
                        AnalyticsProvider.CustomEvent("menu.asktobuy.denied");
                    }
                }
                );
        }
        else
        {
            ///don't show cancel button on Apple TV
            moveToShop();
        }
    }

    /// <summary>
    /// return the car prefab with matching model name
    /// if allowLocked is false and the car is not unlocked,
    /// the default car is returned
    /// </summary>
    public PlayerCar GetCarPrefab(string modelName, bool allowLocked = false)
    {
        // Walks every parking space and returns the first one whose model matches and which is
        // unlocked or allowed. A locked match with allowLocked false is skipped and the search
        // goes on, so a null name, an unknown name or a locked car all end at
        // defaultPlayerCarPrefab.
        if (modelName != null)
        {
            AwakeParkingSpaces();
            foreach (ParkingSpace ps in mParkingSpaces)
            {
                if (ps.carPrefab.modelName == modelName)
                {
                    if (ps.carPrefab.IsUnlocked || allowLocked)
                    {
                        return ps.carPrefab;
                    }
                }
            }
        }
        return defaultPlayerCarPrefab;
    }


    #endregion

    #region private functions

    void Start()
    {        
		// Sleep is allowed only while the menu waits for input; StartGame later calls
		// ScreenLock.StayAwake.
		if (!MainMenu.StartQueued)
		{
	        ScreenLock.AllowSleep();
		}
        
        CrateAnimStarted = false;
        
        OnEnterMain();

        
        // On key-input platforms the ATV start button is used; in both buttons child 1 holds the
        // price text and child 0 the go icon.
        if (GamePlatform.HasKeyInput)
        {
            BuyOrGoText = BuyStartButtonATV.transform.GetChild(1).GetComponent<Text>();
        }
        else
        {
            BuyOrGoText = BuyStartButton.transform.GetChild(1).GetComponent<Text>();
        }

        if (GamePlatform.HasKeyInput)
        {
            BuyOrGoIcon = BuyStartButtonATV.transform.GetChild(0).gameObject;
        }
        else
        {
            BuyOrGoIcon = BuyStartButton.transform.GetChild(0).gameObject;
        }

        if (!StartQueued)
        {
            Crashlytics.SetKeyValue("gameState", "menu");
        }

        // Interstitials are allowed only when the menu is not about to go straight into a race.
        GameScene.MayShowInterstitial = !StartQueued;

        // The hint label is shown only while the player owns no dynamite.
        buyDynamiteLabel.SetActive(PlayerVault.GetLong("Dynamite") == 0L);

        if (PlayerVault.GetBool("PayingUser"))
        {
            ShopHint.SetActive(false);
        }


        // The key holds a car model name, or "none" or nothing when no test drive is pending.
        string testDrift = PlayerVault.GetString("TestDrive");
        if (testDrift != null && testDrift != "none")
        {
            AdsManager.DenyNextAd();//Denying the next ad cause it shouldn't show an ad every time a TestDrive is claimed
            
            // A queued start is cancelled so the race begins only after the crate animation,
            // through CrateAnimFinished.
            StartQueued = false;
            // allowLocked is true because the test-drive car can be one the player has not bought.
            PlayerCar testDriveCar = GetCarPrefab(testDrift, true);
            // This has to come before CreateCar, which reads it to spawn the crate and pick the
            // crate path.
            hasTestDrive = true;
            CreateCar(testDriveCar);
            
            BuyOrGoIcon.SetActive(true);
            BuyOrGoText.gameObject.SetActive(false);
            
            // The congratulation dialog is shown once, because the flag is deleted right after.
            if (PlayerVault.GetBool("TestDriveAlert"))
            {
                GameScene.ShowMessageBoxOK("Congratulations".l("Offers"), "YouHaveWonATestDrive".l("Offers"), "OK".l());
                PlayerVault.DeleteKey("TestDriveAlert");
            }
        }
        else
        {
            // A saved model that is missing or locked leads GetCarPrefab to return the default
            // car.
            string playercarModel = PlayerVault.GetString("CarModel");
            PlayerCar savedCar = GetCarPrefab(playercarModel);
            CreateCar(savedCar);
            hasTestDrive = false;
        }

        // Stays empty when there is no best score, which leaves the label blank.
        string bestDistanceStr = string.Empty;
        if (GameScene.GameMode == GameMode.Endless)
        {
            long best = PlayerVault.GetLong("Best", 0);
            if (best > 0)
            {
                // Metres below 1000, two decimals of km below 10000, one above; for example 850
                // gives "850m", 1234 gives "1.23km" and 12345 gives "12.3km".
                if (best < 1000)
                    bestDistanceStr = string.Format("{0}m", best);
                else if (best < 10000)
                    bestDistanceStr = string.Format("{0:0.00}km", best/1000d);
                else
                    bestDistanceStr = string.Format("{0:0.0}km", best/1000d);
        
                bestDistanceStr = "Best: " + bestDistanceStr;
            }
        }
        else if (GameScene.GameMode == GameMode.Crash)
        {
            long best = PlayerVault.GetLong("BestCrash", 0);
            
            /**
        	* this is a trick to reset the highest secret score fro players who played when just admiral level
        	* (for people who had a better score as admiral than as secret mode, the tank mode best score
        	* is the secret mode best score - really tiny number of players)
        	* 
        	*/
            if (PlayerVault.GetLong("BestCrashSecret", -1) == -1) {
        		// BestCrashSecret still reads -1 only before this block has run once, since both
        		// branches write it. For example, best 500 with the Tank unlocked moves 500 into
        		// BestCrashSecret and sets BestCrash to 0.
        		if (best > 0 && PlayerVault.IsInSet("UnlockedCars", "Tank")) {
	        		PlayerVault.SetLong("BestCrash", 0);
	        		PlayerVault.SetLong("BestCrashSecret", best);
        		} else {
	        		PlayerVault.SetLong("BestCrashSecret", 0);
        		}
        	}
        	
        	// The label shows the larger of the two crash bests.
        	var bestSecret = PlayerVault.GetLong("BestCrashSecret", 0);
        	if (bestSecret > best)
			{
				best = bestSecret;				
			}
            
            if (best > 0)
            {
                // For example 12345 becomes "$12,345", with the group separator of the current
                // culture.
                bestDistanceStr = string.Format("${0:#,0}", best);
                bestDistanceStr = "Best: " + bestDistanceStr;
            }
        }   
        bestScoreLabel.Text = bestDistanceStr;

        // playerCar here is the field that CreateCar filled above.
        playerCar.PlayStartEngineSound();

        // Fog distances are taken from the Car constants after GameScene.DisableFog has run.
        GameScene.DisableFog();
        RenderSettings.fogStartDistance = Car.FogStart;
        RenderSettings.fogEndDistance = Car.FogEnd;

        canvas.SetActive(true);
        
        // Achievement lists are cleared so that each round starts with none recorded.
        AchievementManager.emptyAchList();
        AchievementManager.unLocksThisRound.Clear();

		if (GameScene.IsKamcordEnabled)
		{
			KamcordButton.SetActive (true);
		}

    }

    /// <summary>
    /// Sends SetChecked false to every parking space's checkbox by message, so each receiver
    /// handles it itself.
    /// </summary>
    void UncheckAllCars()
    {
        foreach (ParkingSpace space in mParkingSpaces)
        {
            space.checkbox.SendMessage("SetChecked", false);
        }
    }

    /// <summary>
    /// Replaces the shown car with a new instance at the spawn point. It restores the colour saved
    /// by StartGame, shows the colour buttons only for cars with a MaterialChanger, and adds spline
    /// components that DoStartGame drives later.
    /// </summary>
    private void CreateCar(PlayerCar prefab)
    {
        if (playerCar != null)
        {
            Destroy(playerCar.gameObject);
            playerCar = null;
        }

        // The tooltip may still point at the destroyed car, so it is cleared.
        if (Tooltip.Instance != null)
        {
            Tooltip.Instance.tooltip = null;
        }

        playerCar = (PlayerCar) Instantiate(prefab, spawnPos.transform.position, spawnPos.transform.rotation);
        playerCar.name = prefab.name;
        playerCar.MakeActive();

        // The crate sits 1.7 units above the spawn point with its animator off until the player
        // starts; the car is lifted 0.22 units.
        if (hasTestDrive)
        {
            CrateForTestDrive = (Animator) Instantiate(CrateForTestDrivePrefab.GetComponent<Animator>(),
                spawnPos.transform.position + new Vector3(0, 1.7f, 0), Quaternion.identity);
            CrateForTestDrive.enabled = false;
            playerCar.transform.Translate(new Vector3(0, 0.22f, 0));
        }

        MaterialChanger mc = playerCar.GetComponentInChildren<MaterialChanger>();
        if (mc != null)
        {
            // StartGame stores this key as "Color_" plus the model name.
            string mat = PlayerPrefs.GetString("Color_" + playerCar.modelName);
            mc.ChangeMaterial(mat);
        }

        bool hasMaterials = (mc != null);
        carUpBtn.gameObject.SetActive(hasMaterials);
        carDownBtn.gameObject.SetActive(hasMaterials);


        // DoStartGame later looks up this SplineController with GetComponent and sets its
        // Duration.
        playerCar.gameObject.AddComponent<SplineInterpolator>();
        SplineController spline = playerCar.gameObject.AddComponent<SplineController>();
        spline.AutoStart = false;
        spline.AutoClose = false;
        spline.HideOnExecute = true; // start animation starts out too quickly to go unseen, unless animation is cheated to start from a fixed distance
        spline.ForceAverageVelocity = true;
        // A test-drive car leaves by the crate start path, any other car by the normal one.
        if (hasTestDrive)
        {
            spline.SetPath(spawnPos.startPathCrate);
        }
        else
        {
            spline.SetPath(spawnPos.startPath);
        }
    }

    /// <summary>
    /// Analytics are logged only when the menu is really shown, not while a race is queued or
    /// already running.
    /// </summary>
    void OnEnterMain()
    {
        if (StartQueued) return;
        if (mGameStarted) return;
        AnalyticsProvider.CustomEvent("menu.main");
        GameScene.LogEvent("MainMenu");
    }

    /// <summary>
    /// Called when a move into the garage begins. On the first visit it selects the space of the
    /// shown car; later it re-marks the stored selection. Either way the start button shows the
    /// icon for an unlocked car or the price for a locked one. During a test drive no space is
    /// marked.
    /// </summary>
    void OnEnterGarage()
    {
        AnalyticsProvider.CustomEvent("menu.garage");
        GameScene.LogEvent("CarPark");
        GarageMenuItemsGroup.SetActive(true);
        CarParkElementsManager.current.UncheckAll();

        if (mSelectedParkingSpace == null && !hasTestDrive)
        {
            string modelName = playerCar.modelName;

            foreach (ParkingSpace ps in mParkingSpaces)
            {
                // Every space with a matching model is selected in turn, so with duplicate model
                // names the last one wins.
                bool isSelected = ps.carPrefab.modelName == modelName;
                if (isSelected)
                {
                    if (!ps.carPrefab.IsUnlocked)
                    {
                        mSelectedParkingSpace = ps;
                        ps.btn.image.sprite = CarParkElementsManager.current.Checked;
                        
                        BuyOrGoIcon.SetActive(false);
                        BuyOrGoText.gameObject.SetActive(true);
                        
                        // For example an unlockPrice of 25000 shows as "25,000".
                        BuyOrGoText.text = string.Format("{0:#,0}", mSelectedParkingSpace.carPrefab.unlockPrice);
                    }
                    else
                    {
                        mSelectedParkingSpace = ps;
                        ps.btn.image.sprite = CarParkElementsManager.current.Checked;
                        
                        BuyOrGoIcon.SetActive(true);
                        BuyOrGoText.gameObject.SetActive(false);
                    }
                }
            }
        }
        else if (mSelectedParkingSpace != null && !hasTestDrive)
        {
            if (mSelectedParkingSpace.carPrefab.IsUnlocked)
            {
                mSelectedParkingSpace.btn.image.sprite = CarParkElementsManager.current.Checked;
                
                BuyOrGoIcon.SetActive(true);
                BuyOrGoText.gameObject.SetActive(false);
            }
            
            else
            {
                mSelectedParkingSpace.btn.image.sprite = CarParkElementsManager.current.Checked;
                
                BuyOrGoIcon.SetActive(false);
                BuyOrGoText.gameObject.SetActive(true);
                BuyOrGoText.text = string.Format("{0:#,0}", mSelectedParkingSpace.carPrefab.unlockPrice);
            }
        }
    }
    
    public static string GetCurrentStoreType()
    {
        // "classic" once in-app product info has loaded, "classic_np" while the list is empty.
        bool inAppPurchasesInitialized = GameScene.inAppProductInfo.Count > 0;
        
        if (inAppPurchasesInitialized)
        {
            return "classic";
        }
        else
        {
            return "classic_np";
        }
    }

    /// <summary>
    /// The shown car is swapped only for an unlocked selection of a different model; a locked
    /// selection keeps the current car. The garage buttons then slide 200 units down.
    /// </summary>
    void OnLeavingGarage()
    {
        if (mSelectedParkingSpace != null && mSelectedParkingSpace.carPrefab.IsUnlocked)
        {
            if (playerCar.modelName != mSelectedParkingSpace.carPrefab.modelName)
            {
                CreateCar(mSelectedParkingSpace.carPrefab);
            }
        }
        if (GamePlatform.HasKeyInput)
        {
            LeanTween.move(ATVGarageMenuGroup.GetComponent<RectTransform>(), new Vector3(0, -200, 0), mButtonsAnimTime);
        }
        else
        {
            LeanTween.move(GarageMenuGroup.GetComponent<RectTransform>(), new Vector3(0, -200, 0), mButtonsAnimTime);
        }
    }

    /// <summary>
    /// Runs after the camera has arrived, so the garage items stay visible during the move.
    /// </summary>
    void OnLeftGarage()
    {
        GarageMenuItemsGroup.SetActive(false);
    }

    /// <summary>
    /// Called when a move into the store begins. Meshes are shown and every animation is posed at
    /// its first frame before the camera gets there.
    /// </summary>
    void OnEnterStore()
    {
        GameScene.MayShowInterstitial = false;
        AnalyticsProvider.CustomEvent("menu.store");
        GameScene.LogEvent("Store");
        ShopMenuItemsGroup.SetActive(true);

        foreach (StoreItem item in mStoreItems)
        {
            item.ShowMeshes();
        }
        foreach (Animation anim in mStoreAnimations)
        {
            if (anim.clip == null) continue;
            // sample first frame to avoid flickering
            anim.clip.SampleAnimation(anim.gameObject, 0);
        }
    }

    /// <summary>
    /// Called once the camera has arrived. Animations restart from time 0 at normal speed, the shop
    /// buttons slide up, and focus goes to the offers button or the value pack for controller
    /// navigation.
    /// </summary>
    void OnEnteredStore()
    {
        // start animations now.
        foreach (Animation anim in mStoreAnimations)
        {
            if (anim.clip == null) continue;
            anim[anim.clip.name].time = 0;
            anim[anim.clip.name].speed = 1.0f;
            anim.Play();
        }

        if (!GamePlatform.HasKeyInput)
        {
            LeanTween.move(ShopMenuGroup.GetComponent<RectTransform>(), new Vector3(0, 0, 0), mButtonsAnimTime);
        }
        else
        {
            LeanTween.move(ATVShopMenuGroup.GetComponent<RectTransform>(), new Vector3(0, 0, 0), mButtonsAnimTime);
        }
        LeanTween.move(ShopHint.GetComponent<RectTransform>(), new Vector3(0, 0, 0), mButtonsAnimTime);


        if (OffersButton.gameObject.activeSelf)
        {
            EventSystem.current.SetSelectedGameObject(OffersButton);
        }
        else
        {
            EventSystem.current.SetSelectedGameObject(
                ShopMenuItemsGroup.GetComponent<ShopElementsManager>().GetValuePack());
        }
    }

    /// <summary>
    /// The shop buttons slide 200 units down and the hint 50 up, the reverse of OnEnteredStore.
    /// </summary>
    void OnLeavingStore()
    {
        if (!GamePlatform.HasKeyInput)
        {
            LeanTween.move(ShopMenuGroup.GetComponent<RectTransform>(), new Vector3(0, -200, 0), mButtonsAnimTime);
        }
        else
        {
            LeanTween.move(ATVShopMenuGroup.GetComponent<RectTransform>(), new Vector3(0, -200, 0), mButtonsAnimTime);
        }
        LeanTween.move(ShopHint.GetComponent<RectTransform>(), new Vector3(0, 50, 0), mButtonsAnimTime);
    }
    
    /// <summary>
    /// The sound and dynamite buttons are hidden until OnEnteredDefault shows them again.
    /// </summary>
    void OnLeavingDefault()
    {
        LeanTween.move(MainMenuGroup.GetComponent<RectTransform>(), new Vector3(0, -200, 0), mButtonsAnimTime);
        SoundButton.SetActive(false);
        BuyDynamiteButton.SetActive(false);
    }
    
    /// <summary>
    /// Runs after the camera has left the store, so its meshes stay visible during the move.
    /// </summary>
    void OnLeftStore()
    {
        foreach (StoreItem item in mStoreItems)
        {
            item.HideMeshes();
        }
        ShopMenuItemsGroup.SetActive(false);
    }

    /// <summary>
    /// Slides the platform's garage buttons in and gives controller focus to the start button
    /// during a test drive, otherwise to the selected space.
    /// </summary>
    void OnEnteredGarage()
    {
        if (!GamePlatform.HasKeyInput)
        {
            LeanTween.move(GarageMenuGroup.GetComponent<RectTransform>(), new Vector3(0, 0, 0), mButtonsAnimTime);
        }
        else
        {
            LeanTween.move(ATVGarageMenuGroup.GetComponent<RectTransform>(), new Vector3(0, 0, 0), mButtonsAnimTime);
        }

        padLock.moveTillVisible();

        if (hasTestDrive)
        {
            if (GamePlatform.HasKeyInput)
            {
                EventSystem.current.SetSelectedGameObject(BuyStartButtonATV.gameObject);
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(BuyStartButton.gameObject);
            }
            return;
        }

        if (mSelectedParkingSpace != null)
        {
            EventSystem.current.SetSelectedGameObject(mSelectedParkingSpace.btn.gameObject);
        }
    }
    
    /// <summary>
    /// The sound and dynamite buttons come back only on touch platforms and when no race is queued;
    /// focus goes to the go button.
    /// </summary>
    void OnEnteredDefault()
    {
        LeanTween.move(MainMenuGroup.GetComponent<RectTransform>(), new Vector3(0, 0, 0), mButtonsAnimTime);
        
        if (!MainMenu.StartQueued && !GamePlatform.HasKeyInput)
        {
            SoundButton.SetActive(true);
            BuyDynamiteButton.SetActive(true);
        }
        EventSystem.current.SetSelectedGameObject(GoButton);
    }

    /// <summary>
    /// Valid moves are Default and Garage in both directions and Garage and Shop in both
    /// directions; MoveTo routes Default/Shop through Garage. The car-park path runs forward from
    /// Default to Garage and reversed back; the store path runs forward from Garage to Shop and
    /// reversed back.
    /// </summary>
    IEnumerator DoMoveToMode(MenuMode mode)
    {
        // A move to the current mode ends at once and clears mTransitioning set by MoveTo.
        if (mMode == mode)
        {
            mTransitioning = false;
            yield break;
        }

        // Interstitials stay off whenever the menu leaves the default view.
        if (mode != MenuMode.Default)
        {
            GameScene.MayShowInterstitial = false;
        }

        // The camera is moved by a SplineController on its parent object.
        SplineController cameraController = GameCamera.mainCamera.GetComponentInParent<SplineController>();
        bool reversed = false;

        if (mode == MenuMode.Default)
        {
            if (mMode == MenuMode.Garage)
            {
                cameraController.SetPath(cameraPathCarPark);
                reversed = true;
            }
        }
        else if (mode == MenuMode.Garage)
        {
            if (mMode == MenuMode.Default)
            {
                cameraController.SetPath(cameraPathCarPark);
            }
            else if (mMode == MenuMode.Shop)
            {
                cameraController.SetPath(cameraPathStore);
                reversed = true;
            }
            else
                { yield break; } // unsopported transition
        }
        else if (mode == MenuMode.Shop)
        {
            if (mMode == MenuMode.Garage)
            {
                cameraController.SetPath(cameraPathStore);
            }
            else
                { yield break; } // unsopported transition
        }
        // The camera starts moving before any hook runs.
        cameraController.FollowSpline(reversed);

        mLastMode = mMode;
        // The enter hooks of the new mode run before the leaving hooks of the old one, both at the
        // start of the move.
        if (mode == MenuMode.Garage)
        {
            OnEnterGarage();
        }
        else if (mode == MenuMode.Shop)
        {
            OnEnterStore();
        }
        else if (mode == MenuMode.Default)
        {
            OnEnterMain();
        }

        if (mLastMode == MenuMode.Garage)
        {
            OnLeavingGarage();
        }
        else if (mLastMode == MenuMode.Shop)
        {
            OnLeavingStore();
        }
        else if (mLastMode == MenuMode.Default)
        {
            OnLeavingDefault();
        }

        // mMode switches halfway through, so Update's mode checks change in mid-flight. With a 2 s
        // path, mMode switches on the first frame where t reaches 1 s.
        float t = 0;
        mTransitionPos = 0;
        while (t < cameraController.Duration)
        {
            mTransitionPos = t/cameraController.Duration;
            yield return null;
            t += Time.deltaTime;
            // when our animation is at half, we want to toggle the GameMode
            if (t >= cameraController.Duration*0.5f)
            {
                mMode = mode;
            }
        }

        // The entered hooks are picked from mMode, which by now holds the target mode.
        if (mMode == MenuMode.Shop)
        {
            OnEnteredStore();
        }
        else if (mMode == MenuMode.Garage)
        {
            OnEnteredGarage();
        }
        else if (mMode == MenuMode.Default)
        {
            OnEnteredDefault();
        }

        // Left hooks run after the camera move, so old items stay visible until it ends.
        if (mLastMode == MenuMode.Garage)
        {
            OnLeftGarage();
        }
        else if (mLastMode == MenuMode.Shop)
        {
            OnLeftStore();
        }

        // Cleared here, or at once by a move to the current mode.
        mTransitioning = false;
        // transition done

    }

    /// <summary>
    /// Ignores calls while a transition runs. From Default a request for Shop becomes Garage with
    /// Shop queued; from Shop a request for Default becomes Garage with Default queued. Update then
    /// sends the queued mode to MoveTo once the first move ends.
    /// </summary>
    public void MoveTo(MenuMode mode)
    {
        if (mTransitioning) return;
        mTransitioning = true;

        // you cannot go from one store to another, it must pass through garage first
        if (mMode == MenuMode.Default && mode == MenuMode.Shop)
        {
            mode = MenuMode.Garage;
            mQueuedChange = MenuMode.Shop;
        }
        else if (mMode == MenuMode.Shop && mode == MenuMode.Default)
        {
            mode = MenuMode.Garage;
            mQueuedChange = MenuMode.Default;
        }

        StartCoroutine(DoMoveToMode(mode));
    }

    Ray GetScreenPointToRay(Vector3 clickPosition)
    {
        // A perspective camera takes the screen position as it is.
        Camera useCam = GameCamera.mainCamera;
        if (!useCam.orthographic)
        {
            // activities has its own orientation logic
            return useCam.ScreenPointToRay(clickPosition);
        }
        // scale click position to screen resolution
        clickPosition.x = clickPosition.x/Screen.width*useCam.pixelWidth;
        // Screen pixels are scaled to the camera's pixel size; with Screen.width 1920 and
        // pixelWidth 960, x = 1000 becomes 500.
        clickPosition.y = clickPosition.y/Screen.height*useCam.pixelHeight;
        return useCam.ScreenPointToRay(clickPosition);
    }

    /// <summary>
    /// Runs in order: the game-started/pause guard, the static queues, back keys and queued moves,
    /// taps on the ground plane, keyboard shortcuts, the best-score label position, and the menu
    /// group visibility.
    /// </summary>
    void Update()
    {
        // While the game runs or time is stopped, every menu group is hidden and no input is
        // handled.
        if (mGameStarted || Time.timeScale == 0)
        {
            MainMenuGroup.SetActive(false);
            if (!GamePlatform.HasKeyInput)
            {
                ShopMenuGroup.SetActive(false);
            }
            else
            {
                ATVShopMenuGroup.SetActive(false);
            }
            
            if (!GamePlatform.HasKeyInput)
            {
                GarageMenuGroup.SetActive(false);
            }
            else
            {
                ATVGarageMenuGroup.SetActive(false);
            }
            ShopMenuItemsGroup.SetActive(false);
            GarageMenuItemsGroup.SetActive(false);
            return;
        }
        #region MoveToQueued mechanism
        // process queued MoveTo calls
        if (MoveToQueued != MenuMode.None)
        {
            MoveTo(MoveToQueued);
            MoveToQueued = MenuMode.None;
        }
        #endregion
        #region AdQueued mechanism
        // The ad is dropped when a race is queued, and the flag is cleared either way.
        if (AdQueued)
        {
            if (!StartQueued)
            {
                GameScene.ShowInterstitial();
            }
            AdQueued = false;
        }
        #endregion

        #region StartQueued mechanism
        // The tap text is removed at once, but the race waits until the camera is back in Default.
        // buyOrStartPressed relies on this when it queues a start and then moves to Default.
        if (StartQueued)
        {
            if (tapToRaceText != null)
            {
                Destroy(tapToRaceText.gameObject);
                tapToRaceText = null;
            }
            if (mMode == MenuMode.Default && !mTransitioning)
            {
                StartQueued = false;
                StartGame();
                return;
            }
        }
        #endregion

        #region key inputs
        // should we move to default mode?
        if (Input.GetKeyUp(KeyCode.Escape) ||
            InputManager.ActiveControllerDevice.Action2.WasReleased ||
            (InputManager.ActiveDevice.GetControl(InputControlType.Pause).WasReleased &&
             !GameScene.BackKeyHandled))
        {
            // Back from Shop queues Garage and back from Garage queues Default; in Default nothing
            // is queued.
            if (!mTransitioning)
            {
                if (mMode == MenuMode.Shop)
                {
                    mQueuedChange = MenuMode.Garage;
                }
                else if (mMode == MenuMode.Garage)
                {
                    mQueuedChange = MenuMode.Default;
                }
            }
            // The key is marked handled when this menu queued a move or is in mid-transition.
            if (mQueuedChange != MenuMode.None || mTransitioning) GameScene.BackKeyHandled = true;
        }
        // The t and z keys lock and unlock time under the name "TestTime".
        if (Input.GetKeyDown("t"))
        {
            TimeManager.LockTime("TestTime");
        }
        if (Input.GetKeyDown("z"))
        {
            TimeManager.UnlockTime("TestTime");
        }

        // Queued moves run one per transition, so a Shop to Default trip runs as two moves.
        if (mQueuedChange != MenuMode.None && !mTransitioning)
        {
            MoveTo(mQueuedChange);
            mQueuedChange = MenuMode.None;
        }
        #endregion

        // A press is a mouse-down or a touch that began, never on TV; an active touch's position
        // replaces the mouse position.
        bool press = false;
        Vector3 mousePos = Input.mousePosition;
        if (Input.GetMouseButtonDown(0))
        {
            // Activities processes clicks separately (no this may not be the Right Way(TM) to do this..)
            if (!GamePlatform.IsTV) press = true;
        }
        if (Input.touchCount > 0 && !GamePlatform.IsTV)
        {
            if (Input.touches[0].phase == TouchPhase.Began) { press = true; }
            mousePos = Input.touches[0].position;
        }

        // Compared against squared distances as it is, so the actual radius is 2.5 units, half of
        // buttonHitRadius.
        float lightButtonRadius = 6.25f;


/// Setting the reset Radius for the Dynamite
        float buttonHitRadiusSqr = buttonHitRadius*buttonHitRadius;

        // While the dynamite button is held down, it is released on mouse up or touch end, and
        // otherwise stays held only while the pointer is within 2.5 units of it.
        if (buyDynamiteButton.Checked)
        {
            if (Input.GetMouseButtonUp(0) || (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Ended))
            {
                buyDynamiteButton.Checked = false;
            }
            else
            {
                bool checkDynamite = false;
                Ray ray = GetScreenPointToRay(mousePos);
                // Taps are projected onto the ground plane y = 0.
                Plane plane = new Plane(Vector3.up, 0f);
                float dist = 0f;
                if (plane.Raycast(ray, out dist))
                {
                    Vector3 pos = ray.GetPoint(dist);
                    checkDynamite = (buyDynamiteButton.transform.position - pos).sqrMagnitude < lightButtonRadius;
                }
                buyDynamiteButton.Checked = checkDynamite;
            }
        }


        // At 1 the whole area above the bottom 20% counts; at 0.8 the top-right corner past 80% of
        // both width and height is left out.
        float buttonRestrictionFactorX = 1.0f;
        float buttonRestrictionFactorY = 1.0f;

        if (mMode == MenuMode.Default)
        {
            if (mousePos.x > 0.8f)
            {
                buttonRestrictionFactorX = 0.8f;
                buttonRestrictionFactorY = 0.8f;
            }
        }

        // Taps in the bottom 20% are ignored. For example on a 1080-pixel-high screen y must be
        // above 216, and with factor 0.8 a tap above 864 counts only left of 80% of the width.
        bool mousePosRestriction = (mousePos.y > Screen.height*0.2f) &&
                                   ((mousePos.y < Screen.height*buttonRestrictionFactorY) ||
                                    (mousePos.x < Screen.width*buttonRestrictionFactorX));


        if (press && !GameScene.InputBlocked && mousePosRestriction)
        {
            // clicking in main menu works like this..
            bool carChecked = false; // if not true, the tap will start the game
            Ray ray = GetScreenPointToRay(mousePos);
            Plane plane = new Plane(Vector3.up, 0f);
            float dist = 0f;
            if (plane.Raycast(ray, out dist))
            {
                Vector3 pos = ray.GetPoint(dist);

                if (explosionTest != null)
                {
                    PoolManager.Pools["Shuriken"].Spawn(explosionTest.transform, pos, Quaternion.identity);
                }

                // In the garage the nearest space is taken and accepted only within carHitRadius.
                if (mMode == MenuMode.Garage)
                {
                    ParkingSpace spaceHit = null;
                    float bestSqrMag = float.PositiveInfinity;

                    foreach (ParkingSpace space in mParkingSpaces)
                    {
                        float sqrMag = (space.transform.position - pos).sqrMagnitude;
                        if (sqrMag < bestSqrMag)
                        {
                            bestSqrMag = sqrMag;
                            spaceHit = space;
                        }
                    }

                    if (spaceHit != null && bestSqrMag < carHitRadius*carHitRadius)
                    {
                        PSpacePressed(spaceHit);
                    }
                }
                else if (mMode == MenuMode.Default)
                {
                    // carChecked set to true keeps the tap from starting the race. It stays true
                    // after a colour button hit or a tap within 5 units of the dynamite button;
                    // any other tap clears it.
                    carChecked = true;
                    if (carUpBtn.gameObject.activeInHierarchy)
                    {
                        if ((carUpBtn.position - pos).sqrMagnitude < buttonHitRadiusSqr)
                        {
                            playerCar.gameObject.GetComponentInChildren<MaterialChanger>().StepMaterial(1);
                            goto end;
                        }
                    }
                    if (carDownBtn.gameObject.activeInHierarchy)
                    {
                        if ((carDownBtn.position - pos).sqrMagnitude < buttonHitRadiusSqr)
                        {
                            playerCar.gameObject.GetComponentInChildren<MaterialChanger>().StepMaterial(-1);
                            goto end;
                        }
                    }
                    // Within 5 units the tap is used up; within 2.5 units it also holds the
                    // dynamite button. For example at 3 units, 9 < 25 but 9 ≥ 6.25, so nothing
                    // starts and nothing is held.
                    if ((buyDynamiteButton.transform.position - pos).sqrMagnitude < buttonHitRadiusSqr)
                    {
                        if ((buyDynamiteButton.transform.position - pos).sqrMagnitude < lightButtonRadius)
                        {
                            buyDynamiteButton.Checked = true;
                        }
                    }
                    else
                    {
                        carChecked = false;
                    }
                }
            }
            // Colour-button hits jump here and skip the dynamite check.
            end:
            ;// empty statement, to satisfy syntax as a goto target

            // A free tap in Default starts the race, except in the editor. During a test drive the
            // crate plays first and CrateAnimFinished queues the start.
            if (mMode == MenuMode.Default && !mTransitioning && !carChecked && !Application.isEditor)
            {
                if (hasTestDrive)
                {
                    CrateForTestDrive.enabled = true;
                    StartCoroutine(CrateAnimFinished());
                }
                else
                {
                    StartGame();
                }
            }
        }

        if (mMode == MenuMode.Default && !mTransitioning)
        {
            // Return and w start the race from Default, in the editor as well.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown("w"))
            {
                StartGame();
            }
        }
        // The controller's Action3 button steps the car colour forward.
        if (mMode == MenuMode.Default && !mTransitioning && InputManager.ActiveDevice.GetControl(InputControlType.Action3).WasPressed)
        {
            playerCar.gameObject.GetComponentInChildren<MaterialChanger>().StepMaterial(1);
        }

        // The l and h keys jump to the shop and to the default view.
        if (Input.GetKeyDown("l"))
        {
            moveToShop();
        }

        if (Input.GetKeyDown("h"))
        {
            moveToDefault();
        }


        if (mMode == MenuMode.Default && !mTransitioning)
        {
            // The label's right edge sits half its widest line to the right of its origin.
            float maxWidth = bestScoreLabel.GetMaxLineWidth();
            int count = 100; // should NEVER EVER run more than 50 loops. Could this loop ever create an infinite loop???
            while (count-- > 0)
            {
                // The label moves 0.1 units per step until its right edge lies between viewport x
                // 0.875 and 0.98, with at most 100 steps per frame.
                float screenPos =
                    GameCamera.mainCamera.WorldToViewportPoint(
                        bestScoreLabel.transform.TransformPoint(new Vector3(maxWidth*.5f, 0, 0))).x;
                if (screenPos > 0.98f)
                {
                    bestScoreLabel.transform.Translate(-0.1f, 0, 0);
                }
                else if (screenPos < 0.875f)
                {
                    bestScoreLabel.transform.Translate(0.1f, 0, 0);
                }
                else
                {
                    break;
                }
            }
        }

/// Set Active or false the Menu groups
        if ((mMode == MenuMode.Default) && !mTransitioning)
        {
            /// If we are in Main Menu Mode, turn off all menu modes except from the main menu
            MainMenuGroup.SetActive(true);
            // Key-input platforms use the ATV variant of each group. None of these branches runs
            // mid-transition, so during a move the groups keep their state and the hooks' tweens
            // slide them.
            if (!GamePlatform.HasKeyInput)
            {
                GarageMenuGroup.SetActive(false);
            }
            else
            {
                ATVGarageMenuGroup.SetActive(false);
            }
            
            if (!GamePlatform.HasKeyInput)
            {
                ShopMenuGroup.SetActive(false);
            }
            else
            {
                ATVShopMenuGroup.SetActive(false);
            }
            ShopMenuItemsGroup.SetActive(false);
            GarageMenuItemsGroup.SetActive(false);
        }
        else if ((mMode == MenuMode.Garage) && !mTransitioning)
        {
            /// If we are in Garage mode, turn on Garage and its items and turn off the rest
            MainMenuGroup.SetActive(false);
            if (!GamePlatform.HasKeyInput)
            {
                GarageMenuGroup.SetActive(true);
            }
            else
            {
                ATVGarageMenuGroup.SetActive(true);
            }
            GarageMenuItemsGroup.SetActive(true);
            
            if (!GamePlatform.HasKeyInput)
            {
                ShopMenuGroup.SetActive(false);
            }
            else
            {
                ATVShopMenuGroup.SetActive(false);
            }
            ShopMenuItemsGroup.SetActive(false);
        }
        else if ((mMode == MenuMode.Shop) && !mTransitioning)
        {
            /// If we are in Shop mode, turn on Shop and its items and turn off the rest
            MainMenuGroup.SetActive(false);
            if (!GamePlatform.HasKeyInput)
            {
                GarageMenuGroup.SetActive(false);
            }
            else
            {
                ATVGarageMenuGroup.SetActive(false);
            }
            GarageMenuItemsGroup.SetActive(false);
            
            if (!GamePlatform.HasKeyInput)
            {
                ShopMenuGroup.SetActive(true);
            }
            else
            {
                ATVShopMenuGroup.SetActive(true);
            }
            ShopMenuItemsGroup.SetActive(true);
        }
        
        // Once no tween runs on the dynamite label, it scales back to 1 over 0.2 s; BuyDynamite
        // pops it to 1.2.
        if (!LeanTween.isTweening(DynamiteLabel.gameObject))
        {
            LeanTween.scale(DynamiteLabel, new Vector3(1f, 1f, 1f), 0.2f);
        }
    }
	    
	/// <summary>
	/// The lines up to the mGameStarted check run on every call; the rest runs only once.
	/// </summary>
	public void StartGame(bool showAd = true)
    {
        hasTestDrive = false;
        PlayerVault.DeleteKey("TestDrive");
        MainMenuGroup.SetActive(false);
        BuyDynamiteButton.SetActive(false);
        SoundButton.SetActive(false);
        if (mGameStarted) return;

        Crashlytics.SetKeyValue("gameState", "playing");
        // The model is saved so the next Start recreates this car.
        PlayerVault.SetString("CarModel", playerCar.modelName);

        object games = null;
        // The game count is sent when the key exists or no game time has been recorded; otherwise
        // it is null.
        if (PlayerVault.KeyExists("GamesPlayed") || PlayerVault.GetLong("GameTime") == 0)
        {
            games = (int)PlayerVault.GetLong("GamesPlayed");
        }

        AnalyticsProvider.LogGameStart("default",
            new[] { "car", playerCar.modelName, "num", games});
        GameScene.LogEvent("StartGame", new[] { "car", playerCar.modelName });

        MaterialChanger mc = playerCar.GetComponentInChildren<MaterialChanger>();
        if (mc != null)
        {
            string mat = mc.MaterialName;
            if (mat != null)
            {
                // Saved under the key that CreateCar reads back.
                PlayerPrefs.SetString("Color_" + playerCar.modelName, mat);
            }
        }

        mGameStarted = true;
		
        GameScene.MayShowInterstitial = false; // hide interstitials when starting game

        // MoveText and DoStartGame run side by side.
        StartCoroutine(MoveText());
        StartCoroutine(DoStartGame());
        canvas.SetActive(false);
        carPark.SetActive(false);

        autobahn.StartGame();
        
        GameScene.CacheRewardedVideo();
        // The screen stays awake during the race.
        ScreenLock.StayAwake();
    }

    /// <summary>
    /// Hides the colour buttons, then, after 0.75 s, pushes the tap text along -z by 15·t² for 3 s
    /// (15 units at t = 1, 135 at t = 3) and hides it.
    /// </summary>
    IEnumerator MoveText() // moves text these off screen with a deceleration effect
    {
        if (carUpBtn != null)
        {
            carUpBtn.gameObject.SetActive(false);
            carUpBtn = null;
        }

        if (carDownBtn != null)
        {
            carDownBtn.gameObject.SetActive(false);
            carDownBtn = null;
        }

        if (tapToRaceText != null)
        {
            SimpleAnimation anim = tapToRaceText.GetComponentInChildren<SimpleAnimation>();
            if (anim != null)
                anim.Active = false;
            yield return new WaitForSeconds(0.75f);
            Vector3 startPos = tapToRaceText.position;
            Vector3 offset = Vector3.zero;
            float timer = 0;
            float duration = 3;
            while (timer < duration)
            {
                yield return null;
                offset.z = -15f*timer*timer;
                timer += Time.deltaTime;
                tapToRaceText.position = startPos + offset;
            }
            tapToRaceText.gameObject.SetActive(false);
            tapToRaceText = null;
        }
    }

    /// <summary>
    /// MoveText may already have cleared these references, so every reference is null-checked and
    /// the two can run in either order.
    /// </summary>
    void DestroyText()
    {
        if (carUpBtn != null)
        {
            Destroy(carUpBtn.gameObject);
            carUpBtn = null;
        }
        if (carDownBtn != null)
        {
            Destroy(carDownBtn.gameObject);
            carDownBtn = null;
        }
        if (tapToRaceText != null)
        {
            Destroy(tapToRaceText.gameObject);
            tapToRaceText = null;
        }
        if (bestScoreLabel != null)
        {
            bestScoreLabel.gameObject.SetActive(false);
        }
        if (buyDynamiteLabel != null)
        {
            buyDynamiteLabel.gameObject.SetActive(false);
        }
        if (tntCrate != null)
        {
            tntCrate.SetActive(false);
        }
    }

    /// <summary>
    /// Car and camera follow their start splines and end together, then the car is handed to the
    /// autobahn and the menu object is deactivated.
    /// </summary>
    IEnumerator DoStartGame()
    {
        // The volume is brought to its maximum when the race starts.
        AudioListener.volume = GameSettings.MaxVolume;
		
        playerCar.gameStarted = true;

        playerCar.PlayStartRaceSound();
        playerCar.car.StartEngineSoundOverTime(2);

        
        SplineController carController = playerCar.GetComponent<SplineController>();
        SplineController cameraController = GameCamera.mainCamera.GetComponentInParent<SplineController>();


        if (playerCar.GetComponent<Hovercraft>() != null)
        {
            // GetComponentsInChildren includes the path root itself; the last transform is moved
            // 7.5 units back along local z, and the change stays on the path object.
            var pathPoints = cameraPathStart.gameObject.GetComponentsInChildren<Transform>();
            pathPoints[pathPoints.Length - 1].localPosition = new Vector3(pathPoints[pathPoints.Length - 1].localPosition.x, pathPoints[pathPoints.Length - 1].localPosition.y, pathPoints[pathPoints.Length - 1].localPosition.z - 7.5f);
        }
		
        cameraController.SetPath(cameraPathStart);
        // The car's spline takes the car's raceStartDuration.
        float duration = playerCar.raceStartDuration;
        carController.Duration = duration;
		
        autobahn.BlockLaneForPlayer(duration, 3, playerCar);
        
        // The car starts at once; the camera may start later.
        carController.FollowSpline();

        // in the (unlikely?) case that we can't stay in camera mode for the entire duration, recalculate the controller duration
        if (cameraController.Duration < duration)
        {
            // When the camera path is shorter, the camera starts late so both end together. With
            // duration 4 and a 3 s camera, it waits 1 s, then both finish at 4 s.
            yield return new WaitForSeconds(duration - cameraController.Duration);
            duration = cameraController.Duration;
        }
        cameraController.FollowSpline();

        // After this wait the car has reached the end of its start path.
        yield return new WaitForSeconds(duration);
        autobahn.InitPlayerCar(playerCar.gameObject, 0, 3);

        if (mRecordingQueued)
        {
            mRecordingQueued = false;
        }
        
        DestroyText();
        // Deactivating the object stops this menu's Update and its coroutines.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// plays the buy car sound
    /// </summary>
    public void PlayCashSound()
    {
        // Played through MasterAudio as the cash sound type.
        MasterAudio.PlaySound (MasterAudio.SoundType.CashSound);
    }

    /// <summary>
    /// Meant to be run with StartCoroutine; it waits the given seconds, then plays the cash sound.
    /// </summary>
    public IEnumerator PlayDelayedCashSound(float delay)
    {
        yield return new WaitForSeconds(delay);
        PlayCashSound();
    }

    public void BuyDynamite ()
    {
        // With 70 coins and a cost of 50, 20 remain and Dynamite and DynamiteTotal each rise by
        // one; with 30 coins AskToBuy gets 20.
        long coins = PlayerVault.GetLong("Coins");
        
        if (coins >= dynamiteCosts)
        {
            coins -= dynamiteCosts;
            
            long d = PlayerVault.GetLong ("Dynamite");
            long d_t = PlayerVault.GetLong ("DynamiteTotal");
            d++;
            d_t++;
            PlayerVault.SetLong("Dynamite", d);
            PlayerVault.SetLong("DynamiteTotal", d_t);
            PlayerVault.SetLong("Coins", coins);
            
            PlayCashSound();
            
            LeanTween.scale(DynamiteLabel, new Vector3(1.2f, 1.2f, 1.2f), 0.2f);

            AnalyticsProvider.LogResourceEvent(
                AnalyticsProvider.ResourceFlowType.Sink, "Coins",
                dynamiteCosts, "Items", "Dynamite");
            AnalyticsProvider.CustomEvent("dynamite.buy");
        }
        else
        {
            AskToBuy(dynamiteCosts - coins);
        }
    }
    #endregion

    #region button event functions

    //--------------------------------------
    public void OnAchievementPressed()
    {
        // TV platforms show the platform's own achievements view instead of the in-game panel.
        if (GamePlatform.IsTV)
        {
            GameScene.ShowAchievements();
            return;
        }
        // The lock is decided before the panel toggles: opening locks time under "Achievements",
        // closing unlocks it.
        if (UIAchievements.activeSelf)
        {
            TimeManager.UnlockTime("Achievements");
        }
        else
        {
            TimeManager.LockTime("Achievements");
        }
        UIAchievements.SetActive(!UIAchievements.activeSelf);
        // The game camera is off while the panel is open.
        GameCamera.Instance.SetEnabled(!UIAchievements.activeSelf);
        showAchievements = !showAchievements;
        
        // deactivate game-over buttons when Achievements shows up
        if (GameOverMenu.Instance != null && GameOverMenu.Instance.canvas != null)
        {
            CanvasGroup canvasGroup = GameOverMenu.Instance.canvas.GetComponent<CanvasGroup>();
            // Game-over buttons stop taking input while the panel is open.
            canvasGroup.interactable = !UIAchievements.activeSelf;
            canvasGroup.blocksRaycasts = !UIAchievements.activeSelf;
        }

        if (UIAchievements.activeSelf)
        {
            EventSystem.current.SetSelectedGameObject(AchievementBackButton);
        }
        else
        {
            EventSystem.current.SetSelectedGameObject(GoButton);
        }
    }

    public void OnLeaderBoardPressed()
    {
        GameScene.ShowLeaderboards();
    }

    public void ShowAchievementsOnline()
    {
        GameScene.ShowAchievements();
    }


    public void moveToDefault()
    {
        MoveTo(MenuMode.Default);
    }

    public void moveToShop()
    {
        MoveTo(MenuMode.Shop);
    }

    public void moveToGarage()
    {
        MoveTo(MenuMode.Garage);
    }

    /// <summary>
    /// During a test drive with the crate still closed, the crate plays and CrateAnimFinished
    /// queues the race; otherwise the race is queued straight away.
    /// </summary>
    public void startPressed()
    {
        if (hasTestDrive && !crateDestroyed)
        {
            CrateForTestDrive.enabled = true;
            StartCoroutine(CrateAnimFinished());
        }
        else
        {
            MainMenu.StartQueued = true;
        }
		
    }

    public void buyOrStartPressed()
    {
        // The menu heads back to Default while the crate plays; the queued start waits until that
        // move ends.
        if (hasTestDrive)
        {
            moveToDefault();
            CrateForTestDrive.enabled = true;
            StartCoroutine(CrateAnimFinished());
        }
        else
        {
            // An unlocked selection queues the race and returns to Default; Update starts it once
            // the camera is back.
            if (mSelectedParkingSpace != null && mSelectedParkingSpace.carPrefab.IsUnlocked)
            {
                StartQueued = true;
                moveToDefault();
            }
            else
            {
                // For example a 25000 price with 30000 coins leaves 5000, adds the model to
                // UnlockedCars and saves at once.
                long coins = PlayerVault.GetLong("Coins");
                if (coins >= mSelectedParkingSpace.carPrefab.unlockPrice)
                {
                    coins -= mSelectedParkingSpace.carPrefab.unlockPrice;
                    PlayerVault.SetLong("Coins", coins);
                    PlayerVault.AddToSet("UnlockedCars", mSelectedParkingSpace.carPrefab.modelName);
                    PlayerVault.Save(false);
            
                    mSelectedParkingSpace.UpdateLock();
            
                    PlayCashSound();
            
                    AnalyticsProvider.CustomEvent("car.unlocked", new[] { "car", mSelectedParkingSpace.carPrefab.modelName });
                    AnalyticsProvider.LogResourceEvent(AnalyticsProvider.ResourceFlowType.Sink, "Coins",
                        mSelectedParkingSpace.carPrefab.unlockPrice, "Cars", mSelectedParkingSpace.carPrefab.modelName);
            
                    GameScene.LogEvent("UnlockCar", new[]{"car", mSelectedParkingSpace.carPrefab.modelName});
                    GameScene.UnlockCarAchievement(mSelectedParkingSpace.carPrefab.modelName);
                    if (!PlayerCar.CanTestDriveCar())
                    {
                        OneSignal.SendTag("ctd","false");
                    }
                }
                else
                {
                    AnalyticsProvider.CustomEvent("car.tryunlock", new[] { "car", mSelectedParkingSpace.carPrefab.modelName });
                    // The shortfall, price minus coins, goes to AskToBuy.
                    AskToBuy(mSelectedParkingSpace.carPrefab.unlockPrice - coins);
                }
            }
            // The button is refreshed after the attempt, so a car just bought shows the go icon.
            if (mSelectedParkingSpace.carPrefab.IsUnlocked)
            {
                BuyOrGoIcon.SetActive(true);
                BuyOrGoText.gameObject.SetActive(false);
            }

            else
            {
                BuyOrGoIcon.SetActive(false);
                BuyOrGoText.gameObject.SetActive(true);
                BuyOrGoText.text = string.Format("{0:#,0}", mSelectedParkingSpace.carPrefab.unlockPrice);
            }
        }
		
    }

    public void offerPressed()
    {
    }

    public void KamCordPressed()
    {
    }

    #endregion

    #region mouse over functions
    public void SetFocusOnButton(GameObject button)
    {
    }

    IEnumerator ButtonFocusCoroutine(GameObject button)
    {
        // wait for full transition, and another poltergeist effect
        yield return new WaitForSeconds(mButtonsAnimTime + 1);
    }
    #endregion
    #region scene object event functions

    public void PSpacePressed(ParkingSpace pSpace, bool fromButton = false)
    {
        // On touch devices other than TV, taps on the ground already reach this method through
        // Update, so button events are ignored there.
        if (fromButton && Input.touchSupported && !GamePlatform.IsTV)
            return;
        
        if (hasTestDrive)
        {
            // During a test drive, selecting a space first asks the player to give it up. Continue
            // clears the test-drive keys and removes the crate, then selects as usual; Cancel
            // leaves everything as it was.
            GameScene.ShowMessageBoxOKCancel("Alert".l(), "TestDriveLostWarning".l("Offers"), "Continue".l(), "Cancel".l(),
                delegate(string deleg)
                {
                    if (deleg == "Continue".l())
                    {
                        hasTestDrive = false;
                        PlayerVault.DeleteKey("TestDrive");
                        PlayerVault.DeleteKey("TestDriveAlert");
                        
                        if (CrateForTestDrive != null)
                        {
                            Destroy(CrateForTestDrive.gameObject);
                        }
                        
                        if (pSpace.carPrefab.IsUnlocked)
                        {
                            CarParkElementsManager.current.UncheckAll();
            
                            BuyOrGoIcon.SetActive(true);
                            BuyOrGoText.gameObject.SetActive(false);
                            
                            mSelectedParkingSpace = pSpace;
                            pSpace.btn.image.sprite = CarParkElementsManager.current.Checked;
                            if (GamePlatform.HasKeyInput)
                            {
                                EventSystem.current.SetSelectedGameObject(BuyStartButtonATV.gameObject);
                            }
                            else
                            {
                                EventSystem.current.SetSelectedGameObject(BuyStartButton.gameObject);
                            }
                        }
                        else
                        {
                            CarParkElementsManager.current.UncheckAll();
                            mSelectedParkingSpace = pSpace;
                            
                            BuyOrGoIcon.SetActive(false);
                            BuyOrGoText.gameObject.SetActive(true);
                            BuyOrGoText.text = string.Format("{0:#,0}", mSelectedParkingSpace.carPrefab.unlockPrice);
                            
                            
                            if (GamePlatform.HasKeyInput)
                            {
                                EventSystem.current.SetSelectedGameObject(BuyStartButtonATV.gameObject);
                            }
                            else
                            {
                                EventSystem.current.SetSelectedGameObject(BuyStartButton.gameObject);
                            }
                            pSpace.btn.image.sprite = CarParkElementsManager.current.Checked;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            );
        }
        else
        {
            
            // The selection is stored and marked; the start button shows the go icon for an
            // unlocked car or the price for a locked one, and takes controller focus.
            if (pSpace.carPrefab.IsUnlocked)
            {
                CarParkElementsManager.current.UncheckAll();
            
                BuyOrGoIcon.SetActive(true);
                BuyOrGoText.gameObject.SetActive(false);
                
                mSelectedParkingSpace = pSpace;
                pSpace.btn.image.sprite = CarParkElementsManager.current.Checked;
                if (GamePlatform.HasKeyInput)
                {
                    EventSystem.current.SetSelectedGameObject(BuyStartButtonATV.gameObject);
                }
                else
                {
                    EventSystem.current.SetSelectedGameObject(BuyStartButton.gameObject);
                }
            }
            else
            {
                CarParkElementsManager.current.UncheckAll();
                mSelectedParkingSpace = pSpace;
                
                BuyOrGoIcon.SetActive(false);
                BuyOrGoText.gameObject.SetActive(true);
                BuyOrGoText.text = string.Format("{0:#,0}", mSelectedParkingSpace.carPrefab.unlockPrice);
                
                
                if (GamePlatform.HasKeyInput)
                {
                    EventSystem.current.SetSelectedGameObject(BuyStartButtonATV.gameObject);
                }
                else
                {
                    EventSystem.current.SetSelectedGameObject(BuyStartButton.gameObject);
                }
                pSpace.btn.image.sprite = CarParkElementsManager.current.Checked;
            }
        }
        
        
    }

    public void playerCarSpawnOffer(PlayerCar prefab)
    {
        // Swaps the shown car for the given prefab, with crate and path chosen by hasTestDrive.
        CreateCar(prefab);
    }
    
    public IEnumerator CrateAnimFinished()
    {
        MainMenuGroup.SetActive(false);
        if (!GamePlatform.HasKeyInput)
        {
            // MainMenuGroup now points at the shop group, so later Update code that shows
            // MainMenuGroup acts on that group.
            MainMenuGroup = ShopMenuGroup;
        }
        else
        {
            MainMenuGroup = ATVShopMenuGroup;
        }
        CrateAnimStarted = true;
        
        // The race is queued 0.7 s later; Update starts it once mode is Default and no transition
        // runs.
        yield return new WaitForSeconds(0.7f);
        
        crateDestroyed = true;
        StartQueued = true;
    }

    #endregion
}
