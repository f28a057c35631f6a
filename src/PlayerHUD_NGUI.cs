/*
 * Shows an NGUI score panel for the active player car on every frame. The panel stays hidden until
 * a started game has a car whose scored track position floors above zero. It then shows damage,
 * the damage multiplier, the dynamite count from PlayerVault, and coins. The last shown values are
 * cached, so the labels are only rebuilt when one of them changes.
 */
using UnityEngine;

public class PlayerHUD_NGUI : MonoBehaviour {

    public GameObject playerHUD;

    public UILabel multiplicatorLabel;
    public UILabel coinsLabel;
    public UILabel dynamiteLabel;
    public UILabel scoreLabel;

    /// <summary>
    /// These start at -1, so the first visible frame refreshes the labels unless all four current
    /// values happen to be -1.
    /// </summary>
    long mLastScore = -1;
    long mLastCoins = -1;
    long mLastMultiplicator = -1;
    long mLastDynamite = -1;

    static readonly string damageFormatString = "{0:#,0}";
    static readonly string multiplicatorFormatString = "{0:0.00}";

    // Use this for initialization
    void Start () {}
	
	// Update is called once per frame
	void Update ()
    {
        PlayerCar playerCar = PlayerCar.active;
        
        // no active car: don't show this display
        if (playerCar == null || !playerCar.gameStarted)
        {
            playerHUD.SetActive(false);
            return;
        }

        // must have a position to show the player
        Car car = playerCar.car;
        // Flooring means a position such as 0.7 counts as 0 and keeps the panel hidden.
        float pos = Mathf.Floor(car.ScoredBahnPosition);

        if (pos <= 0)
        {
            playerHUD.SetActive(false);
        }
        else
        {
            playerHUD.SetActive(true);

            // Update the player's HUD info
            long damage = (long)playerCar.damageCaused;
            // The multiplier is compared in hundredths to match the two decimals shown: 1.234 and
            // 1.236 both become 123, so that change alone triggers no refresh.
            long multiplicator = (long)(playerCar.DamageMultiplicator * 100);
            long dynamite = PlayerVault.GetLong(Tags.Dynamite);
            long coins = (long)playerCar.coinsCollected;

            // only force a refresh if we've changed any value
            if (damage == mLastScore && multiplicator == mLastMultiplicator && dynamite == mLastDynamite && coins == mLastCoins)
            {
                return;
            }

            mLastScore = damage;
            mLastMultiplicator = multiplicator;
            mLastDynamite = dynamite;
            mLastCoins = coins;

            string multiplicatorText = string.Empty;
            string scoreText;
            string coinsText;
            string dynamiteText;

            coinsText = coins.ToString();
            dynamiteText = dynamite.ToString();
            // The "#,0" format adds group separators and drops decimals, so 1234567 shows as
            // 1,234,567 in a culture that uses commas.
            scoreText = string.Format(damageFormatString, damage);
            multiplicatorText = string.Format(multiplicatorFormatString, playerCar.DamageMultiplicator);

            multiplicatorLabel.text = multiplicatorText;
            coinsLabel.text = coinsText;
            dynamiteLabel.text = dynamiteText;
            scoreLabel.text = scoreText;
        }
    }
}
