// The game scene's prefabs, built once per engine run under Engine.PrefabHolder (inactive, so they
// never run): road parts, traffic cars and trucks, the garage's player cars with their abilities,
// collectables, effects, sounds and texts. Art is a blank placeholder.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static HostBuild;

/// <summary>
/// Holds references to the game scene's prefab objects, all filled by Build. Get creates one set
/// per engine run, and scene code reads the prefabs from these fields.
/// </summary>
public class HostPrefabs
{
    /// <summary>
    /// The cached set for this engine run. Host.Start sets it to null, so the next Get builds a
    /// fresh set.
    /// </summary>
    public static HostPrefabs Current;

    /// <summary>
    /// The "GamePrefabs" object under Engine.PrefabHolder. Get treats a null Holder as a stale set,
    /// so this field is also how a destroyed set is detected.
    /// </summary>
    public Transform Holder;
    public Transform PartOpen, PartOpenToBase, PartBase, PartBaseStretched, PartBridge, PartCurve15, PartParkingSpace;
    public Collectable Coin, CoinStack;
    public GameObject Cone;
    public Transform Tree;
    /// <summary>
    /// The seven traffic cars, in the order BuildTraffic makes them: Compact, Van, Atilog, Cubara,
    /// Liga, CopCar, Pickup.
    /// </summary>
    public List<Car> Cars = new List<Car>();
    public List<Car> Trucks = new List<Car>();
    /// <summary>
    /// The eight garage cars in garage order, from Sedan (price 0) to Tank (price 25000).
    /// </summary>
    public List<PlayerCar> PlayerCars = new List<PlayerCar>();
    public SoundEffect Sound;
    public SoundEffectSet CrashSounds, CoinSounds, EarnSounds, SplashSounds;
    public GameObject ExplosionFx, SmallExplosion, WaterSplash;
    public ParticleEmitter Sparks, Ripple;
    public Explosion TntExplosion, CrashExplosion, PickupExplosion, TankHit;
    public CoinsEarnedText CoinsText;
    public TextMesh InfoText;
    public CarLoadInstance CrateLoad;
    public GameObject TestDriveCrate, HitListItem, AchievementUnlocked, AchievementLocked;
    public GameObject HackParticles, HackGround;
    /// <summary>
    /// Traffic and Truck each add one sprite, so the ten sprites follow the seven Cars and then the
    /// three Trucks, each named like its car.
    /// </summary>
    public List<Sprite> CarSprites = new List<Sprite>();

    /// <summary>
    /// The prefabs for this engine run; built again after Engine.Reset destroyed them.
    /// </summary>
    public static HostPrefabs Get()
    {
        // ClearArt runs before the rebuild, so placeholder clips, textures and materials cached
        // for the old set are made again instead of reused.
        if (Current == null || Current.Holder == null)
        {
            ClearArt();
            Current = new HostPrefabs();
            Current.Build();
        }
        return Current;
    }

    /// <summary>
    /// Every prefab that Build makes goes under Holder, except the UI elements, which Ui parents to
    /// Holder directly.
    /// </summary>
    GameObject Prefab(string name)
    {
        return Obj(name, Holder);
    }

    /// <summary>
    /// The order matters because later builders read fields that earlier ones set. Collectables use
    /// CoinSounds and CoinsText, traffic uses CrateLoad and PickupExplosion, and the garage uses
    /// TntExplosion, CrashExplosion, SmallExplosion, TankHit and HackParticles.
    /// </summary>
    void Build()
    {
        Holder = Obj("GamePrefabs", Engine.PrefabHolder).transform;
        BuildEffects();
        BuildRoad();
        BuildCollectables();
        BuildTraffic();
        BuildPlayerCars();
        BuildUi();
    }

    // ---- sounds, effects, texts ----

    SoundEffectSet Sounds(string name)
    {
        // A SoundEffectSet with one placeholder clip named like the set, played through the shared
        // Sound prefab. Sound must be assigned before this is called.
        GameObject go = Prefab(name);
        return Add<SoundEffectSet>(go, "soundEffect", Sound, "audioClips", new[] { Clip(name) });
    }

    /// <summary>
    /// The auto flag sets both autoExplode and autoDestroy. The clip takes the explosion's name,
    /// and ExplosionFx must already exist.
    /// </summary>
    Explosion MakeExplosion(string name, float radius, float force, bool auto)
    {
        GameObject go = Prefab(name);
        Add<SoundEffectSet>(go, "soundEffect", Sound, "audioClips", new[] { Clip(name) });
        return Add<Explosion>(go, "autoExplode", auto, "autoDestroy", auto, "explosion", ExplosionFx,
            "explosionRadius", radius, "explosionForce", force);
    }

