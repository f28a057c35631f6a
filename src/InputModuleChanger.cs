/*
 * Removes the ATV remote input module and disables touch input on wake.
 */
using UnityEngine;

public class InputModuleChanger : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		Destroy(GetComponent<ATVRemoteInputModule>());
		GetComponent<UnityEngine.EventSystems.TouchInputModule>().enabled = false;
	}
	
}
