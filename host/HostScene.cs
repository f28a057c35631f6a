// The game's scenes, built in code as the engine would load them: "Game" (index 0: the menu with
// its garage and shop, the road, the cameras, the persistent managers, the pools, the HUD and the
// pause, game-over, achievements and offer screens) and "GameReset" (index 1, GameResetScene).
// Every root is built inactive and switched on at the end, so Awake finds its fields set.
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static HostBuild;

/// <summary>
/// Builds the two scenes in code and registers their builders with the engine by name. Each builder
/// makes its top-level objects inactive through Root or UiRoot, wires the components together with
/// field name-value pairs, and only then switches them all on in ActivateRoots, in the order they
/// were made. BuildGame's steps share state, so their order matters: P holds the prefab set,
/// BuildCamera leaves msCamera for the achievements list, BuildOffers leaves msTestDrive for the
/// game-over canvas, and BuildMenuWorld fills MainMenu fields that BuildMenuUi reads back. Objects
/// made with Obj or Canvas instead of Root are not in msRoots, so they stay off until game code
/// shows them.
/// </summary>
public static class HostScene
{
    public const string GameSceneName = "Game";
    public const string ResetSceneName = "GameReset";

    /// <summary>
    /// Holds the roots of the scene being built. It is null outside a build, so Root and UiRoot
    /// work only between a builder's new list and its ActivateRoots.
    /// </summary>
    static List<GameObject> msRoots;
    /// <summary>
    /// Holds the prefab set for the game scene. It is fetched first in BuildGame and read by the
    /// builders after it; BuildReset neither sets nor reads it.
    /// </summary>
    static HostPrefabs P;

    public static void Register()
    {
        Engine.RegisterScene(GameSceneName, BuildGame);
        Engine.RegisterScene(ResetSceneName, BuildReset);
    }

    /// <summary>
    /// Makes a top-level object that starts inactive and is queued for ActivateRoots. pos defaults
    /// to the origin.
    /// </summary>
    static GameObject Root(string name, Vector3 pos = default(Vector3))
    {
        GameObject go = Obj(name, null, pos, false);
        msRoots.Add(go);
        return go;
    }

    static GameObject UiRoot(string name, bool group = false)
    {
        // Makes a top-level canvas that is inactive and queued like Root. group is passed on to
        // Canvas; BuildHud relies on it to get the CanvasGroup that it later fetches with
        // GetComponent.
        GameObject go = Canvas(name, null, group, false);
        msRoots.Add(go);
        return go;
    }

    static void ActivateRoots()
    {
        // Roots are switched on in list order. In Unity a component's Awake runs when its object
        // first becomes active, so the managers built first wake before the menus and the HUD
        // built later.
        foreach (GameObject go in msRoots)
        {
            go.SetActive(true);
        }
        // Clearing the list makes any Root or UiRoot call after the build throw. Without this,
        // such a call would add an object that nothing switches on.
        msRoots = null;
    }

    static void BuildReset()
    {
        // A new list is made for each build, so roots from an earlier build are never switched on
        // again.
        msRoots = new List<GameObject>();
        Add<GameResetScene>(Root("GameResetScene"));
        ActivateRoots();
    }

    /// <summary>
    /// A path of nodes (children of the path object) with their positions and rotations.
    /// </summary>
    static SplinePath Path(string name, params object[] nodes)
    {
        // The path object is itself a root, so it and its nodes stay inactive until ActivateRoots.
        GameObject go = Root(name);
        // Nodes come in position-rotation pairs: six arguments give Node0 to Node2, and the i + 1
        // bound ignores a trailing unpaired argument. Each argument is cast to Vector3, so every
        // argument must be one.
        for (int i = 0; i + 1 < nodes.Length; i += 2)
        {
            GameObject node = Obj("Node" + (i / 2), go.transform, (Vector3)nodes[i]);
            node.transform.rotation = Quaternion.Euler((Vector3)nodes[i + 1]);
        }
        // SplinePath is added after the nodes are made, so they are already its children when it
        // wakes.
        return Add<SplinePath>(go);
    }

    // Camera rig poses: the menu, the garage, the store, and behind the car at the start.
    static readonly Vector3 kMenuPos = new Vector3(8f, 0f, -42f), kMenuRot = new Vector3(0f, 20f, 0f);
    /// <summary>
    /// The store pose has the garage's height and pitch and lies 65 further along -x, so the move
    /// between them is a sideways slide.
    /// </summary>
    static readonly Vector3 kGaragePos = new Vector3(-35f, 14f, -66f), kGarageRot = new Vector3(25f, 0f, 0f);
    static readonly Vector3 kStorePos = new Vector3(-100f, 14f, -66f), kStoreRot = new Vector3(25f, 0f, 0f);
    /// <summary>
    /// The car waits here on the menu. The start paths, the menu arrows and the best-score text are
    /// placed relative to this point.
    /// </summary>
    static readonly Vector3 kSpawnPos = new Vector3(18f, 0f, -25f);

    static void BuildGame()
    {
        // P is set before anything else because BuildManagers already reads prefabs from it.
        P = HostPrefabs.Get();
        msRoots = new List<GameObject>();
        BuildManagers();
        BuildPools();
        // BuildCamera returns the camera object, not its rig, and BuildRoad hands it to the
        // Autobahn as cameraObj.
        GameObject camera = BuildCamera();
        Autobahn autobahn = BuildRoad(camera);
        // BuildMenuWorld stores carPark and store on the menu before BuildMenuUi reads them back.
        MainMenu menu = BuildMenuWorld(autobahn);
        BuildMenuUi(menu);
        BuildHud();
        BuildPause();
        // BuildOffers has to run before BuildGameOver, which passes msTestDrive to the game-over
        // canvas.
        BuildOffers(menu);
        BuildGameOver(menu);
        // This comes after BuildCamera, which has set msCamera for the achievement list's UICam.
        BuildAchievements(menu);
        ActivateRoots();
    }

