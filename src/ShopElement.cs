/*
 * Shows one store item as a button: SetItem links it to the item's position marker, fills price
 * and coin text, and restyles it when the item carries an entitlement, disabling it once
 * purchased. Update keeps re-reading the price from the in-app product info and re-checks the
 * purchase, so prices that arrive late still appear.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(AlignWithWorldTransform))]
public class ShopElement : MonoBehaviour 
{
    public Text Price;
	public Text Coins;
	public RectTransform CoinLabel;

	private StoreItem item;
    private Entitlement doubler;

    public void SetItem(StoreItem item)
    {
        this.item = item;
        GetComponent<AlignWithWorldTransform>().worldTransform = item.gameObject.GetDataView<Transform>("PositionMarker");

        GameScene.ProductInfo info;
        // Fallback label until the product info holds a price for this item id.
        string priceStr = "Buy".l();
        if (GameScene.inAppProductInfo.TryGetValue(item.itemId, out info))
        {
            priceStr = info.price;
        }
        Price.text = priceStr;

        CoinPack pack = item.GetComponent<CoinPack>();
        doubler = item.GetComponent<Entitlement>();
        if (pack != null)
        {
            Coins.text = string.Format("{0:#,0}", pack.coins);
        }

        // An item with an entitlement shows "x 2" and moves its labels to the top-left anchor,
        // replacing any coin count written just above.
        if (doubler != null)
        {
            Coins.text = "x 2";

            CoinLabel.anchorMax = CoinLabel.anchorMin = new Vector2(0, 1);
            CoinLabel.anchoredPosition = new Vector2(59.7f, -17.45f);
            RectTransform rtr = this.Coins.GetComponent<RectTransform>();
            if (rtr != null)
            {
                rtr.anchoredPosition = new Vector2(15, -4);
            }

            if (doubler.IsPurchased)
            {
                Price.text = " " + "Purchased".l();
                GetComponent<Button>().transition = Selectable.Transition.None;
                GetComponent<Button>().interactable = false;
            }
        }

        if (GamePlatform.IsTV)
		{
			// On TV the item's TV button component is pointed at this button object.
			var tc = item.gameObject.GetDataView<TVUIButton>();
			tc.button = this.gameObject;
		}
    }

    public void Update()
    {	
        // Price text could be empty in the early frames, re-assign the price once available.
        GameScene.ProductInfo info;
        if (GameScene.inAppProductInfo.TryGetValue(item.itemId, out info))
        {
            Price.text = info.price;
        }

        // Update state of doubler button
        if (doubler != null && doubler.IsPurchased)
        {
            Price.text = " " + "Purchased".l();
            GetComponent<Button>().interactable = false;
        }
    }

    public bool isDoubler()
    {
        return doubler != null;
    }

	private void OnDisable()
	{
		var isTV = GamePlatform.IsTV;
		var rt = GetComponent<RectTransform>();
		// On touch devices that are not TV, a disabled button is reset to a scale of 1.5.
		if (Input.touchSupported && !isTV && rt)
			rt.localScale = new Vector3(1.5f, 1.5f, 1.5f);
	}
}
