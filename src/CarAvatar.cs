using UnityEngine;

/// <summary>
/// Shows a player name and picture on a billboard above the car; stays hidden until SetAvatar or
/// SetProfile runs.
/// </summary>
public class CarAvatar : MonoBehaviour
{
	public GameObject billboard;
	public GameObject avatar;
	public TextMesh nameLabel;

	public Texture2D defaultAvatar;
	public Material defaultMaterial;

	public bool Active { get { return mActive; } }

	private bool mActive;
	private Car mCar;
	private Material mMaterialInstance;
	private Quaternion mBillboardRotation;

	void Awake()
	{
		mCar = GetComponent<Car>();

		if(billboard != null)
		{
			// Save out our original rot
			mBillboardRotation = billboard.transform.localRotation;
			// mActive is still false here, so the billboard starts hidden.
			billboard.SetActive(mActive);
		}
	}

	void OnCarInited()
	{
		// Starts from the saved rotation each time, so repeated inits never stack the 180 degree
		// turn.
		var rot = mBillboardRotation;

		// If the car is going in reverse, rotate avatar 180
		if(mCar.Reversed)
			rot *= Quaternion.Euler(0,180,0);

		if(billboard != null)
			billboard.transform.localRotation = rot;
	}

	void OnCrashed()
	{
		// Shut off avatar when we crash
		nameLabel.gameObject.SetActive(false);
	}

	void OnDespawned()
	{
		if(billboard != null)
			billboard.SetActive(false);

		mActive = false;
	}

	// I update my avatar's rotation to look at the player
	public void UpdatePosition()
	{
		// Skipped while inactive so despawned cars cost nothing per frame.
		if(!mActive || billboard == null)
			return;

		// Set my avatar's rotation to look at the main camera
		billboard.transform.LookAt(GameCamera.mainCameraTransform);
	}

	public void SetProfile(SocialManager.IProfile profile)
	{
		nameLabel.text = profile.name;
		SetAvatar(profile.image);
	}

	public void SetAvatar(Texture2D avatarTex)
	{
		// Create a new instance of our default material
		if(mMaterialInstance == null)
		{
			// Uses a per-car copy so setting one avatar texture does not change every car sharing
			// the default material.
			mMaterialInstance = new Material(defaultMaterial);
			avatar.GetComponent<Renderer>().material = mMaterialInstance;
		}

		// Ensure we have a valid avatar to set
		if(avatarTex == null)
			avatarTex = defaultAvatar;

		// Set the avatar on my material
		mMaterialInstance.SetTexture("_MainTex", avatarTex);

		// Enable avatar and name tag
		mActive = true;
		// Assumes billboard is assigned, unlike Awake and OnDespawned which check it for null.
		billboard.SetActive(true);
		nameLabel.gameObject.SetActive(true);
	}
}