    // ---- managers, pools, camera ----

    static void BuildManagers()
    {
        Add<TimeManager>(Root("TimeManager"));
        GameObject ads = Root("AdsManager");
        Add<AdsManager>(ads);
        Add<ChartboostAdUtils>(ads);
        Add<SocialManager>(Root("SocialManager"));
        Add<ConnectionManager>(Root("ConnectionManager"));
        GameObject fps = Root("FPS");
        // The text starts disabled, so nothing is shown on screen until it is turned on.
        Add<GUIText>(fps, "enabled", false);
        Add<FPS>(fps);
        GameObject skins = Root("SkinManager");
        // The single default skin is a child of the manager, with empty replacement lists and
        // globalAO 1. It exists before SkinManager is added below.
        Add<Skin>(Obj("Default", skins.transform), "textureReplacementList", new Texture[0], "materialReplacementList", new Material[0], "globalAO", 1f);
        Add<SkinManager>(skins);
        Add<CarMeshPool>(Root("CarMeshPool"));
        GameObject events = Root("EventSystem");
        Add<EventSystem>(events);
        Add<TouchInputModule>(events);
        GameObject water = Root("WaterController");
        // One splash prefab fills all three effect slots, and one sound set fills all three sound
        // slots.
        Add<WaterController>(water, "waterExplosionHeavy", P.WaterSplash, "waterExplosionLight", P.WaterSplash, "splashEffect", P.WaterSplash,
            "splashSounds", P.SplashSounds, "splashSoundsSmall", P.SplashSounds, "bubbleSounds", P.SplashSounds, "ripplePrefab", P.Ripple);
    }

    static void BuildPools()
    {
        // There are ten pools, and each root has the same name as its poolName.
        foreach (string name in new[] { "Bahn", "Vehicles", "Collectables", "Vegetation", "Particles", "Decor", "SoundEffects", "Shuriken", "Text", "CarLoad" })
        {
            Add<SpawnPool>(Root(name), "poolName", name);
        }
    }

    static GameObject BuildCamera()
    {
        // The rig starts at the menu pose, which is also where the start, car-park and camera
        // paths begin.
        GameObject rig = Root("CameraRig", kMenuPos);
        rig.transform.rotation = Quaternion.Euler(kMenuRot);
        Add<SplineInterpolator>(rig);
        // With AutoStart false, the rig stays at the menu pose until game code starts a path on
        // it.
        Add<SplineController>(rig, "AutoStart", false, "AutoClose", false, "Duration", 2f);
        // The camera rides 4 units above the rig and is pitched down 15 degrees.
        GameObject cam = Obj("Main Camera", rig.transform, new Vector3(0f, 4f, 0f));
        cam.tag = "MainCamera";
        cam.transform.localRotation = Quaternion.Euler(15f, 0f, 0f);
        // The camera is kept in msCamera for BuildAchievements.
        msCamera = Add<Camera>(cam, "fieldOfView", 60f, "farClipPlane", 1000f);
        Add<AudioListener>(cam);
        Add<GameCamera>(cam);
        Add<CameraRotate>(cam);
        // The crash camera controls the rig, not the camera, so the camera's 4-unit lift and
        // 15-degree pitch stay the same relative to whatever the rig does.
        Add<CrashCamController>(cam, "controlledTransform", rig.transform);
        return cam;
    }

    // ---- the road ----

    static Autobahn BuildRoad(GameObject camera)
    {
        // Switched on by Autobahn.Start.
        GameObject background = Obj("BackgroundPlane", null, new Vector3(0f, -0.2f, 0f), false);
        // Not in msRoots, so ActivateRoots leaves it off. It sits 0.2 below the top of the terrain
        // tiles, which is at height 0.
        Visual(background, "Ground");
        GameObject go = Root("Autobahn");
        // BuildTerrain runs while this argument list is evaluated. The Terrain root is therefore
        // listed, and activated, after the Autobahn root.
        return Add<Autobahn>(go, "partOpen", P.PartOpen, "partOpenToBase", P.PartOpenToBase, "partBase", P.PartBase,
            "partBaseStretched", P.PartBaseStretched, "partBridge", P.PartBridge, "partCurve15", P.PartCurve15,
            "partParkingSpace", P.PartParkingSpace, "conePrefab", P.Cone,
            "collectables", new[] { P.Coin, P.CoinStack }, "trees", new[] { P.Tree },
            "cars", P.Cars, "trucks", P.Trucks, "cameraObj", camera, "backgroundPlane", background,
            "infoTextPrefab", P.InfoText, "terrainPart", BuildTerrain());
    }

    // The looping terrain segment the road is read from, a piece a letter: S straight, B bridge,
    // + and - the 15-degree curves: a bridge over a lake, an S-bend, then room for open road.
    const string kRoadPieces = "BBBBBBBBSSSSSSSSSSSSSS+-SSSSSSSSSSSSSSSSSSSSSSSSSS";