    void BuildEffects()
    {
        GameObject sound = Prefab("SoundEffect");
        // The AudioSource is added before the SoundEffect that uses it. playOnAwake is off, so
        // copies stay silent until played.
        Add<AudioSource>(sound, "playOnAwake", false);
        Sound = Add<SoundEffect>(sound);
        CrashSounds = Sounds("CrashSounds");
        CoinSounds = Sounds("CoinSounds");
        EarnSounds = Sounds("EarnSounds");
        SplashSounds = Sounds("SplashSounds");

        ExplosionFx = Prefab("ExplosionFx");
        Add<ParticleSystem>(ExplosionFx);
        Add<AutoDespawn>(ExplosionFx, "despawnTime", 3f);
        WaterSplash = Prefab("WaterSplash");
        Add<ParticleSystem>(WaterSplash);
        Add<AutoDestruct>(WaterSplash, "despawnTime", 3f);

        // Sparks is the emitter that Info hands to every CarInfo.
        GameObject sparks = Prefab("Sparks");
        Sparks = Add<ParticleEmitter>(sparks);
        Add<AutoDespawn>(sparks, "despawnTime", 1f);
        Ripple = Add<ParticleEmitter>(Prefab("Ripple"));

        SmallExplosion = Prefab("SmallExplosionWithSmoke");
        Add<ParticleSystem>(SmallExplosion);
        // A Light on a child, flashed by LightFlash for 0.1 s, sits inside the small explosion
        // with smoke.
        GameObject flash = Obj("Flash", SmallExplosion.transform);
        Add<Light>(flash);
        Add<LightFlash>(flash, "duration", 0.1f);

        // Radius and force per explosion: TNT 15/3000, crash 10/3000, pickup 20/4000, tank hit
        // 8/3000. Only TankHit is made with auto off.
        TntExplosion = MakeExplosion("TNTExplosion", 15f, 3000f, true);
        CrashExplosion = MakeExplosion("CrashExplosion", 10f, 3000f, true);
        PickupExplosion = MakeExplosion("PickupExplosion", 20f, 4000f, true);
        TankHit = MakeExplosion("TankHit", 8f, 3000f, false);

        GameObject text = Prefab("CoinsEarnedText");
        // The coin model sits 1.5 to the right of the label. The label is an EasyFontTextMesh,
        // which Host.Texts lists only while it is enabled and in the game camera's view.
        GameObject coin = Obj("Coin", text.transform, new Vector3(1.5f, 0f, 0f));
        Visual(coin, "Coin");
        GameObject label = Obj("Label", text.transform);
        CoinsText = Add<CoinsEarnedText>(text, "coin", coin.transform, "text", Add<EasyFontTextMesh>(label), "coinOffsetExtra", 0.5f);

        // A TextMesh, which Host.Texts lists only while it lies in the camera's view.
        InfoText = Add<TextMesh>(Prefab("InfoText"));

        GameObject crate = Prefab("CrateLoad");
        Visual(crate, "Crate");
        // A 50 kg non-kinematic body. Box always adds a new collider, so the crate gets two.
        Body(crate, 50f, false);
        // The solid box spans y 0..1 and 1.2 across. The trigger at 926 spans y -0.2..1.2 and 1.6
        // across, 0.2 beyond the solid box on every side, so trigger contacts begin before solid
        // ones.
        Box(crate, new Vector3(0f, 0.5f, 0f), new Vector3(1.2f, 1f, 1.2f));
        Box(crate, new Vector3(0f, 0.5f, 0f), new Vector3(1.6f, 1.4f, 1.6f), true);
        // The explosion works through the "CarLoad" spawn pool with an 8 m radius.
        Add<Explosion>(crate, "autoDestroy", true, "useSpawnPool", true, "spawnPool", "CarLoad", "explosion", ExplosionFx,
            "explosionRadius", 8f);
        Add<SoundEffectSet>(crate, "soundEffect", Sound, "audioClips", new[] { Clip("CrateExplosion") });
        Add<Crate>(crate);
        CrateLoad = Add<CarLoadInstance>(crate);

        HackParticles = Prefab("HackParticles");
        Add<ParticleSystem>(HackParticles);
        HackGround = Prefab("HackGround");
        Add<ParticleSystem>(HackGround);
        Add<GroundEffect>(HackGround);
    }

