using System;
using PathologicalGames;
using UnityEngine;
using Xunit;

public class RunTests
{
    static PlayerCar P { get { return PlayerCar.active; } }

    // A fresh save, past the tutorial unless asked for it.
    static void NewGame(bool tutorial = false)
    {
        TestGame.Fresh();
        PlayerVault.SetLong("GameTime", tutorial ? 0 : 100);
        Engine.LoadScene(0);
        Host.Frames(1);
    }

    static int Traffic(int side)
    {
        int n = 0;
        foreach (Car c in UnityEngine.Object.FindObjectsOfType<Car>())
        {
            n += c.playerCar == null && c.Lane * side > 0 ? 1 : 0;
        }
        return n;
    }

    [Fact]
    public void GoTapOrReturnStartsARunOnAnEndlessRoad()
    {
        NewGame(true);
        foreach (string start in new[] { "key Return", "tap 640 400" })
        {
            TestGame.Run(start);
            Assert.True(P.gameStarted, start);
            Engine.LoadScene(0);
            Host.Frames(1);
        }
        TestGame.Run("click Go", "frames 700");
        Car car = P.car;
        Assert.True(car.BahnPosition > 300f && car.Lane == 3 && !car.HasCrashed && car.speed > car.initialSpeed);
        foreach (string label in new[] { "Damage", "Multiplier", "Coins", "Dynamite" })
        {
            Assert.Contains(label, Host.Texts());
        }
        // Road parts and traffic lie ahead; those left behind went back to their pools.
        foreach (string pool in new[] { "Bahn", "Vehicles" })
        {
            int idle = 0;
            float ahead = 0f;
            foreach (Transform t in PoolManager.Pools[pool].transform)
            {
                float z = t.position.z - car.transform.position.z;
                idle += t.gameObject.activeSelf ? 0 : 1;
                ahead = t.gameObject.activeSelf ? Mathf.Max(ahead, z) : ahead;
                Assert.True(!t.gameObject.activeSelf || z > -300f, pool);
            }
            Assert.True(idle > 0 && ahead > 150f, pool);
        }
        // Each part, straight or curved, runs on where the next begins; lanes map back to the road.
        int curves = 0;
        for (AutobahnPart p = Autobahn.Instance.GetPart(car.BahnPosition); p.Next != null; p = p.Next)
        {
            float end = p.Start + p.Length, side;
            curves += p.curved ? 1 : 0;
            Assert.True((p.GetCarPosition(end, -3) - p.Next.GetCarPosition(end, -3)).magnitude < 0.01f);
            Assert.True(Mathf.Abs(p.GetBahnPosition(p.GetCarPosition(end - 5f, 2), out side) - end + 5f) < 0.01f);
            Assert.True(Mathf.Abs(side - 2 * AutobahnPart.LaneWidth) < 0.01f);
        }
        Assert.True(curves > 0);
        TestGame.NoExceptions();
    }

    [Fact]
    public void KeysAndSwipesChangeLanesAndTheEdgeCrashes()
    {
        NewGame();
        TestGame.Run("click Go", "frames 160");
        string[] moves = { "key LeftArrow", "swipe 640 400 -200 0", "swipe 640 400 200 0", "key D" };
        int[] lanes = { 2, 1, 2, 3 };
        for (int i = 0; i < moves.Length; i++)
        {
            TestGame.Run(moves[i], "frames 30");
            Assert.Equal(lanes[i], P.car.Lane);
        }
        Assert.False(P.car.HasCrashed);
        TestGame.Run("key RightArrow", "frames 10");
        Assert.True(P.car.HasCrashed);
        TestGame.NoExceptions();
    }

    [Fact]
    public void DrivingIntoTrafficCrashesAndScoresTheChain()
    {
        NewGame();
        TestGame.Run("click Go");
        Assert.True(TestGame.Until(() => P.car.HasCrashed, 900));
        float first = P.damageCaused;
        Assert.True(first > 0f && P.DamageMultiplicator > 1f);
        Host.Frames(300);
        CrashCamController cam = CrashCamController.Instance;
        Assert.True(cam.crashStarted && cam.target != null);
        // More hits on the wrecks add damage; the HUD and the hit list show it.
        Assert.True(P.damageCaused > first);
        Assert.Contains(string.Format("{0:#,0}", (long)P.damageCaused), Host.Texts());
        Assert.Equal(1f, HitList.Instance.hitListPanelCanvasGroup.alpha);
        Assert.True(HitList.Instance.rows[0].transform.childCount > 0);
        TestGame.NoExceptions();
    }