    /// <summary>
    /// The terrain: its road pieces in order (the bridges in group 0, which groupFactors always
    /// switches on), finalTransform at the road's end, ground tiles 300 wide beside the road, and
    /// under the bridges a lake: its tile has the bed and the WaterPart, its surface the water.
    /// </summary>
    static TerrainPart BuildTerrain()
    {
        GameObject go = Root("Terrain");
        Transform parts = Obj("Parts", go.transform).transform;
        // pos and heading follow the road's centre line one piece at a time; after the loop they
        // mark the road's end.
        Vector3 pos = Vector3.zero;
        float heading = 0f;
        foreach (char c in kRoadPieces)
        {
            GameObject piece = Obj("Piece", parts, pos);
            Quaternion rot = Quaternion.Euler(0f, heading, 0f);
            piece.transform.localRotation = rot;
            // Any character other than + or - becomes a straight piece.
            float deg = c == '+' ? 15f : c == '-' ? -15f : 0f;
            if (deg == 0f)
            {
                // Straight pieces advance 15 along the current heading. The eight B pieces
                // therefore cover z 0 to 120, the stretch the lake lies under.
                Add<AutobahnPartInfo>(piece, "bridge", c == 'B', "bridgeGroup", c == 'B' ? 0 : -1);
                pos += rot * new Vector3(0f, 0f, 15f);
                continue;
            }
            Add<AutobahnPartInfo>(piece, "curved", true, "length", 74f, "posExtra", 6f, "rot", 180f, "curveDegree", deg);
            // The arc radius comes from the 74-unit piece length: 74 × 57.3 / 15 ≈ 282.6. It is
            // negative when deg is -15.
            float r = 74f * Mathf.Rad2Deg / deg;
            // This is the arc's chord in the piece's frame. For +15 it moves about 9.6 sideways
            // ((1 − cos 15°) × 282.6) and 73.1 forward (sin 15° × 282.6); for -15 the sideways
            // step flips sign and the forward step stays 73.1.
            pos += rot * new Vector3((1f - Mathf.Cos(deg * Mathf.Deg2Rad)) * r, 0f, Mathf.Sin(deg * Mathf.Deg2Rad) * r);
            // Heading changes only at curves. "+-" leaves the road parallel to its start, shifted
            // about 19.3 sideways and 146.3 further on, because the second chord is turned by the
            // first curve's 15 degrees.
            heading += deg;
        }
        // The road's end is where the last piece ends, facing the final heading.
        Transform end = Obj("FinalTransform", go.transform, pos).transform;
        end.localRotation = Quaternion.Euler(0f, heading, 0f);
        // The lake is centred 60 ahead at the water level, so its 120-deep box spans z 0 to 120,
        // the bridges' stretch.
        GameObject lake = Obj("Lake", go.transform, new Vector3(0f, WaterController.waterLevel, 60f));
        // The box runs from 10 below the water level up to the surface and is 300 wide, the same
        // width as the ground tiles.
        Box(lake, new Vector3(0f, -5f, 0f), new Vector3(300f, 10f, 120f), true);
        WaterSurface surface = Add<WaterSurface>(lake);
        Transform terrain = Obj("Tiles", go.transform).transform;
        // Tile i lies between z[i] and z[i + 1]: tile 1, for example, is centred at z 180 and is
        // 120 deep. The last tile reaches the road's end z.
        float[] z = { 0f, 120f, 240f, 360f, 480f, 600f, 720f, pos.z };
        for (int i = 0; i + 1 < z.Length; i++)
        {
            GameObject tile = Obj("Tile" + i, terrain, new Vector3(0f, 0f, (z[i] + z[i + 1]) * 0.5f));
            Visual(tile, "Ground");
            // Tile 0's box top is at -10 instead of 0, which leaves the lake's depth open under
            // the bridges.
            Box(tile, new Vector3(0f, i == 0 ? -10.5f : -0.5f, 0f), new Vector3(300f, 1f, z[i + 1] - z[i]));
            if (i == 0)
            {
                // Only tile 0, the tile under the bridges, gets a WaterPart, linked to the lake's
                // surface.
                Add<WaterPart>(tile, "surface", surface);
            }
        }
        return Add<TerrainPart>(go, "parts", parts.gameObject, "finalTransform", end, "trees", Obj("Trees", go.transform).transform,
            "terrain", terrain, "groupFactors", new[] { 1f });
    }

    // ---- the menu's world: start point, paths, car park, store, dynamite crate ----

    static EasyFontTextMesh WorldText(string name, Transform parent, Vector3 pos, string text)
    {
        // The text is set on an object whose root is still inactive, so no Awake has run on it
        // yet.
        EasyFontTextMesh mesh = Add<EasyFontTextMesh>(Obj(name, parent, pos));
        mesh.Text = text;
        return mesh;
    }

    // The store's items as the scene holds them: product id and coins (0: the coin doubler, an
    // Entitlement); the doubler first, the value pack second to last.
    static readonly (string id, int coins)[] kStoreItems = { ("coin_doubler", 0), ("coins_5000", 5000), ("coins_15000", 15000),
        ("coins_40000", 40000), ("coins_100000", 100000), ("coins_250000", 250000) };

