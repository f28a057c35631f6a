/*
 * Builds an endless road from pooled segments around the player's car and runs the traffic, coins,
 * cones, trees and floating labels on it. Segments are appended at a running road offset, world
 * position and heading, and kept in mParts in order of Start, which is what GetPart's binary
 * search relies on. Each LateUpdate drops segments that fall behind into a short despawn queue,
 * appends at most one segment ahead, and then fills six lanes from spawn queues that drift with
 * each lane's offset. Start must run first because it fetches the pools and lays the first road.
 * InitPlayerCar supplies the car that every distance check is measured from.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;

/// <summary>
/// Singleton scene component: Awake publishes it through Instance, and other code reaches the pools
/// and GetPart through it.
/// </summary>
public class Autobahn : MonoBehaviour {
  public Transform partOpen;
  public Transform partOpenToBase;
  public Transform partBase;
  public Transform partBaseStretched;
  public Transform partBridge;
  public Transform partCurve15;
  public Transform partParkingSpace;
  public PhysicMaterial asphaltMaterial;
  public GameObject conePrefab;
  /// <summary>
  /// Weighted by distributionFact: Awake normalises the weights and ChooseNextCollectable draws
  /// from them.
  /// </summary>
  public List<Collectable> collectables = new List<Collectable>();
  public List<Transform> trees = new List<Transform>();
  public List<Car> cars = new List<Car>();
  public List<Car> trucks = new List<Car>();
  public bool spawnTraffic = true;
  public TerrainPart terrainPart;
  public List<GameObject> parkingSpaceObjects = new List<GameObject>();
  public bool tutorialMode = false;
  /// <summary>
  /// Number of coins forced into lane 3 during the tutorial, and the coin count after which the
  /// switch-lane arrow is shown.
  /// </summary>
  public static readonly int ksTutorialModeCoinsRightLane = 3;

  public GameObject cameraObj;
  public GameObject backgroundPlane;
  public TextMesh infoTextPrefab;

  /// <summary>
  /// Multiplier on the gap between queued traffic. While a player exists it falls by
  /// trafficDistanceFactLossPerMinute per minute down to 1, and it resets to 3 on a crash. With the
  /// defaults it goes from 3 to 1 in two minutes.
  /// </summary>
  public float trafficDistanceFact = 3f;
  public float trafficDistanceFactLossPerMinute = 1f;

  /// <summary>
  /// Created once in Awake and kept across scene loads with DontDestroyOnLoad, so later Autobahn
  /// instances reuse the same parent.
  /// </summary>
  private static Transform msCarMeshParent;
  public Transform carMeshParent {
    get { return msCarMeshParent; }
  }
  /// <summary>
  /// Set in Awake. OnDestroy clears it only if it still points at this object, so a newer instance
  /// is not unset.
  /// </summary>
  private static Autobahn msInstance;
  public static Autobahn Instance {
    get { return msInstance; }
  }

  /// <summary>
  /// Contiguous segments in increasing Start order; each one begins where the previous one ends.
  /// </summary>
  private List<AutobahnPart> mParts = new List<AutobahnPart>();
  private int mNextPartId = 0;
  /// <summary>
  /// Road offset (Start) of the next segment. Start sets it to -240 so that the parking space
  /// covers -240..0.
  /// </summary>
  private float mNextPartOffset = 0f;
  /// <summary>
  /// Accumulated yaw in degrees; only curves change it.
  /// </summary>
  private float mNextPartRotation = 0f;
  private Vector3 mNextPartPosition = Vector3.zero;
  public float partLength = 15f;
  /// <summary>
  /// Road offset of the next coin slot; SpawnCollectables moves it forward by 15 per slot.
  /// </summary>
  private float mNextCoin = 50;
  private int mLastCoinLane = 0;
  float mCollectableDistributionSum;
  /// <summary>
  /// Reciprocal of the weight sum, so the scaled weights add up to 1.
  /// </summary>
  private float mCollectableDistributionFact = 1f;
  Collectable mNextCollectable;
  private float mNextCone = 70f;
  private float mCarFactSum;
  private float mTruckFactSum;
  List<Car> mCarsAndTrucks = new List<Car>();
  /// <summary>
  /// Lane ids for coins are multiplied by this sign. Open-road stretches set it to 0 for a while
  /// and then flip it, using mCoinLaneSign2 to remember the last side.
  /// </summary>
  private int mCoinLaneSign = 1;
  private int mCoinLaneSign2 = 1;
  private int mTerrainPartRound = 0;
  /// <summary>
  /// Bit n of this seed decides whether bridge group n is built as a bridge.
  /// </summary>
  private int mTerrainSeed = 0;
  private int mTutorialModeCoinsSpawned = 0;

  private CarAvatar mActiveCarAvatar;
  private Car mPlayerCar;
  public enum TutorialModePhase {
    Initial = 1,
    ChangedLane,
  }
  private TutorialModePhase mTutorialModePhase = TutorialModePhase.Initial;
  protected bool mGameStarted = false;
  /// <summary>
  /// Cars created after the player crashed; CreateCar stops once this passes mMaxCarsAfterCrash.
  /// </summary>
  private int mCarsAfterCrash = 0;
  /// <summary>
  /// Segments appended since the last change of road type. It drives when the road can open and how
  /// long an open stretch lasts.
  /// </summary>
  private int mRoadTypeCounter = 0;
  private bool mRoadOpen = false;
  /// <summary>
  /// Set by a random roll and kept until enough straight segments are queued for an open stretch to
  /// fit.
  /// </summary>
  private bool mRoadOpeningQueued = false;
  private bool mCollisionMode = false;
  /// <summary>
  /// Which side the collision applies to: +1 positive lanes, -1 negative lanes, 0 both.
  /// </summary>
  private int mCollisionSide = 0;

  private SpawnPool mBahnPool, mVehiclesPool, mCollectablesPool, mParticlesPool, mDecorPool, mSoundEffectsPool, mVegetationPool, mShurikenPool;
  public SpawnPool VehiclesPool { get { return mVehiclesPool; } }
  public SpawnPool CollectablesPool { get { return mCollectablesPool; } }
  public SpawnPool VegetationPool { get { return mVegetationPool; } }
  public SpawnPool ParticlesPool { get { return mParticlesPool; } }
  public SpawnPool DecorPool { get { return mDecorPool; } }
  public SpawnPool SoundEffectsPool { get { return mSoundEffectsPool; } }
  public SpawnPool ShurikenPool { get { return mShurikenPool; } }

  /// <summary>
  /// Returns whether something at bahnPos may be despawned. It always allows this unless the player
  /// has crashed and a stretched part exists. Going forward, only positions past the stretched
  /// part's start plus mRoadExtraCrashed qualify (start 900 and extra 50 means above 950). Going in
  /// reverse, only positions more than mRoadExtraCrashed before the oldest segment still in the
  /// scene qualify: the despawn queue's head, or else mParts[0].
  /// </summary>
  public bool CanDespawn(AutobahnPart oldPart, AutobahnPart newPart, bool reversed, float bahnPos) {
    if (mPlayerCar == null || !mPlayerCar.HasCrashed || mStretchedPartInfo == null) {
      return true;
    }
    if (!reversed) {
      return bahnPos > mStretchedPartInfo.Start + mRoadExtraCrashed;
    } else {
      float firstBahnPos;
      if (mDespawnQueue.Count > 0) {
        firstBahnPos = mDespawnQueue[0].Start;
      } else if (mParts.Count > 0) {
        firstBahnPos = mParts[0].Start;
      } else {
        return true;
      }
      return bahnPos < firstBahnPos - mRoadExtraCrashed;
    }
  }

  /// <summary>
  /// Normalises the collectable weights, picks the first collectable, and caches the parking-space
  /// renderers so that RemoveParkingSpace can hide them later without searching again.
  /// </summary>
  void Awake () {
    msInstance = this;
    if (msCarMeshParent == null) {
      GameObject carMeshes = new GameObject("CarMeshes");
      GameObject.DontDestroyOnLoad(carMeshes);
      msCarMeshParent = carMeshes.transform;
    }

    mCollectableDistributionSum = 0f;
    for (int c = 0; c < collectables.Count; c++) {
      mCollectableDistributionSum += collectables[c].distributionFact;
    }
    mCollectableDistributionFact = 1f / mCollectableDistributionSum;
    ChooseNextCollectable();
    foreach (GameObject parkingSpace in parkingSpaceObjects) {
      mParkingSpaceRenderers.Add(parkingSpace.GetComponentsInChildren<Renderer>());
    }
  }

  void OnDestroy() {
    if (msInstance == this) {
      msInstance = null;
    }
  }

  /// <summary>
  /// Roulette pick over the normalised weights. With weights 3 and 1 the factor is 0.25, so a
  /// random value of 0.6 stops at the first item (sum 0.75) and 0.8 goes on to the second. The loop
  /// also ends at the last item, so rounding that leaves the sum just under the value still yields
  /// a collectable.
  /// </summary>
  private void ChooseNextCollectable() {
    if (collectables.Count == 0) {
      return;
    }

    float value = UnityEngine.Random.value;
    int i = 0;
    float sum = 0f;
    Collectable c = null;
    do {
      c = collectables[i];
      sum += c.distributionFact * mCollectableDistributionFact;
      i++;
    } while (sum < value && i < collectables.Count);
    mNextCollectable = c;
  }

  /// <summary>
  /// A stored GameTime of zero switches the tutorial on before the lanes are built, so the positive
  /// lanes start out blocked.
  /// </summary>
  void Start () {
    if (PlayerVault.GetLong("GameTime") == 0) {
      tutorialMode = true;
    }

    mBahnPool = PoolManager.Pools["Bahn"];
    mVehiclesPool = PoolManager.Pools["Vehicles"];
    mCollectablesPool = PoolManager.Pools["Collectables"];
    mVegetationPool = PoolManager.Pools["Vegetation"];
    mParticlesPool = PoolManager.Pools["Particles"];
    mDecorPool = PoolManager.Pools["Decor"];
    mSoundEffectsPool = PoolManager.Pools["SoundEffects"];
    mShurikenPool = PoolManager.Pools["Shuriken"];

    // Index to lane id: 0,1,2 become -3,-2,-1 and 3,4,5 become 1,2,3. GetLane inverts this
    // mapping. Positive ids get 35 as the second Lane argument and negative ids get -35.
    for (int i=0;i<mLanes.Length;i++) {
      int n;
      float pos;
      if (i < 3) {
        n = -3 + i;
      } else {
        n = 1 + (i-3);
      }
      if (n > 0) {
        pos = 35f;
      } else {
        pos = -35f;
      }
      mLanes[i] = new Lane(n, pos);
      if (tutorialMode && n > 0) {
        mLanes[i].Blocked = true;
      }
    }

    // Setup up cars and trucks
    mCarFactSum = 0f;
    mTruckFactSum = 0f;
    // Cars are added before trucks, so a roll below mCarFactSum in LateUpdate can only land on a
    // car. That ordering is what lets trucks be excluded just by leaving mTruckFactSum out of the
    // range.
    foreach (Car car in cars) {
      if (car != null) {
        mCarFactSum += car.carSpawnFact;
        mCarsAndTrucks.Add(car);
      }
    }
    foreach (Car truck in trucks) {
      if (truck != null) {
        mTruckFactSum += truck.carSpawnFact;
        mCarsAndTrucks.Add(truck);
      }
    }
    backgroundPlane.SetActive(true);

    // The first segment is the 240-long parking space placed behind the origin, so normal road
    // starts at offset 0. Segments with a negative Start are treated as parking space by
    // SpawnTrees and DespawnPart.
    mNextPartOffset = -240f;
    mNextPartPosition = new Vector3(0f, 0f, mNextPartOffset);
    AppendPart(partParkingSpace, 240f, 0f);
    // With a terrain source, six segments come from its queue; without one, ten plain straights
    // are laid.
    if (terrainPart != null) {
      terrainPart.GetParts(nextParts);
      mTerrainSeed = terrainPart.GetSeed(mTerrainPartRound++);
      for (int i=0;i<6;i++) {
        AppendNextPart();
      }
    } else {
      for (int i=0;i<10;i++) {
        AppendPart(partBase, 15f, 0f);    
      }
    }
    AchievementManager.LoadFromVault();
  }

  /// <summary>
  /// Counts queued terrain segments up to the first curve or bridge. An open stretch may only start
  /// when this count covers its full length.
  /// </summary>
  int NumStraightsAhead() {
    int straights = 0;
    LinkedListNode<AutobahnPartSpawnInfo> node = nextParts.First;
    while (node != null) {
      if (node.Value.curved || node.Value.bridge) {
        break;
      }
      straights++;
      node = node.Next;
    }
    return straights;
  }

  /// <summary>
  /// Random road used when there is no terrain source. An open stretch is 15 open segments followed
  /// by a closing piece. Otherwise there is a 5% chance of a left curve, 5% of a right curve, and
  /// 3% of opening once 10 segments have passed; anything else is a straight. Within an open
  /// stretch, coins are taken off the road for counters 4 to 10. At 11 the side flips: if
  /// mCoinLaneSign2 is 1, the sign becomes -1 for this stretch and 1 for the next.
  /// </summary>
  private void AppendRandomPart() {
    if (mRoadOpen) {
      if (mRoadTypeCounter >= 4) {
        if (mRoadTypeCounter < 11) {
          mCoinLaneSign = 0;
        } else if (mRoadTypeCounter == 11) {
          mCoinLaneSign = - mCoinLaneSign2;
          mCoinLaneSign2 = mCoinLaneSign;
        }
      }
      if (mRoadTypeCounter < 15) {
        AutobahnPart part = AppendPart(partOpen, 15f, 0f);
        part.centerHeight = 0f;
        part.isOpen = true;
        mRoadTypeCounter++;
      } else {
        AppendPart(partOpenToBase, 15f, 0f).centerHeight = 0f;
        mRoadOpen = false;
        mRoadTypeCounter = 0;
      }
    } else {
      int rnd = UnityEngine.Random.Range(0, 100);
      if (rnd < 5) {
        // A curve covers 74 units of road offset, turns 15 degrees, and is placed 180-degree
        // rotated with 6 extra units used only to centre the mesh.
        AppendCurve(partCurve15, 74, 6f, 180f, -15f);
        mRoadTypeCounter++;
      } else if (rnd < 10) {
        AppendCurve(partCurve15, 74, 6f, 180f, 15f);
        mRoadTypeCounter++;
      } else if (rnd < 13 && mRoadTypeCounter >= 10) {
        // The transition piece is rotated 180 degrees to open the road; unrotated, it closes the
        // road again.
        AppendPart(partOpenToBase, 15f, 180f).centerHeight = 0f;
        mRoadOpen = true;
        mRoadTypeCounter = 0;
      } else {
        AppendPart(partBase, 15f, 0f);
        mRoadTypeCounter++;
      }
    }
  }

  LinkedList<AutobahnPartSpawnInfo> nextParts = new LinkedList<AutobahnPartSpawnInfo>();
  /// <summary>
  /// Takes the next segment from the terrain queue, refilling it through MoveParts and GetParts
  /// when it runs empty. Each refill takes a fresh seed for bridge groups. If a refill yields
  /// nothing, no segment is appended on this call.
  /// </summary>
  private void AppendNextPart() {
    if (nextParts.Count == 0) {
      if (terrainPart == null) {
        AppendRandomPart();
        return;
      } else {
        terrainPart.MoveParts();
        terrainPart.GetParts(nextParts);
        if (nextParts.Count == 0) {
          return;
        }
        mTerrainSeed = terrainPart.GetSeed(mTerrainPartRound++);
      }
    }

    AutobahnPartSpawnInfo info = nextParts.First.Value;
    nextParts.RemoveFirst();
    if (info.curved) {
      AppendCurve(partCurve15, info.length, info.posExtra, info.rot, info.curveDegree);
      mRoadTypeCounter++;
    } else if (mRoadOpen) {
      if (mRoadTypeCounter >= 4) {
        if (mRoadTypeCounter < 11) {
          mCoinLaneSign = 0;
        } else if (mRoadTypeCounter == 11) {
          mCoinLaneSign = - mCoinLaneSign2;
          mCoinLaneSign2 = mCoinLaneSign;
        }
      }
      // An open stretch ends early when the next queued segment is missing or curved, so an open
      // segment is never followed directly by a curve.
      if (mRoadTypeCounter < 15 && nextParts.First != null && !nextParts.First.Value.curved) {
        AutobahnPart part = AppendPart(partOpen, 15f, 0f);
        part.centerHeight = 0f;
        part.isOpen = true;
        mRoadTypeCounter++;
      } else {
        AppendPart(partOpenToBase, 15f, 0f).centerHeight = 0f;
        mRoadOpen = false;
        mRoadTypeCounter = 0;
      }
    } else {
      int rnd = UnityEngine.Random.Range(0, 100);
      // A 3% roll after 10 segments only queues the opening. It happens once at least 15 straights
      // are ahead, which matches the open-stretch length, and only outside collision mode and the
      // tutorial.
      if (rnd < 3 && mRoadTypeCounter >= 10) {
        mRoadOpeningQueued = true;
      }
      if (mRoadOpeningQueued && NumStraightsAhead() >= 15 && !mCollisionMode && !tutorialMode) {
        mRoadOpeningQueued = false;
        AppendPart(partOpenToBase, 15f, 180f).centerHeight = 0f;
        mRoadOpen = true;
        mRoadTypeCounter = 0;
      } else {
        // Seed 5 (binary 101), for example, builds groups 0 and 2 as bridges and group 1 as plain
        // road. A negative group is never a bridge.
        if (info.bridge && info.bridgeGroup >= 0 &&
            ((mTerrainSeed >> info.bridgeGroup) & 1) != 0) {
          AutobahnPart part = AppendPart(partBridge, 15f, 0f);
          part.isBridge = true;
        } else {
          AppendPart(partBase, 15f, 0f);
        }
        mRoadTypeCounter++;
      }
    }
  }

  private Lane[] mLanes = new Lane[6];

  /// <summary>
  /// Returns null for lane 0 and for ids beyond ±3; callers that step to neighbours rely on this at
  /// the edges.
  /// </summary>
  public Lane GetLane(int laneId) {
    if (laneId < -3 || laneId == 0 || laneId > 3) {
      return null;
    }
    if (laneId < 0) {
      return mLanes[laneId+3];
    } else {
      return mLanes[laneId+2];
    }
  }

  /// <summary>
  /// The player car is registered with no segment. Its lane is unblocked at once unless the
  /// tutorial is running. In crash game mode the extra road kept around a crash is set to zero.
  /// </summary>
  public void InitPlayerCar(GameObject playerCar, float bahnPos, int lane) {
    Car c = playerCar.GetComponent<Car>();
    mPlayerCar = c;
    c.Init(this, null, bahnPos, lane, c.speed, false);

    if (!tutorialMode) {
      UnblockLane(lane);
    }
    if (mPlayerCar.GetComponent<PlayerCar>().crashGameMode) {
      mRoadExtraCrashed = 0f;
    }
  }

  /// <summary>
  /// Queue positions are relative to the lane offset, so the road position is e.pos plus
  /// LaneOffset. SpawnCounter counts only once a player exists and feeds the lane-balance check in
  /// LateUpdate.
  /// </summary>
  public Car CreateCarFromQueueElement(SpawnQueue.Element e, Lane l) {
    if (mPlayerCar != null) {
      l.SpawnCounter++;
    }
    return CreateCar(e.prefab, e.pos + l.LaneOffset, l.LaneId);
  }

  float mRoadBehind = 120f;
  float mRoadAhead = 250f;
  float mRoadAheadSpawnBuffer = 10f;
  float mRoadExtraCrashed = 50f;

  /// <summary>
  /// Placement used when no segment covers the spawn position.
  /// </summary>
  Vector3 objectSpawnPos = new Vector3(0f, 1000f, 0f);
  int mMaxCarsAfterCrash = int.MaxValue;

  /// <summary>
  /// Segments already taken out of mParts whose scene objects are kept for a while. This keeps road
  /// visible behind the player and lets GetPart walk back to them through Prev links.
  /// </summary>
  List<AutobahnPart> mDespawnQueue = new List<AutobahnPart>();

  int mDespawnQueueMax = 8;

  /// <summary>
  /// Queues a removed segment. When the queue holds mDespawnQueueMax entries, the oldest one is
  /// returned to its pools and the parking space is hidden if that segment is it. The reversed
  /// stretched piece then moves to the start of the following segment, and that segment's Prev link
  /// is cut so that walks through Prev stop there.
  /// </summary>
  private void DespawnPart(AutobahnPart t) {
    if (t == null) {
      return;
    }

    if (mDespawnQueue.Count >= mDespawnQueueMax) {
      AutobahnPart oldest = mDespawnQueue[0];
      if (oldest.Start < 0) {
        RemoveParkingSpace();
      }
      mDespawnQueue.RemoveAt(0);
      if (oldest.Object != null) mBahnPool.Despawn(oldest.Object.transform);
      oldest.Despawn();
      UpdateStretchedPartBack(oldest.Next);
      if (oldest.Next != null) {
        oldest.Next.Prev = null;
      }
      mAutobahnPartPool.Despawn(oldest);
    }
    mDespawnQueue.Add(t);
  }

  List<Renderer[]> mParkingSpaceRenderers = new List<Renderer[]>();
  private void RemoveParkingSpace() {
    foreach (Renderer[] rendArray in mParkingSpaceRenderers) {
      foreach (Renderer rend in rendArray) {
        rend.enabled = false;
      }
    }
  }

  List<Car> mCarList = new List<Car>();

  /// <summary>
  /// Each lane appends its cars to the shared list from index ci and returns the new count. All
  /// cars are gathered before any of them updates. Each slot is nulled after use so the list holds
  /// no stale references.
  /// </summary>
  private void UpdateCars() {
    float dt = Time.deltaTime;
    int ci = 0;
    for (int li=0;li<mLanes.Length;li++) {
      ci = mLanes[li].UpdateCars(dt, mCarList, ci);
    }
    for (int i=0; i<ci; i++) {
      Car c = mCarList[i];
      mCarList[i] = null;
      if (c != null) {
        c.DoUpdate(dt);
      }
    }
  }

  void Update () {
    UpdateCars();
    if (tutorialMode) {
      UpdateTutorialMode();
    }

    // The defaults 1 and 0 make the label range empty when no segments exist, which skips the
    // loop.
    float minBahnPos = 1f;
    float maxBahnPos = 0f;
    if (mParts.Count > 0) {
      minBahnPos = mParts[0].Start;
      maxBahnPos = mParts[mParts.Count - 1].Start + mParts[mParts.Count - 1].Length;
    }

    float labelExtraSpace = 27f;
    float scoredBahnPosition = 0;
    float actualBahnPosition = 0;
    if (mPlayerCar != null && mPlayerCar.AutobahnPart != null) {
      scoredBahnPosition = mPlayerCar.ScoredBahnPosition;
      float d;
      actualBahnPosition = mPlayerCar.AutobahnPart.GetBahnPosition(mPlayerCar.transform.position, out d);
    }

    if (minBahnPos < maxBahnPos) {
      for (int i = 0; i < mLabels.Count; i++) {
        AutobahnLabel l = mLabels[i];

        float pos = scoredBahnPosition;
        if (l.Sticked) {
          // A sticky label glides up to 27 units ahead of the car over its first 0.25 s of
          // StickyTime; at 0.1 s the offset is 0.4 × 27 = 10.8.
          pos = actualBahnPosition + labelExtraSpace * Mathf.Min(l.StickyTime * 4f, 1f);
        }
        if (l.StickToPlayer && mPlayerCar != null && pos > l.Position) {
          l.Update(GetPart(pos), pos);
        }
        // Labels outside the loaded road are despawned; those inside are spawned on the segment
        // that covers their position.
        if (l.Position < minBahnPos || l.Position > maxBahnPos) {
          l.Despawn();
          continue;
        }
        if (!l.Spawned) {
          AutobahnPart p = GetPart(l.Position);
          l.Spawn(p, infoTextPrefab);
        }
      }
    }
  }

  /// <summary>
  /// Runs after the cars have moved. The order is: update the traffic gap factor, advance lane
  /// offsets, move the camera and background, trim and extend the road, compute the traffic window,
  /// spawn traffic, then place queued collectables.
  /// </summary>
  void LateUpdate () {
    float playerSpeed = 0f;
    if (mPlayerCar != null) {
      trafficDistanceFact -= trafficDistanceFactLossPerMinute * Time.deltaTime / 60f;
      if (trafficDistanceFact <= 1f) {
        trafficDistanceFact = 1f;
      }
      playerSpeed = mPlayerCar.speed;
      if (mPlayerCar.HasCrashed) {
        trafficDistanceFact = 3f;
      }
    }

    for (int i=0;i<mLanes.Length;i++) {
      Lane l = mLanes[i];
      // Moving the lane offset shifts every queued element of that lane at once, because element
      // positions are stored relative to it.
      l.LaneOffset += Time.deltaTime * l.LaneSpeed;
    }

    if (mPlayerCar != null) {
      Car playerCar = mPlayerCar;
      playerCar.UpdateCamera(cameraObj);
      if (backgroundPlane != null) {
        Vector3 pos = playerCar.transform.position;
        // Snaps the background to a 40-unit grid, so x = 95 places it at 80.
        float x = Mathf.Floor(pos.x / 40f) * 40f;
        float z = Mathf.Floor(pos.z / 40f) * 40f;
        backgroundPlane.transform.position = new Vector3(x, backgroundPlane.transform.position.y, z);
      }

      // Removes segments that end more than mRoadBehind behind the player, always keeping at least
      // one.
      while (mParts.Count > 1 && mParts[0].Start + mParts[0].Length < playerCar.BahnPosition - mRoadBehind) {
        AutobahnPart t = mParts[0];
        mParts.RemoveAt(0);
        t.Removed = true;
        DespawnPart(t);
      }

      // At most one segment is appended per frame while the road ends within mRoadAhead of the
      // player.
      if (mNextPartOffset < playerCar.BahnPosition + mRoadAhead) {
        AppendNextPart();
      }
    }

    float minBahnPos = 1f;
    float maxBahnPos = 0f;
    float maxBahnPosSpawn = 0f;
    if (mParts.Count > 0) {
      minBahnPos = mParts[0].Start;
      // Traffic appears 10 units before the start of the last segment. Lanes with negative speed
      // use maxBahnPosSpawn instead, which is the middle of the last segment.
      maxBahnPos = mParts[mParts.Count - 1].Start - mRoadAheadSpawnBuffer;
      maxBahnPosSpawn = mParts[mParts.Count - 1].Start + mParts[mParts.Count - 1].Length * 0.5f;
    }
    if (minBahnPos < maxBahnPos) {
      // After a crash the window grows toward where the camera looks. Facing against the road with
      // kept segments behind, it extends back by mRoadAhead + mRoadExtraCrashed (300 by default);
      // otherwise it extends ahead by mRoadExtraCrashed.
      if (mPlayerCar != null && mPlayerCar.HasCrashed && mPlayerCar.AutobahnPart != null) {
        Vector3 cameraDir = GameCamera.mainCameraTransform.TransformDirection(Vector3.forward);
        cameraDir.y = 0f;
        cameraDir.Normalize();
        Vector3 vehicleDir = mPlayerCar.AutobahnPart.GetCarDirection(mPlayerCar.BahnPosition);
        float dot = Vector3.Dot(cameraDir, vehicleDir);
        if (dot < 0f && mDespawnQueue.Count > 0) {
          minBahnPos -= mRoadAhead + mRoadExtraCrashed;
        } else {
          maxBahnPos += mRoadExtraCrashed;
          maxBahnPosSpawn += mRoadExtraCrashed;
        }
      }

      // Lanes faster than the player fill from behind and slower ones from ahead; the queue on the
      // unused side is cleared.
      for (int li=mLanes.Length-1;li>=0;li--) {
        Lane lane = mLanes[li];
        if (lane.LaneSpeed > playerSpeed) {
          lane.QueueAhead.Clear();
        } else {
          lane.QueueBehind.Clear();
        }

        SpawnQueue q;
        float spawnIfBefore;
        float tailPos;
        float dir;
        if (lane.LaneSpeed > playerSpeed) {
          q = lane.QueueBehind;
          spawnIfBefore = minBahnPos;
          dir = 1f;
          // Without a player, the first element is anchored at the far edge of the window, so the
          // loop fills the whole loaded road at once. With a player, it is anchored at the spawn
          // edge.
          tailPos = ((mPlayerCar == null) ? maxBahnPos : spawnIfBefore) - lane.LaneOffset;
        } else {
          q = lane.QueueAhead;
          spawnIfBefore = maxBahnPos;
          if (lane.LaneSpeed < 0) spawnIfBefore = maxBahnPosSpawn;
          dir = -1f;
          tailPos = ((mPlayerCar == null) ? minBahnPos : spawnIfBefore) - lane.LaneOffset;
        }

        // Negative lanes use at least 3 for distanceFact, and a larger traffic factor overrides
        // it. The lane-balance tolerance is two spawns.
        int maxDiff = 2;
        float distanceFact = 1f;
        if (li < 3) distanceFact = 3f;
        distanceFact = Mathf.Max(trafficDistanceFact, distanceFact);
        float queuedTo = 75f * distanceFact;

        bool change;
        // Repeats until nothing changes: spawn or discard the head element once it crosses the
        // spawn edge, and generate a new element whenever the queue is empty.
        do {
          change = false;
          if (!q.Empty) {
            SpawnQueue.Element el = q.First;
            // Tests the element's edge nearest the window. For dir 1 the condition is pos - len/2
            // > spawnIfBefore; for dir -1 it is pos + len/2 < spawnIfBefore.
            if ((dir * ((el.pos + lane.LaneOffset) - el.length*0.5f*dir)) > dir*spawnIfBefore) {
              // The back edge of this element becomes the anchor for the next element generated.
              tailPos = el.pos - el.length*0.5f*dir;
              bool blocked = lane.Blocked;
              // A crashed lane keeps spawning while CrashCounter is positive. With a counter of 2,
              // two checks pass and the third is blocked.
              if (!blocked && lane.Crashed) {
                blocked = lane.CrashCounter-- <= 0;
              }

              bool removeElementFromQueue = false;

              // In collision mode, elements on the collision side are dropped; side 0 drops them
              // on both sides.
              if (mCollisionMode) {
                if (lane.LaneId < 0 && mCollisionSide <= 0) {
                  removeElementFromQueue = true;
                }
                if (lane.LaneId > 0 && mCollisionSide >= 0) {
                  removeElementFromQueue = true;
                }
              } else {
                float pos = el.pos + lane.LaneOffset;
                float d = queuedTo + el.length;

                Lane laneLeft  = GetLane(lane.LaneId-1);
                Lane laneRight = GetLane(lane.LaneId+1);
                // Check if we need to remove this element
                if (mPlayerCar == null || !mPlayerCar.HasCrashed) {
                  // Drops the element if this lane has spawned more than two cars beyond a
                  // neighbour, which keeps lane densities close.
                  removeElementFromQueue = removeElementFromQueue || (laneLeft  != null && lane.SpawnCounter > laneLeft.SpawnCounter + maxDiff);
                  removeElementFromQueue = removeElementFromQueue || (laneRight != null && lane.SpawnCounter > laneRight.SpawnCounter + maxDiff);
                  if (!blocked) {
                    if (mPlayerCar == null) {
                      // Without a player, the element waits if either adjacent lane has a car
                      // within half the gap of it.
                      blocked = (laneLeft != null && laneLeft.HasCarInRange(pos-d*0.5f, pos+d*0.5f)) || (laneRight != null && laneRight.HasCarInRange(pos-d*0.5f, pos+d*0.5f));
                    } else {
                      // Neighbours wrap within the same direction group. Index 0 gets left 2 and
                      // right 1, and index 4 gets left 3 and right 5. The half-range is d × 0.375
                      // per index step, so index 0 checks 0.75d toward index 2 and 0.375d toward
                      // index 1. The element is blocked only when both of these lanes have a car
                      // in range.
                      int iLaneLeft = (li/3)*3 + (li+3-1)%3;
                      int iLaneRight = (li/3)*3 + (li+3+1)%3;
                      Lane nearLaneLeft = mLanes[iLaneLeft];
                      Lane nearLaneRight = mLanes[iLaneRight];
                      float dl = d * 0.5f * (1f + ((0.75f * Mathf.Abs(li - iLaneLeft)) - 1f));
                      float dr = d * 0.5f * (1f + ((0.75f * Mathf.Abs(li - iLaneRight)) - 1f));
                      blocked = nearLaneLeft.HasCarInRange(pos-dl, pos+dl) && nearLaneRight.HasCarInRange(pos-dr, pos+dr);
                    }
                  }
                }
              }

              if (!blocked && !removeElementFromQueue) {
                CreateCarFromQueueElement(el, lane);
                q.RemoveFirst();
                change = true;
              } else if (removeElementFromQueue) {
                q.RemoveFirst();
              } else {
                // A blocked element is held at the spawn edge in lane-relative terms, so it stays
                // just outside the window instead of drifting in.
                el.pos = spawnIfBefore - lane.LaneOffset;
              }
            }
          }
          if (q.Empty) {
            float dist = UnityEngine.Random.Range(0f, 2f);
            // The new element goes (15 + 25·r)·distanceFact beyond the anchor, where r is random
            // in 0..2. With factor 1 and r = 1 that is 40 units.
            float pos = tailPos - 15f * dir * distanceFact - dist * 25f * dir * distanceFact;
            Car c = null;
            float carFactSum = mCarFactSum;
            float factSum = 0f;
            // Trucks are excluded from indices 2 and 3 (lanes -1 and 1), and from index 5 (lane 3)
            // at negative positions.
            if (li != 2 && li != 3 && (li != 5 || pos >= 0f)) {
              carFactSum += mTruckFactSum;
            }
            // Cumulative pick. With a car weighted 2, a truck weighted 1 and a roll of 2.5 out of
            // 3, the loop passes the car (sum 2) and ends on the truck. A roll below mCarFactSum
            // breaks before any truck is reached.
            float rnd = UnityEngine.Random.value * carFactSum;
            for (int ci=0; ci<mCarsAndTrucks.Count; ci++) {
              if (rnd < factSum) break;
              c = mCarsAndTrucks[ci];
              factSum += c.carSpawnFact;
            }
            if (c != null) {
              float l = c.length;
              SpawnQueue.Element el = SpawnQueue.Element.Spawn();
              el.Init(pos, l, c, UnityEngine.Random.Range(0, SemiRandom.MaxSeed));
              q.AddFirst(el);
              change = true;
            }
          }
        } while (change);
      }

      // Pending collectables are keyed by road offset and placed once they fall inside the window,
      // in ascending order.
      while (!mCollectableSpawnQueue.IsEmpty && mCollectableSpawnQueue.Peek().Key < maxBahnPos) {
        float pos = mCollectableSpawnQueue.Peek().Key;
        QueuedCollectable q = mCollectableSpawnQueue.DequeueValue();
        AutobahnPart t = GetPart(pos);
        if (t != null) {
          t.SpawnCollectable(q.prefab, pos, q.lane);
        }
      }
    }
  }

  /// <summary>
  /// Editor-only road piece, instantiated without pooling under this object and named with a
  /// three-digit counter.
  /// </summary>
  private GameObject AppendEditorObject(Transform baseObj, Vector3 pos, Quaternion rot) {
    GameObject part = (GameObject)Instantiate(baseObj.gameObject, pos, rot);
    part.transform.parent = transform;
    part.name = "Road" + mChildObjectId.ToString("D3");
    mChildObjectId++;
    return part;
  }

  /// <summary>
  /// Same geometry as AppendPart without pooling. The piece is centred half a length ahead along
  /// the current heading, the extra rot turns only the mesh, and the next position moves one full
  /// length along the unchanged heading.
  /// </summary>
  private AutobahnPartInfo AppendEditorPart(Transform baseObj, float len, float rot) {
    Vector3 pos = mNextPartPosition;
    Quaternion rotQuat = Quaternion.Euler(0f, mNextPartRotation, 0f);
    Quaternion rotBack = rotQuat;

    pos = pos + rotQuat * new Vector3(0f, 0f, len * 0.5f);
    rotQuat = Quaternion.Euler(0f, rot, 0f) * rotQuat;

    GameObject part = AppendEditorObject(baseObj, pos, rotQuat);
    mNextPartOffset += len;
    mNextPartPosition += rotBack * (new Vector3(0f, 0f, len));

    return part.GetComponent<AutobahnPartInfo>();
  }

  /// <summary>
  /// Left curves are drawn by mirroring the mesh on x; the heading and position then follow the arc
  /// as in AppendCurve.
  /// </summary>
  private AutobahnPartInfo AppendEditorCurve(Transform baseObj, float len, float posExtra, float rot, float curveDegree) {
    Vector3 pos = mNextPartPosition;
    Quaternion rotQuat = Quaternion.Euler(0f, mNextPartRotation, 0f);
    Quaternion rotBack = rotQuat;

    pos = pos + rotQuat * new Vector3(0f, 0f, (len+posExtra) * 0.5f);
    rotQuat = Quaternion.Euler(0f, rot, 0f) * rotQuat;

    GameObject part = AppendEditorObject(baseObj, pos, rotQuat);
    if (curveDegree < 0f) {
      part.transform.localScale = new Vector3(-1f, 1f, 1f);
    } else {
      part.transform.localScale = Vector3.one;
    }

    part.GetComponent<AutobahnPartInfo>().curveDegree = curveDegree;

    // Arc radius is length divided by the angle in radians. For 74 units and 15 degrees, r ≈
    // 282.7, so the end lies about 9.6 sideways and 73.2 forward. A negative angle gives a
    // negative radius, which flips the sideways term but keeps the forward term positive.
    float radius = (2f / Mathf.PI) / curveDegree * 90f * len;
    mNextPartOffset += len;
    mNextPartPosition += rotBack * (new Vector3(
      ((1f - Mathf.Cos(curveDegree * Mathf.Deg2Rad)) * radius), 
      0f, 
      (Mathf.Sin(curveDegree * Mathf.Deg2Rad) * radius)
    ));
    mNextPartRotation += curveDegree;

    return part.GetComponent<AutobahnPartInfo>();
  }

  /// <summary>
  /// Clears the children, then lays at least 16 random pieces. It continues until the net curve
  /// count is a multiple of 6 (a heading change in steps of 90 degrees) and no open stretch is in
  /// progress. A RoadZZZ marker is left at the end position, and the cursor is reset afterwards.
  /// </summary>
  public void BuildEditorRoad() {
    int i = 0;
    int numParts = 16;
    int curvedAngle = 0;
    mChildObjectId = 0;
    mNextPartPosition = Vector3.zero;
    mNextPartRotation = 0f;
    bool roadOpen = false;
    int roadTypeCounter = 0;

    List<GameObject> children = new List<GameObject>();
    foreach (Transform child in transform) {
      children.Add(child.gameObject);
    }
    children.ForEach(child => DestroyObject(child.gameObject));

    while (i < numParts || Mathf.Abs(curvedAngle) % 6 != 0 || roadOpen) {
      if (roadOpen) {
        if (roadTypeCounter < 15) {
          AppendEditorPart(partOpen, 15f, 0f);
          roadTypeCounter++;
        } else {
          AppendEditorPart(partOpenToBase, 15f, 0f);
          roadOpen = false;
          roadTypeCounter = 0;
        }
      } else {
        int rnd = UnityEngine.Random.Range(0, 100);
        if (rnd < 5) {
          AppendEditorCurve(partCurve15, 74, 6f, 180f, -15f);
          curvedAngle--;
          roadTypeCounter++;
        } else if (rnd < 10) {
          AppendEditorCurve(partCurve15, 74, 6f, 180f, 15f);
          curvedAngle++;
          roadTypeCounter++;
        } else if (rnd < 13 && roadTypeCounter >= 10) {
          AppendEditorPart(partOpenToBase, 15f, 180f);
          roadOpen = true;
          roadTypeCounter = 0;
        } else {
          AppendEditorPart(partBase, 15f, 0f);
          roadTypeCounter++;
        }
      }

      i += 1;
    }

    GameObject go = new GameObject();
    go.name = "RoadZZZ";
    go.transform.parent = transform;
    go.transform.position = mNextPartPosition;

    mNextPartPosition = Vector3.zero;
    mNextPartRotation = 0f;
  }

  /// <summary>
  /// Binary search over the contiguous segments. On a miss after a crash, positions past the end
  /// map to the stretched part, while earlier positions walk back through Prev links into segments
  /// still held by the despawn queue. Otherwise a miss returns null.
  /// </summary>
  public AutobahnPart GetPart(float pos) {
    int min = 0;
    int max = mParts.Count - 1;

    while (min <= max) {
      int mid = min + (max - min) / 2;
      AutobahnPart part = mParts[mid];
      if (pos < part.Start) {
        max = mid - 1;
      } else if (pos >= part.Start + part.Length) {
        min = mid + 1;
      } else {
        return part;
      }
    }
    if (mParts.Count > 0 && mPlayerCar != null && mPlayerCar.HasCrashed) {
      if (max != -1) {
        return mStretchedPartInfo;
      } else {
        AutobahnPart part = mParts[0];
        while (pos < part.Start && part.Prev != null) {
          part = part.Prev;
        }
        return part;
      }
    }
    return null;
  }

  /// <summary>
  /// Walks from a nearby segment through its links and falls back to the binary search when a link
  /// is null.
  /// </summary>
  public AutobahnPart GetPart(float pos, AutobahnPart cur) {
    if (cur == null) {
      return GetPart(pos);
    }

    if (pos < cur.Start) {
      return GetPart(pos, cur.Prev);
    } else if (pos >= cur.Start + cur.Length) {
      return GetPart(pos, cur.Next);
    } else {
      return cur;
    }
  }

  /// <summary>
  /// One very long dummy segment kept after the last real one, so that crashed cars and positions
  /// past the generated end still have road.
  /// </summary>
  private GameObject mStretchedPartObj;
  private Transform mStretchedPart;
  private AutobahnPart mStretchedPartInfo;
  private int mChildObjectId = 0;

  /// <summary>
  /// The mesh is instantiated once and then only moved. Its segment record is renewed from the pool
  /// on every call, with the next id and a start at the previous segment's end.
  /// </summary>
  private void MoveStretchedPartTo(AutobahnPart prev, Vector3 pos, Quaternion rot) {
    if (mStretchedPart == null) {
      GameObject part = (GameObject)Instantiate(partBaseStretched.gameObject, pos, rot);
      mStretchedPart = part.transform;
    } else {
      mStretchedPart.position = pos;
      mStretchedPart.rotation = rot;
    }

    mAutobahnPartPool.Despawn(mStretchedPartInfo);
    mStretchedPartInfo = mAutobahnPartPool.Spawn();
    mStretchedPartInfo.Init(prev.Id+1, prev.Start + prev.Length, 100000f, pos, rot, mStretchedPart.gameObject);
    mStretchedPartInfo.dummy = true;
    mStretchedPartInfo.Prev = prev;
  }

  private Transform mStretchedPartBack;
  /// <summary>
  /// The back piece is turned 180 degrees and placed at the start of the given segment, facing away
  /// from the road.
  /// </summary>
  private void UpdateStretchedPartBack(AutobahnPart nextPart) {
    Vector3 pos = nextPart.StartPos;
    Quaternion rot = Quaternion.Euler(0f, 180f, 0f) * nextPart.Rotation;
    if (mStretchedPartBack == null) {
      GameObject part = (GameObject)GameObject.Instantiate(partBaseStretched.gameObject, pos, rot);
      mStretchedPartBack = part.transform;
    } else {
      mStretchedPartBack.position = pos;
      mStretchedPartBack.rotation = rot;
    }
  }

  /// <summary>
  /// Places a straight segment, links it to the previous one and adds it to mParts. It then
  /// advances the cursor, moves the stretched part to the new end, and places coins and trees. The
  /// new segment's id and Start come from the cursor values before the advance.
  /// </summary>
  AutobahnPart AppendPart(Transform baseObj, float len, float rot) {
    Vector3 pos = mNextPartPosition;
    Quaternion rotQuat = Quaternion.Euler(0f, mNextPartRotation, 0f);
    Quaternion rotBack = rotQuat;

    pos = pos + rotQuat * new Vector3(0f, 0f, len * 0.5f);
    rotQuat = Quaternion.Euler(0f, rot, 0f) * rotQuat;

    GameObject part = mBahnPool.Spawn(baseObj, pos, rotQuat).gameObject;
    AutobahnPart info = mAutobahnPartPool.Spawn();
    info.Init(mNextPartId++, mNextPartOffset, len, mNextPartPosition, rotBack, part);
    if (mParts.Count > 0) {
      info.Prev = mParts[mParts.Count - 1];
      info.Prev.Next = info;
    }
    mParts.Add(info);
    mNextPartOffset += len;
    mNextPartPosition += rotBack * (new Vector3(0f, 0f, len));

    MoveStretchedPartTo(info, mNextPartPosition, Quaternion.Euler(0f, mNextPartRotation, 0f));
    SpawnCollectables(info);
    SpawnTrees(info);

    // Once a bridge segment gains a successor, its transitions are set: one flag for whether its
    // predecessor is a bridge and one for whether the new segment carries a BridgePart.
    if (info.Prev != null && info.Prev.isBridge) {
      AutobahnPart prevInfo = info.Prev;
      BridgePart prevBridgePart = prevInfo.Object.GetComponent<BridgePart>();
      if (prevBridgePart != null) {
        bool lastBridgeTransition = prevInfo.Prev != null && prevInfo.Prev.isBridge;
        bool nextBridgeTransition = part.GetComponent<BridgePart>() != null;
        prevBridgePart.SetTransition(lastBridgeTransition, nextBridgeTransition);
      }
    }

    return info;
  }

  /// <summary>
  /// Solves s = v·t + a·t²/2 for t. For s = 50, v = 10 and a = 2, t = (√300 − 10)/2 ≈ 3.66 s.
  /// Near-zero acceleration falls back to s/v.
  /// </summary>
  static float GetTimeForDistance(float s, float v, float a) {
    if (a > Mathf.Epsilon) {
      return (Mathf.Sqrt(2f*a*s + v*v) - v)/a;
    } else {
      return s/v;
    }
  }

  struct QueuedCollectable {
    public Lane lane;
    public Collectable prefab;

    public QueuedCollectable(Collectable prefab, Lane lane) {
      this.prefab = prefab;
      this.lane = lane;
    }
  }
  PriorityQueue<float, QueuedCollectable> mCollectableSpawnQueue = new PriorityQueue<float, QueuedCollectable>();

  /// <summary>
  /// One coin slot every 15 units up to the segment end. The lane is drawn from min..3, and
  /// negative draws repeat the last lane so coin lines continue; 0 leaves the slot empty. With min
  /// -5, five of nine outcomes repeat. On the negative side after a non-zero lane, min becomes -10
  /// and ten of fourteen repeat.
  /// </summary>
  private void SpawnCollectables(AutobahnPart newPart) {
    bool doCones = mPlayerCar != null && mPlayerCar.GetComponent<IceTruck>() != null;

    float partEnd = newPart.Start + newPart.Length;
    while (mNextCoin < partEnd) {
      int min = -5;
      if (mCoinLaneSign == -1 && mLastCoinLane != 0) {
        min = -10;
      }
      int lane = UnityEngine.Random.Range(min, 4);
      if (lane < 0) {
        lane = mLastCoinLane;
      }
      if (lane > 0) {
        bool blocked = false;
        // Checks the cars now where they would need to be to reach the coin together with the
        // player. For a coin 100 ahead, a speed of 20 and no acceleration, t = 5; with a lane
        // speed of 15 the check is around 75 units before the coin.
        if (lane*mCoinLaneSign > 0 && mPlayerCar != null) {
          Lane sl = GetLane(lane*mCoinLaneSign);
          float dist = mNextCoin-mPlayerCar.BahnPosition;
          float speed = mPlayerCar.speed;
          float acc = mPlayerCar.acceleration;
          float t = GetTimeForDistance(dist, speed, acc);
          float pos = mNextCoin-sl.LaneSpeed*t;
          float extra = mNextCollectable.length * 0.5f;
          blocked = sl.HasCarInRange(pos-extra, pos+extra);
        } else if (mPlayerCar == null) {
          blocked = true;
        }
        if (mCollisionMode) blocked = true;

        // The first three tutorial coins go to lane 3 unconditionally; after that, lane-3 coins
        // are suppressed.
        if (tutorialMode) {
          if (mTutorialModeCoinsSpawned < ksTutorialModeCoinsRightLane) {
            blocked = false;
            lane = 3;
            mTutorialModeCoinsSpawned++;
          } else if (lane == 3) {
            blocked = true;
          }
        }

        if (!blocked) {
          AutobahnPart p = GetPart(mNextCoin, newPart);
          p.SpawnCollectable(mNextCollectable, mNextCoin, GetLane(lane*mCoinLaneSign));
          ChooseNextCollectable();
          // Cones appear only for an IceTruck player, within 10 units of a placed coin and inside
          // this segment, and the next cone is then due 300 units later. Skipped slots push the
          // next cone 15 further.
          if (doCones && mNextCone < partEnd && Mathf.Abs(mNextCone - mNextCoin) <= 10f) {
            p.SpawnCone(mNextCone, GetLane(UnityEngine.Random.Range(0, 3) * mCoinLaneSign), conePrefab);
            mNextCone += 300f;
          }
        } else {
          mNextCone += 15f;
        }
      } else {
        mNextCone += 15f;
      }
      mLastCoinLane = lane;
      mNextCoin += 15f;
    }
  }

  /// <summary>
  /// Unblocks the positive lanes (indices 3 to 5). Unlike UnblockLane, it leaves their queues and
  /// car speeds untouched.
  /// </summary>
  private void ExitTutorialMode() {
    if (!tutorialMode) {
      return;
    }
    tutorialMode = false;
    for (int i=3;i<mLanes.Length;i++) {
      mLanes[i].Blocked = false;
    }
  }

  /// <summary>
  /// Phase Initial shows the switch-lane arrow while the car stays in lane 3 after collecting the
  /// tutorial coins, and moves to ChangedLane, hiding the arrow, when the car leaves lane 3.
  /// Leaving lane 2 after that ends the tutorial.
  /// </summary>
  private void UpdateTutorialMode() {
    switch(mTutorialModePhase) {
    case TutorialModePhase.Initial:
      if (mPlayerCar != null) {
        if (mPlayerCar.Lane == 3) {
          if (mPlayerCar.playerCar.coinsCollected >= ksTutorialModeCoinsRightLane && Tooltip.Instance.switchLaneArrow != null) {
            Tooltip.Instance.switchLaneArrow.gameObject.SetActive(true);
          }
        } else {
          mTutorialModePhase = TutorialModePhase.ChangedLane;
          if (Tooltip.Instance.switchLaneArrow != null) {
            Tooltip.Instance.switchLaneArrow.gameObject.SetActive(false);
          }
        }
      }
      break;

    case TutorialModePhase.ChangedLane:
      if (mPlayerCar != null && mPlayerCar.Lane != 2) {
        ExitTutorialMode();
      }
      break;
    }
  }

  /// <summary>
  /// Parking space segments get no trees. For each non-zero lane id, trees are placed every 4.2 to
  /// 4.5 units along the segment, on the side given by the sign. Their distance from the road
  /// ranges from 4.2 up to 15 + 1.5·|lane|, so 19.5 for lane 3.
  /// </summary>
  private void SpawnTrees(AutobahnPart newPart) {
    if (trees.Count == 0 || newPart.Start < 0) {
      return;
    }

    float minSpace = 4.2f;
    float maxSpace = 4.5f;

    float baseDistance = 4.2f;
    float maxDistance = 15f;
    for (int lane=-3;lane <= 3; lane++) {
      if (lane == 0) {
        continue;
      }
      float bahnPos = newPart.Start + UnityEngine.Random.Range(minSpace, maxSpace);
      while (bahnPos < newPart.Start + newPart.Length) {
        float side = lane > 0 ? 1f : -1f;

        float distFromRoad = side * UnityEngine.Random.Range(baseDistance, maxDistance + Mathf.Abs(lane) * 1.5f);
        float treeOffset = bahnPos;
        newPart.SpawnTree(trees[UnityEngine.Random.Range(0, trees.Count)], treeOffset, distFromRoad);
        bahnPos += UnityEngine.Random.Range(minSpace, maxSpace);
      }
    }
  }

  /// <summary>
  /// Places a cone every 500 units inside the segment, looking up the covering segment from this
  /// one.
  /// </summary>
  private void SpawnCones(AutobahnPart newPart) {
    float partEnd = newPart.Start + newPart.Length;
    while (mNextCone < partEnd) {
      AutobahnPart part = GetPart(mNextCone, newPart);
      part.SpawnCone(mNextCone, GetLane(UnityEngine.Random.Range(-3, 3)), conePrefab);
      mNextCone += 500f;
    }
  }

  Pool<AutobahnPart> mAutobahnPartPool = new Pool<AutobahnPart>();

  List<AutobahnLabel> mLabels = new List<AutobahnLabel>();
  List<SocialManager.IProfile> mFriendSet = new List<SocialManager.IProfile>();

  /// <summary>
  /// Returns null when traffic is off or the post-crash limit is passed. Negative lanes drive
  /// reversed. Trucks are positioned half a hanger length further in their travel direction, on
  /// whichever segment covers that point. Without a covering segment, the car is placed at
  /// objectSpawnPos.
  /// </summary>
  public Car CreateCar(Car carType, float pos, int lane) {
    if (!spawnTraffic) {
      return null;
    }

    if (mPlayerCar != null && mPlayerCar.HasCrashed) {
      if (++mCarsAfterCrash > mMaxCarsAfterCrash) {
        return null;
      }
    }

    bool reversed = lane < 0;
    AutobahnPart part = GetPart(pos);

    Vector3 objPos = objectSpawnPos;
    Quaternion rot = Quaternion.identity;
    if (part != null) {
      float posObject = pos;
      AutobahnPart otherPart = part;
      Truck truck = carType.GetComponent<Truck>();
      if (truck != null) {
        float dir = (reversed ? -1f : 1f);
        posObject += truck.hangerLength * 0.5f * dir;
        otherPart = GetPart(posObject, part);
        if (otherPart == null) {
          otherPart = part;
        }
      }

      objPos = otherPart.GetCarPosition(posObject, lane);
      rot = otherPart.GetCarRotation(posObject);
      rot *= (lane >= 0 ? carType.modelRotation : carType.modelRotationReversed);
    }

    Lane l = GetLane(lane);

    GameObject carObject = mVehiclesPool.Spawn(carType.transform, objPos, rot).gameObject;
    Car c = carObject.GetComponent<Car>();
    c.Init(this, part, pos, lane, Mathf.Abs(l.LaneSpeed), reversed);
    c.LaneEntry = l.InsertCarEntry(c);

    if (mPlayerCar != null && lane < 0) {
      // For oncoming lanes, this estimates where the car meets the player using their speed
      // relative to the lane, and removes collectables the car would overlap there.
      float t = GetTimeForDistance(pos-mPlayerCar.BahnPosition, mPlayerCar.speed-l.LaneSpeed, mPlayerCar.acceleration);
      float p = pos+l.LaneSpeed*t;
      l.RemoveCollectablesInRange(p-c.length*.5f, p+c.length*.5f);
    }

    // While no avatar is active, a car whose direction matches the current coin side becomes a
    // friend's avatar with a 25% chance.
    if (mPlayerCar != null && mFriendSet.Count > 0) {
      bool drivingInTooltipLane = false;
      if (mCoinLaneSign > 0) {
        drivingInTooltipLane = lane > 0;
      } else if (mCoinLaneSign < 0) {
        drivingInTooltipLane = lane < 0;
      }
      if (mActiveCarAvatar == null || !mActiveCarAvatar.Active) {
        CarAvatar avatarSet = c.GetComponent<CarAvatar>(); 
        if (avatarSet != null && drivingInTooltipLane) {
          float chanceForAvatarCar = 0.25f;
          float rnd = UnityEngine.Random.value;
          if (rnd < chanceForAvatarCar) {
            avatarSet.SetProfile(mFriendSet[UnityEngine.Random.Range(0, mFriendSet.Count)]);
            mActiveCarAvatar = avatarSet;
          }
        }
      }
    }
    return c;
  }

  /// <summary>
  /// Like AppendPart, but the mesh is centred over len + posExtra while only len counts as road
  /// offset. Coins and trees are placed before the cursor follows the arc, and the stretched part
  /// is placed afterwards, using the new heading.
  /// </summary>
  private void AppendCurve(Transform baseObj, float len, float posExtra, float rot, float curveDegree) {
    Vector3 pos = mNextPartPosition;
    Quaternion rotQuat = Quaternion.Euler(0f, mNextPartRotation, 0f);
    Quaternion rotBack = rotQuat;

    pos = pos + rotQuat * new Vector3(0f, 0f, ((len+posExtra) * 0.5f));
    rotQuat = Quaternion.Euler(0f, rot, 0f) * rotQuat;

    GameObject part = mBahnPool.Spawn(baseObj, pos, rotQuat).gameObject;
    if (curveDegree < 0f) {
      part.transform.localScale = new Vector3(-1f, 1f, 1f);
    } else {
      part.transform.localScale = Vector3.one;
    }

    AutobahnPart info = mAutobahnPartPool.Spawn();
    info.Init(mNextPartId++, mNextPartOffset, len, mNextPartPosition, rotBack, part);
    if (mParts.Count > 0) {
      info.Prev = mParts[mParts.Count - 1];
      info.Prev.Next = info;
    }
    info.curved = true;
    info.curveDegree = curveDegree;
    mParts.Add(info);

    SpawnCollectables(info);
    SpawnTrees(info);

    float radius = (2f / Mathf.PI) / curveDegree * 90f * len;
    mNextPartOffset += len;
    mNextPartPosition += rotBack * (new Vector3(
        ((1f - Mathf.Cos(curveDegree * Mathf.Deg2Rad)) * radius), 
        0f, 
        (Mathf.Sin(curveDegree * Mathf.Deg2Rad) * radius)
        ));
    mNextPartRotation += curveDegree;

    MoveStretchedPartTo(info, mNextPartPosition, Quaternion.Euler(0f, mNextPartRotation, 0f));
  }

  /// <summary>
  /// Lowers the speed of each listed car by a per second until duration has elapsed; the car count
  /// is fixed when the coroutine starts.
  /// </summary>
  IEnumerator DecelerateCars(IList<Car> cars, float a, float duration) {
    int numCars = cars.Count;
    float time = 0f;
    while(time < duration) {
      float delta = Time.deltaTime;
      time += delta;
      for (int i=0;i<numCars;i++) {
        cars[i].speed -= delta * a;
      }
      yield return null;
    }
  }

  /// <summary>
  /// Blocks the lane and projects each car duration seconds ahead at lane speed. It finds the last
  /// car that would overlap the window from -4 to +4 player-car lengths. The walk stops at the
  /// first car entirely past the window, so the lane list is taken to be in increasing position.
  /// </summary>
  public void BlockLaneForPlayer(float duration, int lane, PlayerCar playerCar) {
    Lane l = GetLane(lane);
    l.Blocked = true;
    float posChange = l.LaneSpeed * duration;

    float gatePos = -playerCar.car.length*4f;
    float gatePosBack = playerCar.car.length*4f;

    Car endBlockingCar = null;
    Lane.CarEntry it = l.First;
    while (it != null) {
      float p = it.Car.BahnPosition + posChange;
      float h = it.Car.length * 0.5f;
      if (p + h > gatePos && p - h < gatePosBack) {
        endBlockingCar = it.Car;
      } else if (p - h > gatePosBack) {
        break;
      }
      it = it.Next;
    }

    if (endBlockingCar != null) {
      // distance formula:
      // d = v * t + 0.5 * a * t * t
      // t = duration
      float d = gatePos - endBlockingCar.length * 0.5f - endBlockingCar.BahnPosition;
      float a = (2f * (posChange - d))/(duration * duration);

      // Every car from the lane's first entry up to the blocking car slows by the same amount.
      List<Car> decelerateIt = new List<Car>();
      it = l.First;
      while (it != null) {
        decelerateIt.Add(it.Car);
        if (it.Car == endBlockingCar) {
          break;
        }
        it = it.Next;
      }
      StartCoroutine(DecelerateCars(decelerateIt, a, duration));
    }
  }

  /// <summary>
  /// Clears both spawn queues and resets every car in the lane to the lane's speed, which undoes
  /// any slowing from BlockLaneForPlayer.
  /// </summary>
  public void UnblockLane(int lane) {
    Lane l = GetLane(lane);
    if (l == null) {
      return;
    }

    l.QueueAhead.Clear();
    l.QueueBehind.Clear();
    l.Blocked = false;
    Lane.CarEntry it = l.First;
    while (it != null) {
      it.Car.speed = Mathf.Abs(l.LaneSpeed);
      it = it.Next;
    }
  }

  public void StartGame() {
    mGameStarted = true;
  }

  /// <summary>
  /// Collision mode suppresses coins and road openings and drops queued traffic on the player's
  /// side; a player in lane 0 or no player means both sides.
  /// </summary>
  public void EnterCollisionMode() {
    if (mCollisionMode) {
      return;
    }
    mCollisionMode = true;
    mCollisionSide = 0;
    if (mPlayerCar != null && mPlayerCar.Lane != 0) {
      mCollisionSide = mPlayerCar.Lane > 0 ? 1 : -1;
    }
  }

  public void LeaveCollisionMode() {
    if (!mCollisionMode) {
      return;
    }
    mCollisionMode = false;
  }

  /// <summary>
  /// Instantiates a player-car prefab without pooling, 100 units ahead in the player's lane at the
  /// player's speed, flagged as reversed.
  /// </summary>
  public void SpawnTestCar() {
    if (mPlayerCar == null) {
      return;
    }

    PlayerCar c = MainMenu.Instance.GetCarPrefab(null, false);
    GameObject go = (GameObject)Instantiate(c.gameObject, new Vector3(0f, 1000f, 0f), Quaternion.identity);
    Car car = go.GetComponent<Car>();
    car.Init(this, null, mPlayerCar.BahnPosition+100f, mPlayerCar.Lane, mPlayerCar.speed, true);
  }
}
