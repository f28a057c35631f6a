using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the vault long stored under key, or 0 when the key is missing, and rewrites the text only
/// on change.
/// </summary>
[RequireComponent(typeof(Text))]
public class PlayerValueLabel : MonoBehaviour 
{
    public string key = null;
    long mValue = 0;
    string mValueString = null;
    Text mText;
	
	// Update is called once per frame
	void Update () 
	{
        // no key assigned
        if (key == null)
            return;

        long value = PlayerVault.GetLong(key, 0);

        // if no label yet, or the value has changed
        if (mValueString == null || value != mValue)
        {
            mValue = value;
            mValueString = value.ToString();

            if (mText == null)
                mText = GetComponent<Text>();

            mText.text = mValueString;
        }
	}
}
