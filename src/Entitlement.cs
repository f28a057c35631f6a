using UnityEngine;

/// <summary>
/// A store item bought once and kept for good (the coin doubler). Its purchase is kept in the
/// vault set of entitlements under the item's itemId.
/// </summary>
[RequireComponent(typeof(StoreItem))]
public class Entitlement : MonoBehaviour
{
    public static readonly string ksVaultSet = "Entitlements";

    public bool IsPurchased
    {
        get { return PlayerVault.IsInSet(ksVaultSet, GetComponent<StoreItem>().itemId); }
    }

    /// <summary>
    /// Reached by message when a purchase or restore of this item succeeds.
    /// </summary>
    private void Consume(string token)
    {
        PlayerVault.AddToSet(ksVaultSet, GetComponent<StoreItem>().itemId);
    }
}
