/*
 * Hides its game object at start; when pressed, it asks the game scene to restore earlier
 * transactions.
 */
using UnityEngine;

public class RestoreButton : MonoBehaviour
{
	public RectTransform BackButton;
	public RectTransform OffersButton;
	public RectTransform MyRectT;


    // Use this for initialization
    void Start()
    {
        gameObject.SetActive(false);
    }

    public void Pressed()
    {
        GameScene.RestoreTransactions();
    }

}
