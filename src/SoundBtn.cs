/*
 * A menu button toggles global mute and shows an on or off sprite. The button is usable only while
 * the main menu exists and the game has not started. Otherwise it is made transparent and
 * non-interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundBtn : MonoBehaviour {
    bool mActive;
	public Image mImage;	
	Button mButton;
	bool mInteractable = false;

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
		mButton = GetComponent<Button>();
		if(mButton != null)
		{
			// The button starts non-interactable; Update turns it on when the menu conditions
			// hold.
			mButton.interactable = false;
			mInteractable = false;
		}
		mActive = !GameSettings.Muted;
		UpdateSprite();
    }
	
	// Update is called once per frame
	void Update () 
	{
		if(mButton == null || mImage == null)
			return;

		if(MainMenu.Instance != null && !MainMenu.Instance.GameStarted)
		{
			mImage.color = new Color(255, 255, 255, 255);
			// mInteractable mirrors the last value written, so interactable changes only on a
			// state switch, not every frame.
			if(mInteractable == false)
			{
				mButton.interactable = true;
				mInteractable = true;
			}
		}
		else
		{
			// Alpha 0 hides the image while the button keeps its place in the layout.
			mImage.color = new Color(255, 255, 255, 0);
			if(mInteractable == true)
			{
				mButton.interactable = false;
				mInteractable = false;
			}
		}
	}
	
	public void Clicked()
    {
        mActive = !mActive;
        GameSettings.Muted = !mActive;
        // The listener volume is reset to GameSettings.MaxVolume in both directions.
        AudioListener.volume = GameSettings.MaxVolume;

        UpdateSprite();
    }
}
