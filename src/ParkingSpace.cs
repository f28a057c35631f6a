using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A garage space holding one car: while the car is locked its model is dimmed. btn is the UI
/// button CarParkElementsManager makes for it.
/// </summary>
public class ParkingSpace : MonoBehaviour
{
    public PlayerCar carPrefab;
    public Checkbox checkbox;
    public GameObject carMesh;

    [HideInInspector]
    public Button btn;

    void Start()
    {
        UpdateLock();
    }

    public void UpdateLock()
    {
        carPrefab.UpdateMaterial(carMesh);
    }
}
