/*
 * Shows one tooltip through a static Instance. Setting tooltip writes the text and activates the
 * object only for a non-empty string, and Awake starts it hidden. Update also hides the text
 * unless a main menu exists and the active car has an Autobahn.
 */
using UnityEngine;

public class Tooltip : MonoBehaviour {

    public static Tooltip Instance;

	private string mTooltip;

	private float mTooltipTime = 8.0f;

	public UnityEngine.UI.Text tooltiptext;
	public UnityEngine.UI.Image switchLaneArrow;

	public string tooltip {
		get => mTooltip;
		set {
			mTooltip = value;
			if (tooltiptext != null) {
				tooltiptext.text = mTooltip;
			}
			gameObject.SetActive(mTooltip != null && mTooltip.Length > 0);
		}
	}

    void Awake()
    {
        Instance = this;

        tooltip = null;

        if (switchLaneArrow != null) { switchLaneArrow.gameObject.SetActive(false); }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Destroys only the text object; Unity's null check then makes the other members skip the
    /// text.
    /// </summary>
    public static void DestroyTooltip() {
        if (Instance != null && Instance.tooltiptext != null)
        {
            Destroy(Instance.tooltiptext.gameObject);
        }
    }

    void Update () {
        if (tooltiptext != null) {
            tooltiptext.enabled = mTooltip != null && mTooltip.Length > 0 &&
				MainMenu.Instance != null &&
				PlayerCar.active.car.Autobahn != null;
		}
	}
				

}
