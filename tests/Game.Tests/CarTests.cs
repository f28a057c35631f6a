// The garage's cars in a run, each with its ability: boost, pickup blast, tank gun, ice-truck
// cones and jumps, cop siren and chase, hacking, hovercraft blow, and dynamite after a crash; crates
// and trucks on the road.
using System.Linq;
using PathologicalGames;
using UnityEngine;
using Xunit;

public class CarTests
{
    // The menu of a player who has played before (no tutorial), the model unlocked and chosen
    // or won for a test drive.
    static void Menu(string model, bool testDrive = false)
    {
        TestGame.Fresh();
        if (testDrive)
        {
            PlayerVault.SetString("TestDrive", model);
        }
        else
        {
            PlayerVault.AddToSet("UnlockedCars", model);
            PlayerVault.SetString("CarModel", model);
        }
        PlayerVault.SetLong("GameTime", 100);
        Engine.LoadScene(0);
        Host.Frames(1);
    }

    // The run started from the menu, the car out on the road and no traffic near it.
    static PlayerCar Drive(string model, int frames = 0, bool testDrive = false)
    {
        Menu(model, testDrive);
        TestGame.Run("click Go");
        TestGame.Until(() => PlayerCar.active.car.BahnPosition > 0, 300);
        Host.Frames(frames);
        Assert.True(PlayerCar.active.car.BahnPosition > 0 && PlayerCar.active.modelName == model);
        TestGame.ClearTraffic(100f);
        return PlayerCar.active;
    }

    // A traffic car put that far ahead of the player (behind if negative).
    static Car Put(string name, float ahead, int lane)
    {
        Car player = PlayerCar.active.car;
        Car prefab = Autobahn.Instance.cars.Find(c => c.name == name) ?? Autobahn.Instance.trucks.Find(c => c.name == name);
        return Autobahn.Instance.CreateCar(prefab, player.BahnPosition + ahead, lane);
    }

    // A truck driving slowly 30 ahead in the Sedan's lane.
    static Car TruckAhead(string name)
    {
        Car truck = Put(name, 30f, Drive("Sedan").car.Lane);
        truck.speed = 5f;
        return truck;
    }

    static bool HasButton(string name)
    {
        return Host.Buttons().Exists(b => b.gameObject.name == name);
    }

    static bool Boosting(PlayerCar p)
    {
        return p.car.speed > p.ControlledSpeed + 20f;
    }

    [Fact]
    public void BoostJumpsExplodesInACrashAndFallsBack()
    {
        PlayerCar p = Drive("Coupe");
        float controlled = p.ControlledSpeed;
        TestGame.Run("key Space", "frames 20");
        Assert.True(Boosting(p));
        // Off the road while boosting: a crash with an explosion on the car.
        TestGame.Run("key RightArrow");
        Assert.True(TestGame.Until(() => p.GetComponentsInChildren<Explosion>().Any(e => e.name.StartsWith("CrashExplosion")), 10));
        Assert.True(p.car.HasCrashed);
        TestGame.Run("frames 200");
        Assert.Equal(controlled, p.car.speed, 1);
        TestGame.NoExceptions();
    }

    [Fact]
    public void BoostBySwipeUpOrDoubleTap()
    {
        PlayerCar p = Drive("Coupe");
        TestGame.Run("swipe 640 360 0 200", "frames 5");
        Assert.True(Boosting(p));

        p = Drive("Coupe");
        TestGame.Run("tap 640 360", "tap 640 360", "frames 5");
        Assert.True(Boosting(p));
        TestGame.NoExceptions();
    }

    [Fact]
    public void AbilitiesWaitWhileThePauseMenuShowsAndPadButtonsCountOnlyOnTV()
    {
        PlayerCar p = Drive("Coupe");
        TestGame.Run("click Pause", "key Space", "click Resume", "frames 20");
        Assert.False(Boosting(p));

        // On a phone, a pad's third action or right trigger does not set the pickup off.
        p = Drive("Pickup");
        TestGame.Run("key C", "key E", "click Pause", "key Space", "click Resume", "frames 5");
        Assert.False(p.car.HasCrashed);

        p = Drive("IceTruck");
        TestGame.Run("click Pause", "key Space", "click Resume", "frames 5");
        Assert.False(p.car.spinning);
        TestGame.NoExceptions();
    }