    static MainMenu BuildMenuWorld(Autobahn autobahn)
    {
        // This is lane 3's offset from the road's origin. The start path and the camera's start
        // path both end on lane 3.
        Vector3 lane3 = new Vector3(3f * AutobahnPart.LaneWidth, 0f, 0f);
        // The car keeps clear of lane 3 until it merges at the very end (lane 3's traffic is held
        // back behind the start by Autobahn.BlockLaneForPlayer).
        SplinePath startPath = Path("StartPath", kSpawnPos, new Vector3(0f, 180f, 0f), new Vector3(15f, 0f, -14f), new Vector3(0f, 190f, 0f),
            new Vector3(14f, 0f, -4f), new Vector3(0f, 200f, 0f), lane3, new Vector3(0f, 180f, 0f));
        // Follows the same route as StartPath, with only the first node raised 0.22.
        SplinePath startPathCrate = Path("StartPathCrate", kSpawnPos + new Vector3(0f, 0.22f, 0f), new Vector3(0f, 180f, 0f),
            new Vector3(15f, 0f, -14f), new Vector3(0f, 190f, 0f), new Vector3(14f, 0f, -4f), new Vector3(0f, 200f, 0f),
            lane3, new Vector3(0f, 180f, 0f));
        GameObject spawn = Root("SpawnPos", kSpawnPos);
        SpawnPos spawnPos = Add<SpawnPos>(spawn, "startPath", startPath, "startPathCrate", startPathCrate, "startPathDuration", 2.6f);

        // The camera's start path ends msDefaultCameraDistance along z from lane 3, with zero
        // rotation.
        SplinePath cameraStart = Path("CameraPathStart", kMenuPos, kMenuRot, new Vector3(12f, 0f, -25f), new Vector3(0f, 10f, 0f),
            lane3 + new Vector3(0f, 0f, PlayerCar.msDefaultCameraDistance), Vector3.zero);
        SplinePath cameraCarPark = Path("CameraPathCarPark", kMenuPos, kMenuRot, new Vector3(-15f, 8f, -60f), new Vector3(12f, 0f, 0f),
            kGaragePos, kGarageRot);
        // This path starts at the garage pose, not the menu pose, so it fits a move from the
        // garage to the store.
        SplinePath cameraStore = Path("CameraPathStore", kGaragePos, kGarageRot, new Vector3(-68f, 16f, -70f), kGarageRot,
            kStorePos, kStoreRot);

        // The menu's 3D texts and buttons around the car.
        GameObject menuWorld = Root("MenuWorld");
        EasyFontTextMesh best = WorldText("BestScore", menuWorld.transform, kSpawnPos + new Vector3(-4f, 3f, 0f), "");
        // TV platforms use a different text key for this prompt.
        Transform tapToRace = WorldText("TapToRace", menuWorld.transform, new Vector3(10f, 0.2f, -18f),
            (GamePlatform.IsTV ? "TapToRace_TV" : "TapToRace").l()).transform;
        Add<SimpleAnimation>(tapToRace.gameObject, "Active", false);
        GameObject carUp = Obj("CarUp", menuWorld.transform, kSpawnPos + new Vector3(0f, 0f, 6f));
        Visual(carUp, "Arrow");
        GameObject carDown = Obj("CarDown", menuWorld.transform, kSpawnPos + new Vector3(6f, 0f, 0f));
        Visual(carDown, "Arrow");
        GameObject tnt = Obj("TNTCrate", menuWorld.transform, new Vector3(-4f, 0f, -24f));
        Visual(tnt, "Crate");
        // The crate's Down look starts inactive and its Up look active.
        Checkbox buyDynamite = Add<Checkbox>(tnt, "objectUnchecked", Obj("Up", tnt.transform), "objectChecked", Obj("Down", tnt.transform, default(Vector3), false));
        // The label is filled with the dynamite price once the MainMenu exists, further down.
        EasyFontTextMesh buyLabel = WorldText("BuyDynamiteLabel", tnt.transform, new Vector3(0f, 2f, 0f), "");

        // The car park: a space with a checkbox and the car's model per car.
        GameObject carPark = Root("CarPark");
        for (int i = 0; i < P.PlayerCars.Count; i++)
        {
            PlayerCar car = P.PlayerCars[i];
            // Four spaces per row, 10 apart toward -x, and rows 15 apart toward +z. Car 5 (i = 5),
            // for example, stands at (-30, 0, -25).
            Vector3 pos = new Vector3(-20f - 10f * (i % 4), 0f, -40f + 15f * (i / 4));
            GameObject space = Obj("Space" + car.modelName, carPark.transform, pos);
            Checkbox check = Add<Checkbox>(space, "objectUnchecked", Obj("Unchecked", space.transform), "objectChecked", Obj("Checked", space.transform, default(Vector3), false));
            GameObject mesh = Obj("Car", space.transform);
            Visual(mesh, car.modelName);
            Add<ParkingSpace>(space, "carPrefab", car, "checkbox", check, "carMesh", mesh);
            // Each space gets a TV highlight whose DataView points back at the space.
            TvMarker(space);
        }
        GameObject padLockRotating = Obj("PadLock", carPark.transform, new Vector3(-35f, 4f, -30f));
        Rotating padLock = Add<Rotating>(padLockRotating, "speed", new Vector3(0f, 90f, 0f));

        GameObject store = Root("Store");
        int n = 0;
        foreach ((string id, int coins) product in kStoreItems)
        {
            // Items line up 8 apart toward -x, starting at -85, so the six items run from -85 to
            // -125.
            GameObject item = Obj("Item" + product.id, store.transform, new Vector3(-85f - 8f * n, 0f, -40f));
            Visual(Obj("Mesh", item.transform), product.id);
            Add<StoreItem>(item, "itemId", product.id);
            // A coin count of 0 marks the doubler, which becomes an Entitlement. Every other item
            // is a CoinPack with its coin amount and the same id.
            if (product.coins == 0)
            {
                Add<Entitlement>(item);
            }
            else
            {
                Add<CoinPack>(item, "coins", product.coins, "itemId", product.id);
            }
            GameObject marker = Obj("PositionMarker", item.transform, new Vector3(0f, 3f, 0f));
            // The marker's DataView links it back to its store item.
            marker.tag = "PositionMarker";
            Add<DataView>(marker, "_dataObject", item);
            TvMarker(item);
            n++;
        }

        MainMenu menu = Add<MainMenu>(Root("MainMenu"));
        // The menu root is still inactive here, so dynamiteCosts has its initial value, not
        // anything the menu's Awake may set.
        buyLabel.Text = menu.dynamiteCosts.ToString();
        // Set returns the menu, which is this method's result. defaultPlayerCarPrefab is car 0, so
        // P.PlayerCars must hold at least one car.
        return Set(menu, "defaultPlayerCarPrefab", P.PlayerCars[0], "spawnPos", spawnPos, "autobahn", autobahn,
            "carPark", carPark, "store", store, "cashSound", Clip("Cash"), "cameraPathStart", cameraStart,
            "cameraPathCarPark", cameraCarPark, "cameraPathStore", cameraStore, "tapToRaceText", tapToRace,
            "carUpBtn", carUp.transform, "carDownBtn", carDown.transform, "bestScoreLabel", best,
            "buyDynamiteButton", buyDynamite, "buyDynamiteLabel", buyLabel.gameObject, "tntCrate", tnt,
            "padLock", padLock, "CrateForTestDrivePrefab", P.TestDriveCrate, "mButtonsAnimTime", 0.3f);
    }

