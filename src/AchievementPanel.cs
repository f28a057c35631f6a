/*
 * Fills an achievement popup with a title, coin amount and badge, either for a named achievement
 * or for the special "_Reward" entry, which is driven by TVPanel's static reward state.
 * SetAchievement picks the content and gets real badges through LoadBadge, which holds at most one
 * loaded badge at a time. The animation callbacks pass show and hide completion up the hierarchy
 * as messages.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AchievementPanel : MonoBehaviour
{
	public TextMeshProUGUI titleLabel1;
	public TextMeshProUGUI titleLabel2;
	public Image iconImage;
	public Text coinsLabel;

    public Image coinAfterTextLabel;
	//hack: store a sprite reference to keep it from being destroyed by Resources.Destroy
	public Sprite defaultIcon;
	public Sprite dynamiteSprite;
	public Sprite treasureChestSprite;
    public Sprite coinSprite;

	/// <summary>
	/// Name and sprite of the one badge currently loaded; LoadBadge unloads this sprite before it
	/// loads a different one.
	/// </summary>
	private string mLastAchievement;
	private Sprite mLastSprite;
	
	public Sprite LoadBadge(string name)
	{
		// A null cached sprite, including one left by a failed earlier load, skips the cache, so
		// the same name is loaded again.
		if (mLastSprite != null)
		{
			//if this is the same badge as last time, no need to reload it
			if (name == mLastAchievement)
			{
				return mLastSprite;
			}
			
			Resources.UnloadAsset(mLastSprite);
			mLastSprite = null;
		}
		
		Sprite badge = Resources.Load<Sprite>("Badges/Large/" + name);
		mLastSprite = badge;
		mLastAchievement = name;
		return badge;
	}
	
	public void SetAchievement(string name)
	{
		if (name == "_Reward")
		{
			titleLabel1.text = "RewardText".l("Offers");
			titleLabel2.text = "RewardText".l("Offers");
			coinsLabel.text = TVPanel.reward.ToString();
			if(TVPanel.type == RewardConstants.RewardType.Coins)
			{
				iconImage.sprite = treasureChestSprite;
                coinAfterTextLabel.sprite = coinSprite;
            }
			else
			{
				iconImage.sprite = dynamiteSprite;
                coinAfterTextLabel.sprite = dynamiteSprite;
            }
		}
		else
		{
			string key;
			string title;
			AchievementManager.getTitle(name, out key, out title);

			titleLabel1.text = title;
			titleLabel2.text = title;
			coinsLabel.text = AchievementManager.giveCoins(name).ToString();

			Sprite badge = LoadBadge(name);
			if (badge == null)
			{
				badge = defaultIcon;
			}
			iconImage.sprite = badge;
			coinAfterTextLabel.sprite = coinSprite;
		}
	}
	
	void DelegateMessageUpwards(string message)
	{
		// DontRequireReceiver keeps the send silent when no ancestor handles the message.
		this.gameObject.SendMessageUpwards(message, SendMessageOptions.DontRequireReceiver);
	}
	
	void OnShowAnimationFinished()
	{
		this.gameObject.SendMessageUpwards("OnAchievementPanelShown", SendMessageOptions.DontRequireReceiver);
	}
	
	void OnHideAnimationFinished()
	{
		this.gameObject.SendMessageUpwards("OnAchievementPanelHidden", SendMessageOptions.DontRequireReceiver);
	}
}