    [Fact]
    public void PickupExplodesAndThrowsNearbyCars()
    {
        PlayerCar p = Drive("Pickup");
        // A pooled car put right beside it (reused from the cleared traffic).
        Car near = Put("Compact", 8f, p.car.Lane - 1);
        Assert.True(HasButton("Dynamite"));
        TestGame.Run("key Space", "frames 30");
        Assert.True(p.car.HasCrashed && near.HasCrashed);
        Assert.True(p.damageCaused > 0f);
        Assert.True(near.GetComponent<Rigidbody>().velocity.magnitude > 1f);
        TestGame.NoExceptions();
    }

    [Fact]
    public void TankShootsReloadsAndKeepsItsOwnBest()
    {
        PlayerCar p = Drive("Tank");
        Car first = Put("Compact", 40f, p.car.Lane);
        TestGame.Run("tap 640 360", "frames 5");
        // The shell's hit explodes on the car.
        Assert.True(first.HasCrashed);
        Assert.Contains(PoolManager.Pools["Shuriken"].GetComponentsInChildren<Transform>(), t => t.name.StartsWith("ExplosionFx")
            && (t.position - first.transform.position).magnitude < 10f);
        // Reloading: the HUD's action does not fire and hides until the gun is ready again.
        Car second = Put("Compact", 40f, p.car.Lane - 1);
        TestGame.Run("key LeftArrow", "frames 30", "click Action", "frames 5");
        Assert.False(second.HasCrashed);
        Assert.False(HasButton("Action"));
        TestGame.Run("frames 120");
        Assert.True(HasButton("Action"));
        TestGame.Run("click Action", "frames 5");
        Assert.True(second.HasCrashed);

        p.car.Crash(0f);
        TestGame.Until(() => PlayerVault.GetLong("BestCrashSecret") != 0, 1200);
        Assert.Equal((long)p.damageCaused, PlayerVault.GetLong("BestCrashSecret"));
        Assert.Equal(0L, PlayerVault.GetLong("BestCrash"));
        TestGame.NoExceptions();
    }

    [Fact]
    public void IceTruckConesAndJumpsPayCoins()
    {
        PlayerCar p = Drive("IceTruck", 30);
        IceCreamCone cone = Object.FindObjectOfType<IceCreamCone>();
        Assert.NotNull(cone);
        long coins = (long)p.coinsCollected;
        cone.GetComponent<Collectable>().OnTriggerEnter(p.GetComponent<Collider>());
        Assert.Equal(coins + 10, (long)p.coinsCollected);

        // Jumping just before a car.
        Put("Compact", 6.3f, p.car.Lane);
        TestGame.Run("key Space", "frames 36");
        Assert.False(p.car.HasCrashed);
        Assert.Equal(coins + 15, (long)p.coinsCollected);
        TestGame.NoExceptions();
    }

    [Fact]
    public void CopCarClearsTheWayAndTrafficCopsChase()
    {
        PlayerCar p = Drive("CopCar");
        Assert.True(p.GetComponent<CopCar>().siren.isPlaying);
        Car ahead = Put("Compact", 20f, p.car.Lane);
        Car beside = Put("Compact", 20f, p.car.Lane - 1);
        TestGame.Run("frames 30");
        Assert.True(ahead.speed > ahead.initialSpeed, "make way " + ahead.speed);
        Assert.True(beside.speed < beside.initialSpeed, "brake " + beside.speed);

        p = Drive("Sedan", 40);
        Car cop = Put("CopCar", -12f, p.car.Lane - 1);
        TestGame.Run("frames 90");
        Assert.True(cop.GetComponent<CopCar>().siren.isPlaying);
        Assert.Equal(p.car.Lane, cop.Lane);
        Assert.True(cop.speed > cop.initialSpeed);
        TestGame.NoExceptions();
    }

    [Fact]
    public void HackervanTakesOverTheCarAheadAndItsAbility()
    {
        PlayerCar p = Drive("Hackervan");
        Car target = Put("Pickup", 20f, p.car.Lane);
        GroundEffect marker = null;
        Assert.True(TestGame.Until(() => (marker = Object.FindObjectOfType<GroundEffect>()) != null && marker.toFollow == target.meshTransform, 90));
        Assert.True(TestGame.Until(() => HasButton("Action"), 2));
        Assert.True((marker.transform.position - target.meshTransform.position).magnitude < 0.5f);
        TestGame.Run("click Action", "frames 240");
        Assert.True(p.GetComponent<Hackervan>().HasHacked);
        Assert.Equal("Pickup", p.car.carType);
        Assert.NotNull(p.GetComponent<Pickup>());
        Assert.False(target.gameObject.activeSelf);
        TestGame.NoExceptions();
    }