    /// <summary>
    /// The TV highlight of a garage space or store item, registered as its data view.
    /// </summary>
    static void TvMarker(GameObject dataObject)
    {
        // The marker is a child of the space or item it highlights.
        GameObject marker = Obj("TVMarker", dataObject.transform);
        Visual(marker, "Highlight");
        Add<TVUIButton>(marker);
        Add<DataView>(marker, "_dataObject", dataObject);
    }

    // ---- the menu's screen UI ----

    /// <summary>
    /// The buy-or-go button: child 0 the go icon, child 1 the price text.
    /// </summary>
    static Button BuyOrGo(string name, Transform parent, MainMenu menu)
    {
        Button b = Button(name, parent, menu, "buyOrStartPressed");
        // The order of these calls fixes the children: adding the price before the icon would swap
        // child 0 and child 1.
        Add<Image>(Ui("GoIcon", b.transform));
        Label("Price", b.transform, "");
        return b;
    }

    static void BuildMenuUi(MainMenu menu)
    {
        GameObject canvas = UiRoot("MenuCanvas");
        Transform c = canvas.transform;
        Label("CoinsCaption", c, "Coins", "Coins");
        // Shows the player's Coins value, looked up by key rather than passed in from the menu.
        Add<PlayerValueLabel>(Ui("CoinsValue", c), "key", "Coins");

        GameObject main = Ui("MainMenuGroup", c);
        // Go is the first child of MainMenuGroup, and the GoButton wiring below depends on that.
        Button("Go", main.transform, menu, "startPressed", "Go");
        Button("Garage", main.transform, menu, "moveToGarage", "Garage");
        Button("Shop", main.transform, menu, "moveToShop", "Shop");
        Button("Me", main.transform, menu, "OnAchievementPressed", "Achievements");
        Button("Leaderboards", main.transform, menu, "OnLeaderBoardPressed", "Leaderboards");
        Button offers = Button("Offers", main.transform, menu, "offerPressed", "Offers");
        // The Kamcord button starts inactive; the menu receives it as KamcordButton.
        Button kamcord = Button("Kamcord", main.transform, menu, "KamCordPressed", null, null, false);

        // Has no target here; the click is routed to SoundBtn by Listen once that component
        // exists.
        Button sound = Button("Sound", c, null, null);
        SoundBtn soundBtn = Add<SoundBtn>(sound.gameObject, "mImage", sound.image, "SoundOnBtn", Sprite("SoundOn"), "SoundOffBtn", Sprite("SoundOff"));
        Listen(sound, soundBtn, "Clicked");
        Button buyDynamite = Button("BuyDynamite", c, menu, "BuyDynamite", "Dynamite");
        // The price is fixed at build time from dynamiteCosts, the same value as the crate label.
        Label("Price", buyDynamite.transform, menu.dynamiteCosts.ToString());
        GameObject dynamiteLabel = Ui("DynamiteCount", buyDynamite.transform);
        Add<PlayerValueLabel>(dynamiteLabel, "key", "Dynamite");
        GameObject shopHint = Ui("ShopHint", c);

        // Each platform's groups (touch or TV keys) are in the scene; the other platform's stay hidden.
        bool tv = GamePlatform.HasKeyInput;
        // Touch groups are active when tv is false and ATV groups when it is true, so only one set
        // is on at a time.
        GameObject garage = Ui("GarageMenuGroup", c, !tv);
        Button garageBack = Button("GarageBack", garage.transform, menu, "moveToDefault", "Back");
        Button garageShop = Button("GarageShop", garage.transform, menu, "moveToShop", "Shop");
        Button buyStart = BuyOrGo("BuyOrGo", garage.transform, menu);

        GameObject atvGarage = Ui("ATVGarageMenuGroup", c, tv);
        Button atvShop = Button("GarageShopATV", atvGarage.transform, menu, "moveToShop", "Shop");
        Button buyStartAtv = BuyOrGo("BuyOrGoATV", atvGarage.transform, menu);
        Button buyDynamiteAtv = Button("BuyDynamiteATV", atvGarage.transform, menu, "BuyDynamite", "Dynamite");

        // The garage's space buttons are made from this template by CarParkElementsManager.
        GameObject garageItems = Ui("GarageMenuItemsGroup", c);
        // The template button stays in this group, and CarParkElementsManager receives it as
        // toSpawn.
        CarParkElementsManager parkManager = Add<CarParkElementsManager>(garageItems);
        Button template = Button("ParkingSpaceButton", garageItems.transform, null, null);
        Add<AlignWithWorldTransform>(template.gameObject);
        // Clicks on the template call pSpacePressed with the template button itself as the
        // argument.
        Listen(template, parkManager, "pSpacePressed", template);
        // menu.carPark was set in BuildMenuWorld; it would still be null if this ran first.
        Set(parkManager, "CarPark", menu.carPark, "toSpawn", template.gameObject, "BackButton", garageBack, "ShopButton", garageShop,
            "ShopButtonATV", atvShop, "BuyGoButton", buyStart, "BuyGoButtonATV", buyStartAtv, "BuyDynamiteATV", buyDynamiteAtv,
            "Checked", Sprite("Checked"), "Unchecked", Sprite("Unchecked"));

        GameObject shop = Ui("ShopMenuGroup", c, !tv);
        Button shopBack = Button("ShopBack", shop.transform, menu, "moveToGarage", "Back");
        Button shopOffers = Button("ShopOffers", shop.transform, menu, "offerPressed", "Offers");
        Button restore = Button("Restore", shop.transform, null, null, "Restore");
        RestoreButton restoreButton = Add<RestoreButton>(restore.gameObject, "BackButton", shopBack.transform, "OffersButton", shopOffers.transform,
            "MyRectT", restore.transform);
        Listen(restore, restoreButton, "Pressed");
        GameObject atvShopGroup = Ui("ATVShopMenuGroup", c, tv);
        Button("ShopBackATV", atvShopGroup.transform, menu, "moveToGarage", "Back");

        // The shop's item buttons are made from this template by ShopElementsManager.
        GameObject shopItems = Ui("ShopMenuItemsGroup", c);
        ShopElementsManager shopManager = Add<ShopElementsManager>(shopItems);
        Button itemTemplate = Button("ShopItemButton", shopItems.transform, null, null);
        Add<AlignWithWorldTransform>(itemTemplate.gameObject);
        Add<DataView>(itemTemplate.gameObject);
        GameObject coinLabel = Ui("CoinLabel", itemTemplate.transform);
        ShopElement element = Add<ShopElement>(itemTemplate.gameObject, "Price", Label("Price", itemTemplate.transform, ""),
            "Coins", Label("Coins", coinLabel.transform, ""), "CoinLabel", coinLabel.transform);
        Listen(itemTemplate, shopManager, "OnStoreItemPressed", element);
        // menu.store also comes from BuildMenuWorld. Offers, Back and Restore are the shop group's
        // buttons made above.
        Set(shopManager, "Store", menu.store, "shopButton", element, "Offers", shopOffers, "Back", shopBack, "Restore", restore);

        // GoButton is child 0 of MainMenuGroup, the Go button. Adding a button to the group before
        // it would change which button the menu treats as Go.
        Set(menu, "canvas", canvas, "MainMenuGroup", main, "GarageMenuGroup", garage, "ATVGarageMenuGroup", atvGarage,
            "GarageMenuItemsGroup", garageItems, "ShopMenuGroup", shop, "ATVShopMenuGroup", atvShopGroup,
            "ShopMenuItemsGroup", shopItems, "OffersButton", offers.gameObject, "KamcordButton", kamcord.gameObject,
            "SoundButton", sound.gameObject, "BuyDynamiteButton", buyDynamite.gameObject, "DynamiteLabel", dynamiteLabel.transform,
            "ShopHint", shopHint, "GoButton", main.transform.GetChild(0).gameObject, "BuyStartButton", buyStart.gameObject,
            "BuyStartButtonATV", buyStartAtv.gameObject);
    }

