/*
 * Builds one on-screen button per Checkbox found under CarPark. Each clone is pinned over its
 * checkbox in the world, and button i is paired with ParkingSpace i and with that space's TV data
 * view. Start then wires controller navigation between the spawned buttons and the shop, buy/go
 * and dynamite buttons, using the ATV variants when GamePlatform reports key input. The static
 * current points at the last started instance. UncheckAll resets the button sprites, and
 * pSpacePressed maps a clicked button back to its parking space for MainMenu.
 */
using UnityEngine;
using UnityEngine.UI;
public class CarParkElementsManager : MonoBehaviour
{
    const int car = 0;
    const int coupe = 1;
    const int tank = 5;
    const int pickup = 2;
    const int iceTruck = 4;

    public GameObject CarPark;
    public GameObject toSpawn;
    public Button BackButton;
    public Button ShopButton;
    public Button ShopButtonATV;
    public Button BuyGoButton;
    public Button BuyGoButtonATV;
    public Button BuyDynamiteATV;

    public Sprite Checked;
    public Sprite Unchecked;

    Checkbox[] mBoxes;
    Button[] mButtons;
    /// <summary>
    /// Indexed in step with mBoxes and mButtons, so there must be at least as many parking spaces
    /// as checkboxes.
    /// </summary>
    ParkingSpace[] mPSpaces;
    public static CarParkElementsManager current = null;

    void Start()
    {
        current = this;
        mBoxes = CarPark.GetComponentsInChildren<Checkbox>();
        mPSpaces = CarPark.GetComponentsInChildren<ParkingSpace>();
        mButtons = new Button[mBoxes.Length];

        Transform thisTransform = GetComponent<Transform>();
        // The template is hidden so it stays out of view, and each clone is switched on explicitly
        // once it has been parented.
        toSpawn.SetActive(false);

        
        for (int i = 0; i < mBoxes.Length; i++)
        {
            GameObject el = Instantiate(toSpawn) as GameObject;
            AlignWithWorldTransform aw = el.GetComponent<AlignWithWorldTransform>();
            if (aw != null)
            {
                aw.worldTransform = mBoxes[i].gameObject.transform;
            }
      
            // Passing false keeps the clone's local position, rotation and scale instead of
            // preserving its world placement under the new parent.
            el.transform.SetParent(thisTransform, false);
            el.gameObject.SetActive(true);

            mButtons[i] = el.GetComponent<Button>();
            mPSpaces[i].btn = mButtons[i];

            TVUIButton tvButton = DataManager.GetDataView<TVUIButton>(mPSpaces[i].gameObject, null);
            tvButton.button = el.gameObject;
        }


        Navigation nav;

        if (GamePlatform.isAppleTV == false)
        {
            // Navigation is a struct, so it is copied, edited and assigned back; changing a member
            // of the returned copy alone would leave the button unchanged.
            nav = BackButton.navigation;
            nav.selectOnUp = mButtons[0];
            BackButton.navigation = nav;
        }
        else
        {
            // The buttons form a two-column grid with even indices on the left. Up moves two ahead
            // and down moves two back; from the first row, down goes to the shop button (even) or
            // the buy/go button (odd). Example: i=3 goes up to 5, down to 1, left to 2 and right
            // nowhere, while i=0 goes left to the dynamite button.
            for (int i = 0; i < mButtons.Length; i++)
            {
                mButtons[i].navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = i + 2 < mButtons.Length ? mButtons[i + 2] : null,
                    selectOnDown = i >= 2 ? mButtons[i - 2] : i%2 == 0 ?  GamePlatform.HasKeyInput ? ShopButtonATV : ShopButton : GamePlatform.HasKeyInput ? BuyGoButtonATV : BuyGoButton,
                    selectOnLeft = (i % 2) > 0 ? mButtons[i - 1] : BuyDynamiteATV,
                    selectOnRight = (i % 2) == 0 ? mButtons[i + 1]  : null,
                };
            }
            
            // Reads mButtons[4], so this branch needs at least five spawned buttons.
            BuyDynamiteATV.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = mButtons[4],
                selectOnDown = mButtons[0],
                selectOnLeft = null,
                selectOnRight = mButtons[2],
            };
           
        }


        if (GamePlatform.HasKeyInput)
        {
            nav = ShopButtonATV.navigation;
        }
        else
        {
            nav = ShopButton.navigation;
        }

        // Shop sits under the left column and buy/go under the right, matching the down targets
        // set for the first row.
        nav.selectOnUp = mButtons[0];

        if (GamePlatform.HasKeyInput)
        {
            ShopButtonATV.navigation = nav;
        }
        else
        {
            ShopButton.navigation = nav;
        }

        if (GamePlatform.HasKeyInput)
        {
            nav = BuyGoButtonATV.navigation;
        }
        else
        {
            nav = BuyGoButton.navigation;
        }
        nav.selectOnUp = mButtons[1];

        if (GamePlatform.HasKeyInput)
        {
            BuyGoButtonATV.navigation = nav;
        }
        else
        {
            BuyGoButton.navigation = nav;
        }


    }

    public void UncheckAll()
    {
        for (int i = 0; i < mButtons.Length; i++)
        {
            mButtons[i].image.sprite = Unchecked;
        }
    }

    /// <summary>
    /// A button with no match does nothing; a match passes its paired parking space to MainMenu
    /// with true.
    /// </summary>
    public void pSpacePressed(Button btn)
    {
        for (int i = 0; i < mButtons.Length; i++)
        {
            if (mButtons[i] == btn)
            {
                MainMenu.Instance.PSpacePressed(mPSpaces[i], true);
            }
        }
    }
}
