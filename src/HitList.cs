/*
 * Singleton panel listing crashed car types with counts, kept invisible until the active player's
 * car has crashed. UpdateHitList sets the count of an existing entry by car type or instantiates a
 * new item with a sprite looked up by name, while UpdateHitListOrder rewrites existing entries in
 * place from an ordered list, so items keep their slots and only their contents move.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class HitList : MonoBehaviour {

	/// <summary>
	/// Singleton instance.
	/// </summary>
	static public HitList Instance
	{
		get {
			return msInstance;
		}
	}
    public static HitList msInstance;
    public GameObject hitListPanel;

	[SerializeField] public GameObject hitListItem;
	[SerializeField] public CanvasGroup hitListPanelCanvasGroup;

	/// <summary>
	/// Example: the fifth item has index 4, and 4 / 4 places it in row 1.
	/// </summary>
	static readonly private int msItemsPerRow = 4;

	public GameObject[] rows;

	public List<Sprite> UI_Cars;

	private List<HitListElement> mList = new List<HitListElement>();

	public struct HitListElement
	{
		/// <summary>
		/// The image.
		/// </summary>
		public Image image;

		/// <summary>
		/// The type of the car.
		/// </summary>
		public string carType;

		/// <summary>
		/// The text.
		/// </summary>
		public Text text;
		
	}
	
	void Awake()
	{
		// Set instance singleton instance.
		msInstance = this;
	}

	void OnDestroy()
	{
		// Clears the static reference only while it still points at this object.
		if (msInstance == this)
			msInstance = null;
	}

	void Start()
	{
		// Hidden at start; Update raises the alpha after a crash and nothing here lowers it again.
		hitListPanelCanvasGroup.alpha = 0;
	}

	void Update()
	{
		PlayerCar pCar = PlayerCar.active;

		//Show the HitList if the player has Crashed
		if (pCar.car.HasCrashed){
			hitListPanelCanvasGroup.alpha = 1;
		}
	}
	
	public void UpdateHitList(string carType, int value)
	{
		bool bFound = false;
		// Linear search by carType; only the first match is updated.
		for (int i = 0; i < mList.Count; ++i)
		{
			if (mList[i].carType == carType)
			{
				bFound = true;
				mList[i].text.text = value.ToString();
				break;
			}
		}
		if (!bFound)
		{
			var liGameObject = Instantiate(hitListItem) as GameObject;

			var liImage = liGameObject.GetComponent<Image>();
			liImage.sprite = FindSprite(carType);
			liImage.color = new Color(255.0f, 255.0f, 255.0f, 255.0f);

			//UI Changes
			var liText = liGameObject.GetComponentInChildren<Text>();
			liText.text = value.ToString();

			var liShadow = liText.gameObject.AddComponent<UnityEngine.UI.Shadow>();
			liShadow.effectDistance = new Vector2(1.5f, -1.5f);
			
			HitListElement element;
			element.carType = carType;
			element.image = liImage;
			element.text = liText;
						
			// First row
			var iRow = mList.Count / msItemsPerRow;
			// With more items than the rows hold, the item gets no row parent but is still tracked
			// in mList.
			if(iRow < rows.Length)
			{
				liGameObject.transform.SetParent(rows[iRow].transform);
			}
			else
			{
				Debug.LogError("ERROR: not enough rows");
			}


			liGameObject.transform.localPosition = new Vector3(liGameObject.transform.position.x , liGameObject.transform.position.y, 0f);

			mList.Add(element);
			liGameObject.transform.localScale = Vector3.one;
		}
	}
	
	public void UpdateHitListOrder(List<PlayerCar.CrashedCar> order)
	{
		// order must not be longer than mList, or indexing mList throws.
		for (int i = 0; i < order.Count; ++i)
		{
			HitListElement element = mList[i];
			element.carType = order[i].type;
			element.image.sprite = FindSprite(order[i].type);
			element.text.text = order[i].num.ToString();
			// HitListElement is a struct, so the changed copy is written back for the new carType
			// to stick.
			mList[i] = element;
		}
	}

	private Sprite FindSprite(string carType)
	{
	    for (int i = 0; i < UI_Cars.Count; i++)
	    {
	        if (UI_Cars[i].name == carType)
	            return UI_Cars[i];
	    }
	    return null;
	}
}
