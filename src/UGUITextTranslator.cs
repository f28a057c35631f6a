/*
 * At start, replaces the attached Text's content with the result of its l() extension.
 */
using UnityEngine;
using UnityEngine.UI;


public class UGUITextTranslator : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		var text = GetComponent<Text>();
		if (text != null)
		{
			text.text = text.text.l();
		}
	}
}
