/*
 * Lets the player's car take over the next car ahead in its lane. A swipe up or double tap calls
 * DoAction, which picks that car if it is within maxHackingDist, saves the speed, starts effects
 * and a cooldown, and decides successfulHack. Update marks a reachable target, cancels on a lane
 * change, advances the timer, slows the car, pulls the camera, and calls DoHack when the gap
 * closes to hackingDist or timeToHack passes. DoHack rebuilds the player's mesh, body, wheels and
 * physics from a copy of the target, or of a truck's tractor, despawns the target and sets
 * HasHacked, which stops further hacking.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(PlayerCar))]
public class Hackervan : MonoBehaviour
{
	/// <summary>
	/// True from the start of an attempt in DoAction until DoHack finishes, a lane change cancels
	/// it or the car crashes.
	/// </summary>
	public bool IsHacking { get {return mHackingInProgress;}}

	private Car mCar;
	private PlayerCar mPlayerCar;
	
	/// <summary>
	/// Set by DoHack; DoAction, DoHack and the targeting and timer steps of Update all stop once it
	/// is true, and Update then restores SavedSpeed once.
	/// </summary>
	public bool HasHacked = false;
    
	private bool mHackingInProgress = false;
	/// <summary>
	/// Seconds since the current attempt started; reset to zero in every frame with no attempt in
	/// progress.
	/// </summary>
	private float mHackingTime = 0.0f;
	
	public float timeToHack = 3.0f;	// how long hack will last if not cancelled
	
	public float maxHackingDist = 30.0f;	// how close do you need to be to the next car for hacking

	/// <summary>
	/// The gap at the start of an attempt must exceed this for successfulHack to be set; with the
	/// defaults, a start between 10 and 30 units ahead can succeed.
	/// </summary>
	public float minHackingDist = 10.0f;
	
	/// <summary>
	/// The gap is measured from the player's front, its BahnPosition plus half its length, to the
	/// target's BahnPosition.
	/// </summary>
	public float hackingDist = 10.0f;	// How close to get
	
	/// <summary>
	/// Its HackingInProgress parameter mirrors mHackingInProgress each frame until the hack
	/// succeeds.
	/// </summary>
	public Animator SateliteDish;
	
	/// <summary>
	/// Time.time before which DoAction refuses to start and Update shows no target marker; DoAction
	/// sets it timeToHack seconds ahead.
	/// </summary>
	private float mNextHckPoss = 0;
	public GameObject ParticleSys;
	/// <summary>
	/// The ParticleSys instance for the current attempt; destroyed on cancel, crash or hack.
	/// </summary>
	public GameObject spawnedParticles =null;
	/// <summary>
	/// Set in DoAction from whether the target has a Truck component; selects the branch DoHack
	/// runs.
	/// </summary>
	private bool mTruckHack = false;
	
	/// <summary>
	/// Current target, set both by the marker step in Update and by DoAction, and cleared on a lane
	/// change.
	/// </summary>
	private Car mCarToHack = null;
	
	/// <summary>
	/// Caches components and the starting camera distance, and clears hasAction until a target is
	/// marked.
	/// </summary>
	private void Awake()
	{
		mCar = GetComponent<Car>();
		mPlayerCar = GetComponent<PlayerCar>();
		mDefCamDistance = mPlayerCar.defaultCameraDistance;
		mPlayerCar.hasAction=false;
		// In test drive the mesh is hidden here and shown again by Update once MainMenu reports
		// the crate animation has started.
		if(MainMenu.hasTestDrive)
		   mPlayerCar.car.meshTransform.gameObject.SetActive(false);
	}
	private float mDefCamDistance;

	/// <summary>
	/// Speed the car is eased down to over timeToHack while an attempt with successfulHack runs.
	/// </summary>
	public float minSpeedClamping = 5.0f;

	/// <summary>
	/// Speed when DoAction started the attempt; restored on a lane-change cancel and once after the
	/// hack.
	/// </summary>
	private float SavedSpeed;
	private bool SpeedReset = false;
	
	private void Update()
	{
		if(MainMenu.CrateAnimStarted)
			mPlayerCar.car.meshTransform.gameObject.SetActive(true);
		
		// After a crash the effects are torn down once, guarded by cleanup, and the rest of Update
		// is skipped in every later frame.
		if(mCar.HasCrashed)
		{
			if(!cleanup)
			{
				if(spawnedParticles!=null)
				{
					UnityEngine.Object.Destroy(spawnedParticles);
				}
				if(spawnedGroundParticles!=null)
				{
					UnityEngine.Object.Destroy(spawnedGroundParticles);
				}
				mHackingInProgress=false;
				if(progressEffect!=null)
				{
					progressEffect.Stop();
				}
				cleanup=true;
			}
			return;
		}
		
		// Check if player is changing lanes, and therefore
		// no action is possible (except changing lane once again)
		if (!HasHacked &&
		    mCar.ChangingLane != 0 &&
		    !mCar.HasCrashed)
		{
			// Cancelling restores the speed saved at the start, since the slowdown below may
			// already have lowered it.
			if(mHackingInProgress)
			{
				Debug.Log("Hacking cancelled");
				cancelEffect.Play();
				progressEffect.Stop();
				mCar.speed = SavedSpeed;
				Debug.Log("mCar.speed set to:"+SavedSpeed);
			}
			mHackingInProgress = false;
			if(spawnedParticles!=null)
			{
				UnityEngine.Object.Destroy(spawnedParticles);
			}
			if(spawnedGroundParticles!=null)
			{
				UnityEngine.Object.Destroy(spawnedGroundParticles);
			}
			// The cancel sound also covers a marked target with no running attempt; the isPlaying
			// checks keep it from repeating right after the cancel above.
			if((mCarToHack!=null)&&(!cancelEffect.isPlaying)&&(!inRangeEffect.isPlaying))
				cancelEffect.Play();
			mCarToHack = null;
			mPlayerCar.hasAction = false;
		}
		
		// Marker step: looks up the next car in the player's lane, only after the game has started
		// and while the car has an Autobahn.
		if (mPlayerCar.gameStarted &&
		    mCar.Autobahn != null &&
		    !HasHacked)
		{
			Lane lane = mCar.Autobahn.GetLane(mCar.Lane);
			Car carToHack = null;
			if (lane != null)
			{
				carToHack = lane.GetNextCar(mCar.BahnPosition);
			}
			
			// Visualize
			if (carToHack != null && carToHack.BahnPosition - mCar.BahnPosition - mCar.length / 2 <= maxHackingDist && mNextHckPoss <= Time.time)
			{
				bool newtarget = carToHack != mCarToHack && mNextHckPoss <= Time.time;
				// A new target is only marked while neither the in-range nor the cancel sound is
				// playing; the same target does not replay the sound every frame.
				if(newtarget&&(!cancelEffect.isPlaying)&&(!inRangeEffect.isPlaying))
				{
					inRangeEffect.Play();
					mCarToHack = carToHack;
					mPlayerCar.hasAction=true;
					// One ground marker is created lazily and reused; GroundEffect follows the
					// target with an offset.
					if(spawnedGroundParticles==null)
					{
						spawnedGroundParticles = GameObject.Instantiate(GroundParticleSys);
					}
					GroundEffect vis = spawnedGroundParticles.GetComponent<GroundEffect>();
					if (carToHack.meshTransform != null)
					{
						// Trucks are followed through their tractor mesh, with a different offset
						// than plain cars.
						Truck t = carToHack.GetComponent<Truck>();
						// woho found a truck
						if (t != null)
						{
							vis.toFollow = t.tractorMesh;
							vis.offset = new Vector3(0.0f, -1.95f, 1.5f);
						}
						else
						{
							vis.toFollow = carToHack.meshTransform;
							vis.offset = new Vector3(0.0f, 0.1f, 0.0f);
						}
						
						spawnedGroundParticles.SetActive(true);
					}
				}
			}
			else if (!mHackingInProgress && spawnedGroundParticles != null)
			{
				// With no target in range the marker is hidden, unless an attempt is running.
				spawnedGroundParticles.SetActive(false);
			}
		}
		
		// Timer step; it runs in every frame of an attempt whether or not successfulHack is set.
		if (mHackingInProgress && !HasHacked)
		{
			mHackingTime += Time.deltaTime;
			
			float carlength = mCarToHack.length;
			if (carlength < 10.0f)
				carlength = 10.0f;
			
			// Camera distance
			mPlayerCar.cameraTargetDistance = mDefCamDistance - carlength + (mCarToHack.BahnPosition - mCar.BahnPosition);
			
			// Trigger Hack
			if (mCarToHack.BahnPosition - mCar.BahnPosition - mCar.length / 2 <= hackingDist ||
			    mHackingTime > timeToHack)
			{
				if(successfulHack)
					DoHack();
			}
			
			// Slow down car while hacking
			if(successfulHack)
				mCar.speed = Mathf.Lerp(SavedSpeed, minSpeedClamping, mHackingTime / timeToHack);
		}
		else
		{
			// Outside an attempt the default camera distance returns to the value captured in
			// Awake.
			mPlayerCar.defaultCameraDistance = mDefCamDistance;
			mHackingTime = 0f;
		}
		
		// After the hack the dish is no longer updated, and the speed saved at the start of the
		// attempt is restored once through SpeedReset.
		if (!HasHacked)
        SateliteDish.SetBool("HackingInProgress",mHackingInProgress);
		else if (!SpeedReset)
		{
			mCar.speed =SavedSpeed;
			SpeedReset = true;
		}
	}
	
	/// <summary>
	/// Resumes one frame later, when the old body and wheels passed to Object.Destroy in DoHack are
	/// gone, then starts the new body and wheels.
	/// </summary>
	IEnumerator WaitAndStartBody()
	{
		// car needs to re-register..
		yield return null;
		mCar.StartBodyAndWheels();
	}
	
	/// <summary>
	/// Takes over mCarToHack by rebuilding mCar from copies of it, then sets the camera distance
	/// and ends the attempt; both branches remove the original target from its lane and despawn it.
	/// </summary>
	private void DoHack()
	{
		
		if (HasHacked)
			return;
		Debug.Log ("Hacked");
		// The particles are parented under the target's mesh, so they are removed at once rather
		// than at frame end; otherwise the mesh copy below would include them.
		if(spawnedParticles!=null)
		{
			UnityEngine.Object.DestroyImmediate(spawnedParticles);
		}
		if(spawnedGroundParticles!=null)
		{
			UnityEngine.Object.DestroyImmediate(spawnedGroundParticles);
		}
		
		if(!mTruckHack)
		{
			// The player takes the target's place on the road and, below, its world pose.
			mCar.BahnPosition = mCarToHack.BahnPosition;
			
			// A copy of the target's mesh becomes the player's mesh; the player's text object
			// moves under it keeping its local pose.
			var newMeshTransform = Object.Instantiate<Transform>(mCarToHack.meshTransform);
			var pos = mCar.text.transform.localPosition;
			var rot = mCar.text.transform.localRotation;
			mCar.text.transform.parent = newMeshTransform;
			mCar.text.transform.localPosition = pos;
			mCar.text.transform.localRotation = rot;
			
			// The shadow is looked up in the copy by the name of the target's shadow.
			mCar.shadow = newMeshTransform.FindChild(mCarToHack.shadow.name);
			
			// Object.Destroy waits until the end of the frame, so the old parts still exist for
			// the rest of this call.
			Object.Destroy(mCar.meshTransform.gameObject);
			Object.Destroy(mCar.body.gameObject);
			Object.Destroy(mCar.wheels.gameObject);
			
			// A full copy of the target supplies carInfo, body, wheels and physics values; body
			// and wheels are reparented to mCar so they outlive the copy's destruction below.
			var newCar = Object.Instantiate<Car>(mCarToHack);
			mCar.transform.position = mCarToHack.transform.position;
			mCar.transform.rotation = mCarToHack.transform.rotation;
			
			mCar.meshTransform = newMeshTransform;
			
			mCar.carInfo = newCar.carInfo;
			
			// replace body with real object!
			mCar.body = newCar.body;
			mCar.body.transform.parent = mCar.transform;
			mCar.body.transform.localPosition = Vector3.zero;
			mCar.body.transform.localRotation = Quaternion.identity;
			
			mCar.wheels = newCar.wheels;
			mCar.wheels.transform.parent = mCar.transform;
			mCar.wheels.transform.localPosition = Vector3.zero;
			mCar.wheels.transform.localRotation = Quaternion.identity;
			
			mCar.wheelFrontLeft = newCar.wheelFrontLeft;
			mCar.wheelFrontRight = newCar.wheelFrontRight;
			mCar.wheelBackLeft = newCar.wheelBackLeft;
			mCar.wheelBackRight = newCar.wheelBackRight;
			
			mCar.GetComponent<Rigidbody>().mass = newCar.bodyProperties.mass;
			mCar.GetComponent<Rigidbody>().drag = mCar.bodyProperties.drag;
			mCar.GetComponent<Rigidbody>().angularDrag = newCar.bodyProperties.angularDrag;
			
			StartCoroutine(WaitAndStartBody());
			
			if (newCar.actualCarType == "CopCar")
			{
				// Abilities are added as components by actualCarType; any other type gets none.
				CopCar cp = gameObject.AddComponent<CopCar>();
				cp.siren = mCar.meshTransform.Find("Siren").GetComponent<AudioSource>();
				cp.honk = mCar.meshTransform.Find("Honk").GetComponent<AudioSource>();
				cp.h1 = cp.siren.transform.Find("H1").gameObject;
				cp.h2 = cp.siren.transform.Find("H2").gameObject;
				cp.h3 = cp.siren.transform.Find("H3").gameObject;
				cp.h4 = cp.siren.transform.Find("H4").gameObject;
				cp.h5 = cp.siren.transform.Find("H5").gameObject;
				cp.duration = 0.1f;
				// AddComponent on an active object runs Awake before the fields above are set, so
				// Awake is run again with them in place.
				cp.Awake();
			}
			// Some car specific stuff:
			else if (newCar.actualCarType == "Pickup")
			{
				Pickup pickup = gameObject.AddComponent<Pickup>();
				pickup.crashExplosion = crashExplosion;
				// hasAction stays true from here, because the lane-change step that clears it only
				// runs before the hack.
				mPlayerCar.hasAction=true;
			}
			else if ((newCar.actualCarType == "Cubara")||(newCar.actualCarType == "Atilog")||(newCar.actualCarType == "Liga"))
			{
				// Boost parts are copied from BoostPrefab onto the new mesh; smoke keeps the
				// prefab's local pose, audio and trail sit at the mesh origin.
				CarBoost newCarBoost = gameObject.AddComponent<CarBoost>();
				CarBoost boostPref = BoostPrefab.GetComponent<CarBoost>();
				newCarBoost.crashExplosion = boostPref.crashExplosion;
				newCarBoost.nitroAudio = Instantiate(boostPref.nitroAudio);
				newCarBoost.nitroAudio.transform.SetParent (mCar.meshTransform.transform);
				newCarBoost.nitroAudio.transform.localPosition = Vector3.zero;
				newCarBoost.nitroAudio.transform.localRotation = Quaternion.identity;
				
				Vector3 position = boostPref.nitroSmoke.transform.localPosition;
				Quaternion rotation = boostPref.nitroSmoke.transform.localRotation;
				newCarBoost.nitroSmoke = Instantiate(boostPref.nitroSmoke);
				newCarBoost.nitroSmoke.transform.SetParent (mCar.meshTransform.transform);
				newCarBoost.nitroSmoke.transform.localPosition = position;
				newCarBoost.nitroSmoke.transform.localRotation = rotation;
				
				newCarBoost.nitroTrail = Instantiate(boostPref.nitroTrail);
				newCarBoost.nitroTrail.transform.SetParent (mCar.meshTransform.transform);
				newCarBoost.nitroTrail.transform.localPosition = Vector3.zero;
				newCarBoost.nitroTrail.transform.localRotation = Quaternion.identity;
				
				newCarBoost.Awake();
				mPlayerCar.hasAction=true;
				
			}
			newCar.meshTransform = null;
			// DestroyImmediate removes the copy in this frame; only the parts reparented to mCar
			// survive.
			GameObject.DestroyImmediate(newCar.gameObject);
			
			mCarToHack.RemoveLaneEntry();
			mCarToHack.DespawnCar();
			
		}else	//truck hack
		{
			// Truck branch: the player becomes only the tractor, whose TractorMesh child in the
			// copied mesh becomes the new mesh and carries the text object.
			mCar.BahnPosition = mCarToHack.BahnPosition;
			var newMeshTransform = Object.Instantiate<Transform>(mCarToHack.meshTransform);
			var new_tractorTransform = newMeshTransform.FindChild("TractorMesh");
			var pos = mCar.text.transform.localPosition;
			var rot = mCar.text.transform.localRotation;
			mCar.text.transform.parent = new_tractorTransform;
			mCar.text.transform.localPosition = pos;
			mCar.text.transform.localRotation = rot;
			
			mCar.shadow = newMeshTransform.FindChild(mCarToHack.shadow.name);
			
			Object.Destroy(mCar.meshTransform.gameObject);
			Object.Destroy(mCar.body.gameObject);
			Object.Destroy(mCar.wheels.gameObject);
			
			var newCar = Object.Instantiate<Car>(mCarToHack);
			
			// The player is placed at the target tractor's pose, not the truck root's.
			mCar.transform.position = mCarToHack.GetComponent<Truck>().tractor.transform.position;
			mCar.transform.rotation = mCarToHack.GetComponent<Truck>().tractor.transform.rotation;
			
			Truck truck = newCar.GetComponent<Truck>();
			// Without a Truck component on the copy the method returns here, before the camera,
			// HasHacked and effects are updated.
			if (truck == null)
			{
				Debug.Log("No Truck coomponent on Truck Object");
				return;
			}
			
			mCar.meshTransform = new_tractorTransform;
			
			// replace body with real object!
			mCar.body = truck.tractorColliders;
	        mCar.body.transform.parent = mCar.transform;
	        mCar.body.transform.localPosition = new Vector3(0, 1.96f, -3.5f);
	        mCar.body.transform.localRotation = Quaternion.identity;
			
			mCar.carInfo = newCar.carInfo;
	        
	        mCar.wheels = truck.tractorWheels;
	        mCar.wheels.transform.parent = mCar.transform;
	        mCar.wheels.transform.localPosition = new Vector3(0,1.96f,-3.5f);
	        mCar.wheels.transform.localRotation = Quaternion.identity;
			
			mCar.wheelFrontLeft = newCar.wheelFrontLeft;
			mCar.wheelFrontRight = newCar.wheelFrontRight;
			mCar.wheelBackLeft = newCar.wheelBackLeft;
			mCar.wheelBackRight = newCar.wheelBackRight;
			
			// Both the Rigidbody and bodyProperties take the tractor's values.
			mCar.GetComponent<Rigidbody>().mass = truck.tractor.mass;
			mCar.GetComponent<Rigidbody>().drag = truck.tractor.drag;
			mCar.GetComponent<Rigidbody>().angularDrag = truck.tractor.angularDrag;
			
			mCar.bodyProperties.mass = truck.tractor.mass;
			mCar.bodyProperties.drag = truck.tractor.drag;
			mCar.bodyProperties.angularDrag = truck.tractor.angularDrag;
			
			
			StartCoroutine(WaitAndStartBody());
			
			// One frame later the tractor mesh is re-zeroed and the full copied truck mesh is
			// destroyed.
			StartCoroutine(WaitAndDoTracktorHackStuff(newMeshTransform));

			// The copy's trailer becomes a free physics body at 90% of the player's velocity, on
			// layer 0 and tagged Decor for one second before Car; its references are cleared so
			// the copy no longer holds it.
			if (truck.trailer != null)
			{
				// Trailer
				truck.trailerMesh.transform.parent = truck.trailer.transform;
				truck.trailer.transform.parent = null;
				truck.trailer.GetComponent<CarBodyDelegate>().enabled = false;
				truck.trailer.isKinematic = false;
				truck.trailer.velocity = mCar.Velocity * 0.9f;
				SetLayerRecursively(truck.trailer.gameObject, 0);
				SetTagRecursively(truck.trailer.gameObject, "Decor");
				StartCoroutine (WaitAndSetTag (1.0f, truck.trailer.gameObject, "Car"));
				
				// DontRequireReceiver avoids an error when nothing on the trailer handles
				// OnCrashed.
				truck.trailer.BroadcastMessage("OnCrashed", mCar, SendMessageOptions.DontRequireReceiver);
				truck.trailer = null;
				truck.trailerColliders = null;
				truck.trailerMesh = null;
				truck.trailerWheels = null;
			}
			
			// Hanger
			if (truck.hanger != null)
			{
				// The hanger is released the same way at 70% of the velocity, without an OnCrashed
				// message.
				truck.hangerMesh.transform.parent = truck.hanger.transform;
				truck.hanger.transform.parent = null;
				truck.hanger.GetComponent<CarBodyDelegate>().enabled = false;
				truck.hanger.isKinematic = false;
				truck.hanger.velocity = mCar.Velocity * 0.7f;
				SetLayerRecursively(truck.hanger.gameObject, 0);
				SetTagRecursively(truck.hanger.gameObject, "Decor");
				StartCoroutine (WaitAndSetTag (1.0f, truck.hanger.gameObject, "Car"));

				truck.hanger = null;
				truck.hangerColliders = null;
				truck.hangerConnector = null;
				truck.hangerMesh = null;
				truck.hangerShadow = null;
				truck.hangerWheels = null;
			}
			
			
			GameObject.DestroyImmediate(newCar.gameObject);
			
			mCarToHack.RemoveLaneEntry();
			mCarToHack.DespawnCar();
		}

		// The camera distance becomes minus the distance from the car to the camera object's
		// position dropped to y = 0.
		Vector3 roadPos = Autobahn.Instance.cameraObj.transform.position;
		roadPos.y = 0.0f;
		float camDist = (mCar.transform.position - roadPos).magnitude;
		mPlayerCar.cameraDistance = -camDist;
		HasHacked = true;
		mHackingInProgress = false;
		progressEffect.Stop();
		
	}
	
	/// <summary>
	/// Runs one frame after a truck hack: zeroes a Tractor child under the new mesh, destroys a
	/// named effect child if present, and destroys the passed root of the copied truck mesh.
	/// </summary>
	private IEnumerator WaitAndDoTracktorHackStuff(Transform toDestroy)
	{
		yield return null;
		var tractorObj = mCar.meshTransform.FindChild("Tractor");
		if (tractorObj != null)
		{
			tractorObj.transform.localPosition = Vector3.zero;
		}
		
		var findTornado =mCar.meshTransform.FindChild("CFXM3_VortexTornado (Blue)(Clone)");
		if(findTornado!=null)
		{
			Object.Destroy (findTornado.gameObject);
		}
		
		if (toDestroy != null)
		{
			Object.Destroy(toDestroy.gameObject);
		}
		}
	
	/// <summary>
	/// Waits timeToWait seconds, then tags setTagTo and all its children; it must be run through
	/// StartCoroutine.
	/// </summary>
	public static IEnumerator WaitAndSetTag (float timeToWait, GameObject setTagTo, string tag)
	{
		
			yield return new WaitForSeconds(timeToWait);
			
			SetTagRecursively(setTagTo, tag);
		}
	
	
	static public void SetLayerRecursively (GameObject go, int layerNumber)
	{
		// Passing true includes inactive children, and the object itself is in the result, so the
		// whole hierarchy changes.
		foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
		{
			trans.gameObject.layer = layerNumber;
			
		}
	}
	static public void SetTagRecursively (GameObject go, string tag)
	{
		// The tag must exist in the project's tag list, or Unity raises an error.
		foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
		{
			trans.gameObject.tag = tag;
		}
	}

	//FingerDown System
	private void OnSwipeUp()
	{
		Debug.Log("Hacking started");
	    // Both this and HandleDoubleTap only start an attempt through DoAction.
	    DoAction();
	}
	
	/// <summary>
	/// Starts an attempt on the next car in the lane within maxHackingDist, unless already hacked
	/// or on cooldown; the gap and lane decide whether it can succeed.
	/// </summary>
	private void DoAction()
	{
		if (HasHacked)
			return;
		
		if (mNextHckPoss > Time.time)
		{
			Debug.Log("Hacking on CD");
			return;
		}
		Lane lane = mCar.Autobahn.GetLane(mCar.Lane);
		Car carToHack = null;
		if (lane != null)
		{
			carToHack = lane.GetNextCar(mCar.BahnPosition);
		}
		
		if (carToHack != null && carToHack.BahnPosition - mCar.BahnPosition - mCar.length / 2.0f <= maxHackingDist)
		{
			SavedSpeed = mCar.speed;
			mCarToHack = carToHack;
			mHackingInProgress = true;
			progressEffect.Play();
			// The cooldown lasts timeToHack, so a new attempt is refused while one could still be
			// running.
			mNextHckPoss = Time.time + timeToHack;
			spawnedParticles = GameObject.Instantiate(ParticleSys);
			// Particles go over the target, on the tractor mesh for trucks, and this choice sets
			// mTruckHack for DoHack.
			if(carToHack.GetComponent<Truck>() == null)
			{
				spawnedParticles.transform.SetParent(carToHack.meshTransform);
				spawnedParticles.transform.localPosition = new Vector3(0f,1.5f,0f);
				mTruckHack = false;
			}else{
				spawnedParticles.transform.SetParent(carToHack.GetComponent<Truck>().tractorMesh.transform);
				spawnedParticles.transform.localPosition = new Vector3(0f,1.5f,1.3f);
				mTruckHack = true;
			}
			spawnedParticles.transform.localScale = Vector3.one;
			spawnedParticles.transform.localRotation = Quaternion.Euler(new Vector3(270f, 0f, 0f));
			spawnedParticles.SetActive(true);
			// Example with defaults: a gap of 25 in lane 1 succeeds; a gap of 8, or any gap in
			// lane 0, starts an attempt that never hacks.
			if ((carToHack.BahnPosition - mCar.BahnPosition - mCar.length / 2.0f) > minHackingDist
				&& mCar.Lane > 0)
			{
				successfulHack = true;
			}
			else
			{
				successfulHack = false;
			}
		}
		else if (carToHack != null)
		{
			Debug.Log("Abstand: " + (carToHack.BahnPosition - mCar.BahnPosition));
		}
		else
		{
			Debug.Log("Kein Auto vor dir");
		}
	}
	
	
	public AudioSource inRangeEffect;
	public AudioSource progressEffect;
	public AudioSource cancelEffect;
	/// <summary>
	/// Set by DoAction; when false the attempt never calls DoHack or slows the car.
	/// </summary>
	bool successfulHack = false;
	
	public GameObject GroundParticleSys;
	/// <summary>
	/// Single reusable ground marker from GroundParticleSys.
	/// </summary>
	private GameObject spawnedGroundParticles =null;
	
	/// <summary>
	/// Handed to the Pickup component added after hacking a Pickup.
	/// </summary>
	public Explosion crashExplosion;
	public GameObject BoostPrefab;
	/// <summary>
	/// Makes the crash teardown in Update run once.
	/// </summary>
	private bool cleanup =false;

	void HandleDoubleTap()
	{
		Debug.Log("Hacking started");
	    DoAction();
	}
}