    // ---- the HUD ----

    static void BuildHud()
    {
        // The group flag gives the HUD root the CanvasGroup fetched below as playerHUDCanvasGroup.
        GameObject hud = UiRoot("PlayerHUD", true);
        Transform h = hud.transform;
        // InGame starts inactive, so its labels stay hidden until it is switched on.
        GameObject inGame = Ui("InGame", h, false);
        Label("DamageCaption", inGame.transform, "Damage", "Damage");
        Text score = Label("Score", inGame.transform, "");
        Label("MultiplierCaption", inGame.transform, "Multiplier", "Multiplier");
        Text multiplicator = Label("Multiplicator", inGame.transform, "");
        Label("CoinsCaption", inGame.transform, "Coins", "Coins");
        Text coins = Label("Coins", inGame.transform, "");
        Label("DynamiteCaption", inGame.transform, "Dynamite", "Dynamite");
        Text dynamite = Label("DynamiteCount", inGame.transform, "");
        // The HUD component is added before the buttons so they can name it as their target.
        PlayerHUD_uGUI ui = Add<PlayerHUD_uGUI>(hud);
        Button pause = Button("Pause", h, ui, "OnPauseButtonClicked");
        // The Action, Dynamite and IceMusic buttons start inactive.
        Button action = Button("Action", h, ui, "OnActionButtonClicked", null, null, false);
        Button dynamiteButton = Button("Dynamite", h, ui, "OnDynamiteButtonClicked", null, null, false);
        Button iceMusic = Button("IceMusic", h, null, null, null, null, false);
        SoundBtnPlayer iceSound = Add<SoundBtnPlayer>(iceMusic.gameObject, "mImage", iceMusic.image, "SoundOnBtn", Sprite("SoundOn"), "SoundOffBtn", Sprite("SoundOff"));
        Listen(iceMusic, iceSound, "Clicked");
        Set(ui, "actionButton", action.gameObject, "dynamiteButton", dynamiteButton.gameObject, "playerHUD", hud,
            "SoundIceButton", iceMusic.gameObject, "pauseButton", pause.gameObject, "playerHUDCanvasGroup", hud.GetComponent<CanvasGroup>(),
            "playerHUDInGame", inGame, "multiplicatorLabel", multiplicator, "coinsLabel", coins, "dynamiteLabel", dynamite, "scoreLabel", score);

        GameObject tooltip = Ui("Tooltip", h);
        Add<Tooltip>(tooltip, "tooltiptext", Label("TooltipText", tooltip.transform, ""), "switchLaneArrow", Add<Image>(Ui("SwitchLaneArrow", tooltip.transform)));

        GameObject hitList = Ui("HitList", h);
        hitList.AddComponent<CanvasGroup>();
        // There are four fixed rows for the hit list's entries.
        GameObject[] rows = new GameObject[4];
        for (int i = 0; i < rows.Length; i++)
        {
            rows[i] = Ui("Row" + i, hitList.transform);
        }
        // hitListPanel is the HitList's own object, and its CanvasGroup is the one added above.
        Add<HitList>(hitList, "hitListPanel", hitList, "hitListItem", P.HitListItem, "hitListPanelCanvasGroup", hitList.GetComponent<CanvasGroup>(),
            "rows", rows, "UI_Cars", P.CarSprites);
    }

