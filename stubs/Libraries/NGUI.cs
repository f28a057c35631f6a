// Stands in for NGUI's UIRect / UIWidget / UILabel: a label component holding its text.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
}

public class UIWidget : UIRect
{
}

public class UILabel : UIWidget
{
    [SerializeField] private string mText = "";

    public string text
    {
        get { return mText; }
        set { mText = value; }
    }
}