    // ---- road ----

    Transform Part(string name, float length, float start)
    {
        // Each road part gets the "Asphalt" material and an AutobahnPartInfo carrying its length.
        GameObject go = Prefab(name);
        Visual(go, "Asphalt");
        // The ground: 40 wide, its top at the road's height (0); beside it the terrain's.
        Box(go, new Vector3(0f, -0.5f, start + length * 0.5f), new Vector3(40f, 1f, length));
        Add<AutobahnPartInfo>(go, "length", length);
        return go.transform;
    }

    /// <summary>
    /// The centre strip's barrier along lane 0 of a closed part: static boxes (no body) 0.6 wide
    /// and 1 high from z = from for length, as Car's crash rules expect it. Short boxes keep their
    /// world bounds narrow where the road has turned; on the curve they follow its arc, which
    /// starts at z = from and bends to -x, its model turned round.
    /// </summary>
    void Barrier(Transform part, float from, float length, int boxes, float curveDegree = 0f)
    {
        GameObject go = Obj("CenterBarrier", part);
        for (int i = 0; i < boxes; i++)
        {
            // s is the distance along the barrier to a box's middle. For RoadBase's 6 boxes over
            // 15 m, each box is 2.5 long and the centres run -6.25, -3.75, … 6.25.
            float s = (i + 0.5f) * length / boxes;
            Vector3 c = new Vector3(0f, 0.5f, from + s);
            if (curveDegree != 0f)
            {
                // r is the radius whose arc of the given length spans curveDegree. For the curve,
                // r = 74 × 57.3 / 15 ≈ 282.7.
                float r = length * Mathf.Rad2Deg / curveDegree;
                // θ = s / r in radians. The end of the curve (s 74, θ 15°) lands near x = (0.966 −
                // 1) × 282.7 ≈ -9.6 and z = 40 − 0.259 × 282.7 ≈ -33.2.
                c = new Vector3((Mathf.Cos(s / r) - 1f) * r, 0.5f, from - Mathf.Sin(s / r) * r);
            }
            // The boxes are not rotated along the arc. Each is 0.6 wide and length / boxes long,
            // about 2.47 on the curve.
            Box(go, c, new Vector3(0.6f, 1f, length / boxes));
        }
    }

    void BuildRoad()
    {
        PartBase = Part("RoadBase", 15f, -7.5f);
        Barrier(PartBase, -7.5f, 15f, 6);
        PartOpen = Part("RoadOpen", 15f, -7.5f);
        PartOpenToBase = Part("RoadOpenToBase", 15f, -7.5f);
        PartBridge = Part("RoadBridge", 15f, -7.5f);
        Barrier(PartBridge, -7.5f, 15f, 6);
        GameObject bridge = PartBridge.gameObject;
        // Add returns the AutobahnPartInfo that Part already added, so the bridge flag is set on
        // it and its length of 15 stays.
        Add<AutobahnPartInfo>(bridge, "bridge", true);
        // The two transition markers are empty children of the bridge.
        Add<BridgePart>(bridge, "lastTransition", Obj("LastTransition", bridge.transform), "nextTransition", Obj("NextTransition", bridge.transform));
        PartCurve15 = Part("RoadCurve15", 80f, -40f);
        // This updates the info that Part made, so its length of 80 (used for the 80 m ground box)
        // becomes 74, the arc that the barrier follows.
        Add<AutobahnPartInfo>(PartCurve15.gameObject, "curved", true, "length", 74f, "posExtra", 6f, "rot", 180f, "curveDegree", 15f);
        Barrier(PartCurve15, 40f, 74f, 30, 15f);
        // The 240 m ground box spans z -120..120 and is 40 wide.
        PartParkingSpace = Part("RoadParkingSpace", 240f, -120f);
        // Before the terrain's start, the parking space has its own ground beside it.
        Box(PartParkingSpace.gameObject, new Vector3(0f, -0.5f, 0f), new Vector3(300f, 1f, 240f));
        // The stretched part starts at its origin and reaches far ahead, beyond the road that is
        // driven, so one box does for its barrier.
        PartBaseStretched = Part("RoadBaseStretched", 2000f, 0f);
        Barrier(PartBaseStretched, 0f, 2000f, 1);
    }

    // ---- collectables ----