    [Fact]
    public void CrashCameraBacksOffATargetTooCloseAndClosesInFromTheStart()
    {
        TestGame.Fresh();
        CrashCamController cam = CrashCamController.Instance;
        Transform rig = cam.controlledTransform;
        Transform target = new GameObject("Target").transform;
        cam.target = target;
        cam.crashStarted = true;
        // Turned round to face a target 5 behind it, far from where the player crashed: it backs off.
        Vector3 start = rig.position;
        target.position = start + new Vector3(0f, 0f, -5f);
        rig.rotation = Quaternion.LookRotation(target.position - start);
        cam.playerPosition = start + new Vector3(1000f, 0f, 0f);
        Host.Frames(1);
        Assert.True((rig.position - target.position).magnitude > 5.05f);
        // Still where the player crashed, facing a target 40 behind it: it moves up and towards it.
        rig.position = cam.playerPosition = start;
        target.position = start + new Vector3(0f, 0f, -40f);
        rig.rotation = Quaternion.LookRotation(target.position - start);
        Host.Frames(1);
        Assert.True(rig.position.z < start.z - 0.05f && rig.position.y > start.y);
        TestGame.NoExceptions();
    }

    [Fact]
    public void CarsCrashWithoutACrashSoundOrAPlayerCar()
    {
        NewGame();
        TestGame.Run("click Go", "frames 160");
        // The player's car, with no crash sound of its own, into a car stopped in its lane.
        P.car.carInfo.crashSounds = null;
        Car stopped = Autobahn.Instance.CreateCar(Autobahn.Instance.cars[0], P.car.BahnPosition + 12f, P.car.Lane);
        stopped.speed = 0f;
        Assert.True(TestGame.Until(() => P.car.HasCrashed, 120));
        Assert.True(stopped.HasCrashed && P.damageCaused > 0f);

        // No player car yet, as before the first one is made active: a car in a lane still crashes
        // and leaves it.
        Car car = Array.Find(UnityEngine.Object.FindObjectsOfType<Car>(), c => c.playerCar == null && c.LaneEntry != null);
        typeof(PlayerCar).GetField("msActive", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        car.Crash(10f);
        Assert.True(car.HasCrashed && car.LaneEntry == null);
        TestGame.NoExceptions();
    }

    [Fact]
    public void AnOncomingLaneUnblockedKeepsItsCarsDrivingTheirWay()
    {
        NewGame();
        TestGame.Run("click Go", "frames 160");
        Lane lane = Autobahn.Instance.GetLane(-2);
        Assert.NotNull(lane.First);
        Autobahn.Instance.UnblockLane(-2);
        for (Lane.CarEntry it = lane.First; it != null; it = it.Next)
        {
            Assert.True(it.Car.speed > 0f);
        }
        TestGame.NoExceptions();
    }

    // Past the start, off the right edge, until the wreck rests; returns the coins gained.
    static long CrashToGameOver()
    {
        TestGame.Run("frames 160", "key RightArrow");
        Assert.True(TestGame.Until(() => P.GameOver, 1500));
        // The run's achievements show first, each until tapped.
        GameOverCanvas canvas = GameOverMenu.Instance.canvas;
        for (int i = 0; i < 600 && !canvas.contentPanel.gameObject.activeInHierarchy; i++)
        {
            Host.Run(Host.Buttons().Exists(b => b.name == "TapToContinue") ? "click TapToContinue" : "frames 1");
        }
        Host.Frames(30);
        Assert.Contains("Game Over", Host.Texts());
        Assert.Contains(string.Format("$ {0:#,0}", (long)P.damageCaused), Host.Texts());
        // The run's coins with the achievements' rewards.
        long coins = P.coinsCollected + P.coinsEarned;
        Assert.Equal(coins.ToString(), canvas.CoinsEarned.text);
        return coins;
    }

    [Fact]
    public void GameOverShowsTheRunSavesItAndLeadsToTheNextRunOrTheMenu()
    {
        NewGame();
        PlayerVault.SetLong("GamesPlayed", 4);
        PlayerVault.SetLong("Coins", 10);
        // No reward video offers in these two games.
        PlayerVault.SetLong("PreGameOfferGame", 4);
        PlayerVault.SetLong("PostGameOfferGame", 5);
        TestGame.Run("click Go");
        P.coinsCollected = 7;
        long gained = CrashToGameOver();
        long collected = P.coinsCollected;
        long damage = (long)P.damageCaused;
        TestGame.Run("click Play", "frames 120");
        Assert.True(P.gameStarted && !P.GameOver);
        gained += CrashToGameOver();
        collected += P.coinsCollected;
        long best = Math.Max(damage, (long)P.damageCaused);
        TestGame.Run("click GameOverBack", "frames 60");
        Assert.Contains("Tap to race", Host.Texts());
        Assert.False(P.gameStarted);
        // Saved: a new start reads the two runs back.
        TestGame.Restart();
        Assert.Equal(best, PlayerVault.GetLong("BestCrash"));
        Assert.True(PlayerVault.GetLong("Best") > 0);
        Assert.Equal(6L, PlayerVault.GetLong("GamesPlayed"));
        Assert.True(PlayerVault.GetLong("GameTime") > 100);
        Assert.Equal(collected, PlayerVault.GetLong("CoinsCollected"));
        Assert.Equal(10 + gained, PlayerVault.GetLong("Coins"));
        TestGame.NoExceptions();
    }

    [Fact]
    public void PauseStopsTimeAndResumeRestartAndBackWork()
    {
        NewGame();
        // The system pausing the application pauses the run.
        TestGame.Run("click Go", "frames 160", "pause", "resume");
        Assert.True(PauseMenu.Instance.pausedBySystem);
        float pos = P.car.BahnPosition;
        TestGame.Run("frames 60");
        Assert.True(Time.timeScale == 0f && P.car.BahnPosition == pos);
        Assert.Contains("Paused", Host.Texts());
        TestGame.Run("click Resume", "frames 30");
        Assert.DoesNotContain("Paused", Host.Texts());
        Assert.False(PauseMenu.Instance.pausedBySystem);
        Assert.True(P.car.BahnPosition > pos);
        TestGame.Run("click Pause", "click Restart", "frames 60");
        Assert.True(P.gameStarted && P.car.BahnPosition < pos);
        // The reload's screen comes after its Start: none of the garage's or shop's buttons beside the menu's.
        string reload = TestGame.Run("click Pause", "click PauseBack");
        Assert.DoesNotContain("[GarageBack]", reload);
        Assert.StartsWith("no button", Host.Run("click ShopBack"));
        Assert.EndsWith("buttons: [Go] [Garage] [Shop] [Me] [Leaderboards] [Offers] [Sound] [BuyDynamite]", TestGame.Run("frames 60"));
        TestGame.Run("pause", "resume");
        Assert.False(P.gameStarted);
        Assert.Contains("Tap to race", Host.Texts());
        Assert.DoesNotContain("Paused", Host.Texts());
        TestGame.NoExceptions();
    }

    [Fact]
    public void ATimedLockEndsWhilePausedAndAReleasedNamedLockLocksAgain()
    {
        TestGame.Fresh();
        TimeManager.Lock timed = TimeManager.CreateLock();
        timed.timeout = 1f;
        timed.LockTime();
        Host.Frames(30);
        Assert.True(TimeManager.IsPaused);
        Host.Frames(60);
        Assert.False(TimeManager.IsPaused);

        TimeManager.LockTime("Achievements").Unlock();
        TimeManager.LockTime("Achievements");
        Assert.True(TimeManager.IsPaused && Time.timeScale == 0f);
        TimeManager.UnlockTime("Achievements");
        Assert.False(TimeManager.IsPaused);
        TestGame.NoExceptions();
    }

    [Fact]
    public void TheFirstRunIsTheTutorialWithCoinsOnTheStartLane()
    {
        NewGame(true);
        TestGame.Run("click Go");
        // The first coins come on the start lane, each adding its amount to the HUD; no traffic on
        // its side of the road.
        long last = 0;
        for (int i = 0; i < 900 && last < 3; i++)
        {
            Host.Frames(1);
            Assert.Contains((long)P.coinsCollected - last, new long[] { 0, 1, 5 });
            last = P.coinsCollected;
        }
        Assert.Equal("3", PlayerHUD_uGUI.Instance.coinsLabel.text);
        Assert.True(Autobahn.Instance.tutorialMode && P.car.Lane == 3);
        Assert.True(Traffic(1) == 0 && Traffic(-1) > 0);
        Assert.True(Tooltip.Instance.switchLaneArrow.gameObject.activeSelf);
        TestGame.Run("key LeftArrow", "frames 30", "key LeftArrow", "frames 30");
        Assert.False(Autobahn.Instance.tutorialMode);
        Assert.True(TestGame.Until(() => Traffic(1) > 0, 600));
        TestGame.NoExceptions();
    }

    [Fact]
    public void AWreckInTheWaterSinksAndIsCounted()
    {
        NewGame();
        TestGame.Run("click Go", "frames 160", "key RightArrow", "frames 10");
        Assert.True(P.car.HasCrashed);
        // The wreck stops at the road's edge; put it down over the water beside the road.
        Rigidbody wreck = P.GetComponent<Rigidbody>();
        wreck.velocity = Vector3.zero;
        wreck.transform.position = new Vector3(50f, 1f, wreck.position.z);
        Host.Frames(150);
        Assert.True(wreck.position.y < WaterController.waterLevel);
        Assert.Equal(1, P.carsInWater);
        TestGame.NoExceptions();
    }

    static int Ripples()
    {
        int n = 0;
        foreach (ParticleEmitter ripple in WaterController.active.GetComponentsInChildren<ParticleEmitter>())
        {
            n += ripple.emit ? 1 : 0;
        }
        return n;
    }

    [Fact]
    public void ABodyLiftedOutOfTheWaterTakesItsRippleAndLeavesTheOthersTheirForces()
    {
        TestGame.Fresh();
        // Three crates alike, half in the lake beside the road: each makes a ripple.
        Vector3 lake = UnityEngine.Object.FindObjectOfType<WaterSurface>().transform.position;
        Rigidbody[] crates = new Rigidbody[3];
        for (int i = 0; i < 3; i++)
        {
            Transform crate = PoolManager.Pools["CarLoad"].Spawn(HostPrefabs.Current.CrateLoad.transform, lake + new Vector3(40f + 5f * i, -0.5f, 0f), Quaternion.identity);
            crates[i] = crate.GetComponent<Rigidbody>();
        }
        Host.Frames(3);
        Assert.Equal(3, Ripples());
        // The first lifted clear of the water: its ripple stops; the other two still move alike.
        crates[0].position += new Vector3(0f, 20f, 0f);
        Host.Frames(2);
        Assert.Equal(2, Ripples());
        Assert.Equal(crates[1].velocity.y, crates[2].velocity.y);
        TestGame.NoExceptions();
    }

    [Fact]
    public void CargoOfACarHitHardExplodes()
    {
        NewGame();
        TestGame.Run("click Go", "frames 160");
        Car pickup = Autobahn.Instance.cars.Find(c => c.carType == "Pickup");
        Autobahn.Instance.CreateCar(pickup, P.car.BahnPosition + 12f, 3).speed = 5f;
        Assert.True(TestGame.Until(() => P.car.HasCrashed, 60));
        Host.Frames(5);
        // The crate came from the CarLoad pool, exploded and went back to it.
        Transform pool = PoolManager.Pools["CarLoad"].transform;
        Assert.True(pool.childCount == 1 && !pool.GetChild(0).gameObject.activeSelf);
        Assert.Contains(PoolManager.Pools["Shuriken"].GetComponentsInChildren<Transform>(), t => t.name.StartsWith("ExplosionFx"));
        TestGame.NoExceptions();
    }
}
