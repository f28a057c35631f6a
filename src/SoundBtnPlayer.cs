/*
 * Toggles the ice truck's music and stores the state in GameSettings.IceMuted with a matching
 * sprite. On TV platforms, an Action1 or Action3 press also toggles it. The music volume is
 * written every frame to match.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class SoundBtnPlayer : MonoBehaviour {
	bool mActive;
	public Image mImage;
	IceTruck mIceTruck;
	
	public Sprite SoundOnBtn;
	public Sprite SoundOffBtn;
	
	void UpdateSprite()
	{
		if( mImage == null)
			return;
		if(mActive)
		{
			mImage.sprite = SoundOnBtn;
		}
		else
		{
			mImage.sprite = SoundOffBtn;
		}
	}

	// Use this for initialization
	void Start () 
	{	
		mActive = !GameSettings.IceMuted;
		UpdateSprite();
		// PlayerCar.active may not exist yet, so Update keeps looking for the truck.
		if(PlayerCar.active != null)
		{
			mIceTruck = PlayerCar.active.GetComponent<IceTruck>();
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(mIceTruck == null)
		{
			if(PlayerCar.active == null)
				return;
			mIceTruck = PlayerCar.active.GetComponent<IceTruck>();
		}

		if ((InputManager.ActiveDevice.GetControl (InputControlType.Action1).WasPressed || InputManager.ActiveDevice.GetControl (InputControlType.Action3).WasPressed) && GamePlatform.IsTV)
			Clicked();

		// Written every frame, so the button's state overrides any other change to this volume.
		if(mActive)
			mIceTruck.music.volume = 0.5f;
		else
			mIceTruck.music.volume = 0.0f;
	}
	
	public void Clicked()
	{
		mActive = !mActive;
		GameSettings.IceMuted = !mActive;
		AudioListener.volume = GameSettings.MaxVolume;
		
		UpdateSprite();
	}
}