    [Fact]
    public void HovercraftBlowsCarsBehindAside()
    {
        PlayerCar p = Drive("Hovercraft", 0, true);
        Assert.True(p.car.meshTransform.gameObject.activeSelf);
        Car behind = Put("Compact", -8f, p.car.Lane - 1);
        TestGame.Run("frames 10");
        Assert.True(behind.HasCrashed);
        Assert.False(p.car.HasCrashed);
        Assert.True(p.damageCaused > 0f);
        TestGame.NoExceptions();
    }

    [Fact]
    public void DynamiteBoughtInTheMenuDetonatesOncePerStick()
    {
        Menu("Sedan");
        PlayerVault.SetLong("Coins", 100);
        TestGame.Run("click BuyDynamite", "click BuyDynamite");
        Assert.Equal(2L, PlayerVault.GetLong("Dynamite"));
        TestGame.Run("click Go", "frames 180", "key RightArrow", "frames 30");
        Assert.True(PlayerCar.active.car.HasCrashed);
        float damage = PlayerCar.active.damageCaused;
        TestGame.Run("key Return");
        Assert.Equal(1L, PlayerVault.GetLong("Dynamite"));
        Assert.True(PlayerCar.active.damageCaused > damage);
        TestGame.Run("click Dynamite");
        Assert.Equal(0L, PlayerVault.GetLong("Dynamite"));
        Assert.False(HasButton("Dynamite"));
        TestGame.Run("key Return");
        Assert.Equal(0L, PlayerVault.GetLong("Dynamite"));
        TestGame.NoExceptions();
    }

    // A loose crate lying on the player's lane that far ahead.
    static Transform Crate(float ahead)
    {
        Car player = PlayerCar.active.car;
        float pos = player.BahnPosition + ahead;
        Vector3 at = Autobahn.Instance.GetPart(pos).GetCarPosition(pos, player.Lane);
        return PoolManager.Pools["CarLoad"].Spawn(HostPrefabs.Current.CrateLoad.transform, at, player.transform.rotation);
    }

    [Fact]
    public void CrateHitAfterItsFirstHalfSecondExplodes()
    {
        // Reached within half a second: the car crashes into it, but it does not go off.
        PlayerCar p = Drive("Sedan");
        Transform crate = Crate(8f);
        TestGame.Run("frames 20");
        Assert.True(p.car.HasCrashed && crate.gameObject.activeSelf);

        p = Drive("Sedan");
        crate = Crate(30f);
        TestGame.Run("frames 50");
        Assert.True(p.car.HasCrashed && !crate.gameObject.activeSelf);
        Assert.Contains(PoolManager.Pools["Shuriken"].GetComponentsInChildren<Transform>(), t => t.name.StartsWith("ExplosionFx"));
        TestGame.NoExceptions();
    }

    [Fact]
    public void TruckHitBreaksLooseAndAWoodTruckCountsForTheForest()
    {
        Car wood = TruckAhead("WoodTruck");
        TestGame.Run("frames 40");
        Assert.True(wood.HasCrashed);
        Assert.False(wood.GetComponent<Truck>().trailer.isKinematic);
        Assert.Equal(4L, PlayerVault.GetLong("AchProgress.SafeTheForest"));
        TestGame.NoExceptions();
    }

    [Fact]
    public void CarTransporterCarriesItsCarsAndDropsThemWhenHit()
    {
        Car truck = TruckAhead("CarTruck");
        CarTruckLoad[] loads = truck.GetComponentsInChildren<CarTruckLoad>();
        Assert.Equal(2, loads.Length);
        TestGame.Run("frames 10");
        // Each load rides with the mesh of the car it picked from its list.
        Assert.All(loads, l => Assert.True(l.cars.Contains(l.mCarPrefab) && l.mCarMesh.prefab == l.mCarPrefab
            && l.mCarMesh.mesh.parent == l.transform && l.mCarMesh.mesh.position == l.transform.position));
        // Hit: each drops its car, crashed, where it rode, and gives the mesh back.
        Assert.True(TestGame.Until(() => truck.HasCrashed, 60));
        Car[] cars = Object.FindObjectsOfType<Car>();
        Assert.All(loads, l => Assert.True(l.mCarMesh == null && cars.Any(c => c.HasCrashed && c.carType == l.mCarPrefab.carType
            && (c.transform.position - l.transform.position).magnitude < 1f)));
        TestGame.NoExceptions();
    }
}
