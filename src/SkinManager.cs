using UnityEngine;

// Manager for skins. The currently active skin will be the one which is loaded when we
// start up the first race and of course when we switch game modes.
public class SkinManager : MonoBehaviour
{
	public string defaultSkin = "Default";

	void Awake()
	{
		// Runs in Awake so a skin is active before other scripts' Start reads Skin.Active.
		ActivateSkin(defaultSkin);
	}

	public void ActivateSkin(string name)
	{	
		// A missing child of that name throws here.
		var skin = transform.FindChild(name).GetComponent<Skin>();

		skin.Activate();
	}
}