    Collectable MakeCollectable(string name, float length, float share)
    {
        GameObject go = Prefab(name);
        // The Collectable tag is set on the root, where the trigger sphere sits.
        go.tag = Tags.Collectable;
        GameObject mesh = Obj("Mesh", go.transform, new Vector3(0f, 1f, 0f));
        Visual(mesh, name);
        // The trigger sphere (radius 1.5) is centred 1 up, at the mesh's height.
        Add<SphereCollider>(go, "radius", 1.5f, "center", new Vector3(0f, 1f, 0f), "isTrigger", true);
        // distributionFact is the share given in BuildCollectables: Coin 0.8 and CoinStack 0.2,
        // which add up to 1, and 0 for the cone.
        return Add<Collectable>(go, "length", length, "distributionFact", share);
    }

    void BuildCollectables()
    {
        Coin = MakeCollectable("Coin", 3f, 0.8f);
        // GetChild(0) is the "Mesh" child, the only child MakeCollectable gives the object.
        Add<Coin>(Coin.gameObject, "CoinMesh", Coin.transform.GetChild(0), "amount", 1, "Sounds", CoinSounds);
        CoinStack = MakeCollectable("CoinStack", 3f, 0.2f);
        Add<Coin>(CoinStack.gameObject, "CoinMesh", CoinStack.transform.GetChild(0), "amount", 5, "Sounds", CoinSounds);
        Collectable cone = MakeCollectable("IceCreamCone", 3f, 0f);
        Add<IceCreamCone>(cone.gameObject, "coinsEarnedText", CoinsText, "ConeMesh", cone.transform.GetChild(0), "Sounds", EarnSounds, "amount", 10);
        Cone = cone.gameObject;

        GameObject tree = Prefab("Tree");
        Visual(tree, "Tree");
        // The tree's box spans 0..6 in height, centred at 3.
        Box(tree, new Vector3(0f, 3f, 0f), new Vector3(1.2f, 6f, 1.2f));
        Add<TreesCollider>(tree);
        Tree = tree.transform;
    }

    // ---- cars ----

    CarInfo Info(string carType, string actualType, float length, float mass, float speed, float spawn)
    {
        // Every car gets the same drag values, a speed gain of 6 per minute and a top speed of
        // 100. Only type, length, mass, base speed and spawn factor differ.
        CarInfo info = new CarInfo();
        info.name = carType + "Info";
        info.bodyProperties = new CarInfo.BodyProperties { mass = mass, drag = 0.05f, angularDrag = 0.5f };
        info.soundEffect = Sound;
        info.crashSounds = CrashSounds;
        info.carType = carType;
        info.actualCarType = actualType;
        info.sparks = Sparks;
        info.length = length;
        info.speed = speed;
        info.carSpawnFact = spawn;
        info.speedGainPerMinute = 6f;
        info.maxSpeed = 100f;
        return info;
    }

    /// <summary>
    /// A car: a rigidbody and box collider on the root, its mesh (with shadow, paint and damage
    /// text), body and wheels, and its engine sound.
    /// </summary>
    Car MakeCar(string name, CarInfo info, float width, bool player)
    {
        GameObject go = Prefab(name);
        go.tag = player ? Tags.Player : Tags.Car;
        // Traffic bodies are kinematic and player bodies are not. Mass comes from the CarInfo.
        Body(go, info.bodyProperties.mass, !player);
        // The box spans height 0.2..1.6 and the car's full length.
        Box(go, new Vector3(0f, 0.9f, 0f), new Vector3(width, 1.4f, info.length));
        if (player)
        {
            // Players get an extra AudioSource on the root. Add adds a new AudioSource every time
            // instead of reusing one.
            Add<AudioSource>(go, "playOnAwake", false);
        }
        GameObject mesh = Obj("Mesh", go.transform);
        MeshRenderer paint = Visual(mesh, name);
        // The paint renderer can be switched among four colour materials. The mesh's own material
        // is named like the car.
        Add<MaterialChanger>(mesh, "materials", new[] { Mat("Red"), Mat("Blue"), Mat("Yellow"), Mat("White") }, "renderers", new Renderer[] { paint });
        GameObject shadow = Obj("Shadow", mesh.transform);
        Visual(shadow, "Shadow");
        // The damage text starts inactive, so Host.Texts skips it until the game activates it.
        GameObject text = Obj("DamageText", mesh.transform, new Vector3(0f, 3f, 0f), false);
        EasyFontTextMesh damage = Add<EasyFontTextMesh>(text);
        GameObject engine = Obj("Engine", go.transform);
        AudioSource engineSound = Add<AudioSource>(engine, "loop", true, "playOnAwake", false, "clip", Clip("Engine"));
        GameObject wheels = Obj("Wheels", go.transform);
        WheelCollider[] wheel = new WheelCollider[4];
        for (int i = 0; i < 4; i++)
        {
            // Even indices sit at x -0.9 and odd ones at 0.9. Indices 0–1 sit at -0.35 × length
            // (the front, since cars face -z) and 2–3 at +0.35 × length. For a 4.5 m car that is z
            // ∓1.575.
            Vector3 pos = new Vector3(i % 2 == 0 ? -0.9f : 0.9f, 0.4f, (i < 2 ? -0.35f : 0.35f) * info.length);
            wheel[i] = Add<WheelCollider>(Obj("Wheel" + i, wheels.transform, pos), "radius", 0.4f);
        }
        return Add<Car>(go, "carInfo", info, "meshTransform", mesh.transform, "shadow", shadow.transform,
            "body", Obj("Body", go.transform), "wheels", wheels, "text", damage, "engineAudioSource", engineSound,
            "wheelFrontLeft", wheel[0], "wheelFrontRight", wheel[1], "wheelBackLeft", wheel[2], "wheelBackRight", wheel[3]);
    }