    // ---- pause ----

    static void BuildPause()
    {
        // The pause canvas hangs under this root and is switched on with it.
        GameObject go = Root("PauseMenu");
        GameObject canvas = Canvas("PauseCanvas", go.transform);
        PauseCanvas pause = Add<PauseCanvas>(canvas);
        Label("Title", canvas.transform, "Paused", "Paused");
        Button resume = Button("Resume", canvas.transform, pause, "ResumeBtnClick", "Resume");
        Button("Restart", canvas.transform, pause, "RestartBtnClick", "Restart");
        Button("PauseBack", canvas.transform, pause, "BackBtnClick", "Back");
        // The blackout is added after the buttons; UI draws later siblings on top, so it covers
        // them.
        GameObject blackOut = BlackOut(canvas.transform);
        Set(pause, "blackOutFinal", blackOut);
        // The Resume button is the first selected object for key input.
        Add<PauseMenu>(go, "canvas", pause, "FirstSelectedGO", resume.gameObject);
    }

    static GameObject BlackOut(Transform parent)
    {
        // The blackout starts inactive and carries the Image that sits beside BlackOutImage.
        GameObject go = Ui("BlackOut", parent, false);
        Add<Image>(go);
        Add<BlackOutImage>(go);
        return go;
    }

    /// <summary>
    /// A screen over the others: its backdrop takes the clicks meant for the canvases below.
    /// </summary>
    static void Cover(GameObject canvas)
    {
        Add<Image>(canvas);
        // Sorting order 1 draws this screen above canvases left at the default order 0.
        canvas.GetComponent<Canvas>().sortingOrder = 1;
    }

    // ---- offers: the post-game reward and the test drive ----

    static GameObject msTestDrive;
    /// <summary>
    /// msTestDrive and msCamera carry objects from one build step to a later one: from BuildOffers
    /// to BuildGameOver, and from BuildCamera to BuildAchievements.
    /// </summary>
    static Camera msCamera;

    static void BuildOffers(MainMenu menu)
    {
        // The reward panel is made with UiRoot, so it is active once the build ends.
        GameObject reward = UiRoot("TVPanel");
        Cover(reward);
        TVPanel panel = Add<TVPanel>(reward, "rewardLabel", Label("Reward", reward.transform, ""));
        Button("WatchVideo", reward.transform, panel, "WatchVideo", "WatchVideo");
        Button("NoThanks", reward.transform, panel, "Decline", "NoThanks");

        // Hidden until offered (its OnEnable makes the offer).
        GameObject testDrive = Canvas("TVPanelDriveCar", null, false, false);
        // The test-drive panel is not in msRoots, so ActivateRoots leaves it off.
        Cover(testDrive);
        msTestDrive = testDrive;
        Label("Title", testDrive.transform, "TestDrive", "TestDrive");
        TVPanelDriveCar drive = Add<TVPanelDriveCar>(testDrive, "carLabel", Label("Car", testDrive.transform, ""));
        Button("TestDriveWatch", testDrive.transform, drive, "WatchVideo", "WatchVideo");
        Button("TestDriveDecline", testDrive.transform, drive, "Decline", "NoThanks");
        // Both the menu and, through msTestDrive, the game-over canvas hold this panel.
        Set(menu, "TVOfferTryCar", testDrive);
    }

    // ---- game over ----

