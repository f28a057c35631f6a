/*
 * Asset that groups the car info, car and player prefabs, model name and unlock price of one car.
 */
using UnityEngine;

public class UnlockableCarInfo : ScriptableObject
{
    [EasyEditor.ReadOnly]
	public CarInfo carInfo;
    [EasyEditor.ReadOnly]
    public Car carPrefab;
    [EasyEditor.ReadOnly]
    public PlayerCar playerPrefab;

	public string modelName;
	public int unlockPrice;
}