    Car Traffic(string name, string actualType, float length, float mass, float spawn)
    {
        // Traffic cars are 2 wide with a base speed of 10.
        Car car = MakeCar(name, Info(name, actualType, length, mass, 10f, spawn), 2f, false);
        Cars.Add(car);
        CarSprites.Add(Sprite(name));
        return car;
    }

    /// <summary>
    /// Police lights and siren under the mesh, as Hackervan looks them up: Siren (H1..H5), Honk.
    /// </summary>
    void AddCopParts(Car car, int earn)
    {
        // The siren sits 1.6 above the mesh. Its five children H1..H5 each carry a Halo.
        GameObject siren = Obj("Siren", car.meshTransform, new Vector3(0f, 1.6f, 0f));
        AudioSource sirenSound = Add<AudioSource>(siren, "loop", true, "playOnAwake", false, "clip", Clip("Siren"));
        GameObject[] lights = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            lights[i] = Obj("H" + (i + 1), siren.transform);
            Add<Halo>(lights[i]);
        }
        GameObject honk = Obj("Honk", car.meshTransform);
        AudioSource honkSound = Add<AudioSource>(honk, "playOnAwake", false, "clip", Clip("Honk"));
        // A chase crash earns the given amount. Both the traffic and garage cop cars are called
        // with 10.
        Add<CopCar>(car.gameObject, "siren", sirenSound, "honk", honkSound, "h1", lights[0], "h2", lights[1], "h3", lights[2],
            "h4", lights[3], "h5", lights[4], "chaseCrashEarnText", CoinsText, "chaseCrashEarnSound", EarnSounds,
            "chaseCrashEarnAmount", earn);
    }

    /// <summary>
    /// A truck as Car lays it on the road: its origin hangerLength / 2 (8 m) ahead of its road
    /// position (its middle), facing -z, so its 18 m reach from 1 m ahead of the origin to 17 m
    /// behind. The tractor (cab and load bed) holds the road position, where a hacker van takes
    /// its place; the trailer hangs behind it, on the tractor's hinge.
    /// </summary>
    Car Truck(string name, string actualType, float spawn)
    {
        // An 18 m, 8000 kg CarInfo, while the tractor (5000 kg) and trailer (3000 kg) bodies carry
        // the physics. The root gets no body, box or wheels.
        CarInfo info = Info(name, actualType, 18f, 8000f, 10f, spawn);
        GameObject go = Prefab(name);
        go.tag = Tags.Car;
        GameObject mesh = Obj("Mesh", go.transform);
        // Both meshes sit at the same local z as their bodies, 8 and 14.
        GameObject tractorMesh = Obj("TractorMesh", mesh.transform, new Vector3(0f, 0f, 8f));
        Visual(tractorMesh, name);
        GameObject trailerMesh = Obj("TrailerMesh", mesh.transform, new Vector3(0f, 0f, 14f));
        Visual(trailerMesh, name);
        GameObject shadow = Obj("Shadow", mesh.transform);
        GameObject text = Obj("DamageText", tractorMesh.transform, new Vector3(0f, 4f, 0f), false);
        Car car = Add<Car>(go, "carInfo", info, "meshTransform", mesh.transform, "shadow", shadow.transform,
            "text", Add<EasyFontTextMesh>(text));

        GameObject tractor = Obj("Tractor", go.transform, new Vector3(0f, 0f, 8f));
        tractor.tag = Tags.Car;
        GameObject trailer = Obj("Trailer", go.transform, new Vector3(0f, 0f, 14f));
        trailer.tag = Tags.Car;
        Rigidbody tractorBody = Body(tractor, 5000f, true);
        Rigidbody trailerBody = Body(trailer, 3000f, true);
        // The tractor's box is centred at z 8 − 3.25 = 4.75, so it spans -1..10.5. The trailer's 6
        // m box at 14 spans 11..17.
        Box(tractor, new Vector3(0f, 1.6f, -3.25f), new Vector3(2.5f, 3f, 11.5f));
        Box(trailer, new Vector3(0f, 1.8f, 0f), new Vector3(2.5f, 3.4f, 6f));
        // The anchor at tractor z 2.75 puts the hinge at z 10.75, in the gap between the two
        // boxes, turning about the vertical axis.
        Add<HingeJoint>(tractor, "connectedBody", trailerBody, "anchor", new Vector3(0f, 1f, 2.75f), "axis", Vector3.up);
        // Both physics parts delegate to the one Car, so contacts on either reach the truck's Car.
        Add<CarBodyDelegate>(tractor, "Delegate", car);
        Add<CarBodyDelegate>(trailer, "Delegate", car);
        Add<Truck>(go, "tractor", tractorBody, "trailer", trailerBody, "tractorMesh", tractorMesh.transform,
            "trailerMesh", trailerMesh.transform, "tractorWheels", Obj("TractorWheels", tractor.transform),
            "trailerWheels", Obj("TrailerWheels", trailer.transform), "tractorColliders", Obj("TractorColliders", tractor.transform),
            "trailerColliders", Obj("TrailerColliders", trailer.transform), "hangerLength", 16f);
        Trucks.Add(car);
        CarSprites.Add(Sprite(name));
        return car;
    }

    void BuildTraffic()
    {
        // Arguments are name, actual type, length, mass and spawn factor.
        Traffic("Compact", null, 4f, 1000f, 1.5f);
        Traffic("Van", null, 5.5f, 1800f, 1f);
        Traffic("Atilog", null, 4.5f, 1200f, 0.5f);
        Traffic("Cubara", null, 4.5f, 1200f, 0.5f);
        Traffic("Liga", null, 4.5f, 1200f, 0.5f);
        AddCopParts(Traffic("CopCar", null, 4.8f, 1500f, 0.4f), 10);
        Car pickup = Traffic("Pickup", null, 5f, 1600f, 0.6f);
        // The load sits 1.2 up and 1.2 back on the pickup's mesh. It spawns CrateLoad copies and
        // is marked master, with an explode threshold of 15.
        GameObject load = Obj("Load", pickup.meshTransform, new Vector3(0f, 1.2f, 1.2f));
        Visual(load, "Crate");
        Add<CarLoad>(load, "loadPrefab", CrateLoad, "master", true, "explodeVelThreshold", 15f);
        Add<Pickup>(pickup.gameObject, "crashExplosion", PickupExplosion);
        Truck("Truck", null, 0.6f);
        Truck("WoodTruck", null, 0.4f);
        CarTruck();
    }

    /// <summary>
    /// A car transporter: a truck with a car on the tractor's load bed and one on the trailer, each
    /// a CarTruckLoad that shows a pooled mesh of a traffic car it picks and drops that car, crashed,
    /// when the truck crashes. The loads sit just above the boxes, so a dropped car starts clear.
    /// </summary>
    void CarTruck()
    {
        Truck truck = Truck("CarTruck", null, 0.3f).GetComponent<Truck>();
        // FindAll keeps the order of Cars, so the list is Compact, Atilog, Cubara, Liga. The
        // lookup works because each car's object is named by Prefab.
        List<Car> cars = Cars.FindAll(c => c.name == "Compact" || c.name == "Atilog" || c.name == "Cubara" || c.name == "Liga");
        // spawnFacts pairs with cars by index, so Compact gets 0 and the other three 1. Loaded at
        // 3.2, the tractor load sits 0.1 above its box top (1.6 + 1.5).
        Add<CarTruckLoad>(Obj("Load", truck.tractorMesh, new Vector3(0f, 3.2f, -1.5f)), "cars", cars,
            "spawnFacts", new List<float> { 0f, 1f, 1f, 1f });
        // The trailer's box top is 1.8 + 1.7 = 3.5, so 3.6 again leaves 0.1 of clearance.
        Add<CarTruckLoad>(Obj("Load", truck.trailerMesh, new Vector3(0f, 3.6f, 0f)), "cars", cars,
            "spawnFacts", new List<float> { 0f, 1f, 1f, 1f });
    }

    // ---- the garage's cars ----

    PlayerCar Player(string model, int price, float speed)
    {
        // Garage cars are 4.5 m and 1400 kg with a spawn factor of 1. The speed comes from the
        // caller.
        CarInfo info = Info(model, null, 4.5f, 1400f, speed, 1f);
        info.playerControllable = true;
        Car car = MakeCar(model, info, 2f, true);
        GameObject start = Obj("EngineStart", car.transform);
        AudioSource startSound = Add<AudioSource>(start, "playOnAwake", false);
        // The unlockable and the PlayerCar refer to each other. playerPrefab can only be set at
        // 1202, once the PlayerCar exists.
        UnlockableCarInfo unlockable = new UnlockableCarInfo();
        unlockable.name = model + "Unlockable";
        unlockable.carInfo = info;
        unlockable.carPrefab = car;
        unlockable.modelName = model;
        unlockable.unlockPrice = price;
        Add<TimeLock>(car.gameObject);
        PlayerCar player = Add<PlayerCar>(car.gameObject, "unlockable", unlockable, "tntExplosion", TntExplosion,
            "engineStartAudioSource", startSound, "engineStartSound", Clip("EngineStartSound"),
            "engineLoopSound", Clip("EngineLoopSound"), "raceStartSound", Clip("RaceStartSound"), "material", Mat(model));
        unlockable.playerPrefab = player;
        PlayerCars.Add(player);
        return player;
    }

    AudioSource SoundChild(GameObject parent, string name, bool loop = false)
    {
        // The clip takes the child's name, and the child starts silent.
        return Add<AudioSource>(Obj(name, parent.transform), "loop", loop, "playOnAwake", false, "clip", Clip(name));
    }

    void BuildPlayerCars()
    {
        Player("Sedan", 0, 40f);

        // hasAction is set here only for Coupe, Pickup, IceTruck and Tank.
        PlayerCar coupe = Player("Coupe", 1000, 45f);
        GameObject go = coupe.gameObject;
        coupe.hasAction = true;
        GameObject trail = Obj("NitroTrail", go.transform, new Vector3(0f, 0.5f, 2.5f));
        Add<TrailRenderer>(trail);
        GameObject smoke = Obj("NitroSmoke", coupe.GetComponent<Car>().meshTransform, new Vector3(0f, 0.5f, 2.5f));
        Add<CarBoost>(go, "nitroTrail", trail, "nitroSmoke", Add<ParticleSystem>(smoke), "nitroAudio", SoundChild(go, "Nitro"),
            "crashExplosion", CrashExplosion);

        PlayerCar cop = Player("CopCar", 2500, 42f);
        // The garage cop car gets the same siren, lights and honk as the traffic one.
        AddCopParts(cop.GetComponent<Car>(), 10);

        PlayerCar pickup = Player("Pickup", 2000, 40f);
        pickup.hasAction = true;
        Add<Pickup>(pickup.gameObject, "crashExplosion", PickupExplosion);

        PlayerCar ice = Player("IceTruck", 5000, 38f);
        ice.hasAction = true;
        go = ice.gameObject;
        Add<IceTruck>(go, "music", SoundChild(go, "Music", true), "jumpSound", SoundChild(go, "Jump"),
            "coinsEarnedText", CoinsText, "Mesh", ice.GetComponent<Car>().meshTransform.gameObject, "jumpEarnSound", EarnSounds);

        // The Hackervan needs the Coupe's object as BoostPrefab, so the Coupe must be built first.
        PlayerCar hacker = Player("Hackervan", 7500, 40f);
        go = hacker.gameObject;
        GameObject dish = Obj("SateliteDish", hacker.GetComponent<Car>().meshTransform, new Vector3(0f, 2f, 0f));
        Add<Hackervan>(go, "SateliteDish", Add<Animator>(dish), "ParticleSys", HackParticles, "GroundParticleSys", HackGround,
            "inRangeEffect", SoundChild(go, "InRange"), "progressEffect", SoundChild(go, "Progress"),
            "cancelEffect", SoundChild(go, "Cancel"), "crashExplosion", CrashExplosion, "BoostPrefab", coupe.gameObject);

        PlayerCar hover = Player("Hovercraft", 10000, 40f);
        go = hover.gameObject;
        GameObject sensor = Obj("Sensor", go.transform);
        sensor.tag = Tags.Sensor;
        // Its own kinematic body keeps the sensor's trigger contacts from reaching the hovercraft's.
        Body(sensor, 1f, true);
        SphereCollider sphere = Add<SphereCollider>(sensor, "isTrigger", true);
        Add<HovercraftSensor>(sensor);
        Add<Hovercraft>(go, "engine", Obj("Engine", hover.GetComponent<Car>().meshTransform, new Vector3(0f, 1f, 2f)).transform, "sensor", sphere,
            "blowRange", 15f, "blowForce", 20000f, "blowAngle", 30f, "blowAngleMax", 60f,
            "propellorLeft", Obj("PropellorLeft", hover.GetComponent<Car>().meshTransform), "propellorRight", Obj("PropellorRight", hover.GetComponent<Car>().meshTransform),
            "flowDirectionLeft", Obj("FlowLeft", hover.GetComponent<Car>().meshTransform), "flowDirectionRight", Obj("FlowRight", hover.GetComponent<Car>().meshTransform));

        PlayerCar tank = Player("Tank", 25000, 35f);
        tank.hasAction = true;
        go = tank.gameObject;
        GameObject barrel = Obj("FireOrigin", tank.GetComponent<Car>().meshTransform, new Vector3(0f, 2f, -1f));
        // The exit sits 4 m ahead of the barrel (mesh z -5). Its 180° turn makes its forward point
        // along the car's -z.
        GameObject exit = Obj("FireExitPoint", barrel.transform, new Vector3(0f, 0f, -4f));
        exit.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        GameObject engineSmoke = Obj("EngineSmoke", tank.GetComponent<Car>().meshTransform, new Vector3(0f, 1.5f, 2f));
        Visual(engineSmoke, "Smoke");
        Add<Tank>(go, "smallExplosionWithSmoke", SmallExplosion, "fireOrigin", barrel.transform, "fireExitPoint", exit.transform,
            "tankHit", TankHit, "shotAudioSource", SoundChild(go, "Shot"), "engineSmoke", engineSmoke,
            "engineSmokeMaterial", Mat("Smoke"), "crashExplosion", CrashExplosion, "jumpSound", SoundChild(go, "TankJump"));
    }

    // ---- UI prefabs ----

    GameObject AchievementElement(string name, bool locked)
    {
        // A UI element with no canvas of its own, placed under Holder. The title shadow starts
        // inactive.
        GameObject go = Ui(name, Holder);
        Button b = go.AddComponent<Button>();
        b.image = go.AddComponent<UnityEngine.UI.Image>();
        go.AddComponent<UnityEngine.UI.LayoutElement>();
        TMPro.TextMeshProUGUI title = Add<TMPro.TextMeshProUGUI>(Ui("Title", go.transform));
        TMPro.TextMeshProUGUI shadow = Add<TMPro.TextMeshProUGUI>(Ui("TitleShadow", go.transform, false));
        AchievementUIElement e = Add<AchievementUIElement>(go, "textLabel", Label("Description", go.transform, ""),
            "title1", title, "title2", shadow, "Badge", Add<UnityEngine.UI.Image>(Ui("Badge", go.transform)));
        // Only the locked element gets the coin label, progress label and fill image.
        if (locked)
        {
            Set(e, "coinsLabel", Label("Coins", go.transform, ""), "progress", Label("Progress", go.transform, ""),
                "coinFill", Add<UnityEngine.UI.Image>(Ui("CoinFill", go.transform)));
        }
        return go;
    }

    void BuildUi()
    {
        TestDriveCrate = Prefab("TestDriveCrate");
        Visual(TestDriveCrate, "Crate");
        Add<Animator>(TestDriveCrate);
        Add<AudioSource>(TestDriveCrate, "playOnAwake", false);

        HitListItem = Ui("HitListItem", Holder);
        Add<UnityEngine.UI.Image>(HitListItem);
        // The count label starts empty, and Host.Texts skips empty texts.
        Label("Count", HitListItem.transform, "");

        AchievementUnlocked = AchievementElement("AchievementUnlocked", false);
        AchievementLocked = AchievementElement("AchievementLocked", true);
    }
}
