/*
 * Builds the store screen: at Start it clones the template button once per StoreItem under the
 * Store object, binds each clone to its item, and wires explicit controller navigation over a
 * two-column grid plus the Back and Restore buttons. The item, element and UI button arrays share
 * indexes, which OnStoreItemPressed relies on to map a pressed element back to its item before
 * starting a purchase and sending click, purchase or error analytics events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ShopElementsManager : MonoBehaviour
{
    public GameObject Store;
    public ShopElement shopButton;

    //Arrays of shop buttons
    private StoreItem[] mItems;
    private ShopElement[] mButtons;
    private Button[] mUIButtons;

	public Button Offers, Back, Restore;

    // Use this for initialization
    void Start()
    {
        mItems = Store.GetComponentsInChildren<StoreItem>();
        // The template stays hidden; only its clones are shown.
        shopButton.gameObject.SetActive(false);

        Transform shopList = GetComponent<Transform>();

        mButtons = new ShopElement[mItems.Length];
        mUIButtons = new Button[mItems.Length];
        for (int i = 0; i < mButtons.Length; i++)
        {
            ShopElement shopElement = Instantiate(shopButton) as ShopElement;
            shopElement.transform.SetParent(shopList, false);
            shopElement.SetItem(mItems[i]);
            shopElement.gameObject.SetActive(true);
            mButtons[i] = shopElement;
            mUIButtons[i] = shopElement.GetComponent<Button>();

            var dataView = shopElement.GetComponent<DataView>();
            dataView.dataObject = mItems[i].gameObject;
        }

        // Navigation of shop buttons
		for (int i = 0; i < mButtons.Length; ++i)
        {
            // Index i sits in column i % 2, up moves to i + 2 and down to i - 2; e.g. with 5
            // buttons, button 3 goes up to nothing, down to 1 and left to 2, while buttons 0 and 1
            // go down to Back and Restore.
            mUIButtons[i].navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = (i + 2 < mUIButtons.Length) ? mUIButtons[i + 2] : null,
                selectOnDown = (i >= 2) ? mUIButtons[i - 2] : (i % 2 == 0) ? Back : Restore,
                selectOnLeft = i % 2 > 0 ? mUIButtons[i - 1] : null,
                selectOnRight = (i % 2 == 0 && i + 1 < mUIButtons.Length) ? mUIButtons[i + 1] : null
            };
        }

		//Back and Restore Button navigation
		if (Back != null && Restore != null)
		{
			Back.navigation = new Navigation
			{
				mode = Navigation.Mode.Explicit,
				selectOnUp = mUIButtons[0],
				selectOnDown = null,
				selectOnLeft = null,
				selectOnRight = Restore
			};

			Restore.navigation = new Navigation
			{
				mode = Navigation.Mode.Explicit,
                selectOnUp = mUIButtons[1],
                selectOnDown = null,
				selectOnLeft = Back,
				selectOnRight = null
			};
		}


    }

    public void OnStoreItemPressed(ShopElement btn)
    {
        StoreItem item = null;
        for (int i = 0; i < mButtons.Length; i++)
        {
            if (mButtons[i] == btn)
            {
                item = mItems[i];
                break;
            }
        }

        if (item == null) return;

        // Held in locals so the purchase callback reports the same type and product as the click
        // event.
        var type = MainMenu.GetCurrentStoreType();
        var product = item.itemId;

        AnalyticsProvider.CustomEvent("store.click",
            "type", type,
            "product", product);

        GameScene.PurchaseProduct(item.itemId,
            result =>
            {
                if (result == GameScene.PurchaseResult.Success)
                {
                    AnalyticsProvider.CustomEvent("store.purchase",
                        "type", type,
                        "product", product);
                }
                else
                {
                    // Any result other than Success, Cancelled or ValidationFailed is reported as
                    // the generic "Error".
                    string errStr = "Error";
                    if (result == GameScene.PurchaseResult.Cancelled)
                        errStr = "Cancelled";
                    else if (result == GameScene.PurchaseResult.ValidationFailed)
                        errStr = "ValidationFailed";
                    AnalyticsProvider.CustomEvent("store.error",
                        "type", type,
                        "product", product,
                        "error", errStr);
                }
            });

        // Move selection out of the doubler button when it becomes inactive
        if (btn.isDoubler())
        {
            // Runs right after the purchase request, without waiting for its result.
            EventSystem.current.SetSelectedGameObject(Back.gameObject);
        }
    }


    public GameObject GetDoublerButton()
    {
        // Returns the first clone; which item that is depends on the order of StoreItem components
        // under Store.
        return mUIButtons[0].gameObject;
    }
    public GameObject GetValuePack()
    {
        return mUIButtons[(mButtons.Length - 2)].gameObject;
    }
}
