// Stands in for the EasyFontTextMesh text component: holds its text; line width estimated from
// the character count.
using UnityEngine;

public class EasyFontTextMesh : MonoBehaviour
{
    [SerializeField] private string mText = "";

    public string Text
    {
        get { return mText; }
        set { mText = value; }
    }

    /// <summary>Width of the longest line in local units, half a unit per character.</summary>
    public float GetMaxLineWidth()
    {
        int longest = 0;
        foreach (string line in (mText ?? "").Split('\n'))
            longest = Mathf.Max(longest, line.Length);
        return longest * 0.5f;
    }
}
