/*
 * Shows the damage caused in the current run and a running total. Each time the panel is enabled,
 * it fades its canvas groups in over ksBlendInDuration seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameInfoPanel : MonoBehaviour
{
	public GameObject canvasGroup;
	public Text damageCausedLabel;
	public Text damageTotalLabel;
	public static float ksBlendInDuration = 0.5f;
	private CanvasGroup[] mCanvasGroups;
	private float mStartTime;

	private void Awake()
	{
		if (canvasGroup == null)
		{
			canvasGroup = base.gameObject;
		}
		mCanvasGroups = canvasGroup.GetComponentsInChildren<CanvasGroup>();
	}

	private void UpdateValues()
	{
		long damageCaused = 0L;
		// While the game is not over, the current run's damage is added to the stored total. Once
		// GameOver is true, the stored value is shown unchanged.
		long damageTotal = PlayerVault.GetLong("TotalCrashValue", 0L);
		PlayerCar playerCar = PlayerCar.active;
		if (playerCar != null)
		{
			damageCaused = (long)playerCar.damageCaused;
			if (!playerCar.GameOver)
			{
				damageTotal += damageCaused;
			}
		}
		damageCausedLabel.text = string.Format("$ {0:#,0}", damageCaused);
		damageTotalLabel.text = string.Format("$ {0:#,0}", damageTotal);
	}

	private void OnEnable()
	{
		mStartTime = Time.realtimeSinceStartup;
		for (int i = 0; i < mCanvasGroups.Length; i++)
		{
			mCanvasGroups[i].alpha = 0f;
		}
		UpdateValues();
	}

	private void Update()
	{
		// Uses real time, so the fade also runs when timeScale is 0. At 0.25 s after enabling,
		// alpha is 0.5.
		float alpha = (Time.realtimeSinceStartup - mStartTime) / ksBlendInDuration;
		if (alpha > 1f)
		{
			alpha = 1f;
		}
		for (int i = 0; i < mCanvasGroups.Length; i++)
		{
			mCanvasGroups[i].alpha = alpha;
		}
	}
}
