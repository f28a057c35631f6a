// The garage's cars in a run, each with its ability: boost, pickup blast, tank gun, ice-truck
// cones and jumps, cop siren and chase, hacking, hovercraft blow, and dynamite after a crash.
using UnityEngine;
using Xunit;

public class CarTests
{
    /// <summary>
    /// A player who has played before (no tutorial) with the model unlocked and chosen, the run
    /// started from the menu and the car out on the road.
    /// </summary>
    static PlayerCar Drive(string model)
    {
        TestGame.Fresh();
        PlayerVault.AddToSet("UnlockedCars", model);
        PlayerVault.SetString("CarModel", model);
        PlayerVault.SetLong("GameTime", 100);
        Engine.LoadScene(0);
        Host.Frames(1);
        TestGame.Run("click Go");
        for (int i = 0; i < 300 && PlayerCar.active.car.BahnPosition <= 0; i++)
        {
            Host.Frames(1);
        }
        Assert.True(PlayerCar.active.car.BahnPosition > 0 && PlayerCar.active.modelName == model);
        return PlayerCar.active;
    }

    /// <summary>
    /// A traffic car of that type, put on the road that far ahead of the player (behind if negative).
    /// </summary>
    static Car Put(string name, float ahead, int lane)
    {
        Car player = PlayerCar.active.car;
        return Autobahn.Instance.CreateCar(Autobahn.Instance.cars.Find(c => c.name == name), player.BahnPosition + ahead, lane);
    }

    static void DoubleTap()
    {
        Touch t = new Touch();
        t.position = new Vector2(640f, 360f);
        t.tapCount = 2;
        t.phase = TouchPhase.Began;
        Engine.SetTouches(t);
        Host.Frames(1);
        t.phase = TouchPhase.Ended;
        Engine.SetTouches(t);
        Host.Frames(1);
        Engine.SetTouches();
    }

    static bool HasButton(string name)
    {
        return Host.Buttons().Exists(b => b.gameObject.name == name);
    }

    [Fact]
    public void BoostJumpsFallsBackAndExplodesInACrash()
    {
        PlayerCar p = Drive("Coupe");
        float controlled = p.ControlledSpeed;
        TestGame.Run("key Space", "frames 50");
        Assert.True(p.car.speed > 200f, "boost " + p.car.speed);
        TestGame.Run("key RightArrow", "frames 10");
        Assert.True(p.car.HasCrashed);
        Assert.NotNull(p.GetComponentInChildren<Explosion>());
        TestGame.Run("frames 120");
        Assert.Equal(controlled, p.car.speed, 1);
        TestGame.NoExceptions();
    }

    [Fact]
    public void BoostBySwipeUpAndDoubleTap()
    {
        PlayerCar p = Drive("Coupe");
        TestGame.Run("swipe 640 360 0 200", "frames 10");
        Assert.True(p.car.speed > p.ControlledSpeed + 20f, "swipe " + p.car.speed);
        TestGame.Run("frames 150");
        Assert.False(p.car.speed > p.ControlledSpeed + 20f);
        DoubleTap();
        TestGame.Run("frames 10");
        Assert.True(p.car.speed > p.ControlledSpeed + 20f, "double tap " + p.car.speed);
        TestGame.NoExceptions();
    }

    [Fact]
    public void PickupExplodesAndThrowsNearbyCars()
    {
        PlayerCar p = Drive("Pickup");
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
        Assert.True(first.HasCrashed);
        Car second = Put("Compact", 40f, p.car.Lane);
        TestGame.Run("tap 640 360", "frames 5");
        Assert.False(second.HasCrashed);
        TestGame.Run("frames 150", "click Action", "frames 5");
        Assert.True(second.HasCrashed);
        Assert.True(p.damageCaused > 0f);

        p.car.Crash(0f);
        for (int i = 0; i < 20 && !PlayerVault.KeyExists("BestCrashSecret"); i++)
        {
            Host.Frames(60);
        }
        Assert.Equal((long)p.damageCaused, PlayerVault.GetLong("BestCrashSecret"));
        Assert.Equal(0L, PlayerVault.GetLong("BestCrash"));
        TestGame.NoExceptions();
    }

    [Fact]
    public void IceTruckConesAndJumpsPayCoins()
    {
        PlayerCar p = Drive("IceTruck");
        IceCreamCone cone = Object.FindObjectOfType<IceCreamCone>();
        Assert.NotNull(cone);
        long coins = (long)p.coinsCollected;
        cone.GetComponent<Collectable>().OnTriggerEnter(p.GetComponent<Collider>());
        Assert.Equal(coins + 10, (long)p.coinsCollected);

        Put("Compact", 9f, p.car.Lane);
        TestGame.Run("key Space", "frames 120");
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

        p = Drive("Sedan");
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
        TestGame.Run("frames 2");
        GroundEffect marker = Object.FindObjectOfType<GroundEffect>();
        Assert.True(marker != null && marker.toFollow == target.meshTransform);
        Assert.True((marker.transform.position - target.meshTransform.position).magnitude < 0.5f);
        TestGame.Run("click Action", "frames 240");
        Hackervan van = p.GetComponent<Hackervan>();
        Assert.True(van.HasHacked);
        Assert.Equal("Pickup", p.car.carType);
        Assert.NotNull(p.GetComponent<Pickup>());
        Assert.False(target.gameObject.activeSelf);
        TestGame.NoExceptions();
    }

    [Fact]
    public void HovercraftBlowsCarsBehindAside()
    {
        PlayerCar p = Drive("Hovercraft");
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
        TestGame.Fresh();
        PlayerVault.SetLong("Coins", 100);
        PlayerVault.SetLong("GameTime", 100);
        TestGame.Run("click BuyDynamite", "click BuyDynamite");
        Assert.Equal(2L, PlayerVault.GetLong("Dynamite"));
        TestGame.Run("click Go", "frames 180", "key RightArrow", "frames 30");
        PlayerCar p = PlayerCar.active;
        Assert.True(p.car.HasCrashed);
        TestGame.Run("key Return");
        Assert.Equal(1L, PlayerVault.GetLong("Dynamite"));
        TestGame.Run("click Dynamite");
        Assert.Equal(0L, PlayerVault.GetLong("Dynamite"));
        Assert.Equal(2, System.Linq.Enumerable.Count(Object.FindObjectsOfType<Explosion>(), e => e.name.StartsWith("TNTExplosion")));
        Assert.False(HasButton("Dynamite"));
        TestGame.Run("key Return");
        Assert.Equal(0L, PlayerVault.GetLong("Dynamite"));
        TestGame.NoExceptions();
    }
}
