using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the string of key from the strings file on this object's Text or TextMesh whenever it is
/// enabled; with addTVSuffix a TV reads the key's "_TV" form.
/// </summary>
public class LocalizedText : MonoBehaviour
{
    public string key;
    public string file = LocalizationSettings.DEFAULT_LANG_FILE;
    public bool addTVSuffix = false;

    void OnEnable()
    {
        string value = Localize.getLocalizedString(file, addTVSuffix && GamePlatform.IsTV ? key + "_TV" : key, true);
        Text text = GetComponent<Text>();
        if (text != null)
        {
            text.text = value;
        }
        TextMesh textMesh = GetComponent<TextMesh>();
        if (textMesh != null)
        {
            textMesh.text = value;
        }
    }
}
