/*
 * Credits a purchased coin pack to the player's vault balance and to the purchased-coins
 * statistic. It then logs the coins as an in-app-purchase source and plays the cash sound.
 */
using UnityEngine;

public class CoinPack : MonoBehaviour
{
    public int coins;
    public string itemId;
    
    public static bool CanConsumePurchaseToken(string token)
    {
        return !PlayerVault.IsInSet("CoinPurchaseTokens", token);
    }

    private void Consume(string token)
    {
        // Each non-null token is recorded once in the vault set, so a repeated token credits
        // nothing. A null token skips the check and always credits.
        if (token != null)
        {
            if (!CanConsumePurchaseToken(token))
            {
                Debug.Log("CoinPack: Token already in set. Ignoring purchase...");
                return;
            }
            PlayerVault.AddToSet("CoinPurchaseTokens", token);
        }
        
        // add coins to player balance
        long playerCoins = PlayerVault.GetLong("Coins");
        playerCoins += coins;
        PlayerVault.SetLong("Coins", playerCoins);

        // increment coins purchased stat
        playerCoins = PlayerVault.GetLong("CoinsPurchased");
        playerCoins += coins;
        PlayerVault.SetLong("CoinsPurchased", playerCoins);
        
        AnalyticsProvider.LogResourceEvent(AnalyticsProvider.ResourceFlowType.Source, 
                                           "Coins", coins, "IAP", itemId);


        MainMenu.Instance.PlayCashSound();
    }
}
