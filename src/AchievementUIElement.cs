/*
 * Fills one achievement row with its title, text, coin reward, progress bar and badge, and with
 * key input keeps the selected row near the vertical middle of the list. Awake caches the layout
 * element and whether the screen is wider than tall, which setTitleAndText uses to enlarge fonts.
 * OnSelect reads the previous selection in remembererTop before overwriting all three rememberers
 * with this row's button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;



/// <summary>
/// Every Element in the Achievementlist has this Script attachted
/// Updates the UI for a single achievement Element
/// </summary>
public class AchievementUIElement : MonoBehaviour
{
    public Text textLabel;									//text attachted to the element on the UI
    public Text coinsLabel;
    public Image coinFill;
    public Text progress;
    public Image Badge;

    public TextMeshProUGUI title1, title2;

    public AchievementUI achUI;								//ref to the controlling UI
    private LayoutElement mLayoutElement;
    public RectTransform panelTop;							//Ref to the currently selected achievements parent on the Top List
    public SelectionRememberer remembererBottom;			//ref to the remember selcted scripts on the achievement Lists
    public SelectionRememberer remembererTop;
    public SelectionRememberer remembererTop2;
    private bool widescreen = false;
    public void Awake()
    {
        mLayoutElement = GetComponent<LayoutElement>();
        widescreen = Screen.width > Screen.height;
    }
	public void setTitleAndText(string title, string text)
	{
		textLabel.text = text;
        title1.SetText(title);
        title2.SetText(title);
        if(widescreen)
        {
            textLabel.fontSize = 35;
            title1.fontSize = 40;
            title2.fontSize = 40;
        }
	}

    /// <summary>
    /// percent is a 0 to 100 value; e.g. 42 gives fillAmount 0.42 and "42 %". A value of 100 or
    /// more is held at 0.99 and "99 %", and exactly 0 shows a full bar with no text.
    /// </summary>
    public void setCoins(int coins, long percent)
    {

        if (coinsLabel != null)
        {
            coinsLabel.text = "" + coins;
        }
		if (coinFill != null) 
		{
			coinFill.fillAmount = percent / 100f;
			progress.text = "" + percent +" %";
            if (percent >= 100)
            {
                coinFill.fillAmount = 0.99f;
                progress.text =  "99 %";
            }

            if (percent == 0)
            {
                coinFill.fillAmount = 1f;
                progress.text = "";
            }

        }
    }

    public void setHeight()
    {
        if (mLayoutElement != null)
        {
            mLayoutElement.minHeight = Screen.height / 10f;
        }
    }

    public void setBadge(Sprite badge)
    {
        Badge.sprite = badge;

    }
    //update gui
	public void OnSelect()
	{
		if(GamePlatform.HasKeyInput)
		{
			var rT = GetComponent<RectTransform> ();
			var b = gameObject.GetComponent<Button> ();
			Vector3 topPos = new Vector3 (rT.position.x, rT.position.y + rT.sizeDelta.y, rT.position.z);

			// Checks this button's explicit up and down targets against the row selected before,
			// which tells whether the move came from below or above, and shifts the scrollbar by
			// one element's share.
			if(b != null &&  remembererTop.lastSelected)
			{
				if(b.navigation.selectOnUp != null && b.navigation.selectOnUp.gameObject == remembererTop.lastSelected.gameObject)	//on up scroll
				{
					achUI.scrollBar.value -=  1f / achUI.numElements;
				}
			}

			if(b != null &&  remembererTop.lastSelected)
			{
				if(b.navigation.selectOnDown != null && b.navigation.selectOnDown.gameObject == remembererTop.lastSelected.gameObject)
				{
					achUI.scrollBar.value +=  1f / achUI.numElements;
				}
			}

			//scroll up
			while (RectTransformUtility.WorldToScreenPoint (achUI.UICam, rT.position).y >= Screen.height / 2 && achUI.scrollBar.value < 0.999f)
			{
				// Fine steps of one twentieth of an element; each loop stops once the row crosses
				// mid-height or the scrollbar reaches its end.
				achUI.scrollBar.value +=  1f / (achUI.numElements * 20);
			}
			//scroll down     
			while( RectTransformUtility.WorldToScreenPoint(achUI.UICam,rT.position).y <= Screen.height / 2 && achUI.scrollBar.value > 0.001f)
			{
				achUI.scrollBar.value -=  1f / (achUI.numElements * 20);
			}


			//update scalers
			remembererBottom.lastSelected = b;
			// Updated only after scrolling, since the comparisons above need remembererTop's
			// previous selection.
			remembererTop.lastSelected = b;
			remembererTop2.lastSelected = b;
			remembererTop.OnSelect ();
			remembererBottom.OnSelect ();
			remembererTop2.OnSelect ();
		}
	}
}
