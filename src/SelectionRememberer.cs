/*
 * When the button is selected, each navigation direction that is switched on is pointed at
 * lastSelected, so moving that way returns to the button stored there.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectionRememberer : MonoBehaviour
{
    public Button lastSelected;
    public Button mButton;

    public bool rememberOnUp;
    public bool rememberOnLeft;
    public bool rememberOnDown;
    public bool rememberOnRight;

    public void Awake()
    {
        mButton = GetComponent<Button>();
    }

    public void OnSelect()
    {
        if (lastSelected != null)
        {
            // Navigation is a struct, so this is a copy; the edits reach the button only when the
            // copy is assigned back below.
            Navigation ourNav = mButton.navigation;
            if (rememberOnUp)
            {
                ourNav.selectOnUp = lastSelected;
            }
            if (rememberOnDown)
            {
                ourNav.selectOnDown = lastSelected;
            }
            if (rememberOnLeft)
            {
                ourNav.selectOnLeft = lastSelected;
            }
            if (rememberOnRight)
            {
                ourNav.selectOnRight = lastSelected;
            }
            mButton.navigation = ourNav;
        }
    }
}