    static void BuildGameOver(MainMenu menu)
    {
        GameObject go = Root("GameOverMenu");
        GameObject canvas = Canvas("GameOverCanvas", go.transform);
        HostClips.Setup(canvas, "PanelShow:0.5:OnShownAnimationCompleted", "PanelHide:0.5:Disable");
        canvas.AddComponent<CanvasGroup>();
        GameOverCanvas over = Add<GameOverCanvas>(canvas);
        Transform c = canvas.transform;
        Label("Title", c, "Game Over", "GameOver");

        GameObject content = Ui("Content", c);
        // contentGroup is kept for contentPanel; GameInfo gets a separate CanvasGroup of its own.
        CanvasGroup contentGroup = content.AddComponent<CanvasGroup>();
        GameObject info = Ui("GameInfo", content.transform);
        info.AddComponent<CanvasGroup>();
        Label("DamageCaption", info.transform, "Damage", "Damage");
        Text damage = Label("DamageCaused", info.transform, "");
        Label("TotalCaption", info.transform, "Total", "Total");
        Text total = Label("DamageTotal", info.transform, "");
        GameInfoPanel infoPanel = Add<GameInfoPanel>(info, "damageCausedLabel", damage, "damageTotalLabel", total);
        Label("CoinsCaption", content.transform, "Coins", "Coins");
        Text coinsEarned = Label("CoinsEarned", content.transform, "0");

        GameObject bottom = Ui("PanelBottom", c);
        Add<Animator>(bottom);
        Button("GameOverBack", bottom.transform, over, "BackBtnClick", "Back");
        Button play = Button("Play", bottom.transform, over, "PlayBtnClick", "Play");
        Button me = Button("GameOverMe", bottom.transform, over, "MeBtnClick", "Me");

        GameObject tap = Ui("TapToContinue", c);
        Add<Text>(tap);
        Add<LocalizedText>(tap, "key", "TapToContinue");
        // Tap-to-continue is a Text and a Button on one object, with its click sent to
        // GameOverCanvas.Tap.
        Button tapButton = tap.AddComponent<Button>();
        Listen(tapButton, over, "Tap");

        GameObject panel = Ui("AchievementPanel", c);
        HostClips.Setup(panel, "AchievementShow:0.3:DelegateMessageUpwards:PlayStampSound",
            "AchievementShow:0.6:DelegateMessageUpwards:PlayCoinSound", "AchievementShow:1:OnShowAnimationFinished",
            "AchievementHide:0.5:OnHideAnimationFinished");
        TMPro.TextMeshProUGUI title = Add<TMPro.TextMeshProUGUI>(Ui("AchievementTitle", panel.transform));
        // The shadow title starts inactive.
        TMPro.TextMeshProUGUI titleShadow = Add<TMPro.TextMeshProUGUI>(Ui("AchievementTitleShadow", panel.transform, false));
        AchievementPanel achievement = Add<AchievementPanel>(panel, "titleLabel1", title, "titleLabel2", titleShadow,
            "iconImage", Add<Image>(Ui("Icon", panel.transform)), "coinsLabel", Label("AchievementCoins", panel.transform, "0"),
            "coinAfterTextLabel", Add<Image>(Ui("CoinIcon", panel.transform)), "defaultIcon", Sprite("Badge"),
            "dynamiteSprite", Sprite("DynamiteIcon"), "treasureChestSprite", Sprite("TreasureChest"), "coinSprite", Sprite("Coin"));

        GameObject kamcord = Ui("Kamcord", c);
        // msTestDrive has to be set by BuildOffers before this call, or TVOfferTryCar receives
        // null.
        Set(over, "blackOutFinal", BlackOut(c), "panelBottom", bottom, "tapToContinue", tap, "achievementPanel", achievement,
            "contentPanel", contentGroup, "gameInfoPanel", infoPanel, "kamcordPanel", kamcord.transform,
            "kamcordImage", Add<Image>(Ui("KamcordImage", kamcord.transform)), "spacingPanel", Ui("Spacing", c).transform,
            "stampSound", Add<AudioSource>(Obj("StampSound", c), "clip", Clip("Stamp"), "playOnAwake", false),
            "coinSound", Add<AudioSource>(Obj("CoinSound", c), "clip", Clip("CoinCount"), "playOnAwake", false),
            "meButton", me.image, "meDefaultSprite", Sprite("Me"), "meKamcordSprite", Sprite("Kamcord"),
            "CoinsEarned", coinsEarned, "TVOfferTryCar", msTestDrive);
        // TimeLock and GameOverMenu sit on the root object, the canvas's parent.
        Add<TimeLock>(go);
        Add<GameOverMenu>(go, "canvas", over, "firstSelectedButton", play.gameObject);
    }

    // ---- achievements ----

    static void BuildAchievements(MainMenu menu)
    {
        // Hidden until the achievements button shows it (its Awake builds the list).
        GameObject root = Canvas("UIAchievements", null, false, false);
        // This root is not in msRoots, so it stays off after ActivateRoots.
        Cover(root);
        Transform r = root.transform;
        Label("Title", r, "Achievements", "Achievements");
        GameObject panelTop = Ui("PanelTop", r);
        // Back here and the main menu's Me button both call OnAchievementPressed.
        Button back = Button("AchievementsBack", r, menu, "OnAchievementPressed", "Back");
        Button online = Button("OnlineAchievements", r, menu, "ShowAchievementsOnline", "Leaderboards");
        Scrollbar scroll = Add<Scrollbar>(Ui("Scrollbar", r));
        GameObject list = Ui("List", r);
        // UICam is the main camera that BuildCamera stored in msCamera.
        Add<AchievementUI>(list, "AchievementUnLockedPrefab", P.AchievementUnlocked, "AchievementLockedPrefab", P.AchievementLocked,
            "BackButton", back, "AchButton", online, "UICam", msCamera,
            "scrollBar", scroll, "panelTop", panelTop.transform,
            "remembererBottom", Add<SelectionRememberer>(back.gameObject), "remembererTop", Add<SelectionRememberer>(online.gameObject),
            "remembererTop2", Add<SelectionRememberer>(panelTop));
        // The menu holds this screen's root and its back button.
        Set(menu, "UIAchievements", root, "AchievementBackButton", back.gameObject);
    }
}
