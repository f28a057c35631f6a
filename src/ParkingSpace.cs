using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A garage space holding one car: while the car is locked its padlock and price show and its
/// model is dimmed. btn is the UI button CarParkElementsManager makes for it.
/// </summary>
public class ParkingSpace : MonoBehaviour
{
    public PlayerCar carPrefab;
    public Checkbox checkbox;
    public GameObject carMesh;
    public GameObject lockObject;
    public TextMesh priceLabel;

    [HideInInspector]
    public Button btn;

    void Start()
    {
        UpdateLock();
    }

    public void UpdateLock()
    {
        bool locked = !carPrefab.IsUnlocked;
        carPrefab.UpdateMaterial(carMesh);
        if (lockObject != null)
        {
            lockObject.SetActive(locked);
        }
        if (priceLabel != null)
        {
            priceLabel.text = locked ? string.Format("{0:#,0}", carPrefab.unlockPrice) : string.Empty;
        }
    }
}
